// Stand-in for UnityEngine.RectOffset, DrivenTransformProperties and DrivenRectTransformTracker (Unity engine): what the layout components use.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField]
        private int m_Left;
        [SerializeField]
        private int m_Right;
        [SerializeField]
        private int m_Top;
        [SerializeField]
        private int m_Bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }

        public int left { get { return m_Left; } set { m_Left = value; } }
        public int right { get { return m_Right; } set { m_Right = value; } }
        public int top { get { return m_Top; } set { m_Top = value; } }
        public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }
        public int horizontal { get { return m_Left + m_Right; } }
        public int vertical { get { return m_Top + m_Bottom; } }
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0,
        AnchoredPosition = 6,
        Anchors = 3840,
        SizeDelta = 12288
    }

    // In Unity it only locks the driven properties in the editor's inspector; at run time it does nothing, so here too.
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }

        public void Clear() { }
    }
}
