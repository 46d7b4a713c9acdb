/*
 * A write-once map from enum keys to boxed values, with typed reads that either throw or fall back
 * to a default when a value is missing or of the wrong type.
 */
using System;
using System.Collections.Generic;

public class AoeOptions<EnumType>
{
    private Dictionary<EnumType, object> options;

    public AoeOptions()
    {
        options = new Dictionary<EnumType, object>();
    }

    /// <summary>
    /// The indexer is set-only and throws on a repeated key, so each option can be assigned only
    /// once per instance.
    /// </summary>
    public object this[EnumType option]
    {
        set
        {
            if (options.ContainsKey(option))
            {
                throw new Exception("AoeEffectOption already exists: " + option);
            }
            options.Add(option, value);
        }
    }

    public bool TryGetOption<T>(EnumType option, out T x, T defaultValue, bool mustHave = true)
    {
        // x gets the default first, so it holds a defined value on every false return.
        x = defaultValue;

        if (!options.ContainsKey(option))
        {
            if (mustHave)
            {
                throw new Exception("AoeEffect must have option " + option);
            }
            return false;
        }

        object value = options[option];

        // The stored value must be exactly of type T or something derived from it. For example, a
        // Damage stored as an int and read with T float fails this check.
        if (!(value is T))
        {
            if (mustHave)
            {
                throw new Exception("AoeEffect invalid type for option " + option);
            }
            return false;
        }

        x = (T)value;
        return true;
    }
}
