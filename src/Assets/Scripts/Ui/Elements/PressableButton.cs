using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A button that also tells when it is pressed, released, and when the finger leaves it while pressed.
public class PressableButton : Button
{
    public event Action Pressed = delegate { };
    public event Action Released = delegate { };
    public event Action PointerExited = delegate { };

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (IsInteractable())
        {
            Pressed();
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        if (IsInteractable())
        {
            Released();
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        PointerExited();
    }
}
