/*
 * Keeps the catalog of collectable items read from config entries and the player's owned counts
 * per item id, exposed through one shared instance. Items assigned to units are held by a
 * UnitReservedItems object, and AvailableInventory subtracts those from the owned counts, so
 * removals can only take unreserved copies. Adds, removals and reservation changes fire events,
 * and adds can be deferred while suspended. Init must run before reservations or save-loaded
 * handling are used, and CleanupBeforeOnLoad must create the inventory dictionary before OnLoad or
 * AddItem touch it. Inventory is saved as one delimited string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemStorage : CommonReader, SaveGame.ISaveable
{
  private static ItemStorage instance = new ItemStorage();

  /// <summary>
  /// Catalog keyed by item id; only items that pass IsCorrectItem are kept.
  /// </summary>
  private Dictionary<String, CollectableItem> allItems;
  /// <summary>
  /// Owned counts keyed by item id, including copies reserved by units.
  /// </summary>
  private Dictionary<String, InventoryItem> inventory;

  public event Action ItemAdded = () => { };
  public event Action ItemRemoved = () => { };
  public event Action ItemChanged = () => { };

  /// <summary>
  /// While set, AddItem records a pending notification instead of raising ItemAdded.
  /// </summary>
  private bool eventItemAddedIsSuspended;
  private bool eventItemAddedWillRaiseOnResume;

  private ItemStorage() : base("item_")
  {
  }

  public static ItemStorage Instance
  {
    get { return instance; }
  }

  public IEnumerable<CollectableItem> AllItems
  {
    get { return allItems.Values; }
  }

  public UnitReservedItems UnitReservedItems { get; private set; }

  /// <summary>
  /// Copies the inventory, subtracts each reserved count and drops entries left at zero or below;
  /// e.g. 5 owned and 2 reserved gives 3, while 5 reserved removes the entry.
  /// </summary>
  public IEnumerable<InventoryItem> AvailableInventory
  {
    get {
      Dictionary<string, InventoryItem> availableItems = new Dictionary<string, InventoryItem>(inventory);
      List<InventoryItem> reservedItems = UnitReservedItems.AllItems;
      foreach (InventoryItem r in reservedItems) {
        InventoryItem a;
        if (availableItems.TryGetValue(r.Item.Id, out a)) {
          a.Count -= r.Count;
          // The decremented record is written back under its id in the copy, so the stored
          // inventory keeps its full count.
          availableItems[r.Item.Id] = a;
        }
      }
      return availableItems.Values.Where(i => i.Count > 0);
    }
  }

  public IEnumerable<InventoryItem> InventoryWithReservedItems
  {
    get { return inventory.Values; }
  }

  public int AvailableItemsCount
  {
    get {return AvailableInventory.Sum(c => c.Count);}
  }

  /// <summary>
  /// Rejects items whose five stats are all zero.
  /// </summary>
  private static bool IsCorrectItem(CollectableItem item)
  {
    return item.HealthPoints != 0
                || item.Damage != 0
                || item.BulletDamage != 0
                || item.Fortune != 0
                || item.MoveSpeed != 0;
  }

  public void Init()
  {
    UnitReservedItems = new UnitReservedItems(this);
    // Reservation changes bypass the suspension flag and raise their events at once.
    UnitReservedItems.ItemsAdded += c => RaiseItemAdded();
    UnitReservedItems.ItemsRemoved += c => RaiseItemRemoved();
    SaveGame.SaveGameService.Instance.Loaded += OnSaveGameLoaded;

    // Leaving or changing scene flushes any deferred ItemAdded notification.
    Game.Instance.SceneControllerChanged += c => ResumeEventItemAdded();
  }

  public override void ClearLoadedItems()
  {
    allItems = new Dictionary<string, CollectableItem>();
  }

  public override bool LoadItem(string unparsedKey, object value)
  {
    var dictionary = (Dictionary<String, object>) value;
    CollectableItem item = CollectableItem.FromJson(unparsedKey, dictionary);

    if (item != null) {
      if (IsCorrectItem(item)) {
        allItems[item.Id] = item;
      }
      return true;
    }
    return false;
  }

  private InventoryItem GetAvailableInventoryItem(string id)
  {
    foreach (InventoryItem i in AvailableInventory) {
      if (i.Item.Id.Equals(id)) {
        return i;
      }
    }
    // When the id has no available copies, returns a fresh record holding only the catalog item;
    // an id missing from the catalog makes the dictionary indexer throw.
    return new InventoryItem { Item = allItems[id] };
  }

  public bool IsValidItemId(string id)
  {
    return allItems.ContainsKey(id);
  }

  public CollectableItem GetAbstractItem(string id, bool throwIfUnknown = true)
  {
    if (!ConfigAndDateLoader.Instance.IsConfigLoaded) {
      throw new UnityException("config is not loaded");
    }
    CollectableItem item;
    if (allItems.TryGetValue(id, out item)) {
      return item;
    }
    if (throwIfUnknown) {
      throw new UnityException("unknown item " + id);
    }
    return null;
  }

  public void AddItem(string id, int count = 1)
  {
    AddItemInternal(id, count, true);
  }


  private void AddItemInternal(string id, int count, bool raiseEvent)
  {
    if (count < 0) {
      throw new InvalidOperationException("count is " + count);
    }

    // Zero is a no-op and raises no event.
    if (count == 0) return;

    InventoryItem record;
    if (inventory.TryGetValue(id, out record)) {
      record.Count += count;
    } else {
      // An id missing from the catalog makes the dictionary indexer throw here.
      record = new InventoryItem(allItems[id], count);
    }
    inventory[id] = record;

    if (!raiseEvent) return;

    // Several adds while suspended collapse into one notification on resume.
    if (eventItemAddedIsSuspended) {
      eventItemAddedWillRaiseOnResume = true;
    } else {
      RaiseItemAdded();
    }
  }

  public void RemoveItem(string id, int count = 1)
  {
    if (count < 0) {
      throw new InvalidOperationException("count is " + count);
    }

    if (count == 0) return;

    // Throws if the id was never owned; the check below uses the available count, so reserved
    // copies cannot be removed, e.g. 5 owned with 2 reserved makes removing 4 fail with only 3
    // left.
    InventoryItem record = inventory[id];
    InventoryItem available = GetAvailableInventoryItem(id);
    if (available.Count < count) {
      throw new InvalidOperationException(
        string.Format(
          "ItemStorage, can not remove {0} {1} items, only {2} left",
          count, id, available.Count));
    }

    record.Count -= count;
    if (record.Count <= 0) {
      inventory.Remove(id);
    }
    else {
      inventory[id] = record;
    }
    RaiseItemRemoved();
  }

  private void RaiseItemAdded()
  {
    ItemAdded();
    ItemChanged();
  }

  private void RaiseItemRemoved()
  {
    ItemRemoved();
    ItemChanged();
  }

  public void SuspendEventItemAdded()
  {
    eventItemAddedIsSuspended = true;
  }

  public void ResumeEventItemAdded()
  {
    if (!eventItemAddedIsSuspended) return;

    eventItemAddedIsSuspended = false;

    if (eventItemAddedWillRaiseOnResume) {
      eventItemAddedWillRaiseOnResume = false;
      RaiseItemAdded();
    }
  }

  /// <summary>
  /// Writes entries as "id count" joined by '|', e.g. "a 3|b 1", then lets the reserved items save
  /// themselves.
  /// </summary>
  void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
  {
    saverServer.SaveItem("ItemStorage.inventory",
      string.Join("|", inventory.Select(i => i.Value.Item.Id + " " + i.Value.Count).ToArray()));
    
    ((SaveGame.ISaveable)UnitReservedItems).OnSave(saverLocal, saverServer);
  }

  void SaveGame.ISaveable.CleanupBeforeOnLoad()
  {
    inventory = new Dictionary<string, InventoryItem>();

    ((SaveGame.ISaveable)UnitReservedItems).CleanupBeforeOnLoad();
  }

  void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
  {
    string str = loaderServer.LoadItem("ItemStorage.inventory", string.Empty);
    // Empty entries are skipped, so a missing or empty save yields an empty inventory.
    var substrings = str.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
    foreach (string sub in substrings) {
      var parts = sub.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      if (parts.Length == 2) {
        String id = parts[0];
        // Convert.ToInt32 throws on a non-numeric count, and a negative one is rejected by
        // AddItemInternal.
        int count = Convert.ToInt32(parts[1]);
        if (IsValidItemId(id)) {
          // Events are not raised while loading.
          AddItemInternal(id, count, false);
        } else {
          Debug.LogWarningFormat("Found unknown inventory item {0}, replacing with {1} random items", id, count);
          for (int i = 0; i < count; ++i) {
            CollectableItem item = GetRandomItem();
            AddItemInternal(item.Id, 1, false);
          }
        }
      } else {
        Debug.LogError("failed to parse inventory: " + str);
      }
    }
    ((SaveGame.ISaveable)UnitReservedItems).OnLoad(loaderLocal, loaderServer);
  }

  private void OnSaveGameLoaded()
  {
    UnitReservedItems.OnSaveGameLoaded();
  }

  public CollectableItem GetRandomItem(IEnumerable<CollectableItem> except = null, bool isRareOnly = false)
  {
    IEnumerable<CollectableItem> items = AllItems;
    if (isRareOnly) {
      items = items.Where(i => i.Type == ItemType.RareItem);
    }
    if (except != null) {
      items = items.Except(except);
    }

    var dropItems = items.ToList();
    // Passes the filtered candidates and each one's ChanceDropExplore to DropManager.GenerateDrop
    // to pick the result.
    CollectableItem item = DropManager.GenerateDrop(dropItems.Count, i => dropItems[i], i => dropItems[i].ChanceDropExplore);

    return item;
  }
}
