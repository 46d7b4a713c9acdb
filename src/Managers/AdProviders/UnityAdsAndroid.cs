// Stand-in for the Unity Ads Android SDK bridge (ad service): not rebuilt; it behaves as UnityAdsFake (every placement ready, an ad "plays" for a few simulated seconds and finishes as watched), its answers reaching the main thread through the given invoker.
using System;

namespace UnityAds
{
	internal class UnityAdsAndroid : UnityAdsFake
	{
		private readonly Action<Action> invokeOnMainThread;

		// invokeOnMainThread: how the SDK's answers reach the main thread (null when only IsSupported is asked).
		public UnityAdsAndroid(Action<Action> invokeOnMainThread)
		{
			this.invokeOnMainThread = invokeOnMainThread;
		}

		public override void Initialize(string gameId, bool testMode)
		{
			invokeOnMainThread(() => base.Initialize(gameId, testMode));
		}
	}
}
