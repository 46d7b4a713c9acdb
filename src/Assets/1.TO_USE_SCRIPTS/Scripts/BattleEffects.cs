/*
 * Keeps serialized references to the battle's effect prefabs, grouped by the component each prefab
 * carries, and hands them out through read-only properties. Nothing in the class assigns a slot,
 * so each is filled in the Unity Inspector, and a slot left empty reads back as null through its
 * property. The properties return the stored reference itself; nothing here instantiates or copies
 * it.
 */
using UnityEngine;

/// <summary>
/// Prefabs of the battle's effects, one place for the scene to hold them (GameController.BattleEffects).
/// </summary>
public class BattleEffects : MonoBehaviour
{
    /// <summary>
    /// Unity stores a serialized value under its field name, so renaming any field here drops its
    /// assignment in saved scenes and prefabs. Each slot is typed by a component, so the Inspector
    /// accepts only an object carrying that component. This slot and the next four all share
    /// FxDustExplosion, so the effect a caller gets depends only on which property it reads.
    /// Swapping two assignments between them raises no error.
    /// </summary>
    [SerializeField] private FxDustExplosion fxDustExplosionPrefab;
    [SerializeField] private FxDustExplosion fxHealCrossPrefab;
    [SerializeField] private FxDustExplosion witchCryPrefab;
    [SerializeField] private FxDustExplosion fxHeadPrefab;
    [SerializeField] private FxDustExplosion fxLightningPrefab;
    [SerializeField] private AnimatedBattleFx animatedBattleFxPrefab;
    [SerializeField] private FxBulletHit fxBulletHitPrefab;

    /// <summary>
    /// The eight FadingBattleFx slots that start here work the same way: the type does not tell
    /// them apart, only the property read does.
    /// </summary>
    [SerializeField] private FadingBattleFx fxBloodSplashPrefab;
    [SerializeField] private FadingBattleFx fxBloodShotPrefab;
    [SerializeField] private FadingBattleFx fxBloodExplosionPrefab;
    [SerializeField] private FadingBattleFx fxAlienDeathExplosionPrefab;
    [SerializeField] private FadingBattleFx fxBigSparkPrefab;
    [SerializeField] private FadingBattleFx fxCommonBloodPrefab;
    [SerializeField] private FadingBattleFx fxPoisonBloodPrefab;
    [SerializeField] private FadingBattleFx fxDeathBloodPrefab;
    [SerializeField] private FxCritEffect fxCritEffextPrefab;

    [SerializeField] private FxDamageText fxDamageTextPrefab;
    [SerializeField] private FxHealthBar fxHealthBarPrefab;
    [SerializeField] private FxBalloon fxBalloonPrefab;
    [SerializeField] private FxEarnedResourceText fxEarnedResourceTextPrefab;

    [SerializeField] private FxBlackSmoke fxBlackSmokePrefab;
    [SerializeField] private FxBurning fxBurningPrefab;
    [SerializeField] private FxBuff fxBuffPrefab;
    [SerializeField] private FxLoot fxLootPrefab;
    [SerializeField] private FxLootItem fxLootItemPrefab;
    [SerializeField] private FxCreatureCorpse fxCreatureCorpsePrefab;
    [SerializeField] private FxDecal fxDecalPrefab;

    [SerializeField] private ShielderSmoke shielderSmokePrefab;
    /// <summary>
    /// This slot is typed as SpriteRenderer rather than a script of its own, so any object with a
    /// SpriteRenderer fits it.
    /// </summary>
    [SerializeField] private SpriteRenderer redCrossPrefab;

    /// <summary>
    /// These getters have no setters and the fields are private, so readers cannot replace a slot
    /// at run time. Every reader sees the prefab assigned in the scene. The property names are not
    /// serialized, so they can be renamed without losing assignments.
    /// </summary>
    public FxDustExplosion FxDustExplosion { get { return fxDustExplosionPrefab; } }
    public FxDustExplosion FxHealCross { get { return fxHealCrossPrefab; } }
    public FxDustExplosion WitchCry { get { return witchCryPrefab; } }
    public FxDustExplosion FxHead { get { return fxHeadPrefab; } }
    public FxDustExplosion FxLightning { get { return fxLightningPrefab; } }
    public AnimatedBattleFx AnimatedBattleFx { get { return animatedBattleFxPrefab; } }
    public FxBulletHit FxBulletHit { get { return fxBulletHitPrefab; } }

    public FadingBattleFx FxBloodSplash { get { return fxBloodSplashPrefab; } }
    public FadingBattleFx FxBloodShot { get { return fxBloodShotPrefab; } }
    public FadingBattleFx FxBloodExplosion { get { return fxBloodExplosionPrefab; } }
    public FadingBattleFx FxAlienDeathExplosion { get { return fxAlienDeathExplosionPrefab; } }
    public FadingBattleFx FxBigSpark { get { return fxBigSparkPrefab; } }
    public FadingBattleFx FxCommonBlood { get { return fxCommonBloodPrefab; } }
    public FadingBattleFx FxPoisonBlood { get { return fxPoisonBloodPrefab; } }
    public FadingBattleFx FxDeathBlood { get { return fxDeathBloodPrefab; } }
    public FxCritEffect FxCritEffext { get { return fxCritEffextPrefab; } }

    public FxDamageText FxDamageText { get { return fxDamageTextPrefab; } }
    public FxHealthBar FxHealthBar { get { return fxHealthBarPrefab; } }
    public FxBalloon FxBalloon { get { return fxBalloonPrefab; } }
    public FxEarnedResourceText FxEarnedResourceText { get { return fxEarnedResourceTextPrefab; } }

    public FxBlackSmoke FxBlackSmoke { get { return fxBlackSmokePrefab; } }
    public FxBurning FxBurning { get { return fxBurningPrefab; } }
    public FxBuff FxBuff { get { return fxBuffPrefab; } }
    public FxLoot FxLoot { get { return fxLootPrefab; } }
    public FxLootItem FxLootItem { get { return fxLootItemPrefab; } }
    public FxCreatureCorpse FxCreatureCorpse { get { return fxCreatureCorpsePrefab; } }
    public FxDecal FxDecal { get { return fxDecalPrefab; } }

    public ShielderSmoke ShielderSmokePrefab { get { return shielderSmokePrefab; } }
    public SpriteRenderer RedCrossPrefab { get { return redCrossPrefab; } }

    // the strike keeps its source unit while its effects run, so every strike gets its own spawner
    public FxLightingSpawner FxLightingSpawner { get { return new FxLightingSpawner(); } }
}
