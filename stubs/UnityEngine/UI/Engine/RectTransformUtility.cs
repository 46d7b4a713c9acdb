// Stand-in for UnityEngine.RectTransformUtility (Unity UI module): screen points to a RectTransform's rectangle (flat UI; no camera = overlay, world units are pixels).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // The point of the rectangle's plane under the screen point.
        private static Vector3 ScreenPointToWorldOnPlane(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            float z = rect.position.z;
            if (cam == null)
                return new Vector3(screenPoint.x, screenPoint.y, z);
            Vector3 world = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, z - cam.transform.position.z));
            return new Vector3(world.x, world.y, z);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null)
                return false;
            localPoint = rect.InverseTransformPoint(ScreenPointToWorldOnPlane(rect, screenPoint, cam));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }
    }
}
