// Stand-in base for the platform player-account services (Game Center, Google Play Games sign-in): the services are not rebuilt. The silent sign-in
// finds nobody; the sign-in the player asks for (its UI) signs in this machine's account (the setting GAME_PLAYER_ACCOUNT, else "Player"), which then
// gets an identity signature (no key: the weekly events server stand-in doesn't check it).
using System;
using UnityEngine;

namespace Leaderboards
{
    internal abstract class OfflineLeaderboard : ILeaderboard, IGameCenter
    {
        private readonly Action<Action> invokeOnMainThread;
        private string account;

        public event IGameCenter.IdentityVerificationSignatureGeneratedCallbackIos IdentityVerificationSignatureGeneratedIos = delegate { };

        // invokeOnMainThread: how the service's answers reach the main thread.
        protected OfflineLeaderboard(Action<Action> invokeOnMainThread)
        {
            this.invokeOnMainThread = invokeOnMainThread;
        }

        public override bool IsAuthenticated
        {
            get { return account != null; }
        }

        public bool HasLoginView
        {
            get { return false; }
        }

        public string LocalPlayerId
        {
            get { return account ?? string.Empty; }
        }

        public string LocalPlayerDisplayName
        {
            get { return account ?? string.Empty; }
        }

        public string LocalPlayerAlias
        {
            get { return account ?? string.Empty; }
        }

        public override void Dispose()
        {
        }

        public override void AuthenticateWithUI(Action onCompleted)
        {
            invokeOnMainThread(() =>
            {
                if (account == null)
                {
                    account = Environment.GetEnvironmentVariable("GAME_PLAYER_ACCOUNT") ?? "Player";
                    Debug.Log(GetType().Name + ".AuthenticateWithUI: signed in as " + account);
                    RaiseAuthenticationChanged();
                }
                onCompleted();
            });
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
            invokeOnMainThread(() => IdentityVerificationSignatureGeneratedIos(account != null, null, null, null, 0));
        }

        protected void InvokeOnMainThread(Action action)
        {
            invokeOnMainThread(action);
        }
    }
}
