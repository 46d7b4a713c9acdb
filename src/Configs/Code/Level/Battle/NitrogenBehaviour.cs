/*
 * Makes a barrel that plays a special animation at Init, whose event calls Freeze to spawn a
 * freeze area at its position. Die calls Freeze first when it has not run yet, so the freeze is
 * spawned once.
 */
using UnityEngine;

public class NitrogenBehaviour : BarrelBehaviour {

	private bool wasFreeze;

	public override CreatureTemplate.CreatureType CreatureType { get { return global::CreatureTemplate.CreatureType.item_nitrogen; } }

	protected override string AnimationAfterInit { get { return CreatureType + "_special"; } }

	protected override AnimationEventHandler.AnimationEventDelegate AnimationAfterInitEvent { get { return Freeze; } }

	private void Freeze() {
		if (GameController.Instance == null) {
			throw new System.Exception("GameController is null on NitrogenBehaviour.Freeze()");
		}
		SoundManager.Instance.NitrogenExplosion();
		GameController.Instance.AoeTemplates.Spawn(Aoe.Template.Freeze, XYZ);
		wasFreeze = true;
	}

	public override void Die() {
		if (!wasFreeze) {
			Freeze();
		}
		base.Die();
	}
}
