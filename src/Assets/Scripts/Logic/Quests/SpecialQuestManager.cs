/*
 * Holds the one shared set of special quests and saves and loads them as a single saveable.
 * CleanupBeforeOnLoad disposes the current quests and builds fresh ones. It therefore has to run
 * before OnSave or OnLoad, which call into every quest without null checks. RestartMissionStamina
 * is created once by Init and is not touched by save, load or cleanup.
 */
using UnityEngine;
using System;

public class SpecialQuestManager : SaveGame.ISaveable
{
	/// <summary>
	/// Created when the class is first used; the private constructor stops other instances.
	/// </summary>
	private static SpecialQuestManager instance = new SpecialQuestManager();
	public static SpecialQuestManager Instance
	{
		get { return instance; }
	}
	private SpecialQuestManager()
	{
	}

	public CoinsVideoQuest CoinsVideo
	{
		get;
		private set;
	}

	public StaminaVideoQuest StaminaVideo
	{
		get;
		private set;
	}

	private CrashQuest crashQuest;
	public CrashQuest CrashQuest
	{
		get { return crashQuest; }
	}

	private SpecialQuest timeBoxesQuest;
	public SpecialQuest TimeBoxesQuest
	{
		get { return timeBoxesQuest; }
	}

	private SpecialQuest rateGameQuest;
	public SpecialQuest RateGameQuest
	{
		get { return rateGameQuest; }
	}

	public SkipTimeBoxCoinsVideoQuest SkipTimeBoxCoinsVideo
	{
		get;
		private set;
	}

	private SpecialQuest offersQuest;
	public SpecialQuest OffersQuest
	{
		get { return offersQuest; }
	}

	public RestartMissionStaminaVideoQuest RestartMissionStamina
	{
		get;
		private set;
	}

	public VictoryVideoQuest VictoryVideo
	{
		get;
		private set;
	}

	public CrossPromoQuest CrossPromoQuestDA
	{
		get;
		private set;
	}

	public void Init()
	{
		RestartMissionStamina = new RestartMissionStaminaVideoQuest();
	}

	void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		CoinsVideo.OnSave(saverLocal, saverServer);
		StaminaVideo.OnSave(saverLocal, saverServer);
		SkipTimeBoxCoinsVideo.OnSave(saverLocal, saverServer);
		VictoryVideo.OnSave(saverLocal, saverServer);
		CrossPromoQuestDA.OnSave(saverLocal, saverServer);

		crashQuest.OnSave(saverLocal, saverServer);
		// Plain special quests get their key prefix here, while the typed quests build their own.
		timeBoxesQuest.OnSave("Quest.TimeBoxes.", saverLocal, saverServer);
		rateGameQuest.OnSave("Quest.RateGame.", saverLocal, saverServer);
		offersQuest.OnSave("Quest.Offers.", saverLocal, saverServer);
	}

	void SaveGame.ISaveable.CleanupBeforeOnLoad()
	{
		// Disposing first removes the old quests' handlers from the singletons, so replaced
		// instances stop reacting to star, stamina, box and date events.
		if (CoinsVideo != null)
			CoinsVideo.Dispose();

		if (StaminaVideo != null)
			StaminaVideo.Dispose();

		if (SkipTimeBoxCoinsVideo != null)
			SkipTimeBoxCoinsVideo.Dispose();

		if (VictoryVideo != null)
			VictoryVideo.Dispose();

		if (CrossPromoQuestDA != null)
			CrossPromoQuestDA.Dispose();

		// Each quest gets its own key prefix, so their saved values do not overlap.
		CoinsVideo = new CoinsVideoQuest("Quest.Video.");
		StaminaVideo = new StaminaVideoQuest("Quest.staminaLow_Video.");
		SkipTimeBoxCoinsVideo = new SkipTimeBoxCoinsVideoQuest("Quest.TimeBoxCoinsVideo.");
		VictoryVideo = new VictoryVideoQuest("Quest.victoryVideo.");
		CrossPromoQuestDA = new CrossPromoQuest(CrossPromoQuest.PromoType.DownloadDA);

		crashQuest = new CrashQuest();
		timeBoxesQuest = new SpecialQuest();
		rateGameQuest = new SpecialQuest();
		offersQuest = new SpecialQuest(); 
	}

	void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		CoinsVideo.OnLoad(loaderLocal, loaderServer);
		StaminaVideo.OnLoad(loaderLocal, loaderServer);
		SkipTimeBoxCoinsVideo.OnLoad(loaderLocal, loaderServer);
		VictoryVideo.OnLoad(loaderLocal, loaderServer);
		CrossPromoQuestDA.OnLoad(loaderLocal, loaderServer);

		// After a crash reported on iOS or Android, the saved crash state is not read; the quest
		// is reset and made active instead.
		if (HockeyAppIOS.WasGameCrashed || HockeyAppAndroid.WasGameCrashed)
			crashQuest.ActivateNew();
		else
			crashQuest.OnLoad(loaderLocal, loaderServer);
		
		timeBoxesQuest.OnLoad("Quest.TimeBoxes.", loaderLocal, loaderServer);
		rateGameQuest.OnLoad("Quest.RateGame.", loaderLocal, loaderServer);
		offersQuest.OnLoad("Quest.Offers.", loaderLocal, loaderServer);
	}

	/// <summary>
	/// Only the stamina and coins video quests are mapped, and any other type throws
	/// InvalidOperationException.
	/// </summary>
	public VideoQuest GetVideoQuest(BaseQuestButton.QuestType questType)
	{
		switch (questType)
		{
			case BaseQuestButton.QuestType.StaminaVideo:
				return StaminaVideo;
			case BaseQuestButton.QuestType.CoinsVideo:
				return CoinsVideo;
			default:
				throw new InvalidOperationException(questType.ToString());
		}
	}
}
