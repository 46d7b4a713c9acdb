/*
 * Counts ZombieBehaviour kills reported by Events.UnitKilled and shows the running total. Other
 * unit kinds are ignored. When the battle ends, the kill handler is removed so the total stops
 * changing while ZombiesKilled can still be read.
 */
using UnityEngine;

public class EventZombiesCounter : MonoBehaviour
{
    [SerializeField]
    private TextV2 zombiesCounterText;

    private int zombiesKilled;

    public int ZombiesKilled
    {
        get
        {
            return zombiesKilled;
        }
    }

    private void Awake()
    {
        Events.Instance.UnitKilled += OnUnitKilled;
        GameController.Instance.BattleEnded += OnBattleEnded;
    }

    private void OnBattleEnded()
    {
        Events.Instance.UnitKilled -= OnUnitKilled;
    }

    private void OnUnitKilled(CommonUnitBehaviour behaviour)
    {
        if (behaviour is ZombieBehaviour)
        {
            zombiesKilled++;
            zombiesCounterText.text = zombiesKilled.ToString();
        }
    }

    private void OnDestroy()
    {
        // This reuses the battle-end cleanup to drop the kill handler even if the battle never
        // ended. Removing a handler that is not attached does nothing to a C# event.
        OnBattleEnded();
        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
    }
}
