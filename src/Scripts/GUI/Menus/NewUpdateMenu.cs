/*
 * Shows a post-update message menu that can hand out packs. Awake fills the fixed captions and
 * wires both buttons. Init stores the pack count, resets the reward panel and picks the restore or
 * gift caption depending on whether the player had purchased. Both buttons give the stored packs
 * and raise the closed event, and the support button also opens a conversation dialog. Show and
 * Hide tween the fade image and canvas group, and Hide deactivates the object once its fade ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class NewUpdateMenu : CommonMenu
{
    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private RawImage fadeImage;

    [SerializeField]
    private TextV2 caption0;

    [SerializeField]
    private TextV2 caption1;

    [SerializeField]
    private TextV2 caption2;

    [SerializeField]
    private TextV2 caption3; // can be restored or got as a gift

    [SerializeField]
    private TextV2 captionSupport;

    [SerializeField]
    private TextV2 captionOkButton;

    [SerializeField]
    private TextV2 captionSupportButton;

    [SerializeField]
    private Button buttonOk;

    [SerializeField]
    private Button buttonSupport;

    [SerializeField]
    private PrefabInstance rewardPanelInstance;

    /// <summary>
    /// Resolved from rewardPanelInstance on the first Init and reused afterwards; GivePacks uses
    /// its pack image as the start of the flying animation.
    /// </summary>
    private RewardPanel rewardPanel;
    /// <summary>
    /// Stored by Init for the button handlers; it stays zero until Init runs, and then the buttons
    /// give nothing.
    /// </summary>
    private int packsToGive;

    protected override void Awake()
    {
        base.Awake();
        caption0.text = LocalizationManager.Instance.Get("gui.menu.newupdate.thankyou");
        caption1.text = LocalizationManager.Instance.Get("gui.menu.newupdate.epicupdate");
        caption2.text = LocalizationManager.Instance.Get("gui.menu.newupdate.explanations");
        captionSupport.text = LocalizationManager.Instance.Get("gui.menu.newupdate.support");
        buttonOk.onClick.AddListener(OnButtonOkClicked);
        buttonSupport.onClick.AddListener(OnButtonSupportClicked);
        captionOkButton.text = LocalizationManager.Instance.Get("gui.btn.ok");
        captionSupportButton.text = LocalizationManager.Instance.Get("gui.btn.support");
    }

    public override void ShowFade()
    {
        if (fadeImage != null)
        {
            // Tweens the fade image to 0.6 alpha over 0.1 seconds; HideFade tweens it back to
            // zero.
            fadeImage.DOFade(0.6f, 0.1f);
        }
    }

    public override void HideFade()
    {
        if (fadeImage != null)
        {
            fadeImage.DOFade(0.0f, 0.1f);
        }
    }

    public void Init(bool hadPlayerPurchased, int packsToGive)
    {
        this.packsToGive = packsToGive;
        ResetRewardPanel(packsToGive);
        string locKey = hadPlayerPurchased ? "gui.menu.newupdate.restore" : "gui.menu.newupdate.gift";
        caption3.text = LocalizationManager.Instance.Get(locKey);
    }

    private void ResetRewardPanel(int packsToGive)
    {
        // The instance lookup runs only once, and the panel is Reset before every SetPacks call.
        if (rewardPanel == null)
        {
            rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
        }

        rewardPanel.Reset();
        rewardPanel.SetPacks(packsToGive);
    }

    public override void Show()
    {
        base.Show();
        this.ShowFade();
        canvasGroup.alpha = 1.0f;
    }

    public override void Hide()
    {
        base.Hide();
        // Alpha is forced to 1 first, so the fade always starts from fully visible.
        canvasGroup.alpha = 1.0f;
        // The object is deactivated and RaiseHideFinished fires only after the ShowTime fade
        // completes.
        canvasGroup.DOFade(0f, ShowTime).OnComplete(() => 
        {
            this.gameObject.SetActive(false);
            RaiseHideFinished();
        });

        HideFade();
    }

    private void OnButtonOkClicked()
    {
        GivePacks(packsToGive);
        RaiseMenuClosed();
    }

    private void OnButtonSupportClicked()
    {
        GivePacks(packsToGive);
        RaiseMenuClosed();
        HelpShiftHandler.Instance.ShowConversationDialog();
    }

    private void GivePacks(int packsToGive)
    {
        // Zero or negative counts skip the claim and the animation, so after Init(false, 0) the OK
        // button only closes the menu.
        if (packsToGive > 0)
        {
            // Shop pack-change events are suspended before Migration claims the packs, then
            // packsToGive packs fly from the reward panel's image.
            Shop.Instance.SuspendEventPacksChanged();
            Migration.Instance.ClaimPacks();
            MenuManager.Instance.FlyingMoney.AnimatePacks(rewardPanel.ImagePacks, packsToGive);
        }
    }
}
