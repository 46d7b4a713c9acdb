/*
 * Display-only slot showing a unit's button and its level, written as the localized prefix, a
 * space, then the level number.
 */
using UnityEngine;
using UnityEngine.UI;


public class BattleDeckMenuUnit : MonoBehaviour
{
    [SerializeField]
    private UnitButton unitButton;
    [SerializeField]
    private TextV2 levelText;

    private string levelTextPrefix = string.Empty;

    private void Awake()
    {
        // Disabling the Button makes the unit icon show data only and ignore clicks.
        unitButton.GetComponent<Button>().enabled = false;

        // The prefix is read once in Awake, before any Init call uses it.
        levelTextPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.battleDeckUnitLevelPrefix");
    }

    public void Init(CreatureTemplate.CreatureType creatureType, int level)
    {
        unitButton.Init(creatureType, UnitButton.ButtonType.Simple, UnitButton.BackgroundType.Light);

        levelText.text = string.Format("{0} {1}", levelTextPrefix, level);        
    }

}
