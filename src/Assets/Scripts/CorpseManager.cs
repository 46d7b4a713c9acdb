/*
 * Turns dead human and zombie units into corpse effects and, for types listed in a static table,
 * later respawns a creature from the corpse. On each UnitDied event a corpse is instantiated under
 * a shared holder, tracked in corpses and given a lifetime. When that ends, OnCorpseLifeTimeEnded
 * removes it and either fades it or spawns the mapped creature through a team spawner and leaves a
 * death decal. A resurrection counter carried with each spawn caps how many times a unit comes
 * back. Dispose must be called to stop listening to the unit register.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class CorpseManager : IDisposable
{
    /// <summary>
    /// Keyed by the dying unit's type; a type without an entry never resurrects. Filled once in the
    /// static constructor and only read afterwards.
    /// </summary>
    private static Dictionary<CreatureTemplate.CreatureType, ResurrectInfo> resurrectInfos;

    private UnitRegister unitRegister;
    private Transform corpsesHolder;
    private List<FxCreatureCorpse> corpses = new List<FxCreatureCorpse>();

    #region ResurrectInfo
    public class ResurrectInfo
    {
        public CreatureTemplate.CreatureType ResurrectTo { get; private set; }
        public int MaxResurrectCount { get; private set; }
        public ResurrectTime CorpseResurrectTime { get; private set; }

        public static ResurrectInfo Create(CreatureTemplate.CreatureType resurrectTo)
        {
            // Shorter Create overloads default to one resurrection and a 10 second corpse lifetime
            // with a spread of 1.
            return Create(resurrectTo, 1, new ResurrectTime());
        }

        public static ResurrectInfo Create(CreatureTemplate.CreatureType resurrectTo, int maxResurrectCount)
        {
            return Create(resurrectTo, maxResurrectCount, new ResurrectTime());
        }

        public static ResurrectInfo Create(CreatureTemplate.CreatureType resurrectTo, ResurrectTime corpseResurrectTime)
        {
            return Create(resurrectTo, 1, corpseResurrectTime);
        }

        public static ResurrectInfo Create(CreatureTemplate.CreatureType resurrectTo, int maxResurrectCount, ResurrectTime corpseResurrectTime)
        {
            return new ResurrectInfo()
            {
                ResurrectTo = resurrectTo,
                MaxResurrectCount = maxResurrectCount,
                CorpseResurrectTime = corpseResurrectTime
            };
        }
    }
    #endregion

    #region ResurrectTime

    public class ResurrectTime
    {
        public const float DefaultCorpseLifeTime = 10.0f;
        private const float DefaultRandomDelta = 1.0f;

        public float CorpseLifeTime { get; private set; }
        public float CorpseLifeTimeDelta { get; private set; }

        public ResurrectTime()
        {
            CorpseLifeTime = DefaultCorpseLifeTime;
            CorpseLifeTimeDelta = DefaultRandomDelta;
        }
        
        public ResurrectTime(float corpseLifeTime, float corpseLifeTimeDelta)
        {
            CorpseLifeTime = corpseLifeTime;
            CorpseLifeTimeDelta = corpseLifeTimeDelta;
        }

        public float GetRandomCorpseLifeTime()
        {
            // With the defaults this gives a value from 9 to 11 seconds; float Random.Range
            // includes both ends.
            return CorpseLifeTime + UnityEngine.Random.Range(-CorpseLifeTimeDelta, CorpseLifeTimeDelta);
        }
    }

    #endregion

    static CorpseManager()
    {
        var ri = new Dictionary<CreatureTemplate.CreatureType, ResurrectInfo>();

        // Dictionary.Add throws on a repeated key, so each type may appear once. z_undead maps to
        // itself with a cap of 5, and h_saw's corpse gets zero lifetime and no spread.
        ri.Add(CreatureTemplate.CreatureType.h_naked, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_naked));
        ri.Add(CreatureTemplate.CreatureType.h_glenn, ResurrectInfo.Create(CreatureTemplate.CreatureType.h_glenn2));
        ri.Add(CreatureTemplate.CreatureType.h_glenn2, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke, 2));
        ri.Add(CreatureTemplate.CreatureType.h_puke, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke));
        ri.Add(CreatureTemplate.CreatureType.h_builder, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_builder));
        ri.Add(CreatureTemplate.CreatureType.h_chopper, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke));
        ri.Add(CreatureTemplate.CreatureType.h_farmer, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke));
        ri.Add(CreatureTemplate.CreatureType.h_charlotte, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke));
        ri.Add(CreatureTemplate.CreatureType.h_carlos, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke));
        ri.Add(CreatureTemplate.CreatureType.h_cop, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_cop));
        ri.Add(CreatureTemplate.CreatureType.h_cheechmarin, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_cheechmarin));
        ri.Add(CreatureTemplate.CreatureType.h_firefighter, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_firefighter));
        ri.Add(CreatureTemplate.CreatureType.h_jailer, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke));
        ri.Add(CreatureTemplate.CreatureType.z_undead, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_undead, 5));
        ri.Add(CreatureTemplate.CreatureType.h_jailerrifle, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_puke));
        ri.Add(CreatureTemplate.CreatureType.h_medic, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_witch));
        ri.Add(CreatureTemplate.CreatureType.h_judi, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_girl));
        ri.Add(CreatureTemplate.CreatureType.h_saw, ResurrectInfo.Create(CreatureTemplate.CreatureType.z_monk, new ResurrectTime(0, 0)));

        resurrectInfos = ri;
    }

    public CorpseManager(UnitRegister unitRegister)
    {
        this.unitRegister = unitRegister;
        unitRegister.UnitDied += OnUnitDied;
    }

    public bool HasCorpses
    {
        get { return corpses.Count > 0; }
    }

    public static ResurrectInfo GetResurrectingInfo(CreatureTemplate.CreatureType creature)
    {
        // Throws for types without an entry; callers check IsResurrectingCreature first.
        if (!IsResurrectingCreature(creature))
        {
            throw new Exception("Trying get resurrecting info for non resurrecting creature: " + creature);
        }
        return resurrectInfos[creature];
    }

    public static float GetCorpseLifeTime(CreatureTemplate.CreatureType creature)
    {
        // Base lifetime only, without the spread GetRandomCorpseLifeTime adds.
        if (!IsResurrectingCreature(creature)) return ResurrectTime.DefaultCorpseLifeTime;
        return resurrectInfos[creature].CorpseResurrectTime.CorpseLifeTime;
    }

    public static bool IsResurrectingCreature(CreatureTemplate.CreatureType creature)
    {
        return resurrectInfos.ContainsKey(creature);
    }

    public void Dispose()
    {
        unitRegister.UnitDied -= OnUnitDied;
    }

    private void OnUnitDied(ICommonBehaviour unit)
    {
        if (unit is CommonHumanBehaviour || unit is ZombieBehaviour)
        {
            // Disintegrated units leave no corpse; both checked behaviour types are then read as
            // CommonUnitBehaviour.
            if ((unit as CommonUnitBehaviour).Disintegrated) return;
            SpawnCorpse((CommonUnitBehaviour)unit);
        }
    }

    public bool UnitIgnoresFatalDamageDirection(CreatureTemplate.CreatureType unit)
    {
        // Only z_cop; its corpse faces its move direction instead of away from the killing blow.
        if (unit == CreatureTemplate.CreatureType.z_cop)
        {
            return true;
        }
        return false;
    }

    private Sprite GetDecal(CreatureTemplate.CreatureType type, Decal decalType)
    {
        var unitData = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(type);
        Sprite sprite = null;
        if (unitData !=  null)
        {
            switch (decalType)
            {
                case Decal.Death:
                    {
                        sprite = unitData.SpriteAfterDeath;
                    }
                    break;
                case Decal.Spawn:
                    {
                        sprite = unitData.SpriteAfterSpawn;
                    }
                    break;
            }
        }

        return sprite;
    }

    private bool IsResurrectingUnit(CreatureTemplate.CreatureType unitId)
    {
        switch (unitId)
        {
            // z_undead is listed explicitly so it resurrects whatever IsEvilUnit returns;
            // h_ballisticShielder and h_soldierCap never do. Any other type must be neither zombie
            // nor bandit and have a table entry.
            case CreatureTemplate.CreatureType.z_undead: return true;
            case CreatureTemplate.CreatureType.h_ballisticShielder: return false;
            case CreatureTemplate.CreatureType.h_soldierCap: return false;
            default: return !IsEvilUnit(unitId) && IsResurrectingCreature(unitId);
        }
    }

    private bool IsEvilUnit(CreatureTemplate.CreatureType unitId)
    {
        return UnitsManager.IsZombie(unitId) || UnitsManager.IsBandit(unitId);
    }

    private int GetCorpseSpriteScaleX(CreatureTemplate.CreatureType type, int moveDirectionX, int fatalDirectionX)
    {
        if (UnitIgnoresFatalDamageDirection(type))
        {
            return moveDirectionX;
        }

        // Faces away from the hit: fatal direction +1 gives scale -1.
        return -fatalDirectionX;
    }

    private void SpawnCorpse(CommonUnitBehaviour unit)
    {
        CreatureTemplate.CreatureType spawnType = CreatureTemplate.CreatureType.None;
        // The corpse carries the next count. Example: z_undead with ResurrectCounter 4 gives 5,
        // not above its cap of 5, so it rises again; with 5 it gives 6 and the corpse only fades.
        // A first-death h_naked gives 1 against a cap of 1 and becomes z_naked.
        int resurrectCounter = unit.ResurrectCounter + 1;

        float corpseLifeTime = ResurrectTime.DefaultCorpseLifeTime;
        if (IsResurrectingUnit(unit.CreatureType))
        {
            // The check above uses CreatureType but this lookup uses VisualType, so VisualType
            // needs a table entry whenever the check passes, or this throws.
            ResurrectInfo resurrectInfo = GetResurrectingInfo(unit.VisualType);
            spawnType = resurrectInfo.ResurrectTo;
            corpseLifeTime = resurrectInfo.CorpseResurrectTime.GetRandomCorpseLifeTime();

            if (resurrectCounter > resurrectInfo.MaxResurrectCount)
            {
                spawnType = CreatureTemplate.CreatureType.None;
            }
        }

        var corpse = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxCreatureCorpse);
        // The lambda reads corpse.SpriteBlendColor, unit.Team and unit.VisualType when the event
        // fires, so the blend color set further down is the one passed on; spawnType and
        // resurrectCounter are fixed here.
        corpse.CorpseLifeTimeEnded += (c) => OnCorpseLifeTimeEnded(c, unit.Team, unit.VisualType, spawnType, corpse.SpriteBlendColor, resurrectCounter);

        corpse.transform.SetParent(GetCorpsesHolder(), false);
        corpse.transform.localPosition = unit.XYZ;

        var scaleX = GetCorpseSpriteScaleX(unit.VisualType, unit.Targeter.MoveDirectionX, unit.FatalDamageDirectionX);
        corpse.Scale = new Vector3(scaleX, 1, 1);

        corpses.Add(corpse);

        // The blend color is copied only when the animator has a SpriteRenderer; otherwise the
        // corpse keeps its own.
        if (unit.BattleUnit != null && unit.BattleUnit.Animator != null)
        {
            var r = unit.BattleUnit.Animator.GetComponent<SpriteRenderer>();
            if (r != null)
            {
                corpse.SpriteBlendColor = unit.BattleUnit.ColorController.GetRealBlendColor();
            }
        }
        // Init runs after position, scale and color are set.
        corpse.Init(unit.VisualType, corpseLifeTime);
    }

    private void OnCorpseLifeTimeEnded(FxCreatureCorpse corpse, UnitTeam corpseTeam, CreatureTemplate.CreatureType corpseType, CreatureTemplate.CreatureType spawnType, Color color, int resurrectCounter)
    {
        // A corpse must still be tracked when its lifetime ends, or this throws.
        if (!corpses.Remove(corpse))
        {
            throw new Exception("Corpse not found " + corpseType);
        }

        if (spawnType == CreatureTemplate.CreatureType.None)
        {
            // Corpses that spawn nothing fade out here; resurrected ones are hidden after their
            // decal is placed.
            corpse.Hide(true);
            return;
        }

        float x = corpse.transform.position.x;
        float z = corpse.transform.position.z;

        // Facing comes from the sign of the scale set in SpawnCorpse.
        int moveDirection = corpse.Scale.x > 0 ? 1 : -1;
        int direction;
        UnitTeam team = UnitTeam.None;

        if (GameController.Settings.Mode == GameController.Mode.Campaign)
        {
            // In campaign mode the side follows the spawned type: human persons and uncollectible
            // humans join Left, all others Right. The unit keeps the corpse's facing if it stays
            // on the dead unit's team and turns around if it switches; e.g. a Left corpse facing
            // +1 whose spawn goes Right faces -1.
            team = UnitsManager.IsHumanPerson(spawnType) || UnitsManager.IsUnCollectibleHuman(spawnType)
                ? UnitTeam.Left : UnitTeam.Right;

            if (team == corpseTeam)
            {
                direction = moveDirection;
            }
            else
            {
                direction = -moveDirection;
            }
        }
        else
        {
            // Outside campaign mode h_glenn2 becomes z_puke, every spawn joins Neutral, and it
            // always turns around.
            if (spawnType == CreatureTemplate.CreatureType.h_glenn2)
            {
                spawnType = CreatureTemplate.CreatureType.z_puke;
            }

            team = UnitTeam.Neutral;
            direction = -moveDirection;
        }

        var spawner = GameController.Instance.GetTeam(team).Spawner;
        spawner.SpawnUnit(spawnType, x, z, direction, color, CommonUnitBehaviour.ResurrectType.Normal, resurrectCounter);

        // The decal uses the dead type's death sprite and the corpse's facing.
        SpawnDecal(corpseType, Decal.Death, corpse.transform.position, moveDirection);
        corpse.Hide();
    }

    public enum Decal
    {
        Death,
        Spawn
    }

    public void SpawnDecal(CreatureTemplate.CreatureType unitType, Decal decalType, Vector3 position, float direction)
    {
        Sprite sprite = GetDecal(unitType, decalType);

        // Types whose unit data or sprite is missing get no decal.
        if (sprite != null)
        {
            var decal = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxDecal);

            decal.transform.SetParent(GameController.Instance.DecalsRoot, false);
            decal.transform.position = position;
            decal.Scale = new Vector3(direction, 1, 1);
            CreatureTemplate.ApplyAnimOffsetY(unitType, decal.SpriteRenderer.transform);
            decal.Init(sprite, 5.0f, 10.0f);
        }
    }

    private Transform GetCorpsesHolder()
    {
        // ReferenceEquals tests only the C# reference, not Unity's destroyed-object equality, so
        // the holder is created once, on first use.
        if (ReferenceEquals(corpsesHolder, null))
        {
            corpsesHolder = new GameObject("Corpses").transform;
        }
        return corpsesHolder;
    }

    public IEnumerable<Vector3> GetCorpsePositions()
    {
        // Lazy: positions are read as the caller iterates, and corpses must not be added or
        // removed meanwhile, since a List enumerator throws on change.
        foreach (var corpse in corpses)
        {
            yield return corpse.transform.position;
        }
    }

    public void FadeAllCorpses()
    {
        for (int i = corpses.Count - 1; i >= 0; i--)
        {
            var corpse = corpses[i];
            corpse.Hide(fade: true);
        }
        // All tracked corpses fade and the list is emptied, so HasCorpses is false afterwards.
        corpses.Clear();
    }
}
