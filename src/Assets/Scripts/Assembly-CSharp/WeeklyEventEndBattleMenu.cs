/*
 * Shows the end-of-battle screen for a weekly event. Show posts this run's kills, hides the
 * buttons and starts a timed intro: backdrop fade, logo drop, then count-ups of kills, best and
 * total. CoShowButton is started by every SendPost and works with shared flags. It waits until
 * CoAnimations has finished and until a post callback has set its Ok or retry flag, then shows one
 * of the two buttons.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class WeeklyEventEndBattleMenu : CommonMenu
{
    
    protected override void Awake()
    {
        base.Awake();
        this.buttonOk.onClick.AddListener(new UnityAction(this.OnOkButtonClicked));
        this.retryButton.onClick.AddListener(new UnityAction(this.OnRetryButtonClicked));
        this.buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");
        this.resultPlace.text = LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.result");
        this.bestPlace.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
        this.totalPlace.text = LocalizationManager.Instance.Get("weeklyevent.menu.total");
        this.retryButtonText.text = LocalizationManager.Instance.Get("gui.btn.retry");
        // These hashes drive requestIndicator: Green while a post is pending, Ok on success,
        // Failed on a bad request.
        this.animGreen = Animator.StringToHash("Green");
        this.animFailed = Animator.StringToHash("Failed");
        this.animOk = Animator.StringToHash("Ok");
    }
    
    private void OnOkButtonClicked()
    {
        WeeklyEventsManager.Instance.NeedShowLeaderboardMenu = true;
        GameController.Instance.ExitFromBattle(false, true, null);
    }
    
    private void OnRetryButtonClicked()
    {
        this.SendPost();
    }
    
    private void OnCommandPostSuccessfullyExecuted()
    {
        // Buttons are re-enabled here, but which one becomes visible is decided by CoShowButton
        // from the flag set below.
        this.ActivateButtons();
        this.requestIndicator.Play(this.animOk);
        this.canShowOkButtonFromRequest = true;
    }
    
    private void OnCommandPostBadRequest()
    {
        this.ActivateButtons();
        this.requestIndicator.Play(this.animFailed);
        this.canShowRetryButtonFromRequest = true;
    }
    
    private void SendPost()
    {
        // Both buttons are disabled while the request is pending. The counter feeds the retry
        // limit, and a new waiting coroutine starts for this attempt.
        this.DeactivateButtons();
        this.requestIndicator.Play(this.animGreen);
        this.postRequestsSended++;
        base.StartCoroutine(this.CoShowButton());
        WeeklyEventsManager.Instance.CommandPost(MenuManager.Instance.ZombiesCounter.ZombiesKilled, new Action(this.OnCommandPostSuccessfullyExecuted), new Action(this.OnCommandPostBadRequest));
    }
    
    private void DeactivateButtons()
    {
        Disabler.SetUIElementInteractableOrGrayscale(this.buttonOk, false, null);
        Disabler.SetUIElementInteractableOrGrayscale(this.retryButton, false, null);
    }
    
    private void ActivateButtons()
    {
        Disabler.SetUIElementInteractableOrGrayscale(this.buttonOk, true, null);
        Disabler.SetUIElementInteractableOrGrayscale(this.retryButton, true, null);
    }
    
    public override void Show()
    {
        base.Show();
        this.nickText.text = Leaderboards.LeaderboardService.Instance.GameCenterPlayerAlias;
        // SendPost runs before HideElements, which hides both buttons. CoShowButton also waits for
        // canShowButtonsFromAnimationTime, which is set at the end of CoAnimations.
        this.SendPost();
        this.HideElements();
        base.StartCoroutine(this.CoAnimations());
    }
    
    private void HideElements()
    {
        this.panel.alpha = 0f;
        this.buttonOk.gameObject.SetActive(false);
        this.retryButton.gameObject.SetActive(false);
        this.headImage.gameObject.SetActive(false);
    }
    
    private IEnumerator CoAnimations()
    {
        // The fade starts transparent and tweens to 70% black over 0.6 s. Each step then waits 0.8
        // s, leaving 0.2 s after every 0.6 s tween.
        this.fade.color = new Color(0f, 0f, 0f, 0f);
        this.fade.DOFade(0.7f, 0.6f);
        yield return new WaitForSeconds(0.8f);
        this.AnimateLogo();
        yield return new WaitForSeconds(0.8f);
        this.panel.gameObject.SetActive(true);
        this.panel.DOFade(1f, 0.6f);
        yield return new WaitForSeconds(0.8f);
        // The best shown is the larger of the stored best and this run's kills; with no stored
        // best, negative kills clamp to 0. Example: best 40 and 55 kills gives 55.
        int total;
        if (WeeklyEventsManager.Instance.Me.Best == null)
        {
            total = Mathf.Max(0, MenuManager.Instance.ZombiesCounter.ZombiesKilled);
        }
        else
        {
            total = Mathf.Max(WeeklyEventsManager.Instance.Me.Best.Value, MenuManager.Instance.ZombiesCounter.ZombiesKilled);
        }
        int num = (WeeklyEventsManager.Instance.Me.Total == null) ? 0 : WeeklyEventsManager.Instance.Me.Total.Value;
        // Until the post has reported success, this run's kills are added to the stored total, so
        // a stored 100 with 20 kills shows 120. After success, the stored total is shown
        // unchanged.
        if (!this.canShowOkButtonFromRequest)
        {
            num += MenuManager.Instance.ZombiesCounter.ZombiesKilled;
        }
        if (MenuManager.Instance.ZombiesCounter.ZombiesKilled > 0)
        {
            // Each count-up starts from the integer now in the text, so the text must parse with
            // Convert.ToInt32. A counter and its pause are skipped when its target is not above 0.
            DOTween.To(() => Convert.ToInt32(this.zombiesKilledText.text), delegate(int x)
            {
                this.zombiesKilledText.text = x.ToString();
            }, MenuManager.Instance.ZombiesCounter.ZombiesKilled, 0.6f);
            yield return new WaitForSeconds(0.8f);
        }
        if (total > 0)
        {
            DOTween.To(() => Convert.ToInt32(this.bestText.text), delegate(int x)
            {
                this.bestText.text = x.ToString();
            }, total, 0.6f);
            yield return new WaitForSeconds(0.8f);
        }
        if (num > 0)
        {
            DOTween.To(() => Convert.ToInt32(this.totalText.text), delegate(int x)
            {
                this.totalText.text = x.ToString();
            }, num, 0.6f);
            yield return new WaitForSeconds(0.8f);
        }
        this.canShowButtonsFromAnimationTime = true;
        this.buttonGroup.alpha = 0f;
        this.buttonGroup.DOFade(1f, 0.6f);
        yield break;
    }
    
    private IEnumerator CoShowButton()
    {
        // Checks every frame until the intro is done and either post callback has set its flag.
        while (!this.canShowButtonsFromAnimationTime || (!this.canShowRetryButtonFromRequest && !this.canShowOkButtonFromRequest))
        {
            yield return null;
        }
        // A failure shows retry while at most 3 posts have been sent, and clears the retry flag so
        // the next attempt waits for its own result. The third failed send (count 3) shows retry;
        // the fourth (count 4) shows Ok.
        if (!this.canShowOkButtonFromRequest && this.postRequestsSended <= 3)
        {
            this.retryButton.gameObject.SetActive(true);
            this.buttonOk.gameObject.SetActive(false);
            this.canShowRetryButtonFromRequest = false;
        }
        else
        {
            this.buttonOk.gameObject.SetActive(true);
            this.retryButton.gameObject.SetActive(false);
            this.canShowOkButtonFromRequest = false;
        }
        yield break;
    }
    
    private void AnimateLogo()
    {
        this.headImage.gameObject.SetActive(true);
        this.headImage.transform.localScale = new Vector3(6f, 6f, 1f);
        // The logo shrinks from 6x to 0.8 in 0.2 s, then settles at 1 over 0.1 s. At 0.2 s the
        // content shakes together with the camera.
        DOTween.Sequence().Append(this.headImage.transform.DOScale(new Vector3(0.8f, 0.8f, 1f), 0.2f).SetEase(Ease.OutSine)).Append(this.headImage.transform.DOScale(new Vector3(1f, 1f, 1f), 0.1f).SetEase(Ease.Linear)).InsertCallback(0.2f, delegate()
        {
            this.shakeAnim.Shake(this.content, this.content.localPosition, 1);
            GameController.Instance.CameraController.ShakeOnBulletShot();
        });
    }
    
    private const float CommonAnimationDuration = 0.6f;
    private const float CommonAnimationPauseDuration = 0.8f;
    private const int TriesToSendPostRequest = 3;
    [SerializeField]
    private TextV2 nickText;
    [SerializeField]
    private TextV2 zombiesKilledText;
    [SerializeField]
    private TextV2 bestText;
    [SerializeField]
    private TextV2 totalText;
    [SerializeField]
    private Button buttonOk;
    [SerializeField]
    private Button retryButton;
    [SerializeField]
    private TextV2 buttonOkText;
    [SerializeField]
    private TextV2 resultPlace;
    [SerializeField]
    private TextV2 bestPlace;
    [SerializeField]
    private TextV2 totalPlace;
    [SerializeField]
    private CanvasGroup panel;
    [SerializeField]
    private RectTransform content;
    [SerializeField]
    private CanvasGroup headImage;
    [SerializeField]
    private Image fade;
    [SerializeField]
    private CanvasGroup buttonGroup;
    [SerializeField]
    private TextV2 retryButtonText;
    [SerializeField]
    private Animator requestIndicator;
    /// <summary>
    /// Set by the post callbacks and CoAnimations and read by CoShowButton; postRequestsSended
    /// counts every post, including the first from Show.
    /// </summary>
    private bool canShowRetryButtonFromRequest;
    private bool canShowOkButtonFromRequest;
    private bool canShowButtonsFromAnimationTime;
    private int postRequestsSended;
    private int animGreen;
    private int animFailed;
    private int animOk;
    private ShakeAnimation shakeAnim = new ShakeAnimation();
}
