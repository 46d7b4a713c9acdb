/*
 * Turns a held press on the button into a stream of Clicked events. Pointer-down starts a
 * coroutine that raises Clicked(0) at once, then raises it with a rising count until pointer-up or
 * disable stops it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
[RequireComponent(typeof(Button))]
public class RepeatButton : MonoBehaviour
{
    private const float InitialDelay = 0.3f;
    private const float RepeatDelay = 0.05f;

    private Coroutine coRaiseEvents;


    public event Action<int> Clicked = delegate { };


    /// <summary>
    /// Multiplies by multiplier once per full everyRepeats block, e.g. repeatCount 45 with defaults
    /// gives 45/20=2 steps, so 100; returns int.MaxValue once a step would shrink the factor.
    /// </summary>
    public static int GetRepeatMultiplier(int repeatCount, int multiplier = 10, int everyRepeats = 20)
    {
        var factor = 1;
        for (var i = 0; i < repeatCount / everyRepeats; ++i)
        {
            var next = factor * multiplier;
            if (next < factor) return int.MaxValue;
            factor = next;
        }
        return factor;
    }


    private void Awake()
    {
        var pointer = GetComponent<PointerEvents>();
        // Adds the pointer component when absent, so listeners can always attach.
        if (pointer == null) pointer = gameObject.AddComponent<PointerEvents>();
        pointer.PointerDown.AddListener(OnPressed);
        pointer.PointerUp.AddListener(OnReleased);
    }

    private void OnDisable()
    {
        // Stops repeating when the button is disabled while held.
        OnReleased(null);
    }

    private void OnPressed(UnityEngine.EventSystems.PointerEventData data)
    {
        // Skips a press while a coroutine already runs, so two never run at once.
        if (coRaiseEvents == null)
            coRaiseEvents = StartCoroutine(CoRaiseEvents());
    }

    private void OnReleased(UnityEngine.EventSystems.PointerEventData data)
    {
        if (coRaiseEvents != null)
        {
            StopCoroutine(coRaiseEvents);
            coRaiseEvents = null;
        }
    }

    private IEnumerator CoRaiseEvents()
    {
        Clicked(0);

        // Realtime waits keep the repeat rate independent of Time.timeScale.
        yield return new WaitForSecondsRealtime(InitialDelay);

        var repeatCounter = 0;
        for (; ; )
        {
            Clicked(++repeatCounter);

            yield return new WaitForSecondsRealtime(RepeatDelay);
        }
    }
}
