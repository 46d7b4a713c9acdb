/*
 * Spawns one to three crows at random non-overlapping spots on the road and makes them fly off
 * together. Triggers are battle noise, a click on any crow, or a unit or certain objects entering
 * its trigger. The flew flag lets only the first trigger launch the flock. Crows are then launched
 * one by one with short random delays. TrySpawn places the flock only in Campaign mode, with a 40%
 * chance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SittingCrowsPlace : MonoBehaviour {
    private const float CrowRadiusX = 15f;
    private const float CrowRadiusZ = 30f;

    private const int LeftBorder = -100;
    private const int RightBorder = -20;

    private const int MaxSittingCrowsCount = 3;

    [SerializeField]
    private SittingCrow sittingCrowPrefab;

    [SerializeField]
    private GameObject colliders;

    private bool flew;

    private List<SittingCrow> crows = new List<SittingCrow>();

    /// <summary>
    /// Non-unit colliders that scare the crows. Their direction is picked at random per crow.
    /// </summary>
    private static readonly Type[] CrowsCollidableTypes = {
        typeof(BarrelDrop),
        typeof(GeneratorBehaviour),
        typeof(FireZoneEffect),
        typeof(MedkitBehaviour)
    };

    private void Awake() {
        this.SpawnSittingCrowns();
    }

    private void OnEnable() {
        Events.Instance.BattleNoise += this.OnBattleNoise;
    }

    private void OnDisable() {
        Events.Instance.BattleNoise -= this.OnBattleNoise;
    }

    private bool IsCrowPositionSuitable(Vector3 pos) {
        foreach (SittingCrow crow in this.crows) {
            Vector3 crowPos = crow.transform.position;
            float dx = pos.x - crowPos.x;
            float dz = pos.z - crowPos.z;
            // Ellipse test with 15-unit radius in x and 30 in z. dx 10 and dz 20 give 0.444 +
            // 0.444 = 0.89, which is ≤ 1, so the spot is too close.
            float d = dx * dx / (CrowRadiusX * CrowRadiusX) + dz * dz / (CrowRadiusZ * CrowRadiusZ);
            if (d <= 1) {
                return false;
            }
        }

        return true;
    }

    private Vector3 CreateNewCrowPoisition() {
        // Integer Range with max RightBorder + 1 yields whole x values from -100 to -20 inclusive.
        float x = UnityEngine.Random.Range(LeftBorder, RightBorder + 1);
        float z = UnityEngine.Random.Range(GameController.RoadMinZ + 20f, GameController.RoadMaxZ);
        return new Vector3(x, 0, z);
    }

    private void SpawnSittingCrowns() {
        int crowsCount = UnityEngine.Random.Range(1, MaxSittingCrowsCount + 1);
        for (int i = 0; i < crowsCount; i++) {
            Vector3 pos = this.CreateNewCrowPoisition();
            // Rejection sampling: new random spots are drawn until one lies outside every existing
            // crow's ellipse.
            while (!this.IsCrowPositionSuitable(pos)) {
                pos = this.CreateNewCrowPoisition();
            }

            SittingCrow crow = Instantiate(this.sittingCrowPrefab);
            crow.Init(this);
            this.crows.Add(crow);
            crow.transform.position = pos;
        }

        // Sorting by x makes crows launch from left to right. The zombie/bandit case reverses this
        // order.
        this.crows = this.crows.OrderBy(x => x.transform.position.x).ToList();
    }

    public void StartCrownsFly() {
        StartCoroutine(this.CrownsFly(1, true));
    }

    private IEnumerator CrownsFly(int sign, bool wasTouch) {
        // Only the first trigger launches the flock. Later calls end at once.
        if (this.flew) {
            yield break;
        }

        SoundManager.Instance.FinalWave();

        this.flew = true;

        // Removing the colliders and the noise subscription stops any further triggers.
        Destroy(colliders);
        Events.Instance.BattleNoise -= this.OnBattleNoise;

        for (int i = 0; i < this.crows.Count; i++) {
            if (wasTouch) {
                // Click and object triggers give each crow an independent 50/50 direction. Unit
                // triggers use one direction for all.
                sign = UnityEngine.Random.Range(0, 1f) < 0.5f ? 1 : -1;
            }

            crows[i].StartFly(sign);
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.3f));
        }
    }

    private void OnBattleNoise(int noiseAmount) {
        StartCoroutine(CrownsFly(1, false));
    }

    private void OnTriggerEnter(Collider coll) {
        var unit = coll.GetComponent<CommonUnitBehaviour>();
        if (unit != null) {
            if (UnitsManager.IsHumanPerson(unit.CreatureType)) {
                StartCoroutine(CrownsFly(1, false));
            } else if (UnitsManager.IsZombie(unit.CreatureType) || UnitsManager.IsBandit(unit.CreatureType)) {
                // Zombies and bandits send the crows flying in the -1 direction, so launch order
                // flips to start from the largest x.
                this.crows.Reverse();
                StartCoroutine(CrownsFly(-1, false));
            }

            return;
        }

        for (int i = 0; i < CrowsCollidableTypes.Length; i++) {
            var val = coll.GetComponent(CrowsCollidableTypes[i]);
            if (val != null) {
                StartCoroutine(CrownsFly(1, true));
                return;
            }
        }
    }

    public static void TrySpawn(SittingCrowsPlace prefab) {
        if (GameController.Settings.Mode != GameController.Mode.Campaign) {
            return;
        }

        // Range(0, 100) gives 0..99, so values below 40 spawn the flock 40% of the time.
        int rnd = UnityEngine.Random.Range(0, 100);
        const int chance = 40;
        if (rnd < chance) {
            Instantiate(prefab);
        }
    }
}
