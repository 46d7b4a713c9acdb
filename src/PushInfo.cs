/*
 * Parses a push setting of one or two space-separated integers into common and critical push
 * strengths, and returns one of them by push type.
 */
using System;


public class PushInfo
{
    private int common;
    private int critical;

    public PushInfo(string configStr)
    {
        // "config" like "2 7"
        string[] strs = configStr.Split(new [] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        // A single number sets only the critical push: "7" gives common 0 and critical 7, while "2
        // 7" gives 2 and 7. Zero parts or more than two parts throw.
        if (strs.Length == 1)
        {
            // simple critical
            common = 0;
            critical = Convert.ToInt32(strs[0]);
        }
        else if (strs.Length == 2)
        {
            // common critical
            common = Convert.ToInt32(strs[0]);
            critical = Convert.ToInt32(strs[1]);
        }
        else
        {
            throw new Exception(string.Format("Invalid push format at: {0}", configStr));
        }
    }

    public bool HavePush
    {
        get
        {
            return common != 0 || critical != 0;
        }
    }

    public int GetPush(PushManager.PushType type)
    {
        switch (type)
        {
            case PushManager.PushType.Common: return common;
            case PushManager.PushType.Critical: return critical;
        }

        // PushType.None, or any other value, throws.
        throw new Exception("Unexpected push type for PushInfo.GetPush: " + type);
    }
}
