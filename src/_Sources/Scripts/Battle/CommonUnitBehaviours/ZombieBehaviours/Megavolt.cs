/*
 * With the template's special-action probability, this zombie enters a timed discharge state
 * instead of resting or instead of its usual pre-attack action. During that state it glows blue
 * and is protected from damage. A non-range hit ends the state, fires a lightning strike at this
 * unit and starts a short pause during which every hit is ignored. Range damage is instead fully
 * resisted through GetResist. CoSpecial, Attacked and GetResist all share isOnSpecial, so clearing
 * it in Attacked also ends the CoSpecial loop on its next fixed step.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class MegavoltBehaviour : ZombieBehaviour {
    /// <summary>
    /// Counts fixed-update seconds during which the unit is not frozen, so the real length of the
    /// state can be longer.
    /// </summary>
    private const float SpecialTime = 20;
    private const float EffectsPause = 0.1f;

    private int clipSpecial;

    /// <summary>
    /// Set by CoSpecial and cleared either by CoSpecial itself or by Attacked; CoSpecial's loop
    /// reads it every fixed step, so either side can end the state.
    /// </summary>
    private bool isOnSpecial;
    private bool isOnPause;

    protected override void CustomZombieInit() {
        base.CustomZombieInit();
        clipSpecial = BattleUnit.GetClip("Discharge");
    }

    protected override IEnumerator CoRest() {
        // The integer overload of Random.Range is used, so rnd is a whole number from 0 to 99; a
        // probability of 30 triggers on 30 of the 100 values.
        float rnd = Random.Range(0, 100);
        if (rnd < Creature.Template.SpecialActionProbability) {
            IEnumerator e = CoSpecial();
            while (e.MoveNext()) {
                yield return e.Current;
            }
        } else {
            IEnumerator e = base.CoRest();
            while (e.MoveNext()) {
                yield return e.Current;
            }
        }
    }

    protected override IEnumerator CoDoActionBeforeAttack(int clipWait) {
        float rnd = Random.Range(0, 100);
        if (rnd < Creature.Template.SpecialActionProbability) {
            IEnumerator e = CoSpecial();
            while (e.MoveNext()) {
                yield return e.Current;
            }
        } else {
            IEnumerator e = base.CoDoActionBeforeAttack(clipWait);
            while (e.MoveNext()) {
                yield return e.Current;
            }
        }
    }

    private IEnumerator CoSpecial() {
        float timeLeft = SpecialTime;
        BattleUnit.PlayClip(clipSpecial, null);
        BattleUnit.SetGlowEffect(true, BattleUnit.GlowType.Blue);
        isOnSpecial = true;
        // The loop ends when the unit dies, when Attacked clears the flag, or when the timer runs
        // out. Frozen steps do not count down, so a freeze stretches the state.
        while(!IsDead && isOnSpecial && timeLeft > 0) {
            yield return new WaitForFixedUpdate();
            if (!IsFreezed) {
                timeLeft -= Time.fixedDeltaTime;    
            }
        }
        isOnSpecial = false;
        if (IsDead) {
            yield break;
        }
        // Swaps the blue glow for the red type, with IsElite passed as the enable flag.
        BattleUnit.SetGlowEffect(IsElite, BattleUnit.GlowType.Red);
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options) {
        // While the pause after a discharge is running, every hit is rejected before any other
        // check.
        if (isOnPause) {
            return false;
        }
        
        {
            // A hit whose dealer is this very unit is ignored.
            MegavoltBehaviour cast = dealer as MegavoltBehaviour;
            if (cast != null && cast == this) {
                return false;
            }
        }
        
        // An absorbed hit clears the flag, which ends CoSpecial's loop. It then starts the
        // EffectsPause window and triggers the strike, and it does not reach base.Attacked. This
        // only happens while the unit is not frozen.
        if (isOnSpecial && dmgType != DamageType.Range && !IsFreezed) {
            isOnSpecial = false;
            StartCoroutine(CoPause(EffectsPause));
            GameController.Instance.BattleEffects.FxLightingSpawner.DoLightStikeByUnit(this);
            return false;
        }

        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }

    protected override float GetResist(DamageType damageType) {
        // Range hits skip the absorb branch in Attacked and reach base.Attacked, so this resist of
        // 1 is what protects against them during the special state.
        if (isOnSpecial && damageType == DamageType.Range) {
            return 1;
        }
        
        return base.GetResist(damageType);
    }

    private IEnumerator CoPause(float pause) {
        isOnPause = true;
        IEnumerator e = CoInternalPause(pause);
        while (e.MoveNext()) {
            yield return e.Current;
        }
        isOnPause = false;
    }

    private IEnumerator CoInternalPause(float pause) {
        // The pause is measured in fixed time, so 0.1 s at a 0.02 s physics step lasts about five
        // fixed steps.
        float endTime = Time.fixedTime + pause;
        while (Time.fixedTime < endTime) {
            yield return new WaitForFixedUpdate();
        }
    }
}
