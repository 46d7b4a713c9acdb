/*
 * On each resurrection, health is reset to a share of its maximum that drops by 20% per
 * resurrection, but never below 1% of the maximum or 1 HP.
 */
using UnityEngine;

public class UndeadBehaviour : ZombieBehaviour {

    private const float DebuffOnDead = 0.2f;
    private const float MinHPpercent = 0.01f;

    protected override void ResurrectActions() {
        base.ResurrectActions();
        // On the third resurrection, 1 - 3 * 0.2 = 0.4, so Max 50 gives 20 HP. From the fifth on
        // the result is at most 0 and is clamped to 0.01.
        float percent = 1 - ResurrectCounter * DebuffOnDead;
        if (percent < MinHPpercent) {
            percent = MinHPpercent;
        }

        int hp = Mathf.RoundToInt(Creature.HealthPoints.Max * percent);
        if (hp < 1) {
            hp = 1;
        }
        Creature.HealthPoints.Subtract(Creature.HealthPoints.Current - hp, false);
        Debug.Log("Undead rises again (" + ResurrectCounter + ") with " + Creature.HealthPoints.Current + " HP");
    }
}
