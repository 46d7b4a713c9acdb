/*
 * Runs the rate-the-game prompt: it localizes its captions and button labels on Awake. Each of the
 * three buttons reports one answer to RateGame (rate, send feedback, later) and then raises the
 * menu-closed event. Show dims the backdrop and makes the canvas group opaque. Hide fades the
 * canvas group out over ShowTime, then deactivates the object and raises hide-finished.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RateGameMenu : CommonMenu
{
    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private RawImage fadeImage;

    [SerializeField]
    private TextV2 caption1;

    [SerializeField]
    private TextV2 caption2;

    [SerializeField]
    private Button buttonRate;

    [SerializeField]
    private Button buttonSendFeedback;

    [SerializeField]
    private Button buttonClose;

    [SerializeField]
    private TextV2 textRate;

    [SerializeField]
    private TextV2 textSendFeedback;

    [SerializeField]
    private TextV2 textClose;

    protected override void Awake()
    {
        base.Awake();

        caption1.text = LocalizationManager.Instance.Get("gui.menu.rate.title");
        caption2.text = LocalizationManager.Instance.Get("gui.menu.rate.desc");

        buttonRate.onClick.AddListener(OnButtonRateClicked);
        buttonSendFeedback.onClick.AddListener(OnButtonSendFeedbackClicked);
        buttonClose.onClick.AddListener(OnButtonCloseClicked);

        textRate.text = LocalizationManager.Instance.Get("gui.menu.rate.rate");
        textSendFeedback.text = LocalizationManager.Instance.Get("gui.menu.rate.sendfeedback");
        textClose.text = LocalizationManager.Instance.Get("gui.menu.rate.close");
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
        // Opacity is reset here because Hide leaves the canvas group fully transparent.
        canvasGroup.alpha = 1f;
    }

    public override void Hide()
    {
        base.Hide();
        // Starts from full opacity so the fade always runs its full length.
        canvasGroup.alpha = 1f;
        canvasGroup.DOFade(0f, ShowTime).OnComplete(() =>
            {
                gameObject.SetActive(false);
                RaiseHideFinished();
            });

        HideFade();
    }

    private void OnButtonRateClicked()
    {
        RateGame.Instance.RateYes();
        RaiseMenuClosed();
    }

    private void OnButtonSendFeedbackClicked()
    {
        // The feedback button reports RateNo; the close button below reports RateLater.
        RateGame.Instance.RateNo();
        RaiseMenuClosed();
    }

    private void OnButtonCloseClicked()
    {
        RateGame.Instance.RateLater();
        RaiseMenuClosed();
    }
}
