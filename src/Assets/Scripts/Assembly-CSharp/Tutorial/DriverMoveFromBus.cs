/*
 * Runs the bus driver through a battle. When the bus finishes slowing, the door animation plays
 * and the driver appears. A fixed-step coroutine then idles, walks right by the chosen distance,
 * spits, idles and, outside Tutorial4 state, shows a localized balloon line. It raises
 * DriverActionsCompleted and waits until Fallback is called, directly or when the enemy base is
 * destroyed. The driver then walks back, the door replays and the driver is hidden. Call
 * InitDistToMove and ChangeState before the bus stops, because the coroutine reads distToMove and
 * state.
 */
using System.Collections;
using UnityEngine;

public class DriverMoveFromBus : MonoBehaviour {
    private const string DoorsAnimation = "bus_doors";
    private const string DriverIdleAnimation = "h_busdriver_idle";
    private const string DriverMoveAnimation = "h_busdriver_move";
    private const string DriverSpitAnimation = "h_busdriver_spit";
    private const string DriverAnimationPPSKey = "MovePPS";

    private const float IdleTime = 0.4f;
    private const float DriverSpeed = 30;
    private const float DriverFallbackSpeed = 55;
    private const float SmallMoveDist = 37f;
    private const float NormalMoveDist = 75f;

    /// <summary>
    /// The event starts with an empty handler, so the direct call in CoDriverActions never meets a
    /// null delegate.
    /// </summary>
    public event System.Action DriverActionsCompleted = () => { };

    [SerializeField] private BattleBus bus;
    [SerializeField] private HumanSpawner humanSpawner;
    [SerializeField] private FxBalloon fxBalloon;
    [SerializeField] private Animator driverAnimator;
    [SerializeField] private AudioSource doorAudioSource;

    /// <summary>
    /// Holds 37 or 75, set by InitDistToMove. While it is zero, the walk loop ends at once.
    /// </summary>
    private float distToMove;
    private DriverState state;
    private bool needReturnToBus;
    /// <summary>
    /// Nothing resets this flag, so DoSpit starts CoSpit at most once per component.
    /// </summary>
    private bool isSpitStarted;
    private CommonBaseBehaviour enemyBase;

    public Animator DriverAnimator
    {
        get
        {
            return driverAnimator;
        }
    }

    private void Awake()
    {
        // Resolves the base of the team opposing the spawner's team. Start subscribes to its
        // BaseDestroyed event and OnDestroy unsubscribes.
        enemyBase = GameController.Instance.GetOtherTeam(humanSpawner.Team).Base;
    }

    private void Start()
    {
        bus.CarSlowsFinished += BusSlowsFinished;
        enemyBase.BaseDestroyed += OnEnemyBaseDestroyed;
    }

    private void OnDestroy()
    {
        bus.CarSlowsFinished -= BusSlowsFinished;
        enemyBase.BaseDestroyed -= OnEnemyBaseDestroyed;
    }
    public void InitDistToMove(bool isSmall)
    {
        distToMove = isSmall ? SmallMoveDist : NormalMoveDist;
    }

    public void ChangeState(DriverState newState)
    {
        state = newState;
    }

    public void Fallback()
    {
        needReturnToBus = true;
    }

    public void DoSpit()
    {
        if (isSpitStarted) {
            return;
        }

        isSpitStarted = true;
        StartCoroutine(CoSpit());
    }

    private void BusSlowsFinished()
    {
        // The handler is declared as null first so the lambda can refer to itself and unsubscribe
        // on the first door event, making it one-shot.
        System.Action<RepaintableAnimation> onDoorOpened = null;
        onDoorOpened = (RepaintableAnimation a) =>
        {
            bus.Door.OnAnimationEvent -= onDoorOpened;
            SoundManager.Instance.PlayBusDoors(doorAudioSource, false);
            driverAnimator.gameObject.SetActive(true);
            StartCoroutine(CoDriverActions());
        };
        bus.Door.OnAnimationEvent += onDoorOpened;
        PlayDoorAnimator();
    }

    private void PlayDoorAnimator()
    {
        bus.Door.Restart();
        SoundManager.Instance.PlayBusDoors(doorAudioSource, true);
    }

    private bool IsClipEnded(Animator animator, string clipName)
    {
        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
        // Requires the clip name as well as normalizedTime >= 1, so a previous state that has
        // already finished is not taken as the end of the clip just passed to Play.
        return info.normalizedTime >= 1f && info.IsName(clipName);
    }

