/*
 * Runs a destructible barricade base: it picks its layered sprites and their positions for the
 * current mission, takes hits with spark, blink and damage-number effects, and plays a staged
 * destruction when its health runs out. Awake clones the zombie spawner and finds the four
 * explosion children, and InitBarricade must follow it to set size, health, sprites, sounds, the
 * blink tween and unit registration. Attacked reduces health, and on the killing hit it
 * unregisters the unit, raises BaseDestroyed and starts CoMainBaseExplosions. That coroutine fires
 * four explosions with debris particles and then raises ExplosionsFinished.
 */
using Communication;
using Communication.Entity.Missions;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.AI;

/// <summary>
/// Behaviour for barricade sprites
/// </summary>
public class BarricadeBehaviour : CommonBaseBehaviour
{
    /// <summary>
    /// Raised from CoMainBaseExplosions once the last explosion's delay has passed. It starts as an
    /// empty delegate, so Invoke needs no null check.
    /// </summary>
    public event Action ExplosionsFinished = () => { };

    /// <summary>
    /// Copied into Width and Depth by InitBarricade.
    /// </summary>
    public const float BarricadeWidth = 88;
    public const float BarricadeDepth = 1000;

    [SerializeField] private SpriteRenderer bg2;
    [SerializeField] private SpriteRenderer bg2Mask;
    [SerializeField] private SpriteRenderer bg1;
    [SerializeField] private SpriteRenderer bg1Mask;
    [SerializeField] private SpriteRenderer fg;
    [SerializeField] private SpriteRenderer fgMask;
    [SerializeField] private Transform zombieNode;
    [SerializeField] private ZombieSpawner zombieSpawnerPrefab;
    /// <summary>
    /// SpawnOneParticle picks one of these controllers at random. The list must not be empty, and
    /// each controller needs at least one clip or only a warning is logged.
    /// </summary>
    [SerializeField] private List<RuntimeAnimatorController> breakParticles;
    [SerializeField] private BarricadeBreakParticle breakParticlePrefab;
    /// <summary>
    /// Indexed by mission set id in GetBarricadeOffsets. Entry 0 is also used for the bandit base.
    /// </summary>
    [SerializeField] private List<BarricadePositions> offsets;

    private GameObject explosionOnDeath;
    private AnimationEventHandler explosion1;
    private AnimationEventHandler explosion2;
    private AnimationEventHandler explosion3;
    private AnimationEventHandler explosion4;

    private ZombieSpawner zombieSpawner;

    public override CreatureTemplate.CreatureType CreatureType
    {
        get { return CreatureTemplate.CreatureType.z_base; }
    }

    public ZombieSpawner ZombieSpawner {
        get { return zombieSpawner; }
    }

    protected override void Awake()
    {
        base.Awake();
        // A separate spawner is cloned for each barricade and parented with worldPositionStays
        // false, so it keeps its prefab-local transform under the barricade.
        zombieSpawner = Instantiate(zombieSpawnerPrefab);
        zombieSpawner.transform.SetParent(transform, false);

        // Requires a child named ExplosionOnDeath holding explosion1 to explosion4, each with an
        // AnimationEventHandler. If any is missing, this throws here.
        explosionOnDeath = transform.Find("ExplosionOnDeath").gameObject;
        explosion1 = explosionOnDeath.transform.Find("explosion1").GetComponent<AnimationEventHandler>();
        explosion2 = explosionOnDeath.transform.Find("explosion2").GetComponent<AnimationEventHandler>();
        explosion3 = explosionOnDeath.transform.Find("explosion3").GetComponent<AnimationEventHandler>();
        explosion4 = explosionOnDeath.transform.Find("explosion4").GetComponent<AnimationEventHandler>();
    }

    /// <summary>
    /// Call after Awake. Health comes from the mission HP cast to int, with a shield of 0. The unit
    /// is registered only after sprites, sounds and the tween are set up.
    /// </summary>
    public void InitBarricade(UnitTeam team)
    {
        Init(team);
        Width = BarricadeWidth;
        Depth = BarricadeDepth;
        HealthPoints = new HealthPoints((int)GameController.Settings.Mission.HP, 0);
        HealthBar.Init(HealthPoints);
        InitSprites(GameController.Settings.Mission);
        InitSounds();
        zombieNode.gameObject.SetActive(true);
        InitMasksTween();
        Type = UnitType.Base;
        GameController.Instance.UnitRegister.RegisterUnit(this);
    }

