/*
 * Unlocks units earned through head parts: on load it reads a counter for each of four fixed units
 * from the server loader and remembers those above zero. After the Loaded event, each remembered
 * unit that resolves to a creature and is still locked is marked bought with the Heads method.
 * Saving writes nothing, and Init must run so the handler is attached.
 */
using System.Linq;
using System.Collections.Generic;
using ProtoModel;
using InventoryScreen;
using UnityEngine;

public class UnitsHeadPartsManager : SaveGame.ISaveable
{
    private List<CreatureTemplate.CreatureType> unitsWithCollectedParts;

    public UnitsHeadPartsManager()
    {
    }

    private static UnitsHeadPartsManager instance = new UnitsHeadPartsManager();

    public static UnitsHeadPartsManager Instance
    {
        get
        {
            return instance;
        }
    }

    public void Init()
    {
        SaveGame.SaveGameService.Instance.Loaded += OnSaveGameLoaded;
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        unitsWithCollectedParts = new List<CreatureTemplate.CreatureType>();
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        CreatureTemplate.CreatureType[] keyUnits =
        {
            CreatureTemplate.CreatureType.h_charlotte,
            CreatureTemplate.CreatureType.h_cheechmarin,
            CreatureTemplate.CreatureType.h_carlos,
            CreatureTemplate.CreatureType.h_cop
        };

        foreach (var creatureType in keyUnits)
        {
            var key = "UnitHeadParts." + creatureType;
            // A missing key loads as 0, so that unit is not added.
            var counter = loaderServer.LoadItem(key, 0);
            if (counter > 0)
                unitsWithCollectedParts.Add(creatureType);
        }
    }

    /// <summary>
    /// Skips null creatures and units already unlocked, so SetUnitBought only runs for locked ones.
    /// </summary>
    private void OnSaveGameLoaded()
    {
        foreach (var unit in unitsWithCollectedParts
            .Select(u => UnitsManager.Instance.GetCreature(u))
            .Where(c => c != null)
            .Where(c => UnitsManager.Instance.GetUnitUnlockInfo(c).IsLocked))
        {
            UnitsManager.Instance.SetUnitBought(unit.UnitId, false, UnitsManager.UnitBuyMethod.Heads);
        }
    }
}
