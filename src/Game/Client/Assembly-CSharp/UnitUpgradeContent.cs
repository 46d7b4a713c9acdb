/*
 * Drives one card of an upgrade menu for a single human unit, either a person or an item, picked
 * by the base EssenceId. Refresh reloads the creature and its unlock info, then builds either the
 * locked "hire" view or the hired view. Both views go through CommonRefresh and end by choosing a
 * middle button and a bottom section index. Hiring spends currency and refreshes. Upgrading checks
 * bus level and money, plays the base animation, and only applies the upgrade in
 * OnUpgradeAnimationCompleted through UnitUpgradeManager for persons or BattleItemUpgradeManager
 * for items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class UnitUpgradeContent : UpgradeableContent<CreatureTemplate.CreatureType>
{
	private enum MiddleButtonType
	{
		None,
		Use,
		Hire
	}

	/// <summary>
	/// Values line up with the BottomPartsSelector indices set below: 0 empty, 1 exclusive, 2 for
	/// both need-bus-level and max-level (MaxLevel = 2 shares NeedBusLevel's value), and 3
	/// upgradable.
	/// </summary>
	private enum SectionType
	{
		None = -1,
		EmptySpace,
		Exclusive,
		NeedBusLevel,
		MaxLevel = 2,
		Upgradable
	}

	[SerializeField]
	private Image unitIcon;

	[SerializeField]
	private SpriteHolder spriteHolderUnitsX2;

	[SerializeField]
	private SpriteHolder spriteHolderHumanItem;

	[SerializeField]
	private GridLayoutGroup gridDebugButtonsStats;

	[SerializeField]
	private List<Button> debugButtonsMinus;

	[SerializeField]
	private List<Button> debugButtonsPlus;

	[SerializeField]
	private TextV2 textUnderNeedBusLevel;

	[SerializeField]
	private Transform busButtonHolder;

	[SerializeField]
	private TextV2 textHire;

	[SerializeField]
	private TextV2 textUpgradeToLevel;

	[SerializeField]
	private TextV2 textExclusiveUnit;

	[SerializeField]
	private TextV2 textExclusiveSmall;

	[SerializeField]
	private TextV2 textNeedBusLevel;

	[SerializeField]
	private MaterialGroupReplacer unitIconMaterial;

	[SerializeField]
	private SmallCharacteristicPanel[] smallCharPanels;

	[SerializeField]
	private Button buttonOpenBusMenu;

	[SerializeField]
	private Button buttonGetExclusive;

	[SerializeField]
	private PrefabInstance prefabInstanceCostMana;

	[SerializeField]
	private OfferIndicator saleImage;

	[SerializeField]
	private OfferIndicator discountStar;

	[SerializeField]
	private Button buttonUse;

	[SerializeField]
	private TextV2 textButtonUse;

	[SerializeField]
	private Button buttonHire;

	[SerializeField]
	private CostNameplate hireButton;

	[SerializeField]
	private GreenGlow glowHireButton;

	[SerializeField]
	private Transform upgradeSlotsHolder;

	[SerializeField]
	private UnitAbilitiesPanel unitAbilitiesPanel;

	[SerializeField]
	private SpriteHolder spriteHolder;

	[SerializeField]
	private Image image;

	/// <summary>
	/// Set only in Refresh, so it stays null until the first Refresh; Init, CheckBuyUnitTutorial
	/// and OnActivated all read it.
	/// </summary>
	private CreatureTemplate creature;

	private UnitsManager.UnlockInfo unlockInfo;

	/// <summary>
	/// After Refresh at least one of isPerson and isItem is true, because Refresh throws when both
	/// are false.
	/// </summary>
	private bool isPerson;

	private bool isItem;

	private CostMana costMana;

	private BalloonMessage tutorialBuyUnitMessage;

	private CreatureTemplate.CreatureType UnitId => base.EssenceId;

	/// <summary>
	/// Fetches the CostMana instance on first use and caches it in the backing field.
	/// </summary>
	private CostMana CostMana => costMana ?? (costMana = prefabInstanceCostMana.GetInstance<CostMana>());

	protected override void Awake()
	{
		base.Awake();
		// Exactly three small panels are required because the slot loops in RefreshUpgradedParams
		// and OnUpgradeUnitButtonClicked index 0 to 2 directly.
		if (smallCharPanels.Length != 3)
		{
			throw new Exception($"smallCharPanels.Length is {smallCharPanels.Length}");
		}
		TextNextLevel.text = LocalizationManager.Instance.Get("gui.menu.upgrade.nextLevel");
		gridDebugButtonsStats.gameObject.SetActive(Settings.Instance.LocalSave.DebugSimulation);
		// Each lambda captures its own loop button, so the handler can find which stat row was
		// pressed with IndexOf.
		foreach (Button minusButton in debugButtonsMinus)
		{
			minusButton.onClick.AddListener(delegate
			{
				OnDebugButtonStatClicked(minusButton, add: false);
			});
		}
		foreach (Button plusButton in debugButtonsPlus)
		{
			plusButton.onClick.AddListener(delegate
			{
				OnDebugButtonStatClicked(plusButton, add: true);
			});
		}
		CreateSlots(3);
		buttonOpenBusMenu.onClick.AddListener(OnButtonOpenBusMenuClicked);
		buttonGetExclusive.onClick.AddListener(OnButtonGetExclusiveClicked);
		buttonUse.onClick.AddListener(OnButtonUseClicked);
		buttonHire.onClick.AddListener(OnButtonHireClicked);
		// Removed again in OnDestroy; the abilities panel's close request reuses
		// CloseAllBalloonMessages.
		MapController.Instance.UnitUpgradeBalloonController.StateChanged += CheckBuyUnitTutorial;
		unitAbilitiesPanel.RequestCloseBalloons += CloseAllBalloonMessages;
	}

	private void OnEnable()
	{
		// Subscribed only while enabled, so a coin cost change refreshes the card only while it is
		// shown.
		UnitsManager.Instance.UnitCoinsCostChanged += Refresh;
	}

	private void OnDisable()
	{
		UnitsManager.Instance.UnitCoinsCostChanged -= Refresh;
	}

	public override void Init(UpgradeableMenu<CreatureTemplate.CreatureType> menu, CreatureTemplate.CreatureType essenceId)
	{
		base.Init(menu, essenceId);
		// Reads creature right after base.Init, so it relies on creature already being set; only
		// Refresh sets it in this class.
		if (creature.BuyCondition != null)
		{
			image.sprite = spriteHolder.GetSprite($"award_{creature.BuyCondition.Currency.ToString().ToLower()}");
		}
	}

	public override void Refresh()
	{
		creature = UnitsManager.Instance.GetCreature(UnitId);
		unlockInfo = UnitsManager.Instance.GetUnitUnlockInfo(creature);
		isPerson = UnitsManager.IsHumanPerson(creature.UnitId);
		isItem = UnitsManager.IsHumanItem(creature.UnitId);
		if (!isPerson && !isItem)
		{
			throw new InvalidOperationException("Invalid UnitId: " + UnitId);
		}
		// A locked unit gets the hire view; any other unit gets the hired view with level and
		// upgrade controls.
		if (unlockInfo.IsLocked)
		{
			RefreshAsAvailableToHire();
		}
		else
		{
			RefreshAsHired();
		}
		CheckBuyUnitTutorial();
	}

	/// <summary>
	/// Fills the parameter panels first, because their count drives which extra panels, debug
	/// buttons and stat lines stay visible. Debug buttons need the debug simulation flag, and the
	/// caller can veto them.
	/// </summary>
	private void CommonRefresh(bool denyDebugButtons)
	{
		int unitParamPanelIndex = UpdateParamsPanels();
		bool debugButtonsEnabled = Settings.Instance.LocalSave.DebugSimulation && !denyDebugButtons;
		base.Caption.text = LocalizationManager.Instance.Get("unit." + UnitId);
		UpdateImageIcon();
		gridDebugButtonsStats.gameObject.SetActive(debugButtonsEnabled);
		HideExcessParamPanels(unitParamPanelIndex);
		HideExcessDebugButtons(debugButtonsEnabled, unitParamPanelIndex);
		UpdateStatsLines(unitParamPanelIndex);
		CostMana.Init(UnitsManager.Instance.GetUnitCost(UnitId));
		saleImage.Init(UnitId);
		discountStar.Init(UnitId);
		unitAbilitiesPanel.Refresh(UnitId);
	}

	private void RefreshAsHired()
	{
		// Items pass true, so debug stat buttons are shown only for hired persons.
		CommonRefresh(isItem);
		GetLevelData(out var lvl, out var maxLvlReached);
		// The Use button is offered only while the unit is not already selected for battle.
		if (!UnitsManager.Instance.UnitsSelectedForBattle.Contains(creature.UnitId))
		{
			RefreshMiddleButton(UnitUpgradeContent.MiddleButtonType.Use);
		}
		else
		{
			RefreshMiddleButton(UnitUpgradeContent.MiddleButtonType.None);
		}
		UpdateLevelText(lvl);
		unitIconMaterial.enabled = false;
		// The checks run in order: max level, then bus level, then upgradable. Each earlier case
		// returns so that it owns the bottom section.
		if (maxLvlReached)
		{
			RefreshBottomMaxLevel();
			return;
		}
		GetUpgradeData(out var upgradeCost, out var upgradeLevel, out var needBusLevel);
		if (needBusLevel)
		{
			RefreshBottomNeedBusLevel(upgradeLevel);
			return;
		}
		// Items are never greyed. A person is greyed when its reserved items cannot level it up
		// yet.
		bool isGrayScaleActive = !isItem && !Menu.ReservedItems.CanLevelUp(UnitId);
		RefreshBottomUpgradable(upgradeCost, isGrayScaleActive, lvl);
		CheckTutorialBalloon();
	}

	private void RefreshUpgradedParams()
	{
		List<CollectableItem> items = Menu.ReservedItems.GetItems(UnitId);
		// Slot i gets the i-th reserved item, or null. For example, with one reserved item, slots
		// 1 and 2 get null.
		for (int i = 0; i < 3; i++)
		{
			CollectableItem itemToInsert = ((i < items.Count) ? items[i] : null);
			UnitUpgradeManager.UpgradeType upgradeTypeForSlot = UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature);
			smallCharPanels[i].Init(upgradeTypeForSlot, itemToInsert);
		}
	}

	private void CheckBuyUnitTutorial()
	{
		// False while creature is still null, so the event firing before the first Refresh spawns
		// nothing. The ref field lets the balloon manager keep or replace this card's balloon.
		bool needSpawn = creature != null && MapController.Instance.UnitUpgradeBalloonController.NeedBuyBalloonForHumanPerson(creature.UnitId);
		MapController.Instance.BalloonMsgManager.CheckBalloon(needSpawn, ref tutorialBuyUnitMessage, () => TutorialBalloonSpawner());
	}

	[CanBeNull]
	private BalloonMessage TutorialBalloonSpawner()
	{
		string message = LocalizationManager.Instance.Get("gui.balloon.buyUnitTutorial.unitCard");
		return MapController.Instance.BalloonMsgManager.SpawnBalloon(message, buttonHire.transform, Corners.CornerType.bottom, false);
	}

	private void RefreshAsAvailableToHire()
	{
		CommonRefresh(denyDebugButtons: true);
		UpdateLevelText(0);
		// Enabled only in the locked view; RefreshAsHired turns it off.
		unitIconMaterial.enabled = true;
		// The Hire button appears only when in-game currency can buy the unit. A bundle offer
		// picks the exclusive section independently, and its small text says whether coins are
		// also possible.
		bool canHireByCurrency = UnitsManager.Instance.CanGetLockedUnitByInGameCurrency(creature);
		if (canHireByCurrency)
		{
			RefreshMiddleButton(UnitUpgradeContent.MiddleButtonType.Hire);
		}
		else
		{
			RefreshMiddleButton(UnitUpgradeContent.MiddleButtonType.None);
		}
		bool canGetByBundle = UnitsManager.Instance.CanGetLockedUnitByBundle(creature);
		if (canGetByBundle)
		{
			RefreshBottomExclusive(canHireByCurrency);
		}
		else
		{
			RefreshBottomEmpty();
		}
	}

	private void UpdateImageIcon()
	{
		// Persons and items take their icons from different sprite holders, keyed by the unit id's
		// name.
		SpriteHolder spriteHolder = (isPerson ? spriteHolderUnitsX2 : spriteHolderHumanItem);
		unitIcon.sprite = spriteHolder.GetSprite(UnitId.ToString());
		unitIcon.SetNativeSize();
		// Hands the icon to the base class as the card's essence image.
		EssenceImage = unitIcon;
	}

	private void HideExcessDebugButtons(bool enableDebugButtons, int unitParamPanelIndex)
	{
		// With debug buttons off their grid is already hidden in CommonRefresh, so there is
		// nothing to adjust.
		if (!enableDebugButtons)
		{
			return;
		}
		// Shows a plus/minus pair only for rows that got a panel. For example, a person fills 5
		// panels, so pairs 0 to 4 show and the rest hide. The plus list must be at least as long
		// as the minus list.
		for (int i = 0; i < ParamPanels.Count; i++)
		{
			if (i < debugButtonsMinus.Count)
			{
				debugButtonsMinus[i].gameObject.SetActive(i < unitParamPanelIndex);
				debugButtonsPlus[i].gameObject.SetActive(i < unitParamPanelIndex);
			}
		}
	}

	private int UpdateParamsPanels()
	{
		// Every panel Init advances this index, so the result is the number of panels filled: 5
		// for a person, and from 2 to 5 for an item.
		int unitParamPanelIndex = 0;
		if (isPerson)
		{
			InitHumanParamPanels(creature, ref unitParamPanelIndex);
		}
		else
		{
			InitHumanItemsParamPanels(creature, ref unitParamPanelIndex);
		}
		// The "next level" header shows when at least one panel has next-level text.
		TextNextLevel.gameObject.SetActive(ParamPanels.Any((UnitParamPanel p) => p.HaveNextLevelText));
		return unitParamPanelIndex;
	}

	private void RefreshMiddleButton(UnitUpgradeContent.MiddleButtonType state)
	{
		// For None, neither case runs and both buttons are hidden by the two lines after the
		// switch.
		switch (state)
		{
		case UnitUpgradeContent.MiddleButtonType.Hire:
		{
			// Reads creature.BuyCondition.Currency, so the Hire state requires a non-null
			// BuyCondition.
			int cost = UnitsManager.Instance.GetCost(creature.UnitId);
			SetCostForButtonWithGlow(creature.BuyCondition.Currency, hireButton, buttonHire, glowHireButton, cost, false);
			textHire.text = LocalizationManager.Instance.Get("gui.menu.upgrade.hire");
			break;
		}
		case UnitUpgradeContent.MiddleButtonType.Use:
			textButtonUse.text = LocalizationManager.Instance.Get("gui.btn.use");
			break;
		}
		buttonUse.gameObject.SetActive(state == UnitUpgradeContent.MiddleButtonType.Use);
		buttonHire.gameObject.SetActive(state == UnitUpgradeContent.MiddleButtonType.Hire);
	}

	private void RefreshBottomUpgradable(int upgradeCost, bool isGrayScaleActive, int lvl)
	{
		// Upgrade item slots exist only for persons; items show just the cost.
		upgradeSlotsHolder.gameObject.SetActive(isPerson);
		if (isPerson)
		{
			InitSlots(3);
		}
		RefreshUpgradedParams();
		// Shows the next level. For example, level 4 is formatted as "upgrade to 5".
		textUpgradeToLevel.text = string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.upgradeToLvl"), lvl + 1);
		SetUpgradeCost(upgradeCost, isGrayScaleActive);
		BottomPartsSelector.ActiveSectionIndex = 3;
	}

	private void RefreshBottomNeedBusLevel(int needBusLevel)
	{
		// Shares section 2 and textNeedBusLevel with RefreshBottomMaxLevel, so each method must
		// set both the helper text and the bus button visibility itself.
		textNeedBusLevel.text = string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.needBusLevel"), needBusLevel);
		textUnderNeedBusLevel.gameObject.SetActive(value: true);
		textUnderNeedBusLevel.text = LocalizationManager.Instance.Get("gui.menu.upgrade.tryUpgradeBus");
		busButtonHolder.gameObject.SetActive(value: true);
		BottomPartsSelector.ActiveSectionIndex = 2;
	}

	private void RefreshBottomMaxLevel()
	{
		textNeedBusLevel.text = LocalizationManager.Instance.Get("gui.menu.upgrade.maxLevelReached");
		// Hides the helper text and bus button that RefreshBottomNeedBusLevel turns on in the same
		// section.
		textUnderNeedBusLevel.gameObject.SetActive(value: false);
		busButtonHolder.gameObject.SetActive(value: false);
		BottomPartsSelector.ActiveSectionIndex = 2;
	}

	private void RefreshBottomExclusive(bool availableByCoins)
	{
		string key = (availableByCoins ? "gui.menu.upgrade.SmallExclusiveDescr.coins.have" : "gui.menu.upgrade.SmallExclusiveDescr.coins.notHave");
		textExclusiveSmall.text = LocalizationManager.Instance.Get(key);
		textExclusiveUnit.text = LocalizationManager.Instance.Get("gui.menu.upgrade.exclusiveUnit");
		BottomPartsSelector.ActiveSectionIndex = 1;
	}

	private void RefreshBottomEmpty()
	{
		BottomPartsSelector.ActiveSectionIndex = 0;
	}

	private void GetLevelData(out int lvl, out bool maxLvlReached)
	{
		if (isPerson)
		{
			// A person's level is its current rank, and its max level comes from
			// UnitUpgradeManager.
			lvl = UnitUpgradeManager.Instance.GetRecord(UnitId).CurrentRank;
			maxLvlReached = UnitUpgradeManager.Instance.IsMaxLevelReached(UnitId);
			return;
		}
		if (isItem)
		{
			lvl = BattleItemUpgradeManager.Instance.GetCurrentLevel(UnitId);
			maxLvlReached = BattleItemUpgradeManager.Instance.IsMaxLevelReached(UnitId);
			return;
		}
		throw new Exception("Unexpected unit: " + UnitId);
	}

	private void GetUpgradeData(out int upgradeCost, out int upgradeLevel, out bool needBusLevel)
	{
		if (isPerson)
		{
			// For a person, the bus gate compares the requirement's level with the bus level. For
			// example, a requirement of 6 with bus level 5 gives needBusLevel true.
			UnitUpgradeManager.UnitUpgradeRequirement requirement = UnitUpgradeManager.Instance.GetRequirement(UnitId);
			upgradeCost = requirement.UpgradeCost;
			upgradeLevel = requirement.UpgradeLevel;
			needBusLevel = upgradeLevel > BusManager.Instance.Level;
			return;
		}
		if (isItem)
		{
			upgradeCost = BattleItemUpgradeManager.Instance.GetUpgradeCost(UnitId);
			// For an item, upgradeLevel is the current level + 1; this number is what the
			// need-bus-level text displays.
			upgradeLevel = BattleItemUpgradeManager.Instance.GetCurrentLevel(UnitId) + 1;
			needBusLevel = BattleItemUpgradeManager.Instance.NeedNewBusLevelToUpgrade(UnitId);
			return;
		}
		throw new Exception("Unexpected unit: " + UnitId);
	}

	protected override bool CanShowUpgradeTutorialBalloon()
	{
		// A pending buy balloon for any person takes precedence over the upgrade tutorial balloon.
		if (MapController.Instance.UnitUpgradeBalloonController.NeedBuyBalloonForAnyHumanPerson())
		{
			return false;
		}
		if (TutorialStorage.Instance.IsTutorialPassed("tutorialUnitsUpgrade"))
		{
			return false;
		}
		// Only persons that can currently be upgraded qualify.
		return UnitsManager.IsHumanPerson(UnitId) && UnitsManager.Instance.CanUpgradeHumanUnit(UnitId);
	}

	private void InitHumanParamPanels(CreatureTemplate creature, ref int unitParamPanelIndex)
	{
		// Fills five panels in a fixed order: Health, then Ranged if the creature has a weapon or
		// Melee otherwise, then Speed, Fortune and PrepareTime.
		ParamPanels[unitParamPanelIndex++].Init(creature, UnitUpgradeManager.UpgradeType.Health, null);
		if (creature.Weapon != null)
		{
			ParamPanels[unitParamPanelIndex++].Init(creature, UnitUpgradeManager.UpgradeType.Ranged, null);
		}
		else
		{
			ParamPanels[unitParamPanelIndex++].Init(creature, UnitUpgradeManager.UpgradeType.Melee, null);
		}
		ParamPanels[unitParamPanelIndex++].Init(creature, UnitUpgradeManager.UpgradeType.Speed, null);
		ParamPanels[unitParamPanelIndex++].Init(creature, UnitUpgradeManager.UpgradeType.Fortune, null);
		ParamPanels[unitParamPanelIndex++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
	}

	private void InitHumanItemsParamPanels(CreatureTemplate creature, ref int unitParamPanelIndex)
	{
		// Item stat panels can only be upgraded when the item is available as a unit.
		bool canUpgradeItem = UnitsManager.Instance.IsHumanUnitAvailable(creature);
		// Each item has its own panel set: barrel 3, medkit 3, generator 3, molotov 4, red barrel
		// 5, nitrogen 2. Any other id throws, so a new item needs a case here.
		switch (creature.UnitId)
		{
		case CreatureTemplate.CreatureType.item_barrel:
			ParamPanels[unitParamPanelIndex++].Init(creature, BattleItemUpgradeManager.UpgradeType.Damage, canUpgradeItem);
			ParamPanels[unitParamPanelIndex++].Init(creature, BattleItemUpgradeManager.UpgradeType.Explosive, canUpgradeItem);
			ParamPanels[unitParamPanelIndex++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
			break;
		case CreatureTemplate.CreatureType.item_medkit:
			ParamPanels[unitParamPanelIndex++].Init(creature, UnitParamPanel.ParamType.Radius);
			ParamPanels[unitParamPanelIndex++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
			ParamPanels[unitParamPanelIndex++].Init(creature, BattleItemUpgradeManager.UpgradeType.Healing, canUpgradeItem);
			break;
		case CreatureTemplate.CreatureType.item_generator:
			ParamPanels[unitParamPanelIndex++].Init(creature, BattleItemUpgradeManager.UpgradeType.Damage, canUpgradeItem);
			ParamPanels[unitParamPanelIndex++].Init(creature, BattleItemUpgradeManager.UpgradeType.Duration, canUpgradeItem);
			ParamPanels[unitParamPanelIndex++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
			break;
		case CreatureTemplate.CreatureType.item_molotov:
			ParamPanels[unitParamPanelIndex++].Init(creature, BattleItemUpgradeManager.UpgradeType.FireDamage, canUpgradeItem);
			ParamPanels[unitParamPanelIndex++].Init(creature, UnitParamPanel.ParamType.Duration);
			ParamPanels[unitParamPanelIndex++].Init(creature, UnitParamPanel.ParamType.Radius);
			ParamPanels[unitParamPanelIndex++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
			break;
		case CreatureTemplate.CreatureType.item_red_barrel:
			ParamPanels[unitParamPanelIndex++].Init(creature, BattleItemUpgradeManager.UpgradeType.Explosive, canUpgradeItem);
			ParamPanels[unitParamPanelIndex++].Init(creature, BattleItemUpgradeManager.UpgradeType.FireDamage, canUpgradeItem);
			ParamPanels[unitParamPanelIndex++].Init(creature, BattleItemUpgradeManager.UpgradeType.Duration, canUpgradeItem);
			ParamPanels[unitParamPanelIndex++].Init(creature, BattleItemUpgradeManager.UpgradeType.Damage, canUpgradeItem);
			ParamPanels[unitParamPanelIndex++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
			break;
		case CreatureTemplate.CreatureType.item_nitrogen:
			ParamPanels[unitParamPanelIndex++].Init(creature, BattleItemUpgradeManager.UpgradeType.Duration, canUpgradeItem);
			ParamPanels[unitParamPanelIndex++].Init(creature, BattleItemUpgradeManager.UpgradeType.Damage, canUpgradeItem);
			break;
		default:
			throw new InvalidOperationException("Unexpected UnitId: " + creature.UnitId);
		}
	}

	private void OnButtonUseClicked()
	{
		// Closes this menu without restoring earlier menus. It then presents the team menu if it
		// is hidden and points it at this unit, using the instance fetched before Present.
		Menu.RaiseMenuClosedWithOptions(CommonMenu.CloseOptions.BlockRestoringMenus);
		TeamMenu teamMenu = MenuManager.Instance.GetMenu<TeamMenu>();
		if (!teamMenu.IsShowing)
		{
			MenuManager.Instance.Present(delegate(TeamMenu m)
			{
				m.Init();
			});
		}
		teamMenu.ShowUnitToUsePanel(UnitId);
	}

	protected override void OnUpgradeButtonClicked()
	{
		// Upgrading is offered only in the hired view, so a locked unit reaching this point
		// throws.
		if (unlockInfo.IsLocked)
		{
			throw new Exception("Trying to upgrade locked unit: " + creature.UnitId);
		}
		if (UnitsManager.IsHumanPerson(UnitId))
		{
			OnUpgradeUnitButtonClicked();
		}
		else
		{
			OnUpgradeItemButtonClicked();
		}
	}

	private void OnUpgradeUnitButtonClicked()
	{
		UnitUpgradeManager.UnitUpgradeRequirement requirement = UnitUpgradeManager.Instance.GetRequirement(UnitId);
		// Checks the bus level before items and money, so a too-low bus gives a warning showing
		// the required level and nothing else happens.
		if (requirement.UpgradeLevel > BusManager.Instance.Level)
		{
			WarningMessageManager.Instance.ShowMessage(string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.needBusLevel"), requirement.UpgradeLevel));
			return;
		}
		// Both checks come from the base class; either failing aborts the upgrade.
		if (!AreItemsInserted() || !IsEnoughMoney(requirement.UpgradeCost))
		{
			return;
		}
		UnitUpgradeManager.UnitUpgradeRequirement nextRequirement = UnitUpgradeManager.Instance.GetNextRequirement(UnitId);
		// Tells the animation whether another upgrade will be possible right away: a next
		// requirement must exist and its level must not exceed the current bus level.
		bool nextUpgradeAvailable = nextRequirement != null && nextRequirement.UpgradeLevel <= BusManager.Instance.Level;
		Dictionary<UnitUpgradeManager.UpgradeType, TextV2> nextValueTexts = new Dictionary<UnitUpgradeManager.UpgradeType, TextV2>();
		// Maps each slot's upgrade type to its small panel text for the animation. Dictionary.Add
		// throws if two slots share an upgrade type, so the three types must be distinct.
		for (int i = 0; i < 3; i++)
		{
			nextValueTexts.Add(UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature), smallCharPanels[i].Text);
		}
		AnimateUpgrade(true, nextUpgradeAvailable, nextValueTexts);
	}

	private void OnUpgradeItemButtonClicked()
	{
		bool needBusLevel = BattleItemUpgradeManager.Instance.NeedNewBusLevelToUpgrade(UnitId);
		if (needBusLevel)
		{
			// For items, the required level shown is the current bus level + 1.
			WarningMessageManager.Instance.ShowMessage(string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.needBusLevel"), BusManager.Instance.Level + 1));
		}
		else if (IsEnoughMoney(BattleItemUpgradeManager.Instance.GetUpgradeCost(UnitId)))
		{
			// The base animation is called with defaults; the upgrade itself happens in
			// OnUpgradeAnimationCompleted.
			AnimateUpgrade();
		}
	}

	private void OnDebugButtonStatClicked(Button button, bool add)
	{
		List<Button> buttons = (add ? debugButtonsPlus : debugButtonsMinus);
		// The plus and minus lists share row indices with ParamPanels, so the button's position
		// selects the panel.
		int index = buttons.IndexOf(button);
		UnitParamPanel unitParamPanel = ParamPanels[index];
		// Ignores hidden panels and panels that are not unit upgradable params, such as
		// PrepareTime or item stats.
		if (!unitParamPanel.gameObject.activeSelf || unitParamPanel.CurrentPanelType != UnitParamPanel.PanelType.UnitUpgradableParam)
		{
			return;
		}
		UnitUpgradeManager.UpgradeType unitUpgradeType = unitParamPanel.UnitUpgradeType;
		// Changes the stat by one step in either direction, then rebuilds the card.
		UnitUpgradeManager.Instance.DebugChangeStat(UnitId, unitUpgradeType, add ? 1 : (-1));
		Refresh();
	}

	private void OnButtonOpenBusMenuClicked()
	{
		MenuManager.Instance.Present<BusUpgradeMenu>(null, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
	}

	private void OnButtonGetExclusiveClicked()
	{
		MenuManager.Instance.Present(delegate(AssistantPackShopMenu m)
		{
			m.Init(AssistantPackShopMenu.OpenState.Top);
		}, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
	}

	private void OnButtonHireClicked()
	{
		int cost = UnitsManager.Instance.GetCost(creature.UnitId);
		// When the player cannot afford the unit, this opens the currencies menu for the unit's
		// currency, with this card's menu passed along, instead of buying.
		if (cost > MoneyManager.Instance.CurrencyAmount(creature.BuyCondition.Currency))
		{
			SoundManager.Instance.ButtonTap();
			MenuManager.Instance.Present(delegate(CurrenciesMenu x)
			{
				x.Init(creature.BuyCondition.Currency);
			}, MenuManager.PresentMenuOptions.None, Menu);
			return;
		}
		UnitsManager.UnitBuyMethod method = UnitsManager.Instance.IGCToUBM(creature.BuyCondition.Currency);
		// Currency is removed only after the purchase is recorded; if recording fails, the method
		// throws without charging.
		if (UnitsManager.Instance.SetUnitBought(UnitId, claimed: true, method))
		{
			MoneyManager.Instance.RemoveCurrency(creature.BuyCondition.Currency, cost);
			if (UnitsManager.IsHumanPerson(UnitId))
			{
				// Only persons advance the buy-unit tutorial.
				TutorialStorage.Instance.UpdateTutorial("tutorialBuyUnit", 0);
			}
			// Refreshes first so the hired view is in place before the sound, icon blink and shake
			// play.
			Refresh();
			SoundManager.Instance.GainRankOrUnit();
			BlinkUnitIcon();
			new ShakeAnimation().Shake(base.transform, base.transform.localPosition);
			return;
		}
		throw new InvalidOperationException("Failed to buy unit for coins, unit: " + UnitId);
	}

	protected override void OnUpgradeAnimationCompleted()
	{
		base.OnUpgradeAnimationCompleted();
		// The upgrade is applied only after the animation finishes. Refresh then shows the new
		// level, and the menu is marked to sync when it hides.
		bool isHumanPerson = UnitsManager.IsHumanPerson(UnitId);
		if (isHumanPerson)
		{
			OnHumanUpgradeAnimationCompleted();
		}
		else
		{
			OnItemUpgradeAnimationCompleted();
		}
		Refresh();
		Menu.SetNeedSyncOnHide();
	}

	private void OnHumanUpgradeAnimationCompleted()
	{
		// Logs the level the unit is reaching, taken before Upgrade runs. For example, rank 3 is
		// logged as 4.
		int lvl = UnitUpgradeManager.Instance.GetRecord(UnitId).CurrentRank + 1;
		Analytics.Instance.LogEventUnitUpgraded(UnitId, lvl);
		// The cast requires the menu's reserved items to be a UnitReservedItems, otherwise it
		// throws InvalidCastException.
		UnitUpgradeManager.Instance.Upgrade(UnitId, (UnitReservedItems)Menu.ReservedItems);
	}

	private void OnItemUpgradeAnimationCompleted()
	{
		// Logs the item's new level (current + 1) before the upgrade is applied.
		int lvl = BattleItemUpgradeManager.Instance.GetCurrentLevel(UnitId) + 1;
		Analytics.Instance.LogEventUnitUpgraded(UnitId, lvl);
		BattleItemUpgradeManager.Instance.Upgrade(UnitId);
	}

	protected override bool CanInsertItemInSlot(int slotIndex, CollectableItem item)
	{
		// An item fits a slot only if it is effective for this creature and gives a nonzero value
		// for the slot's upgrade type; negative values also count.
		if (!item.IsEffectiveForUnit(creature))
		{
			return false;
		}
		UnitUpgradeManager.UpgradeType upgradeTypeForSlot = UnitUpgradeManager.GetUpgradeTypeForSlot(slotIndex, creature);
		int value = item.GetValue(upgradeTypeForSlot);
		return value != 0;
	}

	protected override void OnDisabledPutItemPanelPressed(int slotIndex, PutItemPanel panel)
	{
		CollectableItem item = panel.ItemObject.Item;
		// Explains the rejection: unsuitable for the unit, or missing the slot's stat, which is
		// named through its localized upgrade-type key.
		if (!item.IsEffectiveForUnit(creature))
		{
			WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.putitem.unsuitable"));
			return;
		}
		string format = LocalizationManager.Instance.Get("gui.menu.putitem.needItemWithParam");
		string paramName = LocalizationManager.Instance.Get("gui.menu.upgrade." + UnitUpgradeManager.GetUpgradeTypeForSlot(slotIndex, creature));
		WarningMessageManager.Instance.ShowMessage(string.Format(format, paramName));
	}

	protected override void OnActivated()
	{
		base.OnActivated();
		// A unit waiting to be claimed is claimed as soon as the card becomes active. This relies
		// on creature having been set by Refresh.
		if (UnitsManager.Instance.GetUnitUnlockInfo(creature).State == UnitsManager.UnitUnlockState.NeedClaim)
		{
			UnitsManager.Instance.ClaimUnit(UnitId);
		}
	}

	protected override string GetButtonInfoDescription()
	{
		return LocalizationManager.Instance.Get("unit.description." + UnitId);
	}

	protected override void CloseAllBalloonMessages()
	{
		// Also closes the abilities panel's balloons; the same method handles that panel's own
		// close requests.
		base.CloseAllBalloonMessages();
		unitAbilitiesPanel.CloseBalloons();
	}

	protected override void OnDestroy()
	{
		// MapController may already be gone during teardown, so the unsubscribe is skipped then.
		if (MapController.Instance != null)
		{
			MapController.Instance.UnitUpgradeBalloonController.StateChanged -= CheckBuyUnitTutorial;
		}
		base.OnDestroy();
	}
}
