/*
 * Shows or hides roof decorations according to the player's coins, stamina or total inventory
 * count. The holder collects its child items once in Awake and subscribes to the three managers'
 * change events. On every change it re-runs each item's check, and each item compares its own
 * threshold with the matching amount and toggles its GameObject.
 */
using System.Linq;
using UnityEngine;

public class BusRoof_Item : MonoBehaviour
{
	[SerializeField] private BusRoof_ItemsHolder.ItemType type;
	[SerializeField] private int minConditionToAppear;
	[SerializeField] private CarLayer.LayerType layer;
	public BusRoof_ItemsHolder.ItemType Type { get { return type; } }
	public CarLayer.LayerType Layer { get { return layer; } }

	/// <summary>
	/// An item is visible when the current amount is at least minConditionToAppear. With a
	/// threshold of 50, 49 coins hide the item and 50 coins show it.
	/// </summary>
	public void CheckShowing()
	{
		bool willShow = false;
		switch (type)
		{
			case BusRoof_ItemsHolder.ItemType.coins:
				willShow = minConditionToAppear <= MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins);
				break;
			case BusRoof_ItemsHolder.ItemType.fuel:
				willShow = minConditionToAppear <= StaminaManager.Instance.Stamina;
				break;
			case BusRoof_ItemsHolder.ItemType.items:
				willShow = minConditionToAppear <= ItemStorage.Instance.AvailableInventory.Sum(x => x.Count);
				break;
		}

		gameObject.SetActive(willShow);
	}
}

public class BusRoof_ItemsHolder : MonoBehaviour
{
	public enum ItemType
	{
		coins,
		items,
		fuel
	}

	private BusRoof_Item[] items;

	public BusRoof_Item[] Items { get { return items; } }

	void Awake()
	{
		// Without includeInactive, this collects only the children that are active at this moment.
		// Items hidden later stay in the array, so they can reappear.
		items = GetComponentsInChildren<BusRoof_Item>();
		MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] += OnCoinsChanged;
		StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
		ItemStorage.Instance.ItemChanged += OnItemChanged;

		CheckShowing();
	}

	void OnDestroy()
	{
		MoneyManager.Instance.CurrencyChanged[InGameCurrencies.Coins] -= OnCoinsChanged;
		StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
		ItemStorage.Instance.ItemChanged -= OnItemChanged;
	}

	private void OnItemChanged()
	{
		CheckShowing();
	}

	private void OnStaminaChanged(int stamina)
	{
		CheckShowing();
	}

	private void OnCoinsChanged(int current, int delta)
	{
		CheckShowing();
	}

	private void CheckShowing()
	{
		if (items == null)
		{
			Debug.LogWarning("BusRoof: items not ready yet");
			return;
		}
		foreach (var item in items)
		{
			item.CheckShowing();
		}
	}
}
