/*
 * On rest, this zombie may sneeze and play its "Special" clip. The clip's event restores the full
 * shield of every other zombie of its team within BattleParams.ShieldRadius. It also spawns a dust
 * burst and ten smoke effects, plus eight fading red crosses marking the radius when not in
 * production with debug effects on.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class ShielderBehaviour : ZombieBehaviour {
    private int clipSpecial;

    protected override void CustomZombieInit() {
        base.CustomZombieInit();
        BattleUnit.SetShieldEffects(true);
        
        clipSpecial = BattleUnit.GetClip("Special");
    }

    protected override IEnumerator CoRest() {
        // rnd is an integer from 0 to 99, so a probability of 25 triggers on 25 of the 100 values.
        int rnd = Random.Range(0, 100);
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

    private IEnumerator CoSpecial() {
        SoundManager.Instance.PlayShielderSneeze(BattleUnit.AudioSource);
        IEnumerator e = CoPlayClipOnce(clipSpecial, GiveShields);
        while (e.MoveNext()) {
            yield return e.Current;
        }
    }

    private void GiveShields() {
        SpawnShieldEffects();

        int range = BattleParams.Instance.ShieldRadius;
        foreach (ICommonBehaviour c in GameController.Instance.UnitRegister.GetUnits(Team)) {
            // Skips the Shielder itself and any unit that is not a ZombieBehaviour.
            if(ReferenceEquals(c, this)) continue;
            ZombieBehaviour zb = c as ZombieBehaviour;
            if(ReferenceEquals(zb, null)) continue;
            // The distance is truncated before the comparison, so 5.9 against a radius of 5
            // becomes 5 and still qualifies.
            int dist = (int)Vector2.Distance(XZ, zb.XZ);
            if(dist > range) continue;
            zb.Creature.HealthPoints.RestoreFullShield();
            Debug.Log("Shielder: shield " + zb.Creature.HealthPoints.ShieldCurrent + " for " + zb.CreatureType);
        }
    }

    private void SpawnShieldEffects() {
        Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, transform.position, Quaternion.identity);
        int debugCircleRadius = BattleParams.Instance.ShieldRadius;
        if (!Game.IsProduction && Settings.Instance.LocalSave.IsDebugEffectsOn) {
            // 0.707 approximates cos 45°, so the diagonal crosses also sit at radius distance; a
            // radius of 100 gives offsets of 70.7 on x and z.
            float cos45 = debugCircleRadius * 0.707f;
            SpawnDebugCross(XYZ + new Vector3(debugCircleRadius, 0, 0));
            SpawnDebugCross(XYZ + new Vector3(-debugCircleRadius, 0, 0));
            SpawnDebugCross(XYZ + new Vector3(0, 0, debugCircleRadius));
            SpawnDebugCross(XYZ + new Vector3(0, 0, -debugCircleRadius));
            SpawnDebugCross(XYZ + new Vector3(cos45, 0, cos45));
            SpawnDebugCross(XYZ + new Vector3(-cos45, 0, -cos45));
            SpawnDebugCross(XYZ + new Vector3(-cos45, 0, cos45));
            SpawnDebugCross(XYZ + new Vector3(cos45, 0, -cos45));
        }

        // Each of the ten smokes is initialised with half the radius using integer division, so a
        // radius of 5 gives 2.
        for (int i = 0; i < 10; i++) {
            ShielderSmoke smoke = Instantiate(GameController.Instance.BattleEffects.ShielderSmokePrefab);
            smoke.transform.SetParent(GameController.Instance.EffectsParent, worldPositionStays: false);
            // The position is local to EffectsParent and lies 12 units below the unit.
            smoke.transform.localPosition = XYZ + new Vector3(0, -12f, 0);
            smoke.Init(debugCircleRadius / 2);
        }
    }

    private void SpawnDebugCross(Vector3 pos) {
        // Replaces y with the sprite offset derived from z, so crosses line up with the sprite
        // depth.
        pos.y = ApplySpriteOffsetY.Get(pos.z);
        SpriteRenderer cross = Instantiate(GameController.Instance.BattleEffects.RedCrossPrefab);
        cross.transform.SetParent(GameController.Instance.EffectsParent, worldPositionStays: false);
        cross.transform.localPosition = pos;
        // After a 2 s delay the alpha fades to 0 over 1 s, and then the cross object is destroyed.
        DOTween.ToAlpha(() => cross.color, (c) => cross.color = c, 0f, 1f)
            .SetDelay(2f)
            .OnComplete(() => Destroy(cross.gameObject));
    }
}
