/*
 * Builds a creature's battle stats from its template plus an optional upgrade bonus. Melee damage
 * and the weapon are taken through their Clone methods before the bonuses are added, and
 * aggression gets no bonus.
 */
using UnityEngine;

public class CreatureInstance
{
    public CreatureInstance(CreatureTemplate template, UnitUpgradeManager.BonusBattle bonus)
    {
        // A null bonus is replaced with a default BonusBattle, so every bonus term below can be
        // read.
        if (bonus == null)
        {
            bonus = new UnitUpgradeManager.BonusBattle();
        }

        Template = template;
        HealthPoints = new HealthPoints(template.MaxHP + bonus.Health, BattleParams.Instance.ShieldSize);
        Morale = template.MoraleV2.InitialMoral;
        MeleeDamage = template.MeleeDamage.Clone();
        MeleeDamage.Value += bonus.MeleeDamage;
        MeleeDamage.CritChance += bonus.MeleeDamageCritChance;

        // Creatures whose template has no weapon keep Weapon null.
        if (template.Weapon != null)
        {
            Weapon = template.Weapon.Clone();
            Weapon.Damage.Value += bonus.RangedDamage;
        }

        // Visual speed 3 plus a bonus of 1 gives 4 * 5 = 20 per second. The floor of 10 lifts
        // visual speed 1, which would be 5, up to 10.
        MoveSpeedPPS = Mathf.Max(10f, MoveSpeedVisualToBattle(template.MoveSpeedVisual + bonus.MoveSpeedVisual));
        Agility = template.Agility + bonus.Agility;
        Aggression = template.Aggression;
    }

    public CreatureTemplate Template { get; private set; }
    public HealthPoints HealthPoints { get; set; }
    public int Morale { get; set; }
    public Damage MeleeDamage { get; set; }
    public Weapon Weapon { get; set; }
    public float MoveSpeedPPS { get; set; }
    public int Agility { get; set; }
    public int Aggression { get; internal set; }

    public static float MoveSpeedVisualToBattle(int moveSpeedVisual)
    {
        return moveSpeedVisual * 5;
    }
}
