// Stand-in for UnityEngine.UI.HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup and GridLayoutGroup (Unity UI):
// their properties and the sizes they ask for; the stand-in runs no layout pass, so they move no children.
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        protected float m_Spacing;

        [SerializeField]
        protected bool m_ChildForceExpandWidth = true;

        [SerializeField]
        protected bool m_ChildForceExpandHeight = true;

        [SerializeField]
        protected bool m_ChildControlWidth = true;

        [SerializeField]
        protected bool m_ChildControlHeight = true;

        public float spacing
        {
            get { return m_Spacing; }
            set { SetProperty(ref m_Spacing, value); }
        }

        public bool childForceExpandWidth
        {
            get { return m_ChildForceExpandWidth; }
            set { SetProperty(ref m_ChildForceExpandWidth, value); }
        }

        public bool childForceExpandHeight
        {
            get { return m_ChildForceExpandHeight; }
            set { SetProperty(ref m_ChildForceExpandHeight, value); }
        }

        public bool childControlWidth
        {
            get { return m_ChildControlWidth; }
            set { SetProperty(ref m_ChildControlWidth, value); }
        }

        public bool childControlHeight
        {
            get { return m_ChildControlHeight; }
            set { SetProperty(ref m_ChildControlHeight, value); }
        }

        // The group's min/preferred/flexible size along an axis: the children's sizes summed along the group's direction
        // (with spacing), the largest across it; plus padding.
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool childForceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            bool alongOtherAxis = isVertical ^ (axis == 1);

            float totalMin = combinedPadding;
            float totalPreferred = combinedPadding;
            float totalFlexible = 0f;
            foreach (RectTransform child in rectChildren)
            {
                float min, preferred, flexible;
                if (controlSize)
                {
                    min = LayoutUtility.GetMinSize(child, axis);
                    preferred = LayoutUtility.GetPreferredSize(child, axis);
                    flexible = LayoutUtility.GetFlexibleSize(child, axis);
                }
                else
                {
                    min = child.sizeDelta[axis];
                    preferred = min;
                    flexible = 0f;
                }
                if (childForceExpand)
                    flexible = Mathf.Max(flexible, 1f);

                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
            }
            if (!alongOtherAxis && rectChildren.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        /// <summary>
        /// Both bodies are empty here, so no child is ever moved or resized, while Unity's groups
        /// place and size their children along each axis.
        /// </summary>
        public override void SetLayoutHorizontal() { }

        public override void SetLayoutVertical() { }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, false);
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, true);
        }
    }

    // The files only refer to it; its cells are laid out by Unity's layout pass, which the stand-in does not run.
    public class GridLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// No axis is computed here, so the grid's min, preferred and flexible sizes stay 0, while
        /// Unity's derives them from cell size, spacing and padding.
        /// </summary>
        public override void CalculateLayoutInputVertical() { }

        /// <summary>
        /// Empty, so the cells are never placed, unlike in Unity.
        /// </summary>
        public override void SetLayoutHorizontal() { }

        public override void SetLayoutVertical() { }
    }
}
