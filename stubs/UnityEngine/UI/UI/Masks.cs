// Stand-in for UnityEngine.UI.Mask, RectMask2D, IClippable and MaskUtilities (Unity UI): what clips UI to a rectangle.
// The stand-in draws nothing; a RectMask2D works out its clip rectangle and hands it to its clip targets when PerformClipping runs.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IClippable
    {
        void Cull(Rect clipRect, bool validRect);
        void SetClipRect(Rect value, bool validRect);
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        // What it clips, and the state of the last clipping (names as derived masks read them).
        private readonly HashSet<IClippable> m_ClipTargets = new HashSet<IClippable>();
        private bool m_ShouldRecalculateClipRects = true;
        private List<RectMask2D> m_Clippers = new List<RectMask2D>();
        private Rect m_LastClipRectCanvasSpace;
        private bool m_LastValidClipRect;
        private bool m_ForceClip;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        // Its rectangle in the space of the root canvas it is on.
        public Rect canvasRect
        {
            get
            {
                Canvas c = GetComponentInParent<Canvas>();
                RectTransform rt = rectTransform;
                if (c == null || rt == null)
                    return new Rect();
                Transform canvasTransform = c.rootCanvas.transform;
                Vector3[] corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
                Vector2 max = new Vector2(float.MinValue, float.MinValue);
                foreach (Vector3 corner in corners)
                {
                    Vector3 p = canvasTransform.InverseTransformPoint(corner);
                    min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                    max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
                }
                return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_ShouldRecalculateClipRects = true;
            m_ForceClip = true;
        }

        // The clip rectangle is where this mask and the rect masks above it overlap; the targets get it, and are culled without it.
        public virtual void PerformClipping()
        {
            if (m_ShouldRecalculateClipRects)
            {
                MaskUtilities.GetRectMasksForClip(this, m_Clippers);
                m_ShouldRecalculateClipRects = false;
            }
            bool valid = m_Clippers.Count > 0;
            Rect clip = valid ? m_Clippers[0].canvasRect : new Rect();
            for (int i = 1; i < m_Clippers.Count && valid; i++)
            {
                Rect r = m_Clippers[i].canvasRect;
                float xMin = Mathf.Max(clip.xMin, r.xMin), yMin = Mathf.Max(clip.yMin, r.yMin);
                float xMax = Mathf.Min(clip.xMax, r.xMax), yMax = Mathf.Min(clip.yMax, r.yMax);
                valid = xMax > xMin && yMax > yMin;
                clip = valid ? new Rect(xMin, yMin, xMax - xMin, yMax - yMin) : new Rect();
            }
            if (!clip.Equals(m_LastClipRectCanvasSpace) || valid != m_LastValidClipRect || m_ForceClip)
            {
                foreach (IClippable target in m_ClipTargets)
                    target.SetClipRect(clip, valid);
                m_LastClipRectCanvasSpace = clip;
                m_LastValidClipRect = valid;
                m_ForceClip = false;
            }
            foreach (IClippable target in m_ClipTargets)
                target.Cull(m_LastClipRectCanvasSpace, m_LastValidClipRect);
        }
    }

    public static class MaskUtilities
    {
        // The enabled rect masks from the clipper upwards (itself first).
        public static void GetRectMasksForClip(RectMask2D clipper, List<RectMask2D> masks)
        {
            masks.Clear();
            for (Transform t = clipper == null ? null : clipper.transform; t != null; t = t.parent)
            {
                foreach (RectMask2D m in t.GetComponents<RectMask2D>())
                {
                    if (m.IsActive())
                        masks.Add(m);
                }
            }
        }
    }
}
