/*
 * Keeps the static part catalogue read from config and the player's owned parts, and tracks which
 * car and slot each owned part is fitted to. Config loading fills carPartInfos through LoadItems
 * and ParseItem, with one entry for every non-meta CarPartId. The save system restores ownedParts
 * from one ';'-joined string and then fits default bus wheels. Adding or deleting parts raises
 * PartsChanged, which can be suspended so several changes collapse into one notification on resume
 * or on a scene-controller change. Equip helpers move parts between cars and slots through
 * OwnedPart.SetToCar and SetNoCar, and locked slots are emptied once config has loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SaveGame;

public class CarPartsManager : CommonReader, ISaveable
{
    /// <summary>
    /// partsAdded and partsRemoved report which kinds of change happened since the last
    /// notification; both can be true after a suspended batch.
    /// </summary>
    public delegate void PartsChangedDelegate(bool partsAdded, bool partsRemoved);

    const string prefix = "carpart_";

    /// <summary>
    /// Single shared instance created at type initialization; the private constructor prevents any
    /// other.
    /// </summary>
    static CarPartsManager instance = new CarPartsManager();
    /// <summary>
    /// While true, RaisePartsChangedEvent only records flags, and the next three fields hold what
    /// ResumeEventPartsChanged will report.
    /// </summary>
    bool eventPartsChangedIsSuspended;
    bool eventPartsChangedWillRaiseOnResume;
    bool eventPartsChangedPartsAdded;
    bool eventPartsChangedPartsRemoved;

    /// <summary>
    /// Starts with an empty handler, so invoking it never needs a null check.
    /// </summary>
    public event PartsChangedDelegate PartsChanged = delegate {};

    /// <summary>
    /// Every owned part instance, fitted or not; fitting state lives on each OwnedPart, and lookups
    /// here match by reference or by Id, UsedInCar and Slot_ID.
    /// </summary>
    List<OwnedPart> ownedParts = new List<OwnedPart>();
    /// <summary>
    /// Config catalogue keyed by part id; Add rejects a duplicate id, so ClearLoadedItems must run
    /// before a reload.
    /// </summary>
    SortedList<CarPartId, CarPartInfo> carPartInfos = new SortedList<CarPartId, CarPartInfo>();

    private CarPartsManager() : base(prefix) { }

    public static CarPartsManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Every CarPartId except the meta ids, in the enum's value order; LoadItems expects one config
    /// entry for each.
    /// </summary>
    public static IEnumerable<CarPartId> PartsExpectingInConfig
    {
        get
        {
            foreach( CarPartId id in Enum.GetValues(typeof(CarPartId)) )
            {
                if( IsMetaPartId(id) )
                    continue;

                yield return id;
            }
        }
    }

    public class CarPartInfo
    {
        public CarPartInfo(CarPartId partId, int chanceDropExplore, int buyPrice, int sellPrice, ItemType type, int durability, int shield)
        {
            Id = partId;
            ChanceDropExplore = chanceDropExplore;
            BuyPrice = buyPrice;
            SellPrice = sellPrice;
            Type = type;
            Durability = durability;
            Shield = shield;
        }

        public CarPartId Id { get; private set; }
        public int ChanceDropExplore { get; private set; }
        public int BuyPrice { get; private set; }
        public int SellPrice { get; private set; }
        public ItemType Type { get; private set; }
        public int Durability { get; private set; }
        public int Shield { get; private set; }
    }

    public int OwnedPartsCount { get { return ownedParts.Count(); } }

    public IEnumerable<CarPartInfo> AllPartInfos { get { return carPartInfos.Values; } }

    /// <summary>
    /// Meta ids are None and the End markers listed below; they have no config entry, and
    /// GetCategory refuses them.
    /// </summary>
    public static bool IsMetaPartId(CarPartId id)
    {
        if (id == CarPartId.None)
            return true;
        if (id == CarPartId.PipeEnd)
            return true;
        if (id == CarPartId.WindowEnd)
            return true;
        if (id == CarPartId.StepEnd)
            return true;
        if (id == CarPartId.TopPipeEnd)
            return true;
        if (id == CarPartId.BusWheelsEnd)
            return true;

        return false;
    }

    /// <summary>
    /// Category comes from the numeric range of the id: below 100 Pipe, 100-199 Window, 200-299
    /// Step, 300-599 TopPipe, 600-699 BusWheels. For example, an id valued 150 fails the first test
    /// and returns Window, while 700 or more throws.
    /// </summary>
    public static CarPartCategory GetCategory(CarPartId id)
    {
        if (IsMetaPartId(id))
            throw new Exception("CarPartsManager.GetCategory detected trying to get category of meta id: " + id);

        if ((int)id < 100)
            return CarPartCategory.Pipe;
        if ((int)id < 200)
            return CarPartCategory.Window;
        if ((int)id < 300)
            return CarPartCategory.Step;
        if ((int)id < 600)
            return CarPartCategory.TopPipe;
        if ((int)id < 700)
            return CarPartCategory.BusWheels;

        throw new UnityException("Unknown category for part " + id);
    }

    /// <summary>
    /// Accepts only names carrying the "carpart_" prefix: "carpart_BusWheels1" parses to
    /// BusWheels1, while a missing prefix or an unknown remainder gives CarPartId.None instead of
    /// throwing.
    /// </summary>
    public static CarPartId ParsePartFromJson(string s)
    {
        if (s.StartsWith(prefix))
        {
            try {
                return (CarPartId)Enum.Parse(typeof(CarPartId), s.Substring(prefix.Length));
            }
            catch (ArgumentException) {}
        }
        return CarPartId.None;
    }

    /// <summary>
    /// Takes a bare enum name, unlike ParsePartFromJson. On failure partId is None and the result
    /// is false, and a warning is logged unless logWarning is false.
    /// </summary>
    public static bool ParsePart(string s, out CarPartId partId, bool logWarning = true)
    {
        try {
            partId = (CarPartId)Enum.Parse(typeof(CarPartId), s);
            return true;
        }
        catch (ArgumentException) {
            if( logWarning )
                Debug.LogWarning("Unknown car part: " + s);

            partId = CarPartId.None;
            return false;
        }
    }

    /// <summary>
    /// Wires the two triggers this class depends on: a scene-controller change flushes any
    /// suspended PartsChanged, and config load empties locked slots.
    /// </summary>
    public void Init()
    {
        Game.Instance.SceneControllerChanged += scn => { ResumeEventPartsChanged(); };
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
    }

    private void OnConfigLoaded()
    {
        TakeOutPartsInLockedSlots();
    }

    public override void ClearLoadedItems()
    {
        carPartInfos.Clear();
    }

    /// <summary>
    /// Looks up each expected id under ItemPrefix plus its name and keeps going after a failure, so
    /// every missing part is logged. Returns false if any one failed; parts parsed successfully
    /// stay loaded.
    /// </summary>
    public override bool LoadItems(Dictionary<string, object> dict)
    {
        bool error = false;
        foreach( CarPartId id in PartsExpectingInConfig )
        {
            var values = GetValues(dict, ItemPrefix + id.ToString(), true);

            if (values == null || !ParseItem(values, id))
            {
                error = true;
                Debug.LogWarning("Failed to load car part from config: " + id);
                continue;
            }
        }
        return !error;
    }

    /// <summary>
    /// Reads the six required fields, converting numbers with Convert.ToInt32 and the type by
    /// ItemType name, then stores the info under id.
    /// </summary>
    private bool ParseItem(Dictionary<string, object> dict, CarPartId id)
    {
        int chanceDropExplore = Convert.ToInt32(dict["chanceDropExplore"]);
        int buyPrice = Convert.ToInt32(dict["buyPrice"]);
        int sellPrice = Convert.ToInt32(dict["sellPrice"]);
        ItemType type = (ItemType)Enum.Parse(typeof(ItemType), dict["type"].ToString());
        int durability = Convert.ToInt32(dict["durability"]);
        int shield = Convert.ToInt32(dict["shield"]);

        CarPartInfo info = new CarPartInfo(id, chanceDropExplore, buyPrice, sellPrice, type, durability, shield);
        carPartInfos.Add(id, info);
        return true;
    }

    /// <summary>
    /// Linear search over the catalogue. With error true a missing id throws; otherwise null is
    /// returned, which OwnedPart.Info relies on.
    /// </summary>
    public CarPartInfo GetCarPartInfo(CarPartId id, bool error = true)
    {
        foreach (CarPartInfo info in AllPartInfos)
        {
            if (info.Id == id)
                return info;
        }
        if (error)
            throw new InvalidOperationException("Car part info not found! May be part not added to config. It can lead to unpredictable behaviour! Part: " + id);
        else
            return null;
    }

    #region ISaveable implementation

    /// <summary>
    /// Empties the list so OnLoad does not append to parts from an earlier session.
    /// </summary>
    void ISaveable.CleanupBeforeOnLoad()
    {
        ownedParts.Clear();
    }

    /// <summary>
    /// Reads the server-side string written by OnSave and splits it on ';', dropping empty pieces,
    /// so an absent value loads as no parts. Entries that OwnedPart.LoadFromString rejects are
    /// skipped, and default bus wheels are then fitted to cars that lack them.
    /// </summary>
    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        string partsString = loaderServer.LoadItem("CarPartsManager.OwnedParts", string.Empty);
        string[] partsStringArray = partsString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var s in partsStringArray)
        {
            var part = OwnedPart.LoadFromString(s);
            if (part != null)
                ownedParts.Add(part);
        }

        AddDefaultParts();
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Each part becomes "Id UsedInCar Slot_ID", joined with ';'; for example, two unfitted
        // BusWheels1 give "BusWheels1 None -1;BusWheels1 None -1".
        string partsString = string.Join(";", ownedParts.Select(p => p.SaveToString()).ToArray());
        saverServer.SaveItem("CarPartsManager.OwnedParts", partsString);
    }

    #endregion

    /// <summary>
    /// Adds one new part per id and raises a single PartsChanged(true, false) rather than one per
    /// part; an empty sequence raises nothing.
    /// </summary>
    public void AddOwnedParts(IEnumerable<CarPartId> partIds)
    {
        bool OwnedPartsNotAdded = true;
        foreach (CarPartId id in partIds)
        {
            var part = AddOwnedPartInternal(id);
            OwnedPartsNotAdded = part == null;
        }
        if (!OwnedPartsNotAdded)
            RaisePartsChangedEvent(true, false);
    }

    /// <summary>
    /// Adds one new part, raises PartsChanged(true, false) and returns the new instance so the
    /// caller can equip it.
    /// </summary>
    public OwnedPart AddOwnedPart(CarPartId partId)
    {
        var part = AddOwnedPartInternal(partId);
        if (part != null)
            RaisePartsChangedEvent(true, false);
        return part;
    }

    /// <summary>
    /// While suspended, the requested flags are OR-ed into the pending ones, so adding and then
    /// deleting before resume yields one PartsChanged(true, true); otherwise handlers run
    /// immediately.
    /// </summary>
    void RaisePartsChangedEvent(bool partsAdded, bool partsRemoved)
    {
        if (eventPartsChangedIsSuspended)
        {
            if (partsAdded)
                eventPartsChangedPartsAdded = true;
            if (partsRemoved)
                eventPartsChangedPartsRemoved = true;
            eventPartsChangedWillRaiseOnResume = true;
        }
        else
        {
            PartsChanged(partsAdded, partsRemoved);
        }
    }

    /// <summary>
    /// Creates and stores an unequipped part without raising PartsChanged; callers decide whether
    /// to notify.
    /// </summary>
    OwnedPart AddOwnedPartInternal(CarPartId partId)
    {
        var p = new OwnedPart(partId);
        ownedParts.Add(p);
        return p;
    }

    /// <summary>
    /// Removes up to count parts of partId that are on no car, one per iteration, and logs a
    /// warning for each shortfall. For example, count 3 with two free matches removes two, warns
    /// once and raises a single removal event.
    /// </summary>
    public void DeleteUnequippedOwnedPart(CarPartId partId, int count)
    {
        bool removedAtLeastOne = false;
        for (int i = 0; i < count; ++i)
        {
            var part = ownedParts.Find(x => x.Id == partId && x.UsedInCar == CarId.None);
            if (part != null)
            {
                ownedParts.Remove(part);
                removedAtLeastOne = true;
            }
            else
                Debug.LogWarning("Unable to delete part as it is not found as unequipped: " + partId);
        }
        if (removedAtLeastOne)    
            RaisePartsChangedEvent(false, true);
    }

    /// <summary>
    /// Calls do not nest: one Resume ends suspension however many Suspend calls came before it.
    /// </summary>
    public void SuspendEventPartsChanged()
    {
        eventPartsChangedIsSuspended = true;
    }

    /// <summary>
    /// Does nothing unless suspended. Nothing fires if no change was recorded, and the pending
    /// flags are cleared only after the handlers run.
    /// </summary>
    public void ResumeEventPartsChanged()
    {
        if (!eventPartsChangedIsSuspended)
            return;

        eventPartsChangedIsSuspended = false;

        if (eventPartsChangedWillRaiseOnResume)
        {
            eventPartsChangedWillRaiseOnResume = false;
            PartsChanged(eventPartsChangedPartsAdded, eventPartsChangedPartsRemoved);
            eventPartsChangedPartsAdded = false;
            eventPartsChangedPartsRemoved = false;
        }
    }

    /// <summary>
    /// Returns a lazy filter over the live list, so it reflects later changes; adding or removing
    /// parts while it is enumerated makes List throw.
    /// </summary>
    public IEnumerable<OwnedPart> GetOwnedParts(Func<OwnedPart, bool> predicate)
    {
        return ownedParts.Where(predicate);
    }

    /// <summary>
    /// Builds the candidates from the catalogue minus except, which is compared by reference and so
    /// must hold CarPartInfo instances from this manager. Each candidate's Id and ChanceDropExplore
    /// go to DropManager.GenerateDrop, and a None result throws.
    /// </summary>
    public CarPartId GetRandomDetail(IEnumerable<CarPartInfo> except = null)
    {
        IEnumerable<CarPartInfo> list = carPartInfos.Values;
        if (except != null)
            list = list.Except(except);
        var infos = list.ToList();

        CarPartId result = DropManager.GenerateDrop(
            infos.Count,
            i => infos[i].Id,
            i => infos[i].ChanceDropExplore
        );

        if (result == CarPartId.None)
            throw new InvalidOperationException("Failed to generate part. Make sure that at least one part in config has drop chance.");

        return result;
    }

    public IEnumerable<OwnedPart> GetFreeParts()
    {
        return GetOwnedParts(p => p.UsedInCar == CarId.None);
    }

    /// <summary>
    /// Counts free parts by id: two unfitted BusWheels1 give the entry BusWheels1 = 2, and ids with
    /// no free part are absent.
    /// </summary>
    public IDictionary<CarPartId, int> GetStackFreeParts()
    {
        var dict = new Dictionary<CarPartId, int>();
        var freeParts = GetFreeParts();

        foreach (var part in freeParts)
        {
            if (!dict.ContainsKey(part.Id))
                dict.Add(part.Id, 1);
            else
                dict[part.Id]++;
        }

        return dict;
    }

    /// <summary>
    /// Stricter than GetFreeParts, because the part must also have no slot; returns the first match
    /// or null.
    /// </summary>
    public OwnedPart GetFreeOwnedPart(CarPartId partId)
    {
        return ownedParts.Find(p => p.Id == partId && p.Slot_ID == OwnedPart.NoSlot && p.UsedInCar == CarId.None);
    }

    public OwnedPart GetOwnedPart(CarPartId partId)
    {
        return ownedParts.Find(p => p.Id == partId);
    }

    /// <summary>
    /// Lazily yields the parts on carId; passing CarId.None yields every unfitted part.
    /// </summary>
    public IEnumerable<OwnedPart> GetEquippedParts(CarId carId)
    {
        foreach (var part in ownedParts)
        {
            if (part.UsedInCar == carId)
                yield return part;
        }
    }

    /// <summary>
    /// Returns the first part on carId in slotId, or null if the slot is empty.
    /// </summary>
    public OwnedPart GetPartInSlot(CarId carId, int slotId)
    {
        foreach (var part in ownedParts)
        {
            if (part.UsedInCar == carId && part.Slot_ID == slotId)
                return part;
        }
        return null;
    }

    public void EquipPart(CarId carId, OwnedPart part, int slot_id)
    {
        InternalEquipPart(carId, part, slot_id);
    }

    /// <summary>
    /// Only an instance held in ownedParts can be fitted, matched by reference; any other object is
    /// logged and left unchanged. No event is raised.
    /// </summary>
    void InternalEquipPart(CarId carId, OwnedPart part, int slot_id)
    {
        if (!ownedParts.Contains(part))
        {
            Debug.LogWarning("Can not select not owned car part " + carId + " " + part);
            return;
        }

        part.SetToCar(carId, slot_id);
    }

    /// <summary>
    /// Returns the first part on the car in that category; reading Category throws for a meta id.
    /// </summary>
    public OwnedPart GetEquippedPart(CarId carId, CarPartCategory category)
    {
        return ownedParts.Find(p => p.UsedInCar == carId && p.Category == category);
    }

    /// <summary>
    /// Walks car ids from Pickup while the value is below 3, skipping None, the default value and
    /// Pickup2, and gives each remaining id default bus wheels.
    /// </summary>
    void AddDefaultParts()
    {
        for (CarId carId = CarId.Pickup; (int)carId < 3; carId++)
        {
            if (carId == CarId.None || 
                carId == default(CarId) ||
                carId == CarId.Pickup2)
                continue;

            EquipDefaultBusWheels(carId);
        }
    }

    /// <summary>
    /// Adds and fits BusWheels1 with NoSlot only when the car has no bus-wheels part, so repeated
    /// loads do not stack wheels.
    /// </summary>
    void EquipDefaultBusWheels(CarId carId)
    {
        var bw = GetEquippedPart(carId, CarPartCategory.BusWheels);
        if( bw == null )
        {
            bw = AddOwnedPartInternal(CarPartId.BusWheels1);
            InternalEquipPart(carId, bw, OwnedPart.NoSlot);
        }
    }

    /// <summary>
    /// Places each part on the car that still has NoSlot into the first slot of its category that
    /// GetPartInSlot reports empty. A part placed earlier in the loop already occupies its slot for
    /// the next ones, and a part with no free matching slot is taken off the car.
    /// </summary>
    public void EquipPartsWithoutSlot(CarId carId, List<CarPartSlot> slots)
    {
        var equippedParts = GetEquippedParts(carId);
        foreach (var part in equippedParts)
        {
            if (part.Slot_ID != OwnedPart.NoSlot)
                continue;

            CarPartCategory category = CarPartsManager.GetCategory(part.Id);

            bool isEquipped = false;
            foreach (var slot in slots)
            {
                if (slot.Category == category && GetPartInSlot(carId, slot.Id) == null)
                {
                    EquipPart(carId, part, slot.Id);
                    isEquipped = true;
                    break;
                }
            }

            if (!isEquipped)
            {
                Debug.LogError("Failed equip to slot, part: " + part.Id + ". Part will be removed from car. Part: " + part.Id);
                part.SetNoCar();
                continue;
            }
        }
    }

    /// <summary>
    /// Runs after config load and takes off its car any part whose slot id is not in BusManager's
    /// unlocked list, while NoSlot parts stay. Slot ids are matched without regard to car.
    /// </summary>
    void TakeOutPartsInLockedSlots()
    {
        var unlockedIds = BusManager.Instance.UnlockedSlotsIds;
        var partsToTake = ownedParts.Where(part => !unlockedIds.Contains(part.Slot_ID) && part.Slot_ID != OwnedPart.NoSlot);
        foreach (var part in partsToTake)
        {
            part.SetNoCar();
        }
    }
}
