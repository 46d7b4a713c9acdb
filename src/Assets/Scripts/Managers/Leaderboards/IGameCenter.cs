using System;

namespace Leaderboards
{
    // What a Game Center account adds to a leaderboard: the local player and the identity
    // verification signature that the backends (weekly events, Cognito login) check.
    public interface IGameCenter
    {
        delegate void IdentityVerificationSignatureGeneratedCallbackIos(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp);

        event Action AuthenticationChanged;

        event IdentityVerificationSignatureGeneratedCallbackIos IdentityVerificationSignatureGeneratedIos;

        bool IsAuthenticated { get; }

        bool HasLoginView { get; }

        string LocalPlayerId { get; }

        string LocalPlayerDisplayName { get; }

        string LocalPlayerAlias { get; }

        void AuthenticateWithUI(Action onCompleted);

        // Answers through IdentityVerificationSignatureGeneratedIos.
        void GenerateIdentityVerificationSignature();
    }
}
