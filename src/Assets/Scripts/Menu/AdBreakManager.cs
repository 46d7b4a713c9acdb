/*
 * Decides whether an ad break may be shown after a mission victory and signals when that break is
 * over. Init must run once to subscribe to ad completion, config loading and mission-won events.
 * Those handlers fill in the cooldown, the previous star record and the last show time that
 * CanShowAd checks. ShowAd raises AdFinished either when the VictoryBreak ad finishes or at once
 * when no ad is shown, so listeners get a signal in both cases.
 */
using System;
using Billing;
using UnityEngine;

public class AdBreakManager
{
    private static AdBreakManager instance = new AdBreakManager();
    public static AdBreakManager Instance{get{return instance;}}

    public event Action AdFinished = delegate {};

    /// <summary>
    /// MinValue makes the first cooldown check pass, because the time elapsed since then is huge.
    /// </summary>
    private DateTime lastShowTime = DateTime.MinValue;
    /// <summary>
    /// Stays zero until the config loads, so no cooldown applies before OnConfigLoaded.
    /// </summary>
    private TimeSpan cooldown;
    /// <summary>
    /// Holds the won mission's star record from before that win. It stays 0 until a mission is won.
    /// </summary>
    private int prevWonMissionStarsRecord;
    private AdManager.Zone zone = AdManager.Zone.VictoryBreak;

    /// <summary>
    /// Runs the checks in order, and the first failure returns false. They are: enough total stars,
    /// last mission won, a 3-star record on that mission beforehand, no in-app purchase, cooldown
    /// elapsed, and an ad available.
    /// </summary>
    public bool CanShowAd
    {
        get
        {
            if (NotEnoughStars())
            {
                return false;
            }

            if (MissionsStorage.Instance.LastMissionResult != MissionsStorage.MissionResult.Win)
            {
                Debug.Log("AdBreakManager, did not win mission");
                return false;
            }

            if (prevWonMissionStarsRecord != 3)
            {
                Debug.LogFormat("AdBreakManager, did not have 3 stars on mission before winning mission");
                return false;
            }

            if (StoreService.Instance.BoughtIAPCount > 0)
            {
                Debug.Log("AdBreakManager, has bought any IAP");
                return false;
            }

            // Duration compares the absolute span, so a last show time in the future still counts
            // by its size. Example: with a 10 min cooldown and a show 4 min ago, the check logs 6
            // min remaining and returns false.
            var passed = DateTime.UtcNow - lastShowTime;
            if (passed.Duration() < cooldown)
            {
                Debug.LogFormat("AdBreakManager, on cooldown, passed {0} < cooldown {1}, remaining {2}", passed, cooldown, cooldown - passed);
                return false;
            }

            if (!AdManager.Instance.IsAdAvailable(AdManager.Zone.VictoryBreak))
            {
                Debug.Log("AdBreakManager, zone is unavailable");
                return false;
            }

            return true;
        }
    }

    public void Init()
    {
        AdManager.Instance.AdFinished += OnVideoFinished;
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
        MissionsStorage.Instance.MissionWon += OnMissionWon;
    }

    private void OnConfigLoaded()
    {
        cooldown = WebConfigParams.Instance.AdVictoryBreakCooldownMinutes;
    }

    /// <summary>
    /// Ads from other zones are ignored. Only a VictoryBreak finish starts the cooldown and raises
    /// AdFinished.
    /// </summary>
    private void OnVideoFinished(AdManager.Zone zone)
    {
        if (zone != this.zone)
        {
            return;
        }

        lastShowTime = DateTime.UtcNow;        
        AdFinished();
    }

    private void OnMissionWon(
        int missionId,
        int stars,
        int oldStarsRecord,
        int newStarsRecord)
    {
        // Only the old record is kept. Replaying a mission already at 3 stars stores 3 and allows
        // a break; a mission previously at 2 stars stores 2 and blocks it.
        prevWonMissionStarsRecord = oldStarsRecord;
    }

    private bool NotEnoughStars()
    {
        var stars = MissionsStorage.Instance.GetTotalEarnedStars();
        var cnt = WebConfigParams.Instance.VideoUnlockStars;
        if (stars < cnt)
        {
            Debug.LogFormat("AdBreakManager, need more stars, hasStars {0} < needStars {1}", stars, cnt);
            return true;
        }
        
        return false;
    }

    public void ShowAd()
    {
        // If CanShowAd fails, ShowAd is never called because of the short circuit. If either the
        // check or the launch fails, AdFinished fires at once; on success it fires later from
        // OnVideoFinished.
        if (!CanShowAd || !AdManager.Instance.ShowAd(zone))
        {
            AdFinished();
        }
    }
}
