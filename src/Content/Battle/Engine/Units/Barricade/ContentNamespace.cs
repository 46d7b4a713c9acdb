// The namespace Content, which BanditTruckBehaviour.cs and Targeter.cs name with a using directive. What
// BanditTruckBehaviour looked for there (Content.BattleState.Fight) is GameController.BattleStateEnum.InProgress,
// so the namespace is declared empty, which is all the using requires.
namespace Content
{
}
