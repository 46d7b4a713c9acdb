/*
 * A button whose localized label is chosen by TextType and which raises Clicked on each press of
 * the Button component on the same object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WatchVideoButton : MonoBehaviour
{
    public enum TextType
    {
        Get,
        Watch,
        SpeedUp
    }

    [SerializeField]
    private TextV2 text;

    public event Action Clicked;

    private void Awake()
    {
        GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnButtonClicked);
    }

    public void Init(TextType textType)
    {
        string textLocalizationKey = null;
        // Each TextType maps to one localization key, and the label is set once per Init call.
        switch (textType)
        {
            case TextType.Get:
                textLocalizationKey = "btn.get";
                break;
            case TextType.Watch:
                textLocalizationKey = "btn.watch";
                break;
            case TextType.SpeedUp:
                textLocalizationKey = "gui.btn.speedup";
                break;
        }
        this.text.text = LocalizationManager.Instance.Get(textLocalizationKey);
    }

    private void OnButtonClicked()
    {
        Clicked();
    }
}
