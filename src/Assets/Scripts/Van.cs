/*
 * A closed van that shakes at random intervals until it is kicked open with two taps. Once opened,
 * it releases an extra zombie wave and then loot, both taken from the mission's ExtraCarInfo. If
 * it was opened before, Init shows the open doors with no animation and no click handling. An
 * animation event on the handler starts the spawns one after the other.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Van : MonoBehaviour {
    private const float ExtraSpawnRadiusX = 25f;
    private const float ExtraSpawnMinZ = 65f;

    private const float MinPauseTime = 10f;
    private const float MaxPauseTime = 180f;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private ZombieSpawner extraZombiesSpawner;

    [SerializeField]
    private AnimationEventHandler handler;

    [SerializeField]
    private SpriteRenderer carcassRend;

    [SerializeField]
    private Sprite openedDoorsSprite;

    [SerializeField]
    private Button vanButton;

    private MissionInfo info;

    private int touches;

    private List<DeckItem> extraZombies = new List<DeckItem>();

    public void Init(bool isOpenedBefore, MissionInfo info) {
        this.info = info;
        // A van already opened in an earlier visit gets no click listener and no shaking.
        if (isOpenedBefore) {
            this.animator.enabled = false;
            this.carcassRend.sprite = this.openedDoorsSprite;
        } else {
            this.vanButton.onClick.AddListener(this.OnVanDoorsClicked);
            this.StartCoroutine(this.DoShake());
        }
    }

    private void Awake() {
        // Plain assignment replaces any other subscriber, and OnDestroy clears it again.
        this.handler.AnimationEvent = this.OnAnimationEnded;
    }

    private bool IsClipEnded() {
        // On layer 0, a normalizedTime of 1 or more means the current clip has played through at
        // least once.
        return this.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;
    }

    private void OnVanDoorsClicked() {
        // Taps during a kick animation, or while tutorial stripes are shown, are ignored.
        if (IsClipEnded() && !TutorialManager.IsStripesAreShown) {
            touches++;
            SoundManager.Instance.PlayVanKick();
            // On the second accepted tap, the door-open state is armed and further clicks are
            // removed. The extra reward is also marked as needed.
            if (touches == 2) {
                this.animator.SetBool("isReadyToOpen", true);
                this.vanButton.onClick.RemoveAllListeners();
                ExtraCarsManager.Instance.SetNeedExtraReward();
            }

            this.animator.Play("Touch", 0, 0.0001f);
        }
    }

    private void OnAnimationEnded() {
        StartCoroutine(this.ExtraSpawn());
    }

    private IEnumerator DoShake() {
        float waitTime = Random.Range(MinPauseTime, MaxPauseTime);
        while (true) {
            // The pause is timed with fixed time and fixed-update yields.
            float endTime = Time.fixedTime + waitTime;
            while (Time.fixedTime < endTime) {
                yield return new WaitForFixedUpdate();
            }

            // Checked only after each pause, so shaking stops within one pause of the doors
            // opening.
            if (this.touches >= 2) {
                yield break;
            }

            this.animator.Play("Touch_Cycle", 0, 0.0001f);
            SoundManager.Instance.PlayVanKick();
            do {
                yield return new WaitForFixedUpdate();
            } while (!this.IsClipEnded());

            // A new 10–180 second pause is drawn after each shake.
            waitTime = Random.Range(MinPauseTime, MaxPauseTime);
        }
    }

    private IEnumerator ExtraSpawn() {
        // Drives the two coroutines by hand in one coroutine, so items begin only after every
        // zombie has spawned.
        var it = this.SpawnExtraZombies();
        while (it.MoveNext()) {
            yield return it.Current;
        }

        it = this.SpawnExtraItems();
        while (it.MoveNext()) {
            yield return it.Current;
        }
    }

    private Vector3 GetRandomExtraPosition() {
        // X is within 25 units of the van, and z runs from 65 to the road's far edge.
        return new Vector3(UnityEngine.Random.Range(this.transform.position.x - ExtraSpawnRadiusX, this.transform.position.x + ExtraSpawnRadiusX), 0, UnityEngine.Random.Range(ExtraSpawnMinZ, GameController.RoadMaxZ));
    }

    private IEnumerator SpawnExtraZombies() {
        // A mission without an extra wave string skips the zombies but still spawns items.
        if (string.IsNullOrEmpty(this.info.ExtraCarInfo.ExtraWave)) {
            yield break;
        }

        this.extraZombiesSpawner.InitZombieSpawner(UnitTeam.Right, null, false);
        this.extraZombies = Spawner.ParseDeckFromString(this.info.ExtraCarInfo.ExtraWave);
        foreach (DeckItem extraZombie in this.extraZombies) {
            var pos = this.GetRandomExtraPosition();
            this.extraZombiesSpawner.SpawnUnit(extraZombie.CreatureType, pos.x, pos.z, 1, Colors.DefaultUnitColor, CommonUnitBehaviour.ResurrectType.None, 0, false);
            // Spawns are spaced about 0.1 s apart in fixed time.
            float endTime = Time.fixedTime + 0.1f;
            while (Time.fixedTime < endTime) {
                yield return new WaitForFixedUpdate();
            }
        }
    }

    private IEnumerator SpawnExtraItems() {
        var reward = QuestReward.Parse(this.info.ExtraCarInfo.ExtraReward);
        // Loot order is item entries, then car parts, then the badge amount as a single boxed int
        // when it is above zero.
        var items = reward.ItemsList.Select(i => (object) i).Concat(reward.CarPartsList.Select(p => (object) p));
        if (reward.Currencies[InGameCurrencies.Badges] > 0) {
            items = items.Concat(new object[] { reward.Currencies[InGameCurrencies.Badges] });
        }

        foreach (var item in items) {
            this.SpawnItem(item);
            float endTime = Time.fixedTime + 0.1f;
            while (Time.fixedTime < endTime) {
                yield return new WaitForFixedUpdate();
            }
        }
    }

    private void SpawnItem(object key) {
        Vector3 pos = this.GetRandomExtraPosition();
        FxLootItem fx = Instantiate(GameController.Instance.BattleEffects.FxLootItem);
        fx.Init(key, 1, 1.5f, false);
        fx.transform.position = pos;
    }

    private void OnDestroy() {
        this.handler.AnimationEvent = null;
    }
}
