/*
 * Shows one item icon with its count. While its button is held, a PutItemPanelOne popup above it
 * shows the stored item and count, and releasing the button hides the popup. Each Init overload
 * goes through CommonInit, which stores the popup and count, and then sets the icon sprite from
 * the matching source.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class VictoryMenuItemPanel : MonoBehaviour
{
    [SerializeField] [FormerlySerializedAs("_imageItem")] private Image imageItem;
    [SerializeField] [FormerlySerializedAs("_textCount")] private TextV2 textCount;
    [SerializeField] private PressableButton buttonToPress;
    [SerializeField] private Sprite iconCase;
    [SerializeField] private float putItemMenuMarginBottom;

    private PutItemPanelOne putItemPanel;
    private CollectableItem colItem;
    private int itemCount;

    /// <summary>
    /// The handlers are attached once in Start, so presses are only handled after the object has
    /// started.
    /// </summary>
    private void Start()
    {
        buttonToPress.Pressed += OnPress;
        buttonToPress.Released += OnRelease;
    }

    public void Init(SpriteHolder spriteHolderItems, PutItemPanelOne putItemMenu, CollectableItem item, int count)
    {
        CommonInit(putItemMenu, count);
        colItem = item;
        imageItem.sprite = spriteHolderItems.GetSprite(item.Id);
    }

    /// <summary>
    /// Uses the case sprite at its own size, then moves the image down by half the sprite's height.
    /// </summary>
    public void Init(SpriteHolder spriteHolderItems, string packName, int count)
    {
        CommonInit(putItemPanel, count);
        imageItem.sprite = iconCase;

        var imageItemRect = (RectTransform)imageItem.transform;
        imageItemRect.sizeDelta = new Vector2(iconCase.rect.width, iconCase.rect.height);
        imageItemRect.localPosition -= new Vector3(0, iconCase.rect.height / 2, 0);
    }

    public void Init(SpriteHolder spriteHolderCarParts, CarPartId carPart, int count)
    {
        CommonInit(putItemPanel, count);
        imageItem.sprite = spriteHolderCarParts.GetSprite(carPart.ToString());
    }

    public void Init(SpriteHolder spriteHolderPaints, PaintManager.Paint paint)
    {
        CommonInit(putItemPanel, 1);
        imageItem.sprite = spriteHolderPaints.GetSprite(PaintManager.SpriteName(paint));
    }

    /// <summary>
    /// The count badge appears only when count is above 1, but its text is always written.
    /// </summary>
    private void CommonInit(PutItemPanelOne putItemPanel, int count)
    {
        this.putItemPanel = putItemPanel;
        this.itemCount = count;
        textCount.gameObject.SetActive(count > 1);
        textCount.text = count.ToString();
    }

    /// <summary>
    /// Does nothing when no popup is stored. Otherwise it shows the popup at this panel's x
    /// position plus half its rect width, raised by the configured bottom margin.
    /// </summary>
    private void OnPress()
    {
        if (putItemPanel == null) return;

        putItemPanel.gameObject.SetActive(true);

        RectTransform rect = (RectTransform)transform;
        var posX = transform.position.x + rect.rect.width / 2;
        var posY = transform.position.y + putItemMenuMarginBottom;
        var posMenu = new Vector3(posX, posY, transform.position.z);

        putItemPanel.ShowPanel(colItem, itemCount, posMenu);
    }

    /// <summary>
    /// Hides the popup again; this does nothing when no popup is stored.
    /// </summary>
    private void OnRelease()
    {
        if (putItemPanel == null) return;
        putItemPanel.HidePanel();
    }

}
