/*
 * On death the unit is marked disintegrated, hidden at once and replaced by an alien death
 * explosion before base death runs.
 */
using UnityEngine;

public class PreAlienBehaviour : ZombieBehaviour {
    protected override void Die() {
        MarkDisintegrated();
        Debug.Log("PreAlien bursts, leaving no corpse");
        BattleUnit.ColorController.InstantHide();
        GameController.Instance.Explosions.SpawnAlienDeathExplosion(XYZ);
        base.Die();
    }
}
