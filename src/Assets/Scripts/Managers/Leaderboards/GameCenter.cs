// Stand-in for the Game Center bridge (Apple's player-account service): not rebuilt, the player is never signed in (see OfflineLeaderboard).
using System;

namespace Leaderboards
{
    internal class GameCenter : OfflineLeaderboard
    {
        public GameCenter(Action<Action> invokeOnMainThread) : base(invokeOnMainThread)
        {
        }
    }
}
