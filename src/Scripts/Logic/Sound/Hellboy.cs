// The namespace Hellboy, which SoundManager.cs names with a using directive. What that file looked for there
// (BattleUnitType.Soldier) is the global UnitType.Human, so the namespace is declared empty, which is all
// the using requires.
namespace Hellboy
{
}
