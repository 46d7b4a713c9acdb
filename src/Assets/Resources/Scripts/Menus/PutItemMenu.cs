/*
 * Shows a pop-up list of collectable items, paints or car parts, placed at an arrow position and
 * with an optional header. Each public Init variant turns its input into CollectableItemsWrapper
 * values and passes them to InternalInit. InternalInit sizes the scroll viewport to fit the space
 * above or below the arrow and shifts the balloon sideways to keep it on screen. It then starts a
 * coroutine that builds pooled panels one frame later, sorts them and orders them in the
 * hierarchy. Panel clicks raise ItemSelected, or DisabledPanelPressed for disabled panels, and
 * OnDisable hands every panel back to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PutItemMenu : CommonMenu
{
	/// <summary>
	/// Both events start as no-op delegates, so OnPanelPressed can invoke them with no null check
	/// when nothing has subscribed.
	/// </summary>
	public event Action<PutItemMenu, PutItemPanel.CollectableItemsWrapper, Image> ItemSelected = (a, b, c) => { };
	public event Action<PutItemPanel> DisabledPanelPressed = (a) => { };
	/// <summary>
	/// Gap kept between the balloon and the left and right edges of the menu rect in
	/// CheckHorizontalMargin.
	/// </summary>
	public const float BalloonScreenPaddingX = 10f;
	public const float MenuBorderWidth = 2f;

	[SerializeField]
	private HorizontalLayoutGroup mainContent;
	[SerializeField]
	private PutItemPanelPool itemPanelsPool;
	[SerializeField]
	private VerticalLayoutGroup itemPanelsParent;
	[SerializeField]
	private ScrollRect scroller;
	[SerializeField]
	private PutItemPanelNoItems prefabPutItemPanelNoItems;
	[SerializeField]
	private SpriteHolder itemsHolder;
	[SerializeField]
	private SpriteHolder barsHolder;
	[SerializeField]
	private SpriteHolder paintsHolder;
	[SerializeField]
	private SpriteHolder carParts;
	[SerializeField]
	private Transform header;
	[SerializeField]
	private TextV2 headerText;
	[SerializeField]
	private Corners corners;

	/// <summary>
	/// Panels currently taken from the pool, in display order once CoDelayedInitItems has sorted
	/// them; OnDisable returns them all and empties the list.
	/// </summary>
	private List<PutItemPanel> panels = new List<PutItemPanel>();
	/// <summary>
	/// Created on first use by SetItemPanelWithoutItemsEnabled and then reused, only toggled
	/// active.
	/// </summary>
	private PutItemPanelNoItems panelWithoutItems;

	protected override void Awake()
	{
		base.Awake();

		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
		scroller.gameObject.AddComponent<ScrollRectWatchDog>();

		// Destroy is deferred to the end of the frame, so childCount stays the same during this
		// loop and every existing child under the panel parent is removed.
		for (int i = 0; i < itemPanelsParent.transform.childCount; i++)
		{
			Destroy(itemPanelsParent.transform.GetChild(i).gameObject);
		}
	}

	public override void Hide()
	{
		base.Hide();
		// Deactivating at once fires OnDisable, which returns the pooled panels before the hide is
		// reported as finished.
		gameObject.SetActive(false);
		RaiseHideFinished();
	}

	public void Init(MissionsStorage.PossibleMissionReward possibleItems, string possibleBadges, Vector3 arrowPosition, Corners.CornerType corner, string headerText = null)
	{
		// Null reward entries are dropped before both queries are built, so items and chances come
		// from the same list and match index by index, as CoDelayedInitItems expects when it pairs
		// chances[i] with items[i].
		var nonNullItems = possibleItems.Items.Where(i => i != null).ToList();
		var items = nonNullItems.Select(p => new PutItemPanel.CollectableItemsWrapper(p.Item, 1, itemsHolder));
		var chances = nonNullItems.Select(p => p.Chance);

		if (!string.IsNullOrEmpty(possibleBadges))
		{
			// The badge string holds a count and a chance separated by a space: "5 30" adds a
			// Badges entry with count 5 and chance 30. Both parts must parse as integers.
			var splittedBadges = possibleBadges.Split(new [] { ' ' });
			items = items.Concat(new [] {
				new PutItemPanel.CollectableItemsWrapper(InGameCurrencies.Badges, int.Parse(splittedBadges[0]), barsHolder)
			});
			chances = chances.Concat(new [] { int.Parse(splittedBadges[1]) });
		}

		InternalInit(items, chances, arrowPosition, null, corner, headerText);
	}

	public void Init(Dictionary<CollectableItem, int> items, Predicate<CollectableItem> isItemFromBattleNeeded,
		Vector3 arrowPosition, Corners.CornerType corner, string headerText = null)
	{
		// Each dictionary pair becomes an InventoryItem that keeps its count, then goes through
		// the inventory overload.
		var invItems = items.Select(c => new InventoryItem(c.Key, c.Value));
		Init(invItems, arrowPosition, isItemFromBattleNeeded, corner, headerText);
	}

	public void Init(IEnumerable<InventoryItem> items, Vector3 arrowPosition,
		Predicate<CollectableItem> isItemFromBattleNeeded = null, Corners.CornerType corner = Corners.CornerType.bottom, string headerText = null)
	{
		// No chances are passed, so every panel built from this list gets a chance of -1.
		var panelItems = items.Select(x => new PutItemPanel.CollectableItemsWrapper(x.Item, x.Count, itemsHolder));
		
		InternalInit(panelItems, null, arrowPosition, isItemFromBattleNeeded, corner, headerText);
	}

	public void InitWithUnlockedPaints(Vector3 arrowPosition, Corners.CornerType corner, 
		string headerText = null)
	{
		// Each unlocked paint is listed once with count 1; the predicate marks the paint
		// PaintManager reports as current as selected.
		var panelItems = PaintManager.Instance.UnlockedPaints.Select(x => 
			new PutItemPanel.CollectableItemsWrapper(x, 1, paintsHolder));
		var isSelected = new Func<PutItemPanel.CollectableItemsWrapper, bool>(item =>
			item.Paint == PaintManager.Instance.Current);

		InternalInit(panelItems, null, arrowPosition, null, corner, headerText, isSelected);
	}

	public void InitWithCarParts(IEnumerable<CarPartId> parts, Vector3 arrowPosition, Corners.CornerType corner,
		string headerText = null, Func<PutItemPanel.CollectableItemsWrapper, bool> isPartSelected = null)
	{
		// Duplicate part ids collapse into counts: the parts A, B, A give A with 2 and B with 1.
		// Dictionary order does not matter, because the panels are sorted later.
		var groupedParts = new Dictionary<CarPartId, int>();
		foreach (var part in parts)
		{
			if (!groupedParts.ContainsKey(part))
			{
				groupedParts.Add(part, 1);
			}
			else
			{
				groupedParts[part]++;
			}
		}

		var panelItems = groupedParts.Select(x => new PutItemPanel.CollectableItemsWrapper(x.Key, x.Value, carParts));
		InternalInit(panelItems, null, arrowPosition, null, corner, headerText, isPartSelected);
	}

	private void InternalInit(IEnumerable<PutItemPanel.CollectableItemsWrapper> items, IEnumerable<int> chances,
		Vector3 arrowPosition, Predicate<CollectableItem> isItemFromBattleNeeded, Corners.CornerType corner, 
		string headerText = null, Func<PutItemPanel.CollectableItemsWrapper, bool> isItemSelected = null)
	{
		// The header is hidden only for null; an empty string still shows it.
		header.gameObject.SetActive(headerText != null);
		if (headerText != null)
		{
			this.headerText.text = headerText;
		}

		corners.Init(corner, mainContent, false, true);
		mainContent.transform.localPosition = arrowPosition;
		// A normalized position of (0, 1) scrolls the list to its top.
		scroller.normalizedPosition = new Vector2(0f, 1f);

		var itemsCount = items.Count();
		panels.Clear();

		RectTransform menuTransform = (RectTransform)transform;
		// GetWorldCorners fills the four corners as bottom-left, top-left, top-right and
		// bottom-right; indices 0, 1 and 3 are read below.
		var menuCorners = new Vector3[4];
		menuTransform.GetWorldCorners(menuCorners);

		var viewportLayout = scroller.viewport.GetComponent<LayoutElement>();

		if (itemsCount == 0)
		{
			SetItemPanelWithoutItemsEnabled(true, isItemFromBattleNeeded);
			// A preferred height of -1 makes the layout ignore this value, so the viewport keeps
			// only the single no-items panel's own size.
			viewportLayout.preferredHeight = -1;
			CheckHorizontalMargin(menuTransform, menuCorners);
		}
		else
		{
			SetItemPanelWithoutItemsEnabled(false);

			// Sizing is defined only for balloons opening up or down; any other corner throws,
			// though the empty-list branch above accepts any corner.
			if (corner != Corners.CornerType.top && corner != Corners.CornerType.bottom)
			{
				throw new ArgumentException("corner is " + corner);
			}

			var balloonPositionY = arrowPosition.y;
			// A top corner measures to the menu's bottom edge (corner 0) and a bottom corner to
			// its top edge (corner 1). The available height is the distance from the arrow to that
			// edge, less 14 and less the header's minimum height when a header is shown.
			var borderY = menuTransform.InverseTransformPoint(
				menuCorners[corner == Corners.CornerType.top ? 0 : 1]).y;
			float viewportMaxHeight = Mathf.Abs(balloonPositionY - borderY) - 14;

			if (headerText != null)
			{
				viewportMaxHeight -= header.GetComponent<LayoutElement>().minHeight;
			}

			// Rows are 44 high with a 1-unit gap between them: 3 items need 3*44+2 = 134. If only
			// 120 fits, the viewport is capped at 120 and the list scrolls.
			float itemsTotalHeight = itemsCount * 44 + (itemsCount - 1);
			viewportLayout.preferredHeight = itemsTotalHeight > viewportMaxHeight ? viewportMaxHeight : itemsTotalHeight;
			CheckHorizontalMargin(menuTransform, menuCorners);

			StartCoroutine(CoDelayedInitItems(items.ToList(), chances != null ? chances.ToList() : null,
				isItemSelected));
		}
	}

	private void CheckHorizontalMargin(RectTransform menuTransform, Vector3[] menuCorners)
	{
		const float durationY = 71;
		// The balloon is taken to reach 71 units to each side of the content's x position.
		float pivotLeftX = mainContent.transform.localPosition.x - durationY;
		float pivotRightX = mainContent.transform.localPosition.x + durationY;

		float leftBorderX = menuTransform.InverseTransformPoint(menuCorners[0]).x + BalloonScreenPaddingX;
		float rightBorderX = menuTransform.InverseTransformPoint(menuCorners[3]).x - BalloonScreenPaddingX;

		float outOfBorderX = 0f;

		// Example: the menu's left edge is at -400, so the border is -390. Content at x = -350 has
		// its left side at -421, so it moves right by 31 to -319. The corner offset of -31 keeps
		// the arrow at its original point. The left side is checked first, so if both sides
		// overflow only the left is corrected.
		if (pivotLeftX < leftBorderX)
		{
			outOfBorderX = leftBorderX - pivotLeftX;
		}
		else if (pivotRightX > rightBorderX)
		{
			outOfBorderX = -(pivotRightX - rightBorderX);
		}

		if (outOfBorderX!= 0f)
		{
			Vector3 localPosition = mainContent.transform.localPosition;
			localPosition.x += outOfBorderX;
			mainContent.transform.localPosition = localPosition;
			corners.SetAnchoredOffset(new Vector2(-outOfBorderX, 0f));
		}
		else
		{
			corners.SetAnchoredOffset(Vector2.zero);
		}
	}

	private IEnumerator CoDelayedInitItems(List<PutItemPanel.CollectableItemsWrapper> items,
		List<int> chances, Func<PutItemPanel.CollectableItemsWrapper, bool> isItemSelected)
	{
		// Panel creation is delayed by one frame after InternalInit has set the viewport size and
		// position.
		yield return null;
		for (int i = 0; i < items.Count; i++)
		{
			// Without a chances list, -1 is passed as the chance.
			int chance = chances != null ? chances[i] : -1;
			bool selected = isItemSelected == null ? false : isItemSelected(items[i]);
			CreateItemPanel(items[i], true, selected, chance);
		}

		// List.Sort uses PutItemPanel's default comparison; UpdatePanelsOrder then makes the
		// sibling order match, which the vertical layout displays.
		panels.Sort();
		UpdatePanelsOrder();
	}

#region MonoBehavior

	void OnDisable()
	{
		if (itemPanelsPool == null)
		{
			return;
		}

		for (int i = panels.Count - 1; i >= 0; i--)
		{
			// Unsubscribing before returning a panel keeps a reused pooled panel from still
			// calling this menu's handler.
			panels[i].PanelClicked -= OnPanelPressed;
			if (panels[i] != null)
			{
				itemPanelsPool.ReturnObject(panels[i]);
			}
		}
		panels.Clear();
	}
#endregion

#region private functions

	private void CreateItemPanel(PutItemPanel.CollectableItemsWrapper wrapper,
		bool isEnabled, bool selected, int chance = -1)
	{
		PutItemPanel panel = itemPanelsPool.Get();
		RectTransform panelRect = (RectTransform)panel.transform;
		// With worldPositionStays false, the panel keeps its local layout values under the new
		// parent.
		panelRect.SetParent(itemPanelsParent.transform, false);
		panel.Init(wrapper, selected, chance);

		// The only shown caller passes true, so pooled panels are created enabled.
		panel.IsDisabled = !isEnabled;
		panel.PanelClicked += OnPanelPressed;
		panels.Add(panel);
	}

	private void SetItemPanelWithoutItemsEnabled(bool isEnabled, Predicate<CollectableItem> isItemFromBattleNeeded = null)
	{
		if (panelWithoutItems == null)
		{
			panelWithoutItems = Instantiate(prefabPutItemPanelNoItems);
			panelWithoutItems.transform.SetParent(itemPanelsParent.transform, false);
		}

		panelWithoutItems.gameObject.SetActive(isEnabled);
		if (isEnabled)
		{
			// Moved to the first sibling so it sits above any other children of the panel parent.
			panelWithoutItems.transform.SetAsFirstSibling();
			panelWithoutItems.Init(this, true, isItemFromBattleNeeded);
		}
	}
	private void UpdatePanelsOrder()
	{
		int index = 0;
		foreach (var panel in panels)
		{
			panel.transform.SetSiblingIndex(index++);
		}
	}
#endregion

#region events
	protected virtual void OnPanelPressed(PutItemPanel panel)
	{
		// Disabled panels report through DisabledPanelPressed and never raise ItemSelected.
		if (panel.IsDisabled)
		{
			DisabledPanelPressed(panel);
			return;
		}

		ItemSelected(this, panel.ItemObject, panel.ItemIcon);
	}
	#endregion
}
