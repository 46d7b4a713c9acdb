// The namespace InventoryScreen, which UnitsHeadPartsManager.cs names with a using directive. Nothing that file needs lives there
// (its other types are global), so the namespace is declared empty, which is all the using requires.
namespace InventoryScreen
{
}
