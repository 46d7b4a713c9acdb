/*
 * Keeps per-special tuning values (action time, damage, damage to base) read from a settings
 * dictionary, and tracks whether a special is currently active. ClearLoadedItems must run before
 * LoadItems, because specials starts null and LoadItems only adds to it. ActivateSpecial sets the
 * flag, notifies subscribers and then counts the use in mission stats, while DeactivateSpecial
 * only clears the flag.
 */
using System;
using System.Collections.Generic;

public class XRayManager : CommonReader
{
    /// <summary>
    /// Created once when the type initializes; the private constructor means this is the only
    /// instance.
    /// </summary>
    private static XRayManager instance = new XRayManager();

    private Dictionary<SpecialsType, SpecialsInfo> specials;
    private bool isSpecialActive;

    private XRayManager()
        : base("special_")
    { }


    public static XRayManager Instance
    {
        get { return instance; }
    }

    public Dictionary<SpecialsType, SpecialsInfo> Specials
    {
        get { return specials; }
    }

    public bool IsSpecialActive
    {
        get { return isSpecialActive; }
    }

    public override void ClearLoadedItems()
    {
        specials = new Dictionary<SpecialsType, SpecialsInfo>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        foreach (SpecialsType item in Enum.GetValues(typeof(SpecialsType)))
        {
            // For example, Mortar is looked up under ItemPrefix followed by "mortar", and any type
            // with no entry is skipped.
            Dictionary<string, object> d = GetValues(dict, ItemPrefix + item.ToString().ToLower(), false);

            if (d == null)
                continue;

            // Every entry found must contain ActionTime, Damage and BaseDamage, or the indexer
            // throws KeyNotFoundException.
            float actionTime = Convert.ToSingle(d["ActionTime"]);
            int damage = Convert.ToInt32(d["Damage"]);
            int damageToBase = Convert.ToInt32(d["BaseDamage"]);

            SpecialsInfo info = new SpecialsInfo(actionTime, damage, damageToBase);
            specials.Add(item, info);
        }

        return true;
    }


    /// <summary>
    /// The empty default handler lets ActivateSpecial raise the event with no subscribers without a
    /// null check.
    /// </summary>
    public event Action<SpecialsType> SpecialActivated = (a) => { };

    public void ActivateSpecial(SpecialsType type)
    {
        isSpecialActive = true;
        SpecialActivated(type);

        // Usage is counted only when a mission's stats exist.
        if (Analytics.Instance.CurrentMissionStats != null)
            Analytics.Instance.CurrentMissionStats.AddXRayUsed();
    }

    public void DeactivateSpecial()
    {
        isSpecialActive = false;
    }

    #region Inner

    public enum SpecialsType
    {
        Default = 0,
        Minigun = 1,
        Mortar = 2,
        Managen = 3
    }

    public class SpecialsInfo
    {
        public SpecialsInfo(float actionTime, int damage, int damageToBase)
        {
            ActionTime = actionTime;
            Damage = damage;
            DamageToBase = damageToBase;
        }

        public float ActionTime { get; private set; }
        public int Damage { get; private set; }
        public int DamageToBase { get; private set; }
    }

    #endregion
}
