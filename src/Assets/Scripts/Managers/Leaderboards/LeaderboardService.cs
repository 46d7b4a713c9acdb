/*
 * A singleton that picks one ILeaderboard backend by platform in Init and passes authentication
 * calls to it. It re-raises the backend's AuthenticationChanged event as its own. Game Center
 * player details fall back to empty or false for other backends. Members that use the backend need
 * Init to have run first. On application quit, Dispose unsubscribes from the backend and releases
 * it.
 */
using System;
using Store;
using UnityEngine;

namespace Leaderboards
{
    internal class LeaderboardService
    {
        private ILeaderboard leaderboard;

        /// <summary>
        /// The empty delegate means the event can be raised without a null check.
        /// </summary>
        public event Action AuthenticationChanged = delegate { };

        private static LeaderboardService instance = new LeaderboardService();

        public static LeaderboardService Instance
        {
            get { return instance; }
        }

        private bool IOSAndNotEditor
        {
            // This returns false every time, so Init never takes the GameCenter branch.
            get { return false; }
        }

        public ILeaderboard Leaderboard
        {
            get { return leaderboard; }
        }

        public bool IsGameCenter
        {
            get { return leaderboard is IGameCenter; }
        }

        public bool IsAuthenticated
        {
            get { return leaderboard.IsAuthenticated; }
        }

        public string GameCenterPlayerId
        {
            get
            {
                string r = null;
                if (IsGameCenter)
                {
                    r = ((IGameCenter) leaderboard).LocalPlayerId;
                }
                // A null from the backend becomes an empty string, just as for non-Game Center
                // backends.
                if (r == null)
                    r = string.Empty;
                return r;
            }
        }

        public string GameCenterPlayerName
        {
            get
            {
                string r = null;
                if (IsGameCenter)
                {
                    r = ((IGameCenter) leaderboard).LocalPlayerDisplayName;
                }
                if (r == null)
                    r = string.Empty;
                return r;
            }
        }

        public string GameCenterPlayerAlias
        {
            get
            {
                // Non-Game Center backends give an empty alias; a Game Center alias is passed on
                // unchanged.
                string r = string.Empty;
                if (IsGameCenter)
                {
                    r = ((IGameCenter) leaderboard).LocalPlayerAlias;
                }
                return r;
            }
        }

        public bool GameCenterHasLoginView
        {
            get
            {
                bool r = false;
                if (IsGameCenter)
                {
                    r = ((IGameCenter)leaderboard).HasLoginView;
                }
                return r;
            }
        }

        public void Init()
        {
            // Repeat calls do nothing while a backend exists; after Dispose, a new one would be
            // created.
            if (leaderboard != null)
                return;

            if (IOSAndNotEditor)
            {
                leaderboard = new GameCenter(MainThreadQueue.Instance.BeginInvokeOnMainThread);
            }
            else if (Utils.Platform.IsAndroid)
            {
                leaderboard = new GooglePlayGames(
                    MainThreadQueue.Instance.BeginInvokeOnMainThread,
                    () => ConfigAndDateLoader.Instance.NTPBasedDateNotPausable);
            }
            else if (Utils.Platform.IsWindows)
            {
                leaderboard = new GameCenterStub();
            }
            else
            {
                leaderboard = new StubLeaderboard();
            }

            // The checker reads IsAuthenticated, so it must run after the backend is assigned.
            // Running it before AuthenticateWithoutUI means the checker also watches that first
            // attempt.
            AuthenticationChecker.Init();

            leaderboard.AuthenticationChanged += OnAuthenticationChanged;
            AuthenticateWithoutUI();

            Game.Instance.ApplicationQuitting += Dispose;
        }

        private void Dispose()
        {
            if (leaderboard != null)
            {
                leaderboard.AuthenticationChanged -= OnAuthenticationChanged;
                leaderboard.Dispose();
                // Setting the field to null makes a second Dispose do nothing.
                leaderboard = null;
            }
        }

        public void AuthenticateWithoutUI()
        {
            leaderboard.AuthenticateWithoutUI();
        }

        public void AuthenticateWithUI(Action onCompleted)
        {
            leaderboard.AuthenticateWithUI(onCompleted);
        }

        public void Logout()
        {
            leaderboard.Logout();
        }

        private void OnAuthenticationChanged()
        {
            AuthenticationChanged();
        }
    }
}
