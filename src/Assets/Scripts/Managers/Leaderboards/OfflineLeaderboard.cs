// Stand-in base for the platform player-account services (Game Center, Google Play Games sign-in): the services are not rebuilt, so the player is not signed in: a sign-in attempt fails as offline and no identity signature is given; only the setting GAME_SIGNED_IN_PLAYER (a test player's id) makes a sign-in succeed as that player, who then gets an identity signature (no key: the weekly events server stand-in does not check it).
using System;
using UnityEngine;

namespace Leaderboards
{
    internal abstract class OfflineLeaderboard : ILeaderboard, IGameCenter
    {
        private readonly Action<Action> invokeOnMainThread;

        public event IGameCenter.IdentityVerificationSignatureGeneratedCallbackIos IdentityVerificationSignatureGeneratedIos = delegate { };

        // invokeOnMainThread: how the service's answers reach the main thread.
        protected OfflineLeaderboard(Action<Action> invokeOnMainThread)
        {
            this.invokeOnMainThread = invokeOnMainThread;
        }

        // The test player the setting names, or null: nobody can sign in.
        private static readonly string testPlayer = Environment.GetEnvironmentVariable("GAME_SIGNED_IN_PLAYER");

        private bool isSignedIn;

        public override bool IsAuthenticated
        {
            get { return isSignedIn; }
        }

        public bool HasLoginView
        {
            get { return false; }
        }

        public string LocalPlayerId
        {
            get { return isSignedIn ? testPlayer : string.Empty; }
        }

        public string LocalPlayerDisplayName
        {
            get { return LocalPlayerId; }
        }

        public string LocalPlayerAlias
        {
            get { return LocalPlayerId; }
        }

        public override void Dispose()
        {
        }

        public override void AuthenticateWithUI(Action onCompleted)
        {
            SignIn("AuthenticateWithUI");
            invokeOnMainThread(onCompleted);
        }

        public override void AuthenticateWithoutUI()
        {
            SignIn("AuthenticateWithoutUI");
        }

        private void SignIn(string how)
        {
            if (string.IsNullOrEmpty(testPlayer))
            {
                Debug.Log(GetType().Name + "." + how + ": sign-in service not reachable (offline), not signed in");
                return;
            }
            Debug.Log(GetType().Name + "." + how + ": signed in as test player " + testPlayer);
            invokeOnMainThread(() =>
            {
                if (!isSignedIn)
                {
                    isSignedIn = true;
                    RaiseAuthenticationChanged();
                }
            });
        }

        public override void Logout()
        {
            if (isSignedIn)
            {
                isSignedIn = false;
                RaiseAuthenticationChanged();
            }
        }

        public void GenerateIdentityVerificationSignature()
        {
            invokeOnMainThread(() => IdentityVerificationSignatureGeneratedIos(isSignedIn, null, null, null, 0));
        }

        protected void InvokeOnMainThread(Action action)
        {
            invokeOnMainThread(action);
        }
    }
}
