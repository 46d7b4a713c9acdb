/*
 * Cheat and diagnostics window built on WindowMenu that reads and edits game state through many
 * singleton managers. Awake sets each toggle from its saved LocalSave flag, wires every button,
 * and restores the last tab. OnEnable subscribes to change events from the managers and
 * immediately refreshes the labels. Any change to currency, stamina, items, rank, parts, stars or
 * buffs then rebuilds one summary text. OnDisable removes exactly those subscriptions. Tab choice
 * and the last debug mission id are written back to LocalSave so they survive restarts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Leaderboards;
using SaveGame;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenu : WindowMenu
{
	/// <summary>
	/// Tab background tints; TabSelected gives TabActive to the tab whose Index matches the
	/// selection and TabInactive to all others.
	/// </summary>
	private static readonly Color TabActive = new Color32(248, 216, 152, 255);

	private static readonly Color TabInactive = new Color32(165, 126, 138, 255);

	[SerializeField]
	private List<TabIndex> tabs;

	[SerializeField]
	private SectionSelector sections;

	[SerializeField]
	private Toggle simulationToggle;

	[SerializeField]
	private Toggle disableSavingToggle;

	[SerializeField]
	private Toggle disableAnalyticsToggle;

	[SerializeField]
	private Toggle failIAPValidationToggle;

	[SerializeField]
	private Toggle prodConfigToggle;

	[SerializeField]
	private Toggle syncToggle;

	[SerializeField]
	private TextV2 textIdentityId;

	[SerializeField]
	private TextV2 textBuildVersion;

	[SerializeField]
	private TextV2 textBuildDate;

	[SerializeField]
	private Button clearProgress;

	[SerializeField]
	private Button openProgress;

	[SerializeField]
	private Button openZombies;

	[SerializeField]
	private Button buttonPVP;

	[SerializeField]
	private Button addItemsButton;

	[SerializeField]
	private Button buttonAddItem;

	[SerializeField]
	private Button buttonRemoveItem;

	[SerializeField]
	private Button addCarPartsButton;

	[SerializeField]
	private Button buttonAddCarPart;

	[SerializeField]
	private Button getCoinsButton;

	[SerializeField]
	private Button getExpButton;

	[SerializeField]
	private Button getStaminaButton;

	[SerializeField]
	private Button buttonFreePurchases;

	[SerializeField]
	private Button buttonGameCenterLogin;

	[SerializeField]
	private TextV2 textFbUserName;

	[SerializeField]
	private Button buttonException;

	[SerializeField]
	private Button buttonCrash;

	[SerializeField]
	private Button buttonAddCoin;

	[SerializeField]
	private Button buttonAddStamina;

	[SerializeField]
	private Button buttonRemoveCoin;

	[SerializeField]
	private Button buttonRemoveStamina;

	[SerializeField]
	private Button buttonAddBuff;

	[SerializeField]
	private Button buttonRemoveBuff;

	[SerializeField]
	private Button buttonMissionPasser;

	[SerializeField]
	private Button buttonTimeFromDevice;

	[SerializeField]
	private Button buttonUploadLogs;

	[SerializeField]
	private Button buttonClearNotifs;

	[SerializeField]
	private Button buttonPrintNotifs;

	[SerializeField]
	private Button buttonScheduleNotifs;

	[SerializeField]
	private Material materialGrayscale;

	[SerializeField]
	private TextV2 cheatsInfoText;

	[SerializeField]
	private Toggle debugVideoToggle;

	[SerializeField]
	private Toggle canvasDebugToggle;

	[SerializeField]
	private Button buttonAddStars;

	[SerializeField]
	private Button buttonRemoveStar;

	[SerializeField]
	private Button buttonAddStar;

	[SerializeField]
	private Button reloadScene;

	[SerializeField]
	private Button buttonOpenSet;

	[SerializeField]
	private Toggle debugEffectsToggle;

	[SerializeField]
	private Button buttonAddRank;

	[SerializeField]
	private Button buttonAddXp;

	[SerializeField]
	private Button buttonRemoveBadge;

	[SerializeField]
	private Button buttonGetBadges;

	[SerializeField]
	private Button buttonAddBadge;

	[SerializeField]
	private InputField startMissionInput;

	[SerializeField]
	private Button startMissionButton;

	[SerializeField]
	private Button gameCenterHasLoginView;

	[SerializeField]
	private Button killTutorials;

	[SerializeField]
	private Button buttonAddPaint;

	[SerializeField]
	private TextV2 shopDebugText;

	[SerializeField]
	private Button shopDebugButton;

	/// <summary>
	/// Non-null while the shop readout loop runs; ShopDebugClick uses it as the on/off state, so it
	/// must be nulled whenever the coroutine is stopped.
	/// </summary>
	private Coroutine shopDebugCoroutine;

	protected override void Awake()
	{
		base.Awake();

		// isOn is set before AddListener so the saved value is shown without invoking the handler;
		// setting it afterwards would, for example, trigger a local and server save through
		// OnDisableSavingToggleChanged.
		simulationToggle.isOn = Settings.Instance.LocalSave.DebugSimulation;
		simulationToggle.onValueChanged.AddListener(OnSimulationToggleChanged);

		disableSavingToggle.isOn = Settings.Instance.LocalSave.IsSavingDisabled;
		disableSavingToggle.onValueChanged.AddListener(OnDisableSavingToggleChanged);

		disableAnalyticsToggle.isOn = Settings.Instance.LocalSave.IsAnalyticsDisabled;
		disableAnalyticsToggle.onValueChanged.AddListener(OnDisableAnalyticsToggleChanged);

		// The toggle reads as on for any positive counter, while its handler only ever writes 2 or
		// 0.
		failIAPValidationToggle.isOn = Settings.Instance.LocalSave.FailIAPValidationCounter > 0;
		failIAPValidationToggle.onValueChanged.AddListener(OnFailIAPValidationToggleChanged);

		prodConfigToggle.isOn = Settings.Instance.LocalSave.UseProductionConfig;
		prodConfigToggle.onValueChanged.AddListener(OnProdConfigToggleChanged);

		syncToggle.isOn = Settings.Instance.LocalSave.IsSyncOn;
		syncToggle.onValueChanged.AddListener(OnSyncToggleChanged);

		clearProgress.onClick.AddListener(ClearProgressDelegate);
		openProgress.onClick.AddListener(OpenProgressDelegate);
		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);

		getCoinsButton.onClick.AddListener(GetCoinsClicked);
		getExpButton.onClick.AddListener(GetExpClicked);
		getStaminaButton.onClick.AddListener(GetStaminaClicked);

		addItemsButton.onClick.AddListener(AddItemsClick);
		// RepeatButton is added at runtime, and its Clicked event passes a repeat count that the
		// handlers turn into an amount via GetRepeatMultiplier.
		buttonAddItem.gameObject.AddComponent<RepeatButton>().Clicked += OnAddItemClicked;
		buttonRemoveItem.gameObject.AddComponent<RepeatButton>().Clicked += OnRemoveItemClicked;

		addCarPartsButton.onClick.AddListener(OnCarPartsButtonClicked);
		buttonAddCarPart.onClick.AddListener(OnCarPartButtonClicked);

		buttonPVP.onClick.AddListener(OnPvPButtonClicked);

		buttonFreePurchases.onClick.AddListener(OnFreePurchasesButtonClicked);

		buttonGameCenterLogin.onClick.AddListener(OnGameCenterLoginButtonClicked);

		buttonException.onClick.AddListener(OnExceptionButtonClicked);
		buttonCrash.onClick.AddListener(OnCrashButtonClicked);

		buttonMissionPasser.onClick.AddListener(OnMissionPasserClicked);
		buttonTimeFromDevice.onClick.AddListener(OnTimeFromDeviceClicked);

		buttonUploadLogs.onClick.AddListener(OnUploadLogsButtonClicked);

		buttonClearNotifs.onClick.AddListener(OnClearNotifsButtonClicked);
		buttonPrintNotifs.onClick.AddListener(OnPrintNotifsButtonClicked);
		buttonScheduleNotifs.onClick.AddListener(OnScheduleNotifsButtonClicked);

		buttonAddCoin.gameObject.AddComponent<RepeatButton>().Clicked += OnButtonAddCoinClicked;
		buttonAddStamina.gameObject.AddComponent<RepeatButton>().Clicked += OnButtonAddStaminaClicked;
		buttonRemoveCoin.gameObject.AddComponent<RepeatButton>().Clicked += OnButtonRemoveCoinClicked;
		buttonRemoveStamina.gameObject.AddComponent<RepeatButton>().Clicked += OnButtonRemoveStaminaClicked;

		buttonAddBuff.gameObject.AddComponent<RepeatButton>().Clicked += OnAddBuffButtonClicked;
		buttonRemoveBuff.gameObject.AddComponent<RepeatButton>().Clicked += OnRemoveBuffButtonClicked;

		debugVideoToggle.isOn = Settings.Instance.LocalSave.IsDebugVideoZoneOn;
		debugVideoToggle.onValueChanged.AddListener(OnDebugVideoToggleChanged);

		// Mirrors the live active state of MapController's debug canvas rather than a LocalSave
		// flag, so this toggle is not persisted by the menu.
		canvasDebugToggle.isOn = MapController.Instance.CanvasDebug.gameObject.activeSelf;
		canvasDebugToggle.onValueChanged.AddListener(OnFakeAdCanvasToggleChanged);

		buttonAddStars.onClick.AddListener(OnAddStarsClicked);
		buttonRemoveStar.gameObject.AddComponent<RepeatButton>().Clicked += OnRemoveStarClicked;
		buttonAddStar.gameObject.AddComponent<RepeatButton>().Clicked += OnAddStarClicked;

		reloadScene.onClick.AddListener(OnReloadSceneClicked);
		buttonOpenSet.onClick.AddListener(OnOpenSetClicked);

		debugEffectsToggle.isOn = Settings.Instance.LocalSave.IsDebugEffectsOn;
		debugEffectsToggle.onValueChanged.AddListener(OnDebugEffectsToggleChanged);

		buttonAddXp.gameObject.AddComponent<RepeatButton>().Clicked += OnAddXpClicked;
		buttonAddRank.onClick.AddListener(OnAddRankClicked);

		openZombies.onClick.AddListener(OnOpenZombiesClicked);

		buttonAddBadge.gameObject.AddComponent<RepeatButton>().Clicked += OnAddBadgeClicked;
		buttonGetBadges.onClick.AddListener(OnGetBadgesButtonClicked);
		buttonRemoveBadge.gameObject.AddComponent<RepeatButton>().Clicked += OnRemoveBadgeClicked;

		startMissionButton.onClick.AddListener(OnStartMissionButtonClicked);
		gameCenterHasLoginView.onClick.AddListener(OnGcHasLoginViewClicked);

		killTutorials.onClick.AddListener(OnKillTutorialsClicked);

		buttonAddPaint.onClick.AddListener(OnAddPaintClicked);

		textBuildVersion.text = "v." + Game.ApplicationVersionLong;
		textBuildDate.text = BuildNumber.Date;

		// Shows the last mission id that passed validation, or 0 after a rejected attempt, as
		// OnStartMissionButtonClicked stores.
		startMissionInput.text = Settings.Instance.LocalSave.LastDebugMissionToStartId.ToString();

		shopDebugButton.onClick.AddListener(ShopDebugClick);

		// Runs after every listener is wired so the saved tab is applied last.
		InitTabs();
	}

	/// <summary>
	/// Each click flips the shop readout: a second click stops the loop started by the first.
	/// </summary>
	private void ShopDebugClick()
	{
		if (shopDebugCoroutine != null)
		{
			StopCoroutine(shopDebugCoroutine);
			shopDebugCoroutine = null;
		}
		else
		{
			shopDebugCoroutine = StartCoroutine(CoShopDebug());
		}
	}

	/// <summary>
	/// Loops until stopped. It first asks Shop to re-evaluate the active bundle, then prints the
	/// bundle type followed by either the seconds left or the remaining cooldown. For example, with
	/// LastShopBundleEnd at 12:00:00, a 10 minute cooldown and an NTP date of 12:05:00, it shows
	/// 300.00. Once the cooldown has passed, nothing is printed after the newline.
	/// </summary>
	private IEnumerator CoShopDebug()
	{
		while (true)
		{
			Shop.Instance.NeedCheckActiveShopBundle();
			this.shopDebugText.text = Shop.Instance.ActiveShopBundle.ToString();
			this.shopDebugText.text += Environment.NewLine;
			if (Shop.Instance.ActiveShopBundle == Shop.ShopBundleType.None)
			{
				double num = (Shop.Instance.LastShopBundleEnd + Shop.Instance.ShopBundleCurrentCooldown - ConfigAndDateLoader.Instance.NTPBasedDate).TotalSeconds;
				if (num > 0.0)
				{
					shopDebugText.text += $"{num:0.00}";
				}
			}
			else
			{
				shopDebugText.text += $"{Shop.Instance.ShopBundleTimeleft.TotalSeconds:0.00}";
			}
			// Realtime wait ignores Time.timeScale, so the readout keeps updating while the game
			// is paused; 0.01 s means about once per frame.
			yield return new WaitForSecondsRealtime(0.01f);
		}
	}

	/// <summary>
	/// Unlocks only the first locked paint per click and does nothing when none are locked.
	/// </summary>
	private void OnAddPaintClicked()
	{
		if (PaintManager.Instance.LockedPaints.Count() >= 1)
		{
			PaintManager.Paint paint = PaintManager.Instance.LockedPaints.First();
			PaintManager.Instance.UnlockPaint(paint, false, true);
			WarningMessageManager.Instance.ShowMessage("Unlocked: " + paint);
		}
	}

	private void OnOpenZombiesClicked()
	{
		ZombiepediaManager.Instance.UnlockAllZombies();
	}

	/// <summary>
	/// Adds exactly the XP still missing for the next rank. For example, XP 350 and RequiredXP 500
	/// add 150.
	/// </summary>
	private void OnAddRankClicked()
	{
		RankStorage.Instance.AddXP(RankStorage.Instance.RequiredXP - RankStorage.Instance.XP);
	}

	private void OnAddXpClicked(int repeatCount)
	{
		int exp = RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20);
		RankStorage.Instance.AddXP(exp);
	}

	public override void Show()
	{
		base.Show();
	}

	public override void Hide()
	{
		base.Hide();
	}

	/// <summary>
	/// Each subscription is followed by a direct call with the current state so the labels are
	/// correct as soon as the menu opens, not only after the next event.
	/// </summary>
	private void OnEnable()
	{
		FbLogin.Instance.SessionStateChanged += OnFbSessionStateChanged;
		OnFbSessionStateChanged(FbLogin.Instance.State);

		LeaderboardService.Instance.AuthenticationChanged += OnLeaderboardAuthenticationChanged;
		OnLeaderboardAuthenticationChanged();

		AWSCognito.Instance.DatasetOpened += OnCognitoDatasetOpened;
		OnCognitoDatasetOpened(AWSCognito.Instance.IdentityId);

		// CurrencyChanged holds one delegate per currency; combining OnCoinsChaged into each entry
		// means a change to any currency refreshes the summary.
		foreach (InGameCurrencies currency in MoneyManager.AllCurrencies)
		{
			MoneyManager.Instance.CurrencyChanged[currency] = (Action<int, int>)Delegate.Combine(MoneyManager.Instance.CurrencyChanged[currency], new Action<int, int>(OnCoinsChaged));
		}

		StaminaManager.Instance.StaminaChanged += OnStaminaChanged;

		ItemStorage.Instance.ItemChanged += UpdateCheatsInfo;
		RankStorage.Instance.ExpGained += OnExpGained;
		CarPartsManager.Instance.PartsChanged += OnPartsChanged;
		MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
		BuffManager.Instance.BuffStorageChanged += OnBuffsChanged;

		UpdateButtons();

		UpdateCheatsInfo();
	}

	/// <summary>
	/// Must mirror OnEnable exactly; a missing removal would leave the singletons calling into a
	/// disabled menu and would add a duplicate handler on every re-enable.
	/// </summary>
	private void OnDisable()
	{
		FbLogin.Instance.SessionStateChanged -= OnFbSessionStateChanged;

		LeaderboardService.Instance.AuthenticationChanged -= OnLeaderboardAuthenticationChanged;

		AWSCognito.Instance.DatasetOpened -= OnCognitoDatasetOpened;

		foreach (InGameCurrencies currency in MoneyManager.AllCurrencies)
		{
			// Removing a newly created delegate works because delegate equality compares target
			// and method, so it matches the one combined in OnEnable.
			MoneyManager.Instance.CurrencyChanged[currency] = (Action<int, int>)Delegate.Remove(MoneyManager.Instance.CurrencyChanged[currency], new Action<int, int>(OnCoinsChaged));
		}

		StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;

		ItemStorage.Instance.ItemChanged -= UpdateCheatsInfo;
		RankStorage.Instance.ExpGained -= OnExpGained;
		CarPartsManager.Instance.PartsChanged -= OnPartsChanged;
		MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
		BuffManager.Instance.BuffStorageChanged -= OnBuffsChanged;
	}

	/// <summary>
	/// Each tab's listener captures that tab's own Index in the closure, so clicking selects its
	/// section regardless of list order.
	/// </summary>
	private void InitTabs()
	{
		foreach (TabIndex tab in tabs)
		{
			int indx = tab.Index;
			tab.Button.onClick.AddListener(delegate
			{
				TabSelected(indx);
			});
		}

		TabSelected(Settings.Instance.LocalSave.LastDebugTabIndex);
	}

	/// <summary>
	/// An out-of-range index, such as a saved index of 7 with 5 tabs, is ignored on App Store
	/// builds and leaves everything unchanged. On other builds it falls back to tab 0, which is
	/// then saved.
	/// </summary>
	private void TabSelected(int index)
	{
		if (index < 0 || index >= tabs.Count)
		{
			if (Game.IsAppStore)
			{
				return;
			}
			index = 0;
		}

		foreach (TabIndex tab in tabs)
		{
			Color background = ((tab.Index == index) ? TabActive : TabInactive);
			tab.Background.color = background;
		}

		// The section switch and the saved index use the validated index, so the next Awake
		// restores this tab.
		sections.ActiveSectionIndex = index;
		Settings.Instance.LocalSave.LastDebugTabIndex = index;
	}

	/// <summary>
	/// Event adapters below ignore their arguments and rebuild the whole summary, because
	/// UpdateCheatsInfo re-reads every value itself.
	/// </summary>
	private void OnCoinsChaged(int current, int delta)
	{
		UpdateCheatsInfo();
	}

	private void OnStaminaChanged(int stamina)
	{
		UpdateCheatsInfo();
	}

	private void OnExpGained(int current, int delta)
	{
		UpdateCheatsInfo();
	}

	private void OnPartsChanged(bool partsAdded, bool partsRemoved)
	{
		UpdateCheatsInfo();
	}

	private void OnTotalEarnedStarsChanged(int oldCount, int newCount)
	{
		UpdateCheatsInfo();
	}

	private void OnBuffsChanged()
	{
		UpdateCheatsInfo();
	}

	/// <summary>
	/// Shows name and id only while logged in; any other state clears the label.
	/// </summary>
	private void OnFbSessionStateChanged(FbLogin.LoginState state)
	{
		if (state == FbLogin.LoginState.LoggedIn)
		{
			textFbUserName.text = FbLogin.Instance.UserName + " " + FbLogin.Instance.UserId;
		}
		else
		{
			textFbUserName.text = string.Empty;
		}
	}

	private void OnPvPButtonClicked()
	{
		PVPManager.Instance.StartDebugPVPBattle();
	}

	/// <summary>
	/// Adds one of every item known to ItemStorage.
	/// </summary>
	private void AddItemsClick()
	{
		foreach (CollectableItem i in ItemStorage.Instance.AllItems)
		{
			ItemStorage.Instance.AddItem(i.Id, 1);
		}
	}

	/// <summary>
	/// One random item per Clicked event; the repeat count is not used, unlike the currency
	/// handlers.
	/// </summary>
	private void OnAddItemClicked(int repeatCount)
	{
		CollectableItem item = ItemStorage.Instance.GetRandomItem(null, false);
		ItemStorage.Instance.AddItem(item.Id, 1);
	}

	private void OnRemoveItemClicked(int repeatCount)
	{
		// Takes a snapshot of the available inventory. The int overload of Random.Range excludes
		// its upper bound, so the index stays within 0..Count-1, and an empty inventory returns
		// early.
		List<InventoryItem> items = ItemStorage.Instance.AvailableInventory.ToList();

		if (items.Count == 0)
		{
			return;
		}

		string itemId = items[UnityEngine.Random.Range(0, items.Count)].Item.Id;

		ItemStorage.Instance.RemoveItem(itemId, 1);
	}

	/// <summary>
	/// Grants every part listed in AllPartInfos.
	/// </summary>
	private void OnCarPartsButtonClicked()
	{
		foreach (CarPartsManager.CarPartInfo part in CarPartsManager.Instance.AllPartInfos)
		{
			CarPartsManager.Instance.AddOwnedPart(part.Id);
		}
	}

	private void OnCarPartButtonClicked()
	{
		CarPartId id = CarPartsManager.Instance.GetRandomDetail(null);
		CarPartsManager.Instance.AddOwnedPart(id);
	}

	/// <summary>
	/// Adds a batch of one randomly chosen buff type, with the batch size taken from the repeat
	/// multiplier.
	/// </summary>
	private void OnAddBuffButtonClicked(int repeatCount)
	{
		BuffManager.Instance.AddBuffToStorage(BuffManager.Instance.GetRandomBuffType(),
			RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
	}

	/// <summary>
	/// Picks one random type. If that type has none, nothing is removed even when other types are
	/// stocked. The removal is capped at the owned count: owning 3 with a multiplier of 10 removes
	/// 3. It removes by passing a negative amount to AddBuffToStorage.
	/// </summary>
	private void OnRemoveBuffButtonClicked(int repeatCount)
	{
		BuffManager.Type type = BuffManager.Instance.GetRandomBuffType();
		if (BuffManager.Instance.GetBuffCount(type) > 0)
		{
			int numToRemove = Mathf.Min(BuffManager.Instance.GetBuffCount(type),
				RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
			BuffManager.Instance.AddBuffToStorage(type, -numToRemove);
		}
	}

	private void GetCoinsClicked()
	{
		MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 1000);
	}

	private void GetExpClicked()
	{
		RankStorage.Instance.AddXP(1000);
	}

	/// <summary>
	/// Stamina goes through the stash: it is added there first and then moved out, and the same
	/// pair is used by OnButtonAddStaminaClicked.
	/// </summary>
	private void GetStaminaClicked()
	{
		StaminaManager.Instance.AddToStash(10);
		StaminaManager.Instance.AddFromStash(10);
	}

	private void OnSimulationToggleChanged(bool isChecked)
	{
		Settings.Instance.LocalSave.DebugSimulation = isChecked;
	}

	/// <summary>
	/// The flag is set before SaveUserData in both branches, so the save runs with the new setting;
	/// the label string and the last argument differ between on and off.
	/// </summary>
	private void OnDisableSavingToggleChanged(bool isChecked)
	{
		if (isChecked)
		{
			Settings.Instance.LocalSave.IsSavingDisabled = true;
			SaveGameService.Instance.SaveUserData("turned IsSavingDisabled on",
				SaveGameService.SaveMode.LocalAndServer, true);
		}
		else
		{
			Settings.Instance.LocalSave.IsSavingDisabled = false;
			SaveGameService.Instance.SaveUserData("turned IsSavingDisabled off",
				SaveGameService.SaveMode.LocalAndServer, false);
		}
	}

	private void OnDisableAnalyticsToggleChanged(bool isChecked)
	{
		Settings.Instance.LocalSave.IsAnalyticsDisabled = isChecked;
	}

	/// <summary>
	/// Switching this off also clears FailedIAPID, which leaves no failed purchase recorded.
	/// </summary>
	private void OnFailIAPValidationToggleChanged(bool isChecked)
	{
		Settings.Instance.LocalSave.FailIAPValidationCounter = (isChecked ? 2 : 0);
		Settings.Instance.LocalSave.FailedIAPID = null;
	}

	private void OnProdConfigToggleChanged(bool isChecked)
	{
		Settings.Instance.LocalSave.UseProductionConfig = isChecked;
	}

	private void OnDebugVideoToggleChanged(bool isChecked)
	{
		Settings.Instance.LocalSave.IsDebugVideoZoneOn = isChecked;
	}

	private void OnFakeAdCanvasToggleChanged(bool isChecked)
	{
		MapController.Instance.CanvasDebug.gameObject.SetActive(isChecked);
	}

	/// <summary>
	/// Turning sync on triggers an immediate Synchronize; turning it off only stores the flag.
	/// </summary>
	private void OnSyncToggleChanged(bool isChecked)
	{
		Settings.Instance.LocalSave.IsSyncOn = isChecked;

		if (isChecked)
		{
			SyncManager.Instance.Synchronize(false);
		}
	}

	private void OnDebugEffectsToggleChanged(bool isChecked)
	{
		Settings.Instance.LocalSave.IsDebugEffectsOn = isChecked;
	}

	private void ClearProgressDelegate()
	{
		SaveGameService.Instance.Wipe();
	}

	/// <summary>
	/// Reloads the Map scene and unlocks all units in the callback that LoadScene receives.
	/// </summary>
	private void OpenProgressDelegate()
	{
		SceneSwitcher.Instance.LoadScene("Map", delegate
		{
			UnitsManager.Instance.UnlockAllUnits();
		}, true);
	}

	private void OnButtonAddCoinClicked(int repeatCount)
	{
		MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins,
			RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
	}

	/// <summary>
	/// Removal is capped at the current balance. For example, 7 coins with a multiplier of 10
	/// removes 7 and leaves 0.
	/// </summary>
	private void OnButtonRemoveCoinClicked(int repeatCount)
	{
		int toRemove = System.Math.Min(MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins),
			RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));

		MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, toRemove);
	}

	/// <summary>
	/// Same capping as coins, applied to badges.
	/// </summary>
	private void OnRemoveBadgeClicked(int repeatCount)
	{
		int toRemove = System.Math.Min(MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Badges),
			RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));

		MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Badges, toRemove);
	}

	private void OnGetBadgesButtonClicked()
	{
		MoneyManager.Instance.AddCurrency(InGameCurrencies.Badges, 1000);
	}

	private void OnAddBadgeClicked(int repeatCount)
	{
		MoneyManager.Instance.AddCurrency(InGameCurrencies.Badges,
			RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
	}

	private void OnButtonAddStaminaClicked(int repeatCount)
	{
		int newStamina = RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20);
		StaminaManager.Instance.AddToStash(newStamina);
		StaminaManager.Instance.AddFromStash(newStamina);
	}

	/// <summary>
	/// With zero stamina it only shows a warning; otherwise it removes at most the current stamina.
	/// </summary>
	private void OnButtonRemoveStaminaClicked(int repeatCount)
	{
		if (StaminaManager.Instance.Stamina > 0)
		{
			int staminaToRemove = System.Math.Min(StaminaManager.Instance.Stamina,
				RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
			StaminaManager.Instance.Remove(staminaToRemove);
		}
		else
		{
			WarningMessageManager.Instance.ShowMessage("No stamina!");
		}
	}

	private void OnAddStarsClicked()
	{
		MissionsStorage.Instance.AddCheatStars(100);
	}

	/// <summary>
	/// Negates the smaller of total earned stars and the multiplier. For example, 4 stars and a
	/// multiplier of 10 give AddCheatStars(-4).
	/// </summary>
	private void OnRemoveStarClicked(int repeatCount)
	{
		int newStars = RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20);
		newStars = -System.Math.Min(MissionsStorage.Instance.GetTotalEarnedStars(), newStars);
		MissionsStorage.Instance.AddCheatStars(newStars);
	}

	private void OnAddStarClicked(int repeatCount)
	{
		int newStars = RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20);
		MissionsStorage.Instance.AddCheatStars(newStars);
	}

	private void OnReloadSceneClicked()
	{
		SceneSwitcher.Instance.LoadScene("Map", null, true);
	}

	/// <summary>
	/// Marks the current set for opening, then reloads Map.
	/// </summary>
	private void OnOpenSetClicked()
	{
		MapController.Instance.MapViewer.ForceOpenCurrentSet();
		SceneSwitcher.Instance.LoadScene("Map", null, true);
	}

	/// <summary>
	/// Flips a static flag that this menu does not write to LocalSave, then refreshes the button
	/// labels.
	/// </summary>
	private void OnFreePurchasesButtonClicked()
	{
		DebugDefines.IsFreePurchases = !DebugDefines.IsFreePurchases;
		UpdateButtons();
	}

	/// <summary>
	/// When not authenticated and the leaderboard is a GameCenterStub, an alert chooses the stub
	/// player: OK selects index 0 and Cancel selects index 1, each followed by UI authentication.
	/// When already authenticated, the click logs out instead.
	/// </summary>
	private void OnGameCenterLoginButtonClicked()
	{
		if (!LeaderboardService.Instance.IsAuthenticated)
		{
			if (LeaderboardService.Instance.Leaderboard is GameCenterStub)
			{
				GameCenterStub stub = (GameCenterStub)LeaderboardService.Instance.Leaderboard;

				NativeAlert.Instance.OKClicked += delegate
				{
					stub.StubPlayerIndex = 0;
					DoLeaderboardAuthWithUI();
				};

				NativeAlert.Instance.CancelClicked += delegate
				{
					stub.StubPlayerIndex = 1;
					DoLeaderboardAuthWithUI();
				};

				NativeAlert.Instance.Show("Choose stub GC player index", "N1", "N2", false);
			}
			else
			{
				DoLeaderboardAuthWithUI();
			}
		}
		else
		{
			LeaderboardService.Instance.Logout();
		}
	}

	private void DoLeaderboardAuthWithUI()
	{
		LeaderboardService.Instance.AuthenticateWithUI(() =>
		{
			Debug.Log("DebugMenu.OnGameCenterLoginButtonClicked, AuthenticateWithUI completed");
		});
	}

	/// <summary>
	/// Throws on purpose from a click listener to test exception reporting.
	/// </summary>
	private void OnExceptionButtonClicked()
	{
		throw new UnityException("Simulated exception");
	}

	private void OnCrashButtonClicked()
	{
		NativeCrash.Instance.Crash();
	}

	/// <summary>
	/// Toggles the saved flag and refreshes the ON/OFF label.
	/// </summary>
	private void OnMissionPasserClicked()
	{
		Settings.Instance.LocalSave.IsMissionPasserOn = !Settings.Instance.LocalSave.IsMissionPasserOn;
		UpdateButtons();
	}

	/// <summary>
	/// After toggling, the load screen is shown.
	/// </summary>
	private void OnTimeFromDeviceClicked()
	{
		Settings.Instance.LocalSave.IsTimeFromDeviceOn = !Settings.Instance.LocalSave.IsTimeFromDeviceOn;
		UpdateButtons();
		MapController.Instance.ShowLoadScreen();
	}

	/// <summary>
	/// The button is disabled and grayed out while the upload runs and is restored in the callback.
	/// The this == null check relies on Unity's overloaded equality, which is true for a destroyed
	/// object, so a menu destroyed mid-upload does not touch its UI.
	/// </summary>
	private void OnUploadLogsButtonClicked()
	{
		Disabler.SetUIElementInteractableOrGrayscale(buttonUploadLogs, false, materialGrayscale);

		LogCollector.Instance.Upload(delegate(string message)
		{
			if (this == null)
			{
				return;
			}

			WarningMessageManager.Instance.ShowMessage(message);
			Disabler.SetUIElementInteractableOrGrayscale(buttonUploadLogs, true, null);
		});
	}

	private void OnClearNotifsButtonClicked()
	{
		NotificationManager.Instance.ClearNotifications();
	}

	private void OnPrintNotifsButtonClicked()
	{
		NotificationManager.Instance.PrintLocalNotifications();
	}

	private void OnScheduleNotifsButtonClicked()
	{
		NotificationManager.Instance.ScheduleNotificationsAndUpdateBadgeNumber();
	}

	/// <summary>
	/// The saved id is reset to 0 before validation, so an unparsable or unknown id leaves 0 both
	/// in the input and in LocalSave; only a mission found in MissionsStorage is stored.
	/// </summary>
	private void OnStartMissionButtonClicked()
	{
		string missionStr = startMissionInput.text;

		Settings.Instance.LocalSave.LastDebugMissionToStartId = 0;
		startMissionInput.text = Settings.Instance.LocalSave.LastDebugMissionToStartId.ToString();

		int missionId;

		if (!int.TryParse(missionStr, out missionId))
		{
			Debug.Log("Can parse id: " + startMissionInput.text + "; Debug mission start disabled");
			return;
		}

		if (!MissionsStorage.Instance.Missions.ContainsKey(missionId))
		{
			Debug.Log("Mission not found: " + missionId + "; Debug mission start disabled");
			return;
		}

		Settings.Instance.LocalSave.LastDebugMissionToStartId = missionId;
		startMissionInput.text = missionId.ToString();

		MissionInfo mission = MissionsStorage.Instance.Missions[missionId];

		// When the mission's set exists, the battle loads in the ChangeSet callback so the set
		// switch completes first; otherwise the battle loads directly.
		if (SetManager.Instance.AllSetsIds.Contains(mission.SetId))
		{
			SetManager.Instance.ChangeSet(mission.SetId, delegate
			{
				MapController.Instance.LoadBattle(mission);
			});
		}
		else
		{
			Debug.LogWarning("Set not found: " + mission.SetId + "; Ignoring this (expect exception at mission exit)");
			MapController.Instance.LoadBattle(mission);
		}
	}

	private void OnGcHasLoginViewClicked()
	{
		NativeAlert.Instance.Show("Game Center Has Login View = " + LeaderboardService.Instance.GameCenterHasLoginView, null, null, false);
	}

	/// <summary>
	/// Marks every tutorial as passed, then reloads Map.
	/// </summary>
	private void OnKillTutorialsClicked()
	{
		TutorialStorage.Instance.PassAll();
		SceneSwitcher.Instance.LoadScene("Map", null, true);
	}

	/// <summary>
	/// The label shows alias and id while authenticated, and the login prompt otherwise.
	/// </summary>
	private void OnLeaderboardAuthenticationChanged()
	{
		string text;
		if (LeaderboardService.Instance.IsAuthenticated)
		{
			text = string.Format("GC: {0} ({1})", LeaderboardService.Instance.GameCenterPlayerAlias,
				LeaderboardService.Instance.GameCenterPlayerId);
		}
		else
		{
			text = "Game Center Login";
		}

		buttonGameCenterLogin.GetComponentInChildren<TextV2>().text = text;
	}

	/// <summary>
	/// A null or empty identity id shows "unknown".
	/// </summary>
	private void OnCognitoDatasetOpened(string identityId)
	{
		textIdentityId.text = (string.IsNullOrEmpty(identityId) ? "unknown" : identityId);
	}

	/// <summary>
	/// Rewrites the ON/OFF text on the three flag buttons; the flag handlers call it after each
	/// change.
	/// </summary>
	private void UpdateButtons()
	{
		buttonFreePurchases.GetComponentInChildren<TextV2>().text = "Free purchases: " + Environment.NewLine +
			(DebugDefines.IsFreePurchases ? "ON" : "OFF");

		buttonMissionPasser.GetComponentInChildren<TextV2>().text = "MissionPasser: " + Environment.NewLine +
			(Settings.Instance.LocalSave.IsMissionPasserOn ? "ON" : "OFF");
		buttonTimeFromDevice.GetComponentInChildren<TextV2>().text = "Time from device: " + Environment.NewLine +
			(Settings.Instance.LocalSave.IsTimeFromDeviceOn ? "ON" : "OFF");
	}

	/// <summary>
	/// Format argument 0 is the line separator. Stars are shown as earned minus CheatStarsDelta
	/// over the total, so a total of 130 with a delta of 100 reads "Stars: 30/130". Rank is shown
	/// as level/XP, and only the EnhancedTeam and ImprovedGenerator buff counts are listed.
	/// </summary>
	private void UpdateCheatsInfo()
	{
		cheatsInfoText.text = string.Format("Coins: {1}{0}" +
											"Badges: {2}{0}" +
											"Stamina: {3}{0}" +
											"Stars: {4}/{5}{0}" +
											"Items: {6}{0}" +
											"Rank: {7}/{8}{0}" +
											"CarParts: {9}{0}" +
											"Buffs: {10}/{11}",
			Environment.NewLine,
			MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins),
			MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Badges),
			StaminaManager.Instance.Stamina,
			MissionsStorage.Instance.GetTotalEarnedStars() - Settings.Instance.LocalSave.CheatStarsDelta,
			MissionsStorage.Instance.GetTotalEarnedStars(),
			ItemStorage.Instance.AvailableItemsCount,
			RankStorage.Instance.PlayerLevel,
			RankStorage.Instance.XP,
			CarPartsManager.Instance.OwnedPartsCount,
			BuffManager.Instance.GetBuffCount(BuffManager.Type.EnhancedTeam),
			BuffManager.Instance.GetBuffCount(BuffManager.Type.ImprovedGenerator)
		);
	}

	/// <summary>
	/// Serializable so the inspector can fill the tabs list with an index, button and background
	/// for each tab.
	/// </summary>
	[Serializable]
	private class TabIndex
	{
		[SerializeField]
		private int index;

		[SerializeField]
		private Button button;

		[SerializeField]
		private Image background;

		public int Index
		{
			get
			{
				return index;
			}
		}

		public Button Button
		{
			get
			{
				return button;
			}
		}

		public Image Background
		{
			get
			{
				return background;
			}
		}
	}
}
