/*
 * Card menu for one creature unit: it sets the shown unit and the list the player can swipe
 * through, then refreshes content through the base upgradeable menu. Unless swiping is denied, the
 * list holds units selected for battle, then available unselected units, then locked units that
 * can be hired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CardMenu : UpgradeableMenu<CreatureTemplate.CreatureType> {
    private List<CreatureTemplate.CreatureType> unavailableButViewableUnits;
    
    public CreatureTemplate.CreatureType UnitId {
        get { return EssenceId; }
    }

    public void SetUnit(CreatureTemplate.CreatureType unitId, bool denySwipe) {
        Debug.LogFormat("CardMenu SetUnit: {0}", unitId);
        EssenceId = unitId;
        var units1 = UnitsManager.Instance.UnitsSelectedForBattle;
        var units2 = UnitsManager.Instance.GetAvailableUnselectedUnits();
        // The list is created once and reused, being filled again on each call.
        if (unavailableButViewableUnits == null) {
            unavailableButViewableUnits = new List<CreatureTemplate.CreatureType>();
        }
        UnitsManager.Instance.GetLockedUnitsAvailableToHire(unavailableButViewableUnits);
        var units3 = unavailableButViewableUnits;
        
        ReservedItems = ItemStorage.Instance.UnitReservedItems;
        Essences.Clear();

        SwipeDeny = denySwipe;
        if (denySwipe) {
            Essences.Add(EssenceId);
        } else {
            Essences.AddRange(units1.Concat(units2).Concat(units3));
        }

        RefreshContent();
        InitContent();
    }
    
    public override void SaveState(
        out Action<CommonMenu> initializer, 
        out Action<CommonMenu> actionAfterPresent, 
        out bool stopSavingState)
    {
        // The lambda reads EssenceId and SwipeDeny from this instance when it runs, not when
        // SaveState is called, and applies them to the newly presented menu.
        initializer = menu => { ((CardMenu)menu).SetUnit(EssenceId, SwipeDeny); };
        actionAfterPresent = null;
        stopSavingState = true;
    }
}
