/*
 * Runs the battle bus as a CommonCar. On Awake it builds a BusPresenter from a prefab under a
 * holder, spawns and squeezes it, and adds a CarDamageEffects component whose fire and smoke
 * follow health changes. The health subscription is made only after BusBehaviour raises BusInited,
 * and OnDestroy removes it. Show either activates the spawner at once, or first creates a Bill
 * unit and slows the car, then activates the spawner when slowing finishes. The base car's wheel,
 * carcass and collider handling is routed to the presenter's parts.
 */
using DG.Tweening;
using UnityEngine;

public class BattleBus : CommonCar
{
    [SerializeField] private GameObject headPref = null;
    [SerializeField] private HumanSpawner spawner = null;
    [SerializeField] private DriverMoveFromBus driverMoveFromBus = null;
    [SerializeField] private BattleUnit billPrefab = null;
    [SerializeField] private FxBusDamage minigunFx = null;
    [SerializeField] private Transform busPresenterHolder = null;
    [SerializeField] private BusPresenter busPresenterPrefab = null;
    [SerializeField] private Animator busDamageFirePrefab1 = null;
    [SerializeField] private Animator busDamageFirePrefab2 = null;
    [SerializeField] private FxBlackSmoke blackSmokePrefab = null;

    /// <summary>
    /// Local offset of the Bill unit under the presenter holder, applied in CreateBill.
    /// </summary>
    private Vector3 localBillPos = new Vector3(103.5f, -30, -0.01f);

    private BoxCollider boxCollider;
    private BusPresenter busPresenter;
    public HumanSpawner Spawner { get { return spawner; } }
    public BusBehaviour BusBehaviour { get; private set; }
    public DriverMoveFromBus DriverMoveFromBus { get { return driverMoveFromBus; } }
    public FxBusDamage MinigunFx { get { return minigunFx; } }
    public RepaintableAnimation Door { get { return busPresenter.Skin.DoorAnimation; } }
    public BusPresenter Presenter { get { return busPresenter; } }
    /// <summary>
    /// Falls back to the bus's own transform, with a warning, when the presenter has no wheels
    /// part.
    /// </summary>
    protected override Transform WheelsTransform
    {
        get
        {
            CarPartBase wheels = Presenter.Wheels;
            if (wheels == null)
            {
                Debug.LogWarning("Not found wheels transform in bus", this);
                return transform;
            }
            return Presenter.Wheels.transform;
        }
    }
    public override SpriteRenderer CarcassSprite
    {
        get
        {
            return Presenter.Skin.SkinFront;
        }
    }
    /// <summary>
    /// The getter reads GetCorpseOffset(false), while the setter passes GetCorpseOffset(true)
    /// together with the new value. A compound change such as MoveBack's "-= 2" therefore starts
    /// from the false reading.
    /// </summary>
    protected override float CarcassLocalPositionY
    {
        get
        {
            return Presenter.Skin.LayerEffects.GetCorpseOffset(false);
        }
        set
        {
            Presenter.Skin.LayerEffects.SetCorpseOffset(Presenter.Skin.LayerEffects.GetCorpseOffset(true), value);
        }
    }



    /// <summary>
    /// InitPresenter runs before base.Awake, so Presenter is already set when the base class runs.
    /// Door, Presenter.Wheels and the carcass members all dereference it.
    /// </summary>
    protected override void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();
        boxCollider.enabled = true;

