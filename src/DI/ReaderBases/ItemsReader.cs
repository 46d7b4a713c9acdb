/*
 * Defines collectable items read from JSON and a wrapper that pairs an item with a count. FromJson
 * builds an item from one JSON object, and CompareTo sorts items for display. GetValue maps an
 * upgrade type to the matching stat, and IsEffectiveForUnit uses it to test a creature's upgrade
 * slots.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item which can be obtained in game pretty normally
/// </summary>
public class CollectableItem : System.IComparable<CollectableItem>
{
	public CollectableItem(string nId)
	{
		Id = nId;
		// A new item stays common until FromJson reads its type.
		Type = ItemType.CommonItem;
	}

	public string Id { get; private set; }

	public ItemType Type { get; private set; }

	public int ChanceDropExplore { get; private set; }

	public int HealthPoints { get; private set; }

	public int Damage { get; private set; }

	public int BulletDamage { get; private set; }

	public int MoveSpeed { get; private set; }

	public int Fortune { get; private set; }

	public int BuyPrice { get; private set; }

	public int SellPrice { get; private set; }

	/// <summary>
	/// Every key is required, and a missing one is logged and yields null. A bad type name or
	/// number from Enum.Parse or Convert is not caught here.
	/// </summary>
	public static CollectableItem FromJson(string id, Dictionary<string, object> json)
	{
		CollectableItem item = new CollectableItem(id);
		try
		{
			item.Type = (ItemType) System.Enum.Parse(typeof(ItemType), json["type"].ToString());
			item.ChanceDropExplore = System.Convert.ToInt32(json["chanceDropExplore"]);
			item.HealthPoints = System.Convert.ToInt32(json["healthPoints"]);
			item.Damage = System.Convert.ToInt32(json["damage"]);
			item.BulletDamage = System.Convert.ToInt32(json["bulletDamage"]);
			item.MoveSpeed = System.Convert.ToInt32(json["moveSpeed"]);
			item.Fortune = System.Convert.ToInt32(json["fortune"]);
			item.BuyPrice = System.Convert.ToInt32(json["buyPrice"]);
			item.SellPrice = System.Convert.ToInt32(json["sellPrice"]);
		}
		catch (System.Collections.Generic.KeyNotFoundException ex)
		{
			Debug.LogWarning(ex.Message + ex.StackTrace);
			return null;
		}

		return item;
	}

	public override string ToString()
	{
		return Id + " " + Type;
	}

	/// <summary>
	/// The hash comes from Id alone, so items with equal Id hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		return Id.GetHashCode();
	}

	/// <summary>
	/// Rare items sort before common ones. After that, higher HealthPoints, Damage, BulletDamage,
	/// MoveSpeed and Fortune come first, so of two common items with 10 and 5 health, the one with
	/// 10 comes first.
	/// </summary>
	public int CompareTo(CollectableItem other)
	{
		int result = GetItemTypeOrder(Type).CompareTo(GetItemTypeOrder(other.Type));
		if (result != 0) return result;

		result = -HealthPoints.CompareTo(other.HealthPoints);
		if (result != 0) return result;

		result = -Damage.CompareTo(other.Damage);
		if (result != 0) return result;

		result = -BulletDamage.CompareTo(other.BulletDamage);
		if (result != 0) return result;

		result = -MoveSpeed.CompareTo(other.MoveSpeed);
		if (result != 0) return result;

		result = -Fortune.CompareTo(other.Fortune);
		if (result != 0) return result;

		return Type.CompareTo(other.Type);
	}

	private int GetItemTypeOrder(ItemType type)
	{
		switch (type)
		{
			case ItemType.RareItem:
				return 0;
			case ItemType.CommonItem:
			default:
				return 1;
		}
	}

	/// <summary>
	/// Checks slots 0 to 2; one nonzero stat for any of the creature's slot upgrade types is
	/// enough.
	/// </summary>
	public bool IsEffectiveForUnit(CreatureTemplate creature)
	{
		for (int i = 0; i < 3; ++i)
		{
			if (GetValue(UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature)) != 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Any upgrade type not listed, including values outside the enum, throws ArgumentException.
	/// </summary>
	public int GetValue(UnitUpgradeManager.UpgradeType upgradeType)
	{
		switch (upgradeType)
		{
			case UnitUpgradeManager.UpgradeType.Health: return HealthPoints;
			case UnitUpgradeManager.UpgradeType.Melee: return Damage;
			case UnitUpgradeManager.UpgradeType.Ranged: return BulletDamage;
			case UnitUpgradeManager.UpgradeType.Speed: return MoveSpeed;
			case UnitUpgradeManager.UpgradeType.Fortune: return Fortune;
		}

		throw new System.ArgumentException("upgradeType");
	}
}

/// <summary>
/// An item which is an inventory item plus a count. Used for data readers.
/// </summary>
public struct InventoryItem
{
	public InventoryItem(CollectableItem item, int count)
	{
		Item = item;
		Count = count;
	}

	public CollectableItem Item { get; set; }

	public int Count { get; set; }
}
