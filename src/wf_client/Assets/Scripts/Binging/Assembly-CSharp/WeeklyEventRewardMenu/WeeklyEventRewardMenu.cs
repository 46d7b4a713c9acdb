/*
 * Reward screen shown when a weekly event ends. Awake fills the localized texts once, including
 * the global kill count. Show loads the event's reward into the panel, hides the animated elements
 * and starts a coroutine that reveals them step by step. OK gives the reward, tells the manager it
 * was claimed and closes the menu. Hide fades the content out, then deactivates the object and
 * raises HideFinished. Each tween raises the frame rate while it runs.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class WeeklyEventRewardMenu : CommonMenu
{
    [SerializeField]
    private RewardPanel rewardPanel;

    [SerializeField]
    private Button buttonOk;

    [SerializeField]
    private TextV2 killedZombiesText;

    [SerializeField]
    private TextV2 eventCompletedText;

    [SerializeField]
    private TextV2 congratulationsText;

    [SerializeField]
    private TextV2 yourRewardText;

    [SerializeField]
    private TextV2 buttonOkText;

    [SerializeField]
    private CanvasGroup fade;

    [SerializeField]
    private Image star;

    [SerializeField]
    private RectTransform divIcon;

    [SerializeField]
    private RectTransform divPanel;

    [SerializeField]
    private CanvasGroup mainContent;

    /// <summary>
    /// A clone of the current thread culture is needed because the thread's own culture may be
    /// read-only and must not be changed.
    /// </summary>
    private static CultureInfo temporaryCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();

    static WeeklyEventRewardMenu()
    {
        temporaryCulture.NumberFormat.NumberGroupSeparator = " ";
    }

    protected override void Awake()
    {
        base.Awake();
        buttonOk.onClick.AddListener(OnButtonOkClicked);
        // The kill count is read only in Awake, so the text shows the value from when the menu was
        // created.
        killedZombiesText.text = string.Format(LocalizationManager.Instance.Get("weeklyevent.RewardMenu.weKilledZombiesText"), GetFormattedNumber(WeeklyEventsManager.Instance.GlobalKills));
        eventCompletedText.text = LocalizationManager.Instance.Get("weeklyevent.RewardMenu.eventCompleted");
        congratulationsText.text = LocalizationManager.Instance.Get("gui.menu.gainrank.congratulations");
        yourRewardText.text = $"{LocalizationManager.Instance.Get("weeklyevent.RewardMenu.yourReward")}:";
        buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");
    }

    private string GetFormattedNumber(ulong number)
    {
        return Convert.ToString(number, temporaryCulture);
    }

    private void OnButtonOkClicked()
    {
        // The reward is given first, then the claim is reported, then the menu closes.
        WeeklyEventsManager.Instance.WeeklyEvent.Reward.Give(animate: true);
        WeeklyEventsManager.Instance.WeeklyEventRewardClaimed();
        RaiseMenuClosed();
    }

    public override void Show()
    {
        base.Show();
        rewardPanel.Set(WeeklyEventsManager.Instance.WeeklyEvent.Reward);
        HideElements();
        StartCoroutine(CoAnimations());
    }

    public override void Hide()
    {
        base.Hide();
        // The high-fps push is popped in OnKill, which DOTween runs when the tween completes or is
        // killed, so the pop also happens if the fade is cut short.
        FpsManager.Instance.PushHighFps(GetType().Name + "_Hide");
        // The content is set fully visible first, so the fade always starts from 1.
        mainContent.alpha = 1f;
        mainContent.DOFade(0f, ShowTime).OnComplete(delegate
        {
            base.gameObject.SetActive(value: false);
            RaiseHideFinished();
        }).OnKill(delegate
        {
            FpsManager.Instance.PopFps(GetType().Name + "_Hide");
        });
        // The dim overlay fades out separately and much faster than the content.
        fade.DOFade(0f, 0.1f);
    }

    /// <summary>
    /// This resets everything the coroutine reveals, so each Show replays the sequence from the
    /// start.
    /// </summary>
    private void HideElements()
    {
        star.gameObject.SetActive(value: false);
        fade.alpha = 0f;
        divIcon.gameObject.SetActive(value: false);
        killedZombiesText.gameObject.SetActive(value: false);
        eventCompletedText.gameObject.SetActive(value: false);
        congratulationsText.gameObject.SetActive(value: false);
        divPanel.gameObject.SetActive(value: false);
        buttonOk.gameObject.SetActive(value: false);
    }

    /// <summary>
    /// Timeline from Show: the overlay dims to 0.7 by 0.1s, the star shrinks from 2x to 0.5x by
    /// 0.2s and settles at 1x by 0.3s, then the icon appears at 0.3s, the texts at 0.8s, the
    /// divider panel at 1.3s and OK at 1.8s.
    /// </summary>
    private IEnumerator CoAnimations()
    {
        fade.DOFade(0.7f, 0.1f);
        yield return new WaitForSeconds(0.1f);
        star.gameObject.SetActive(value: true);
        star.rectTransform.localScale = new Vector3(2f, 2f, 1f);
        // Each tween gets its own sender name, so every push is paired with the matching pop.
        string sender = GetType().Name + "_EventStarShow";
        FpsManager.Instance.PushHighFps(sender);
        star.rectTransform.DOScale(new Vector3(0.5f, 0.5f, 1f), 0.1f).OnKill(delegate
        {
            FpsManager.Instance.PopFps(sender);
        });
        yield return new WaitForSeconds(0.1f);
        string sender2 = GetType().Name + "_EventStarNormalizeScale";
        FpsManager.Instance.PushHighFps(sender2);
        star.rectTransform.DOScale(new Vector3(1f, 1f, 1f), 0.1f).OnKill(delegate
        {
            FpsManager.Instance.PopFps(sender2);
        });
        yield return new WaitForSeconds(0.1f);
        divIcon.gameObject.SetActive(value: true);
        yield return new WaitForSeconds(0.5f);
        killedZombiesText.gameObject.SetActive(value: true);
        eventCompletedText.gameObject.SetActive(value: true);
        congratulationsText.gameObject.SetActive(value: true);
        yield return new WaitForSeconds(0.5f);
        divPanel.gameObject.SetActive(value: true);
        yield return new WaitForSeconds(0.5f);
        // OK appears only at the end, so the reward cannot be claimed before the sequence
        // finishes.
        buttonOk.gameObject.SetActive(value: true);
    }
}
