/*
 * Deals one hit to each unit inside the area, only on the first target update. It reads the damage
 * amount, damage type and ignored unit types from the effect's options, then sends every attack
 * through AttackManager with no attacker.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class AoeEffect_damageOnce : AoeEffectEvents {
    protected override void OnTargetsUpdated(AoeObject aoe, bool firstTime) {
        base.OnTargetsUpdated(aoe, firstTime);
        if (!firstTime) {
            return;
        }

        List<ICommonBehaviour> units = aoe.TargetsInArea;

        // The fallbacks are Melee damage, 0 damage and an empty ignore list, so an effect with no
        // options still runs but deals zero damage.
        DamageType damageType;
        Options.TryGetOption(Aoe.EffectOption.DamageType, out damageType, DamageType.Melee, true);

        int dmg;
        Options.TryGetOption(Aoe.EffectOption.Damage, out dmg, 0, true);

        UnitType[] ignoringTypes;
        Options.TryGetOption(Aoe.EffectOption.IgnoringTypes, out ignoringTypes, new UnitType[0], true);

        foreach (ICommonBehaviour targetUnit in units) {
            CommonBehaviour cb = targetUnit as CommonBehaviour;
            // Targets that are not CommonBehaviour instances have no Type to check, so they are
            // skipped.
            if (cb == null) {
                continue;
            }

            if (Array.Exists(ignoringTypes, (type) => cb.Type == type)) {
                continue;
            }

            // Knockback side comes from the target's x relative to the area centre. Target x 12
            // and centre x 10 give +1; equal x gives -1.
            int attackSignX = targetUnit.XYZ.x > aoe.XYZ.x ? 1 : -1;
            AttackManager.DoAttack(null, targetUnit, dmg, damageType, attackSignX, null);
        }
    }
}
