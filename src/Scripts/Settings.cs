/*
 * Keeps the player's name, which is saved through the server saver, and a LocalSaveData object of
 * settings kept only on the device. The first call to LocalSave, Init or OnLoad creates
 * LocalSaveData, and its constructor at once reads its values from SaveGameService's local loader.
 * OnSave writes both parts. Developer flags are read from and written to storage only outside
 * production; in production they take fixed values.
 */
using UnityEngine;
using System;
using SaveGame;

/// <summary>
/// Everything that player can edit in settings or some accidental gui setings.
/// </summary>
public class Settings : ISaveable
{
    /// <summary>
    /// OnLoad sets this field directly, so loading does not raise PlayerNameChanged; only the
    /// property setter raises it.
    /// </summary>
    private string playerName;
    private LocalSaveData localSave;

    #region initialization
    private Settings()
    { }
    #endregion

    #region Events
    public event Action<string> PlayerNameChanged = delegate {};
    #endregion

    #region Properties
    public LocalSaveData LocalSave
    {
        // Reading this property creates the local data on first access.
        get { return LoadLocalSave(); }
    }

    public string PlayerName
    {
        get 
        {
            return playerName;
        }
        set
        {
            // The event fires even when the new name equals the old one.
            playerName = value;
            PlayerNameChanged(value);
        }
    }
    #endregion

    public void Init()
    {
        LoadLocalSave();
    }

    #region SaveGame.ISaveable implementation
    void ISaveable.CleanupBeforeOnLoad()
    {
    }


    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        LoadLocalSave();

