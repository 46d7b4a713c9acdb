using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button of the debug panel of the battle: spawns one more unit of its type on the zombies' side.
/// </summary>
public class DebugZombieHireBtn : MonoBehaviour
{
    [SerializeField]
    private Button button;

    [SerializeField]
    private TextV2 label;

    private CreatureTemplate.CreatureType unitType;
    private ZombieSpawner spawner;

    public void Init(CreatureTemplate.CreatureType unitType, ZombieSpawner spawner)
    {
        this.unitType = unitType;
        this.spawner = spawner;

        name = "Hire_" + unitType;
        label.text = unitType.ToString();
        button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        if (spawner != null)
        {
            spawner.SpawnOneUnit(unitType);
        }
    }

    private void OnDestroy()
    {
        button.onClick.RemoveListener(OnClick);
    }
}
