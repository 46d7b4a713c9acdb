/*
 * Applies repeating poison damage to human-person units hit by a critical attack whose dealer's
 * template has a positive poison damage. MakeRepeatDamage registers a target once, turns on its
 * shield effects and schedules its first tick one second later. Each fixed update then deals the
 * stored damage through AttackManager to every target that is due and removes dead targets. A
 * target stays poisoned until it dies, and poisoning a unit again keeps its original damage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class PoisonManager : IDisposable
{
	const float PosionInterval = 1f;

    private UnitRegister unitRegister;
    private Dictionary<CommonUnitBehaviour, PoisonData> poisonDamagedUnits = new Dictionary<CommonUnitBehaviour, PoisonData>();
    private List<CommonUnitBehaviour> damagedUnitsToRemove = new List<CommonUnitBehaviour>();

    public PoisonManager(UnitRegister unitRegister)
	{
        this.unitRegister = unitRegister;
        GameController.Instance.FixedUpdateEvent += OnFixedUpdate;
        unitRegister.UnitWasAttacked += OnUnitWasAttacked;
	}

    private void OnUnitWasAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        bool isCritical = options.TryGet(AttackOption.Critical, false, true);
        if (!isCritical)
        {
            return;
        }
        var character = dealer as CommonUnitBehaviour;
        if (character == null)
        {
            return;
        }
        MakeRepeatDamage(attacked, character.Creature.Template.PoisonDamage.Value);
    }

	public void MakeRepeatDamage(ICommonBehaviour attacked, int damage)
	{
		if (damage <= 0)
		{
			return;
		}

        var creature = attacked as CommonUnitBehaviour;
        if (creature == null)
        {
            return;
        }

        if (!UnitsManager.IsHumanPerson(creature.CreatureType)) // в старой версии железяки не отравляют, а вражеские человеки - не относятся к отрядам человечка
        {
            return;
        }

        if (poisonDamagedUnits.ContainsKey(creature))
        {
            return;
        }

        // start repeat damage
        creature.BattleUnit.SetShieldEffects(true);

        var poisonData = new PoisonData()
        {
            NextPoisonTime = Time.fixedTime + PosionInterval,
            PoisonDamage = damage
        };

        poisonDamagedUnits[creature] = poisonData;
    }

    private void OnFixedUpdate()
    {
        // Dead units are collected here and removed after the loop, because the dictionary cannot
        // be changed while it is being enumerated.
        foreach (var keyValue in poisonDamagedUnits)
        {
            var target = keyValue.Key;
            var poisonData = keyValue.Value;

            if (target.IsDead)
            {
                damagedUnitsToRemove.Add(target);
                continue;
            }

            if (poisonData.NextPoisonTime <= Time.fixedTime)
            {
                // PoisonData is a class, so this moves the stored schedule forward in place.
                // Adding 1 keeps ticks on a fixed grid, for example 2.0, 3.0, 4.0, even when a
                // fixed step runs late.
                poisonData.NextPoisonTime += 1;

                // The hit has no dealer, and its direction is opposite to the target's spawn look
                // direction.
                AttackManager.DoAttack(null, target, poisonData.PoisonDamage, DamageType.Poison, -target.SpawnLookDirectionX, null);
            }
        }

        if (damagedUnitsToRemove.Count > 0)
        {
            foreach(var unit in damagedUnitsToRemove)
            {
                poisonDamagedUnits.Remove(unit);
            }

            damagedUnitsToRemove.Clear();
        }
    }

    public void Dispose()
    {
        if (GameController.Instance != null)
        {
            GameController.Instance.FixedUpdateEvent -= OnFixedUpdate;
        }
        unitRegister.UnitWasAttacked -= OnUnitWasAttacked;
    }

    class PoisonData
    {
        public int PoisonDamage { get; set; }
        public float NextPoisonTime { get; set; }
    }
}
