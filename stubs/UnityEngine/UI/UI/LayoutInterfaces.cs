// Stand-in for UnityEngine.UI.ILayoutElement, ILayoutGroup, ILayoutIgnorer and LayoutUtility (Unity UI): the sizes an element asks the layout for.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutGroup
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect)
        {
            return GetPreferredSize(rect, 0);
        }

        public static float GetPreferredHeight(RectTransform rect)
        {
            return GetPreferredSize(rect, 1);
        }

        public static float GetMinSize(RectTransform rect, int axis)
        {
            return GetLayoutProperty(rect, axis, e => axis == 0 ? e.minWidth : e.minHeight, 0f);
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return Mathf.Max(GetMinSize(rect, axis), GetLayoutProperty(rect, axis, e => axis == 0 ? e.preferredWidth : e.preferredHeight, 0f));
        }

        public static float GetFlexibleSize(RectTransform rect, int axis)
        {
            return GetLayoutProperty(rect, axis, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight, 0f);
        }

        // Among the enabled layout elements of the object, the highest priority that gives a value (>= 0) wins; within it the largest value.
        // Unity reads what its layout pass computed; the stand-in has no pass, so it asks the elements to compute first.
        private static float GetLayoutProperty(RectTransform rect, int axis, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
                return 0f;
            float best = defaultValue;
            int bestPriority = int.MinValue;
            List<Component> components = new List<Component>();
            rect.GetComponents(components);
            foreach (Component c in components)
            {
                ILayoutElement e = c as ILayoutElement;
                if (e == null)
                    continue;
                Behaviour b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled)
                    continue;
                // For axis 1 only the vertical input is computed, so a layout group sums over the
                // child list gathered by its last horizontal computation (empty if there was
                // none), whereas Unity's pass always runs horizontal before vertical.
                if (axis == 0)
                    e.CalculateLayoutInputHorizontal();
                else
                    e.CalculateLayoutInputVertical();
                float value = property(e);
                if (value < 0f)
                    continue;
                int priority = e.layoutPriority;
                if (priority > bestPriority)
                {
                    bestPriority = priority;
                    best = value;
                }
                else if (priority == bestPriority && value > best)
                {
                    best = value;
                }
            }
            return best;
        }
    }
}
