/*
 * Ties a collectable item to an upgrade slot, storing the essence id and slot index the caller
 * passes. It can also show a tutorial balloon anchored to a caller-given transform, with at most
 * one balloon tracked at a time: Show refuses while one exists, and Hide closes it and forgets it.
 */
using UnityEngine;

public class CollectableItemSlot : UpgradeItemSlot<CollectableItem>
{
    public object EssenceId { get; private set; }
    public int SlotIndex { get; private set; }

    private Transform balloonHolder;

    private BalloonMessage tutorialUpgradeMessage;

    /// <summary>
    /// Stores the slot's identity and balloon anchor, then hands the item and sprite holder to the
    /// base Init.
    /// </summary>
    public void InitCollectableItemSlot(CollectableItem item, SpriteHolder spriteHolderItems,
        object essenceId, int slotIndex, bool isEmptyAndGreen, Transform balloonHolder)
    {
        EssenceId = essenceId;
        SlotIndex = slotIndex;
        this.balloonHolder = balloonHolder;
        Init(item, spriteHolderItems, isEmptyAndGreen);
    }

    protected override string GetSpriteName()
    {
        // The item's Id is used directly as the sprite name.
        return Item.Id;
    }

    public void ShowUpgradeTutorialBalloon()
    {
        // Returning here keeps a second balloon from overwriting the reference to the first, which
        // Hide could then never close.
        if (tutorialUpgradeMessage != null)
        {
            Debug.LogWarning("Trying to show tutorial balloon while balloon already exists", this);
            return;
        }
        
        var balloonMessageManager = MapController.Instance.BalloonMsgManager;

        var text = LocalizationManager.Instance.Get("gui.balloon.upgradetutorial.btn.slot");
        tutorialUpgradeMessage = balloonMessageManager.SpawnBalloon(text, balloonHolder, 
            Corners.CornerType.bottom, true, 3f);
    }

    public void HideUpgradeTutorialBalloon()
    {
        if (tutorialUpgradeMessage == null)
        {
            return;
        }

        tutorialUpgradeMessage.Close();
        // Clearing the field lets a later Show spawn a new balloon; calling Hide again is a no-op.
        tutorialUpgradeMessage = null;
    }
}
