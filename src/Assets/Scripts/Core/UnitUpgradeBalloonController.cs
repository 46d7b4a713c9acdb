/// <summary>
/// Decides whether upgrade or buy balloons should show for human units, and raises StateChanged
/// whenever an input to those decisions may have changed, so listeners re-query the four Need
/// methods. The constructor subscribes to seven notifications on singleton managers and Dispose
/// removes the same seven, so an instance that is never disposed stays referenced by those
/// managers. Buy balloons take priority: an upgrade balloon needs no buy balloon for any unit and
/// an unpassed units-upgrade tutorial. StateChanged starts with an empty handler, so raising it
/// never hits null.
/// </summary>
public class UnitUpgradeBalloonController : System.IDisposable
{
	#region Notifications

	public event System.Action StateChanged = () => { };

	#endregion

	#region Constructors

	public UnitUpgradeBalloonController()
	{
		TutorialStorage.Instance.TutorialPassed += OnTutorialPassed;
		ItemStorage.Instance.ItemChanged += OnItemsChanged;

		MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] += OnCoinsChanged;

		UnitsManager.Instance.NewUnitCanBeHired += OnNewUnitCanBeHired;
		BusManager.Instance.BusUpgraded += OnBusUpgraded;

		UnitsManager.Instance.UnitCoinsCostChanged += OnCostChanged;

		RankStorage.Instance.RewardTaken += OnRankRewardTaken;
	}

	#endregion

	#region IDisposable implementation

	public void Dispose()
	{
		TutorialStorage.Instance.TutorialPassed -= OnTutorialPassed;
		ItemStorage.Instance.ItemChanged -= OnItemsChanged;

		MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] -= OnCoinsChanged;

		UnitsManager.Instance.NewUnitCanBeHired -= OnNewUnitCanBeHired;
		BusManager.Instance.BusUpgraded -= OnBusUpgraded;

		UnitsManager.Instance.UnitCoinsCostChanged -= OnCostChanged;

		RankStorage.Instance.RewardTaken -= OnRankRewardTaken;
	}

	#endregion

	#region Notification observers

	private void OnTutorialPassed(string name)
	{
		if ("tutorialUnitsUpgrade".Equals(name) || "tutorialBuyUnit".Equals(name))
		{
			StateChanged();
		}
	}
	
	private void OnCostChanged()
	{
		StateChanged();
	}

	private void OnItemsChanged()
	{
		StateChanged();
	}

	private void OnCoinsChanged(int current, int delta)
	{
		StateChanged();
	}

	private void OnNewUnitCanBeHired(CreatureTemplate.CreatureType creature)
	{
		StateChanged();
	}

	private void OnBusUpgraded()
	{
		StateChanged();
	}

	private void OnRankRewardTaken()
	{
		StateChanged();
	}

	#endregion

	#region Business logic methods

	public bool NeedUpgradeBalloonForAnyHumanPerson()
	{
		var needBuyBalloonForAnyHumanPerson = NeedBuyBalloonForAnyHumanPerson();
		var isUpgradeTutorialPassed = TutorialStorage.Instance.IsTutorialPassed("tutorialUnitsUpgrade");

		var canUpgradeAnyHumanPerson = UnitsManager.Instance.CanUpgradeAnyHumanPerson;

		return !needBuyBalloonForAnyHumanPerson && !isUpgradeTutorialPassed && canUpgradeAnyHumanPerson;
	}

	public bool NeedUpgradeBalloonForHumanPerson(CreatureTemplate.CreatureType unitId)
	{
		var needBuyBalloonForAnyHumanPerson = NeedBuyBalloonForAnyHumanPerson();
		var isUpgradeTutorialPassed = TutorialStorage.Instance.IsTutorialPassed("tutorialUnitsUpgrade");

		var unitUpgradeManager = UnitUpgradeManager.Instance;
		var canUpgrade = unitUpgradeManager.HasResourcesForPersonUpgrade(unitId);

		return !needBuyBalloonForAnyHumanPerson && !isUpgradeTutorialPassed && canUpgrade;
	}

	public bool NeedBuyBalloonForAnyHumanPerson()
	{
		var isBuyTutorialPassed = TutorialStorage.Instance.IsTutorialPassed("tutorialBuyUnit");

		var canBuyAnyHumanPersonRankTaken = UnitsManager.Instance.CanBuyAnyHumanPersonRankTaken;
		
		return !isBuyTutorialPassed && canBuyAnyHumanPersonRankTaken;
	}

	public bool NeedBuyBalloonForHumanPerson(CreatureTemplate.CreatureType unitId)
	{
		var isBuyTutorialPassed = TutorialStorage.Instance.IsTutorialPassed("tutorialBuyUnit");

		var canBuyRankTaken = UnitsManager.Instance.CanBuyHumanPersonRankTaken(unitId);

		return !isBuyTutorialPassed && canBuyRankTaken;
	}

	#endregion
}
