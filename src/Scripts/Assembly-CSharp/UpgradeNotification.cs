/*
 * Keeps the menu's notification badges in step with game state. While enabled, the component
 * subscribes to change events from many singletons, including shop, units, currencies, sets, rank,
 * bus, zombiepedia, items, activity and weekly events, plus leaderboard sign-in on Android.
 * OnDisable removes the same handlers. Most events lead to OnNotificationChanged, which re-reads
 * every flag and sets each badge's active state, while item changes refresh only the team badges.
 * A full refresh also runs on enable, so badges are right before any event arrives.
 */
using System;
using Leaderboards;
using UnityEngine;

public class UpgradeNotification : MonoBehaviour
{
    /// <summary>
    /// Badge objects assigned in the inspector; each one is shown or hidden only through SetActive.
    /// </summary>
    [SerializeField]
    private RectTransform teamNotificationIcon;

    [SerializeField]
    private RectTransform assistantPackNotification;

    [SerializeField]
    private RectTransform availableUnitUpgradeNotification;

    [SerializeField]
    private RectTransform carPartsNotification;

    [SerializeField]
    private RectTransform busUpgradeIcon;

    [SerializeField]
    private RectTransform zombiepediaNotification;

    [SerializeField]
    private RectTransform ktplayNotification;

    [SerializeField]
    private RectTransform weeklyEventNotification;

    [SerializeField]
    private RectTransform googlePlayNotification;

    private void OnEnable()
    {
        UpgradesAvailableController.Instance.CarsNotificationChanged += OnNotificationChanged;
        Shop.Instance.NotificationUpdated += OnNotificationChanged;
        UnitsManager.Instance.NewUnitCanBeHired += OnNewUnitCanBeHired;
        foreach (InGameCurrencies key in MoneyManager.AllCurrencies)
        {
            // CurrencyChanged holds one delegate per currency, and the handler is combined into
            // each of them.
            MoneyManager.Instance.CurrencyChanged[key] = (Action<int, int>)Delegate.Combine(MoneyManager.Instance.CurrencyChanged[key], new Action<int, int>(OnCoinsChanged));
        }
        SetManager.Instance.SetChanged += OnNotificationChanged;
        RankStorage.Instance.LevelGained += OnNotificationChanged;
        BusManager.Instance.BusUpgraded += OnNotificationChanged;
        ZombiepediaManager.Instance.NotVisitedUnitsChanged += OnNotificationChanged;
        ItemStorage.Instance.ItemChanged += OnItemAddedOrRemoved;
        UnitsManager.Instance.UnitCoinsCostChanged += OnNotificationChanged;
        KTPlayManager.Instance.ActivityNotificationChanged += OnNotificationChanged;
        WeeklyEventsManager.Instance.NotificationUpgraded += OnWeeklyEventNotificationUpgraded;
        // The same Android check guards the unsubscription in OnDisable, so the two stay paired.
        if (Utils.Platform.IsAndroid)
        {
            LeaderboardService.Instance.AuthenticationChanged += OnNotificationChanged;
        }
        // Sets the badges from current state at once instead of waiting for the first event.
        OnNotificationChanged();
    }

    private void OnDisable()
    {
        UpgradesAvailableController.Instance.CarsNotificationChanged -= OnNotificationChanged;
        Shop.Instance.NotificationUpdated -= OnNotificationChanged;
        UnitsManager.Instance.NewUnitCanBeHired -= OnNewUnitCanBeHired;
        foreach (InGameCurrencies key in MoneyManager.AllCurrencies)
        {
            // Delegate equality compares target and method, so a fresh delegate for OnCoinsChanged
            // removes the one added in OnEnable.
            MoneyManager.Instance.CurrencyChanged[key] = (Action<int, int>)Delegate.Remove(MoneyManager.Instance.CurrencyChanged[key], new Action<int, int>(OnCoinsChanged));
        }
        SetManager.Instance.SetChanged -= OnNotificationChanged;
        RankStorage.Instance.LevelGained -= OnNotificationChanged;
        BusManager.Instance.BusUpgraded -= OnNotificationChanged;
        ZombiepediaManager.Instance.NotVisitedUnitsChanged -= OnNotificationChanged;
        ItemStorage.Instance.ItemChanged -= OnItemAddedOrRemoved;
        UnitsManager.Instance.UnitCoinsCostChanged -= OnNotificationChanged;
        KTPlayManager.Instance.ActivityNotificationChanged -= OnNotificationChanged;
        WeeklyEventsManager.Instance.NotificationUpgraded -= OnWeeklyEventNotificationUpgraded;
        if (Utils.Platform.IsAndroid)
        {
            LeaderboardService.Instance.AuthenticationChanged -= OnNotificationChanged;
        }
    }

    private void OnWeeklyEventNotificationUpgraded()
    {
        OnNotificationChanged();
    }

    /// <summary>
    /// The unit type is ignored; any newly hireable unit triggers a full refresh.
    /// </summary>
    private void OnNewUnitCanBeHired(CreatureTemplate.CreatureType unitId)
    {
        OnNotificationChanged();
    }

    /// <summary>
    /// Both amounts are ignored; any currency change may change what can be afforded, so everything
    /// is re-read.
    /// </summary>
    private void OnCoinsChanged(int current, int delta)
    {
        OnNotificationChanged();
    }

    private void OnNotificationChanged()
    {
        bool needNotification = Shop.Instance.NeedNotification;
        bool needSetsNotification = SetManager.Instance.IsRequireNotification();
        bool isCarsNotificationActive = UpgradesAvailableController.Instance.IsCarsNotificationActive;
        bool upgradeAvailable = BusManager.Instance.UpgradeAvailable;
        bool haveNotVisitedUnits = ZombiepediaManager.Instance.HaveNotVisitedUnits;
        // The Google Play badge shows only on Android while the leaderboard is not signed in.
        bool flag = Utils.Platform.IsAndroid && !LeaderboardService.Instance.IsAuthenticated;
        UpdateTeamNotifications();
        assistantPackNotification.gameObject.SetActive(needNotification);
        // The sets badge lives on MenuManager's set-change button rather than among this
        // component's fields.
        RectTransform notification = MenuManager.Instance.SetChangeButton.Notification;
        notification.gameObject.SetActive(needSetsNotification);
        carPartsNotification.gameObject.SetActive(isCarsNotificationActive);
        // The bus icon gives way to the car parts badge: if both are true, only car parts shows.
        busUpgradeIcon.gameObject.SetActive(!isCarsNotificationActive && upgradeAvailable);
        zombiepediaNotification.gameObject.SetActive(haveNotVisitedUnits);
        ktplayNotification.gameObject.SetActive(KTPlayManager.Instance.NeedActivityNotification);
        googlePlayNotification.gameObject.SetActive(flag);
        weeklyEventNotification.gameObject.SetActive(WeeklyEventsManager.Instance.NeedShowNotification);
    }

    private void OnItemAddedOrRemoved()
    {
        UpdateTeamNotifications();
    }

    public void UpdateTeamNotifications()
    {
        bool canBuyAnyUnitForInGameCurrency = UnitsManager.Instance.CanBuyAnyUnitForInGameCurrency;
        bool canUpgradeAnyHumanUnit = UnitsManager.Instance.CanUpgradeAnyHumanUnit;
        availableUnitUpgradeNotification.gameObject.SetActive(canUpgradeAnyHumanUnit);
        // The upgrade badge takes priority, so the team icon shows only when a unit can be bought
        // but none can be upgraded.
        teamNotificationIcon.gameObject.SetActive(canBuyAnyUnitForInGameCurrency && !canUpgradeAnyHumanUnit);
    }
}
