/*
 * Turns a mission's complexity into a localized, colored label, styled for the screen where it
 * appears. Awake caches the TextV2 and OutlineV2 that share this object. InitForMission then
 * activates the object, applies the alignment and outline color for the requested format, and
 * fills in the text and color for the mission's complexity.
 */
using System;
using UnityEngine;

public class MissionComplexityText : MonoBehaviour
{
    public enum Format
    {
        None,
        EnterTheBattle,
        BattleMenus,
    };

    private TextV2 complexityLabel;
    private OutlineV2 outline;

    private void Awake()
    {
        complexityLabel = gameObject.GetComponent<TextV2>();
        outline = gameObject.GetComponent<OutlineV2>();
    }

    public void SetActive(bool isOn)
    {
        gameObject.SetActive(isOn);
    }

    public void InitForMission(MissionInfo missionInfo, Format format)
    {
        // Activating first lets Awake run when the object had never been active, so the cached
        // components are set before they are used below.
        SetActive(true);

        switch (format)
        {
            case Format.EnterTheBattle:
                complexityLabel.alignment = TextAnchor.UpperLeft;
                outline.EffectColor = Colors.GrayOutlineText;
                break;
            case Format.BattleMenus:
                complexityLabel.alignment = TextAnchor.UpperCenter;
                outline.EffectColor = Colors.DarkOutlineText;
                break;
            // None and any other value are rejected, so callers must pass one of the two real
            // formats.
            default:
                throw new Exception("Unexpected format for MissionComplexityText: " + format);
        }

        // The localization key is "quest.complexity." followed by the complexity value, and the
        // same value indexes the color table.
        complexityLabel.text = LocalizationManager.Instance.Get(string.Format("quest.complexity.{0}", missionInfo.MissionComplexity));
        complexityLabel.color = Colors.MissionComplexitiesColors[missionInfo.MissionComplexity];
    }
}
