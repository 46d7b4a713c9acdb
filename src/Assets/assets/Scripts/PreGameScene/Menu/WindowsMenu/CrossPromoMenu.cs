/*
 * Shows a cross-promotion quest's title, description and button text. Init must come before Show,
 * because Show reads the quest. The link button and the fullscreen background both lock the menu
 * and raise its close. The link opens only when HideFinished fires, and only if the link button
 * caused the close.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrossPromoMenu : WindowMenu
{
    [SerializeField] private Button buttonOpenLink;
    [SerializeField] private TextV2 labelTitle;
    [SerializeField] private TextV2 labelDescription;
    [SerializeField] private TextV2 labelDownload;

    private CrossPromoQuest quest;
    private bool openLinkOnHide;

    protected override void Awake()
    {
        base.Awake();
        buttonOpenLink.onClick.AddListener(OnClickButtonLink);
        // The link waits for HideFinished, so it opens after the hide finishes and not while the
        // menu is still visible.
        HideFinished += OnHideMenufinished;
        FullscreenCloseButtonClicked.AddListener(OnFullscreenCloseButtonClicked);
    }

    public void Init(CrossPromoQuest quest)
    {
        this.quest = quest;
    }

    public override void Show()
    {
        base.Show();
        quest.MenuShowed();
        quest.ShowLater();
        openLinkOnHide = false;
        ApplyLocalization();
        // A previous close left the locker active, so reopening must clear it, or every control
        // would stay blocked.
        Unlock();
    }

    private void ApplyLocalization()
    {
        labelTitle.text = quest.GetTitle();
        labelDescription.text = quest.GetDescription();
        labelDownload.text = quest.GetButtonText();
    }

    private void OnClickButtonLink()
    {
        // Locking blocks further clicks until the next Show.
        Lock();
        openLinkOnHide = true;
        RaiseMenuClosed();
    }

    private void OnFullscreenCloseButtonClicked()
    {
        Lock();
        openLinkOnHide = false;
        RaiseMenuClosed();
    }

    private void OnHideMenufinished(CommonMenu menu)
    {
        if (openLinkOnHide)
        {
            quest.OpenLink();
        }
    }
}
