using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Tips manager
/// </summary>
public class TipsManager : CommonReader
{
    #region Private members

    private static TipsManager inst = new TipsManager();

    private List<TipInfo> allTips;

    #endregion

    /// <summary>
    /// Private [0 args] constructor
    /// </summary>
    private TipsManager() : base("tip_")
    {
        allTips = new List<TipInfo>();
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    public static TipsManager Instance
    {
        get
        {
            return inst;
        }
    }

    /// <summary>
    /// Returns random tip available in specified context
    /// </summary>
    /// <param name="context">Context string</param>
    /// <returns>Tip id or null if tips are disabled or no suitable tips found</returns>
    public string GetTipId(string context)
    {
        if (!Settings.Instance.LocalSave.IsTipsEnabled)
            return null;

        TipInfo[] contextMatchingTips = (from tip in allTips where tip.Context == context select tip).ToArray();
        if (contextMatchingTips.Length == 0)
            return null;

        List<Pair<int, TipInfo>> tipPairs = new List<Pair<int, TipInfo>>();        
        foreach (TipInfo contextMatchingTip in contextMatchingTips)
            tipPairs.Add(new Pair<int, TipInfo>(contextMatchingTip.Weight, contextMatchingTip));

        return "tip." + DropManager.GenerateDrop<TipInfo>(tipPairs.Count, (int i) => { return tipPairs[i].Elem2; }, (int i) => { return tipPairs[i].Elem1; }).Id;
    }

    /// <summary>
    /// Clears loaded items
    /// </summary>
    public override void ClearLoadedItems()
    {
        allTips.Clear();
    }

    /// <summary>
    /// Loads single item
    /// </summary>
    /// <param name="unparsedKey">Unparsed key</param>
    /// <param name="value">Value</param>
    /// <returns>operation result</returns>
    public override bool LoadItem(string unparsedKey, object value)
    {
        Dictionary<string, object> values = (Dictionary<string, object>)value;
        string[] keyData = unparsedKey.Split('_');

        TipInfo newInfo = new TipInfo();
        newInfo.Id = Convert.ToInt32(keyData[1]);        
        if (ParseJson2Tip(newInfo, values))
        {
            allTips.Add(newInfo);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Parses json dict into TipInfo
    /// </summary>
    /// <param name="info">info object to be filled</param>
    /// <param name="dict">json dictionary</param>
    /// <returns>operation result object</returns>
    private bool ParseJson2Tip(TipInfo info, Dictionary<string, object> dict)
    {
        try
        {
            info.Level = Convert.ToInt32(dict["level"]);
            info.Weight = Convert.ToInt32(dict["probability"]);
            info.Context = dict["context"].ToString();
        }
        catch (KeyNotFoundException)
        {
            return false;
        }

        return true;
    }

    public class TipInfo
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        public int Level
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the weight.
        /// </summary>
        public int Weight
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        public string Context
        {
            get;
            set;
        }

        #endregion
    }
}
