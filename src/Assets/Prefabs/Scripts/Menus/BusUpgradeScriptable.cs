/*
 * Asset that supplies the bus upgrade menu with slot button prefabs, empty-slot sprites and a
 * shield panel prefab. It also looks up slots on the model of the bus that BusManager reports as
 * current. Slot lookups go through busStorage on every call, so they follow changes of the current
 * bus.
 */
using System.Collections.Generic;
using UnityEngine;

public class BusUpgradeScriptable: CommonBundleScriptableMenu {
    [SerializeField] private BusSlotButton slotBtnWithEmptyState;
    [SerializeField] private BusSlotButton slotBtnNoEmptyState;
    [SerializeField] private SpriteHolder emptyButtonsSprites;
    [SerializeField] private BusStorage busStorage;
    [SerializeField] private BusSlotButtonShieldPanel shieldPanel;
    
    public CarPartSlot GetSlot(int slotId) {
        BusModel model = busStorage.GetModel(BusManager.Instance.CurrentBus);
        return model.SlotStorage.GetSlot(slotId);
    }

    public List<CarPartSlot> GetAllSlots() {
        BusModel model = busStorage.GetModel(BusManager.Instance.CurrentBus);
        return model.SlotStorage.Slots;
    } 
    
    public BusSlotButtonShieldPanel CreateShieldPanel(Transform parent) {
        var panel = Instantiate(shieldPanel);
        panel.transform.SetParent(parent, false);
        ((RectTransform)panel.transform).SetAnchoredPosY(7);
        return panel;
    }

    /// <summary>
    /// Paint and Wheel have no empty sprite and get null, matching the prefab without an empty
    /// state in GetButtonPrefab. Other types look up "BusSlot" plus the enum name, with "_Tap"
    /// appended for the tapped variant; for example, a type T with tap true gives BusSlotT_Tap.
    /// </summary>
    public Sprite GetEmptyButtonSprite(BusSlotButton.ButtonType imageType, bool tap) {
        if (imageType == BusSlotButton.ButtonType.Paint || imageType == BusSlotButton.ButtonType.Wheel) {
            return null;
        }
        
        var spriteName = "BusSlot" + imageType;
        if (tap) {
            spriteName += "_Tap";
        }
        return emptyButtonsSprites.GetSprite(spriteName);

    }

    public BusSlotButton GetButtonPrefab(BusSlotButton.ButtonType buttonType) {
        switch (buttonType) {
            case BusSlotButton.ButtonType.Paint:
            case BusSlotButton.ButtonType.Wheel:
                return slotBtnNoEmptyState;
            
            default:
                return slotBtnWithEmptyState;
        }
    }

}
