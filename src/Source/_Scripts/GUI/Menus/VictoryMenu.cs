using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VictoryMenu : CommonMenu
{
    [SerializeField] private RectTransform content;
    [SerializeField] private RawImage fade;
    [SerializeField] private List<GameObject> stars;
    [SerializeField] private TextV2 textSafe;
    [SerializeField] private TextV2 textVictory;
    [SerializeField] private TextV2 textLevelName;
    [SerializeField] private CanvasGroup panelReward;
    [SerializeField] private Button buttonOk;
    [SerializeField] private TextV2 textButtonOk;
    [SerializeField] private PrefabInstance rewardPanelInstance;

    [SerializeField] private PrefabInstance missionComplexityText;

    [SerializeField] private TextV2 textAward;
    [SerializeField] private VictoryVideoRewardPanel victoryVideoRewardPanel;

    private bool isCampaign;
    private int starCount;
    private RewardPanel rewardPanel;
    private Dictionary<CollectableItem, int> items;
    private QuestReward currentReward;
    private Vector3 menuInitialPosition;

    private ShakeAnimation shakeAnimation;

    protected override void Awake()
    {
        base.Awake();
        
        buttonOk.onClick.AddListener(OnButtonOkClicked);
        // Saved as the rest position that each star shake returns the content to.
        menuInitialPosition = content.localPosition;
    }

    public void Init(bool isCampaign)
    {
        this.isCampaign = isCampaign;

        // Init must run before Show. Outside campaign, Show overrides this count with 3.
        starCount = MissionsStorage.Instance.GetStarCountForBusHP(
            GameController.Instance.HumanBase.HealthPoints,
            GameController.Settings.Mission);
    }

    private MissionInfo EmulatePVPMission()
    {
        // Id 0 and empty reward items; only the coins and XP come from the selected bot.
        return new MissionInfo
        {
            Id = 0,
            RewardItems = string.Empty,
            FirstCoins = PVPManager.Instance.GetBot(PVPManager.Instance.SelectedBotID).Coins,
            FirstXP = PVPManager.Instance.GetBot(PVPManager.Instance.SelectedBotID).Xp
        };
    }

    public override void Show()
    {
        // Set before base.Show runs; the background fade in CoAnimations also lasts ShowTime.
        ShowTime = 0.6f;

        base.Show();

        GameController.Instance.UnitRegister.UnregisterUnit(GameController.Instance.LeftTeam.Base);

        int healthPercent = (int) GameController.Instance.LeftTeam.Base.HealthPoints.CurrentInPercent;

        textVictory.text = LocalizationManager.Instance.Get("gui.menu.victory");
        textSafe.text = string.Format(LocalizationManager.Instance.Get("gui.menu.victory.save"), healthPercent);
        textAward.text = LocalizationManager.Instance.Get("quest.reward");

        MissionInfo mission;
        MissionsStorage.MissionData missionData;
        QuestReward campaignReward;
        if (isCampaign)
        {
            mission = GameController.Settings.Mission;
            missionData = MissionsStorage.Instance.GetMissionData(mission.Id);
            // A Wins count of exactly 1 selects the first-completion reward; any other count gets
            // the regular reward.
            bool firstCompletedMission = missionData.Wins == 1;
            campaignReward = mission.GetReward(firstCompletedMission);

            textLevelName.text = LocalizationManager.Instance.Get("mission.id" + mission.Id);
            missionComplexityText.GetInstance<MissionComplexityText>().InitForMission(mission, MissionComplexityText.Format.BattleMenus);
        }
        else
        {
            mission = EmulatePVPMission();
            missionData = MissionsStorage.Instance.GetMissionData(mission.Id);
            // PVP always takes the first-completion reward.
            campaignReward = mission.GetReward(true);
            MissionsStorage.Instance.UpdateMissionToGiveRewardFromPVP(mission);

            textLevelName.text = string.Empty;
            missionComplexityText.GetInstance<MissionComplexityText>().SetActive(false);
            
            starCount = 3;
        }

        // Show builds the reward once per instance; a second call finds currentReward already set
        // and throws.
        if (currentReward != null)
        {
            throw new System.Exception();
        }

        currentReward = campaignReward;

        if (ExtraCarsManager.Instance.NeedExtraCarReward)
        {
            MissionsStorage.Instance.NeedGiveExtraCarReward = true;
            QuestReward extraReward = QuestReward.Parse(mission.ExtraCarInfo.ExtraReward);
            // The + operator combines both rewards into currentReward.
            currentReward += extraReward;
        }

        MissionsStorage.ActualMissionReward missionLootReward = GameController.Instance.BattleLoot.ActualMissionItemsReward;
        currentReward += missionLootReward.Reward;
        // Stores the loot's item indices and badges in missionData so they can be given after the
        // mission.
        missionLootReward.SaveItemIndicesAndBadgesToGiveAfterMission(missionData);

        if (rewardPanel == null)
        {
            // The panel instance is fetched on first use only.
            rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
        }

        rewardPanel.Set(currentReward);
        // Show adds this handler on every call.
        rewardPanel.ToggleInfoClicked += OnToggleBoxesInfoClicked;

        // Kept for the item menu opened from the reward toggle.
        items = currentReward.Items;

        victoryVideoRewardPanel.Init(rewardPanel);
        
        textButtonOk.text = LocalizationManager.Instance.Get("gui.btn.ok");

        HideElements();

        StartCoroutine(CoAnimations());
    }

    public override void Hide()
    {
        base.Hide();

        gameObject.SetActive(false);

        RaiseHideFinished();
    }

    private void HideElements()
    {
        foreach (var star in stars)
            star.SetActive(false);

        panelReward.alpha = 0f;
        victoryVideoRewardPanel.gameObject.SetActive(false);
        buttonOk.gameObject.SetActive(false);
    }

    private IEnumerator CoAnimations()
    {
        // The fade starts fully transparent and reaches 0.6 alpha over ShowTime.
        fade.color = new Color(0, 0, 0, 0);
        fade.DOFade(0.6f, ShowTime);

        yield return new WaitForSeconds(0.8f);

        // Each star takes 0.4 s, so three stars give 0.8 + 1.2 + 0.4 = 2.4 s before the reward
        // panel fades in. starCount must not exceed the size of stars.
        for (var i = 0; i < starCount; i++)
        {
            yield return new WaitForSeconds(0.1f);

            SoundManager.Instance.Star();

            yield return new WaitForSeconds(0.1f);
            stars[i].SetActive(true);

            OnStarLanded();

            yield return new WaitForSeconds(0.2f);
        }

        yield return new WaitForSeconds(0.4f);

        panelReward.DOFade(1f, 0.2f);
        // AnimateNumbers calls OnRewardPanelAnimationCompleted when the count-up ends.
        rewardPanel.AnimateNumbers(OnRewardPanelAnimationCompleted);
    }
    
    private void OnStarLanded()
    {
        if (shakeAnimation == null)
        {
            shakeAnimation = new ShakeAnimation();
        }
        // Each landed star shakes the content around its saved position and also shakes the
        // camera.
        shakeAnimation.Shake(content, menuInitialPosition, 1);
        GameController.Instance.CameraController.ShakeOnBulletShot();
    }

    private void OnRewardPanelAnimationCompleted()
    {
        StartCoroutine(CoOnRewardPanelAnimationCompleted());
    }

    private IEnumerator CoOnRewardPanelAnimationCompleted()
    {
        yield return new WaitForSeconds(0.5f);

        
        // The video reward panel appears only when CanShow is true, and adds 0.5 s before the OK
        // button.
        if(victoryVideoRewardPanel.CanShow)
        {
            victoryVideoRewardPanel.Show();
            yield return new WaitForSeconds(0.5f);
        }
        
        buttonOk.gameObject.SetActive(true);
        // The OK button needs a CanvasGroup for this fade-in.
        var buttonGroup = buttonOk.GetComponent<CanvasGroup>();
        buttonGroup.alpha = 0;
        buttonGroup.DOFade(1f, 0.2f);
    }

    private void OnButtonOkClicked()
    {
        Lock();
        GameController.Instance.ExitFromBattle(false, true);
    }

    private void OnToggleBoxesInfoClicked(Toggle toggle)
    {
        if (rewardPanel == null)
        {
            throw new Exception("ToggleBoxesClicked, but reward panel = null at VictoryMenu");
        }
        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            RectTransform toggleRect = (RectTransform) toggle.transform; 
            // Converts the toggle's world position into the menu's local space, then shifts it
            // right by half the toggle's width.
            var localTogglePosition = m.transform.InverseTransformPoint(toggle.transform.position) + new Vector3(toggleRect.sizeDelta.x/2, 0);
            m.Init(items, null, localTogglePosition, Corners.CornerType.bottom);
            m.MenuClosed += OnBoxesInfoMenuClosed;
        });
    }

    private void OnBoxesInfoMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options)
    {
        var menu2 = (PutItemMenu) menu;
        // Removes the handler and turns the toggle off so it matches the closed menu.
        menu2.MenuClosed -= OnBoxesInfoMenuClosed;
        rewardPanel.ToggleInfo.isOn = false;
    }
}
