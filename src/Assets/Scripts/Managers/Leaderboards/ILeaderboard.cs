using System;

namespace Leaderboards
{
    // The platform's player account service (Game Center, Google Play Games, or a stub) as
    // LeaderboardService uses it.
    public abstract class ILeaderboard : IDisposable
    {
        public event Action AuthenticationChanged = delegate { };

        public abstract bool IsAuthenticated { get; }

        public abstract void Dispose();

        public abstract void AuthenticateWithUI(Action onCompleted);

        public abstract void AuthenticateWithoutUI();

        public abstract void Logout();

        protected void RaiseAuthenticationChanged()
        {
            AuthenticationChanged();
        }
    }
}
