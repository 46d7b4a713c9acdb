/*
 * On rest, and also in place of its usual pre-attack action, this zombie may play its "Special"
 * clip once with no event callback, using the template's special-action probability; otherwise it
 * rests as a base zombie does.
 */
using System.Collections;
using UnityEngine;

public class PukeBehaviour : ZombieBehaviour {
    private int clipSpecial;

    protected override void CustomZombieInit() {
        base.CustomZombieInit();
        clipSpecial = BattleUnit.GetClip("Special");
    }

    protected override IEnumerator CoRest() {
        float rnd = Random.Range(0, 100);
        if (rnd < Creature.Template.SpecialActionProbability) {
            return CoPlayClipOnce(clipSpecial, null);
        }

        return base.CoRest();
    }

    protected override IEnumerator CoDoActionBeforeAttack(int clipWait) {
        return CoRest();
    }
}
