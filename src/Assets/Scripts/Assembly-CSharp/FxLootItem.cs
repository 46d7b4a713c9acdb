/*
 * Shows a loot box that opens on click or after a timeout, plays a pickup animation and spawns an
 * FxEarnedItem. Init records the item and sets the glow sprite. FixedUpdate steps the animator by
 * hand and triggers OpenTheBox after timeToAutoPick. Opening hands animation events to
 * OnAnimationEvent, which counts them. The first event hides the button, the second spawns the
 * earned-item icon, and the third fades the icon. After the fade the object raises Opened and
 * destroys itself.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FxLootItem : MonoBehaviour
{
	private const string StartAnimationPrefix = "start_";

	private const string ItemsPrefix = "items";

	private const string PickUpPrefix = "_pickup";

	[SerializeField]
	private Button button;

	[SerializeField]
	private SpriteRenderer icon;

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private AnimationEventHandler animationHandler;

	[SerializeField]
	private FxEarnedItem earnedItemIcon;

	[SerializeField]
	private SpriteRenderer lighting;

	[SerializeField]
	private Sprite basicItemLight;

	[SerializeField]
	private Sprite rareItemLight;

	[SerializeField]
	private Sprite badgesLight;

	private CollectableItem item;

	private CarPartId carPart;

	private PaintManager.Paint paint = PaintManager.Paint.none;

	private InGameCurrencies currency = InGameCurrencies.None;

	private float started;

	private bool giveItemOnOpen;

	private bool isAlreadyOpened;

	private int itemCount;

	private int handlerCount;

	private float timeToAutoPick = 2f;

	/// <summary>
	/// Starting with an empty delegate means Opened is never null when invoked.
	/// </summary>
	public event Action Opened = delegate
	{
	};

	private void Awake()
	{
		isAlreadyOpened = false;
		started = Time.fixedTime;
		// The animator is disabled so it only advances through the manual Update in FixedUpdate,
		// on fixed time.
		animator.enabled = false;
		animator.Play("start_items", 0, 0f);
	}

	private void Start()
	{
		button.onClick.AddListener(OpenTheBox);
	}

	public void Init(object item, int itemCount, float timeToAutoPick, bool giveItemOnOpen)
	{
		this.itemCount = itemCount;
		this.timeToAutoPick = timeToAutoPick;
		this.giveItemOnOpen = giveItemOnOpen;
		// The runtime type selects the loot kind. Anything else leaves every kind unset, and
		// GetItemName then logs an error.
		if (item is CollectableItem)
		{
			this.item = (CollectableItem)item;
		}
		else if (item is CarPartId)
		{
			carPart = (CarPartId)item;
		}
		else if (item is PaintManager.Paint)
		{
			paint = (PaintManager.Paint)item;
		}
		else if (item is int)
		{
			// An int means badges. The value replaces itemCount, and the method returns before the
			// rarity-based glow is chosen.
			currency = InGameCurrencies.Badges;
			this.itemCount = (int)item;
			lighting.sprite = badgesLight;
			return;
		}
		ItemType itemType = ItemType.CommonItem;
		if (this.item != null)
		{
			itemType = this.item.Type;
		}
		else if (carPart != 0)
		{
			CarPartsManager.CarPartInfo carPartInfo = CarPartsManager.Instance.GetCarPartInfo(carPart, true);
			if (carPartInfo != null)
			{
				itemType = carPartInfo.Type;
			}
		}
		lighting.sprite = ((itemType == ItemType.CommonItem) ? basicItemLight : rareItemLight);
	}

	private void FixedUpdate()
	{
		animator.Update(Time.fixedDeltaTime);
		// This keeps calling OpenTheBox every step after the timeout, and isAlreadyOpened makes
		// the repeat calls do nothing.
		if (Time.fixedTime >= started + timeToAutoPick)
		{
			OpenTheBox();
		}
	}

	public void OpenTheBox()
	{
		if (!isAlreadyOpened)
		{
			isAlreadyOpened = true;
			if (giveItemOnOpen)
			{
				// The item is stored on open only when requested. This step uses the
				// CollectableItem id.
				ItemStorage.Instance.AddItem(item.Id, itemCount);
			}
			animator.Play("start_items_pickup");
			// Events from the pickup animation are routed here only after opening, so events from
			// the start animation are not counted.
			animationHandler.AnimationEvent = OnAnimationEvent;
		}
	}

	private void OnAnimationEvent()
	{
		handlerCount++;
		// A count of 1 or 2 picks a pickup step, and any later event starts the fade.
		if (handlerCount <= 2)
		{
			OnItemPickupTriggered(handlerCount);
		}
		else
		{
			OnItemPickupCompleted();
		}
	}

	private void OnItemPickupTriggered(int handlerCount)
	{
		if (handlerCount == 1)
		{
			button.gameObject.SetActive(false);
			return;
		}
		FxEarnedItem fxEarnedItem = UnityEngine.Object.Instantiate(earnedItemIcon);
		Vector3 position = icon.transform.position;
		// The icon is spawned 56 units above and slightly nearer on Z. Its rise of 0.7 s and fade
		// of 0.3 s are much shorter than the prefab defaults.
		position.y += 56f;
		position.z += -0.01f;
		fxEarnedItem.transform.position = position;
		fxEarnedItem.ItemName = GetItemName();
		fxEarnedItem.ItemCount = itemCount;
		fxEarnedItem.CrackLifeTime = 700;
		fxEarnedItem.HidingLifeTime = 300;
		SoundManager.Instance.DoLoot();
	}

	private string GetItemName()
	{
		// The checks run in a fixed order: item, car part, paint, then currency. The returned name
		// is the sprite key that FxEarnedItem looks up.
		if (item != null)
		{
			return item.Id;
		}
		if (carPart != 0)
		{
			return carPart.ToString();
		}
		if (paint != PaintManager.Paint.none)
		{
			return PaintManager.SpriteName(paint);
		}
		if (currency != InGameCurrencies.None)
		{
			return currency.ToString().ToLower();
		}
		Debug.LogError("FxLootItem: cant get sprite, loot type undefined", this);
		return string.Empty;
	}

	private void OnItemPickupCompleted()
	{
		TweenSettingsExtensions.OnComplete<Tweener>(DOTween.To(() => icon.color, delegate(Color c)
		{
			// Fades the icon to fully transparent white over 0.3 s.
			icon.color = c;
		}, new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0), 0.3f), new TweenCallback(OnFadeCompleted));
	}

	private void OnFadeCompleted()
	{
		this.Opened();
		UnityEngine.Object.Destroy(gameObject);
	}
}
