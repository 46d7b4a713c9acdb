using System;

namespace UnityAds
{
	// The Unity Ads service as UnityAdsManager uses it: placements get ready, an ad is shown, it ends.
	public abstract class IUnityAds
	{
		// placementId
		public event Action<string> AdReady = delegate { };
		public event Action<string> AdStarted = delegate { };
		// placementId, whether the ad was watched to the end
		public event Action<string, bool> AdFinished = delegate { };
		public event Action<string> AdClicked = delegate { };

		public abstract bool IsSupported { get; }

		public abstract void Initialize(string gameId, bool testMode);

		public abstract bool IsReady(string placementId);

		public abstract void ShowAd(string placementId);

		protected void RaiseAdReady(string placementId)
		{
			AdReady(placementId);
		}

		protected void RaiseAdStarted(string placementId)
		{
			AdStarted(placementId);
		}

		protected void RaiseAdFinished(string placementId, bool shown)
		{
			AdFinished(placementId, shown);
		}

		protected void RaiseAdClicked(string placementId)
		{
			AdClicked(placementId);
		}
	}
}
