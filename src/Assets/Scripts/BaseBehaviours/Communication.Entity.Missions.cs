// The namespace Communication.Entity.Missions, which BarricadeBehaviour.cs (with Communication) names with a using directive. Nothing that file needs lives there
// (its other types are global), so the namespace is declared empty, which is all the using requires.
namespace Communication.Entity.Missions
{
}
