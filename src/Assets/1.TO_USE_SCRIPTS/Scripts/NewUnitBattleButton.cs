using UnityEngine;

/// <summary>
/// Button of the battle's HUD that shows up for a unit met for the first time (GameController.NewUnitBattleButton).
/// </summary>
public class NewUnitBattleButton : MonoBehaviour
{
}