        // When the server save has no name, a localized standard name is used.
        playerName = loaderServer.LoadItem("Settings.PlayerName", LocalizationManager.Instance.Get("gui.player.standardName"));
    }

    /// <summary>
    /// Only the first call builds the object. Later calls, including OnLoad, reuse it and do not
    /// read the local save again.
    /// </summary>
    private LocalSaveData LoadLocalSave()
    {
        if (localSave == null)
        {        
            // This is Settings creation point, so load local saved data since it doesn't depend on other objects
            localSave = new LocalSaveData();
        }
        return localSave;
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Going through the property makes sure the local data exists before it is saved.
        LocalSave.OnSave(saverLocal);
        
        saverServer.SaveItem("Settings.PlayerName", playerName);
    }
    #endregion

    /// <summary>
    /// The constructor does no work, so nothing is loaded until Init, OnLoad or the first read of
    /// LocalSave.
    /// </summary>
    public static readonly Settings Instance = new Settings();

    public class LocalSaveData
    {
        /// <summary>
        /// SaveGameService.Instance must be ready when the first instance is created, because
        /// loading happens right here.
        /// </summary>
        public LocalSaveData()
        {
            OnLoad(SaveGameService.Instance.LocalLoader);
        }

        #region simulation settings

        public bool DebugSimulation { get; set; }
        public bool IsSavingDisabled { get; set; }
        public bool IsAnalyticsDisabled { get; set; }

        public int FailIAPValidationCounter { get; set; }
        #endregion

        public bool UseProductionConfig { get; set; }

        public string FailedIAPID { get; set; }

        public bool IsMissionPasserOn { get; set; }

        public bool IsTimeFromDeviceOn { get; set; }

        public bool IsSoundOn { get; set; }

        public bool IsMusicOn { get; set; }

        public bool IsTipsEnabled { get; set; }

        public bool IsNotificationsEnabled { get; set; }

        public bool IsSyncOn { get; set; }
        
        public int LastDebugTabIndex { get; set; }

        public bool IsDebugVideoZoneOn { get; set; }

        public int CheatStarsDelta { get; set; }

        public bool IsDebugEffectsOn { get; set; }

        public int LastDebugMissionToStartId { get; set; }

        /// <summary>
        /// In production each dev flag gets a fixed value and any stored value is ignored:
        /// UseProductionConfig is forced true, and both index fields become -1. Outside production,
        /// DebugSimulation and IsDebugVideoZoneOn default to true when no entry exists.
        /// </summary>
        public void OnLoad(ILoader loaderLocal)
        {
			// Dev flags are not load in release
			DebugSimulation = Game.IsProduction ? false : loaderLocal.LoadItem("Settings.DebugSimulation", true);
			IsSavingDisabled = Game.IsProduction ? false : loaderLocal.LoadItem("Settings.IsSavingDisabled", false);
			IsAnalyticsDisabled = Game.IsProduction ? false : loaderLocal.LoadItem("Settings.IsAnalyticsDisabled", false);
			FailIAPValidationCounter = Game.IsProduction ? 0 : loaderLocal.LoadItem("Settings.FailIAPValidationCounter", 0);
			UseProductionConfig = Game.IsProduction ? true : loaderLocal.LoadItem("Settings.UseProductionConfig", false);
			FailedIAPID = Game.IsProduction ? string.Empty : loaderLocal.LoadItem("Settings.FailedIAPID", string.Empty);
			IsMissionPasserOn = Game.IsProduction ? false : loaderLocal.LoadItem("Settings.IsMissionPasserOn", false);
			IsTimeFromDeviceOn = Game.IsProduction ? false : loaderLocal.LoadItem("Settings.IsTimeFromDeviceOn", false);
			LastDebugTabIndex = Game.IsProduction ? -1 : loaderLocal.LoadItem("Settings.LastDebugTabIndex", 0);
			IsDebugVideoZoneOn = Game.IsProduction ? false : loaderLocal.LoadItem("Settings.IsDebugVideoZoneOn", true);
			CheatStarsDelta = Game.IsProduction ? 0 : loaderLocal.LoadItem("Settings.CheatStarsDelta", 0);
			IsDebugEffectsOn = Game.IsProduction ? false : loaderLocal.LoadItem("Settings.IsDebugEffectsOn", false);
			LastDebugMissionToStartId  = Game.IsProduction ? -1 : loaderLocal.LoadItem("Settings.LastDebugMissionToStartId", 0);

			// User settings
			IsSoundOn = loaderLocal.LoadItem("Settings.IsSoundOn", true);
			IsMusicOn = loaderLocal.LoadItem("Settings.IsMusicOn", true);
            IsTipsEnabled = loaderLocal.LoadItem("Settings.IsTipsEnabled", true);
            IsNotificationsEnabled = loaderLocal.LoadItem("Settings.IsNotificationsEnabled", true);
			IsSyncOn = loaderLocal.LoadItem("Settings.IsSyncOn", true);
        }

        public void OnSave(ISaver saverLocal)
        {
            // Dev flags are not save in release
            if (!Game.IsProduction)
            {
                saverLocal.SaveItem("Settings.DebugSimulation", DebugSimulation);
                saverLocal.SaveItem("Settings.IsSavingDisabled", IsSavingDisabled);
                saverLocal.SaveItem("Settings.IsAnalyticsDisabled", IsAnalyticsDisabled);
                saverLocal.SaveItem("Settings.FailIAPValidationCounter", FailIAPValidationCounter);
                saverLocal.SaveItem("Settings.UseProductionConfig", UseProductionConfig);
                saverLocal.SaveItem("Settings.FailedIAPID", FailedIAPID);
                saverLocal.SaveItem("Settings.IsMissionPasserOn", IsMissionPasserOn);
                saverLocal.SaveItem("Settings.IsTimeFromDeviceOn", IsTimeFromDeviceOn);
                saverLocal.SaveItem("Settings.LastDebugTabIndex", LastDebugTabIndex);
                saverLocal.SaveItem("Settings.IsDebugVideoZoneOn", IsDebugVideoZoneOn);
                saverLocal.SaveItem("Settings.CheatStarsDelta", CheatStarsDelta);
                saverLocal.SaveItem("Settings.IsDebugEffectsOn", IsDebugEffectsOn);
                saverLocal.SaveItem("Settings.LastDebugMissionToStartId", LastDebugMissionToStartId);
            }
				
			// User settings
            saverLocal.SaveItem("Settings.IsSoundOn", IsSoundOn);
            saverLocal.SaveItem("Settings.IsMusicOn", IsMusicOn);
            saverLocal.SaveItem("Settings.IsTipsEnabled", IsTipsEnabled);
            saverLocal.SaveItem("Settings.IsNotificationsEnabled", IsNotificationsEnabled);
            saverLocal.SaveItem("Settings.IsSyncOn", IsSyncOn);
        }
    }

}
