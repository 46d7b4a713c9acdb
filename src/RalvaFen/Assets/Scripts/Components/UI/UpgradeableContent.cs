/*
 * Drives an upgrade panel for one essence, identified by a generic id, that is bound to an
 * UpgradeableMenu. Init stores the menu and id, then calls the overridable RecreateSlots and
 * Refresh, which build item slots and refresh the display. Clicking an empty slot opens a
 * PutItemMenu; picking an item reserves it in the menu's ReservedItems and flies its image into
 * the slot, while clicking a filled slot removes the reservation. The upgrade animation runs in
 * two phases: items fly to the essence icon, then parameter panels and the refreshed slot row
 * animate in together. The menu stays locked from the start of each animation until it reports
 * completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class UpgradeableContent<T> : CommonContent where T : IFormattable, IConvertible, IComparable
{
    /// <summary>
    /// Fixed number of parameter panels built once in Awake; HideExcessParamPanels later shows only
    /// as many as are needed.
    /// </summary>
    private const int ParamPanelsMaxCount = 6;

    [SerializeField] private CostNameplate upgradeCost;
    [SerializeField] private TextV2 caption;
    [SerializeField] private TextV2 textLevelNumber;
    [SerializeField] private TextV2 textNextLevel;
    [SerializeField] private Toggle buttonInfo;
    [SerializeField] private Button backgroundButton;
    [SerializeField] private Button closeButton;
    [SerializeField] private Button buttonUpgrade;
    [SerializeField] private GreenGlow upgradeButtonGlow;
    [SerializeField] private Shader shaderLerpColor;
    [SerializeField] private Transform itemsTarget;
    [SerializeField] private RectMask2D maskItemsGroup;
    [SerializeField] private HorizontalLayoutGroup itemsGroup;
    [SerializeField] private HorizontalLayoutGroup balloonsHoldersGroup;
    [SerializeField] private VerticalLayoutGroup characteristicPanelsGroup;
    [SerializeField] private HorizontalLines statsLines;
    [SerializeField] private SectionSelector sectionSelectorBottomParts;
    [SerializeField] private CollectableItemSlot upgradeItemSlotPrefab;
    [SerializeField] private UnitParamPanel characteristicPanelPrefab;
    [SerializeField] private SpriteHolder spriteHolderItems;
    
    /// <summary>
    /// Holds one empty anchor per item slot, at the same index, which is passed to the slot as the
    /// anchor for its balloons.
    /// </summary>
    private List<Transform> balloonHolders = new List<Transform>();
    private List<CollectableItemSlot> itemSlots = new List<CollectableItemSlot>();
    private List<UnitParamPanel> paramPanels = new List<UnitParamPanel>();
    private int idLerpColor;
    /// <summary>
    /// Set when an empty slot is clicked and read again by the PutItemMenu callbacks, so it must
    /// stay unchanged while that menu is open.
    /// </summary>
    private int lastClickedSlotIndex;
    /// <summary>
    /// Blocks a second AnimateUpgrade until OnUpgradeAnimationCompleted resets it.
    /// </summary>
    private bool isAnimating;
    /// <summary>
    /// Captured in CreateParamPanels and used as the base for every UpdateStatsLines offset, so
    /// repeated calls do not drift.
    /// </summary>
    private float statsLinesInitialLocalY;
    private T essenceId;
    private Image essenceImage;
    /// <summary>
    /// Kept so that repeated blinks restart one tween rather than stacking several; its OnKill
    /// handler clears the field.
    /// </summary>
    private Tweener tweenerUnitIconBlink;
    /// <summary>
    /// Created in Awake from shaderLerpColor and destroyed in OnDestroy, because a material created
    /// at runtime is not freed with the component.
    /// </summary>
    private Material materialUnitIconBlink;

    private UpgradeableMenu<T> menu;
    private BalloonMessage balloonInfoMessage;

    public T EssenceId
    {
        get { return essenceId; }
        set { essenceId = value; }
    }

    public List<UnitParamPanel> ParamPanels { get { return paramPanels; } }

    protected Image EssenceImage
    {
        get { return essenceImage; }
        set { essenceImage = value; }
    }

    protected UpgradeableMenu<T> Menu { get { return menu; } }

    protected List<CollectableItemSlot> ItemSlots { get { return itemSlots; } }

    protected TextV2 Caption { get { return caption; } }

    protected TextV2 TextNextLevel { get { return textNextLevel; } }

    protected Button ButtonUpgrade { get { return buttonUpgrade; } }

    protected SectionSelector BottomPartsSelector { get { return sectionSelectorBottomParts; } }

    protected Toggle ButtonInfo { get { return buttonInfo; } }

    protected virtual void Awake()
    {
        // The blink needs its own material instance so that changing _LerpColor affects only the
        // essence icon.
        materialUnitIconBlink = new Material(shaderLerpColor);
        // The property id is cached once so BlinkUnitIcon can set the color without a string
        // lookup on every frame.
        idLerpColor = Shader.PropertyToID("_LerpColor");

        buttonInfo.onValueChanged.AddListener(OnButtonInfoValueChanged);
        buttonInfo.gameObject.AddComponent<OnClickSound>();

        backgroundButton.onClick.AddListener(OnBackgroundPressed);
        closeButton.onClick.AddListener(OnClosePressed);

        buttonUpgrade.onClick.AddListener(OnUpgradeButtonClicked);
        buttonUpgrade.gameObject.AddComponent<OnClickSound>();
        
        // Param panels are built here, before Init, so subclasses can fill them during Refresh.
        CreateParamPanels();
    }

    /// <summary>
    /// Subclasses build their slots in RecreateSlots and update the display in Refresh. Both run
    /// after menu and essenceId are set, because InitSlots and CheckTutorialBalloon read them.
    /// </summary>
    public virtual void Init(UpgradeableMenu<T> menu, T essenceId)
    {
        this.menu = menu;
        this.essenceId = essenceId;
        RecreateSlots();
        Refresh();
    }

    protected virtual void RecreateSlots() { }

    protected virtual void AddMenuCanvas(CommonMenu menu) { }

    protected virtual void DeleteMenuCanvas(CommonMenu menu) { }

    /// <summary>
    /// Closes the lock taken in AnimateUpgrade. Overrides should call this base method, or the menu
    /// stays locked and further upgrades are ignored.
    /// </summary>
    protected virtual void OnUpgradeAnimationCompleted()
    {
        isAnimating = false;
        menu.Unlock();
    }

    /// <summary>
    /// Level 0 hides the label completely instead of showing a zero; any other value is inserted
    /// into the localized format string.
    /// </summary>
    protected void UpdateLevelText(int level)
    {
        if (textLevelNumber == null) {
            return;
        }

        textLevelNumber.gameObject.SetActive(level != 0);

        if (level != 0) {
            textLevelNumber.text = string.Format(LocalizationManager.Instance.Get("gui.menu.levelNumber"), level);
        }
    }

    /// <summary>
    /// Rebuilds all slots from scratch. Unity defers Destroy until the end of the frame, so
    /// childCount stays constant while these loops run and every old child is removed.
    /// </summary>
    protected void CreateSlots(int slotCount)
    {
        itemSlots.Clear();
        balloonHolders.Clear();

        for (int i = 0; i < itemsGroup.transform.childCount; i++) {
            Destroy(itemsGroup.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < balloonsHoldersGroup.transform.childCount; i++) {
            Destroy(balloonsHoldersGroup.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < slotCount; i++) {
            CreateSlot(i);
        }
    }

    /// <summary>
    /// Each slot is paired with a balloon holder sized to the slot's preferred width and height.
    /// The two layout groups then line up, so a balloon shown for slot i appears above that slot.
    /// Without a LayoutElement on the prefab, both sizes stay at 0.
    /// </summary>
    private void CreateSlot(int slotIndex)
    {
        var slot = Instantiate(upgradeItemSlotPrefab);
        float width = 0;
        float height = 0;
        LayoutElement layoutElement = slot.GetComponent<LayoutElement>();
        if (layoutElement != null) {
            height = layoutElement.preferredHeight;
            width = layoutElement.preferredWidth;
        } else {
            Debug.LogWarning("Cant set size for balloon holder, because not found layoutElement in prefab", slot);
        }

        RectTransform balloonHolder = Instantiate(CommonUIPrefabs.Instance.Empty,
                                                  balloonsHoldersGroup.transform, worldPositionStays: false);
        balloonHolder.gameObject.name = "BalloonHolder_" + slotIndex.ToString();

        LayoutElement balloonHolderLayoutElement = balloonHolder.gameObject.AddComponent<LayoutElement>();
        balloonHolderLayoutElement.preferredWidth = width;
        balloonHolderLayoutElement.preferredHeight = height;
        
        // With the pivot at the top center, anything attached to the holder hangs from its top
        // edge.
        balloonHolder.pivot = new Vector2(.5f, 1);
        
        balloonHolders.Add(balloonHolder);
        
        balloonHolder.gameObject.SetActive(true);

        slot.transform.SetParent(itemsGroup.transform, worldPositionStays: false);
        // Each slot reports clicks to this panel through these events; the handlers below use the
        // slot's index to decide where items go.
        slot.ClickedEmpty += OnUpgradeSlotEmptyClicked;
        slot.ClickedItem += OnUpgradeSlotWithItemClicked;

        itemSlots.Add(slot);
    }

    /// <summary>
    /// Reuses the existing slots and creates one only when the list is exactly one short, so the
    /// slot list grows in order. Slots past slotCount are left as they are. The return value counts
    /// every non-null reserved entry, not only those below slotCount. Example: reserved [A, null,
    /// B] with slotCount 2 fills slot 0 with A, leaves slot 1 empty, and returns 2.
    /// </summary>
    protected int InitSlots(int slotCount)
    {
        var insertedItems = menu.ReservedItems.GetItems(essenceId).ToList();

        int insertedItemsCount = insertedItems.Count(i => i != null);
        for (int i = 0; i < slotCount; i++) {
            if (itemSlots.Count == i) {
                CreateSlot(i);
            }
            CollectableItem item = i < insertedItems.Count ? insertedItems[i] : null;
            // Only empty slots check whether the inventory holds an item they can accept; a filled
            // slot always gets false.
            bool isInventoryAvailable = item == null && ItemStorage.Instance.AvailableInventory.Any(it => CanInsertItemInSlot(i, it.Item));
            itemSlots[i].InitCollectableItemSlot(item, spriteHolderItems, essenceId, i, isInventoryAvailable, balloonHolders[i]);
        }
        

        return insertedItemsCount;
    }

    /// <summary>
    /// Default accepts any item in any slot. Subclasses narrow it per slot, and this filters both
    /// the PutItemMenu list and the availability flag on each slot.
    /// </summary>
    protected virtual bool CanInsertItemInSlot(int slotIndex, CollectableItem item)
    {
        return true;
    }

    private void CreateParamPanels()
    {
        // Read before anything else changes the layout, so it records the starting Y of the lines.
        statsLinesInitialLocalY = statsLines.transform.localPosition.y;

        for (int i = 0; i < characteristicPanelsGroup.transform.childCount; i++) {
            Destroy(characteristicPanelsGroup.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < ParamPanelsMaxCount; i++) {
            UnitParamPanel panel = Instantiate(characteristicPanelPrefab);
            panel.transform.SetParent(characteristicPanelsGroup.transform, worldPositionStays: false);
            paramPanels.Add(panel);
        }
    }

    /// <summary>
    /// Shows panels 0 to paramPanelCount-1 and hides the rest. A count of 0 hides all six, and a
    /// count above six shows all of them.
    /// </summary>
    protected void HideExcessParamPanels(int paramPanelCount)
    {
        for (int i = 0; i < paramPanels.Count; i++) {
            paramPanels[i].gameObject.SetActive(i < paramPanelCount);
        }

    }

    /// <summary>
    /// Moves the lines by 7.5 local units per panel index above 1. Example: index 3 gives
    /// (3-1)*15*0.5 = 15 above the initial Y, index 1 gives 0, and index 0 gives -7.5. The local
    /// point is converted to world space because SetOriginY takes a world Y.
    /// </summary>
    protected void UpdateStatsLines(int paramPanelIndex)
    {
        float offsetYStatsLines = (paramPanelIndex - 1) * 15 * 0.5f;
        float destLocalY = statsLinesInitialLocalY + offsetYStatsLines;

        Vector3 worldPointDest = statsLines.transform.parent.TransformPoint(new Vector3(0, destLocalY, 0));
        statsLines.SetOriginY(worldPointDest.y);
    }

    /// <summary>
    /// When the cost is greater than the coin balance, plays a tap sound, opens the coins purchase
    /// menu over this menu and returns false. Example: cost 150 with 100 coins opens the menu.
    /// Otherwise it plays the upgrade sound at once and returns true, so callers should run this
    /// check last.
    /// </summary>
    protected bool IsEnoughMoney(int upgradeCost)
    {
        if (upgradeCost > MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins)) {
            SoundManager.Instance.ButtonTap();
            MenuManager.Instance.Present<CurrenciesMenu>(m => {
                m.Init(InGameCurrencies.Coins);
                AddMenuCanvas(m);
                m.MenuClosed += OnCoinsMenuClosed;
            }, MenuManager.PresentMenuOptions.None, Menu);
            return false;
        } else {
            SoundManager.Instance.Upgrade();
            return true;
        }
    }

    /// <summary>
    /// Returns false and shows the "need items" warning when ReservedItems reports that the essence
    /// cannot level up yet. Returns true when it can.
    /// </summary>
    protected bool AreItemsInserted()
    {
        bool areItemsInserted = !menu.ReservedItems.CanLevelUp(essenceId);

        if (areItemsInserted) {
            WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.upgrade.needItems"));
            return false;
        }

        return true;
    }

    protected void SetUpgradeCost(int cost, bool isGrayscaleActive)
    {
        SetCostForButtonWithGlow(InGameCurrencies.Coins, upgradeCost, buttonUpgrade, upgradeButtonGlow, cost, isGrayscaleActive);
    }

    /// <summary>
    /// Requesting grayscale on a button without a MaterialGroupReplacer throws instead of failing
    /// silently. The glow appears only when the player can afford the cost and grayscale is off.
    /// Example: cost 100 with exactly 100 coins shows the glow.
    /// </summary>
    protected void SetCostForButtonWithGlow(InGameCurrencies currency, CostNameplate nameplate, Button button, GreenGlow glow, int cost, bool isGrayscaleActive)
    {
        nameplate.SetCost(currency, cost);
        button.gameObject.SetActive(true);

        MaterialGroupReplacer materialGroupReplacer = button.GetComponent<MaterialGroupReplacer>();
        if (materialGroupReplacer == null && isGrayscaleActive) {
            throw new Exception("Trying to enable grayscale on button without MaterialGroupReplacer: " + button.gameObject.name);
        }

        if (materialGroupReplacer != null) {
            materialGroupReplacer.enabled = isGrayscaleActive;
        }

        glow.gameObject.SetActive(MoneyManager.Instance.CurrencyAmount(currency) >= cost && !isGrayscaleActive);
    }

    /// <summary>
    /// Phase one staggers the slots 0.15 s apart and flies each item to a point near itemsTarget,
    /// offset at random by up to 20 horizontally and 40 vertically. Each arrival blinks the essence
    /// icon, and only the last slot's arrival starts phase two. When the items row is inactive,
    /// phase two starts at once.
    /// </summary>
    protected void AnimateUpgrade(bool animateParamPanels, bool animateNextItemSlots, Dictionary<UnitUpgradeManager.UpgradeType, TextV2> nextValueTexts)
    {
        if (isAnimating) {
            return;
        }
        isAnimating = true;
        menu.Lock();

        // The upgrade button stays hidden during the animation; the following refresh decides
        // whether to show it again.
        buttonUpgrade.gameObject.SetActive(false);

        var sequence = DOTween.Sequence();

        if (itemsGroup.gameObject.activeInHierarchy)
        {
            for (int i = 0; i < itemSlots.Count; i++) {
                var itemSlot = itemSlots[i];
                // Left null for every slot except the last one, so phase two is started only once.
                Action part1CompleteCallback = null;
                if (i == itemSlots.Count - 1) {
                    part1CompleteCallback = () => OnSequenceUpgradePart1Completed(OnUpgradeAnimationCompleted, animateParamPanels, animateNextItemSlots, nextValueTexts);
                }

                var destPos = itemsTarget.position
                            + new Vector3(UnityEngine.Random.Range(-20, 20), UnityEngine.Random.Range(-40, 40), 0);
                sequence.InsertCallback(i * 0.15f,
                                        () => {
                                            itemSlot.AnimateItem(destPos,
                                                                  () => {
                                                                      BlinkUnitIcon();
                                                                      if (part1CompleteCallback != null) {
                                                                          part1CompleteCallback();
                                                                      }
                                                                  });
                                        });
            }
        }
        else
        {
            OnSequenceUpgradePart1Completed(OnUpgradeAnimationCompleted, animateParamPanels, animateNextItemSlots, nextValueTexts);
        }
    }

    /// <summary>
    /// Swaps in the lerp material and fades the overlay from opaque white to transparent over 0.3
    /// s. When the fade completes, the material is reset to null so the icon draws normally again.
    /// While the tweener is held, a new call restarts it instead of building another one.
    /// </summary>
    protected void BlinkUnitIcon()
    {
        if (tweenerUnitIconBlink != null) {
            tweenerUnitIconBlink.Restart();
        } else {
            EssenceImage.material = materialUnitIconBlink;
            materialUnitIconBlink.SetColor(idLerpColor, Color.white);
            tweenerUnitIconBlink =
                    DOTween.To(() => Color.white,
                               c => materialUnitIconBlink.SetColor(idLerpColor, c),
                               new Color32(255, 255, 255, 0), 0.3f)
                            .OnComplete(() => EssenceImage.material = null)
                            .OnKill(() => tweenerUnitIconBlink = null);
        }
    }

    /// <summary>
    /// Joins two parallel animations, the param panels and the slot row. Each part sets its own
    /// flag, and onComplete runs only when both flags are true. A part that is skipped sets its
    /// flag at once.
    /// </summary>
    private void OnSequenceUpgradePart1Completed(Action onComplete, bool animateParamPanels, bool animateNextItemSlots, Dictionary<UnitUpgradeManager.UpgradeType, TextV2> nextValueTexts)
    {
        bool paramPanelsAnimCompleted = false;
        bool itemsGroupAnimCompleted = false;
        Action onAnimPartCompleted = () => {
            if (paramPanelsAnimCompleted && itemsGroupAnimCompleted) {
                onComplete();
            }
        };

        if (animateParamPanels) {
            // Only visible panels animate. When next-value texts are given, the list is narrowed
            // further to upgradeable parameter panels whose upgrade type has an entry in the
            // dictionary.
            var panelsToAnimate = ParamPanels.Where(p => p.gameObject.activeSelf);
            if (nextValueTexts != null) {
                panelsToAnimate =
                        panelsToAnimate.Where(
                                p => (p.CurrentPanelType == UnitParamPanel.PanelType.UnitUpgradableParam ||
                                      p.CurrentPanelType == UnitParamPanel.PanelType.BattleItemUpgradableParam) &&
                                     nextValueTexts.ContainsKey(p.UnitUpgradeType));
            }
            var panelsList = panelsToAnimate.ToList();
            // Counts down once per panel callback, and the panel phase is marked done when the
            // count reaches zero.
            int count = panelsList.Count;
            for (int i = 0; i < panelsList.Count; i++) {
                var paramPanel = panelsList[i];
                TextV2 nextText = null;
                if (nextValueTexts != null) {
                    nextValueTexts.TryGetValue(paramPanel.UnitUpgradeType, out nextText);
                }
                paramPanel.AnimateUpgrade(() => {
                                    count--;
                                    if (count == 0)
                                    {
                                        paramPanelsAnimCompleted = true;
                                        onAnimPartCompleted();
                                    }
                                }, nextText);
            }
        } else {
            paramPanelsAnimCompleted = true;
            onAnimPartCompleted();
        }

        if (animateNextItemSlots) {
            AnimateItemsGroupFromLeft(() => {
                itemsGroupAnimCompleted = true;
                onAnimPartCompleted();
            });
        } else {
            itemsGroupAnimCompleted = true;
            onAnimPartCompleted();
        }
    }

    /// <summary>
    /// Turns off the layout group and size fitter so that moving the group by hand is not
    /// overridden, and turns on the mask to clip it while it slides in. The slots are reset to
    /// empty before the slide. The start X shifts left by half the parent's width plus half the
    /// group's width; for example, 600 and 200 give a shift of 400, which puts the row just past
    /// the parent's left edge when both pivots are centered.
    /// </summary>
    private void AnimateItemsGroupFromLeft(Action onComplete)
    {
        itemsGroup.enabled = false;
        itemsGroup.GetComponent<ContentSizeFitter>().enabled = false;
        maskItemsGroup.enabled = true;

        for (int i = 0; i < itemSlots.Count; i++) {
            bool isAvailableInventory = ItemStorage.Instance.AvailableInventory.Any(item => CanInsertItemInSlot(i, item.Item));
            itemSlots[i].InitCollectableItemSlot(null, null, essenceId, i, isAvailableInventory, balloonHolders[i]);
        }
        CheckTutorialBalloon();

        Vector3 pos = itemsGroup.transform.localPosition;
        float posXStart = pos.x - (itemsGroup.transform.parent.GetComponent<RectTransform>().rect.width / 2f + itemsGroup.transform.GetComponent<RectTransform>().rect.width / 2f);

        Vector3 newPos = pos;
        newPos.x = posXStart;
        itemsGroup.transform.localPosition = newPos;

        // When the slide finishes, layout, fitter and mask go back to their normal state before
        // the caller is told.
        itemsGroup.transform.DOLocalMoveX(pos.x, 0.3f).OnComplete(() => {
            itemsGroup.enabled = true;
            itemsGroup.GetComponent<ContentSizeFitter>().enabled = true;
            maskItemsGroup.enabled = false;

            onComplete();
        });
    }

    /// <summary>
    /// Shows at most one tutorial balloon: on the first slot, in list order, that holds no item.
    /// Passing -1 hides them all. This happens when the tutorial check fails or when the reserved
    /// items are at least as many as the slots.
    /// </summary>
    protected void CheckTutorialBalloon()
    {
        bool canShowUpgradeTutorialBalloon = CanShowUpgradeTutorialBalloon();
        if (!canShowUpgradeTutorialBalloon) {
            SetTutorialBalloonByIndex(-1);
            return;
        }

        var reservedItems = menu.ReservedItems.GetItems(essenceId);
        int insertedItemsCount = reservedItems.Count(i => i != null);

        if (insertedItemsCount >= itemSlots.Count) {
            SetTutorialBalloonByIndex(-1);
        } else {
            int indexEmptyCell = -1;
            foreach (var itemSlot in itemSlots) {
                if (itemSlot.Item == null) {
                    indexEmptyCell = itemSlot.SlotIndex;
                    break;
                }
            }
            if (indexEmptyCell != -1) {
                SetTutorialBalloonByIndex(indexEmptyCell);
            } else {
                SetTutorialBalloonByIndex(-1);
                Debug.LogWarning("Expected to find button without item, but not found");
            }
        }
    }

    /// <summary>
    /// Hides every balloon first so that at most one is visible. A negative index stops after that
    /// step, and an index past the end logs a warning.
    /// </summary>
    private void SetTutorialBalloonByIndex(int index)
    {
        for (int i = 0; i < itemSlots.Count; i++) {
            itemSlots[i].HideUpgradeTutorialBalloon();
        }

        if (index < 0) {
            return;
        }

        if (index >= itemSlots.Count) {
            Debug.LogWarning("Trying to set ballon on non existing button, index: " + index);
            return;
        }

        itemSlots[index].ShowUpgradeTutorialBalloon();
    }

    /// <summary>
    /// Stores the slot index for the PutItemMenu callbacks and keeps the slot's button held down
    /// until OnPutItemMenuClosed releases it. The menu lists only inventory items that
    /// CanInsertItemInSlot accepts for this slot, and items appear from a point offset by (18, 28)
    /// from the slot.
    /// </summary>
    private void OnUpgradeSlotEmptyClicked(UpgradeItemSlot<CollectableItem> slot)
    {
        CloseAllBalloonMessages();

        var itemSlot = slot as CollectableItemSlot;
        int slotIndex = itemSlot.SlotIndex;
        lastClickedSlotIndex = slotIndex;

        slot.HoldEmptyButton();
        MenuManager.Instance.Present<PutItemMenu>(m => {
            IEnumerable<InventoryItem> inventoryItems = ItemStorage.Instance.AvailableInventory.Where(item => CanInsertItemInSlot(slotIndex, item.Item));
            var startSpawnPos = m.transform.InverseTransformPoint(slot.transform.position) + new Vector3(18, 28, 0);
            m.Init(inventoryItems, startSpawnPos, item => CanInsertItemInSlot(slotIndex, item));
            AddMenuCanvas(m);
            m.MenuClosed += OnPutItemMenuClosed;
            m.ItemSelected += OnPutItemMenuItemSelected;
            m.DisabledPanelPressed += OnDisabledPutItemPanelPressedInternal;
        });
    }
    
    /// <summary>
    /// Removing the reservation and refreshing is enough; the slot is redrawn from ReservedItems.
    /// </summary>
    private void OnUpgradeSlotWithItemClicked(UpgradeItemSlot<CollectableItem> slot)
    {
        CloseAllBalloonMessages();

        var itemSlot = slot as CollectableItemSlot;
        menu.ReservedItems.RemoveItem((T) itemSlot.EssenceId, itemSlot.SlotIndex);
        Refresh();
    }
    
    /// <summary>
    /// Removes every handler added when the menu opened, so a menu opened later does not call these
    /// methods twice, and then releases the held slot button.
    /// </summary>
    private void OnPutItemMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options)
    {
        var putItemMenu = (PutItemMenu) commonMenu;
        putItemMenu.MenuClosed -= OnPutItemMenuClosed;
        putItemMenu.ItemSelected -= OnPutItemMenuItemSelected;
        putItemMenu.DisabledPanelPressed -= OnDisabledPutItemPanelPressedInternal;
        DeleteMenuCanvas(putItemMenu);

        itemSlots[lastClickedSlotIndex].ReleaseEmptyButton();
    }
    
    private void OnCoinsMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options)
    {
        commonMenu.MenuClosed -= OnCoinsMenuClosed;
        DeleteMenuCanvas(commonMenu);
    }
    
    /// <summary>
    /// Only real item selections are handled; other wrapper modes log a warning and change nothing.
    /// The item is reserved right away. A temporary image then flies from the panel to the target
    /// slot over 0.16 s, offset by half the slot's size. The menu stays locked until the tween is
    /// killed; at that point the panel refreshes, the temporary image is destroyed and the menu is
    /// unlocked.
    /// </summary>
    private void OnPutItemMenuItemSelected(PutItemMenu putItemMenu, PutItemPanel.CollectableItemsWrapper itemObject, Image itemImageFromPanel)
    {
        if (itemObject.Mode != PutItemPanel.CollectableItemsWrapper.WrapperMode.Item) {
            Debug.LogWarning("Detected no item selection for upgradable menu. Type: " + itemObject.Mode);
            return;
        }
        CollectableItem item = itemObject.Item;
        
        menu.ReservedItems.AddItem(essenceId, item, lastClickedSlotIndex);

        var inventoryItemImagePosition = itemImageFromPanel.transform.position;
        var targetButtonRect = (RectTransform)itemSlots[lastClickedSlotIndex].transform;
        var targetButtonPosition = targetButtonRect.position;
        var image = Instantiate(CommonUIPrefabs.Instance.Image, transform, false);
        var rect = image.rectTransform;
        // Set to ignoreLayout so that any layout group on this panel does not reposition the
        // flying image.
        rect.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        rect.localPosition = rect.InverseTransformPoint(inventoryItemImagePosition);
        image.sprite = itemImageFromPanel.sprite;
        image.SetNativeSize();
        rect.gameObject.SetActive(true);

        menu.Lock();
        rect
                .DOLocalMove(transform.InverseTransformPoint(targetButtonPosition) + (Vector3) targetButtonRect.rect.size / 2, 0.16f)
                .SetEase(Ease.OutBack)
                .OnKill(() => {
                    Refresh();
                    Destroy(rect.gameObject);
                    menu.Unlock();
                });
        // Closing the menu here runs OnPutItemMenuClosed, which removes the handlers and releases
        // the slot button while the image is still flying.
        putItemMenu.RaiseMenuClosed();
    }
    
    /// <summary>
    /// Adds the stored slot index so that overrides know which slot the disabled item was offered
    /// for.
    /// </summary>
    private void OnDisabledPutItemPanelPressedInternal(PutItemPanel panel)
    {
        OnDisabledPutItemPanelPressed(lastClickedSlotIndex, panel);
    }

    protected virtual void OnDisabledPutItemPanelPressed(int slotIndex, PutItemPanel panel)
    {
    }
    
    protected override void OnActivated()
    {
        base.OnActivated();
    }

    /// <summary>
    /// Balloons are closed before deactivation so none remain on screen after the panel hides.
    /// </summary>
    protected override void OnDeactivated()
    {
        CloseAllBalloonMessages();
        base.OnDeactivated();
    }

    protected virtual void OnDestroy()
    {
        Destroy(materialUnitIconBlink);
    }

    /// <summary>
    /// Opens the info balloon only when the toggle turns on and no balloon is open. It is anchored
    /// to the toggle's last child. When the balloon closes by itself, it turns the toggle off, and
    /// that runs the !isOn branch, which clears balloonInfoMessage.
    /// </summary>
    private void OnButtonInfoValueChanged(bool isOn)
    {
        if (balloonInfoMessage == null && isOn) {
            CloseAllBalloonMessages();
            string message = this.GetButtonInfoDescription();
            balloonInfoMessage = MapController.Instance.BalloonMsgManager.SpawnBalloon(
                    message, ButtonInfo.transform.GetChild(ButtonInfo.transform.childCount - 1),
                    Corners.CornerType.top, true, 3);
            balloonInfoMessage.SetTextAlignment(TextAnchor.UpperLeft);
            balloonInfoMessage.Closed += () => buttonInfo.isOn = false;
        } else if(!isOn) {
            CloseAllBalloonMessages();
        }
    }

    protected void OnBackgroundPressed()
    {
        CloseAllBalloonMessages();
    }

    /// <summary>
    /// Clearing the field allows the next toggle press to open a new balloon. Overrides can close
    /// further balloons and should call this base method.
    /// </summary>
    protected virtual void CloseAllBalloonMessages()
    {
        if (balloonInfoMessage != null) {
            balloonInfoMessage.Close();
            balloonInfoMessage = null;
        }
    }
    
    /// <summary>
    /// Placeholder text shown in the info balloon unless a subclass overrides it.
    /// </summary>
    protected virtual string GetButtonInfoDescription()
    {
        return "#button info description#";
    }
}
