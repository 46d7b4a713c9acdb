/*
 * A fallback backend that never authenticates. UI authentication runs the callback straight away,
 * so callers are not left waiting.
 */
using System;

namespace Leaderboards
{
    internal class StubLeaderboard : ILeaderboard
    {
        public override bool IsAuthenticated
        {
            get { return false; }
        }

        public override void Dispose()
        {
        }

        public override void AuthenticateWithUI(Action onCompleted)
        {
            onCompleted();
        }

        public override void AuthenticateWithoutUI()
        {
        }

        public override void Logout()
        {
        }
    }
}
