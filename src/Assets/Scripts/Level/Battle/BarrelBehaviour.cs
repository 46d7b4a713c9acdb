/*
 * Implements a stationary support item with its own health. Init reads hit points from the upgrade
 * manager, registers the unit and plays an after-init animation. Attacked applies damage and calls
 * Die when health runs out. Die plays the death animation, and that animation's event calls
 * DeadComplete, which destroys the object. Subclasses change the creature type, the after-init
 * animation and its event, and Die.
 */
using UnityEngine;

public class BarrelBehaviour : CommonBaseBehaviour {

	[SerializeField] private Animator animator;
	[SerializeField] private AnimationEventHandler animationHandler;

	private BoxCollider boxCollider;
	private bool isDeathAnimationStarts;

	public override CreatureTemplate.CreatureType CreatureType { get { return CreatureTemplate.CreatureType.item_barrel; } }

	protected Animator Animator { get { return animator; } }

	protected AnimationEventHandler AnimationHandler { get { return animationHandler; } }

	/// <summary>
	/// Animation names are built from the creature type; for example the base class gives
	/// item_barrel_death.
	/// </summary>
	protected string AnimationDeath { get { return CreatureType + "_death"; } }

	protected virtual string AnimationAfterInit { get { return CreatureType + "_idle"; } }

	/// <summary>
	/// Null leaves the handler's event unchanged after Init.
	/// </summary>
	protected virtual AnimationEventHandler.AnimationEventDelegate AnimationAfterInitEvent { get { return null; } }

	protected override void Awake() {
		base.Awake();
		boxCollider = GetComponent<BoxCollider>();
		// Width is half the collider's x size.
		Width = boxCollider.size.x / 2;
		Depth = 19f;
	}

	public override void Init(UnitTeam team) {
		base.Init(team);

		CreatureTemplate creatureTemplate = UnitsManager.Instance.GetCreature(CreatureType);
		if (creatureTemplate == null) {
			throw new UnityException(CreatureType + " barrel failed to init");
		}
		// The upgrade value is cast to int, so any fraction is dropped.
		int hp = (int) BattleItemUpgradeManager.Instance.GetParameterValue(CreatureType, BattleItemUpgradeManager.UpgradeType.HitPoints);
		HealthPoints = new HealthPoints(hp, 0);

		HealthBar.Init(HealthPoints, false);

		Type = UnitType.Support;
		GameController.Instance.UnitRegister.RegisterUnit(this);

		animator.Play(AnimationAfterInit);
		if (AnimationAfterInitEvent != null) {
			// Assignment replaces any handler already set, rather than adding one.
			AnimationHandler.AnimationEvent = AnimationAfterInitEvent;
		}
	}

	/// <summary>
	/// The guard covers the case where the controller is already gone, for example during teardown.
	/// </summary>
	private void OnDisable() {
		if (GameController.Instance != null) {
			GameController.Instance.UnitRegister.UnregisterUnit(this);
		}
	}

	/// <summary>
	/// Returns true only for the hit that empties health. A dead barrel takes no damage, and the
	/// hit sound plays unless the options turn it off.
	/// </summary>
	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options) {
		if (IsDead) {
			return false;
		}
		HealthPoints.Subtract(damage, options.TryGet(AttackOption.DamagePastShield, false, true));
		DoBlinkOnHit();
		SpawnDamageTextOnHit(transform.position + new Vector3(0, -10, 0), damage);

		base.Attacked(dealer, damage, dmgType, dmgDirX, options);

		if (HealthPoints.IsEmpty) {
			Die();
			SoundManager.Instance.BarrelExplosion();
			return true;
		} else {

			if (options.TryGet(AttackOption.PlaySound, true, true)) {
				SoundManager.Instance.BarrelHit();
			}
		}
		return false;
	}

	public virtual void Die() {
		animator.Play(AnimationDeath);
		animationHandler.AnimationEvent = DeadComplete;

		if (boxCollider != null) {
			boxCollider.enabled = false;
		}

		GameController.Instance.UnitRegister.UnregisterUnit(this);
	}

	/// <summary>
	/// The event is cleared before base.Destroy so that no later animation event calls DeadComplete
	/// again.
	/// </summary>
	public override void Destroy() {
		MarkDisintegrated();
		RaiseDied();
		animationHandler.AnimationEvent = null;
		base.Destroy();
	}

	protected void DeadComplete() {
		Destroy();
	}
}
