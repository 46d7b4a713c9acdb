/*
 * Drives the visible side of one battle unit. It loads the unit's animator controller and plays
 * animator states by hash. Animation events are routed to delegates stored per state. After
 * BehaviourAdded links the sibling CommonBehaviour, the unit reacts to its fire hits, freezing and
 * death: it shows burning smoke, hands the smoke over to the corpse, or fades out and destroys
 * itself. Rage buff, smoke, morale animation and unit button are created on first use and reused
 * after that. Init depends on the ColorController that Awake adds.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static FearAndRageAnimation;

public class BattleUnit : MonoBehaviour
{
    public delegate void AnimationEventDelegate();

    [SerializeField] private Animator animator = null;
    [SerializeField] private ApplySpriteOffsetY spriteContainer = null;
    [SerializeField] private AudioSource audioSource = null;
    [SerializeField] private CapsuleCollider capsuleCollider = null;
    [SerializeField] private AnimationEventHandler animationEventHandler = null;
    [SerializeField] private ParticleSystem rageParticleSystem;
    [SerializeField] private ParticleSystem shieldParticleSystem;
    [SerializeField] private SpriteRenderer glow = null;
    [SerializeField] private Sprite redGlowSprite = null;
    [SerializeField] private Sprite blueGlowSprite = null;
    [SerializeField] private Color burningDarkest = Color.white;
    [SerializeField] private Color burningInitial = Color.white;
    [SerializeField] private RuntimeAnimatorController burningController = null;
    [SerializeField] private Vector3 blackSmokeOffset;
    [SerializeField] private BattleUnitEffects battleUnitEffects;
    [SerializeField] private Transform fearAnimationPlace;
    [SerializeField] private BattleUnitButton battleUnitButtonPrefab;

    /// <summary>
    /// Keyed by state short-name hash. An entry stays until ClearEventDelegate removes it, so
    /// replaying a clip without a delegate keeps firing the earlier one.
    /// </summary>
    private readonly Dictionary<int, AnimationEventDelegate> eventDelegates = new Dictionary<int, AnimationEventDelegate>();

    private CommonBehaviour behaviour;
    private int paramHashMovePPS;
    private bool wasBurned;
    /// <summary>
    /// True only while a delegate runs. If that delegate starts a new clip, PlayClip skips the
    /// forced animator.Update(0).
    /// </summary>
    private bool isInAnimationEvent;
    private SpriteRenderer animatorSprite;
    private FxBuff rageEffect;
    private FxBlackSmoke blackSmoke;
    private bool denyChangeAnimatorColor;
    private FearAndRageAnimation fearAndRageAnimation;
    private BattleUnitButton battleUnitButtonInstance;

    public Animator Animator { get { return animator; } }
    public SpriteRenderer AnimatorSprite { get { return animatorSprite; } }
    public AnimationEventHandler AnimationHandler { get { return animationEventHandler; } }
    public ApplySpriteOffsetY SpriteContainer { get { return spriteContainer; } }
    public AudioSource AudioSource { get { return audioSource; } }
    public CapsuleCollider CapsuleCollider { get { return capsuleCollider; } }
    public CommonBehaviour Behaviour { get { return behaviour; } }
    public BattleUnitColorController ColorController { get; private set; }
    public Color BurningInitial { get { return burningInitial; } set { burningInitial = value; } }
    public Color BurningDarkest { get { return burningDarkest; } set { burningDarkest = value; } }
    /// <summary>
    /// Latches one way: setting true sticks, and setting false throws.
    /// </summary>
    public bool WasBurned
    {
        get
        {
            return wasBurned;
        }
        set
        {
            if (!value)
                throw new Exception("Can't return was burned to false");

            wasBurned = true;
        }
    }
    public Vector3 SpriteScale
    {
        get
        {
            return animator.transform.localScale;
        }
        set
        {
            animator.transform.localScale = value;
        }
    }
    /// <summary>
    /// normalizedTime keeps growing across loops, so a looping state reads as ended from its first
    /// full pass onward.
    /// </summary>
    public bool IsClipEnded
    {
        get
        {
            return animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1;
        }
    }
    public float AnimatorMovePPS
    {
        get
        {
            return animator.GetFloat(paramHashMovePPS);
        }
        set
        {
            animator.SetFloat(paramHashMovePPS, value);
        }
    }

    public enum GlowType
    {
        Red,
        Blue
    }

    private void Awake()
    {
        // Hashed once so AnimatorMovePPS skips the string lookup on every access.
        paramHashMovePPS = Animator.StringToHash("MovePPS");
        // Every animation event from the handler comes here; OnDestroy unhooks it.
        animationEventHandler.AnimationEvent = OnAnimationEvent;
        ColorController = gameObject.AddComponent<BattleUnitColorController>();
        ColorController.Init(this);
    }

    private void OnDestroy()
    {
        animationEventHandler.AnimationEvent = null;
        if (Behaviour != null)
        {
            Behaviour.WasAttacked -= OnUnitAttacked;
            Behaviour.FreezeEffectChanged -= OnFreezeChanged;
        }
    }

    /// <summary>
    /// Returns false, with a warning, when the bundle or its Animator is missing, and leaves the
    /// current controller unchanged. The z_blackSkeleton type starts with its shield particles on.
    /// </summary>
    public bool Init(CreatureTemplate.CreatureType unitType, Color overrideColor)
    {
        UnitDataScriptableObject unitPrefabData = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(unitType, true);
        RuntimeAnimatorController animatorController = unitPrefabData != null ? unitPrefabData.Animator : null;
        if (animatorController == null)
        {
            Debug.LogWarning("Animator controller not found: " + unitType);
            return false;
        }
        animator.runtimeAnimatorController = animatorController;
        animatorSprite = Animator.GetComponent<SpriteRenderer>();
        ColorController.SetBackgroundColor(overrideColor);

        if (unitType == CreatureTemplate.CreatureType.z_blackSkeleton)
        {
            SetShieldEffects(true);
        }

        BattleDebugEffects.Instance.ShowForUnitCollider(unitType, this);
        return true;
    }

    public void SetBonusRageEffects(bool isActive)
    {
        if (isActive)
        {
            // Only one buff instance exists while active. A destroyed Unity object compares equal
            // to null, so the next activation after a deactivation creates a new one.
            if (rageEffect == null)
            {
                rageEffect = Instantiate<FxBuff>(GameController.Instance.BattleEffects.FxBuff);
                rageEffect.transform.SetParent(SpriteContainer.transform, false);
                rageEffect.Init(BuffManager.Type.EnhancedTeam, false, 0.47f);
            }

            rageParticleSystem.gameObject.SetActive(true);
            rageParticleSystem.Play();
        }
        else
        {
            if (rageEffect != null)
                Destroy(rageEffect.gameObject);

            // Fades the particles over 0.5 s and only then stops them.
            Colors.HideParticles(rageParticleSystem, 0.5F, () =>
            {
                rageParticleSystem.Stop();
            });
        }
    }

    public void SetGlowEffect(bool isActive, GlowType glowType)
    {
        // The sprite changes only on activation; hiding keeps the last glow sprite.
        if (isActive)
        {
            switch (glowType)
            {
                case GlowType.Red:
                    glow.sprite = redGlowSprite;
                    break;
                case GlowType.Blue:
                    glow.sprite = blueGlowSprite;
                    break;
            }
        }
        glow.gameObject.SetActive(isActive);
    }

    public void SetShieldEffects(bool isActive)
    {
        if (isActive)
        {
            shieldParticleSystem.gameObject.SetActive(true);
            shieldParticleSystem.Play();
        }
        else
        {
            shieldParticleSystem.Stop();
        }
    }

    public int GetClip(string name)
    {
        int id = Animator.StringToHash(name);
        // Returns 0 when layer 0 has no such state, so 0 means "not found". A real state that
        // hashes to 0 would look the same, which is why it throws.
        if (Animator.HasState(0, id))
        {
            if (id == 0)
                throw new UnityException("State hash is 0");
            return id;
        }
        return 0;
    }

    private void OnAnimationEvent()
    {
        isInAnimationEvent = true;
        // Picks the delegate for whichever state is current on layer 0. Events from states with no
        // delegate are ignored.
        int clip = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        eventDelegates.TryGetValue(clip, out AnimationEventDelegate del);
        if (del != null)
            del();
        isInAnimationEvent = false;
    }

    public void PlayClip(int clip, AnimationEventDelegate eventDelegate = null)
    {
        if (eventDelegate != null)
            eventDelegates[clip] = eventDelegate;

        // Animator.Play normally applies on the next animator update. Update(0) applies it now, so
        // IsPlayingClip and the state info report the new clip in the same frame.
        animator.Play(clip, 0, 0.0001f);
        if (!isInAnimationEvent)
            animator.Update(0);
        if (Behaviour != null)
            Behaviour.ClipChangingCallback(clip);
    }

    public void ClearEventDelegate(int clip)
    {
        bool isRemoved = eventDelegates.Remove(clip);
        if (!isRemoved)
            Debug.LogWarning("BattleUnit.ClearEventDelegate, event delegate not found for unit" + name);
    }

    public bool IsPlayingClip(int clip)
    {
        return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == clip;
    }

    /// <summary>
    /// Call only after the CommonBehaviour component is on this object. Otherwise GetComponent
    /// gives null and the subscriptions throw. Died is unsubscribed in OnUnitDied rather than in
    /// OnDestroy.
    /// </summary>
    public void BehaviourAdded()
    {
        behaviour = GetComponent<CommonBehaviour>();
        Behaviour.WasAttacked += OnUnitAttacked;
        Behaviour.Died += OnUnitDied;
        Behaviour.FreezeEffectChanged += OnFreezeChanged;
    }

    private void OnUnitAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        // Reacts only to fire damage, and only when FireManager reports this unit burning. The
        // smoke is created once, under the sprite container at blackSmokeOffset.
        if (dmgType == DamageType.Fire)
        {
            if (Behaviour == null || !GameController.Instance.FireManager.IsTargetBurning(Behaviour))
                return;

            ColorController.UpdateFireColor(false);

            if (blackSmoke == null)
            {
                blackSmoke = Instantiate(GameController.Instance.BattleEffects.FxBlackSmoke);
                blackSmoke.transform.SetParent(spriteContainer.transform, false);
                blackSmoke.transform.localPosition = blackSmokeOffset;
            }
        }
    }

    private void OnUnitDied(ICommonBehaviour behaviour, bool disintegrated)
    {
        // Unsubscribed first so a unit's death is handled once.
        Behaviour.Died -= OnUnitDied;
        // Branches on the behaviour's own Disintegrated property, not the disintegrated argument.
        // A disintegrated unit drops its smoke and morale indications, waits out the corpse
        // lifetime for its creature type, then fades and destroys. Otherwise the smoke moves to
        // the corpse and the behaviour is destroyed at once.
        if (Behaviour.Disintegrated)
        {
            KillSmoke();
            StopAllMoraleIndications();
            StartCoroutine(CoHideAndDestroy(CorpseManager.GetCorpseLifeTime(behaviour.CreatureType)));
        }
        else
        {
            MoveSmokeToCorpse();
            Behaviour.Destroy();
        }
    }

    private void OnFreezeChanged(ICommonBehaviour unit)
    {
        // Freezing puts out the smoke.
        if (unit.IsFreezed)
            KillSmoke();
    }

    public void KillSmoke()
    {
        if (blackSmoke != null)
        {
            blackSmoke.Kill();
            // Clearing the field lets the next fire hit create fresh smoke.
            blackSmoke = null;
        }
    }

    public void SetBurningDisintegation()
    {
        ColorController.SetFireDisintegrationColor();
        // Swaps to the burning controller, so clips played after this come from it.
        animator.runtimeAnimatorController = burningController;
    }

    private void MoveSmokeToCorpse()
    {
        if (blackSmoke == null)
            return;

        // Reparented to the unit's parent, keeping its world position, so the smoke can stay after
        // the unit goes. It is killed 4.6 s later.
        blackSmoke.transform.SetParent(gameObject.transform.parent, true);
        blackSmoke.DelayedKill(4.6f);

        if (behaviour is CommonUnitBehaviour unitBehaviour)
        {
            Vector3 dir = blackSmoke.transform.localPosition + FireManager.GetDeadFireOffset(unitBehaviour.PositionDirectionOffsetOnDeath);
            const float duration = 0.5f;
            // With duration 0.5, which is below 4.6, moveDuration is 0.5. If duration were raised
            // to 4.6 or more, the move would be capped at 4.5 s so it ends before the kill.
            float moveDuration = duration >= 4.6f ? 4.5f : duration;
            blackSmoke.transform.DOLocalMove(dir, moveDuration);
        }
    }

    public BattleUnitButton GetBattleUnitButtonInstance(float offsetY)
    {
        // offsetY is used only when the button is first created; later calls return the existing
        // button where it is.
        if (battleUnitButtonInstance == null)
        {
            battleUnitButtonInstance = Instantiate(battleUnitButtonPrefab);
            battleUnitButtonInstance.transform.SetParent(SpriteContainer.transform, false);
            // Set in world space after parenting: x from the unit, y raised by offsetY, z forced
            // to 0.
            battleUnitButtonInstance.transform.position = new Vector3(transform.position.x, transform.position.y + offsetY, 0f);
        }
        return battleUnitButtonInstance;
    }
    private IEnumerator CoHideAndDestroy(float delay)
    {
        yield return new WaitForSeconds(delay);

        // animatorSprite is null when Init never got a controller. In that case there is nothing
        // to fade, so destruction is immediate.
        if (animatorSprite != null)
        {
            ColorController.Hide(Destroy);
        }
        else
        {
            Destroy();
        }
    }

    /// <summary>
    /// Prefers the behaviour's own teardown and destroys this GameObject directly only when no
    /// behaviour was linked.
    /// </summary>
    private void Destroy()
    {
        if (behaviour != null)
        {
            behaviour.Destroy();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void StartMoraleIndication(AnimationType type)
    {
        // The morale animation is created under fearAnimationPlace on first use. The stop methods
        // do nothing before that.
        if (fearAndRageAnimation == null)
        {
            fearAndRageAnimation = Instantiate<FearAndRageAnimation>(battleUnitEffects.FearAndRageAnimation, fearAnimationPlace, false);
        }
        fearAndRageAnimation.StartIndication(type);
    }

    public void StopMoraleIndication(AnimationType type)
    {
        if (fearAndRageAnimation != null)
        {
            fearAndRageAnimation.StopIndication(type);
        }
    }

    public void StopAllMoraleIndications()
    {
        if (fearAndRageAnimation != null)
        {
            fearAndRageAnimation.StopAllIndications();
        }
    }

    public void DestroyCollider()
    {
        if (capsuleCollider != null)
        {
            // Object.Destroy is deferred to the end of the frame, so the collider is disabled
            // first to stop hits within this frame. The null field lets later calls and the gizmo
            // skip it.
            capsuleCollider.enabled = false;
            Destroy(capsuleCollider);
            capsuleCollider = null;
        }
    }

    private void OnDrawGizmos()
    {
        if (capsuleCollider != null)
        {
            Gizmos.color = Color.white;
            // Draws a sphere at the transform's position with the collider's radius. It ignores
            // the collider's center and height.
            Gizmos.DrawSphere(transform.position, capsuleCollider.radius);
        }
    }
}
