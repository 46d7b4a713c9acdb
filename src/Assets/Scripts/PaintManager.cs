/*
 * Singleton that records which paints are unlocked, the current paint and how many paints are
 * reserved for a later random unlock. Both are saved through the server loader and saver. Paints
 * sold in shop bundles do not count as "usual" and never come up in random picks. Those paints
 * unlock when a save loads or when a bundle is bought. Reservations hold back some usual locked
 * paints so that unreserved random unlocks cannot use them, and a reserved unlock spends one
 * reservation. PaintsChanged can be suspended, and any raises made meanwhile fold into one raise
 * on resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
public class PaintManager : SaveGame.ISaveable
{
    private static PaintManager instance = new PaintManager();
    public event Action PaintsChanged = delegate { };

    public enum Paint
    {
        none = -1,
        yellow = 0,
        blue = 1,
        deepBlue = 2,
        gray = 3,
        olive = 4,
        red = 5,
        black = 6,
        military = 7,
        circus = 8
    }

    public const Paint Default = Paint.yellow;

    public static PaintManager Instance { get { return instance; } }



    private const string SavablePrefix = "PaintManager.";

    /// <summary>
    /// Holds every enum value except none; Cleanup and OnLoad both leave yellow unlocked.
    /// </summary>
    private Dictionary<Paint, bool> unlockedPaints; //true = unlocked (available)
    private Paint current;
    /// <summary>
    /// A count, not a set of chosen paints; it must never exceed the number of usual locked paints.
    /// </summary>
    private int reservedToUnlock;
    private bool eventPaintsChangedIsSuspended;
    private bool eventPaintsChangedWillRaiseOnResume;


    public PaintManager()
    {
        Cleanup();
    }



    public Paint Current
    {
        get { return current; }
        set
        {
            if (value == Paint.none)
                throw new InvalidOperationException("Trying to set paint = None. Unexpected value. Abort.");
            // Rejects locked paints, so the current paint is always an unlocked one.
            if (unlockedPaints != null && !unlockedPaints[value])
                throw new InvalidOperationException("Setting locked paint as current will be rejected. Paint: " + value);
            current = value;
        }
    }

    public IEnumerable<Paint> UnlockedPaints
    {
        // Lazy, so each enumeration reads the dictionary as it is at that moment.
        get { return unlockedPaints.Where(p => p.Value).Select(p => p.Key); }
    }

    public IEnumerable<Paint> LockedPaints
    {
        get { return unlockedPaints.Where(p => !p.Value).Select(p => p.Key); }
    }

    public static string SpriteName(Paint paint)
    {
        if (paint == Paint.none)
            throw new InvalidOperationException("Trying to get sprite name for Paint.none");
        // For example, deepBlue gives "paint_deepBlue".
        return "paint_" + paint.ToString();
    }

    public static bool IsUsualPaint(Paint paint)
    {
        return !Shop.Instance.HaveShopBundleWithPaint(paint);
    }

    public static bool ParsePaint(string unparsed, out Paint paint)
    {
        paint = Paint.none;
        try
        {
            // Enum.Parse here is case-sensitive. Null throws ArgumentNullException, which derives
            // from ArgumentException, so null also returns false with paint left as none.
            paint = (Paint)Enum.Parse(typeof(Paint), unparsed);
        }
        catch (ArgumentException)
        {
            Debug.LogWarning("Can't parse paint type. String: " + unparsed);
            return false;
        }
        return true;
    }

    public void Init()
    {
        // Must run before the save service loads, or bundle paints are not unlocked on load.
        SaveGame.SaveGameService.Instance.Loaded += OnSaveGameLoaded;
        Shop.Instance.ShopBundleBought += OnShopBundleBought;
    }

    public bool IsPaintUnlocked(Paint paint)
    {
        return unlockedPaints[paint];
    }

    private bool IsUsualLockedPaint(Paint paint)
    {
        // Unlocked paints return early, before the shop is asked.
        if (unlockedPaints[paint])
            return false;
        return IsUsualPaint(paint);
    }



    private void Cleanup()
    {
        unlockedPaints = new Dictionary<Paint, bool>();
        foreach (Paint paint in Enum.GetValues(typeof(Paint)))
        {
            if (paint == Paint.none)
                continue;
            unlockedPaints[paint] = false;
        }
        unlockedPaints[Paint.yellow] = true;
        // Set after the dictionary is rebuilt, so the locked-paint check in the setter passes.
        Current = Paint.yellow;
    }

    public void SuspendEventPaintsChanged()
    {
        eventPaintsChangedIsSuspended = true;
    }

    private void RaisePaintsChangedEvent()
    {
        // Further raises while suspended only keep the flag set, so resume raises once.
        if (eventPaintsChangedIsSuspended)
            eventPaintsChangedWillRaiseOnResume = true;
        else
            PaintsChanged();
    }

    public void ResumeEventPaintsChanged()
    {
        if (!eventPaintsChangedIsSuspended)
            return;

        eventPaintsChangedIsSuspended = false;

        if (eventPaintsChangedWillRaiseOnResume)
        {
            eventPaintsChangedWillRaiseOnResume = false;
            PaintsChanged();
        }
    }

    public Paint UnlockPaint(Paint toUnlock, bool reserved, bool raiseEvent = true)
    {
        Debug.LogFormat("UnlockPaint {0}, reserved {1}", toUnlock, reserved);
        if (toUnlock == Paint.none)
            throw new InvalidOperationException("Cant unlock paint = None");
        if (unlockedPaints == null)
            throw new InvalidOperationException("Cant unlock paint while paint dictionary = null. Paint: " + toUnlock);
        // Returns none without touching the reservation count, even when reserved is true.
        if (unlockedPaints[toUnlock])
        {
            Debug.LogWarning("Paint already unlocked, paint: " + toUnlock);
            return Paint.none;
        }
        unlockedPaints[toUnlock] = true;
        // A reserved unlock spends one reservation; if none was held, the count resets to zero and
        // the method throws after the paint is already marked unlocked.
        if (reserved)
            reservedToUnlock--;
        if (reservedToUnlock < 0)
        {
            reservedToUnlock = 0;
            throw new InvalidOperationException("Detected reserved paint < 0, paint: " + toUnlock);
        }

        if (raiseEvent)
            RaisePaintsChangedEvent();
        return toUnlock;
    }

    public List<Paint> GetPaintsToUnlock(int count)
    {
        var res = new List<Paint>();
        // Takes the first usual locked paints in dictionary order without reserving or unlocking
        // them, and may return fewer than count.
        foreach (var paint in unlockedPaints.Where(c => IsUsualLockedPaint(c.Key)))
        {
            if (res.Count == count)
                break;
            res.Add(paint.Key);
        }
        return res;
    }

    public List<Paint> TryUnlockSeveralPaints(int count)
    {
        var res = new List<Paint>();
        for (int i = 0; i < count; i++)
        {
            // Each round does an unreserved random unlock, stopping once no unreserved usual
            // locked paint is left.
            if (!CanReservePaint())
                break;
            var paint = UnlockRandomPaint();
            res.Add(paint);
        }

        return res;
    }

    public Paint UnlockRandomPaint(bool reserved = false)
    {
        var toUnlockRandom = unlockedPaints.Where(c => IsUsualLockedPaint(c.Key)).ToList();
        // Example: 3 usual locked paints with 2 reserved allows an unreserved unlock (3 − 2 = 1 >
        // 0); a reserved unlock only needs one usual locked paint.
        bool canReserveOrUnlock = reserved ? toUnlockRandom.Count > 0 : toUnlockRandom.Count - reservedToUnlock > 0;
        if (!canReserveOrUnlock)
            throw new InvalidOperationException("UnlockRandomPaint, can not unlock paint, reserved " + reserved);
        // The integer Random.Range excludes its max, so the index stays within the list.
        int randIndex = Random.Range(0, toUnlockRandom.Count);
        return UnlockPaint(toUnlockRandom[randIndex].Key, reserved);
    }

    private void OnSaveGameLoaded()
    {
        // Unlocks from loading a save raise no event.
        CheckPaintsUnlockedByShopBundles(false);
    }

    private void OnShopBundleBought(Shop.ShopBundleType bundle, List<CreatureTemplate.CreatureType> unlockedUnits)
    {
        CheckPaintsUnlockedByShopBundles();
    }

    private void CheckPaintsUnlockedByShopBundles(bool raiseEvent = true)
    {
        // ToList takes a snapshot first, because UnlockPaint writes to the dictionary that the
        // lazy LockedPaints query is reading.
        var unlocked = LockedPaints.Where(p => Shop.Instance.PaintBoughtByShopBundle(p)).ToList();
        foreach (var paint in unlocked)
            UnlockPaint(paint, false, raiseEvent);
    }

    public bool CanReservePaint()
    {
        var toUnlockRandom = unlockedPaints.Where(c => IsUsualLockedPaint(c.Key));
        // Example: 4 usual locked paints with 4 reserved gives false.
        return toUnlockRandom.Count() > reservedToUnlock;
    }

    public int TryReserveToUnlock(int count)
    {
        if (unlockedPaints == null)
        {
            Debug.LogError("Cant reserve paint while paint dictionary = null");
            return 0;
        }
        var toUnlockRandom = unlockedPaints.Where(c => IsUsualLockedPaint(c.Key));
        int availablePaintsToReserve = toUnlockRandom.Count() - reservedToUnlock;
        if (availablePaintsToReserve < 0)
        {
            Debug.LogErrorFormat("Detected that reserved to unlock [{0}] > locked count [{1}]",
                reservedToUnlock, toUnlockRandom.Count());
            availablePaintsToReserve = 0;
        }

        // Example: 3 usual locked paints with 1 reserved and a request for 5 reserves 2 and
        // returns 2.
        if (count > availablePaintsToReserve)
            count = availablePaintsToReserve;
        reservedToUnlock += count;
        return count;
    }

    public void CancelReserve(int count)
    {
        reservedToUnlock -= count;
        // The count is already lowered when this throws; the message adds count back to show the
        // previous value.
        if (reservedToUnlock < 0)
            throw new InvalidOperationException(string.Format("Unreserved too much paint ({0}), reservedToUnlock was {1}", count, reservedToUnlock + count));
    }

    public void CleanupBeforeOnLoad()
    {
        Cleanup();
    }

    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // A semicolon-separated list of paint names; an empty string unlocks only yellow, and
        // names that fail to parse are skipped.
        var paintsStr = loaderServer.LoadItem(SavablePrefix + "Unlocked", string.Empty);
        var splittedPaints = paintsStr.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var paintStr in splittedPaints)
        {
            Paint paint = Paint.none;
            if (PaintManager.ParsePaint(paintStr, out paint))
                unlockedPaints[paint] = true;
            else
                continue;
        }

        unlockedPaints[Paint.yellow] = true;

        var currStr = loaderServer.LoadItem(SavablePrefix + "Current", Paint.yellow.ToString());
        Paint currentPaint = Paint.none;
        if (!PaintManager.ParsePaint(currStr, out currentPaint))
            currentPaint = Paint.yellow;

        // A saved current paint that is locked, or that fails to parse, falls back to yellow.
        if (unlockedPaints[currentPaint])
            Current = currentPaint;
        else
            Current = Paint.yellow;
    }

    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // Locked paints add empty strings, which leave runs of semicolons; OnLoad drops these
        // through RemoveEmptyEntries.
        string paintsStr = String.Join(";", unlockedPaints.Select(p => p.Value ? p.Key.ToString() : string.Empty).ToArray());
        saverServer.SaveItem(SavablePrefix + "Unlocked", paintsStr);
        saverServer.SaveItem(SavablePrefix + "Current", Current.ToString());
    }
}
