/// <summary>
/// Decides which retry button is shown after a mission, and locks the menu while a battle exit or a
/// retry video is in progress. Call Init, then Subscribe; Subscribe hooks the resume, stamina and
/// battle-exit events, and Unsubscribe drops them. UpdateButtons shows the stamina button when
/// stamina covers the cost, and otherwise shows the video button only if a video is available.
/// </summary>
public class RetryButtonsController
{
    private RetryStaminaButton staminaButton;
    private RetryVideoButton videoButton;
    private CommonMenu menu;
    private bool lockedByBattleExit;
    private bool lockedByRetryVideoButton;
    private bool isCampaign;
    private int costStamina;



    public RetryButtonsController(RetryStaminaButton staminaButton, RetryVideoButton videoButton, CommonMenu menu)
    {
        this.staminaButton = staminaButton;
        this.videoButton = videoButton;
        this.menu = menu;
    }

    public void Init(int costStamina, bool isCampaign)
    {
        this.isCampaign = isCampaign;
        this.costStamina = costStamina;
        staminaButton.Init(costStamina);
        videoButton.Init(costStamina);
        videoButton.LockUserFeedbackChanged += OnLockUserFeedbackChanged;
    }

    public void Subscribe()
    {
        Game.Instance.ApplicationResumed += OnApplicationResumed;
        StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
        GameController.Instance.ExitProcessBegin += OnBattleExitProcessBegin;

        UpdateDate();
    }

    public void Unsubscribe()
    {
        Game.Instance.ApplicationResumed -= OnApplicationResumed;
        StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
        // GameController.Instance may already be gone at this point, so its handler is removed
        // only if the instance still exists.
        if (GameController.Instance != null)
        {
            GameController.Instance.ExitProcessBegin -= OnBattleExitProcessBegin;
        }
    }

    /// <summary>
    /// Example: with a cost of 5, stamina of 3 and a video ready, the stamina button is hidden and
    /// the video button shown; with stamina of 5, only the stamina button shows. Outside campaigns
    /// and in event missions, both stay hidden.
    /// </summary>
    public void UpdateButtons()
    {
        if (GameController.Instance.ExitProcessStarted)
            return;

        if (!isCampaign || GameController.Settings.Mission.IsEvent)
        {
            staminaButton.SetActive(false);
            videoButton.SetActive(false);
            return;
        }

        var enough = StaminaManager.Instance.Stamina >= this.costStamina;

        staminaButton.SetActive(enough);

        var video = !enough && videoButton.VideoAvailable;

        videoButton.SetActive(video);
    }

    private void OnApplicationResumed()
    {
        this.UpdateDate();
        this.UpdateButtons();
    }

    private void OnStaminaChanged(int stamina)
    {
        this.UpdateButtons();
    }

    private void OnBattleExitProcessBegin()
    {
        lockedByBattleExit = true;
        CheckLockState();
    }

    private void OnLockUserFeedbackChanged(bool shouldLock)
    {
        lockedByRetryVideoButton = shouldLock;
        CheckLockState();
    }

    /// <summary>
    /// The menu stays locked while either flag is true. Nothing here clears lockedByBattleExit, so
    /// once a battle exit starts the menu remains locked.
    /// </summary>
    private void CheckLockState()
    {
        if (lockedByBattleExit || lockedByRetryVideoButton)
            this.menu.Lock();
        else
            this.menu.Unlock();
    }

    /// <summary>
    /// Asks for a fresh date only while the date is paused.
    /// </summary>
    private void UpdateDate()
    {
        if (ConfigAndDateLoader.Instance.IsDatePaused)
            NTP.Instance.RequestDate(null);
    }
}
