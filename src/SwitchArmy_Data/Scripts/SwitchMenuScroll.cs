/*
 * Turns UI drag events into flick callbacks in the local space of its RectTransform. Awake finds
 * the nearest ancestor camera for the conversions. The first drag event measures movement from the
 * press point and later ones from the previous point; each one raises OnFlick with the position
 * and the delta and requests high FPS. End drag raises OnFlickEnded and releases the FPS request,
 * and OnDestroy releases it as well. While IsEnabled is false, drags are ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class SwitchMenuScroll : MonoBehaviour, ISwipeHandler, IInitializePotentialDragHandler, IDragHandler, IEndDragHandler
{
    public event Action<Vector2, Vector2> OnFlick = delegate { };
    public event Action OnFlickEnded = delegate { };

    private Camera mainCamera;
    private bool isDragging = false;

    private RectTransform rectTransform;

    public bool IsEnabled { get; set; }

    private string fpsSender;

    private Vector2 prevPos;

    private void Awake()
    {
        // Key for FPS requests, made of the base and runtime type names; a subclass named Foo gets
        // "SwitchMenuScroll_Foo".
        this.fpsSender = typeof(SwitchMenuScroll).Name + "_" + GetType().Name;
        this.rectTransform = (RectTransform)this.transform;
        this.mainCamera = FindCamera();
    }

    private void OnDestroy()
    {
        FpsManager.Instance.PopFps(this.fpsSender);
    }

    /// <summary>
    /// Walks up the parents and returns the first Camera found, or null after a warning.
    /// </summary>
    private Camera FindCamera()
    {
        for (var trans = transform.parent; trans != null; trans = trans.parent)
        {
            var camera = trans.GetComponent<Camera>();
            if (camera != null)
            {
                return camera;
            }
        }
        Debug.LogWarning("SwitchMenuScroll, can not find camera");
        return null;
    }

    /// <summary>
    /// Resetting here makes the next drag measure its first delta from the press position.
    /// </summary>
    void IInitializePotentialDragHandler.OnInitializePotentialDrag(PointerEventData eventData)
    {
        isDragging = false;
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        // An ignored drag leaves isDragging false, so the matching end drag does nothing either.
        if (!IsEnabled)
        {
            return;
        }

        Vector2 curPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, mainCamera, out curPos);

        Vector2 deltaMove;
        if (!isDragging)
        {
            isDragging = true;

            Vector2 localPointerPressPosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.pressPosition, mainCamera, out localPointerPressPosition);
            // The first delta covers all movement since the press, not only the movement since the
            // last event.
            deltaMove = curPos - localPointerPressPosition;
            prevPos = curPos;
        }
        else
        {
            deltaMove = curPos - prevPos;
            prevPos = curPos;
        }
        
        OnFlick(curPos, deltaMove);
        // High FPS is requested on every drag event; the single release happens in OnEndDrag.
        FpsManager.Instance.PushHighFps(fpsSender);
    }


    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        // Only a drag that actually raised flicks gets the end event and the FPS release.
        if (isDragging)
        {
            OnFlickEnded();
            isDragging = false;

            FpsManager.Instance.PopFps(this.fpsSender);
        }
    }
}
