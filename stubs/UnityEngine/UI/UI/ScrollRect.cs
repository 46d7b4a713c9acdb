// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): drag moves the content inside the viewport, with inertia and an elastic edge;
// normalizedPosition and onValueChanged as the game reads them.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private bool m_Horizontal = true;

        [SerializeField]
        private bool m_Vertical = true;

        [SerializeField]
        private MovementType m_MovementType = MovementType.Elastic;

        // Seconds, about, that an overshoot takes to settle back.
        [SerializeField]
        private float m_Elasticity = 0.1f;

        [SerializeField]
        private bool m_Inertia = true;

        // The share of the speed left after one second of gliding.
        [SerializeField]
        private float m_DecelerationRate = 0.135f;

        [SerializeField]
        private RectTransform m_Viewport;

        // Listeners are added at run time; like Unity's, they are not copied by Instantiate.
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_Velocity;
        private bool m_Dragging;
        private Vector2 m_PointerStartLocalCursor;
        private Vector2 m_ContentStartPosition;
        private Vector2 m_PrevPosition;
        private bool m_HasPrevPosition;

        // Bounds in the view's local space.
        private Vector2 m_ViewMin, m_ViewMax, m_ContentMin, m_ContentMax;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged ??= new ScrollRectEvent(); }
            set { m_OnValueChanged = value; }
        }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        // The viewport, or the scroll rect's own rectangle when it has none.
        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        // Per axis 0..1: where the view is within the part of the content that can scroll (0 left / bottom, 1 right / top).
        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1)); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        public void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        // Changes from here on are reported.
        protected override void OnEnable()
        {
            base.OnEnable();
            m_HasPrevPosition = m_Content != null;
            if (m_HasPrevPosition)
                m_PrevPosition = m_Content.anchoredPosition;
        }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
                return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
                return;
            Vector2 cursor;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out cursor))
                return;
            Vector2 position = m_ContentStartPosition + (cursor - m_PointerStartLocalCursor);

            // Past the edge the content follows the finger less and less (elastic), or not at all (clamped).
            UpdateBounds();
            Vector2 offset = CalculateOffset(position - m_Content.anchoredPosition);
            if (m_MovementType == MovementType.Clamped)
            {
                position += offset;
            }
            else if (m_MovementType == MovementType.Elastic)
            {
                for (int axis = 0; axis < 2; axis++)
                {
                    if (offset[axis] == 0f)
                        continue;
                    float overshoot = -offset[axis];
                    float viewSize = m_ViewMax[axis] - m_ViewMin[axis];
                    position[axis] += offset[axis] + Damped(overshoot, viewSize);
                }
            }
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            m_Dragging = false;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal)
                position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical)
                position.y = m_Content.anchoredPosition.y;
            if (position != m_Content.anchoredPosition)
                m_Content.anchoredPosition = position;
        }

        // Each frame: glide with the remaining speed, settle back inside the edges, and report a moved content.
        protected virtual void LateUpdate()
        {
            if (m_Content == null)
                return;
            float dt = Time.unscaledDeltaTime;
            if (dt > 0f)
            {
                UpdateBounds();
                Vector2 position = m_Content.anchoredPosition;
                if (m_Dragging)
                {
                    if (m_Inertia && m_HasPrevPosition)
                        m_Velocity = Vector2.Lerp(m_Velocity, (position - m_PrevPosition) / dt, Mathf.Clamp01(dt * 10f));
                }
                else
                {
                    Vector2 offset = CalculateOffset(Vector2.zero);
                    for (int axis = 0; axis < 2; axis++)
                    {
                        if (m_MovementType == MovementType.Elastic && offset[axis] != 0f)
                        {
                            // Unity eases back with Mathf.SmoothDamp, using elasticity as the
                            // smooth time, and keeps that speed. Here a fixed share of the
                            // overshoot closes each frame and velocity is zeroed. Elasticity 0.1
                            // at 60 frames a second closes 1 - e^-0.5, about 39%.
                            float step = m_Elasticity > 0f ? 1f - (float)Math.Exp(-dt * 3f / m_Elasticity) : 1f;
                            float move = offset[axis] * step;
                            if (Mathf.Abs(offset[axis] - move) < 0.5f)
                                move = offset[axis];
                            position[axis] += move;
                            m_Velocity[axis] = 0f;
                        }
                        else if (m_Inertia)
                        {
                            float v = m_Velocity[axis] * (float)Math.Pow(m_DecelerationRate, dt);
                            if (Mathf.Abs(v) < 1f)
                                v = 0f;
                            m_Velocity[axis] = v;
                            position[axis] += v * dt;
                        }
                        else
                        {
                            m_Velocity[axis] = 0f;
                        }
                    }
                    if (m_MovementType == MovementType.Clamped)
                    {
                        UpdateBounds();
                        position += CalculateOffset(position - m_Content.anchoredPosition);
                    }
                    if (position != m_Content.anchoredPosition)
                        SetContentAnchoredPosition(position);
                }
            }

            Vector2 now = m_Content.anchoredPosition;
            // Unity also reports when the view's or the content's bounds change; here only a moved
            // content is reported.
            if (m_HasPrevPosition && now != m_PrevPosition)
                onValueChanged.Invoke(normalizedPosition);
            m_PrevPosition = now;
            m_HasPrevPosition = true;
        }

        // A drag of d past the edge shows as less the farther it goes, never more than the view's size.
        private static float Damped(float d, float viewSize)
        {
            if (viewSize <= 0f)
                return 0f;
            return d * viewSize / (viewSize + Mathf.Abs(d) * 2f);
        }

        // The content's and the view's rectangles in the view's space.
        private void UpdateBounds()
        {
            RectTransform view = viewRect;
            if (view == null || m_Content == null)
                return;
            Rect r = view.rect;
            m_ViewMin = r.min;
            m_ViewMax = r.max;

            Vector3[] corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 corner in corners)
            {
                Vector3 p = view.InverseTransformPoint(corner);
                min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
            }
            m_ContentMin = min;
            m_ContentMax = max;
        }

        // How far the content, moved by delta, must still move so that it covers the view (or, if smaller, stays within it).
        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted)
                return offset;
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !m_Horizontal : !m_Vertical)
                    continue;
                float contentMin = m_ContentMin[axis] + delta[axis];
                float contentSize = m_ContentMax[axis] - m_ContentMin[axis];
                float lowest = m_ViewMax[axis] - contentSize;
                float highest = m_ViewMin[axis];
                // For content smaller than the view the bounds swap, so the content may rest
                // anywhere inside the view. Unity instead widens the content bounds to the view's
                // size around the content's pivot, which pins the content to that side.
                if (lowest > highest)
                {
                    float t = lowest;
                    lowest = highest;
                    highest = t;
                }
                offset[axis] = Mathf.Clamp(contentMin, lowest, highest) - contentMin;
            }
            return offset;
        }

        private float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            float hidden = (m_ContentMax[axis] - m_ContentMin[axis]) - (m_ViewMax[axis] - m_ViewMin[axis]);
            if (hidden <= 0f)
                return m_ViewMin[axis] > m_ContentMin[axis] ? 1f : 0f;
            return (m_ViewMin[axis] - m_ContentMin[axis]) / hidden;
        }

        // Moves the content so that the view is at value (0..1) of the scrollable part along the axis.
        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
                return;
            // Unity first forces a pending layout rebuild so the bounds are current; here the
            // content is read as it stands.
            UpdateBounds();
            float hidden = (m_ContentMax[axis] - m_ContentMin[axis]) - (m_ViewMax[axis] - m_ViewMin[axis]);
            float wantedMin = m_ViewMin[axis] - value * hidden;
            Vector2 position = m_Content.anchoredPosition;
            float moved = position[axis] + wantedMin - m_ContentMin[axis];
            if (Mathf.Abs(position[axis] - moved) > 0.01f)
            {
                position[axis] = moved;
                m_Content.anchoredPosition = position;
                m_Velocity[axis] = 0f;
            }
        }
    }
}
