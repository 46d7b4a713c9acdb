using System;
using UnityEngine;

// Crashes the game the way a native fault does (from the debug menu, to test crash reporting): the
// process ends at once, no managed handler runs.
public class NativeCrash
{
    private static readonly NativeCrash instance = new NativeCrash();

    private NativeCrash() { }

    public static NativeCrash Instance { get { return instance; } }

    public void Crash()
    {
        Debug.LogError("NativeCrash: crashing on request");
        Environment.FailFast("NativeCrash: crash requested");
    }
}
