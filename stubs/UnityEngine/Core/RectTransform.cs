// Stand-in for UnityEngine.RectTransform (Unity engine): a Transform with a rectangle laid out by anchors in its parent's rectangle.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchoredPos;
        private Vector2 size = new Vector2(100f, 100f);

        public Vector2 anchorMin { get { return anchorMinValue; } set { anchorMinValue = value; } }
        public Vector2 anchorMax { get { return anchorMaxValue; } set { anchorMaxValue = value; } }
        public Vector2 anchoredPosition { get { return anchoredPos; } set { anchoredPos = value; } }
        public Vector2 sizeDelta { get { return size; } set { size = value; } }

        public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; } }

        /// <summary>
        /// These are read-only here, while Unity's offsetMin and offsetMax can also be set.
        /// </summary>
        public Vector2 offsetMin { get { return new Vector2(anchoredPos.x - size.x * pivotValue.x, anchoredPos.y - size.y * pivotValue.y); } }

        public Vector2 offsetMax { get { return new Vector2(anchoredPos.x + size.x * (1f - pivotValue.x), anchoredPos.y + size.y * (1f - pivotValue.y)); } }

        public Rect rect
        {
            get
            {
                Vector2 s = RectSize();
                return new Rect(-pivotValue.x * s.x, -pivotValue.y * s.y, s.x, s.y);
            }
        }

        /// <summary>
        /// The array is not checked here, so null or fewer than four elements throws, whereas Unity
        /// logs an error and returns.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }

        private RectTransform ParentRect { get { return parentTransform as RectTransform; } }

        private Vector2 RectSize()
        {
            RectTransform p = ParentRect;
            if (p == null) return size;
            Vector2 ps = p.RectSize();
            return new Vector2(ps.x * (anchorMaxValue.x - anchorMinValue.x) + size.x, ps.y * (anchorMaxValue.y - anchorMinValue.y) + size.y);
        }

        // The point of the parent's rectangle that anchoredPosition is measured from.
        private Vector2 AnchorReference()
        {
            RectTransform p = ParentRect;
            if (p == null) return new Vector2(0f, 0f);
            Vector2 ps = p.RectSize();
            Vector2 pp = p.pivotValue;
            float ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
            float ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
            return new Vector2((ax - pp.x) * ps.x, (ay - pp.y) * ps.y);
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 r = AnchorReference();
            return new Vector3(r.x + anchoredPos.x, r.y + anchoredPos.y, localPos.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 r = AnchorReference();
            anchoredPos = new Vector2(value.x - r.x, value.y - r.y);
            localPos = new Vector3(0f, 0f, value.z);
        }
    }
}
