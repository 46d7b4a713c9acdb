/*
 * Drives a car object through states from one coroutine started in Start: CoStates reads CarState
 * on each pass. It runs CoMove (a timed drive to maxXPos with dust puffs) or CoSlow (a stepped
 * jolt that raises CarSlowsFinished), and both set CarState back to Waiting. Waiting polls every
 * fixed step, and MoveBack ends the loop. Every CarState assignment stops a running hit shake,
 * puts the carcass back at its idle height and then calls two virtual hooks. Carcass heights are
 * kept relative to the idle Y captured in Awake.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class CommonCar : MonoBehaviour
{
    /// <summary>
    /// Seconds each slow frame is held; also the length of the downward phase of a hit shake.
    /// </summary>
    protected const float SlowsFrameTime = 0.1f;

    [SerializeField] private AudioSource source;
    [SerializeField] private Transform wheelTransform;
    [SerializeField] private Animator carcassAnimator;
    [SerializeField] private GameObject firstDust;
    [SerializeField] private GameObject smallDust;
    [SerializeField] private SpriteRenderer carcass;
    [SerializeField] private float speed;
    [SerializeField] private float maxXPos;
    [SerializeField] private string carPrefix;
    private Sequence sequenceShakeCarcass;
    /// <summary>
    /// Local Y of the carcass at Awake; CarcassLocalPositionY reads and writes offsets from it.
    /// </summary>
    private float carcassIdlePosY;

    [HideInInspector]
    private State state = State.Waiting;

    /// <summary>
    /// One dust instance spawns per entry, at the wheel world position plus this offset.
    /// </summary>
    private Vector3[] wheelsDustOffsets = { new Vector3(-145, -20, 0), new Vector3(0, -20, 0) };
    /// <summary>
    /// Applied as the dust's X scale, so -1 mirrors the puffs.
    /// </summary>
    private int wheelsDustScaleX = 1;

    /// <summary>
    /// Twelve frames: x moves the whole car from its start, y moves the carcass. The x values run
    /// -19 up to 2 and back to 0, and the last frame (0, 0) restores the start pose.
    /// </summary>
    protected static readonly Vector2[] SlowsFramesCarcassOffset =
    {
        new Vector2(-19, -2), new Vector2(-14, -2), new Vector2(-9, -2), new Vector2(-5, -2), new Vector2(-2, -2),
        new Vector2(-1, -3), new Vector2(0, -3), new Vector2(1, -3), new Vector2(2, -3), new Vector2(1, -3), new Vector2(0, -1),
        new Vector2(0, 0)
    };

    /// <summary>
    /// Only seven entries; CoSlow clamps the index, so frames 6 to 11 reuse the last value, 0.
    /// </summary>
    protected static readonly float[] SlowsFramesWheelOffset =
    {
        -19, -14, -9, -5, -2, -1, 0
    };


    /// <summary>
    /// Starts at float.MinValue so the first hit always passes the 0.2 s check in
    /// ShakeCarcassOnHit.
    /// </summary>
    private float timeShakeStart = float.MinValue;

    private Coroutine stateCoroutine;

    public State CarState
    {
        get { return state; }
        // Runs even when the value equals the current state, so hooks and the carcass reset fire
        // on every assignment.
        set
        {
            state = value;
            if (sequenceShakeCarcass != null)
            {
                sequenceShakeCarcass.Kill(false);
                CarcassLocalPositionY = 0;
            }
            UpdateWheelsAnimation();
            CarStateChanged();
        }
    }

    public float MaxXPos
    {
        get { return maxXPos; }
    }

    public float Speed
    {
        get { return speed; }
    }

    protected Vector3[] WheelsDustOffsets
    {
        get { return wheelsDustOffsets; }
        set { wheelsDustOffsets = value; }
    }

    protected int WheelsDustScaleX
    {
        get { return wheelsDustScaleX; }
        set { wheelsDustScaleX = value; }
    }

    public AudioSource CarAudioSource
    {
        get { return source; }
    }

    protected virtual Transform WheelsTransform
    {
        get { return wheelTransform; }
    }

    public virtual SpriteRenderer CarcassSprite
    {
        get { return carcass; }
    }

    public event Action CarSlowsFinished = delegate { };

    /// <summary>
    /// Example: idle Y 10, setting -1 gives local Y 9. Before Awake the idle Y is 0, so the getter
    /// returns the raw local Y, which is what Awake stores.
    /// </summary>
    protected virtual float CarcassLocalPositionY
    {
        get { return CarcassSprite.transform.localPosition.y - carcassIdlePosY; }
        set
        {
            CarcassSprite.transform.localPosition = new Vector3(CarcassSprite.transform.localPosition.x,
                carcassIdlePosY + value, CarcassSprite.transform.localPosition.z);
        }
    }

    protected virtual void Awake()
    {
        carcassIdlePosY = CarcassLocalPositionY;
    }

    protected virtual void Start()
    {
        stateCoroutine = StartCoroutine(CoStates());
    }

    protected virtual void OnDestroy()
    {
        if (sequenceShakeCarcass != null)
            sequenceShakeCarcass.Kill(false);
        if (stateCoroutine != null)
        {
            StopCoroutine(stateCoroutine);
            stateCoroutine = null;
        }
    }

    /// <summary>
    /// Sub-coroutines are stepped inline, so all their yields pass through the single handle that
    /// OnDestroy stops. After MoveBack the loop is over, and later CarState changes are not run
    /// here.
    /// </summary>
    private IEnumerator CoStates()
    {
        while (true)
        {
            switch (CarState)
            {
                case State.Moving:
                    var c = CoMove();
                    while (c.MoveNext()) yield return c.Current;
                    break;
                case State.Waiting:
                    yield return new WaitForFixedUpdate();
                    break;
                case State.MoveBack:
                    MoveBack();
                    yield break;
                case State.Slows:
                    c = CoSlow();
                    while (c.MoveNext()) yield return c.Current;
                    break;
            }
        }
    }

    /// <summary>
    /// speed is the tween's duration in seconds, not a velocity. Timeline: full dust at 0.3 s,
    /// small dust at about 1.2 s and 1.5 s, carcass rise to +2 from 1.5 s to 2.5 s. Waiting is then
    /// set about speed seconds after the last puff, roughly 1.5 s after the move tween would end.
    /// </summary>
    protected virtual IEnumerator CoMove()
    {
        SoundManager.Instance.PlayBusSound(source, CarState);
        UpdateCarcass();
        CarcassLocalPositionY = -1;
        transform.DOMoveX(maxXPos, speed).SetEase(Ease.InOutCubic);

        DOTween.To(() => CarcassLocalPositionY, c1 => CarcassLocalPositionY = c1, 2, 1).SetDelay(1.5f).Play();

        var timeStart = Time.fixedTime;
        while (Time.fixedTime - timeStart < 0.3f)
            yield return new WaitForFixedUpdate();
        SpawnDust(false);

        timeStart = Time.fixedTime;
        while (Time.fixedTime - timeStart < 0.6)
            yield return new WaitForFixedUpdate();

        for (int i = 0; i < 2; i++)
        {
            var time = Time.fixedTime;
            while (Time.fixedTime - time < 0.3f)
                yield return new WaitForFixedUpdate();
            SpawnDust(true);
        }

        timeStart = Time.fixedTime;
        while (Time.fixedTime - timeStart < speed)
            yield return new WaitForFixedUpdate();

        CarState = State.Waiting;
    }

    protected virtual void MoveBack()
    {
        UpdateCarcass();
    }

    /// <summary>
    /// Holds for five scaled seconds, then deactivates the whole object.
    /// </summary>
    protected IEnumerator MoveBackCompleted()
    {
        yield return new WaitForSeconds(5);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Positions are set from the start values on each frame, not added up. The wheels move by
    /// wheelOffset minus the car's x shift. Frame 0: -19 - (-19) = 0. Frame 8: index clamped to 6,
    /// 0 - 2 = -2. With 0.1 s per frame, the slow lasts at least 1.2 s.
    /// </summary>
    protected virtual IEnumerator CoSlow()
    {
        SoundManager.Instance.PlayBusSound(source, CarState);
        var busStartPos = transform.position;
        var carcassStartPosY = CarcassLocalPositionY;
        var wheelStartPosX = WheelsTransform.localPosition.x;
        var timeStart = Time.fixedTime;
        for (int i = 0; i < SlowsFramesCarcassOffset.Length; i++)
        {
            var carcassOffset = SlowsFramesCarcassOffset[i];
            var wheelOffset = SlowsFramesWheelOffset[Mathf.Min(i, SlowsFramesWheelOffset.Length - 1)];
            var wheelFinalPos = wheelOffset - carcassOffset.x;
            CarcassLocalPositionY = carcassStartPosY + carcassOffset.y;
            WheelsTransform.localPosition = new Vector3(wheelStartPosX + wheelFinalPos,
                WheelsTransform.localPosition.y, WheelsTransform.localPosition.z);
            transform.position = new Vector3(busStartPos.x + carcassOffset.x, busStartPos.y, transform.position.z);
            timeStart = Time.fixedTime;
            while (Time.fixedTime - timeStart < SlowsFrameTime)
                yield return new WaitForFixedUpdate();
        }
        RaiseCarSlowsFinished();
        CarState = State.Waiting;
    }

    protected virtual void UpdateWheelsAnimation()
    {
    }

    /// <summary>
    /// Waiting and Slows share Idle. Only a state value outside the enum reaches the throw.
    /// </summary>
    protected virtual WheelsState GetWheelsAnimationState()
    {
        switch (CarState)
        {
            case State.Moving:
                return WheelsState.RotateForward;
            case State.Waiting:
            case State.Slows:
                return WheelsState.Idle;
            case State.MoveBack:
                return WheelsState.RotateBackward;
            default:
                throw new Exception("Unexpected state for car wheels: " + CarState);
        }
    }

    protected virtual void UpdateCarcass()
    {
        carcassAnimator.Play(carPrefix + "_move");
    }

    /// <summary>
    /// Instances are created unparented at world positions, so they stay where they spawned when
    /// the car moves on.
    /// </summary>
    protected void SpawnDust(bool small)
    {
        var prefab = small ? smallDust : firstDust;
        for (int i = 0; i < WheelsDustOffsets.Length; i++)
        {
            var instance = Instantiate(prefab);
            instance.transform.localScale = new Vector3(WheelsDustScaleX, 1, 1);
            instance.transform.position = WheelsTransform.position + WheelsDustOffsets[i];
        }
    }

    /// <summary>
    /// Hits within 0.2 s of the last accepted shake are ignored. Otherwise any running shake is
    /// replaced: down 3 units over 0.1 s, then back over 0.3 s. Targets are measured from the idle
    /// Y, so the motion does not build up across hits.
    /// </summary>
    public virtual void ShakeCarcassOnHit()
    {
        var now = Time.time;
        if (now - timeShakeStart < 0.2f)
            return;
        if (sequenceShakeCarcass != null)
            sequenceShakeCarcass.Kill(false);
        timeShakeStart = now;
        var carcTrans = CarcassSprite.transform;
        // OnKill clears the field, so the CarState setter and OnDestroy see null once the sequence
        // ends.
        sequenceShakeCarcass = DOTween.Sequence().OnKill(() => { sequenceShakeCarcass = null; })
            .Append(carcTrans.DOLocalMoveY(carcassIdlePosY - 3, SlowsFrameTime, true)
            .SetEase(Ease.Linear))
            .Append(carcTrans.DOLocalMoveY(carcassIdlePosY, 0.3f, true)
            .SetEase(Ease.Linear));
    }

    public void Flip()
    {
        Flip(transform);
    }

    /// <summary>
    /// Mirrors every descendant recursively but not the root: each one's flipX is toggled and its
    /// local x negated. Calling Flip twice restores the layout.
    /// </summary>
    private void Flip(Transform t)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            var c = t.GetChild(i);
            var sprite = c.GetComponent<SpriteRenderer>();
            if (sprite != null)
            {
                sprite.flipX = !sprite.flipX;
            }
            var pos = c.localPosition;
            c.localPosition = new Vector3(-pos.x, pos.y, pos.z);
            Flip(c);
        }
    }

    protected virtual void CarStateChanged()
    {
    }

    /// <summary>
    /// The event is initialised with an empty delegate, so invoking it with no subscribers does not
    /// throw.
    /// </summary>
    protected void RaiseCarSlowsFinished()
    {
        CarSlowsFinished();
    }

    public enum State
    {
        Moving = 1,
        Waiting = 2,
        Slows = 3,
        MoveBack = 4,
    }

    /// <summary>
    /// The sign gives the rotation direction and 0 means still.
    /// </summary>
    public enum WheelsState
    {
        RotateBackward = -1,
        Idle = 0,
        RotateForward = 1
    }
}