    private IEnumerator CoDriverActions()
    {
        driverAnimator.Play(DriverIdleAnimation, 0, 0);
        float timeStart = Time.fixedTime;
        while (Time.fixedTime - timeStart < IdleTime && !needReturnToBus) {
            yield return new WaitForFixedUpdate();
        }

        if (driverAnimator.gameObject.activeInHierarchy) {
            driverAnimator.SetFloat(DriverAnimationPPSKey, DriverSpeed);
        }

        driverAnimator.Play(DriverMoveAnimation, 0, 0);
        float moved = 0f;
        while (moved < distToMove && !needReturnToBus) {
            // Each fixed step adds 30 × fixedDeltaTime. With a 0.02 s step that is 0.6 units, so
            // 75 units takes 125 steps. The last step may overshoot the distance slightly.
            driverAnimator.transform.SetLocalX(driverAnimator.transform.localPosition.x + DriverSpeed * Time.fixedDeltaTime);
            moved += DriverSpeed * Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        driverAnimator.Play(DriverSpitAnimation, 0, 0);
        while (!IsClipEnded(driverAnimator, DriverSpitAnimation) && !needReturnToBus) {
            yield return new WaitForFixedUpdate();
        }

        driverAnimator.Play(DriverIdleAnimation, 0, 0);
        timeStart = Time.fixedTime;
        while (Time.fixedTime - timeStart < 0.2f && !needReturnToBus) {
            yield return new WaitForFixedUpdate();
        }

        // Tutorial4 skips the first balloon and its 2.4 s wait. A fallback also skips them.
        if (state != DriverState.Tutorial4 && !needReturnToBus) {
            DoFirstReplic();
            timeStart = Time.fixedTime;
            while (Time.fixedTime - timeStart < 2.4f && !needReturnToBus) {
                yield return new WaitForFixedUpdate();
            }  
        }

        DriverActionsCompleted();

        while (!needReturnToBus) {
            yield return new WaitForFixedUpdate();
        }

        // Passes the distance actually walked, which may be shorter if a fallback cut the walk, so
        // the return trip covers the same ground.
        StartCoroutine(CoDriverFallbackActions(moved));
    }

    private IEnumerator CoSpit() {
        while (true) {
            // Random.Range with ints excludes the upper bound, so the pause is 4 to 8 whole
            // seconds.
            float end = Time.fixedTime + Random.Range(4, 9);
            while (Time.fixedTime < end && !needReturnToBus) {
                yield return new WaitForFixedUpdate();
            }

            if (needReturnToBus) {
                yield break;
            }

            driverAnimator.Play(DriverSpitAnimation, 0, 0);
            // The return check sits inside this loop so the coroutine exits before yielding again
            // once a fallback is requested.
            while (!IsClipEnded(driverAnimator, DriverSpitAnimation)) {
                if (needReturnToBus) {
                    yield break;
                }
                yield return new WaitForFixedUpdate();
            }

            if (needReturnToBus) {
                yield break;
            }

            driverAnimator.Play(DriverIdleAnimation, 0, 0);
            end = Time.fixedTime + 3;
            while (Time.fixedTime < end && !needReturnToBus) {
                yield return new WaitForFixedUpdate();
            }
        }
    }

    /// <summary>
    /// Only Tutorial1 to Tutorial3 have a first line. Any other state spawns no balloon.
    /// </summary>
    public void DoFirstReplic() {
        if (state == DriverState.Tutorial1) {
            SpawnBalloon("balloon.tutorial_1.1");  
        } else if (state == DriverState.Tutorial2) {
            SpawnBalloon("balloon.tutorial_2.1");      
        } else if (state == DriverState.Tutorial3) {
            SpawnBalloon("balloon.tutorial_3.1");
        }
    }

    /// <summary>
    /// Only Tutorial1 and Tutorial2 have a second line.
    /// </summary>
    public void DoSecondReplic() {
        
        if (state == DriverState.Tutorial1) {
            SpawnBalloon("balloon.tutorial_1.3");   
        } else if (state == DriverState.Tutorial2) {
            SpawnBalloon("balloon.tutorial_2.2");
        }
    }

    private void OnEnemyBaseDestroyed()
    {
        Fallback();
    }

    private IEnumerator CoDriverFallbackActions(float moveDistance)
    {
        // Negating the x scale mirrors the driver so it faces back toward the bus.
        driverAnimator.transform.localScale = new Vector3(-driverAnimator.transform.localScale.x,
            driverAnimator.transform.localScale.y,
            driverAnimator.transform.localScale.z);
        driverAnimator.SetFloat(DriverAnimationPPSKey, DriverFallbackSpeed);
        driverAnimator.Play(DriverMoveAnimation, 0, 0);
        while (moveDistance > 0) {
            // Moves left in world x at 55 units per second until the outbound distance is used up.
            // With a 0.02 s step, 75 units takes 69 steps.
            float nX = driverAnimator.transform.position.x - DriverFallbackSpeed * Time.fixedDeltaTime;
            moveDistance -= DriverFallbackSpeed * Time.fixedDeltaTime;
            driverAnimator.transform.position = new Vector3(nX, driverAnimator.transform.position.y, driverAnimator.transform.position.z);
            yield return new WaitForFixedUpdate();
        }

        bool done = false;
        System.Action<RepaintableAnimation> onDoorOpened = null;
        onDoorOpened = (RepaintableAnimation a) =>
        {
            bus.Door.OnAnimationEvent -= onDoorOpened;
            SoundManager.Instance.PlayBusDoors(doorAudioSource, false);
            driverAnimator.gameObject.SetActive(false);
            done = true;
        };
        bus.Door.OnAnimationEvent += onDoorOpened;

        driverAnimator.Play(DriverIdleAnimation, 0, 0);
        while (!done) {
            // The door animation restarts each time it ends, until the one-shot handler hides the
            // driver and sets done.
            if (bus.Door.Ended) {
                PlayDoorAnimator();
            }
            yield return new WaitForFixedUpdate();
        }
    }

    private void SpawnBalloon(string balloonTextId) {
        FxBalloon balloon = Instantiate(fxBalloon);
        balloon.transform.SetParent(driverAnimator.transform, false);
        // The balloon is parented to the driver, 60 units above it and slightly forward in z.
        balloon.transform.localPosition = new Vector3(0,60,-0.01f);
        balloon.Text = LocalizationManager.Instance.Get(balloonTextId);
    }
}
