/*
 * Runs a bandit truck's arrival, attack and spawning cycle on a side-scrolling battle field. Awake
 * builds the layer effects, the fire and smoke damage effects and the wheels from an asset bundle.
 * CoSlow places the truck at local x 400 and brakes it to a stop. CoMove then steps through
 * Moving: the truck lunges with its attack collider on, backs off, activates the spawner and
 * returns to its start. The tween that is running is kept in attackSequence or SlowSequence, so
 * CarStateChanged and OnDestroy can kill it.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BanditTruckController : CommonCar {
	/// <summary>
	/// Subtracted from the truck's world z in GetSafePositionZ; for example z 100 gives 72.
	/// </summary>
	private const float SafeOffsetZ = 28f;

	[SerializeField] private Animator moveAnimator;
	[SerializeField] private Animator doorAnimator;
	[SerializeField] private AnimationEventHandler doorAnimationHandler;
	[SerializeField] private BanditTruckBehaviour behaviour;
	[SerializeField] private BanditSpawner spawner;
	[SerializeField] private AnimatedBattleFx explosionPrefab;
	[SerializeField] private BattleUnit unitPrefab;
	[SerializeField] private Vector3[] dustOffsets;
	[SerializeField] private Transform layerHolder;
	[SerializeField] private Transform layerBack;
	[SerializeField] private Transform layerMiddle;
	[SerializeField] private Transform layerFront;
	[SerializeField] private Collider attackCollider;
	[SerializeField] private Animator busDamageFirePrefab1;
	[SerializeField] private Animator busDamageFirePrefab2;
	[SerializeField] private FxBlackSmoke blackSmokePrefab;

	/// <summary>
	/// Holds whichever tween Moving is running; each step's OnKill sets it back to null through
	/// TweenUtils.SetToNull.
	/// </summary>
	private Sequence attackSequence;
	private CarDamageEffects damageEffects;
	/// <summary>
	/// Set by ListenHpChange so that OnDestroy unsubscribes from the health event only after a
	/// subscription.
	/// </summary>
	private bool subscribedOnChangeHP;
	private CarPartWheels wheels;
	private AssetBundleLoader<string, GameObject> bundleLoaderParts;

	/// <summary>
	/// Starts as an empty delegate, so OnDoorAnimationEvent can raise it with no null check.
	/// </summary>
	public event System.Action DoorTrigger = delegate { };

	public AnimationEventHandler DoorAnimationHandler { get { return doorAnimationHandler; } }

	public Animator DoorAnimator { get { return doorAnimator; } }

	public BanditTruckBehaviour Behaviour { get { return behaviour; } }

	public BanditSpawner Spawner { get { return spawner; } }

	private int HashAnimationSpawn { get; set; }

	private int HashAnimationIdle { get; set; }

	public CarLayersEffects LayerEffects { get; private set; }

	private float LastWheelsSpeed { get; set; }

	private Sequence SlowSequence { get; set; }

	public AnimatedBattleFx ExplosionPrefab { get { return explosionPrefab; } }

	public BanditBillBehaviour BanditBill { get; private set; }

	private bool DestroyCalled { get; set; }

	/// <summary>
	/// Checked by CoMove before every step of Moving, so destruction or a change away from Moving
	/// stops the attack at its next yield.
	/// </summary>
	private bool ContinueAttack { get { return !DestroyCalled && CarState == State.Moving; } }

	/// <summary>
	/// Both carcass offsets are stored as one pair in LayerEffects, so each setter rereads the
	/// other axis to leave it unchanged.
	/// </summary>
	private float CarcassLocalPositionX { get { return LayerEffects.GetCorpseOffset(true); } set { LayerEffects.SetCorpseOffset(value, LayerEffects.GetCorpseOffset(false)); } }
	protected override float CarcassLocalPositionY { get { return LayerEffects.GetCorpseOffset(false); } set { LayerEffects.SetCorpseOffset(LayerEffects.GetCorpseOffset(true), value); } }

	/// <summary>
	/// The animation hashes are computed before ResetDoorAnimation, which plays the Idle hash.
	/// </summary>
	protected override void Awake() {
		LastWheelsSpeed = 0;
		HashAnimationSpawn = Animator.StringToHash("Spawn");
		HashAnimationIdle = Animator.StringToHash("Idle");
		ResetDoorAnimation();
		WheelsDustOffsets = dustOffsets;
		WheelsDustScaleX = -1;

		LayerEffects = new CarLayersEffects(WheelsTransform, layerBack, layerMiddle, layerFront, layerHolder);

		base.Awake();
		DoorAnimationHandler.AnimationEvent += OnDoorAnimationEvent;
		InitCarDamageEffects();

		bundleLoaderParts = new AssetBundleLoader<string, GameObject>("busparts");

		bundleLoaderParts.LoadBundle("buswheels1", false).GetComponent<CarPartBase>();
		GameObject wheelPrefab = bundleLoaderParts.LoadBundle("bandittruckwheels", true);
		// The wheel prefab keeps its world position under WheelsTransform, and its CarPartWheels
		// is what SetWheelsSpeed drives.
		wheels = Instantiate(wheelPrefab, WheelsTransform, true).GetComponent<CarPartWheels>();
	}

	/// <summary>
	/// Sets up two fire and smoke entries with fire on the front layer and smoke on the back layer;
	/// backZ and frontZ set the z each effect is placed at inside its container.
	/// </summary>
	private void InitCarDamageEffects() {
		float backZ = -0.05f;
		float frontZ = 0.05f;
		CarDamageEffects.FireAndSmokeInitInfo[] info = {
			new CarDamageEffects.FireAndSmokeInitInfo(100, busDamageFirePrefab1, new Vector3(-86f, 61f, backZ), new Vector3(-86f, 61f, backZ), new Vector3(-95f, 65f, frontZ)),
			new CarDamageEffects.FireAndSmokeInitInfo(30, busDamageFirePrefab2, new Vector3(-81f, 60f, backZ), new Vector3(-86f, 60f, backZ), new Vector3(-66f, 60f, frontZ))
		};
		Transform fireContainer = layerFront;
		Transform smokeContainer = layerBack;

		damageEffects = gameObject.AddComponent<CarDamageEffects>();
		damageEffects.InitFireAndSmoke(blackSmokePrefab, info, fireContainer, smokeContainer, -1);
	}

	/// <summary>
	/// Returns without setting BanditBill if the unit fails to init, and Moving and CoSlow both
	/// dereference BanditBill, so they need a successful call first.
	/// </summary>
	public void CreateBanditBill() {
		BattleUnit unit = Instantiate(unitPrefab);
		bool unitInitialized = unit.Init(global::CreatureTemplate.CreatureType.b_bill, Colors.DefaultUnitColor);
		if (!unitInitialized) return;

		unit.transform.SetParent(layerHolder, false);
		unit.gameObject.layer = Layers.LayerDefault;

		BanditBillBehaviour behaviour = unit.gameObject.AddComponent<BanditBillBehaviour>();
		behaviour.InitBandit(Behaviour.Team, global::CreatureTemplate.CreatureType.b_bill, unit);

		unit.SpriteScale = new Vector3(1, 1, 1);
		BanditBill = behaviour;

		UpdateBillPosition();
	}

	/// <summary>
	/// The bill's local y is 79 minus the sprite offset for the truck's current z, so it must be
	/// recomputed whenever the truck's z changes, as CoSlow does.
	/// </summary>
	private void UpdateBillPosition() {
		if (BanditBill == null) return;

		BanditBill.transform.localPosition = new Vector3(-37f, 79f - ApplySpriteOffsetY.Get(transform.position.z), -0.05f);
	}

	/// <summary>
	/// Each call adds another handler, while OnDestroy removes only one.
	/// </summary>
	public void ListenHpChange() {
		subscribedOnChangeHP = true;
		Behaviour.HealthPoints.Changed += OnTruckHealthPointsChanged;
	}

	private void OnTruckHealthPointsChanged() {
		damageEffects.UpdateEffects(Behaviour.HealthPoints);
	}

	/// <summary>
	/// The truck starts in Slows, for which GetWheelsAnimationState returns RotateForward.
	/// </summary>
	protected override void Start() {
		base.Start();
		CarState = State.Slows;
	}

	private void OnDoorAnimationEvent() {
		DoorTrigger();
	}

	public void PlayDoorAnimation() {
		DoorAnimator.Play(HashAnimationSpawn, 0, 0.0001f);
	}

	public void ResetDoorAnimation() {
		DoorAnimator.Play(HashAnimationIdle, 0, 0.0001f);
	}

	protected override void UpdateCarcass() {
		if (CarState == State.Waiting) {
			LayerEffects.StopRolling();
		} else {
			LayerEffects.StartRolling(-1);
		}
	}

	/// <summary>
	/// UpdateWheelsAnimation casts the returned enum to float and uses that number directly as the
	/// wheel speed.
	/// </summary>
	protected override WheelsState GetWheelsAnimationState() {
		if (CarState == State.Slows) {
			return WheelsState.RotateForward;
		} else if (CarState == State.Moving) {
			return WheelsState.Idle;
		} else {
			return base.GetWheelsAnimationState();
		}
	}

	protected override void UpdateWheelsAnimation() {
		SetWheelsSpeed((float) GetWheelsAnimationState());
	}

	/// <summary>
	/// LastWheelsSpeed is recorded so that the braking tween in CoSlow can read the current speed
	/// as its start value.
	/// </summary>
	private void SetWheelsSpeed(float speed) {
		LastWheelsSpeed = speed;
		wheels.SetAnimationSpeed(speed);
	}

	private void KillAttackSequence() {
		if (attackSequence != null) {
			attackSequence.Kill();
			attackSequence = null;
		}
	}

	protected override void MoveBack() {
		base.MoveBack();
		// The target is 384 plus the carcass sprite width plus 100; a 200-unit sprite gives 684,
		// reached in 2 s with InCirc easing before MoveBackCompleted starts.
		int targetPosition = 384 + (int) CarcassSprite.sprite.bounds.size.x + 100;
		transform.DOLocalMoveX(targetPosition, 2f).SetEase(Ease.InCirc).OnComplete(() => StartCoroutine(MoveBackCompleted()));
	}

	public float GetSafePositionZ() {
		return transform.position.z - SafeOffsetZ;
	}

	/// <summary>
	/// The z offset is between -35 and -28, so the door point is never nearer than SafeOffsetZ.
	/// </summary>
	public Vector2 GetDoorXZ() {
		float posX = transform.position.x + Random.Range(-3f, 3f);
		float posZ = transform.position.z + Random.Range(-35f, -28f);
		return new Vector2(posX, posZ);
	}

	protected override void OnDestroy() {
		// Set first so that ContinueAttack turns false before any tween is killed.
		DestroyCalled = true;
		KillAttackSequence();

		if (DoorAnimationHandler != null) {
			DoorAnimationHandler.AnimationEvent -= OnDoorAnimationEvent;
		}

		LayerEffects.Kill();
		LayerEffects = null;

		if (SlowSequence != null) {
			SlowSequence.Kill();
			SlowSequence = null;
		}

		if (subscribedOnChangeHP && Behaviour != null) {
			Behaviour.HealthPoints.Changed -= OnTruckHealthPointsChanged;
			subscribedOnChangeHP = false;
		}

		bundleLoaderParts.Dispose();

		base.OnDestroy();
	}

	/// <summary>
	/// Advances Moving by hand so ContinueAttack can end it between any two yields.
	/// </summary>
	protected override IEnumerator CoMove() {
		IEnumerator movingCoroutine = Moving();
		while (ContinueAttack && movingCoroutine.MoveNext()) {
			yield return movingCoroutine.Current;
		}
	}

	/// <summary>
	/// Needs BanditBill to be set, and waits for the bill to reach Waiting. With a start x of 400
	/// the truck goes to 300, backs to 330, and then returns to 400.
	/// </summary>
	protected IEnumerator Moving() {
		BanditBill.SetShouldEngage(false);
		while (BanditBill.State != CommonCar.State.Waiting) {
			yield return new WaitForFixedUpdate();
		}
		UpdateCarcass();

		float positionStart = transform.localPosition.x;
		float positionAttack1 = positionStart - 100;
		float positionBack1 = positionAttack1 + 30;

		// ускоряемся
		SetWheelsSpeed(1f);
		attackCollider.enabled = true;
		SpawnDust(false);
		// Each step builds a paused sequence and registers OnKill before Play. Whether the
		// sequence completes and auto-kills or is killed from outside, both references are cleared
		// and WaitForKill resumes.
		Sequence firstMoveSequence = DOTween.Sequence().Pause().SetAutoKill();
		firstMoveSequence.Append(transform.DOLocalMoveX(positionAttack1, 1.4f).SetEase(Ease.InQuad));
		firstMoveSequence.OnKill(() => TweenUtils.SetToNull(ref firstMoveSequence, ref attackSequence));
		firstMoveSequence.Play();
		attackSequence = firstMoveSequence;
		yield return firstMoveSequence.WaitForKill();

		// прекращаем движение
		SetWheelsSpeed(0f);
		attackCollider.enabled = false;
		LayerEffects.StopRolling();
		Sequence carcassDownSequence = DOTween.Sequence().Pause().SetAutoKill();
		// The carcass dips for 0.2 s and returns by 0.4 s.
		InsertCorpseOffsetToSequence(carcassDownSequence, 0f, 0.2f);
		carcassDownSequence.OnKill(() => TweenUtils.SetToNull(ref carcassDownSequence, ref attackSequence));
		carcassDownSequence.Play();
		attackSequence = carcassDownSequence;
		yield return carcassDownSequence.WaitForKill();

		// задержка
		float delayStart = Time.fixedTime;
		// The delay is measured in fixed time because the coroutine resumes on WaitForFixedUpdate.
		while (Time.fixedTime - delayStart < 1f) {
			yield return new WaitForFixedUpdate();
		}

		// отъезжаем назад
		SetWheelsSpeed(-0.6f);
		LayerEffects.StartRolling(-1);
		Sequence moveBackSequence = DOTween.Sequence().Pause().SetAutoKill();
		moveBackSequence.Append(transform.DOLocalMoveX(positionBack1, 1f).SetEase(Ease.InQuad));
		moveBackSequence.OnKill(() => TweenUtils.SetToNull(ref moveBackSequence, ref attackSequence));
		moveBackSequence.Play();
		attackSequence = moveBackSequence;
		yield return moveBackSequence.WaitForKill();

		// стоим
		SetWheelsSpeed(0f);
		LayerEffects.StopRolling();

		// задержка
		delayStart = Time.fixedTime;
		while (Time.fixedTime - delayStart < 0.2f) {
			yield return new WaitForFixedUpdate();
		}
		
		BanditBill.SpawnBalloon(UnitReplics.ReplicType.BanditTruckSpawner, true);
		Spawner.ActivateSpawner();

		// Leaves the loop once the spawner freezes on its first card or reports Stopped.
		while (!Spawner.FreezeOnFirstCard && Spawner.State != BanditSpawner.SpawnerState.Stopped) {
			yield return new WaitForFixedUpdate();
		}

		// возвращаемся на исходную позицию
		SetWheelsSpeed(-0.6f);
		Sequence finalMoveSequence = DOTween.Sequence().Pause().SetAutoKill();
		finalMoveSequence.Append(transform.DOLocalMoveX(positionStart, 1f).SetEase(Ease.InOutQuad));
		finalMoveSequence.OnKill(() => TweenUtils.SetToNull(ref finalMoveSequence, ref attackSequence));
		finalMoveSequence.Play();
		attackSequence = finalMoveSequence;
		yield return finalMoveSequence.WaitForKill();

		SetWheelsSpeed(0f);
		LayerEffects.StopRolling();

		BanditBill.SetShouldEngage(true);
		CarState = State.Waiting;
	}

	/// <summary>
	/// Clears the field only if it still points at the given sequence, so a newer sequence is left
	/// untouched.
	/// </summary>
	private void SetSlowSequenceToNull(Sequence sequence) {
		if (SlowSequence == sequence) {
			SlowSequence = null;
		}
	}

	/// <summary>
	/// On any state change the running attack tween is killed, the attack collider is turned off
	/// and the spawner is deactivated.
	/// </summary>
	protected override void CarStateChanged() {
		base.CarStateChanged();
		KillAttackSequence();
		attackCollider.enabled = false;
		Spawner.DeactivateSpawner();
	}

	public override void ShakeCarcassOnHit() {
		LayerEffects.StartRollingTouch();
	}

	/// <summary>
	/// Reads the current offsets first. It moves the carcass by (-2, -3) linearly from
	/// startSlowTime to endSlowTime, then eases back over 0.2 s; with 0.7 and 1.2 the return ends
	/// at 1.4.
	/// </summary>
	private void InsertCorpseOffsetToSequence(Sequence sequence, float startSlowTime, float endSlowTime) {
		float backOffsetX = -2f;
		float backOffsetY = -3f;

		float localX = CarcassLocalPositionX;
		float localY = CarcassLocalPositionY;
		float tweenStart = startSlowTime;
		float tweenMid = endSlowTime;
		float tweenEnd = tweenMid + 0.2f;

		sequence.Insert(tweenStart, DOTween.To(() => CarcassLocalPositionY, (c) => CarcassLocalPositionY = c, localY + backOffsetY, tweenMid - tweenStart).SetEase(Ease.Linear));
		sequence.Insert(tweenMid, DOTween.To(() => CarcassLocalPositionY, (c) => CarcassLocalPositionY = c, localY, tweenEnd - tweenMid).SetEase(Ease.InQuad));
		sequence.Insert(tweenStart, DOTween.To(() => CarcassLocalPositionX, (c) => CarcassLocalPositionX = c, localX + backOffsetX, tweenMid - tweenStart).SetEase(Ease.Linear));
		sequence.Insert(tweenMid, DOTween.To(() => CarcassLocalPositionX, (c) => CarcassLocalPositionX = c, localX, tweenEnd - tweenMid).SetEase(Ease.InQuad));

	}

	/// <summary>
	/// Throws if a braking sequence already exists. The wheel speed falls linearly from 1 to 0 over
	/// 1.2 s while the move animator plays through once.
	/// </summary>
	protected override IEnumerator CoSlow() {
		if (SlowSequence != null) {
			throw new System.Exception("BanditTruck shouldn't call CoSlow while another slowSequence not null");
		}

		Vector3 truckLocalPosition = transform.localPosition;
		truckLocalPosition.x = 400;
		transform.localPosition = truckLocalPosition;
		SetWheelsSpeed(1f);
		LayerEffects.StartRolling(1);

		float slowTime = 1.2f;
		Sequence slowSequence = DOTween.Sequence().Pause().SetAutoKill();
		slowSequence.Append(DOTween.To(() => LastWheelsSpeed, (c) => SetWheelsSpeed(c), 0f, slowTime).SetEase(Ease.Linear));
		InsertCorpseOffsetToSequence(slowSequence, 0.7f, slowTime);
		// Cleared on completion only, so a sequence killed early is cleared by OnDestroy instead.
		slowSequence.OnComplete(() => SetSlowSequenceToNull(slowSequence));
		slowSequence.Play();
		SlowSequence = slowSequence;

		moveAnimator.enabled = true;

		float billPositionZ = transform.position.z;

		// Polls the animator every fixed step until normalizedTime reaches 1, repositioning the
		// bill whenever the truck's z has moved.
		while (moveAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) {
			yield return new WaitForFixedUpdate();

			if (billPositionZ != transform.position.z) {
				billPositionZ = transform.position.z;
				UpdateBillPosition();
			}
		}
		moveAnimator.enabled = false;

		// The sequence may already have completed and cleared itself, in which case there is
		// nothing to wait for.
		if (SlowSequence != null) {
			yield return SlowSequence.WaitForKill();
		}

		BanditBill.SetShouldEngage(true);

		RaiseCarSlowsFinished();
		CarState = State.Waiting;
	}
}
