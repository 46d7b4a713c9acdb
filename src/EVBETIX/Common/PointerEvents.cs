using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// Passes the presses on its object to listeners (for code that isn't the object's own handler).
public class PointerEvents : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Serializable]
    public class PointerEvent : UnityEvent<PointerEventData> { }

    private readonly PointerEvent pointerDown = new PointerEvent();
    private readonly PointerEvent pointerUp = new PointerEvent();

    public PointerEvent PointerDown { get { return pointerDown; } }
    public PointerEvent PointerUp { get { return pointerUp; } }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerDown.Invoke(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pointerUp.Invoke(eventData);
    }
}
