/*
 * Holds per-creature-type offset tables. GetFootOffsetY maps each human, zombie and bandit type to
 * a foot offset pair, defaulting to Y 2 and Z 0, and throws for a type of those families it does
 * not list. GetSpawnBarOffset calls it first, then picks a per-type base height, adds a fixed 2
 * and subtracts the foot Y, so it throws for the same unlisted types.
 */
using System;
using UnityEngine;

public static class CreaturesOffsets
{
    /// <summary>
    /// Both outputs are preset, so listed types that set only Y return Z 0 and types outside the
    /// three families return Y 2 and Z 0 without error.
    /// </summary>
    public static void GetFootOffsetY(CreatureTemplate.CreatureType creatureType, out float offsetY, out float offsetZ)
    {
        offsetY = 2;
        offsetZ = 0;
        // Cases are grouped by family with shared values; only Y values 0 through 4 occur.
        switch (creatureType)
        {
            // player characters
            case CreatureTemplate.CreatureType.h_naked: // Player character
                // Listing a type keeps it out of the default branch, even when its value equals
                // the preset 2.
                offsetY = 2;
                break;
            case CreatureTemplate.CreatureType.h_farmer:
            case CreatureTemplate.CreatureType.h_charlotte:
            case CreatureTemplate.CreatureType.h_builder:
            case CreatureTemplate.CreatureType.h_carlos:
            case CreatureTemplate.CreatureType.h_chopper:
                offsetY = 1;
                break;
            // h_cop is the only human type with Y 3.
            case CreatureTemplate.CreatureType.h_cop:
                offsetY = 3;
                break;
            case CreatureTemplate.CreatureType.h_welder:
            case CreatureTemplate.CreatureType.h_puke:
                offsetY = 1;
                break;
            case CreatureTemplate.CreatureType.h_cheechmarin:
                offsetY = 2;
                break;
            case CreatureTemplate.CreatureType.h_glenn:
            case CreatureTemplate.CreatureType.h_firefighter:
            case CreatureTemplate.CreatureType.h_flamethrower:
            case CreatureTemplate.CreatureType.h_jailer:
            case CreatureTemplate.CreatureType.h_jailerrifle:
                offsetY = 1;
                break;
            case CreatureTemplate.CreatureType.h_ballisticShielder:
                offsetY = 2;
                break;
            case CreatureTemplate.CreatureType.h_soldierCap:
            case CreatureTemplate.CreatureType.h_medic:
            case CreatureTemplate.CreatureType.h_judi:
            case CreatureTemplate.CreatureType.h_grenader:
            case CreatureTemplate.CreatureType.h_saw:
                offsetY = 1;
                break;
            //zombie characters
            case CreatureTemplate.CreatureType.z_naked:
            case CreatureTemplate.CreatureType.z_nakedRun: // Runnable zombie
                offsetY = 2;
                break;
            case CreatureTemplate.CreatureType.z_puke:
                offsetY = 1;
                break;
            case CreatureTemplate.CreatureType.z_cop:
            case CreatureTemplate.CreatureType.z_boomer:
                offsetY = 2;
                break;
            case CreatureTemplate.CreatureType.z_hunter:
            case CreatureTemplate.CreatureType.z_builder:
            case CreatureTemplate.CreatureType.z_witch:
                offsetY = 1;
                break;
            case CreatureTemplate.CreatureType.z_skeleton:
                offsetY = 2;
                break;
            case CreatureTemplate.CreatureType.z_smoker:
            case CreatureTemplate.CreatureType.z_yellow:
                offsetY = 1;
                break;
            // The only case that also sets Z, and its Y 4 is the largest in the table.
            case CreatureTemplate.CreatureType.z_boss:
                offsetY = 4;
                offsetZ = 3;
                break;
            case CreatureTemplate.CreatureType.z_soldierfat:
            case CreatureTemplate.CreatureType.z_bulletproof:
                offsetY = 1;
                break;
            case CreatureTemplate.CreatureType.z_cheechmarin:
                offsetY = 2;
                break;
            case CreatureTemplate.CreatureType.z_copsmall:
            case CreatureTemplate.CreatureType.z_megavolt:
                offsetY = 1;
                break;
            case CreatureTemplate.CreatureType.z_blackSkeleton:
                offsetY = 2;
                break;
            case CreatureTemplate.CreatureType.z_kamikaze:
                offsetY = 3;
                break;
            case CreatureTemplate.CreatureType.z_yellowFat:
            case CreatureTemplate.CreatureType.z_shielder:
                offsetY = 1;
                break;
            case CreatureTemplate.CreatureType.z_demon:
                offsetY = 2;
                break;
            case CreatureTemplate.CreatureType.z_firefighter:
                offsetY = 1;
                break;
            case CreatureTemplate.CreatureType.z_skeletonMillitary:
                offsetY = 2;
                break;
            case CreatureTemplate.CreatureType.z_undead:
                offsetY = 1;
                break;
            // Y 0 is the smallest value, so GetSpawnBarOffset subtracts nothing for this type.
            case CreatureTemplate.CreatureType.z_necromancer:
                offsetY = 0;
                break;
            case CreatureTemplate.CreatureType.z_paramedic:
            case CreatureTemplate.CreatureType.z_freehugs:
            case CreatureTemplate.CreatureType.z_dog:
            case CreatureTemplate.CreatureType.z_chinese:
            case CreatureTemplate.CreatureType.z_girl:
            case CreatureTemplate.CreatureType.z_chineseExpl:
            case CreatureTemplate.CreatureType.z_monk:
            case CreatureTemplate.CreatureType.z_rotten:
            case CreatureTemplate.CreatureType.z_psy:
            case CreatureTemplate.CreatureType.z_preAlien:
                offsetY = 1;
                break;
            //bandit characters
            case CreatureTemplate.CreatureType.b_naked:
                // b_naked takes 2, like h_naked and z_naked, while the other bandit types take 1.
                offsetY = 2;
                break;
            case CreatureTemplate.CreatureType.b_farmer:
            case CreatureTemplate.CreatureType.b_builder:
            case CreatureTemplate.CreatureType.b_cap: // Bandit with cap
                offsetY = 1;
                break;
            // Any type from the three families without a case lands here and throws, so adding
            // such a creature type requires an entry; other types keep the preset values.
            default:
                if (UnitsManager.IsHumanPerson(creatureType) || UnitsManager.IsZombie(creatureType) || UnitsManager.IsBandit(creatureType))
                    throw new Exception("sprite offset is not set for unit " + creatureType);
                break;
        }
    }