    /// <summary>
    /// The hit sound plays before the dead and null-dealer checks, so even ignored hits are heard.
    /// Returns true only on the hit that empties health.
    /// </summary>
    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        PlayBarricadeAttackedSound();
        if (IsDead || dealer == null)
        {
            return false;
        }

        // An optional hit transform in the options marks where the blow landed, and it drives both
        // the spark and the damage text.
        Transform t = options.TryGet<Transform>(AttackOption.TransformPosition, null);
        if (t != null)
        {
            SpawnSparkOnHit(t.position);
        }

        base.Attacked(dealer, damage, dmgType, dmgDirX, options);

        Vector3 shit = Vector3.zero;
        if (t != null)
        {
            shit = t.position;
        }
        else
        {
            BossBehaviour boss = null;
            if (dealer is BossBehaviour)
            {
                boss = (BossBehaviour)dealer;
            }
            shit = boss == null ? dealer.XYZ : XYZ - new Vector3(20, 0, 0);
        }

        // Whether damage skips the shield defaults to false when the option is absent.
        HealthPoints.Subtract(damage, options.TryGet<bool>(AttackOption.DamagePastShield, false));
        DoBlinkOnHit();
        SpawnDamageTextOnHit(shit + new Vector3(20, 0, 0), damage);

        // Checked again after the subtraction, so only the hit that crosses to empty starts the
        // destruction.
        if (IsDead)
        {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
            RaiseBaseDestroyed();
            StartCoroutine(CoMainBaseExplosions());
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts explosion1 at once, then explosions 2, 3 and 4 at 0.4 s steps of fixed time, which is
    /// about 1.6 s until ExplosionsFinished. bg1 fades out over 0.3 s when explosion2 starts, and
    /// bg2 when explosion3 starts. Each explosion hides itself on its animation event, and
    /// explosion4's event also hides the whole ExplosionOnDeath node.
    /// </summary>
    private IEnumerator CoMainBaseExplosions()
    {
        float delay = 0.4f;

        explosionOnDeath.SetActive(true);

        // Debris from all four explosions is grouped under this new root-level object.
        GameObject particleContainer = new GameObject("BarricadeDestroyingParticles");

        PlayBarricadeExplosionSound();

        explosion1.gameObject.SetActive(true);
        StartCoroutine(SpawnBarricadeParticles(explosion1.gameObject, particleContainer.transform));
        explosion1.AnimationEvent = () => {
            explosion1.gameObject.SetActive(false);
        };

        // Waits in WaitForFixedUpdate steps against Time.fixedTime, so the 0.4 s follows scaled
        // game time.
        float endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return new WaitForFixedUpdate();
        }

        DOTween.ToAlpha(() => { return bg1.color; }, x => { bg1.color = x; }, 0, 0.3f);
        explosion2.gameObject.SetActive(true);
        StartCoroutine(SpawnBarricadeParticles(explosion2.gameObject, particleContainer.transform));
        explosion2.AnimationEvent = () => {
            explosion2.gameObject.SetActive(false);
        };

        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return new WaitForFixedUpdate();
        }

        DOTween.ToAlpha(() => { return bg2.color; }, x => { bg2.color = x; }, 0, 0.3f);

