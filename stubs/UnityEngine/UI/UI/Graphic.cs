// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (Unity UI): a drawn UI element (color, material, raycast target); no real drawing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        // The enabled graphics, for the UI raycast.
        private static readonly List<Graphic> enabledGraphics = new List<Graphic>();
        private static Material s_DefaultUI;

        // Not [SerializeField]: left empty it means the default material, not a blank one to fill in.
        protected Material m_Material;

        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private bool m_RaycastTarget = true;

        private RectTransform m_RectTransform;
        private CanvasRenderer m_CanvasRenderer;
        private bool m_VertsDirty;
        private bool m_MaterialDirty;

        protected bool useLegacyMeshGeneration { get; set; }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value)
                    return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public static Material defaultGraphicMaterial
        {
            get { return s_DefaultUI ??= new Material((Shader)null) { name = "Default UI Material" }; }
        }

        public virtual Material defaultMaterial
        {
            get { return defaultGraphicMaterial; }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value)
                    return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        // In Unity the material after the mask and other modifiers; here no modifiers.
        public virtual Material materialForRendering
        {
            get { return material; }
        }

        // Unity's white texture stands in when nothing is set; the stand-in draws nothing, so none.
        public virtual Texture mainTexture
        {
            get { return null; }
        }

        public RectTransform rectTransform
        {
            get
            {
                if (m_RectTransform == null)
                    m_RectTransform = transform as RectTransform;
                return m_RectTransform;
            }
        }

        // The nearest enabled canvas above (or on) this object.
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.isActiveAndEnabled)
                        return c;
                }
                return null;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null)
                        m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        // The place in its canvas's draw order; -1 while it is not drawn (inactive or on no canvas).
        public int depth
        {
            get
            {
                Canvas c = canvas;
                if (!IsActive() || c == null)
                    return -1;
                Graphic[] drawn = c.GetComponentsInChildren<Graphic>();
                return System.Array.IndexOf(drawn, this);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!enabledGraphics.Contains(this))
                enabledGraphics.Add(this);
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            enabledGraphics.Remove(this);
            base.OnDisable();
        }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        // Unity rebuilds the mesh at the next canvas update; the stand-in draws nothing and only notes it.
        public virtual void SetVerticesDirty()
        {
            m_VertsDirty = true;
        }

        public virtual void SetMaterialDirty()
        {
            m_MaterialDirty = true;
        }

        protected virtual void UpdateMaterial()
        {
            if (!IsActive())
                return;
            canvasRenderer.materialCount = 1;
            canvasRenderer.SetMaterial(materialForRendering, 0);
        }

        // The default mesh: one quad over the rectangle in the graphic's color.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        public virtual void SetNativeSize() { }

        // No pixel snapping in the stand-in: the rectangle itself.
        public Rect GetPixelAdjustedRect()
        {
            return rectTransform == null ? new Rect() : rectTransform.rect;
        }

        // Whether the graphic takes a raycast at the screen point: active, a raycast target, on a canvas, inside its rectangle, and no canvas group above lets raycasts through.
        private bool IsRaycastHit(Vector2 screenPoint, out Canvas onCanvas, out Camera eventCamera)
        {
            onCanvas = canvas;
            eventCamera = null;
            if (!m_RaycastTarget || !IsActive() || onCanvas == null || rectTransform == null)
                return false;
            eventCamera = Canvas.EventCameraOf(transform);
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPoint, eventCamera)
                && CanvasGroup.BlocksRaycastsAt(transform);
        }

        // The UI raycast behind EventSystem.RaycastAll: the graphics hit, topmost (highest sorting order, then last drawn) first.
        internal static void RaycastAll(Vector2 screenPoint, List<RaycastResult> results)
        {
            List<KeyValuePair<Graphic, RaycastResult>> hits = new List<KeyValuePair<Graphic, RaycastResult>>();
            foreach (Graphic g in enabledGraphics.ToArray())
            {
                if (g == null || !g.IsRaycastHit(screenPoint, out Canvas c, out Camera cam))
                    continue;
                Canvas root = c.rootCanvas;
                hits.Add(new KeyValuePair<Graphic, RaycastResult>(g, new RaycastResult
                {
                    gameObject = g.gameObject,
                    eventCamera = cam,
                    sortingOrder = root.sortingOrder,
                    screenPosition = screenPoint
                }));
            }
            hits.Sort((a, b) =>
            {
                int bySorting = b.Value.sortingOrder.CompareTo(a.Value.sortingOrder);
                return bySorting != 0 ? bySorting : CompareDrawOrder(b.Key.transform, a.Key.transform);
            });
            for (int i = 0; i < hits.Count; i++)
            {
                RaycastResult r = hits[i].Value;
                r.depth = hits.Count - 1 - i;
                results.Add(r);
            }
        }

        // Draw order in the hierarchy: a parent before its children, siblings in order.
        private static int CompareDrawOrder(Transform a, Transform b)
        {
            List<int> pa = PathOf(a), pb = PathOf(b);
            for (int i = 0; i < pa.Count && i < pb.Count; i++)
            {
                if (pa[i] != pb[i])
                    return pa[i].CompareTo(pb[i]);
            }
            return pa.Count.CompareTo(pb.Count);
        }

        private static List<int> PathOf(Transform t)
        {
            List<int> path = new List<int>();
            for (; t != null; t = t.parent)
                path.Insert(0, t.GetSiblingIndex());
            return path;
        }
    }

    public abstract class MaskableGraphic : Graphic, IClippable
    {
        private Rect m_ClipRect;
        private bool m_ClipRectValid;
        private bool m_Culled;

        // From the rect masks above: the rectangle it is clipped to (canvas space).
        public virtual void SetClipRect(Rect clipRect, bool validRect)
        {
            m_ClipRect = clipRect;
            m_ClipRectValid = validRect;
        }

        // Culled when there is no valid clip rectangle (the rect masks above don't overlap).
        public virtual void Cull(Rect clipRect, bool validRect)
        {
            m_Culled = !validRect;
        }
    }
}