    /// <summary>
    /// The result is the per-type base + 2 - foot Y. For example, z_boss gives 81 + 2 - 4 = 79,
    /// z_dog 33 + 2 - 1 = 34, and h_naked 52 + 2 - 2 = 52.
    /// </summary>
    public static float GetSpawnBarOffset(CreatureTemplate.CreatureType creature)
    {
        // Base used by types without a case below, e.g. z_puke: 51 + 2 - 1 = 52 and z_naked: 51 +
        // 2 - 2 = 51.
        int offset = 51;
        // Constant added to every type's result.
        int zeppelinOffset = 2;
        float footY, footZ;
        // Called before the switch, so an unlisted human, zombie or bandit type throws here.
        GetFootOffsetY(creature, out footY, out footZ);

        // Only the base height varies per type here; changing a type's foot Y in GetFootOffsetY
        // moves its bar by the same amount in the opposite direction.
        switch (creature)
        {
            // Player units
            case CreatureTemplate.CreatureType.h_naked: offset = 52; break;
            // h_carlos, h_welder and h_puke have no case here and use the base 51, e.g. h_welder:
            // 51 + 2 - 1 = 52.
            case CreatureTemplate.CreatureType.h_farmer: offset = 54; break;
            case CreatureTemplate.CreatureType.h_charlotte: offset = 53; break;
            case CreatureTemplate.CreatureType.h_builder: offset = 55; break;
            case CreatureTemplate.CreatureType.h_chopper: offset = 59; break;
            case CreatureTemplate.CreatureType.h_cop: offset = 57; break;
            case CreatureTemplate.CreatureType.h_cheechmarin: offset = 52; break;
            case CreatureTemplate.CreatureType.h_glenn: offset = 52; break;
            case CreatureTemplate.CreatureType.h_firefighter: offset = 57; break;
            case CreatureTemplate.CreatureType.h_flamethrower: offset = 58; break;
            case CreatureTemplate.CreatureType.h_jailer: offset = 53; break;
            case CreatureTemplate.CreatureType.h_jailerrifle: offset = 53; break;
            // h_ballisticShielder: 66 + 2 - 2 = 66, the tallest human bar.
            case CreatureTemplate.CreatureType.h_ballisticShielder: offset = 66; break;
            case CreatureTemplate.CreatureType.h_soldierCap: offset = 56; break;
            case CreatureTemplate.CreatureType.h_medic: offset = 52; break; // Medic
            case CreatureTemplate.CreatureType.h_judi: offset = 51; break;
            case CreatureTemplate.CreatureType.h_grenader: offset = 55; break;
            case CreatureTemplate.CreatureType.h_saw: offset = 55; break;
            //zombie characters
            case CreatureTemplate.CreatureType.z_cop: offset = 58; break;
            case CreatureTemplate.CreatureType.z_boomer: offset = 77; break;
            case CreatureTemplate.CreatureType.z_builder: offset = 56; break;
            case CreatureTemplate.CreatureType.z_skeleton: offset = 53; break;
            case CreatureTemplate.CreatureType.z_smoker: offset = 55; break;
            case CreatureTemplate.CreatureType.z_yellow: offset = 53; break;
            // z_boss has the highest base at 81, with z_boomer at 77 next.
            case CreatureTemplate.CreatureType.z_boss: offset = 81; break;
            case CreatureTemplate.CreatureType.z_soldierfat: offset = 57; break;
            case CreatureTemplate.CreatureType.z_bulletproof: offset = 57; break;
            case CreatureTemplate.CreatureType.z_copsmall: offset = 55; break;
            case CreatureTemplate.CreatureType.z_megavolt: offset = 63; break;
            case CreatureTemplate.CreatureType.z_blackSkeleton: offset = 53; break;
            case CreatureTemplate.CreatureType.z_kamikaze: offset = 55; break;
            case CreatureTemplate.CreatureType.z_yellowFat: offset = 62; break;
            case CreatureTemplate.CreatureType.z_shielder: offset = 61; break;
            case CreatureTemplate.CreatureType.z_demon: offset = 74; break;
            case CreatureTemplate.CreatureType.z_firefighter: offset = 57; break;
            case CreatureTemplate.CreatureType.z_skeletonMillitary: offset = 55; break;
            case CreatureTemplate.CreatureType.z_undead: offset = 55; break;
            // z_necromancer: 57 + 2 - 0 = 59, since its foot Y is 0.
            case CreatureTemplate.CreatureType.z_necromancer: offset = 57; break;
            case CreatureTemplate.CreatureType.z_paramedic: offset = 52; break;
            case CreatureTemplate.CreatureType.z_freehugs: offset = 50; break;
            // z_dog has the lowest base, 33.
            case CreatureTemplate.CreatureType.z_dog: offset = 33; break;
            case CreatureTemplate.CreatureType.z_chinese: offset = 51; break;
            case CreatureTemplate.CreatureType.z_girl: offset = 51; break;
            case CreatureTemplate.CreatureType.z_chineseExpl: offset = 51; break; // Chinese exploder
            case CreatureTemplate.CreatureType.z_monk: offset = 51; break;
            case CreatureTemplate.CreatureType.z_rotten: offset = 51; break;
            case CreatureTemplate.CreatureType.z_psy: offset = 53; break;
            case CreatureTemplate.CreatureType.z_preAlien: offset = 52; break;
            //bandit characters
            case CreatureTemplate.CreatureType.b_naked: offset = 52; break;
            case CreatureTemplate.CreatureType.b_farmer: offset = 53; break;
            case CreatureTemplate.CreatureType.b_builder: offset = 56; break;
            case CreatureTemplate.CreatureType.b_cap: offset = 53; break; // Bandit with cap
        }

        // The integer base and constant mix with the float foot Y, so the result is a float; e.g.
        // z_freehugs: 50 + 2 - 1 = 51.
        return offset + zeppelinOffset - footY;
    }
}
