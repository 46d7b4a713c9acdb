/*
 * Shows one item that the trader sells and handles buying it for coins. Init builds the visuals
 * from the reward first, then stores the slot id, reward and count, prices the item through
 * SellerManager and wires the buy button. Buying removes the coins and plays a flying animation to
 * a currency bar or a bottom-menu button. It then counts the sale, hides the panel once the slot's
 * limit is reached, raises ItemBought and adds the goods to the matching storage. When there are
 * too few coins, the coins currency menu is opened instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SellerMenuPanel : MonoBehaviour
{
    /// <summary>
    /// Starts with an empty handler, so ItemBought(id) can be raised without a null check even if
    /// nobody has subscribed.
    /// </summary>
    public event Action<int> ItemBought = (int a) => { };

    [SerializeField]
    private Image           imageIcon;
    [SerializeField]
    private TextV2          textCount;
    [SerializeField]
    private TextV2          textName;

    [SerializeField]
    private SmallCharacteristicPanel[]  smallCharPanels;

    [SerializeField]
    private SpriteHolder    spriteHolderItems;
    [SerializeField]
    private SpriteHolder    spriteHolderCarParts;
    [SerializeField]
    private SpriteHolder    spriteHolderPaints;
    [SerializeField]
    private Sprite          spriteStaminaBig;

    [SerializeField]
    private Button          buyButton;
    [SerializeField]
    private CostNameplate   costText;
    [SerializeField]
    private Image           imageLight;
    [SerializeField]
    private SpriteHolder    spriteHolderLights;
    [SerializeField]
    private HorizontalLayoutGroup groupAwardAmount;

    [SerializeField]
    private Sprite          carpartSprite;
    [SerializeField]
    private Sprite          packSprite;
    [SerializeField]
    private Sprite          badgesSprite;

    /// <summary>
    /// Icon chosen in CommonInit. OnButtonBuyClicked also uses it, repeated once per unit, for the
    /// flying-items animation.
    /// </summary>
    private Sprite          sprite;

    private int                         id;
    private int                         cost;
    private int                         count;
    private Reward                      reward;
    private CreatureTemplate.CreatureType    unitId;

    public void Init(int id, Reward reward, int count)
    {
        // Visual setup runs from the arguments first. The fields must be assigned before
        // UpdateCost, because GetCost reads reward and id.
        Init(reward, count);
        this.id = id;
        this.reward = reward;
        this.count = count;

        UpdateCost();

        buyButton.onClick.AddListener(OnButtonBuyClicked);


        // Car parts get the fixed carpartSprite with the light Animator turned off. Every other
        // type gets a light sprite from OpenPlace.GetLightSprite with the Animator on.
        if (reward.RewardType == ChestPlace.ChestType.CarPart)
            imageLight.sprite = carpartSprite;
        else
            imageLight.sprite = OpenPlace.GetLightSprite(reward, spriteHolderLights);

        imageLight.GetComponent<Animator>().enabled = reward.RewardType != ChestPlace.ChestType.CarPart;

        // The amount group is shown only for Stamina rewards.
        groupAwardAmount.gameObject.SetActive(reward.RewardType == ChestPlace.ChestType.Stamina);

        // A slot whose sell limit was reached earlier starts hidden. TraderMenu treats inactive
        // panels as unavailable when it picks its captions.
        if (SellerManager.Instance.IsSellsLimitReached(id))
            gameObject.SetActive(false);
    }

    private void OnButtonBuyClicked()
    {
        // Having exactly the cost is enough, because the check uses >=.
        if (MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins) >= cost)
        {
            List<Sprite> itemSprites = new List<Sprite>();
            // One sprite entry per unit, so a count of 3 sends three identical sprites flying.
            for (int i = 0; i < count; i++)
                itemSprites.Add(sprite);

            MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, cost);

            Image flyToImage = null;

            // Stamina, Coins and Badges use their own currency animation from the icon position.
            // Items, CarPart, Paint, Buff and Pack instead set a bottom-bar target for
            // AnimateItems. Any other type throws.
            switch (reward.RewardType)
            {
                case (ChestPlace.ChestType.Stamina):
                    MenuManager.Instance.FlyingMoney.AnimateStamina(imageIcon.transform.position, count);
                    break;
                case (ChestPlace.ChestType.Items):
                    flyToImage = MenuManager.Instance.BottomButtonsPanel.TeamButton.image;
                    break;
                case (ChestPlace.ChestType.CarPart):
                case (ChestPlace.ChestType.Paint):
                    flyToImage = MenuManager.Instance.BottomButtonsPanel.BusUpgradeButton.image;
                    break;
                case (ChestPlace.ChestType.Buff):
                    flyToImage = MenuManager.Instance.BottomButtonsPanel.BuffsDestination.image;
                    break;
                case (ChestPlace.ChestType.Pack):
                    flyToImage = MenuManager.Instance.BottomButtonsPanel.ShopButton.image;
                    break;
                case (ChestPlace.ChestType.Coins):
                    MenuManager.Instance.FlyingMoney.AnimateCoins(imageIcon.transform.position, count);
                    break;
                case (ChestPlace.ChestType.Badges):
                    MenuManager.Instance.FlyingMoney.AnimateBadges(imageIcon.transform.position, count);
                    break;

                default:
                    throw new InvalidOperationException("Unexpected reward in SellerMenuPanel: " + reward.RewardType);
            }

            if (flyToImage != null)
                MenuManager.Instance.FlyingMoney.AnimateItems(imageIcon.transform.position, flyToImage, itemSprites);

            // The sale is counted and the panel hides before ItemBought is raised, so a listener
            // that checks panel visibility sees the updated state.
            SellerManager.Instance.AddSellCount(id);
            if (SellerManager.Instance.IsSellsLimitReached(id))
                gameObject.SetActive(false);

            ItemBought(id);

            SendBoughtItemToStorage();
        }
        else
            MenuManager.Instance.Present<CurrenciesMenu>(menu =>
            {
                menu.Init(InGameCurrencies.Coins);
            });
    }

    /// <summary>
    /// Public so that the owning menu can re-price the slot after a purchase. It updates both the
    /// stored cost and the displayed nameplate.
    /// </summary>
    public void UpdateCost()
    {
        cost = GetCost();
        costText.SetCost(InGameCurrencies.Coins, cost);
    }

    /// <summary>
    /// The base price comes from the reward's data and is then passed with the slot id through
    /// SellerManager.GetSellPrice. Only CarPart, Items, Stamina, Pack and Badges have a price, so
    /// Init throws for any other type.
    /// </summary>
    private int GetCost()
    {
        int cost = 0;
        switch (reward.RewardType)
        {
            case (ChestPlace.ChestType.CarPart):
                cost = reward.CarPart.SellPrice;
                break;
            case (ChestPlace.ChestType.Items):
                cost = reward.Item.SellPrice;
                break;
            case (ChestPlace.ChestType.Stamina):
                cost = reward.StaminaDrop.Cost;
                break;
            case (ChestPlace.ChestType.Pack):
                cost = reward.Pack.Cost;
                break;
            case (ChestPlace.ChestType.Badges):
                cost = reward.Currency.Cost;
                break;

            default:
                throw new InvalidOperationException("SellerMenuPanel unsupported itemType: " + reward.RewardType);
        }

        cost = SellerManager.Instance.GetSellPrice(id, cost);
        return cost;
    }

    /// <summary>
    /// Items add exactly one unit. Stamina adds the panel's count, while Pack and Badges use the
    /// counts stored in the reward. Unlisted types only log a warning.
    /// </summary>
    private void SendBoughtItemToStorage()
    {
        switch (reward.RewardType)
        {
            case (ChestPlace.ChestType.CarPart):
                CarPartsManager.Instance.AddOwnedPart(reward.CarPart.Id);
                break;
            case (ChestPlace.ChestType.Items):
                ItemStorage.Instance.AddItem(reward.Item.Id, 1);
                break;
            case (ChestPlace.ChestType.Stamina):
                StaminaManager.Instance.AddToStash(count);
                break;
            case (ChestPlace.ChestType.Pack):
                Shop.Instance.AddUnopenedPack(reward.Pack.Key, reward.Pack.Count);
                break;
            case (ChestPlace.ChestType.Badges):
                MoneyManager.Instance.AddCurrencyToStash(InGameCurrencies.Badges, reward.Currency.Count);
                break;

            default:
                Debug.LogWarning("SellerMenuPanel unsupported itemType: " + reward.RewardType);
                break;
        }
    }

    /// <summary>
    /// Fills the icon and count through CommonInit, then the name and any type-specific layout. It
    /// throws for types without a case here, such as Coins or Buff.
    /// </summary>
    private void Init(Reward reward, int count)
    {
        CommonInit(reward, count);

        switch (reward.RewardType)
        {
            case (ChestPlace.ChestType.Items):
                InitItem(reward.Item);
                break;
            case (ChestPlace.ChestType.CarPart):
                InitCarPart(reward.CarPart.Id);
                break;
            case (ChestPlace.ChestType.Stamina):
                InitStamina(reward.StaminaDrop.DropType);
                break;
            case (ChestPlace.ChestType.Paint):
                InitPaint();
                break;
            case (ChestPlace.ChestType.Pack):
                InitPack();
                break;
            case (ChestPlace.ChestType.Badges):
                InitBadges();
                break;

            default:
                throw new InvalidOperationException("Unsupported itemType in reward panel: " + reward.RewardType);
        }
    }

    private void CommonInit(Reward reward, int count)
    {
        // Cleared first so that an unsupported type leaves it null, and the icon keeps its
        // previous sprite.
        sprite = null;

        switch (reward.RewardType)
        {
            case (ChestPlace.ChestType.CarPart):
                sprite = spriteHolderCarParts.GetSprite(reward.CarPart.Id.ToString());
                break;
            case (ChestPlace.ChestType.Items):
                sprite = spriteHolderItems.GetSprite(reward.Item.Id);
                break;
            case (ChestPlace.ChestType.Stamina):
                sprite = spriteStaminaBig;
                break;
            case (ChestPlace.ChestType.Paint):
                sprite = spriteHolderPaints.GetSprite(PaintManager.SpriteName(reward.Paint));
                break;
            case (ChestPlace.ChestType.Pack):
                sprite = packSprite;
                break;
            case (ChestPlace.ChestType.Badges):
                sprite = badgesSprite;
                break;

            default:
                Debug.LogWarning("Unsupported itemType in reward panel: " + reward.RewardType);
                break;
        }

        if (sprite != null)
        {
            imageIcon.sprite = sprite;
            imageIcon.SetNativeSize();
        }

        // The count label is visible only above 1, although its text is always updated.
        textCount.gameObject.SetActive(count > 1);
        textCount.text = count.ToString();

        // All characteristic panels are hidden here. Only the Items path hands them on to
        // SmallCharacteristicPanel.InitUnitParamPanels.
        for (int i = 0; i < smallCharPanels.Length; i++)
            smallCharPanels[i].gameObject.SetActive(false);
    }

    private void InitItem(CollectableItem item)
    {
        // The localization key is "item." followed by the item id.
        textName.text = LocalizationManager.Instance.Get("item." + item.Id);
        SmallCharacteristicPanel.InitUnitParamPanels(item, smallCharPanels);
    }

    private void InitCarPart(CarPartId partId)
    {
        textName.text = LocalizationManager.Instance.Get("carpart." + partId);
    }

    private void InitPaint()
    {
        textName.text = LocalizationManager.Instance.Get("item.item_paint");
    }

    private void InitPack()
    {
        // Pack and Badges icons are moved to a fixed anchored position of (0, -62).
        imageIcon.rectTransform.anchoredPosition = new Vector2(0f, -62f);
        textName.text = LocalizationManager.Instance.Get("gui.menu.seller.pack");
    }

    private void InitBadges()
    {
        imageIcon.rectTransform.anchoredPosition = new Vector2(0f, -62f);
        textName.text = LocalizationManager.Instance.Get("gui.menu.seller.badges");
    }

    private void InitStamina(StaminaManager.StaminaDropType staminaType)
    {
        textName.text = StaminaManager.Instance.GetStaminaDropName(staminaType);
    }
}
