/*
 * A ranged human with a special that may replace the base wait after a target change. The special
 * shows a speech balloon and plays a clip whose event calls MakeElite on every other human of its
 * team. The roll uses the template's SpecialActionProbability. It succeeds only when at least one
 * other living teammate human is not yet elite.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class SoldierCapBehaviour : HumanRangeBehaviour
{
    private int clipSpecial;

    private int ClipSpecial
    {
        get
        {
            if (clipSpecial != 0)
            {
                return clipSpecial;
            }

            return clipSpecial = BattleUnit.GetClip("Special");
        }
    }

    protected override IEnumerator CoWaitAfterTargetChangedPart1(ICommonBehaviour newTarget, int clipIdle)
    {
        if (CheckIfSpecialIsAvailable())
        {
            return CoSpecial();
        }

        return base.CoWaitAfterTargetChangedPart1(newTarget, clipIdle);
    }

    private bool CheckIfSpecialIsAvailable()
    {
        if (Creature.Template.SpecialActionProbability > 0 && ClipSpecial == 0)
        {
            throw new Exception("Special clip is missing for unit " + CreatureType);
        }

        // With no special clip the roll is skipped. Otherwise Random.Range(0, 100) yields 0..99,
        // so a probability of 25 passes on 25 of the 100 values.
        var hasChances = ClipSpecial != 0 && UnityEngine.Random.Range(0, 100) < Creature.Template.SpecialActionProbability;
        if (!hasChances)
        {
            return false;
        }

        var units = GameController.Instance.UnitRegister.GetUnits(Team);
        return units.Any(u => IsHumanCanBeBuffed(u));
    }

    private bool IsHumanCanBeBuffed(ICommonBehaviour behaviour)
    {
        var human = behaviour as CommonHumanBehaviour;
        // The soldier never counts itself, so with no other humans on its team the special is
        // never chosen.
        if (human == null || human.IsDead || human == this)
        {
            return false;
        }

        return human.IsElite == false;
    }

    private IEnumerator CoSpecial()
    {
        SpawnBalloon(UnitReplics.ReplicType.SoldierCapSpecial, true);
        return CoPlayClipOnce(ClipSpecial, SpecialEvent);
    }

    private void SpecialEvent()
    {
        var units = GameController.Instance.UnitRegister.GetUnits(Team);
        // Every CommonHumanBehaviour on the team except the soldier itself receives MakeElite.
        foreach (var u in units)
        {
            var human = u as CommonHumanBehaviour;
            if (human != null && human != this)
            {
                human.MakeElite();
            }
        }
    }
}
