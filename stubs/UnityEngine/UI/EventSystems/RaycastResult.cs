// Stand-in for UnityEngine.EventSystems.RaycastResult (Unity UI): what a UI raycast hit.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
        // The camera of the hit canvas; null for a screen-space overlay canvas.
        public Camera eventCamera;
        public int sortingOrder;
        public int depth;
        public Vector2 screenPosition;
    }
}
