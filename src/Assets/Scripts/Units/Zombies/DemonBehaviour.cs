/*
 * A zombie variant that, while resting, may play a suck clip when corpses exist instead of resting
 * normally. The suck clip's event arms a megahit charge, adds a bonus per corpse to extraDamage
 * and fades the corpses. The next attack spends the charge on a megahit clip, and each event in
 * that clip spawns an explosion of rising strength. Each explosion deals melee damage plus the
 * stored bonus.
 */
using System.Collections;
using UnityEngine;

public class DemonBehaviour : ZombieBehaviour
{
    private int clipSuck;
    
    private int clipMegahit;
    
    private bool hasMegahitCharge;
    
    private int extraDamage;

    /// <summary>
    /// Reset to 1 at the start of each megahit and raised once per megahit animation event.
    /// </summary>
    private int explosionStrength = 1;

    protected override void CustomZombieInit()
    {
        base.CustomZombieInit();
        clipSuck = BattleUnit.GetClip("Suck");
        clipMegahit = BattleUnit.GetClip("Megahit");
    }

    protected override IEnumerator CoRest()
    {
        // Random.Range with int bounds returns 0 to 99, so SpecialActionProbability works as a
        // percentage.
        if (CanSuck() && Random.Range(0, 100) < Creature.Template.SpecialActionProbability)
        {
            var action = CoSuck();
            while (action.MoveNext())
            {
                yield return action.Current;
            }
        }
        else
        {
            var action = base.CoRest();
            while (action.MoveNext())
            {
                yield return action.Current;
            }
        }
    }

    protected override IEnumerator CoAttack()
    {
        if (hasMegahitCharge)
        {
            // The charge is cleared before the megahit plays, so one suck yields exactly one
            // megahit.
            hasMegahitCharge = false;
            var action = CoMegahit();
            while (action.MoveNext())
            {
                yield return action.Current;
            }
        }
        else
        {
            var action = base.CoAttack();
            while (action.MoveNext())
            {
                yield return action.Current;
            }
        }
    }

    private bool CanSuck()
    {
        // Blocking a suck while a charge is held keeps the bonus from stacking across several
        // sucks.
        return hasMegahitCharge == false && GameController.Instance.CorpseManager.HasCorpses;
    }

    private IEnumerator CoSuck()
    {
        var action = CoPlayClipOnce(clipSuck, OnSuckEvent);
        while (action.MoveNext())
        {
            yield return action.Current;
        }
    }

    private void OnSuckEvent()
    {
        Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, transform.position, Quaternion.identity);
        // Checked again at the event because the CanSuck check ran before the clip started.
        if (GameController.Instance.CorpseManager.HasCorpses)
        {
            hasMegahitCharge = true;
            var unitData = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(CreatureType, true);
            var animatorName = CreatureType + "_effect";
            var anim = unitData.Animators.Find(p => animatorName.Equals(p.name));
            var corpseManager = GameController.Instance.CorpseManager;
            var positions = corpseManager.GetCorpsePositions();
            foreach (var pos in positions)
            {
                var fx = Instantiate(GameController.Instance.BattleEffects.AnimatedBattleFx);
                fx.transform.SetParent(GameController.Instance.EffectsParent, false);
                fx.transform.localPosition = pos;
                fx.Init(anim, new Vector3(0, -8, -0.01f));
                // For example, 3 corpses with a DemonBonusDmg of 5 add 15.
                extraDamage += BattleParams.Instance.DemonBonusDmg;
            }

            // Runs after the positions have been read for the effects.
            corpseManager.FadeAllCorpses();
        }
    }

    private IEnumerator CoMegahit()
    {
        explosionStrength = 1;
        var action = CoPlayClipOnce(clipMegahit, OnMegahitAnimEvent);
        while (action.MoveNext())
        {
            yield return action.Current;
        }

        // Cleared only after the clip ends, so every explosion in the clip gets the same bonus.
        extraDamage = 0;
    }

    private void OnMegahitAnimEvent()
    {
        if (explosionStrength == 1)
        {
            Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, transform.position, Quaternion.identity);
        }

        // The post-increment gives strength 1 to the first event and 2 to the second.
        SpawnExplosion(explosionStrength++);
    }

    private void SpawnExplosion(int strength)
    {
        var damageExplosion = Instantiate(GameController.Instance.Explosions.DamageExplosion);
        damageExplosion.transform.position = XYZ;
        // For example, a MeleeDamage of 10 plus an extraDamage of 15 deals 25.
        int damage = Creature.Template.MeleeDamage.Value + extraDamage;

        damageExplosion.InitUnitExplosion(strength, this, damage);
    }
}
