// Stand-in for the editor's Game Center stub (Game Center player-account service): offline like the real one, the chosen stub player is never signed in (see OfflineLeaderboard).
using System;

namespace Leaderboards
{
    internal class GameCenterStub : OfflineLeaderboard
    {
        public GameCenterStub() : base(action => action())
        {
        }

        // Which stub player the debug menu chose to sign in as.
        public int StubPlayerIndex { get; set; }
    }
}
