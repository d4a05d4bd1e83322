// Stand-in for the engine's Camera (UnityEngine): keeps its settings and does the real perspective math against Screen.
namespace UnityEngine
{
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public int cullingMask = -1;
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;

        // The first enabled camera, on an active object, tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // The camera draws to the whole screen.
        static float Aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;

        // Half the view height at distance 1.
        float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // x, y in pixels from the bottom left; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = local.z * TanHalfFov;
            float ndcX = local.x / (halfH * Aspect);
            float ndcY = local.y / halfH;
            return new Vector3((ndcX + 1f) * 0.5f * Screen.width, (ndcY + 1f) * 0.5f * Screen.height, local.z);
        }

        // Starts on the near plane under the screen point and points away from the camera.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float ndcX = position.x / Screen.width * 2f - 1f;
            float ndcY = position.y / Screen.height * 2f - 1f;
            float halfH = nearClipPlane * TanHalfFov;
            Vector3 local = new Vector3(ndcX * halfH * Aspect, ndcY * halfH, nearClipPlane);
            Vector3 origin = transform.position + transform.rotation * local;
            return new Ray(origin, origin - transform.position);
        }
    }
}
