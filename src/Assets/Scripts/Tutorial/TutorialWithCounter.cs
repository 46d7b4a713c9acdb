/*
 * Counts progress toward a fixed target and raises TutorialPassed once, when the count first
 * reaches it.
 */
using System;
using UnityEngine;

public class TutorialWithCounter
{
    public event Action<string> TutorialPassed = (a) => { };

    public TutorialWithCounter(string key, int target)
    {
        Name = key;
        Target = target;
        Current = 0;
    }

    public string Name { get; private set; }
    public int Target { get; private set; }
    public int Current { get; private set; }

    /// <summary>
    /// Passed only at exact equality with Target.
    /// </summary>
    public bool Passed { get { return Current == Target; } }

    public void LoadTutorialValueOnSaveLoaded(int loadedValue)
    {
        // The loaded value is applied directly and raises no event.
        Current = loadedValue;
    }

    public virtual void UpdateProgress(int delta)
    {
        var wasPassed = Passed;
        var newValue = Current + delta;
        // Clamped so Passed can be reached: Target 3, Current 2 and delta 5 give 3, and the event
        // fires only on the call that makes the tutorial passed.
        if (newValue > Target)
            newValue = Target;

        Current = newValue;
        var isPassed = Passed;

        if (!wasPassed && isPassed)
        {
            TutorialPassed(Name);
        }
    }
}
