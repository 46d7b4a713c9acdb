// Stand-in for UnityEngine.UI.CanvasScaler (Unity UI): in its constant-pixel-size mode it gives its canvas the scale factor.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField]
        protected float m_ScaleFactor = 1f;

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set
            {
                m_ScaleFactor = Mathf.Max(0.01f, value);
                Apply();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Apply();
        }

        private void Apply()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null)
                canvas.scaleFactor = m_ScaleFactor;
        }
    }
}
