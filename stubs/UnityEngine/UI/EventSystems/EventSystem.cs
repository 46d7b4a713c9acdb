// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the current event system and its UI raycast.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        [SerializeField]
        private int m_DragThreshold = 10;

        // The first enabled one, as in Unity (null while the scene has none).
        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
        }

        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        // All graphics under the pointer that take raycasts, topmost first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Graphic.RaycastAll(eventData.position, raycastResults);
        }
    }
}
