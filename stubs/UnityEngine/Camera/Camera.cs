// Stand-in for UnityEngine.Camera and CameraClearFlags (Unity engine): the camera's settings plus a real perspective
// projection between world, viewport and screen (Screen.width x Screen.height) from the camera transform's position
// and rotation (its scale is ignored). It renders nothing.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Depth = 3 }

    public sealed class Camera : Behaviour
    {
        const float NearClipPlane = 0.3f;

        public float fieldOfView = 60f;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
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

        public void RenderToCubemap(RenderTexture target) { }

        // Half the viewport's height and width at distance z in front of the camera.
        float HalfHeight(float z) { return z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }
        float Aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

        // Camera space: x right, y up, z forward (distance in front of the camera).
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeight(c.z), hw = hh * Aspect;
            if (Mathf.Abs(hh) < 1e-20f) return new Vector3(0.5f, 0.5f, c.z);
            return new Vector3(c.x / hw * 0.5f + 0.5f, c.y / hh * 0.5f + 0.5f, c.z);
        }

        Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight(position.z), hw = hh * Aspect;
            return transform.position + transform.rotation * new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }

        // The ray starts on the near plane and goes away from the camera through the point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, NearClipPlane));
            return new Ray(origin, (origin - transform.position).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0f));
        }
    }
}
