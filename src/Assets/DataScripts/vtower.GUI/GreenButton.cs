using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The green button: while it is pressed its content (the children: label, icon) sits a few pixels lower,
// as if the button were pushed in. With ManualControl the owner moves the content itself.
public class GreenButton : Button
{
    private const float ContentShiftY = 3f;

    public bool ManualControl { get; set; }

    private bool isContentDown;

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (!ManualControl && IsInteractable())
        {
            MoveContentDown();
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        if (!ManualControl)
        {
            MoveContentUp();
        }
    }

    public void MoveContentDown()
    {
        if (isContentDown)
        {
            return;
        }
        isContentDown = true;
        ShiftContent(-ContentShiftY);
    }

    public void MoveContentUp()
    {
        if (!isContentDown)
        {
            return;
        }
        isContentDown = false;
        ShiftContent(ContentShiftY);
    }

    protected override void OnDisable()
    {
        if (!ManualControl)
        {
            MoveContentUp();
        }
        base.OnDisable();
    }

    private void ShiftContent(float dy)
    {
        foreach (Transform child in transform)
        {
            child.localPosition += new Vector3(0f, dy, 0f);
        }
    }
}
