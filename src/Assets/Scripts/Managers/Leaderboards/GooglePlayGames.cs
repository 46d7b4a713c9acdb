// Stand-in for the Google Play Games bridge (Google's player-account and sign-in service): not rebuilt, the player is signed in only as the test player of GAME_SIGNED_IN_PLAYER (see OfflineLeaderboard), whose id token is the stand-in's own (Cognito's stand-in links it to an identity).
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
            get { return IsAuthenticated ? "test-google-id-token:" + LocalPlayerId : string.Empty; }
        }

        // Asks for a fresh id token of the signed-in player; answers it (null when nobody is signed in) on the main thread.
        public void GetIdToken(Action<string> callback)
        {
            InvokeOnMainThread(() => callback(IsAuthenticated ? CachedLocalPlayerIdToken : null));
        }
    }
}
