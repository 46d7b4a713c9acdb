/*
 * Shows the defeat screen after a lost battle. Init records the loss for campaign missions, picks
 * which hint to offer (unit upgrades or buffs) and prepares the retry buttons. Show then fills the
 * texts and starts a timed coroutine that reveals the elements one by one. Init must run before
 * Show, because Show and the coroutine read the isCampaign value that Init sets. Both the map
 * button and the hint leave the battle; the hint first sets a MapLoader request flag that matches
 * its type.
 */
using Billing;
using UnityEngine;
using UnityEngine.UI;

public class DefeatMenu : CommonMenu
{
    [SerializeField] private TextV2 textLevelName;
    [SerializeField] private Image imageDefeat;
    [SerializeField] private HorizontalLayoutGroup buttonsGroup;
    [SerializeField] private Button buttonMap;
    [SerializeField] private TextV2 textButtonMap;
    [SerializeField] private PrefabInstance missionComplexityText;

    [SerializeField] private RectTransform linkHintHolder;
    [SerializeField] private LinkHint linkMenuPrefab;
    [SerializeField] private PrefabInstance retryStaminaButtonHolder;
    [SerializeField] private PrefabInstance retryVideoButtonHolder;

    private bool isCampaign;
    private LinkHint linkHint;
    private MissionComplexityText complexityTextInstance;
    private RetryStaminaButton retryStaminaButton;
    private RetryVideoButton retryVideoButton;
    /// <summary>
    /// Created in Awake from the two retry buttons. It is subscribed only while this object is
    /// enabled.
    /// </summary>
    private RetryButtonsController retryButtonsController;

    protected override void Awake()
    {
        base.Awake();
        // Fetched once here; Show and HideElements reuse this cached instance.
        complexityTextInstance = missionComplexityText.GetInstance<MissionComplexityText>();
        
        buttonMap.onClick.AddListener(OnButtonMapClicked);
        retryStaminaButton = retryStaminaButtonHolder.GetInstance<RetryStaminaButton>();
        retryVideoButton = retryVideoButtonHolder.GetInstance<RetryVideoButton>();
        retryButtonsController = new RetryButtonsController(retryStaminaButton, retryVideoButton, this);
    }

    private void OnEnable()
    {
        // Unity runs Awake before the first OnEnable, so the controller already exists when this
        // line runs.
        retryButtonsController.Subscribe();
    }

    private void OnDisable()
    {
        retryButtonsController.Unsubscribe();
    }

    public void Init(bool isCampaign)
    {
        this.isCampaign = isCampaign;

        var mission = GameController.Settings.Mission;
        var missionData = MissionsStorage.Instance.GetMissionData(mission.Id);

        // Side missions (IsAdditional) use a different stamina cost from main battles, and that
        // cost is passed on to the retry buttons.
        var missionStamina = mission.IsAdditional
            ? WebConfigParams.Instance.StaminaSpendSideBattle
            : WebConfigParams.Instance.StaminaSpendBattle;

        if (isCampaign)
        {
            // The int cast truncates the base health percent at defeat, so 37.8 is stored as 37.
            MissionsStorage.Instance.AddMissionLoss(mission.Id, (int) GameController.Instance.LeftTeam.Base.HealthPoints.CurrentInPercent);
        }

        LinkHint.HintType linkHintType = LinkHint.HintType.upgradeUnits;
        // check if it is time to show buffs menu instead of team upgrade menu
        if (missionData.Attempts >= 2 && BuffManager.Instance.IsFeatureAvailable)
        {
            // With Attempts at 1, the hint stays upgradeUnits. With 2 or more attempts and the
            // buff feature available, it becomes buffs.
            linkHintType = LinkHint.HintType.buffs;
        }

        // instance prefab
        linkHint = Instantiate(linkMenuPrefab);
        // parent
        linkHint.transform.SetParent(linkHintHolder, false);
        // init
        linkHint.Init(linkHintType);
        // OnHintClicked reads the chosen type back from linkHint, so the handler always sees the
        // hint created by the latest Init.
        linkHint.Clicked += OnHintClicked;
        
        retryButtonsController.Init(missionStamina, isCampaign);
    }

    public override void Show()
    {
        base.Show();

        if (isCampaign)
        {
            // The fuel bar is shown only for campaign battles.
            MenuManager.Instance.ShowBar(MenuManager.Bar.FuelBar);

            var mission = GameController.Settings.Mission;

            var id = mission.Id;
            // The key is built from the mission id, so id 12 looks up "mission.id12".
            textLevelName.text = LocalizationManager.Instance.Get("mission.id" + id);
            complexityTextInstance.InitForMission(mission, MissionComplexityText.Format.BattleMenus);
        }
        else
        {
            textLevelName.text = string.Empty;
            complexityTextInstance.SetActive(false);
        }

        textButtonMap.text = LocalizationManager.Instance.Get("gui.btn.map");

        // Every element starts hidden so that CoAnimations can reveal them step by step.
        HideElements();

        StartCoroutine(CoAnimations());
    }

    public override void Hide()
    {
        base.Hide();

        // Deactivating the object also triggers OnDisable, which unsubscribes the retry buttons
        // before HideFinished is raised.
        gameObject.SetActive(false);

        RaiseHideFinished();
    }

    private void HideElements()
    {
        textLevelName.gameObject.SetActive(false);
        complexityTextInstance.SetActive(false);
        imageDefeat.gameObject.SetActive(false);
        buttonsGroup.gameObject.SetActive(false);
        linkHintHolder.gameObject.SetActive(false);
    }

    private System.Collections.IEnumerator CoAnimations()
    {
        // Each step waits 0.5 s. In campaign: title at 0.5 s, defeat image at 1.0 s, buttons at
        // 1.5 s, hint at 2.0 s. Outside campaign the title step is skipped, so the hint appears at
        // 1.5 s.
        yield return new WaitForSeconds(0.5f);

        if (isCampaign)
        {
            textLevelName.gameObject.SetActive(true);
            complexityTextInstance.SetActive(true);

            yield return new WaitForSeconds(0.5f);
        }

        imageDefeat.gameObject.SetActive(true);

        SoundManager.Instance.PlayBattleLoose();

        yield return new WaitForSeconds(0.5f);

        buttonsGroup.gameObject.SetActive(true);
        
        // The buttons are refreshed only once their group is visible.
        retryButtonsController.UpdateButtons();

        yield return new WaitForSeconds(0.5f);

        linkHintHolder.gameObject.SetActive(true);
    }

    private void OnButtonMapClicked()
    {
        GameController.Instance.ExitFromBattle(false, true);
    }

    private void OnHintClicked()
    {
        switch (linkHint.Type)
        {
            case LinkHint.HintType.buffs:
                // The request flag is static on MapLoader and is set before the exit call below.
                MapLoader.IsTimeBoxesMenuRequested = true;
                break;
            case LinkHint.HintType.upgradeUnits:
                MapLoader.IsTeamMenuRequested = true;
                break;
            default:
                // Any other hint type throws here, so the battle is not exited.
                throw new System.InvalidOperationException("Hint type unexpected " + linkHint.Type);
        }
        
        GameController.Instance.ExitFromBattle(false, true);
    }
}
