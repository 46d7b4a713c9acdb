/*
 * Builds the shop window. Awake spawns one panel per supply-pack product and one per coin-pack
 * product, then instantiates the content prefab that matches the active shop bundle. Show scrolls
 * to the spot chosen by openState, which Init sets beforehand, and refreshes the open button from
 * the unopened "shop_box1" count. While enabled, the menu listens to store and shop events: price
 * info updates the matching panel, and a bought bundle scrolls the content out and switches to the
 * no-content layout. Opening a pack presents AssistantPackOpenMenu and flags a synchronization on
 * hide.
 */
using Billing;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AssistantPackShopMenu : WindowMenu
{
	[SerializeField] private TextV2 caption;
	[SerializeField] private HorizontalLayoutGroup groupPanelsCases;
	[SerializeField] private Button casesPanelButton;
	[SerializeField] private Button casesPanelCaptionButton;
	[SerializeField] private HorizontalLayoutGroup groupPanelsGold;
	[SerializeField] private Button goldPanelButton;
	[SerializeField] private Button goldPanelCaptionButton;
	[SerializeField] private AssistantPackShopPanel panelPrefab;
	[SerializeField] private Button buttonOpen;
	[SerializeField] private GreenGlow buttonOpenGlow;
	[SerializeField] private TextV2 textButtonOpen;
	[SerializeField] private Image imageNotifHasPacks;
	[SerializeField] private TextV2 textPacksCount;
	[SerializeField] private TextV2 caseTitle;
	[SerializeField] private TextV2 caseDescription;
	[SerializeField] private TextV2 goldTitle;
	[SerializeField] private TextV2 goldDescription;
	[SerializeField] private List<Sprite> packsImages;
	[SerializeField] private List<Sprite> goldImages;
	[SerializeField] private RectTransform contentHolder;
	[SerializeField] private RectTransform scrollLimiter;
	[SerializeField] private List<AssistantPackShopContent.ShopContent_relation> contentList;
	[SerializeField] private ScrollRect scrollRect;
	[SerializeField] private RectTransform wideMask;
	[SerializeField] private VerticalLayoutGroup scrollGroup;
	[SerializeField] private CanvasGroup contentCanvas;

	[SerializeField] private float contentHideBeforeStart;
	[SerializeField] private float contentHideTimeHide;
	[SerializeField] private float contentHideTimeBack;
	[SerializeField] private Ease contentHideEase;
	[SerializeField] private Ease contentBackEase;

	/// <summary>
	/// Panels from both groups share one list, so a price reply is searched across cases and gold
	/// alike.
	/// </summary>
	private List<AssistantPackShopPanel> panels = new List<AssistantPackShopPanel>();
	/// <summary>
	/// Set only when the open menu was presented; cleared on every Show.
	/// </summary>
	private bool needSyncOnHide;
	private AssistantPackShopContent.ContentType currentContentType;
	private AssistantPackShopContent spawnedContent;
	/// <summary>
	/// Stays at Top, the first enum member, if Init is never called.
	/// </summary>
	private OpenState openState;

	protected override void Awake()
	{
		base.Awake();

		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
		buttonOpen.onClick.AddListener(OnButtonOpenClicked);
		casesPanelButton.onClick.AddListener(OnCasesScrollButtonClick);
		casesPanelCaptionButton.onClick.AddListener(OnCasesScrollButtonClick);
		goldPanelButton.onClick.AddListener(OnGoldScrollButtonClick);
		goldPanelCaptionButton.onClick.AddListener(OnGoldScrollButtonClick);

		// Within each group, the panel index i also picks the sprite from that group's list.
		SpawnPanels(InAppUtils.SupplyPacksInfo, groupPanelsCases, packsImages);
		SpawnPanels(InAppUtils.CoinPacksInfo, groupPanelsGold, goldImages);
		SpawnContent();
	}

	public void Init(OpenState openState)
	{
		this.openState = openState;
	}

	private void SpawnPanels(InAppUtils.CommonPacks packs, HorizontalLayoutGroup holder, List<Sprite> sprites)
	{
		// Destroy is deferred to the end of the frame, so indexing over the children while
		// destroying them still visits each one.
		for (int i = 0; i < holder.transform.childCount; i++)
		{
			Destroy(holder.transform.GetChild(i).gameObject);
		}

		for (int i = 0; i < packs.IAPCount; i++)
		{
			var panel = Instantiate(panelPrefab);
			panel.transform.SetParent(holder.transform, false);

			var productId = packs.GetProductId(i);
			panel.Init(productId, GetPackImage(sprites, i), packs);
			panels.Add(panel);
		}
	}

	private void SpawnContent()
	{
		// The RandomCoinsBundle category is checked first, so any bundle in it maps to
		// coinsShopBundle whatever its type. Other bundles go through the switch, and an unlisted
		// type throws out of Awake.
		if (Shop.GetShopBundleCategory(Shop.Instance.ActiveShopBundle) == Shop.ShopBundleCategory.RandomCoinsBundle)
		{
			currentContentType = AssistantPackShopContent.ContentType.coinsShopBundle;
		}
		else
		{
			switch (Shop.Instance.ActiveShopBundle)
			{
				case Shop.ShopBundleType.None: currentContentType = AssistantPackShopContent.ContentType.none; break;
				case Shop.ShopBundleType.Starter: currentContentType = AssistantPackShopContent.ContentType.starterPack; break;
				case Shop.ShopBundleType.Swat: currentContentType = AssistantPackShopContent.ContentType.swatShopBundle; break;
				case Shop.ShopBundleType.Circus: currentContentType = AssistantPackShopContent.ContentType.circusShopBundle; break;
				default: throw new System.Exception("AssistantPackShopMenu. Unexpected active shop bundle: " + Shop.Instance.ActiveShopBundle);
			}
		}

		bool contentTypeIsNone = currentContentType == AssistantPackShopContent.ContentType.none;
		// Without content, the scroll limiter takes the holder's place in the layout;
		// CoHideContent later relies on its preferred height.
		contentHolder.gameObject.SetActive(!contentTypeIsNone);
		scrollLimiter.gameObject.SetActive(contentTypeIsNone);
		if (contentTypeIsNone) return;

		var content = contentList.FirstOrDefault(c => c.ContentType == currentContentType);
		// A type missing from contentList only logs a warning, leaving the holder active but
		// empty.
		if (content == null)
		{
			Debug.LogWarning("Detected defined content but, content list not contains this key. Current content: " + currentContentType);
			return;
		}

		spawnedContent = Instantiate(content.Content);
		spawnedContent.transform.SetParent(contentHolder.transform, false);
	}

	private Sprite GetPackImage(List<Sprite> sprites, int index)
	{
		// For example, with 3 sprites, index 3 logs a warning and returns null, and the panel then
		// keeps its prefab sprite.
		if (sprites.Count > index)
		{
			return sprites[index];
		}

		Debug.LogWarning($"Not found image for pack with index {index}", this);
		return null;
	}

	public override void Show()
	{
		base.Show();
		needSyncOnHide = false;

		Shop.Instance.ShopContentViewed();
		UpdateOpenButton();

		switch (openState)
		{
			case OpenState.Top:
				SetScrollToTop();
				break;
			case OpenState.Items:
				StartCoroutine(CoSetScrollToItems());
				break;
			case OpenState.Bottom:
				SetScrollToBottom();
				break;
			case OpenState.ShopButton:
				// On the first visit through the shop button, the view jumps to the bottom and
				// then scrolls up. ScrollToPosition(0, maskHeight) computes -0 - mask/2 + mask/2 =
				// 0, so it animates to anchored Y 0, the top, over 2 s after a 0.5 s delay.
				if (Shop.Instance.IsViewedByShopButton)
				{
					SetScrollToTop();
				}
				else
				{
					SetScrollToBottom();
					Shop.Instance.MarkAsViewedByShopButton();
					ScrollToPosition(0, wideMask.sizeDelta.y, 2f, 0.5f);
				}
				break;
			default:
				throw new System.Exception("Unexpected scroll state at shop: " + openState);
		}
	}

	public override void Hide()
	{
		base.Hide();

		// Synchronizes only if the open menu was presented since the last Show, which can change
		// the pack count.
		if (needSyncOnHide)
		{
			SyncManager.Instance.Synchronize();
		}
	}

	private void OnEnable()
	{
		// Texts are reread on every enable, so a language change shows on the next opening.
		caption.text = LocalizationManager.Instance.Get("gui.menu.shop.title");
		textButtonOpen.text = LocalizationManager.Instance.Get("gui.btn.open");
		caseTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.casePanelTitle");
		caseDescription.text = LocalizationManager.Instance.Get("gui.menu.shop.casePanelDescription");
		goldTitle.text = LocalizationManager.Instance.Get("gui.menu.shop.goldPanelTitle");
		goldDescription.text = LocalizationManager.Instance.Get("gui.menu.shop.goldPanelDescription");

		// Prices are requested only after subscribing, so the replies reach OnProductInfoReceived.
		StoreService.Instance.ProductInfoReceived += OnProductInfoReceived;
		Game.Instance.ApplicationResumed += OnApplicationResumed;
		Shop.Instance.AssistantPacksCountChanged += OnAssistantPacksCountChanged;
		Shop.Instance.ShopBundleBought += OnShopBundleBought;
		StoreService.Instance.RequestPrices();
	}

	private void OnDisable()
	{
		StoreService.Instance.ProductInfoReceived -= OnProductInfoReceived;
		Game.Instance.ApplicationResumed -= OnApplicationResumed;
		Shop.Instance.AssistantPacksCountChanged -= OnAssistantPacksCountChanged;
		Shop.Instance.ShopBundleBought -= OnShopBundleBought;
	}

	private void OnProductInfoReceived(InApp iap)
	{
		// Replies for products with no panel are ignored; UpdatePrice would throw for a mismatched
		// id.
		var panel = panels.Find(p => p.ProductId == iap.ProductId);
		if (panel != null)
		{
			panel.UpdatePrice(iap);
		}
	}

	private void OnApplicationResumed()
	{
		// When user has been returned from app store into the game via cancelling the purchase
		StoreService.Instance.RequestPrices();
	}

	private void OnAssistantPacksCountChanged()
	{
		UpdateOpenButton();
	}

	private void OnButtonOpenClicked()
	{
		// With no pack, only a warning is shown; the open menu is where packs are consumed.
		if (Shop.Instance.GetUnopenedAssistantPacksCount("shop_box1") == 0)
		{
			WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.shop.warningBuyToOpen"));
		}
		else
		{
			MenuManager.Instance.Present<AssistantPackOpenMenu>();
			// Assistant packs count will be synced, so sync on hide
			needSyncOnHide = true;
		}
	}

	private void UpdateOpenButton()
	{
		int unopenedCount = Shop.Instance.GetUnopenedAssistantPacksCount("shop_box1");
		bool activeButton = unopenedCount > 0;
		// The replacer is enabled only when the count is zero, while the badge and glow show only
		// when it is positive.
		buttonOpen.GetComponent<MaterialGroupReplacer>().enabled = !activeButton;
		imageNotifHasPacks.gameObject.SetActive(activeButton);

		textPacksCount.text = unopenedCount.ToString();
		buttonOpenGlow.gameObject.SetActive(activeButton);
	}

	#region Shop bundle
	private void OnShopBundleBought(Shop.ShopBundleType bundle, List<CreatureTemplate.CreatureType> unlockedUnits)
	{
		// With no content shown, there is nothing to scroll away.
		if (currentContentType == AssistantPackShopContent.ContentType.none) return;

		StartCoroutine(CoHideContent());
	}

	private IEnumerator CoHideContent()
	{
		// Locking the menu and disabling scrollRect stop user input from fighting the animation
		// until Unlock.
		Lock();
		scrollRect.enabled = false;
		yield return new WaitForSeconds(contentHideBeforeStart);
		spawnedContent.PrepareToHide();

		// For example, with a 600-high holder and a 200-high limiter, the content first moves to Y
		// 600, pushing the holder out of view, then back to 400. That leaves the limiter's height
		// in view once the holder is swapped for it.
		float scrollLimiterH = scrollLimiter.GetComponent<LayoutElement>().preferredHeight;
		float hidePos = contentHolder.sizeDelta.y;
		float stopPos = hidePos - scrollLimiterH;
		Sequence s = DOTween.Sequence().SetAutoKill().Pause();
		s.Append(scrollRect.content.DOAnchorPosY(hidePos, contentHideTimeHide).SetEase(contentHideEase));
		// Alpha = 0 for content canvas has been added to prevent ScrollRect non-disabling bug.
		// When the surface of the content become unclickable after disablig it, ScrollRect will not be disabled 
		// and will scroll down if swype the surface from bottom to top, and the player will see blank space
		s.AppendCallback(() => contentCanvas.alpha = 0);
		s.Append(scrollRect.content.DOAnchorPosY(stopPos, contentHideTimeBack).SetEase(contentBackEase));
		s.Play();

		yield return s.WaitForCompletion();
		// Once cleared to none, later bundle purchases skip CoHideContent.
		currentContentType = AssistantPackShopContent.ContentType.none;
		contentHolder.gameObject.SetActive(false);
		scrollLimiter.gameObject.SetActive(true);
		scrollRect.enabled = true;
		SetScrollToTop();
		Unlock();
	}
	#endregion

	#region Panels scrolls
	private void SetScrollToTop()
	{
		scrollRect.verticalNormalizedPosition = 1;
	}

	private void SetScrollToBottom()
	{
		scrollRect.verticalNormalizedPosition = 0;
	}

	private IEnumerator CoSetScrollToItems()
	{
		// If the holder has no height yet, the coroutine waits a single frame before measuring; it
		// does not retry.
		if (contentHolder.sizeDelta.y <= 0) yield return null;

		if (currentContentType == AssistantPackShopContent.ContentType.none)
		{
			SetScrollToTop();
		}
		else
		{
			// For example, with content 2000 high and mask 1031, the distance is 2000 - 1000 =
			// 1000. A 400 holder gives 0.4 and a normalized position of 0.6, so the view scrolls
			// down by the holder's share.
			float contentDistance = scrollRect.content.sizeDelta.y - (wideMask.sizeDelta.y - 31f);
			float relativeSize = contentHolder.sizeDelta.y / contentDistance;

			scrollRect.verticalNormalizedPosition = 1 - relativeSize;
		}
	}

	private void OnCasesScrollButtonClick()
	{
		ScrollToTransform(groupPanelsCases.transform);
	}

	private void OnGoldScrollButtonClick()
	{
		ScrollToTransform(groupPanelsGold.transform);
	}

	private void ScrollToTransform(Transform targetTransform)
	{
		// The cast throws if the target is not a RectTransform; both callers pass layout groups.
		RectTransform rt = (RectTransform)targetTransform;
		float targetY = rt.anchoredPosition.y;
		float targetHeight = rt.sizeDelta.y;

		ScrollToPosition(targetY, targetHeight, 0.4f, 0);
	}

	private void ScrollToPosition(float targetY, float targetHeight, float duration, float delay)
	{
		float maskHeight = wideMask.sizeDelta.y;
		float totalContentHeight = scrollRect.content.sizeDelta.y - maskHeight;
		// This centres the target in the mask. For example, a group at Y -800 that is 300 high,
		// with a 1000 mask, gives 800 - 500 + 150 = 450. The result is clamped to content height
		// minus mask height, so the view cannot scroll past the bottom.
		float targetPos = -targetY - maskHeight / 2 + targetHeight / 2;
		if (targetPos > totalContentHeight) targetPos = totalContentHeight;

		Lock();
		// The high-FPS request is popped in OnKill, and Unlock runs on completion.
		FpsManager.Instance.PushHighFps("shopMenu_autoscrollFromBottomToTop");
		var s = DOTween.Sequence();
		if (delay > 0)
		{
			s.AppendInterval(delay);
		}
		s.Append(scrollRect.content.DOAnchorPosY(targetPos, duration).SetEase(Ease.InOutQuart));
		s.OnComplete(Unlock);
		s.OnKill(() => FpsManager.Instance.PopFps("shopMenu_autoscrollFromBottomToTop"));
	}
	#endregion

	public enum OpenState
	{
		Top,
		Items,
		Bottom,
		ShopButton
	}
}
