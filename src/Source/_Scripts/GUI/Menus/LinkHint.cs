using System;
using UnityEngine;
using UnityEngine.UI;

// The hint on the defeat menu that sends the player where to get stronger: upgrading the team or buffs.
public class LinkHint : MonoBehaviour
{
    public enum HintType
    {
        upgradeUnits,
        buffs,
    }

    [SerializeField]
    private Button button;

    [SerializeField]
    private TextV2 text;

    public event Action Clicked = delegate { };

    public HintType Type { get; private set; }

    private void Awake()
    {
        button.onClick.AddListener(OnButtonClicked);
    }

    public void Init(HintType type)
    {
        Type = type;
        text.text = LocalizationManager.Instance.Get("gui.menu.defeat.hint." + type);
    }

    private void OnButtonClicked()
    {
        Clicked();
    }
}
