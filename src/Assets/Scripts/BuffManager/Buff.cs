/*
 * Turns a space-separated saved buff string into a type, a level and a duration, returning null on
 * any parse failure or missing token.
 */
using System;
using UnityEngine;

public class Buff
{
    private Buff()
    {
    }

    public BuffManager.Type Type { get; private set; }
    public int BuffLevel { get; private set; }
    public TimeSpan Duration { get; private set; }

    public static Buff Parse(string s)
    {
        try
        {
            var values = s.Split(new[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries);

            var result = new Buff();

            BuffManager.Type type;

            // An unknown type name logs a warning and yields null.
            if (!BuffManager.ParseBuff(values[0], out type, true))
                return null;

            result.Type = type;

            result.BuffLevel = Convert.ToInt32(values[1]);
            // Tokens 2 and 3 are skipped; token 4 is a tick count, so 600000000 gives 60 seconds.
            result.Duration = TimeSpan.FromTicks(Convert.ToInt64(values[4]));

            return result;
        }
        catch (Exception exc)
        {
            Debug.LogWarning(exc.Message + exc.StackTrace);
            return null;
        }
    }
}
