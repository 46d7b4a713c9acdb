/*
 * On every poll of its area, hits each unit currently inside once with the configured Damage. The
 * damage rate therefore follows the template's update delay: a delay of 1 s with damage 5 gives 5
 * per second per unit.
 */
using System.Collections.Generic;

/// <summary>
/// Зона непрерывного урона
/// </summary>
public class AoeEffect_zoneFireDamage : AoeEffectEvents
{
    protected override void OnTargetsUpdated(AoeObject aoe, bool firstTime)
    {
        base.OnTargetsUpdated(aoe, firstTime);
        // This is the list from the poll that just finished, so newcomers are included in the same
        // pass.
        List<ICommonBehaviour> targetsInArea = aoe.TargetsInArea;
        int damage;
        Options.TryGetOption(Aoe.EffectOption.Damage, out damage, 1);
        foreach (ICommonBehaviour target in targetsInArea)
        {
            GameController.Instance.FireManager.MakeDamageOnce(target, damage);
        }
    }
}
