/*
 * Base class for a slot that shows either an empty button or a button holding an item of type T,
 * and reports taps on each button and long taps on the item button. Subclasses call Init with an
 * item and a sprite set, and supply sprites through the virtual getters; a null item selects the
 * empty layout. Pointer down starts a half-second timer. If it runs out, the press counts as a
 * long tap and the click that follows the release is ignored. Hold and Release let outside code
 * show a button as pressed, and each Release restores the sprite saved by the matching Hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UpgradeItemSlot<T> : MonoBehaviour
{
    [SerializeField]
    private Image itemSprite;

    [SerializeField]
    private Button buttonEmpty;

    [SerializeField]
    private Button buttonWithItem;

    [SerializeField]
    private GreenGlow glow;

    [SerializeField]
    private SectionSelector sectionSelectorButtons;

    [SerializeField]
    private PointerEvents buttonWithItemPointerEvents;

    [SerializeField]
    private Sprite spriteButtonGreen;

    [SerializeField]
    private Sprite spriteButtonGreenDown;

    [SerializeField]
    private Image emptyButtonImage;

    /// <summary>
    /// The long-tap timer running between pointer down and pointer up; null at other times.
    /// </summary>
    private Coroutine coWaitLongTap;
    /// <summary>
    /// Set once the timer finishes for the current press, and cleared on the next pointer down.
    /// </summary>
    private bool isLongTapActive;
    /// <summary>
    /// Whether the current layout wants the glow; ReleaseEmptyButton restores it after
    /// HoldEmptyButton hides it.
    /// </summary>
    private bool needGlow;
    /// <summary>
    /// Sprite saved by HoldEmptyButton for ReleaseEmptyButton; null before the first hold.
    /// </summary>
    private Sprite buttonEmptyNormalSprite;
    private Sprite buttonWithItemNormalSprite;

    private SpriteHolder spriteHolderItems;

    private GreenButton itemButtonGreen;
    private GreenButton emptyButtonGreen;

    public event Action<UpgradeItemSlot<T>> ClickedEmpty = a => { };
    public event Action<UpgradeItemSlot<T>> ClickedItem = a => { };
    public event Action<UpgradeItemSlot<T>> LongTapItemStarted = a => { };
    public event Action<UpgradeItemSlot<T>> LongTapItemEnded = a => { };
    public T Item { get; private set; }
    // применяется только для зеленой кнопки, первоначально внедряли для кнопки улучшения
    protected bool InitSpriteStateForBtnWithItem { get; set; } 
    protected Button ButtonWithItem { get { return buttonWithItem; } }

    private void Awake()
    {
        // The empty button is optional here and may be unassigned.
        if (buttonEmpty != null)
            buttonEmpty.onClick.AddListener(OnButtonEmptyClicked);
        buttonWithItem.onClick.AddListener(OnButtonWithItemClicked);

        buttonWithItemPointerEvents.PointerDown.AddListener(OnButtonWithItemPointerDown);
        buttonWithItemPointerEvents.PointerUp.AddListener(OnButtonWithItemPointerUp);

        // The casts pick out green buttons; these are switched to manual control, and Hold and
        // Release later move their content down and up.
        itemButtonGreen = buttonWithItem as GreenButton;
        if (itemButtonGreen != null)
            itemButtonGreen.ManualControl = true;

        emptyButtonGreen = buttonEmpty as GreenButton;
        if (emptyButtonGreen != null)
            emptyButtonGreen.ManualControl = true;
    }

    // Для детекта долгого нажатия.
    private void OnButtonWithItemPointerDown(PointerEventData eventData)
    {
        isLongTapActive = false;
        coWaitLongTap = StartCoroutine(CoWaitLongTap());
    }

    private IEnumerator CoWaitLongTap()
    {
        // A press counts as long after being held for 0.5 seconds. For example, a release at 0.3 s
        // stops the timer and the click reaches ClickedItem; a release at 0.7 s raises
        // LongTapItemEnded and the click is ignored.
        yield return new WaitForSeconds(0.5f);
        isLongTapActive = true;
        // Clears the handle so that pointer up does not stop a coroutine that has already
        // finished.
        coWaitLongTap = null;
        LongTapItemStarted(this);
    }

    // Для детекта долгого нажатия.
    private void OnButtonWithItemPointerUp(PointerEventData eventData)
    {
        if (coWaitLongTap != null)
        {
            StopCoroutine(coWaitLongTap);
            coWaitLongTap = null;
        }
        // Возможно нажатие ни сколько не длилось)) или вообще за пределами кнопки.
        if (isLongTapActive)
        {
            LongTapItemEnded(this);
        }
    }

    private void OnButtonEmptyClicked()
    {
        ClickedEmpty(this);
    }

    private void OnButtonWithItemClicked()
    {
        // Если долгое нажатие уже сработало, не нужно реагировать на отпускание кнопки.
        if (isLongTapActive == false)
            ClickedItem(this);
    }

    protected void Init(T item, SpriteHolder spriteHolderItems, bool isEmptyAndGreen)
    {
        Item = item;
        this.spriteHolderItems = spriteHolderItems;

        // A null item shows the empty layout, which glows when isEmptyAndGreen is set. For a
        // value-type T the item is never null, so the item layout is always used.
        if (item == null)
            SetEmpty(isEmptyAndGreen);
        else
            SetWithItem();
    }

    /// <summary>
    /// The base slot shows no image on the empty button; subclasses override this and the next
    /// getter to supply sprites for the idle and held states.
    /// </summary>
    protected virtual Sprite GetSpriteForEmptyItem()
    {
        return null;
    }

    protected virtual Sprite GetSpriteForHoldEmptyItem()
    {
        return null;
    }

    /// <summary>
    /// Must return a name found in the slot's sprite set; null or empty makes SetWithItem throw.
    /// </summary>
    protected virtual string GetSpriteName()
    {
        return null;
    }

    /// <summary>
    /// Hands the item image and its sprite to the flying-money animation, then hides the slot
    /// immediately after starting it.
    /// </summary>
    public void AnimateItem(Vector3 destPos, Action completeCallback = null)
    {
        var listItemSprites = new List<Sprite>() { itemSprite.sprite };
        MenuManager.Instance.FlyingMoney.AnimateItems(itemSprite, destPos, listItemSprites, completeCallback);
        SetInvisible();
    }

    private void SetEmpty(bool isGreen)
    {
        // Section 0 is the empty button, 1 the item button and 2 shows neither, as used by
        // SetEmpty, SetWithItem and SetInvisible.
        sectionSelectorButtons.ActiveSectionIndex = 0;
        glow.gameObject.SetActive(isGreen);
        needGlow = isGreen;

        // The empty button always gets the green idle and pressed sprites, whatever isGreen is.
        buttonEmpty.image.sprite = spriteButtonGreen;
        var spriteState = buttonEmpty.spriteState;
        spriteState.pressedSprite = spriteButtonGreenDown;
        buttonEmpty.spriteState = spriteState;

        if (emptyButtonImage != null)
        {
            emptyButtonImage.sprite = GetSpriteForEmptyItem();
            emptyButtonImage.SetNativeSize();
        }
    }

    private void SetWithItem()
    {
        string spriteName = GetSpriteName();
        if (string.IsNullOrEmpty(spriteName))
            throw new Exception("Can't get sprite in UpgradeItemSlot. Type: " + Item.GetType());

        itemSprite.sprite = spriteHolderItems.GetSprite(spriteName);
        itemSprite.SetNativeSize();

        sectionSelectorButtons.ActiveSectionIndex = 1;
        if(glow != null)
            glow.gameObject.SetActive(false);
        needGlow = false;
        // Only subclasses that set this flag get the green sprites on the item button; others keep
        // the sprites already on it.
        if (InitSpriteStateForBtnWithItem) {
            buttonWithItem.image.sprite = spriteButtonGreen;
            var spriteState = buttonWithItem.spriteState;
            spriteState.pressedSprite = spriteButtonGreenDown;
            buttonWithItem.spriteState = spriteState;
        }
    }

    private void SetInvisible()
    {
        sectionSelectorButtons.ActiveSectionIndex = 2;
        glow.gameObject.SetActive(false);
        needGlow = false;
    }

    public void HoldEmptyButton()
    {
        // Stores the current sprite and puts the pressed sprite in by hand, so the button looks
        // held without a real press.
        buttonEmptyNormalSprite = buttonEmpty.image.sprite;
        buttonEmpty.image.sprite = buttonEmpty.spriteState.pressedSprite;
        glow.gameObject.SetActive(false);

        if (emptyButtonImage != null)
        {
            emptyButtonImage.sprite = GetSpriteForHoldEmptyItem();
            emptyButtonImage.SetNativeSize();
        }

        if(emptyButtonGreen != null)
            emptyButtonGreen.MoveContentDown();
    }

    public void HoldItemButton()
    {
        buttonWithItemNormalSprite = buttonWithItem.image.sprite;
        buttonWithItem.image.sprite = buttonWithItem.spriteState.pressedSprite;

        if (itemButtonGreen != null)
            itemButtonGreen.MoveContentDown();
    }

    public void ReleaseEmptyButton()
    {
        // Restores the sprite saved by HoldEmptyButton; without an earlier hold, the saved sprite
        // is null.
        buttonEmpty.image.sprite = buttonEmptyNormalSprite;
        glow.gameObject.SetActive(needGlow);

        if (emptyButtonImage != null)
        {
            emptyButtonImage.sprite = GetSpriteForEmptyItem();
            emptyButtonImage.SetNativeSize();
        }

        if (emptyButtonGreen != null)
            emptyButtonGreen.MoveContentUp();
    }

    public void ReleaseItemButton()
    {
        buttonWithItem.image.sprite = buttonWithItemNormalSprite;

        if (itemButtonGreen != null)
            itemButtonGreen.MoveContentUp();
    }
}
