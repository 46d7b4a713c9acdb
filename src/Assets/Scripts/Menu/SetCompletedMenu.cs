/*
 * Congratulates the player on clearing the active set and shows its earned-versus-maximum star
 * count. Show dims the backdrop, fills the star bar text and marks the set's completion menu as
 * shown in SetManager. Choose closes this menu and then presents the set-selection menu. Continue
 * only closes it. Hide fades the canvas group out over ShowTime, then deactivates the object and
 * raises hide-finished.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SetCompletedMenu : CommonMenu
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
    private Button buttonChoose;

    [SerializeField]
    private Button buttonContinue;

    [SerializeField]
    private TextV2 textChoose;

    [SerializeField]
    private TextV2 textContinue;

    [SerializeField]
    private TextV2 barText;

    protected override void Awake()
    {
        base.Awake();

        caption0.text = LocalizationManager.Instance.Get("gui.menu.setcompleted.congratulations");
        caption1.text = LocalizationManager.Instance.Get("gui.menu.setcompleted.locationcleared");
        caption2.text = LocalizationManager.Instance.Get("gui.menu.setcompleted.chooselocation");

        buttonChoose.onClick.AddListener(OnButtonChooseClicked);
        buttonContinue.onClick.AddListener(OnButtonContinueClicked);

        textChoose.text = LocalizationManager.Instance.Get("gui.btn.choose");
        textContinue.text = LocalizationManager.Instance.Get("gui.btn.continue");
    }

    public override void ShowFade()
    {
        if (fadeImage != null)
        {
            fadeImage.DOFade(0.6f, 0.1f);
        }
    }

    public override void HideFade()
    {
        if (fadeImage != null)
        {
            fadeImage.DOFade(0f, 0.1f);
        }
    }

    public override void Show()
    {
        base.Show();
        ShowFade();
        // Opacity is reset because Hide leaves the canvas group fully transparent.
        canvasGroup.alpha = 1f;

        int current = SetManager.Instance.ActiveSet;
        int earned = MissionsStorage.Instance.GetEarnedStars(current);
        int max = MissionsStorage.Instance.GetMaxStars(current);
        // Formats as earned over maximum, e.g. 12 of 15 stars shows "12/15".
        barText.text = string.Format("{0}/{1}", earned, max);

        // Recorded at Show time, so the set counts as shown even if the menu is closed without a
        // choice.
        SetManager.Instance.MarkSetCompletedMenuAsShowed(current);
    }

    public override void Hide()
    {
        base.Hide();
        canvasGroup.alpha = 1f;
        canvasGroup.DOFade(0f, ShowTime).OnComplete(() =>
            {
                gameObject.SetActive(false);
                RaiseHideFinished();
            });

        HideFade();
    }

    private void OnButtonChooseClicked()
    {
        // This menu's close is raised before the selection menu is presented.
        RaiseMenuClosed();

        MenuManager.Instance.Present<SetSelectMenu_v2>();
    }

    private void OnButtonContinueClicked()
    {
        RaiseMenuClosed();
    }
}
