/// <summary>
/// Offers a rewarded video for stamina that is never available at full stamina. Above a configured
/// low level, it is available only while a sticky flag is set. Stamina dropping to the low level or
/// below sets the flag, while reaching full or a rejection above the low level clears it. The flag
/// is saved to the server save, and each change re-runs the availability check.
/// </summary>
public class StaminaVideoQuest : VideoQuest
{
	private int lowStamina;
	private bool isAvailableAboveLowStamina;

	public StaminaVideoQuest(string questPrefix) : base(questPrefix)
	{
		lowStamina = WebConfigParams.Instance.VideoLowStamina;

		MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
		StaminaManager.Instance.StaminaChanged += OnStaminaChanged;

		AdZone = AdManager.Zone.StaminaQuest;
	}

	public override QuestReward Reward
	{
		get { return QuestReward.Parse(WebConfigParams.Instance.VideoStaminaReward); }
	}

	public bool IsAboveLowStamina { get { return StaminaManager.Instance.Stamina > lowStamina; } }

	public bool IsAvailableAboveLowStamina
	{
		get
		{
			// Reading the property also clears the flag when stamina is full.
			if (StaminaManager.Instance.IsFull)
				isAvailableAboveLowStamina = false;

			return isAvailableAboveLowStamina;
		}
		set
		{
			// Availability is re-checked only when the value actually changes.
			if (isAvailableAboveLowStamina == value)
				return;

			isAvailableAboveLowStamina = value;
			CheckVideoAvailability(true);
		}
	}

	public override void Dispose()
	{
		MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
		StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
		base.Dispose();
	}

	public override void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		base.OnSave(saverLocal, saverServer);
		saverServer.SaveItem(VideoQuestPrefix + "IsAvailableAboveLowStamina", isAvailableAboveLowStamina);
	}

	public override void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		base.OnLoad(loaderLocal, loaderServer);
		isAvailableAboveLowStamina = loaderServer.LoadItem(VideoQuestPrefix + "IsAvailableAboveLowStamina", false);
	}

	private void OnTotalEarnedStarsChanged(int arg1, int arg2)
	{
		CheckVideoAvailability(true);
	}

	void OnStaminaChanged(int stamina)
	{
		// Example with low level 5: dropping to 4 sets the flag, so the video stays offered when
		// stamina climbs to 8, until stamina is full.
		if (StaminaManager.Instance.IsFull)
			isAvailableAboveLowStamina = false;
		else if (stamina <= lowStamina)
			isAvailableAboveLowStamina = true;

		CheckVideoAvailability(true);
	}

	public override bool CheckVideoAvailability(bool log = false)
	{
		return IsVideoAvailable = CheckIsVideoAvailable(log);
	}

	protected override bool CheckIsVideoAvailable(bool log)
	{
		if (NotEnoughStars(log))
			return false;

		if (StaminaManager.Instance.IsFull)
		{
			LogFormatIf(log, "stamina is full");
			return false;
		}

		if (IsAboveLowStamina && !IsAvailableAboveLowStamina)
		{
			LogFormatIf(log, "not available above low stamina");
			return false;
		}

		return base.CheckIsVideoAvailable(log);
	}

	public override void Reject()
	{
		// At or below the low level a rejection has no effect, since the low-stamina case does not
		// depend on the flag.
		if (IsAboveLowStamina)
			IsAvailableAboveLowStamina = false;
	}
}
