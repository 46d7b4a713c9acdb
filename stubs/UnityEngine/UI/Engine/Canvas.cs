// Stand-in for UnityEngine.Canvas, RenderMode and CanvasRenderer (Unity UI module): where UI is drawn; an overlay root canvas covers the screen.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField]
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;

        // Not [SerializeField]: a canvas's camera is a camera of the scene, not a blank one to fill in.
        private Camera m_Camera;

        [SerializeField]
        private float m_ScaleFactor = 1f;

        [SerializeField]
        private int m_SortingOrder;

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; FitToScreen(); }
        }

        public Camera worldCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set
            {
                m_ScaleFactor = value > 0f ? value : 1f;
                FitToScreen();
            }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        // The outermost enabled canvas this one lies in (itself when there is none above).
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.isActiveAndEnabled)
                        root = c;
                }
                return root;
            }
        }

        // Unity runs the pending layout and mesh rebuilds here; the stand-in lays nothing out and draws nothing.
        public static void ForceUpdateCanvases() { }

        private void OnEnable()
        {
            FitToScreen();
        }

        // An overlay root canvas is the screen: its rectangle is the screen in canvas units, scaled so that world units are pixels.
        private void FitToScreen()
        {
            // Runs only on enable and from the renderMode and scaleFactor setters, so a later
            // change of screen size keeps the old rectangle, unlike Unity, which refits an overlay
            // root canvas to the screen.
            RectTransform rt = transform as RectTransform;
            if (rt == null || m_RenderMode != RenderMode.ScreenSpaceOverlay || rootCanvas != this)
                return;
            float s = m_ScaleFactor;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            rt.localScale = new Vector3(s, s, s);
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }

        // The camera the UI raycast and pointer events use for an object: none for an overlay canvas, else the canvas's camera.
        internal static Camera EventCameraOf(Transform t)
        {
            Canvas c = t == null ? null : t.GetComponentInParent<Canvas>();
            if (c == null)
                return null;
            c = c.rootCanvas;
            return c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera;
        }
    }

    public sealed class CanvasRenderer : Component
    {
        private Material[] materials = new Material[0];

        public int materialCount
        {
            get { return materials.Length; }
            set { System.Array.Resize(ref materials, value < 0 ? 0 : value); }
        }

        public void SetMaterial(Material material, int index)
        {
            if (index >= 0 && index < materials.Length)
                materials[index] = material;
        }
    }
}
