/*
 * Decides when a cross-promotion entry belongs on the quests panel, and supplies its texts and
 * link. Star-total and stamina events raise NeedCheckForCreateButton so listeners can ask
 * IsNeedOnPanel. That method checks platform config, prior appearance, a snooze time set by
 * ShowLater, a star threshold and empty stamina. Each per-type lookup throws for any promo type
 * other than DownloadDA, and state is saved under a prefix built from the type.
 */
using System;
using UnityEngine;

public class CrossPromoQuest : SpecialQuest, IDisposable
{
	public enum PromoType
	{
		None = 0,
		DownloadDA = 1,
	}

	/// <summary>
	/// Both events start with an empty handler, so they can be raised without a null check.
	/// </summary>
	public event Action NeedCheckForCreateButton = () => {};
	public event Action HideFromPanel = () => {};

	private PromoType promoType;
	/// <summary>
	/// For DownloadDA the prefix is "Quest.CrossPromoQuest.DownloadDA.".
	/// </summary>
	private string GetPrefix()
	{
		return String.Format("Quest.CrossPromoQuest.{0}.", promoType);
	}
	private DateTime cooldownEnd;

	public CrossPromoQuest(PromoType promoType)
	{
		this.promoType = promoType;

		MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
		StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
	}

	public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		var prefix = GetPrefix();
		OnSave(prefix, saverLocal, saverServer);
		saverServer.SaveItem(prefix + "cooldownEnd", cooldownEnd);
	}

	public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		var prefix = GetPrefix();
		OnLoad(prefix, loaderLocal, loaderServer);
		// A missing key loads DateTime.MinValue, so no snooze is in effect.
		cooldownEnd = loaderServer.LoadItem(prefix + "cooldownEnd", DateTime.MinValue);
	}

	private TimeSpan GetCooldownTime()
	{
		switch (promoType)
		{
			case PromoType.DownloadDA:
				return WebConfigParams.Instance.CrossPromoDA_Cooldown;
			default:
				throw new Exception("CrossPromoQuest.GetCooldownTime() unexpected PromoType: " + promoType);
		}
	}

	private int GetStarsNeeded()
	{
		switch(promoType)
		{	
			case PromoType.DownloadDA:
				return WebConfigParams.Instance.CrossPromoDA_Stars;
			default:
				throw new Exception("CrossPromoQuest.GetStarsNeeded() unexpected PromoType: " + promoType);
		}
	}

	public void ShowLater()
	{
		cooldownEnd = ConfigAndDateLoader.Instance.NTPBasedDate + GetCooldownTime();
	}

	public void MenuShowed()
	{
		Analytics.Instance.LogEventCrossPromoShowed(promoType);
		HideFromPanel();
		ResetQuest();
	}

	public void OpenLink()
	{
		switch(promoType)
		{
			case PromoType.DownloadDA:
				// When the deep link can be opened it is used, and the link-open analytics event
				// is not logged. Otherwise the URL from PlatformConstants is opened.
				if (DeeplinksManager.Instance.CanOpenDeadahead)
				{
					DeeplinksManager.Instance.OpenDeadahead();
					return;
				}

				Analytics.Instance.LogEventOpenCrossPromoLink(promoType);
				string url = PlatformConstants.DownloadDA;
				Application.OpenURL(url);
				break;
			default:
				throw new Exception("CrossPromoQuest.OpenLink() unexpected PromoType: " + promoType);
		}
	}

	private bool IsEnoughStars(int stars)
	{
		return stars >= GetStarsNeeded();
	}

	void OnTotalEarnedStarsChanged(int oldTotalStars, int newTotalStars)
	{
		var needStarsBefore = IsEnoughStars(oldTotalStars);
		var needStarsNow = IsEnoughStars(newTotalStars);

		// Fires only when the total crosses the threshold upward: with 30 needed, 28 to 31 fires,
		// but 31 to 33 does not.
		if (!needStarsBefore && needStarsNow)
			NeedCheckForCreateButton();
	}

	void OnStaminaChanged(int staminaNow)
	{
		if (MapController.Instance == null)
				return;

		// Stamina reaching 0 prompts a check unless a battle is being loaded. With no map
		// controller, nothing is raised.
		if (staminaNow == 0 && !MapController.Instance.PreparingForBattleLoad)
			NeedCheckForCreateButton();
	}

	public bool IsNeedOnPanel()
	{
		if (this.promoType == PromoType.DownloadDA &&
			!PlatformConstants.HaveValue(PlatformConstants.Keys.DownloadDA))
		{
			return false;
		}

		// Once shown, the entry stays regardless of snooze, stars or stamina until ResetQuest
		// clears the flag.
		if (DidAppearOnQuestsPanel)
			return true;

		var now = ConfigAndDateLoader.Instance.NTPBasedDate;
		if (now < cooldownEnd)
			return false;

		var totalStars = MissionsStorage.Instance.GetTotalEarnedStars();
		if (!IsEnoughStars(totalStars))
			return false;
		
		switch(promoType)
		{	
			case PromoType.DownloadDA:
				if (StaminaManager.Instance.Stamina > 0)
					return false;
				break;
		}

		return true;
	}

	public string GetButtonText()
	{
		switch(promoType)
		{	
			case PromoType.DownloadDA:
				return GetTextDA("Button");
			default:
				throw new Exception("Undefined promoType for GetButtonText: " + promoType);
		}
	}

	public string GetDescription()
	{
		switch(promoType)
		{	
			case PromoType.DownloadDA:
				return GetTextDA("Descr");
			default:
				throw new Exception("Undefined promoType for GetDescription: " + promoType);
		}
	}

	public string GetTitle()
	{
		switch(promoType)
		{	
			case PromoType.DownloadDA:
				return GetTextDA("Title");
			default:
				throw new Exception("Undefined promoType for GetTitle: " + promoType);
		}
	}

	string GetTextDA(string type)
	{
		// Example: type "Title" with the deep link available reads key
		// gui.menu.crosspromo.DA.Title.Open.
		string openOrDownload = DeeplinksManager.Instance.CanOpenDeadahead ? ".Open" : ".Download";
		return LocalizationManager.Instance.Get("gui.menu.crosspromo.DA." + type + openOrDownload);
	}

	public void Dispose()
	{
		// Removes the handlers from the singletons so a discarded instance no longer raises
		// events.
		MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
		StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
	}
}
