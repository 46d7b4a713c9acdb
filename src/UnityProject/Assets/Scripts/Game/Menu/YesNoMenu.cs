/*
 * Base for a yes/no dialog. Awake wires the close, yes and no buttons to abstract handlers and
 * sets localized button labels; Show and Hide also start a character's appear or disappear
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class YesNoMenu : WindowMenu
{
    [SerializeField]
    private Button buttonYes;
    [SerializeField]
    private Button buttonNo;
    [SerializeField]
    private TextV2 description;
    [SerializeField]
	private TextV2 yesText;
    [SerializeField]
    private TextV2 noText;
    [SerializeField]
    private Character character;

    protected TextV2 Description { get { return description; } }

    protected override void Awake()
    {
        base.Awake();

        // ButtonClose is used here without a null check, so every such dialog needs one assigned.
        // A click on it also raises menu-closed through the listener added in WindowMenu.Awake.
        this.ButtonClose.onClick.AddListener(this.OnClickClose);
        this.buttonYes.onClick.AddListener(this.OnClickYes);
        this.buttonNo.onClick.AddListener(this.OnClickNo);

        this.yesText.text = LocalizationManager.Instance.Get("gui.btn.yes");
        this.noText.text = LocalizationManager.Instance.Get("gui.btn.no");

        // Called once, after the button labels are set.
        this.SetTexts();
    }

    protected abstract void SetTexts();
    protected abstract void OnClickClose();
    protected abstract void OnClickNo();
    protected abstract void OnClickYes();

    public override void Show()
    {
        base.Show();

        this.character.BeginAppearing();
    }

    public override void Hide()
    {
        base.Hide();

        this.character.BeginDisappearing();
    }
}
