/*
 * The EventSystem calls each handler method for its drag phase, and the method passes the same
 * PointerEventData on to the matching UnityEvent. Listeners subscribe through the read-only
 * properties.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// Passes the drags on its object to listeners (for code that isn't the object's own handler).
public class DragEvents : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Serializable]
    public class DragEvent : UnityEvent<PointerEventData> { }

    /// <summary>
    /// These are readonly fields without SerializeField, so Unity does not serialize them:
    /// listeners can only be added in code with AddListener, not in the inspector.
    /// </summary>
    private readonly DragEvent beginDrag = new DragEvent();
    private readonly DragEvent drag = new DragEvent();
    private readonly DragEvent endDrag = new DragEvent();

    public DragEvent BeginDrag { get { return beginDrag; } }
    public DragEvent Drag { get { return drag; } }
    public DragEvent EndDrag { get { return endDrag; } }

    public void OnBeginDrag(PointerEventData eventData)
    {
        beginDrag.Invoke(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        drag.Invoke(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        endDrag.Invoke(eventData);
    }
}
