// Stand-in base for the platform player-account services (Game Center, Google Play Games sign-in): the services are not rebuilt, so the player is never signed in: a sign-in attempt fails as offline and no identity signature is given.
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

        public override bool IsAuthenticated
        {
            get { return false; }
        }

        public bool HasLoginView
        {
            get { return false; }
        }

        public string LocalPlayerId
        {
            get { return string.Empty; }
        }

        public string LocalPlayerDisplayName
        {
            get { return string.Empty; }
        }

        public string LocalPlayerAlias
        {
            get { return string.Empty; }
        }

        public override void Dispose()
        {
        }

        public override void AuthenticateWithUI(Action onCompleted)
        {
            Debug.Log(GetType().Name + ".AuthenticateWithUI: sign-in service not reachable (offline), not signed in");
            invokeOnMainThread(onCompleted);
        }

        public override void AuthenticateWithoutUI()
        {
            Debug.Log(GetType().Name + ".AuthenticateWithoutUI: sign-in service not reachable (offline), not signed in");
        }

        public override void Logout()
        {
        }

        public void GenerateIdentityVerificationSignature()
        {
            invokeOnMainThread(() => IdentityVerificationSignatureGeneratedIos(false, null, null, null, 0));
        }

        protected void InvokeOnMainThread(Action action)
        {
            invokeOnMainThread(action);
        }
    }
}
