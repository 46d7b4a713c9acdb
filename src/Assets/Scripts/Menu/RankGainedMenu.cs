/*
 * Runs the rank-up screen. Show dims the backdrop and starts a coroutine that fills in the rank
 * texts, the rank reward and one panel per unit unlocked at that rank, then reveals the star,
 * rank, texts, rewards and OK button in timed steps. OK claims the reward through RankStorage,
 * grants it, animates it and raises the closed event. Hide fades the canvas group out, then
 * deactivates the object and raises hide-finished. Each tween pushes a high frame-rate request to
 * FpsManager and pops it when the tween is killed.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RankGainedMenu : CommonMenu
{
    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private RawImage fadeImage;

    [SerializeField]
    private Image star;

    [SerializeField]
    private Button buttonOk;

    [SerializeField]
    private GameObject rank;

    [SerializeField]
    private GameObject rankMask;

    [SerializeField]
    private GameObject textAndRewardsGroup;

    [SerializeField]
    private TextV2 desc;

    [SerializeField]
    private TextV2 rankNumber;

    [SerializeField]
    private TextV2 newRank;

    [SerializeField]
    private TextV2 congratulations;

    [SerializeField]
    private VerticalLayoutGroup panels;

    [SerializeField]
    private TextV2 reward;

    [SerializeField]
    private PrefabInstance rewardPanelInstance;

    [SerializeField]
    private RectTransform panelNewUnits;

    [SerializeField]
    private TextV2 textNewUnits;

    [SerializeField]
    private NewUnitPanel prefabNewUnitPanel;

    [SerializeField]
    private HorizontalLayoutGroup scrollContentNewUnits;

    [SerializeField]
    private TextV2 buttonOkText;

    /// <summary>
    /// The reward shown in this showing; OK grants it and the info toggle lists its items.
    /// </summary>
    private QuestReward questReward;

    /// <summary>
    /// Created on the first showing and reused, so the toggle handler is subscribed once.
    /// </summary>
    private RewardPanel rewardPanel;

    private void Start()
    {
        buttonOk.onClick.AddListener(OnButtonOkClicked);
        newRank.text = LocalizationManager.Instance.Get("gui.menu.gainrank.newRank");
        congratulations.text = LocalizationManager.Instance.Get("gui.menu.gainrank.congratulations");
        reward.text = LocalizationManager.Instance.Get("quest.reward");
        textNewUnits.text = LocalizationManager.Instance.Get("gui.menu.gainrank.newunits");
        buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");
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

        StartCoroutine(CoShow());
    }

    public override void Hide()
    {
        base.Hide();

        // DOTween fires OnKill both after normal completion and on an early kill, so this request
        // is always popped.
        FpsManager.Instance.PushHighFps(GetType().Name + "_Hide");

        canvasGroup.alpha = 1f;
        canvasGroup.DOFade(0f, ShowTime).OnComplete(() =>
            {
                gameObject.SetActive(false);
                RaiseHideFinished();
            }).OnKill(() =>
            {
                FpsManager.Instance.PopFps(GetType().Name + "_Hide");
            });

        HideFade();
    }

    private IEnumerator CoShow()
    {
        SoundManager.Instance.GainRankOrUnit();

        desc.text = string.Format(LocalizationManager.Instance.Get("gui.menu.gainrank.desc"), RankStorage.Instance.LevelToTakeReward);
        rankNumber.text = RankStorage.Instance.LevelToTakeReward.ToString();

        // Everything starts hidden so each showing replays the reveal from the start.
        star.gameObject.SetActive(false);
        rank.SetActive(false);
        rankMask.SetActive(false);
        textAndRewardsGroup.SetActive(false);
        panels.gameObject.SetActive(false);
        buttonOk.gameObject.SetActive(false);

        questReward = RankStorage.Instance.Reward;
        if (rewardPanel == null)
        {
            rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
            rewardPanel.ToggleInfoClicked += OnRewardPanelToggleInfoClicked;
        }

        rewardPanel.Set(questReward);

        // Destroy is deferred to the end of the frame, so childCount stays fixed and every old
        // unit panel is reached by index.
        for (int i = 0; i < scrollContentNewUnits.transform.childCount; i++)
        {
            Destroy(scrollContentNewUnits.transform.GetChild(i).gameObject);
        }

        bool anyUnitsToHire = false;
        int levelToTakeReward = RankStorage.Instance.LevelToTakeReward;
        IEnumerable<CreatureTemplate.CreatureType> units = UnitsManager.Instance.GetUnitsUnlockedAtPlayerRank(levelToTakeReward);
        foreach (CreatureTemplate.CreatureType unitType in units)
        {
            anyUnitsToHire = true;
            NewUnitPanel panel = (NewUnitPanel)Object.Instantiate(prefabNewUnitPanel, scrollContentNewUnits.transform, false);
            panel.Init(unitType);
        }

        panelNewUnits.gameObject.SetActive(anyUnitsToHire);
        // Picks the button's position preset: index 0 when the new-units panel is visible, 1 when
        // it is hidden.
        buttonOk.GetComponent<PositionChanger>().PositionIndex = (anyUnitsToHire) ? 0 : 1;
        canvasGroup.alpha = 1f;

        // The waits add up to 1.8 s (0.1+0.1+0.1+0.1+0.4+0.5+0.5) before OK appears, so the reward
        // cannot be claimed mid-reveal.
        yield return new WaitForSeconds(0.1f);

        star.gameObject.SetActive(true);
        // The star pops in at double size, shrinks to 0.5 in 0.1 s, then settles at 1 in the next
        // 0.1 s.
        star.rectTransform.localScale = new Vector3(2, 2, 1);
        // Each tween has its own sender name, so each pop matches its own push.
        string senderStarShowNameScale = GetType().Name + "_StarShow";
        FpsManager.Instance.PushHighFps(senderStarShowNameScale);
        star.rectTransform.DOScale(new Vector3(0.5f, 0.5f, 1), 0.1f)
            .OnKill(() => FpsManager.Instance.PopFps(senderStarShowNameScale));

        yield return new WaitForSeconds(0.1f);

        string senderStarNormalizeScale = GetType().Name + "_StarNormalizeScale";
        FpsManager.Instance.PushHighFps(senderStarNormalizeScale);
        star.rectTransform.DOScale(new Vector3(1, 1, 1), 0.1f)
            .OnKill(() => FpsManager.Instance.PopFps(senderStarNormalizeScale));

        yield return new WaitForSeconds(0.1f);

        rank.SetActive(true);
        // The mask shows only for the 0.1 s wait and is hidden again below.
        rankMask.SetActive(true);

        yield return new WaitForSeconds(0.1f);

        rankMask.SetActive(false);

        yield return new WaitForSeconds(0.4f);

        textAndRewardsGroup.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        panels.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        buttonOk.gameObject.SetActive(true);
    }

    private void OnRewardPanelToggleInfoClicked(Toggle toggle)
    {
        MenuManager.Instance.Present<PutItemMenu>((PutItemMenu m) =>
        {
            RectTransform toggleRect = (RectTransform)toggle.transform;
            // Converts the toggle's world position into the menu's local space and moves it right
            // by half the toggle width, so the popup anchors at the toggle's right edge.
            Vector3 pos = m.transform.InverseTransformPoint(toggle.transform.position) + new Vector3(toggleRect.sizeDelta.x / 2f, 0f, 0f);
            m.Init(questReward.Items, null, pos, Corners.CornerType.bottom);
            m.MenuClosed += OnBoxesInfoMenuClosed;
        });
    }

    private void OnBoxesInfoMenuClosed(CommonMenu menu, CloseOptions options)
    {
        ((PutItemMenu)menu).MenuClosed -= OnBoxesInfoMenuClosed;

        rewardPanel.ToggleInfo.isOn = false;
    }

    private void OnButtonOkClicked()
    {
        // The storage takes the reward before it is granted, the fly-out animation plays, and only
        // then is the menu closed.
        RankStorage.Instance.TakeReward();
        questReward.Give(true);
        rewardPanel.AnimateFlyingReward(questReward, null, false);
        RaiseMenuClosed();
    }
}
