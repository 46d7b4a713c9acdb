// Stand-in for the Google Play Games bridge (Google's player-account and sign-in service): not rebuilt, the player is never signed in, so there is no id token (see OfflineLeaderboard).
using System;

namespace Leaderboards
{
    internal class GooglePlayGames : OfflineLeaderboard
    {
        // now: the clock an id token's expiry is checked against; with nobody signed in no token is issued.
        public GooglePlayGames(Action<Action> invokeOnMainThread, Func<DateTime> now) : base(invokeOnMainThread)
        {
        }

        // The id token of the signed-in player while still valid, else empty.
        public string CachedLocalPlayerIdToken
        {
            get { return string.Empty; }
        }

        // Asks for a fresh id token of the signed-in player; answers null on the main thread, nobody being signed in.
        public void GetIdToken(Action<string> callback)
        {
            InvokeOnMainThread(() => callback(null));
        }
    }
}
