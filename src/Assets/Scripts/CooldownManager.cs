/*
 * Tracks one cooldown per creature type against Unity's fixed-step clock, Time.fixedTime. The
 * constructor builds an entry from each creature's template cooldown. It backdates the last call
 * by skipSeconds, so units can start partly or fully ready. The manager methods forward to the
 * entry for a type, so a type not given to the constructor throws KeyNotFoundException.
 */
using System.Collections.Generic;
using UnityEngine;


public class CooldownManager
{
    public class CooldownInfo
    {
        // Время последнего вызова схемы
        private float lastCallTime;
        // Базовое время для кулдауна
        private float baseCoolDownTime;
        // Время, рассчитанное с учетом баффов для прохождения кулдауна
        private float cooldownTime;
        // Коэффициент, рассчитанный в результате применения всех бафффов
        private float buffCoeff = 1f;

        public CooldownInfo(float lastCallTime, float cooldownTime)
        {
            this.lastCallTime = lastCallTime;
            // The buff coefficient starts at 1, so the first cooldown equals the base.
            this.cooldownTime = baseCoolDownTime = cooldownTime;
        }
        
        /// <summary>
        /// Example: last call at 10 with a cooldown of 5 gives true once fixedTime reaches 15.
        /// </summary>
        public bool IsCooldownOver => Time.fixedTime - lastCallTime >= cooldownTime;

        /// <summary>
        /// Elapsed time over cooldown, capped at 1; with last call 10 and cooldown 5, fixedTime
        /// 12.5 gives 0.5.
        /// </summary>
        public float CooldownRatio => Mathf.Min(1f, (Time.fixedTime - lastCallTime) / cooldownTime);

        public void UpdateLastCallTime()
        {
            lastCallTime = Time.fixedTime;
            // Base and coefficient are applied only here, so a change to either takes effect from
            // the next call onward.
            cooldownTime = baseCoolDownTime * buffCoeff;
        }

        public void ForceCooldownEnd()
        {
            // Moves the last call back by exactly one cooldown, making IsCooldownOver true and the
            // ratio 1 at once.
            lastCallTime = Time.fixedTime - cooldownTime;
        }

        public void ClearCooldown()
        {
            // Only the base is zeroed; the running cooldown keeps its length until
            // UpdateLastCallTime recomputes it.
            baseCoolDownTime = 0f;
        }
    }

    private Dictionary<CreatureTemplate.CreatureType, CooldownInfo> cooldownInfos = new Dictionary<CreatureTemplate.CreatureType, CooldownInfo>();

    /// <summary>
    /// A duplicate type in battleUnits makes Dictionary.Add throw.
    /// </summary>
    public CooldownManager(IEnumerable<CreatureTemplate.CreatureType> battleUnits, float skipSeconds)
    {
        foreach (CreatureTemplate.CreatureType battleUnit in battleUnits)
        {
            // With skipSeconds equal to the unit's cooldown, the unit is ready at the start.
            cooldownInfos.Add(battleUnit, new CooldownInfo(Time.fixedTime- skipSeconds, (float)UnitsManager.Instance.GetCreature(battleUnit).Cooldown.TotalSeconds));
        }
    }

    public bool IsCooldownOver(CreatureTemplate.CreatureType unit)
    {
        return cooldownInfos[unit].IsCooldownOver;
    }

    public float GetCooldownRatio(CreatureTemplate.CreatureType unit)
    {
        return cooldownInfos[unit].CooldownRatio;
    }

    public void UpdateLastCallTime(CreatureTemplate.CreatureType unit)
    {
        cooldownInfos[unit].UpdateLastCallTime();
    }

    public void ForceCooldownEnd(CreatureTemplate.CreatureType unit)
    {
        cooldownInfos[unit].ForceCooldownEnd();
    }

    public void ForceCooldownEndAll()
    {
        foreach (var cdInfo in cooldownInfos)
        {
            cdInfo.Value.ForceCooldownEnd();
        }
    }

    public void ClearCooldowns()
    {
        foreach (var cdInfo in cooldownInfos)
        {
            cdInfo.Value.ClearCooldown();
        }
    }
}
