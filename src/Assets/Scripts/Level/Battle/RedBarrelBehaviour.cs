/*
 * Makes a barrel whose death restarts the death animation, spawns a red barrel explosion at its
 * position and, when a noise emitter is assigned, emits its template's noise.
 */
using UnityEngine;

public class RedBarrelBehaviour : BarrelBehaviour, NoiseManager.INoiseEntity {

	private const int ExplosionZ = 200;

	public override CreatureTemplate.CreatureType CreatureType { get { return CreatureTemplate.CreatureType.item_red_barrel; } }

	public NoiseManager.NoiseEmitter NoiseEmitter { get; set; }

	public override void Die() {
		Animator.Play(AnimationDeath, 0, 0f);
		AnimationHandler.AnimationEvent = DeadComplete;

		GameController.Instance.AoeTemplates.Spawn(Aoe.Template.RedBarrelExplosion, XYZ);
		GameController.Instance.UnitRegister.UnregisterUnit(this);

		if (NoiseEmitter != null) {
			CreatureTemplate template = UnitsManager.Instance.GetCreature(CreatureType);
			NoiseEmitter.EmitNoise(template.Noise);
		}
	}
}
