/*
 * Reports every placement ready on Initialize and answers IsReady with true. ShowAd plays a
 * coroutine that raises started, waits three seconds, then raises finished with shown set to true.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnityAds
{
	internal class UnityAdsFake : IUnityAds
	{
		public UnityAdsFake()
		{
		}

		public override bool IsSupported { get { return true; } }

		public override void Initialize( string gameId, bool testMode )
		{
			for (int i = 0; i < (int)UnityAdsManager.PlacementId.count; i++)
			{
				RaiseAdReady( ((UnityAdsManager.PlacementId)i).ToString() );
			}
		}

		public override bool IsReady( string placementId )
		{
			return true;
		}

		public override void ShowAd( string placementId )
		{
			Game.Instance.StartCoroutine( CoPlayVideoAd( placementId ) );
		}

		private IEnumerator CoPlayVideoAd( string placementId )
		{
			RaiseAdStarted( placementId );
			// Realtime waiting keeps counting even when Time.timeScale is zero.
			yield return new UnityEngine.WaitForSecondsRealtime( 3 );
			RaiseAdFinished( placementId, true );
		}
	}
}
