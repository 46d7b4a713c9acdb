/*
 * One configured offer. The constructor reads unlockers, targets, discount and duration from keys
 * shaped offer_<id>_<name>, and subscribes to unlocker changes and newly hireable units. Each
 * event runs UpdateActiveCheckAll: it first checks expiry, then whether the relevant units are
 * available and whether every unlocker agrees. Starting a run creates a SaveInfo with the
 * activation time and concrete units; ending one marks it passed. ActiveChanged fires on every
 * flip, and the save must be loaded first, or the update methods throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SaveGame;
using UnityEngine;

public class Offer
{
    #region fields

	private readonly int id;

    #endregion

    #region events

    public event Action<Offer> ActiveChanged = (a) => {};

    #endregion


    #region classes

    /// <summary>
    /// Settings read once from config. CustomData holds each unlocker's per-offer settings, keyed
    /// by the unlocker instance and filled by LoadCustomOfferData.
    /// </summary>
    public class ConfigInfo
	{
        public ConfigInfo()
        {
            this.Unlockers = new List<OfferUnlocker>();
            this.Targets = new List<CoinsCreatureInfo>();
            this.CustomData = new Dictionary<OfferUnlocker, object>();
        }

		public List<OfferUnlocker> Unlockers { get; set; }
		public List<CoinsCreatureInfo> Targets { get; set; }
		public Dictionary<OfferUnlocker, object> CustomData { get; set; }
		public DiscountInfo Discount { get; set; }
		public TimeSpan Duration { get; set; }
	}

	/// <summary>
	/// State of one run. SelectedTemplates holds the concrete units picked at activation, with
	/// random targets already resolved, and LastPassedTime stays MinValue until the run passes.
	/// </summary>
	public class SaveInfo
	{
		public SaveInfo(int id, DateTime lastActivation)
		{
			this.Id = id;
			this.LastActivation = lastActivation;
			this.SelectedTemplates = new List<CreatureTemplate.CreatureType>();
			this.Passed = false;
			this.LastPassedTime = DateTime.MinValue;
		}

		public int Id { get; set; }
		public DateTime LastActivation { get; set; }
		public List<CreatureTemplate.CreatureType> SelectedTemplates { get; set; }
		public bool Passed { get; set; }
		public DateTime LastPassedTime { get; set; }
	}

    #endregion


    #region properties

	public ConfigInfo Config { get; private set; }
	public SaveInfo Save { get; private set; }
	public bool Active { get; private set; }
    public int Id { get { return this.id; } }

    #endregion

    public Offer(CommonReader reader, Dictionary<string, object> dict, int id,
			Dictionary<string, OfferUnlocker> unlockers, int defaultDiscount, TimeSpan defaultDuration)
    {
        this.id = id;
        this.Config = new ConfigInfo();

		// Comma-separated unlocker names with empty entries dropped. Each name must exist in the
		// supplied dictionary or the constructor throws.
		string[] unlockerStrings = GetConfigValue(reader, dict, id, "unlockers")
				.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
		foreach(var unl in unlockerStrings)
		{
			if(!unlockers.ContainsKey(unl))
				throw new Exception("Not found offer unlocker: " + unl + "; Offer: " + id);
			this.Config.Unlockers.Add(unlockers[unl]);
		}
		string[] targetStrings = GetConfigValue(reader, dict, id, "targets")
				.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
		foreach(var target in targetStrings)
		{
			this.Config.Targets.Add(new CoinsCreatureInfo(target));
		}
		// defaultDiscount is passed as the fallback value for this offer's discount.
		object discount = reader.GetValue(dict, "offer_" + id + "_discount", defaultDiscount, false);
		this.Config.Discount = new DiscountInfo(System.Convert.ToInt32(discount));

        // A missing duration uses defaultDuration; otherwise the number goes through
        // ParseConfigTime.
        var durationValue = reader.GetValue(dict, "offer_" + id + "_duration", null, false);
        if (durationValue == null)
            this.Config.Duration = defaultDuration;
        else
		    this.Config.Duration = OffersManager.ParseConfigTime(System.Convert.ToSingle(durationValue));

		// Each unlocker stores its data in this offer's CustomData here, which GetCustomData later
		// reads.
		foreach(var unl in this.Config.Unlockers)
		{
			unl.LoadCustomOfferData(reader, dict, id, this.Config.CustomData);
			unl.ExpectChanges += this.UnlockerChanged;
		}
		UnitsManager.Instance.NewUnitCanBeHired += this.OnNewUnitCanBeHired;

		this.Active = false; // unlocked offers update only when their monitored units activated.
    }

	#region one-time queries methods

	public void CleanSave()
	{
		this.Active = false;
		this.Save = null;
	}

	public void LoadSave(SaveInfo info)
	{
		this.Save = info;
	}

	#endregion

	#region checks and state updates

	private void OnNewUnitCanBeHired(CreatureTemplate.CreatureType unit)
	{
		this.UpdateActiveCheckAll();
	}

	private void UnlockerChanged(OfferUnlocker unlocker)
	{
		this.UpdateActiveCheckAll();
	}

	/// <summary>
	/// Removes the handlers the constructor added, so this offer stops reacting to unlocker and
	/// unit events.
	/// </summary>
	public void Unsubscribe()
	{
		foreach(var unl in this.Config.Unlockers)
		{
			unl.ExpectChanges -= this.UnlockerChanged;
		}
		UnitsManager.Instance.NewUnitCanBeHired -= this.OnNewUnitCanBeHired;
	}

	/// <summary>
	/// A non-null Save means a run has been recorded, whether running or passed.
	/// </summary>
	public bool HaveActivations()
	{
		return !(this.Save == null);
	}

	public bool IsPassed()
	{
		return this.HaveActivations() && this.Save.Passed;
	}

    public bool IsOfferInProgress()
    {
        return this.HaveActivations() && !this.Save.Passed;
    }

    /// <summary>
    /// Zero when no run is in progress. Example: activated at 10:00 with a 2 hour duration, at
    /// 11:30 this gives 30 minutes. Past the end it goes negative unless DenyDeactivationByTime is
    /// set, which returns zero instead.
    /// </summary>
    public TimeSpan GetRemainingTime()
    {
        if (!this.IsOfferInProgress())
            return TimeSpan.Zero;

        var currentDate = ConfigAndDateLoader.Instance.NTPBasedDate;
        var endTime = this.Save.LastActivation + this.Config.Duration;
        if (OffersManager.Instance.DenyDeactivationByTime && endTime < currentDate)
            return TimeSpan.Zero;

        return endTime - currentDate;
    }

	/// <summary>
	/// Returns true only when this call expired the offer. It does nothing when time-based
	/// deactivation is denied, when there is no run in progress, or when the offer is inactive.
	/// Example: with an end of 12:00 and a current time of exactly 12:00, endTime &gt; currentDate
	/// is false, so the offer expires and LastPassedTime is the end time rather than now.
	/// </summary>
	public bool UpdateActiveCheckDuration()
	{
        if (!SaveGameService.Instance.IsLoaded)
            throw new Exception("Game was not loaded before Offer.UpdateActiveCheckDuration(); Offer.id: " + this.id);
        if (OffersManager.Instance.DenyDeactivationByTime)
            return false;
		if(!this.HaveActivations() || this.IsPassed())
			return false;
		if(!this.Active)
			return false;
        bool lowerDuration = true;
		var currentDate = ConfigAndDateLoader.Instance.NTPBasedDate;
		var endTime = this.Save.LastActivation + this.Config.Duration;
		lowerDuration = endTime > currentDate;
		if(lowerDuration)
			return false;
		this.Active = false;
		this.Save.Passed = true;
        this.Save.LastPassedTime = endTime;
		this.ActiveChanged(this);
		return true;
	}

	public void UpdateActiveCheckAll()
	{
        if (!SaveGameService.Instance.IsLoaded)
            throw new Exception("Game was not loaded before Offer.UpdateActiveCheckAll(); Offer.id: " + this.id);

        // always check duration to prevent crashes when changing new ntp time
        if (this.UpdateActiveCheckDuration()) 
            return;

        bool lowerFlag = true;
		// With no run in progress, availability is judged from the configured targets; during a
		// run, only from the units already selected.
		bool poorBattleConditions = !this.HaveActivations() || this.IsPassed();
		if(poorBattleConditions)
		{
			lowerFlag = this.Config.Targets.Any(c => c.CanBuyOfferUnit());
		}
		else
		{
            var availableCreatures = OffersManager.Instance.GetUnitsAvailableForOffers();
            lowerFlag = availableCreatures.Any(u => this.Save.SelectedTemplates.Contains(u.UnitId));
		}

        // Every unlocker must agree; the loop stops at the first that refuses.
        if (lowerFlag)
        {
		    foreach(var unlocker in this.Config.Unlockers)
		    {
			    if(!unlocker.IsOfferUnlocked(this))
			    {
				    lowerFlag = false;
                    break;
			    }
		    }
        }

        // With no change, nothing is written and no event is raised.
        if(lowerFlag == this.Active)
			return;

		if(lowerFlag)
		{
            // A run still in progress is resumed with its original time and units, for example
            // when the offer becomes active again after loading. Only otherwise does a new run
            // start.
            if (!this.HaveActivations() || !this.IsOfferInProgress())
		    {
                this.Save = new SaveInfo(this.id, ConfigAndDateLoader.Instance.NTPBasedDate);
                foreach (var target in this.Config.Targets)
                {
                    // Each random target draws independently from the available units, so two
                    // random targets may pick the same unit.
                    this.Save.SelectedTemplates.Add(target.Get(OffersManager.Instance.GetUnitsAvailableForOffers()));
                }
                SpecialQuestManager.Instance.OffersQuest.ResetQuest();
            }
		}
		else
		{
			// Deactivation through this path marks the run passed at the current time.
			this.Save.Passed = true;
            this.Save.LastPassedTime = ConfigAndDateLoader.Instance.NTPBasedDate;
		}
		this.Active = lowerFlag;
		this.ActiveChanged(this);
	}

    #endregion


    public bool HaveUnlocker<T>()
    {
        return this.Config.Unlockers.Any(i => i is T);
    }

	/// <summary>
	/// True only while active and when at least one given unit is among the selected ones.
	/// </summary>
	public bool HaveAnyDiscount(IEnumerable<CreatureTemplate> availableUnits)
	{
		if(!this.Active)
			return false;
		return availableUnits.Any(u => this.Save.SelectedTemplates.Contains(u.UnitId));
	}

	/// <summary>
	/// Returns null when inactive or when the unit was not selected; otherwise the offer's single
	/// discount.
	/// </summary>
	public DiscountInfo GetDiscountInfo(CreatureTemplate.CreatureType unitType)
	{
		if(!this.Active)
			return null;
		if(!this.Save.SelectedTemplates.Contains(unitType))
			return null;
		return this.Config.Discount;
	}

	#region common util methods

	private string GetConfigValue(CommonReader reader, Dictionary<string, object> dict, int id, string key)
	{
		// Builds keys such as offer_3_targets and takes the value as a string.
		return reader.GetValue(dict, "offer_" + id + "_" + key).ToString();
	}

    #endregion
}
