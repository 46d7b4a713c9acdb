/*
 * Shows one purchasable product. Init stores the product id, sets the image and the amount text
 * and icon by the packs' chest type, hides the discount badge at zero and fills the price from the
 * store. The buy button requests payment for this product. While enabled, the panel flags the shop
 * and plays a flying coins or packs animation whenever the shop reports a purchase of this panel's
 * own product id.
 */
using Billing;
using System;
using UnityEngine;
using UnityEngine.UI;

public class AssistantPackShopPanel : MonoBehaviour
{
	[SerializeField] private TextV2 textPackCount;
	[SerializeField] private Button buttonBuy;
	[SerializeField] private TextV2 textPrice;
	[SerializeField] private Image packImage;
	[SerializeField] private TextV2 textDiscount;
	[SerializeField] private Image discountImage;
	[SerializeField] private Image titleIcon;
	[SerializeField] private Sprite caseIcon;
	[SerializeField] private Sprite goldIcon;
	[SerializeField] private Image imageLight;

	public ProductId ProductId { get; private set; }

	private void Awake()
	{
		buttonBuy.onClick.AddListener(OnButtonBuyClicked);
	}

	public void Init(ProductId productId, Sprite packSprite, InAppUtils.CommonPacks packInfo)
	{
		ProductId = productId;

		// A null sprite, given when the menu has no image for this index, keeps the prefab's
		// sprite.
		if (packSprite != null)
		{
			packImage.sprite = packSprite;
		}

		int amount = packInfo.GetAmount(productId);

		// Pack shows a plain count with the light; Coins shows formatted money in the coin colour
		// without the light. Any other type only logs, leaving the prefab's text and icon.
		switch (packInfo.ChestType)
		{
			case ChestPlace.ChestType.Pack:
				textPackCount.text = amount.ToString();
				textPackCount.color = Color.white;
				titleIcon.sprite = caseIcon;
				titleIcon.SetNativeSize();
				imageLight.gameObject.SetActive(true);
				break;
			case ChestPlace.ChestType.Coins:
				textPackCount.text = FxMoneyFormatter.FormatMoney(amount, false);
				textPackCount.color = Colors.InGameCurrenciesColors[InGameCurrencies.Coins];
				titleIcon.sprite = goldIcon;
				titleIcon.SetNativeSize();
				imageLight.gameObject.SetActive(false);
				break;
			default:
				Debug.LogError("Undefined type of assistant pack shop panel content: " + packInfo.ChestType, this);
				break;
		}

		int discount = packInfo.GetDiscount(productId);
		textDiscount.text = $"{discount}%";
		// Init only ever deactivates the badge; a nonzero discount leaves it as the prefab has it.
		if (discount == 0)
		{
			discountImage.gameObject.SetActive(false);
		}

		UpdatePrice(StoreService.Instance.GetInAppById(ProductId));
	}

	private void OnEnable()
	{
		Shop.Instance.IsAssistantPackShopPanelActive = true;
		Shop.Instance.CoinPacksBought += OnCoinPackBought;
		Shop.Instance.AssistantPackBought += OnAssistantPackBought;
	}

	private void OnDisable()
	{
		Shop.Instance.IsAssistantPackShopPanelActive = false;
		Shop.Instance.CoinPacksBought -= OnCoinPackBought;
		Shop.Instance.AssistantPackBought -= OnAssistantPackBought;
	}

	private void OnCoinPackBought(ProductId id)
	{
		// Every panel receives every purchase event, so each reacts only to its own product.
		if (id != ProductId) return;

		int coinsAmount = InAppUtils.CoinPacksInfo.GetAmount(id);
		MenuManager.Instance.FlyingMoney.AnimateCoins(packImage.transform.position, coinsAmount);
	}

	private void OnAssistantPackBought(ProductId id)
	{
		if (id != ProductId) return;

		int packAmount = InAppUtils.SupplyPacksInfo.GetAmount(id);
		MenuManager.Instance.FlyingMoney.AnimatePacks(packImage.transform.position, packAmount, titleIcon.sprite);
	}

	private void OnButtonBuyClicked()
	{
		StoreService.Instance.RequestPayment(ProductId);
	}

	public void UpdatePrice(InApp iap)
	{
		// The price must belong to this panel's product: Init passes its own id, and the menu
		// matches ids before calling.
		if (iap.ProductId != ProductId)
		{
			throw new InvalidOperationException();
		}
		this.textPrice.text = iap.PriceString;
	}
}
