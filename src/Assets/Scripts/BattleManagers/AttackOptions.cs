/*
 * Per-attack option bag holding typed values keyed by AttackOption, plus three public flags. The
 * constructor throws once any instance exists, so at most one can ever be constructed.
 */
using System;
using System.Collections.Generic;

public class AttackOptions
{
    private static bool optionsCreated;
    
    private Dictionary<AttackOption, object> savedOptions;

    public bool isSniperAttack;
    public bool isBrickAttack;
    public bool isPossessed;

    public bool IsPossessed
    {
        get { return isPossessed; }
        set { isPossessed = value; }
    }
        
    public AttackOptions()
    {
        if (optionsCreated)
        {
            throw new Exception("Shouldn't create AttackOptions - use AttackManager");
        }
        Clear();
        optionsCreated = true;
    }

    public object this[AttackOption option]
    {
        set
        {
            savedOptions[option] = value;
        }
    }
    
    /// <summary>
    /// Clear swaps in a new dictionary but leaves the three bool fields as they are.
    /// </summary>
    public void Clear()
    {
        savedOptions = new Dictionary<AttackOption, object>();
    }
    
    /// <summary>
    /// A missing key returns defaultValue. A stored value of another type throws, or returns
    /// default(T) rather than defaultValue when exceptionOnInvalidType is false; e.g. a stored int
    /// read with TryGet&lt;float&gt; throws by default.
    /// </summary>
    public T TryGet<T>(AttackOption option, T defaultValue = default(T), bool exceptionOnInvalidType = true)
    {
        object findValue;
        if (savedOptions.TryGetValue(option, out findValue))
        {
            if (findValue is T)
            {
                return (T)findValue;
            }
            if (exceptionOnInvalidType)
            {
                throw new Exception("Trying to get AttackOption, but reqested type is invalid: " + option);
            }
            return default(T);
        }
        return defaultValue;
    }
}
