/*
 * Drives one slot button in the bus garage, covering either the paint or a group of part slots on
 * the current bus. Setup stores the slot description and viewport and wires the base click events.
 * InitBusButton then rebuilds the shown item from the unlocked slots, the current paint or the
 * equipped part. Clicking opens a PutItemMenu anchored at the button, except that an equipped
 * shield, step, tube or top pipe is removed directly. A menu selection repaints or equips, raises
 * the matching events and asks the menu to close; the close handler unsubscribes and releases the
 * held button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BusSlotButton : UpgradeItemSlot<PutItemPanel.CollectableItemsWrapper>
{
    public enum ButtonType
    {
        None,
        Paint,
        Shield,
        Step,
        Tube,
        Wheel,
        TopPipe,
    }

    [SerializeField]
    private SpriteHolder paintHolder;
    [SerializeField]
    private SpriteHolder carParts;
    [SerializeField]
    private BusUpgradeScriptable scriptable;

    private ButtonType buttonType;
    private string buttonId;
    /// <summary>
    /// Ids of the bus slots this button covers. When several are covered, the first one with an
    /// equipped part is the one shown.
    /// </summary>
    private int[] suitableSlotsForButton;
    private RectTransform viewport;
    private BusSlotButtonShieldPanel shieldPanel;


    /// <summary>
    /// Added, in the menu's local space, to the button's position to place the PutItemMenu.
    /// </summary>
    private static readonly Vector3 PutItemMenuOffset = new Vector3(18, 28, 0);

    /// <summary>
    /// Empty default handlers let every event be raised without a null check.
    /// </summary>
    public event Action BusRepainted = () => { };
    public event Action<OwnedPart, bool> PartRemoved = (OwnedPart a, bool b) => { };
    public event Action<OwnedPart> PartPlaced = (OwnedPart a) => { };
    public event Action OpeningPutItemMenu = () => { };

    protected override string GetSpriteName()
    {
        // Paint uses the paint's sprite name, and the part types use the CarPartId enum name; None
        // falls back to the base name.
        switch (buttonType)
        {
            case ButtonType.Paint:
                return PaintManager.SpriteName(Item.Paint);
            case ButtonType.Shield:
            case ButtonType.Step:
            case ButtonType.Tube:
            case ButtonType.Wheel:
            case ButtonType.TopPipe:
                return Item.Part.ToString();
        }
        return base.GetSpriteName();
    }

    protected override Sprite GetSpriteForEmptyItem()
    {
        return scriptable.GetEmptyButtonSprite(buttonType, false);
    }

    protected override Sprite GetSpriteForHoldEmptyItem()
    {
        return scriptable.GetEmptyButtonSprite(buttonType, true);
    }

    public void Setup(BusManager.SlotInfo info, RectTransform viewport)
    {
        buttonType = info.ButtonType;
        buttonId = info.Id;
        suitableSlotsForButton = info.AvailableSlotsIds;

        this.viewport = viewport;

        ClickedItem += OnSlotWithItemClicked;
        ClickedEmpty += OnEmptySlotClicked;
    }

    public void InitBusButton()
    {
        // The button is shown only when its id is among the bus's unlocked slots. Locked buttons
        // are deactivated and skip the rest of setup.
        var isUnlocked = BusManager.Instance.UnlockedSlots.Any(c => c.Equals(buttonId));

        gameObject.SetActive(isUnlocked);

        if (!isUnlocked)
        {
            return;
        }

        PutItemPanel.CollectableItemsWrapper itemWrapper = null;
        SpriteHolder spriteHolder = null;
        var isCanBePlaced = false;

        switch (buttonType)
        {
            case ButtonType.Paint:
                InitSpriteStateForBtnWithItem = true;
                // Paint always gets a wrapper for the current paint and is never marked placeable.
                itemWrapper = new PutItemPanel.CollectableItemsWrapper(PaintManager.Instance.Current, 1, paintHolder);
                spriteHolder = paintHolder;
                isCanBePlaced = false;
                break;

            case ButtonType.Shield:
            case ButtonType.Step:
            case ButtonType.Tube:
            case ButtonType.Wheel:
            case ButtonType.TopPipe:
                // Among the part types, only Wheel sets this flag.
                InitSpriteStateForBtnWithItem = buttonType == ButtonType.Wheel;

                var currentPartInSlot = FindCurrentPartInSlot();

                if (currentPartInSlot != null)
                {
                    itemWrapper = new PutItemPanel.CollectableItemsWrapper(currentPartInSlot.Id, 1, carParts);
                }

                spriteHolder = carParts;

                var anyPartSuitable = FindFreeSuitableParts().Any();
                // Placeable only when no covered slot holds a part and at least one free owned
                // part matches a covered slot's category. For example, an empty shield slot with
                // no free shield parts stays not placeable.
                isCanBePlaced = currentPartInSlot == null && anyPartSuitable;
                break;
        }

        // itemWrapper stays null for an empty part slot.
        Init(itemWrapper, spriteHolder, isCanBePlaced);

        CheckShieldPanel();
    }

    private OwnedPart FindCurrentPartInSlot()
    {
        // Checks the covered slots in array order and returns the first equipped part, or null
        // when all are empty.
        return suitableSlotsForButton.Select(
            slotId => CarPartsManager.Instance.GetPartInSlot(BusManager.Instance.CurrentBus, slotId)
        ).FirstOrDefault(part => part != null);
    }

    private bool IsSlotCategorySuitableFor(int slotId, OwnedPart part)
    {
        // Matches by category only; whether the slot is occupied is checked by the callers.
        return scriptable.GetSlot(slotId).Category == part.Category;
    }

    private int GetSlotForPlacePart(OwnedPart part)
    {
        // First throws when every covered slot of the part's category is occupied. For that
        // reason, the wheel swap unequips the old wheel before calling this.
        return suitableSlotsForButton
                    .Where(c => IsSlotCategorySuitableFor(c, part))
                        .First(c => CarPartsManager.Instance.GetPartInSlot(BusManager.Instance.CurrentBus, c) == null);
    }

    private IEnumerable<CarPartId> FindFreeSuitableParts()
    {
        // Only free parts are listed here, while FindAllPSuitableParts also includes equipped ones
        // and feeds the wheel menu.
        return CarPartsManager.Instance.GetFreeParts()
            .Where(part => suitableSlotsForButton.Any(slotId => IsSlotCategorySuitableFor(slotId, part))).Select(c => c.Id);
    }

    private IEnumerable<CarPartId> FindAllPSuitableParts()
    {
        return CarPartsManager.Instance.GetOwnedParts(part => suitableSlotsForButton.Any(slotId => IsSlotCategorySuitableFor(slotId, part))).Select(c => c.Id);
    }

    private void OnEmptySlotClicked(UpgradeItemSlot<PutItemPanel.CollectableItemsWrapper> slot)
    {
        switch (buttonType)
        {
            case ButtonType.Paint:
            case ButtonType.Wheel:
                // Paint and Wheel buttons are treated as never empty, so reaching this case
                // throws.
                throw new Exception(buttonType + " slot can't be empty");
            case ButtonType.Shield:
            case ButtonType.Step:
            case ButtonType.Tube:
            case ButtonType.TopPipe:
                // Clicks on a button partly scrolled outside the viewport are ignored.
                if (!IsButtonOnScreen())
                {
                    break;
                }
                HoldEmptyButton();
                OpeningPutItemMenu();
                MenuManager.Instance
                .Present<PutItemMenu>(menu =>
                    {
                        // The button's world position is converted into the menu's local space,
                        // then shifted by PutItemMenuOffset.
                        var menuPosition = menu.transform.InverseTransformPoint(slot.transform.position) + PutItemMenuOffset;
                        menu.InitWithCarParts(FindFreeSuitableParts(), menuPosition, Corners.CornerType.bottom);
                        // Both listeners are removed again in OnPutItemMenuClosed.
                        menu.MenuClosed += OnPutItemMenuClosed;
                        menu.ItemSelected += OnPutItemMenuItemSelected;
                    });
                break;
        }
    }

    private void CheckShieldPanel()
    {
        if(buttonType != ButtonType.Shield)
        {
            return;
        }

        var currentPartInSlot = FindCurrentPartInSlot();

        // The panel is hidden when no part is equipped or its shield is zero. Otherwise it is
        // created once under ButtonWithItem and reused.
        if (currentPartInSlot == null || currentPartInSlot.Info.Shield == 0)
        {
            if(shieldPanel != null)
            {
                shieldPanel.gameObject.SetActive(false);
            }
            return;
        }

        if (shieldPanel == null)
        {
            shieldPanel = scriptable.CreateShieldPanel(ButtonWithItem.transform);
        }

        shieldPanel.gameObject.SetActive(true);
        // A shield of 5 shows as "+5".
        shieldPanel.UpdateValue("+" + currentPartInSlot.Info.Shield.ToString());
    }

    private void OnSlotWithItemClicked(UpgradeItemSlot<PutItemPanel.CollectableItemsWrapper> slot)
    {
        switch (buttonType)
        {
            case ButtonType.Wheel:
                if (!IsButtonOnScreen())
                {
                    break;
                }
                HoldItemButton();
                OpeningPutItemMenu();
                MenuManager.Instance
                    .Present<PutItemMenu>( menu =>
                    {
                        var menuPosition = menu.transform.InverseTransformPoint(slot.transform.position) + PutItemMenuOffset;
                        menu.InitWithCarParts(
                            FindAllPSuitableParts(),
                            menuPosition,
                            Corners.CornerType.bottom,
                            null,
                            c => c.Part == Item.Part);
                        menu.MenuClosed += OnPutItemMenuClosed;
                        menu.ItemSelected += OnPutItemMenuItemSelected;
                    });
                break;
            case ButtonType.Paint:
                if (!IsButtonOnScreen())
                {
                    break;
                }
                HoldItemButton();
                OpeningPutItemMenu();
                MenuManager.Instance
                    .Present<PutItemMenu>(menu =>
                    {
                        var menuPosition = menu.transform.InverseTransformPoint(slot.transform.position) + PutItemMenuOffset;
                        menu.InitWithUnlockedPaints(menuPosition, Corners.CornerType.bottom);
                        menu.MenuClosed += OnPutItemMenuClosed;
                        menu.ItemSelected += OnPutItemMenuItemSelected;
                    });
                break;
            case ButtonType.Shield:
            case ButtonType.Step:
            case ButtonType.Tube:
            case ButtonType.TopPipe:
                // These types open no menu when filled: the part is unequipped straight away, and
                // PartRemoved gets false, unlike the wheel swap, which passes true.
                var partInSlot = FindCurrentPartInSlot();

                if (partInSlot == null)
                {
                    throw new Exception("Button with item clicked, but part not found. Button type: " + buttonType);
                }
                
                partInSlot.SetNoCar();

                PartRemoved(partInSlot, false);
                break;
        }
    }

    private void OnPutItemMenuItemSelected(PutItemMenu putItemMenu, PutItemPanel.CollectableItemsWrapper selected, Image image)
    {
        switch (buttonType)
        {
            case ButtonType.Paint:
                // Repaints only on a real change, then InitBusButton refreshes this button with
                // the new paint.
                if (PaintManager.Instance.Current != selected.Paint)
                {
                    PaintManager.Instance.Current = selected.Paint;
                    BusRepainted();
                    InitBusButton();
                }
                break;
            case ButtonType.Wheel:
                if (Item.Part != selected.Part)
                {
                    // The old wheel is unequipped first, so GetSlotForPlacePart finds its slot
                    // empty when placing the new one.
                    var oldPartInsSlot = FindCurrentPartInSlot();
                    if (oldPartInsSlot == null)
                    {
                        throw new Exception("Wheel. Button with item clicked, but part not found. Button type: " + buttonType);
                    }
                    oldPartInsSlot.SetNoCar();

                    PartRemoved(oldPartInsSlot, true);
                    var part = CarPartsManager.Instance.GetFreeOwnedPart(selected.Part);
                    if (part == null)
                    {
                        throw new Exception("Wheel. Part clicked but actualy not found: " + selected.Part);
                    }
                    CarPartsManager.Instance.EquipPart(BusManager.Instance.CurrentBus, part, GetSlotForPlacePart(part));

                    PartPlaced(part);
                }
                break;
            case ButtonType.Shield:
            case ButtonType.Step:
            case ButtonType.Tube:
            case ButtonType.TopPipe:
                // Item is null when the slot is empty, so any selection is equipped in that case.
                if (Item == null || Item.Part != selected.Part)
                {
                    var part = CarPartsManager.Instance.GetFreeOwnedPart(selected.Part);
                    if (part == null)
                    {
                        throw new Exception("Part clicked but actualy not found: " + selected.Part);
                    }

                    CarPartsManager.Instance.EquipPart(BusManager.Instance.CurrentBus, part, GetSlotForPlacePart(part));

                    PartPlaced(part);
                }
                break;
        }
        // The menu is asked to close after every selection, even one that changed nothing.
        putItemMenu.RaiseMenuClosed();
    }

    private void OnPutItemMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options)
    {
        // The cast holds because this handler is only attached to PutItemMenu instances. Removing
        // both handlers stops further events from this menu reaching the button.
        PutItemMenu putItemMenu = (PutItemMenu)commonMenu;
        putItemMenu.MenuClosed -= OnPutItemMenuClosed;
        putItemMenu.ItemSelected -= OnPutItemMenuItemSelected;
        switch (buttonType)
        {
            case ButtonType.Paint:
            // Paint and Wheel were held as item buttons, and the other types as empty buttons,
            // matching the Hold calls in the click handlers.
            case ButtonType.Wheel:
                ReleaseItemButton();
                break;
            case ButtonType.Shield:
            case ButtonType.Step:
            case ButtonType.Tube:
            case ButtonType.TopPipe:
                ReleaseEmptyButton();
                break;
        }
    }

    private bool IsButtonOnScreen()
    {
        // Compares the button's centre x in world space with the viewport's edges, each pulled
        // inward by 12 units. For example, with edges at 0 and 500, the centre must lie strictly
        // between 12 and 488.
        var transform = (RectTransform)this.transform;

        var viewportLeftSide = viewport.TransformPoint(viewport.rect.xMin, 0, 0).x;
        var viewportRightSide = viewport.TransformPoint(viewport.rect.xMax, 0, 0).x;
        var buttonCenterX = transform.TransformPoint(transform.rect.center).x;
        var maxPadding = 12;

        return viewportLeftSide + maxPadding < buttonCenterX &&
               buttonCenterX < viewportRightSide - maxPadding;
    }
}
