/*
 * Slides one PvP side's level, car and team panels in from off-screen and fills the team row with
 * unit images. Init must run first: it sets the off-screen x and builds the reusable tween
 * sequence that ShowSide resets and replays. InitTeam either shows one image per given creature
 * type or a random set of images.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StartPvPSide : MonoBehaviour
{
    [SerializeField] private RectTransform level;
    [SerializeField] private RectTransform car;
    [SerializeField] private RectTransform team;

    [SerializeField] private List<Image> teamPresets;
    [SerializeField] private List<Sprite> unitSprites;

    private Sequence showSideSequence;
    private float defaultPosition;

    public void Init(bool leftSide)
    {
        var rect = (RectTransform) MapController.Instance.CanvasHUD.transform;
        var halfSizeX = rect.sizeDelta.x / 2;

        // The x offset is half the HUD width, so with a 1920-wide HUD the left side starts at
        // -960.
        defaultPosition = leftSide ? -halfSizeX : halfSizeX;

        // Paused and not auto-killed so ShowSide can replay it and OnDestroy must kill it.
        showSideSequence = DOTween.Sequence().Pause().SetAutoKill(false);

        level.localPosition = new Vector3(defaultPosition, 0, 0);
        car.localPosition = new Vector3(defaultPosition, 0, 0);
        team.localPosition = new Vector3(defaultPosition, 0, 0);

        // All three slides start together with staggered durations, so the panels arrive one after
        // another.
        showSideSequence.Insert(
            0,
            level.transform.DOLocalMoveX(0, 0.25f));

        showSideSequence.Insert(
            0,
            car.transform.DOLocalMoveX(0, 0.3f));

        showSideSequence.Insert(
            0,
            team.transform.DOLocalMoveX(0, 0.35f));
    }

    public void InitTeam(IEnumerable<CreatureTemplate.CreatureType> presets)
    {
        foreach (var unitPreset in teamPresets)
        {
            unitPreset.gameObject.SetActive(false);
        }

        var i = 0;
        foreach (var unit in presets)
        {
            // Uses the first sprite whose name starts with the creature type's name; First throws
            // if none matches.
            teamPresets[i].sprite =
                unitSprites.First(sp => sp.name.StartsWith(unit.ToString()));

            teamPresets[i].gameObject.SetActive(true);

            i++;
        }
    }

    public void InitTeam()
    {
        foreach (var unitPreset in teamPresets)
        {
            unitPreset.gameObject.SetActive(false);
            unitPreset.sprite = unitSprites[Random.Range(0, unitSprites.Count)];
        }

        var counter = 0;
        // The integer Random.Range excludes its upper bound, giving 5 to 8 images, capped by the
        // number of slots.
        var teamCount = Mathf.Min(Random.Range(5, 9), teamPresets.Count);
        while (counter < teamCount)
        {
            // Already active slots are retried, so the loop ends with teamCount distinct slots
            // shown.
            var i = Random.Range(0, teamPresets.Count);

            var teamImg = teamPresets[i];
            if (teamImg.gameObject.activeSelf)
            {
                continue;
            }

            teamImg.gameObject.SetActive(true);
            counter++;
        }
    }

    public void ShowSide()
    {
        level.localPosition = new Vector3(defaultPosition, 0, 0);
        car.localPosition = new Vector3(defaultPosition, 0, 0);
        team.localPosition = new Vector3(defaultPosition, 0, 0);

        showSideSequence.Restart();
    }

    private void OnDestroy()
    {
        showSideSequence.Kill();
    }
}