        BusBehaviour = GetComponent<BusBehaviour>();
        BusBehaviour.BusInited += OnBusInited;
        InitPresenter();
        base.Awake();
    }

    /// <summary>
    /// Set only once OnBusHPChanged is attached, so OnDestroy unsubscribes from HealthPoints only
    /// if BusInited actually fired.
    /// </summary>
    private bool subscribedOnChangeHP;
    private CarDamageEffects damageEffects;

    private void InitDamageEffects()
    {
        float posZ = -1;
        float negZ = 1;

        CarDamageEffects.FireAndSmokeInitInfo[] infos = new CarDamageEffects.FireAndSmokeInitInfo[2]
        {
            new CarDamageEffects.FireAndSmokeInitInfo(100, busDamageFirePrefab1, new Vector3(140, -15, posZ), new Vector3(140, -15, posZ), new Vector3(144, -50, negZ) ),
            new CarDamageEffects.FireAndSmokeInitInfo(30, busDamageFirePrefab2, new Vector3(140, -19, posZ), new Vector3(140, -40, posZ), new Vector3(120, -30, negZ)  ),
        };

        Transform fireFrontLayer = Presenter.Skin.LayerFront.transform;
        Transform fireBackLayer = Presenter.Skin.LayerBack.transform;

        // The effects component is added at runtime and depends on the presenter's front and back
        // layers, so it must be created after the presenter exists.
        damageEffects = gameObject.AddComponent<CarDamageEffects>();
        damageEffects.InitFireAndSmoke(blackSmokePrefab, infos, fireFrontLayer, fireBackLayer, 1);
    }

    private void OnBusInited()
    {
        subscribedOnChangeHP = true;
        BusBehaviour.HealthPoints.Changed += OnBusHPChanged;
    }

    protected override void OnDestroy()
    {
        if (BusBehaviour != null)
        {
            BusBehaviour.BusInited -= OnBusInited;
            if (subscribedOnChangeHP)
            {
                BusBehaviour.HealthPoints.Changed -= OnBusHPChanged;
                subscribedOnChangeHP = false;
            }
        }
        base.OnDestroy();
    }

    public void Show(bool enableTimer = false)
    {
        if (enableTimer)
        {
            CreateBill();
            // The handler is attached before the state changes to Slows, so the finish event
            // cannot fire before anything is listening.
            CarSlowsFinished += OnCarSlowsFinished;
            CarState = State.Slows;
        }
        else
        {
            // Removes any handler left from an earlier timed Show, so slowing cannot activate the
            // spawner a second time.
            CarSlowsFinished -= OnCarSlowsFinished;
            Spawner.Activate();
        }
    }

    private void OnCarSlowsFinished()
    {
        // One-shot: the handler detaches itself before activating the spawner.
        CarSlowsFinished -= OnCarSlowsFinished;
        Spawner.Activate();
    }

    private void InitPresenter()
    {
        if (busPresenter == null)
        {
            // An existing presenter is reused. SpawnBus, SqueezeBus and the damage effects setup
            // run in either case.
            busPresenter = Instantiate<BusPresenter>(busPresenterPrefab);
            busPresenter.transform.SetParent(busPresenterHolder, false);
            busPresenter.ShadowZ = 7;
        }

        busPresenter.SpawnBus();
        busPresenter.SqueezeBus();
        InitDamageEffects();
    }

    private void OnBusHPChanged()
    {
        // Reads health from GameController's HumanBase rather than from the
        // BusBehaviour.HealthPoints that raised the event.
        var currentHP = GameController.Instance.HumanBase.HealthPoints;
        damageEffects.UpdateEffects(currentHP);
    }

    private void CreateBill()
    {
        BattleUnit b = Instantiate<BattleUnit>(billPrefab);
        // If Init returns false, the method stops before parenting, placing or adding
        // BillBehaviour to the unit.
        if (!b.Init(CreatureTemplate.CreatureType.h_bill, Colors.DefaultUnitColor))
            return;
        b.transform.SetParent(busPresenterHolder, false);
        b.transform.localPosition = localBillPos;
        b.gameObject.layer = Layers.LayerLeftTeamVictim;
        BillBehaviour behaviour = b.gameObject.AddComponent<BillBehaviour>();
        behaviour.InitHuman(UnitTeam.Left, CreatureTemplate.CreatureType.h_bill, b, this);
    }

    protected override void UpdateWheelsAnimation()
    {
        CarPartWheels wheels = Presenter.Wheels;
        if (wheels == null)
        {
            Debug.LogError("Trying to update wheels animation, but wheels not found", this);
            return;
        }

        // The wheels' animation speed is the integer value of GetWheelsAnimationState.
        wheels.SetAnimationSpeed((int)GetWheelsAnimationState());
    }

    protected override void UpdateCarcass()
    {
        // Rolling stops only in Waiting; every other state starts rolling with -1.
        if (CarState == State.Waiting)
            Presenter.Skin.LayerEffects.StopRolling();
        else
            Presenter.Skin.LayerEffects.StartRolling(-1);
    }

    public override void ShakeCarcassOnHit()
    {
        Presenter.Skin.LayerEffects.StartRollingTouch();
    }

    protected override void MoveBack()
    {
        base.MoveBack();

        CarcassLocalPositionY -= 2;

        SoundManager.Instance.PlayBusSound(CarAudioSource, CarState);

        // The target X clears the sprite width plus margins. For example, a 300-unit-wide sprite
        // gives -382 - 300 - 100 = -782, reached over 2 seconds with InCirc easing before
        // MoveBackCompleted starts.
        int busSpriteWidth = (int)CarcassSprite.sprite.bounds.size.x;
        int posX = -382 - busSpriteWidth - 100;
        transform.DOLocalMoveX(posX, 2f, false)
             .SetEase(Ease.InCirc)
             .OnComplete(() =>
             {
                 StartCoroutine(MoveBackCompleted());
             });
    }

    /// <summary>
    /// The collider is enabled only while Moving. Awake enables it before any state change occurs.
    /// </summary>
    protected override void CarStateChanged()
    {
        base.CarStateChanged();
        if (CarState == State.Moving)
            boxCollider.enabled = true;
        else
            boxCollider.enabled = false;
    }
}
