/*
 * Sets a unit burning the first time it enters an area. A unit leaving and re-entering does not
 * start another repeating fire damage.
 */
using System;
using UnityEngine;

/// <summary>
/// Поджигатель, наносит непрерывный урон
/// </summary>
public class AoeEffect_igniter : AoeEffectEvents
{
    protected override void OnTargetAppeared(AoeObject aoe, ICommonBehaviour unit, bool firstTime)
    {
        base.OnTargetAppeared(aoe, unit, firstTime);
        if (firstTime)
        {
            TimeSpan interval;
            // Interval and damage are read from the effect options on each first appearance, with
            // 1 s and 1 as the fallbacks.
            Options.TryGetOption(Aoe.EffectOption.Interval, out interval, TimeSpan.FromSeconds(1));

            int damage;
            Options.TryGetOption(Aoe.EffectOption.Damage, out damage, 1);

            GameController.Instance.FireManager.MakeRepeatDamage(unit, interval, damage);
        }
    }
}
