/*
 * RateGame counts mission wins and reports when the player should be asked to rate the game.
 * NeedRate turns true after WinsToRate wins while DidRate is false. Each of the three answers logs
 * analytics, resets wins, raises Rated and resets the rate-game quest. Yes and No also set
 * DidRate, which stops further counting.
 */
using System;
using UnityEngine;

public class RateGame : SaveGame.ISaveable
{
    private const int WinsToRate = 10;

    private static RateGame instance = new RateGame();

    /// <summary>
    /// Counts wins since the last answer. Every answer resets it to 0.
    /// </summary>
    private int wins = 0;

    public RateGame()
    {
    }

    public event Action NeedRateChanged = () => { };
    public event Action Rated = () => { };

    public static RateGame Instance
    {
        get { return instance; }
    }

    public bool DidRate { get; private set; }

    public bool NeedRate
    {
        get { return !DidRate && wins >= WinsToRate; }
    }

    public void Init()
    {
        MissionsStorage.Instance.MissionWon += OnMissionWon;
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("RateGame.DidRate", DidRate);
        saverServer.SaveItem("RateGame.Wins", wins);
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        DidRate = loaderServer.LoadItem("RateGame.DidRate", false);

        // When the local loader's version differs from 14600, a stored DidRate is cleared and wins
        // restart at 0, so the prompt can return. Otherwise wins are read as saved.
        bool readNeeded = (loaderLocal.LoadedVersion != 14600);
        if (readNeeded) {
            if (DidRate) {
                DidRate = false;
                wins = 0;
            } else {
                wins = loaderServer.LoadItem("RateGame.Wins", 0);
            }
        }
        else {
            wins = loaderServer.LoadItem("RateGame.Wins", 0);
        }
    }

    private void OnMissionWon(int missionId, int stars, int oldStarsRecord, int newStarsRecord)
    {
        if (DidRate) {
            return;
        }

        bool needRateBefore = NeedRate;
        wins++;
        // Fires only when NeedRate changes from false to true, not on every later win.
        if (!needRateBefore && NeedRate) {
            NeedRateChanged();
        }
    }

    public void RateYes()
    {
        Analytics.Instance.LogEventRateGameStatus("yes");

        DidRate = true;
        wins = 0;

        Rated();

        SpecialQuestManager.Instance.RateGameQuest.ResetQuest();

        Application.OpenURL(PlatformConstants.WriteReviewAddress);
    }

    public void RateNo()
    {
        Analytics.Instance.LogEventRateGameStatus("no");

        DidRate = true;
        wins = 0;

        Rated();

        SpecialQuestManager.Instance.RateGameQuest.ResetQuest();

        string initText = LocalizationManager.Instance.Get("gui.menu.rate.conversationprefilltext");
        HelpShiftHandler.Instance.ShowConversationDialog(initText);
    }

    public void RateLater()
    {
        Analytics.Instance.LogEventRateGameStatus("later");

        // Leaves DidRate false, so the prompt comes back after another WinsToRate wins.
        wins = 0;

        Rated();

        SpecialQuestManager.Instance.RateGameQuest.ResetQuest();
    }
}
