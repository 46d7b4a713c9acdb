/*
 * Tracks, for each key, an ordered list of item slots where null marks an empty slot, and saves it
 * as a JSON object mapping key text to arrays of item ids. A subclass supplies how keys are parsed
 * from saved text and how many slots each key has; UnitReservedItems keys slots by creature type
 * with three slots each. Loading rebuilds slots through ItemStorage, turning unknown ids into
 * empty slots, and after the whole save is loaded the lists are cut back to the slot count. Adding
 * and removing raise per-key events that ItemStorage forwards as its own.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;
using UnityEngine;

public abstract class ReservedItems<T> : SaveGame.ISaveable where T : IFormattable, IConvertible, IComparable
{
  /// <summary>
  /// A missing key and a list of nulls both mean nothing is reserved.
  /// </summary>
  private Dictionary<T, List<CollectableItem>> reservedItems = new Dictionary<T, List<CollectableItem>>();

  private readonly ItemStorage itemStorage;
  private readonly string saverPrefix;

  public event Action<T> ItemsAdded = a => { };
  public event Action<T> ItemsRemoved = a => { };

  protected ItemStorage ItemStorage
  {
    get { return this.itemStorage; }
  }

  public ReservedItems(ItemStorage itemStorage, string saverPrefix)
  {
    this.itemStorage = itemStorage;
    this.saverPrefix = saverPrefix;
  }

  protected Dictionary<T, List<CollectableItem>> ResItems
  {
    get { return this.reservedItems; }
  }

  /// <summary>
  /// Merges every key's filled slots into one count per item id; e.g. two units each holding item a
  /// gives one entry for a with count 2.
  /// </summary>
  public List<InventoryItem> AllItems
  {
    get {
      List<InventoryItem> items = new List<InventoryItem>();
      foreach (List<CollectableItem> list in reservedItems.Values) {
        foreach (CollectableItem reservedItem in list) {
          if (reservedItem == null) continue;
          int index = items.FindIndex(i => i.Item.Id.Equals(reservedItem.Id));
          if (index == -1) {
            items.Add(new InventoryItem(reservedItem, 1));
          } else {
            InventoryItem cur = items[index];
            cur.Count++;
            items[index] = cur;
          }
        }
      }
      return items;
    }
  }

  void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
  {
    Dictionary<string, List<string>> jDict = new Dictionary<string, List<string>>();
    foreach (KeyValuePair<T, List<CollectableItem>> pair in reservedItems) {
      T id = pair.Key;
      // Empty slots are saved as JSON null so later slots keep their positions.
      List<string> items = pair.Value.Select(i => (i != null) ? ((object)i.Id).ToString() : null).ToList();
      jDict.Add(id.ToString(), items);
    }
    saverServer.SaveItem(this.saverPrefix + ".JItems", JObject.FromObject(jDict));
  }

  void SaveGame.ISaveable.CleanupBeforeOnLoad()
  {
    Reset();
  }

  void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
  {
    JObject jDict = loaderServer.LoadItem(this.saverPrefix + ".JItems", new JObject());
    foreach (KeyValuePair<string, JToken> pair in jDict) {
      T essenceId;
      // Keys the subclass cannot parse are dropped.
      if (!ParseKey(pair.Key, out essenceId)) continue;

      var items = new List<CollectableItem>();
      var array = (JArray) pair.Value;
      foreach (JToken idToken in array) {
        var stringId = (string)idToken;
        // Ids no longer in the catalog become empty slots instead of throwing, though
        // GetAbstractItem still throws if config is not loaded.
        var newItem = stringId != null ? itemStorage.GetAbstractItem(stringId, false) : null;
        items.Add(newItem);
      }
      // Add throws on an existing key, so CleanupBeforeOnLoad must clear the dictionary first.
      reservedItems.Add(essenceId, items);
    }
  }

  protected abstract bool ParseKey(string s, out T key);

  public void Reset()
  {
    reservedItems.Clear();
  }

  /// <summary>
  /// Returns the stored list itself when present, so caller changes affect the reservation; the
  /// empty list for an unknown key is not stored.
  /// </summary>
  public List<CollectableItem> GetItems(T essenceId)
  {
    List<CollectableItem> items = null;
    if (reservedItems.TryGetValue(essenceId, out items)) {
      return items;
    }
    return new List<CollectableItem>();
  }

  public int GetItemsCount(T essenceId)
  {
    List<CollectableItem> items;
    if (!reservedItems.TryGetValue(essenceId, out items)) {
      return 0;
    }
    return items.Count(i => i != null);
  }

  /// <summary>
  /// True only when every slot is filled, e.g. [a, null, b] counts 2 against 3 slots and fails.
  /// </summary>
  public bool CanLevelUp(T key)
  {
    return GetItemsCount(key) == GetSlotCount(key);
  }

  public CollectableItem GetItem(T essenceId, int itemPosition)
  {
    List<CollectableItem> items;
    if (!reservedItems.TryGetValue(essenceId, out items)) {
      return null;
    }
    if (itemPosition < items.Count) {
      return items[itemPosition];
    }
    return null;
  }

  public void AddItem(T essenceId, CollectableItem item, int itemPosition)
  {
    List<CollectableItem> items;
    if (!reservedItems.TryGetValue(essenceId, out items)) {

      items = new List<CollectableItem>();
      reservedItems.Add(essenceId, items);
    }
    // Pads with empty slots up to the position, e.g. position 2 on an empty list gives [null,
    // null, item].
    while (itemPosition >= items.Count) {
      items.Add(null);
    }
    // An occupied slot is never overwritten.
    if (items[itemPosition] != null) {
      throw  new InvalidOperationException();
    }
    items[itemPosition] = item;
    ItemsAdded(essenceId);
  }

  public void RemoveItem(T essenceId, int itemPosition)
  {
    List<CollectableItem> items;
    if (!reservedItems.TryGetValue(essenceId, out items)) {
      throw new InvalidOperationException();
    }
    if (itemPosition >= items.Count) {
      throw new InvalidOperationException();
    }
    if (items[itemPosition] == null) {
      throw new InvalidOperationException();
    }
    // The slot is cleared rather than removed, so later items keep their positions.
    items[itemPosition] = null;
    ItemsRemoved(essenceId);
  }

  public void RemoveItems(T essenceId)
  {
    // Raises ItemsRemoved only when the key had a list.
    if (reservedItems.Remove(essenceId)) {
      ItemsRemoved(essenceId);
    }
  }

  public void OnSaveGameLoaded()
  {
    RemoveItemsIfSlotCountIsTooSmall();
  }

  private void RemoveItemsIfSlotCountIsTooSmall()
  {
    foreach (KeyValuePair<T, List<CollectableItem>> kvp in reservedItems) {
      int slotCount = GetSlotCount(kvp.Key);
      List<CollectableItem> items = kvp.Value;
      // Drops trailing slots, filled or not, until the list fits; e.g. five slots with a limit of
      // 3 lose the last two.
      while (items.Count > slotCount) {
        items.RemoveAt(items.Count - 1);
      }
    }
  }

  protected abstract int GetSlotCount(T key);
}

public class UnitReservedItems : ReservedItems<CreatureTemplate.CreatureType>
{
  /// <summary>
  /// Saves under the key "UnitReservedItems.JItems".
  /// </summary>
  public UnitReservedItems(ItemStorage itemStorage) : base(itemStorage, "UnitReservedItems")
  {}

  protected override bool ParseKey(string s, out CreatureTemplate.CreatureType key)
  {
    return CreatureTemplate.ParseUnit(s, out key);
  }

  /// <summary>
  /// Sums the unit's upgrade record bonus with the bonus of each item in its filled slots.
  /// </summary>
  public UnitUpgradeManager.BonusVisual GetBonusRankAndItemsVisual(CreatureTemplate.CreatureType unitId)
  {
    var bonusVisual = new UnitUpgradeManager.BonusVisual();

    UnitUpgradeManager.UnitUpgradeRecord unitUpgrade = UnitUpgradeManager.Instance.GetRecord(unitId);
    bonusVisual.AddRecordBonus(unitUpgrade);

    List<CollectableItem> assignedItems = GetItems(unitId);
    foreach (CollectableItem item in assignedItems.Where(i => i != null)) {
      bonusVisual.AddItemBonus(item);
    }

    return bonusVisual;
  }

  public int GetRankAndItemsValue(CreatureTemplate creature, UnitUpgradeManager.UpgradeType upgradeType)
  {
    var bonus = GetBonusRankAndItemsVisual(creature.UnitId);
    // Adds the combined rank and item bonus to the creature's own value for that upgrade type.
    return creature.GetUpgradeableValue(upgradeType) + bonus.GetValue(upgradeType);
  }

  /// <summary>
  /// Every unit type gets the same three slots, which CanLevelUp and post-load trimming depend on.
  /// </summary>
  protected override int GetSlotCount(CreatureTemplate.CreatureType unitId)
  {
    return 3;
  }
}
