// Stand-in for the Unity engine's UI module (UnityEngine.RectTransformUtility): screen points against RectTransforms.
// A screen point becomes a ray through the camera (with no camera, as for a ScreenSpaceOverlay canvas, screen = world
// x, y), met with the rectangle's plane.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }

        /// <summary>The ray through a screen point: from the camera's ScreenToWorldPoint at two depths, or with no
        /// camera straight along +z.</summary>
        static void ScreenRay(Camera cam, Vector2 screenPos, out Vector3 origin, out Vector3 direction)
        {
            if (cam == null) { origin = new Vector3(screenPos.x, screenPos.y, -100f); direction = new Vector3(0f, 0f, 1f); return; }
            origin = cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, 1f));
            direction = cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, 2f)) - origin;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            ScreenRay(cam, screenPoint, out Vector3 rayOrigin, out Vector3 rayDirection);
            Vector3 normal = rect.rotation * new Vector3(0f, 0f, -1f), origin = rect.position;
            float along = Vector3.Dot(rayDirection, normal);
            if (Mathf.Approximately(along, 0f)) return false;
            float distance = Vector3.Dot(origin - rayOrigin, normal) / along;
            if (distance < 0f) return false;
            worldPoint = rayOrigin + rayDirection * distance;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }
    }
}
