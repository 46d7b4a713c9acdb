/*
 * Holds one buff type's value tables, one list per RankDependentType and each indexed by level.
 * BuffManager.LoadItems fills them through SetRankDependentValues, and callers read them by level;
 * a list never set reads as 0.
 */
using System.Collections.Generic;

public class BuffInfo
{
    private List<float>[] rankDependentValues;
    private float coeff;

    public BuffInfo(BuffManager.Type buffType)
    {
        rankDependentValues = new List<float>[(int)BuffManager.RankDependentType.Count];
        BuffType = buffType;
    }

    /// <summary>
    /// Turns a percent into a multiplier at the bus level BuffManager reports: a Value entry of 25
    /// gives 1.25.
    /// </summary>
    public float Coeff => 1 + GetRankDependentValue(BuffManager.RankDependentType.Value, 
                                  BuffManager.Instance.Level) / 100;

    public BuffManager.Type BuffType { get; private set; }

    public float GetRankDependentValue(BuffManager.RankDependentType type, int buffLevel)
    {
        var list = rankDependentValues[(int)type];

        if (list == null)
            return 0;

        return list[buffLevel];
    }

    public void SetRankDependentValues(BuffManager.RankDependentType buffValue, List<float> values)
    {
        rankDependentValues[(int)buffValue] = values;
    }
}