        explosion3.gameObject.SetActive(true);
        StartCoroutine(SpawnBarricadeParticles(explosion3.gameObject, particleContainer.transform));
        explosion3.AnimationEvent = () => {
            explosion3.gameObject.SetActive(false);
        };

        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return new WaitForFixedUpdate();
        }

        explosion4.gameObject.SetActive(true);
        StartCoroutine(SpawnBarricadeParticles(explosion4.gameObject, particleContainer.transform));
        explosion4.AnimationEvent = () => {
            explosion4.gameObject.SetActive(false);
            explosionOnDeath.SetActive(false);
        };

        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return new WaitForFixedUpdate();
        }

        ExplosionsFinished.Invoke();
    }

    /// <summary>
    /// Event missions return at once and keep the sprites already on the prefab.
    /// </summary>
    private void InitSprites(MissionInfo missionInfo)
    {
        if (missionInfo.IsEvent)
        {
            return;
        }

        int idSet = missionInfo.SetId;
        SpriteHolder spriteHolder = null;
        //barricade
        if (HasBandits(missionInfo))
        {
            // Bandit missions use the banditsbase bundle, and idSet is reset to 0 so offsets entry
            // 0 is used instead of the mission's set id.
            idSet = 0;
            spriteHolder = GameController.Instance.AssetBundleLoaderBanditsBase.LoadBundle("banditsbase").Sprites;
        }
        else
        {
            spriteHolder = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle(missionInfo.SetId.ToString()).Barricade;
        }

        bg1.sprite = spriteHolder.GetSprite("bg1");
        bg1Mask.sprite = spriteHolder.GetSprite("bg1_mask");
        bg2.sprite = spriteHolder.GetSprite("bg2");
        bg2Mask.sprite = spriteHolder.GetSprite("bg2_mask");
        fg.sprite = spriteHolder.GetSprite("fg");
        fgMask.sprite = spriteHolder.GetSprite("fg_mask");

        // Chosen by idSet, not missionInfo.SetId, so that bandit missions get entry 0.
        BarricadePositions offsets = GetBarricadeOffsets(idSet);

        bg1.transform.localPosition = offsets.Background1;
        // Each mask sits 0.01 along negative z from its sprite, at the same x and y.
        bg1Mask.transform.localPosition = offsets.Background1 + Vector3.back * 0.01f;

        bg2.transform.localPosition = offsets.Background2;
        bg2Mask.transform.localPosition = offsets.Background2 + Vector3.back * 0.01f;

        fg.transform.localPosition = offsets.Foreground;
        fgMask.transform.localPosition = offsets.Foreground + Vector3.back * 0.01f;
    }

    /// <summary>
    /// There is no bounds check, so a setId outside the offsets list throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public BarricadePositions GetBarricadeOffsets(int setId)
    {
        return offsets[setId];
    }

    private IEnumerator SpawnBarricadeParticles(GameObject parent, Transform container)
    {
        // Integer Random.Range excludes its maximum, so each count is 1 or 2.
        int countRotating = UnityEngine.Random.Range(1, 3);
        int countFixed = UnityEngine.Random.Range(1, 3);

        // One iteration per frame. With countRotating 2 and countFixed 1, frame 0 spawns one of
        // each kind and frame 1 spawns only a rotating piece.
        for (int i = 0; i < Math.Max(countRotating, countFixed); i++)
        {
            if (i < countFixed)
            {
                SpawnOneParticle(parent, container);
            }

            if (i < countRotating)
            {
                BarricadeBreakParticle breakParticle = Instantiate(breakParticlePrefab);
                breakParticle.Init(parent.transform.position, container);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Builds a sprite plus animator debris piece beside the explosion. side picks left (-1) or
    /// right (+1), x moves 35 to 79 units that way, and z shifts by -15 to 15. y is -3 plus
    /// ApplySpriteOffsetY for the new z, and the x scale of -side mirrors the sprite to match its
    /// side.
    /// </summary>
    private void SpawnOneParticle(GameObject parent, Transform container)
    {
        GameObject particle = new GameObject("BarricadeParticle");
        particle.transform.SetParent(container, true);
        int side = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;
        float offX = UnityEngine.Random.Range(35, 80) * side;
        float offZ = UnityEngine.Random.Range(-15, 16);
        float x = parent.transform.position.x + offX;
        float y = -3f;
        float z = parent.transform.position.z + offZ;
        particle.transform.position = new Vector3(x, y + ApplySpriteOffsetY.Get(z), z);
        particle.transform.localScale = new Vector3(-side, 1, 1);
        particle.AddComponent<SpriteRenderer>();
        Animator animator = particle.AddComponent<Animator>();

        // With an empty breakParticles list, Range(0, 0) returns 0 and the index throws.
        int idAnim = UnityEngine.Random.Range(0, breakParticles.Count);
        animator.runtimeAnimatorController = breakParticles[idAnim];
        if (animator.runtimeAnimatorController.animationClips.Length < 1)
        {
            Debug.LogWarning("Not found animation for broken part of barricade!", this);
        }
        else
        {
            animator.Play(animator.runtimeAnimatorController.animationClips[0].name);
        }
    }

    /// <summary>
    /// Parses the mission's main-wave deck string and returns true at the first creature item whose
    /// type is a bandit. An empty deck returns false.
    /// </summary>
    bool HasBandits(MissionInfo mission)
    {
        List<DeckItem> deckItems = Spawner.ParseDeckFromString(mission.ZombieMainWave);
        foreach (DeckItem item in deckItems)
        {
            if (item.Type == DeckItem.ItemType.Creature && UnitsManager.IsBandit(item.CreatureType))
            {
                return true;
            }
        }
        return false;
    }
}
