/*
 * Pause screen shown during a battle. Show pauses the battle, pushes a 30 fps limit, fills the
 * localized texts and refreshes the retry buttons; Hide undoes the pause and pops the limit. All
 * retry setup happens in Awake from the current GameController settings, so the mission and mode
 * must already be set when the menu is created. The menu button records a mission exit before
 * leaving the battle, while resume only raises MenuClosed.
 */
using System.Collections;
using EasyMobile;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PauseMenu : CommonMenu
{
    [SerializeField] [FormerlySerializedAs("_textLevelName")]
    private TextV2 textLevelName;

    [SerializeField] [FormerlySerializedAs("_textLevelNumber")]
    private TextV2 textPaused;

    [SerializeField] [FormerlySerializedAs("_buttonMenu")]
    private Button buttonMenu;

    [SerializeField] [FormerlySerializedAs("_buttonResume")]
    private Button buttonResume;

    [SerializeField] private TextV2 buttonMenuText;

    [SerializeField] private TextV2 buttonResumeText;

    [SerializeField] private PrefabInstance missionComplexityText;
    [SerializeField] private PrefabInstance retryStaminaButtonHolder;
    [SerializeField] private PrefabInstance retryVideoButtonHolder;

    private RetryStaminaButton retryStaminaButton;
    private RetryVideoButton retryVideoButton;
    private RetryButtonsController retryButtonsController;

    private bool isCampaign;

    protected override void Awake()
    {
        base.Awake();

        buttonMenu.onClick.AddListener(OnButtonMenuClicked);
        buttonResume.onClick.AddListener(OnButtonResumeClicked);
        retryStaminaButton = retryStaminaButtonHolder.GetInstance<RetryStaminaButton>();
        retryVideoButton = retryVideoButtonHolder.GetInstance<RetryVideoButton>();
        retryButtonsController = new RetryButtonsController(retryStaminaButton, retryVideoButton, this);

        // Mission and mode are read once here, and the instance keeps them for its whole lifetime.
        var mission = GameController.Settings.Mission;
        int missionStamina = mission.IsAdditional
            ? WebConfigParams.Instance.StaminaSpendSideBattle
            : WebConfigParams.Instance.StaminaSpendBattle;
        // Only the Campaign mode counts as campaign here; that flag drives the retry buttons and
        // the fuel bar.
        isCampaign = GameController.Settings.Mode == GameController.Mode.Campaign;
        retryButtonsController.Init(missionStamina, isCampaign);
    }

    private void OnEnable()
    {
        retryButtonsController.Subscribe();
    }

    private void OnDisable()
    {
        retryButtonsController.Unsubscribe();
    }

    public override void Show()
    {
        base.Show();

        // The key is the class name, matching the PopFps calls in Hide and OnDestroy.
        FpsManager.Instance.PushFps(typeof(PauseMenu).Name, 30);

        SoundManager.Instance.MenuShow();

        GameController.Instance.IsBattlePaused = true;

        var mission = GameController.Settings.Mission;

        var id = mission.Id;
        textLevelName.text = LocalizationManager.Instance.Get("mission.id" + id);
        textPaused.text = LocalizationManager.Instance.Get("gui.menu.pause.title");
        buttonMenuText.text = LocalizationManager.Instance.Get("gui.btn.menu");
        buttonResumeText.text = LocalizationManager.Instance.Get("gui.btn.resume");
        missionComplexityText.GetInstance<MissionComplexityText>().InitForMission(mission, MissionComplexityText.Format.BattleMenus);
        
        retryButtonsController.UpdateButtons();
        
        // The fuel bar appears only for campaign missions that are not events.
        if (isCampaign && !GameController.Settings.Mission.IsEvent)
        {
            MenuManager.Instance.ShowBar(MenuManager.Bar.FuelBar);
        }
    }

    public override void Hide()
    {
        base.Hide();

        FpsManager.Instance.PopFps(typeof(PauseMenu).Name);

        // Hide plays the same MenuShow sound as Show.
        SoundManager.Instance.MenuShow();

        GameController.Instance.IsBattlePaused = false;

        gameObject.SetActive(false);
        // The fuel bar is hidden only if no battle exit has started yet.
        if (isCampaign && !GameController.Instance.ExitProcessStarted)
        {
            MenuManager.Instance.HideBar(MenuManager.Bar.FuelBar, false);
        }

        RaiseHideFinished();
    }

    private void OnButtonMenuClicked()
    {
        // Locks the menu, then leaves through CoExit.
        Lock();
        StartCoroutine(CoExit());
    }

    private IEnumerator CoExit()
    {
        // Waits one frame before recording the exit and leaving the battle.
        yield return null;

        var mission = GameController.Settings.Mission;
        // The exit is recorded with the base health percent truncated to an int.
        MissionsStorage.Instance.AddMissionExit(mission.Id, (int) GameController.Instance.LeftTeam.Base.HealthPoints.CurrentInPercent);

        GameController.Instance.ExitFromBattle(false, true);
    }

    private void OnButtonResumeClicked()
    {
        RaiseMenuClosed();
    }

    private void OnDestroy()
    {
        // Pops the same key as Hide, which covers a menu destroyed without being hidden.
        FpsManager.Instance.PopFps(typeof(PauseMenu).Name);
    }
}
