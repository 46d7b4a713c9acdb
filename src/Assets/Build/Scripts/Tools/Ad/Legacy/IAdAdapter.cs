/*
 * Ad provider contract: shows ads by zone and raises events for availability, start, reward earned
 * and finish.
 */
using System;

public interface IAdAdapter
{
    event Action<IAdAdapter, bool, AdManager.Zone> AdAvailabilityChanged;
    event Action<AdManager.Zone> AdStarted;
    event Action<AdManager.Zone> RewardEarned;
    event Action<AdManager.Zone> AdFinished;

    void Init();
    void OnConfigLoaded();
    void ShowAd(AdManager.Zone zone);
}
