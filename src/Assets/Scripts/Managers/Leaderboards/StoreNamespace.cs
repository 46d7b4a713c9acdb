// The namespace Store, which LeaderboardService.cs names with a using directive. The platform account
// services it creates (GameCenter, GameCenterStub, GooglePlayGames) may live there; nothing else does, so the
// namespace is declared here, empty, which is all the using requires.
namespace Store
{
}
