// Stand-in for UnityEngine.RectTransformUtility (Unity UI module): world point to screen point through a camera.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Screen point of a world point as seen by the camera; with no camera (overlay canvas) the point itself.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }
    }
}
