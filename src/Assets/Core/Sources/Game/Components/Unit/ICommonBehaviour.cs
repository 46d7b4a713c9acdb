/*
 * Defines the contract for a game unit: its position, type, team, speed and bounding edges, plus
 * taking damage, healing and freeze state. Attacks, death and freeze changes are announced through
 * events so other code can react without polling the unit.
 */
using System;
using UnityEngine;

public delegate void WasAttackedDelegate(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options);

public interface ICommonBehaviour
{
    event WasAttackedDelegate WasAttacked;
    event Action<ICommonBehaviour, bool> Died;
    event Action<ICommonBehaviour> FreezeEffectChanged;

    Vector2 XZ { get; set; }
    Vector3 XYZ { get; set; }

    UnitType Type { get; set; }
    float SpeedPPS { get; set; }
    bool IsDead { get; }
    bool IsFreezed { get; }
    
    CreatureTemplate.CreatureType CreatureType { get; }
    UnitTeam Team { get; }

    float Width { get; }
    float Depth { get; }
    float Left { get; }
    float Right { get; }
    float Front { get; }
    float Back { get; }

    void Init(UnitTeam team);
    void Destroy();

    /// <summary>
    /// Takes the same damage arguments as WasAttackedDelegate except the attacked unit, which is
    /// the implementer itself, and returns a bool.
    /// </summary>
    bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options);
    void Heal(int healValue);

    void SetFreezeEffect(bool isFreezeActive);

    int GetAttackFreeze();
}
