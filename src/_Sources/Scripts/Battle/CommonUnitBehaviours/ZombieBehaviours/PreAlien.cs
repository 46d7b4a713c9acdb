using UnityEngine;

public class PreAlienBehaviour : ZombieBehaviour {
    protected override void Die() {
        MarkDisintegrated();
        BattleUnit.ColorController.InstantHide();
        GameController.Instance.Explosions.SpawnAlienDeathExplosion(XYZ);
        base.Die();
    }
}
