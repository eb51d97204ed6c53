// Stand-in for UnityEngine.Camera and CameraClearFlags (Unity engine): the camera's settings plus real perspective
// and orthographic projections between world, viewport and screen (Screen.width x Screen.height, or the target
// texture's size) from the camera transform's position and rotation. It renders nothing.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float depth;
        public RenderTexture targetTexture;

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public int pixelWidth { get { return targetTexture != null && targetTexture.width > 0 ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null && targetTexture.height > 0 ? targetTexture.height : Screen.height; } }
        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

        // Records the capture only.
        public int renderToCubemapCount;
        public bool RenderToCubemap(RenderTexture target) { renderToCubemapCount++; return target != null; }

        // Camera space: x right, y up, z forward (distance in front of the camera); the transform's scale is ignored.
        Vector3 ToCamera(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
        Vector3 FromCamera(Vector3 cam) { return transform.position + transform.rotation * cam; }
        float TanHalfFov { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = ToCamera(position);
            float hh = orthographic ? orthographicSize : c.z * TanHalfFov, hw = hh * aspect;
            if (Mathf.Abs(hh) < 1e-20f) return new Vector3(0.5f, 0.5f, c.z);
            return new Vector3(c.x / hw * 0.5f + 0.5f, c.y / hh * 0.5f + 0.5f, c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = orthographic ? orthographicSize : position.z * TanHalfFov, hw = hh * aspect;
            return FromCamera(new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        // The ray starts on the near plane and goes away from the camera through the point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(origin, dir);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, 0f));
        }
    }
}
