/*
 * Works out which abilities a creature template shows. A singleton, built on first use, holds one
 * checker per ability; each checker pairs an AbilityId and an AbilityType with a test on a
 * CreatureTemplate. GetAbilitiesForUnit sorts the checkers by type, keeps those whose test accepts
 * the creature and yields their ids. GetSpriteHolderKey and GetDescription turn such an id into a
 * sprite key or a localized text. The tests read DataReader, UnitsManager and CorpseManager data
 * and the template's own resist, freeze and push values.
 */
using System.Collections.Generic;
using System.Linq;
using AOD;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class UnitAbilitiesManager
{
    /// <summary>
    /// Created on the first read of Instance, not when the type loads.
    /// </summary>
    private static UnitAbilitiesManager instance;

    private readonly List<Ability> abilities;

    private UnitAbilitiesManager()
    {
        // Insertion order matters: OrderBy is a stable sort, so abilities of the same type come
        // out in this order. For example, the Special ones come out as BaseAttacker,
        // BuffTeammates, Resurrection, Healing, TeammatesDebuffer.
        abilities = new List<Ability>();
        abilities.Add(new AbilityEnemyBaseAttacker());
        abilities.Add(new AbilityBuffTeammates());
        abilities.Add(new AbilityFastShooting());
        abilities.Add(new AbilityFireDamage());
        abilities.Add(new AbilityFireResist());
        abilities.Add(new AbilityFreezing());
        abilities.Add(new AbilityPush());
        abilities.Add(new AbilityBulletResist());
        abilities.Add(new AbilityResurrectResist());
        abilities.Add(new AbilityResurrection());
        abilities.Add(new AbilityHealing());
        abilities.Add(new AbilityTeammatesDebuffer());
    }

    public static UnitAbilitiesManager Instance
    {
        get
        {
            if (instance == null)
                instance = new UnitAbilitiesManager();
            return instance;
        }
    }

    /// <summary>
    /// Member names are used as text through ToString for sprite keys and localization keys, so
    /// renaming a member changes the keys that get looked up.
    /// </summary>
    public enum AbilityId
    {
        None,
        BaseAttacker,
        BuffTeammates,
        FastShooting,
        FireDamage,
        FireResist,
        Freezing,
        Push,
        RangeResist,
        ResurrectResist,
        Resurrection,
        Healing,
        TeammatesDebuffer,
    }

    /// <summary>
    /// The numeric order of these members is the result order in GetAbilitiesForUnit: Special (1),
    /// then Resist (2), then Attack (3).
    /// </summary>
    public enum AbilityType
    {
        None,
        Special,
        Resist,
        Attack
    }

    /// <summary>
    /// The key is the enum member name, with "Tap" added for the pressed state. For example,
    /// FireDamage gives "FireDamageTap" when pressed and "FireDamage" otherwise.
    /// </summary>
    public string GetSpriteHolderKey(AbilityId id, bool isButtonPressed)
    {
        var key = id.ToString();
        if (isButtonPressed)
            key += "Tap";
        return key;
    }

    public string GetDescription(AbilityId id)
    {
        // Concatenation uses the member name, so Push gives the key
        // "unit.ability.description.Push".
        var key = "unit.ability.description." + id;
        return LocalizationManager.Instance.Get(key);
    }

    public IEnumerable<AbilityId> GetAbilitiesForUnit(CreatureTemplate creature)
    {
        // The query is lazy: the ability tests run only when the result is enumerated, and they
        // run again on each new enumeration.
        return abilities.OrderBy(SortByType).Where(a => a.IsCreatureHaveAbility(creature)).Select(a => a.Id);
    }

    private int SortByType(Ability ability)
    {
        return (int)ability.Type;
    }

    /// <summary>
    /// Each subclass fixes its id and type through the base constructor and supplies only the test.
    /// </summary>
    private abstract class Ability
    {
        private readonly AbilityId id;
        private readonly AbilityType type;

        protected Ability(AbilityId id, AbilityType type)
        {
            this.id = id;
            this.type = type;
        }

        public AbilityId Id
        {
            get { return id; }
        }

        public AbilityType Type
        {
            get { return type; }
        }

        public abstract bool IsCreatureHaveAbility(CreatureTemplate creature);
    }

    private class AbilityEnemyBaseAttacker : Ability
    {
        public AbilityEnemyBaseAttacker() : base(AbilityId.BaseAttacker, AbilityType.Special)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return DataReader.GetInstance().GetUnitTargetingInfo(creature.UnitId).IsEnemyBaseAttacker;
        }
    }

    private class AbilityBuffTeammates : Ability
    {
        public AbilityBuffTeammates() : base(AbilityId.BuffTeammates, AbilityType.Special)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return creature.UnitId == CreatureTemplate.CreatureType.h_soldierCap;
        }
    }

    private class AbilityFastShooting : Ability
    {
        private readonly Weapon.WeaponType[] fastShootingWeapons = { Weapon.WeaponType.Uzi, Weapon.WeaponType.Mp5 };

        public AbilityFastShooting() : base(AbilityId.FastShooting, AbilityType.Attack)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            // True if the creature carries at least one of the listed weapons.
            return fastShootingWeapons.Any(w => UnitsManager.Instance.IsCreatureHaveWeapon(creature, w));
        }
    }

    private class AbilityFireDamage : Ability
    {
        private readonly CreatureTemplate.CreatureType[] fireDamageCreatures = 
        { 
            CreatureTemplate.CreatureType.item_red_barrel,
            CreatureTemplate.CreatureType.item_molotov
        };

        private readonly Weapon.WeaponType[] fireShootingWeapons = { Weapon.WeaponType.Flamethrower };

        public AbilityFireDamage() : base(AbilityId.FireDamage, AbilityType.Attack)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            // The barrel and molotov units count as fire dealers by their unit type alone, without
            // any weapon check.
            if (fireDamageCreatures.Contains(creature.UnitId))
                return true;

            return fireShootingWeapons.Any(w => UnitsManager.Instance.IsCreatureHaveWeapon(creature, w));
        }
    }

    private class AbilityFireResist : Ability
    {
        public AbilityFireResist() : base(AbilityId.FireResist, AbilityType.Resist)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            // Only a fire resist of 1 or more counts here, unlike the bullet check below, which
            // accepts any value above zero.
            return creature.DamageResist.GetResist(DamageType.Fire) >= 1;
        }
    }

    private class AbilityFreezing : Ability
    {
        public AbilityFreezing() : base(AbilityId.Freezing, AbilityType.Attack)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return creature.Freeze > 0;
        }
    }

    private class AbilityPush : Ability
    {
        public AbilityPush() : base(AbilityId.Push, AbilityType.Attack)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return creature.PushInfo.HavePush;
        }
    }

    private class AbilityBulletResist : Ability
    {
        /// <summary>
        /// Reported under the RangeResist id, so its sprite and description keys use "RangeResist".
        /// </summary>
        public AbilityBulletResist() : base(AbilityId.RangeResist, AbilityType.Resist)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return creature.DamageResist.GetResist(DamageType.Range) > 0;
        }
    }

    private class AbilityResurrectResist : Ability
    {
        public AbilityResurrectResist() : base(AbilityId.ResurrectResist, AbilityType.Resist)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            // Applies to human units that do not themselves resurrect, so a unit never gets both
            // ResurrectResist and Resurrection from these two tests.
            return UnitsManager.IsHumanPerson(creature.UnitId) && !CorpseManager.IsResurrectingCreature(creature.UnitId);
        }
    }

    private class AbilityResurrection : Ability
    {
        public AbilityResurrection() : base(AbilityId.Resurrection, AbilityType.Special)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            // The resurrection info is read only after this check has confirmed that the unit is a
            // resurrecting creature.
            if (!CorpseManager.IsResurrectingCreature(creature.UnitId))
                return false;

            var resurrectTo = CorpseManager.GetResurrectingInfo(creature.UnitId).ResurrectTo;
            // A resurrector whose target type is a zombie gets no Resurrection ability from this
            // test.
            return !UnitsManager.IsZombie(resurrectTo);
        }
    }

    private class AbilityHealing : Ability
    {
        /// <summary>
        /// A one-entry list; adding a creature type here gives that type the Healing ability.
        /// </summary>
        private readonly CreatureTemplate.CreatureType[] healingCreatures = 
        {
            CreatureTemplate.CreatureType.h_medic,
        };

        public AbilityHealing() : base(AbilityId.Healing, AbilityType.Special)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return healingCreatures.Contains(creature.UnitId);
        }
    }

    private class AbilityTeammatesDebuffer : Ability
    {
        public AbilityTeammatesDebuffer() : base(AbilityId.TeammatesDebuffer, AbilityType.Special)
        {
        }

        public override bool IsCreatureHaveAbility(CreatureTemplate creature)
        {
            return UnitsManager.IsTeammatesDebuffer(creature.UnitId);
        }
    }
}
