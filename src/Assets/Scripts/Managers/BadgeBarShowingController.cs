/*
 * Keeps a one-way flag that the badge bar should be shown. The flag is set the first time the
 * badge balance changes or a new unit becomes buyable for badges, and NeedShowBadgeBarEvent is
 * raised only then. The flag is saved and loaded through the server saver, and Init must run once
 * MoneyManager and UnitsManager exist.
 */
using System;
using SaveGame;

internal class BadgeBarShowingController : ISaveable
{
	public event Action NeedShowBadgeBarEvent = delegate()
	{
	};

	public static BadgeBarShowingController Instance
	{
		get
		{
			return BadgeBarShowingController.instance;
		}
	}

	public bool NeedShowBadgeBar { get; private set; }

	public void Init()
	{
		// Delegate.Combine appends to the existing handlers, so each Init call subscribes again,
		// though SetShowBar still raises the event only once.
		MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Badges] = (Action<int, int>)Delegate.Combine(MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Badges], new Action<int, int>(this.SetShowBarFromMoneyManager));
		UnitsManager.Instance.NewUnitCanBeBoughtForCurrency[InGameCurrencies.Badges] = (Action)Delegate.Combine(UnitsManager.Instance.NewUnitCanBeBoughtForCurrency[InGameCurrencies.Badges], new Action(this.SetShowBarFromUnitsManager));
	}

	private void SetShowBarFromMoneyManager(int current, int delta)
	{
		this.SetShowBar();
	}

	private void SetShowBarFromUnitsManager()
	{
		this.SetShowBar();
	}

	private void SetShowBar()
	{
		// Nothing here clears the flag again, apart from a load.
		if (!this.NeedShowBadgeBar)
		{
			this.NeedShowBadgeBar = true;
			this.NeedShowBadgeBarEvent();
		}
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		// A save without the key loads as false.
		this.NeedShowBadgeBar = loaderServer.LoadItem("BadgeBar.NeedShowBar", false);
	}

	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		saverServer.SaveItem("BadgeBar.NeedShowBar", this.NeedShowBadgeBar);
	}

	private static BadgeBarShowingController instance = new BadgeBarShowingController();
}
