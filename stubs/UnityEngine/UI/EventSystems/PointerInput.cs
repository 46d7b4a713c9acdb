// Stand-in for the pointer part of Unity's input module (StandaloneInputModule): what a touch on a UI object sends to it.
// The host calls Press / Move / Release (or Click) where Unity's input would act; the handlers get what Unity gives them.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class PointerInput
    {
        // Whether a touch can reach the object: active, and no canvas group above it lets raycasts through.
        public static bool CanReceive(GameObject target)
        {
            return target != null && target.activeInHierarchy && CanvasGroup.BlocksRaycastsAt(target.transform);
        }

        // The touch goes down on target at screen point position: enter, down, potential drag. Null if it can't reach target.
        public static PointerEventData Press(GameObject target, Vector2 position)
        {
            if (!CanReceive(target))
                return null;
            RaycastResult hit = new RaycastResult
            {
                gameObject = target,
                eventCamera = Canvas.EventCameraOf(target.transform),
                screenPosition = position
            };
            PointerEventData data = new PointerEventData(EventSystem.current)
            {
                pointerId = 0,
                button = PointerEventData.InputButton.Left,
                position = position,
                pressPosition = position,
                delta = Vector2.zero,
                eligibleForClick = true,
                useDragThreshold = true,
                clickCount = 1,
                clickTime = Time.unscaledTime,
                pointerCurrentRaycast = hit,
                pointerPressRaycast = hit
            };

            Enter(data, target);

            GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            if (pressed == null)
                pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            data.pointerPress = pressed;

            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            if (data.pointerDrag != null)
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            return data;
        }

        // The touch moves to position: what it is over now, then begin drag (past the threshold) and drag.
        public static void Move(PointerEventData data, Vector2 position)
        {
            if (data == null)
                return;
            data.delta = position - data.position;
            data.position = position;
            data.pointerCurrentRaycast = RaycastTop(position);

            if (data.pointerDrag == null)
                return;
            if (!data.dragging)
            {
                float threshold = EventSystem.current == null ? 10f : EventSystem.current.pixelDragThreshold;
                if (!data.useDragThreshold || (data.pressPosition - position).sqrMagnitude >= threshold * threshold)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                    data.dragging = true;
                }
            }
            if (data.dragging)
            {
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
        }

        // The touch lifts: up, click (when it lifts over what it pressed and did not drag), end drag, exit.
        public static void Release(PointerEventData data)
        {
            if (data == null)
                return;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);

            GameObject over = data.pointerCurrentRaycast.gameObject;
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);

            if (data.pointerDrag != null && data.dragging)
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);

            data.eligibleForClick = false;
            data.pointerPress = null;
            data.dragging = false;
            data.pointerDrag = null;

            foreach (GameObject go in data.hovered)
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
            data.hovered.Clear();
            data.pointerEnter = null;
        }

        // A tap: down and up at one point of the object. False if the touch could not reach it.
        public static bool Click(GameObject target, Vector2 position)
        {
            PointerEventData data = Press(target, position);
            if (data == null)
                return false;
            Release(data);
            return true;
        }

        private static void Enter(PointerEventData data, GameObject target)
        {
            data.pointerEnter = target;
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                data.hovered.Add(t.gameObject);
            }
        }

        private static RaycastResult RaycastTop(Vector2 position)
        {
            List<RaycastResult> results = new List<RaycastResult>();
            Graphic.RaycastAll(position, results);
            return results.Count > 0 ? results[0] : new RaycastResult { screenPosition = position };
        }
    }
}
