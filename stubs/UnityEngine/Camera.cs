// Stand-in for UnityEngine.Camera (headless): projection maths on the fixed screen (Screen.width x Screen.height).
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Rect rect = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture;
        float? aspectOverride;

        // The enabled camera tagged "MainCamera" that was created first.
        public static Camera main
        {
            get
            {
                return Engine.LiveObjects().Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
                    .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }

        public float aspect
        {
            get { return aspectOverride ?? (float)pixelWidth / pixelHeight; }
            set { aspectOverride = value; }
        }
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which renders the camera's view.
        /// </summary>
        public void Render() { }

        float HalfHeight(float z) { return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = HalfHeight(v.z);
            if (h == 0) h = 1e-6f;
            return new Vector3(v.x / (h * aspect) * 0.5f + 0.5f, v.y / h * 0.5f + 0.5f, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight(v.z);
            var local = new Vector3((v.x - 0.5f) * 2f * h * aspect, (v.y - 0.5f) * 2f * h, v.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 ViewportToScreenPoint(Vector3 v) { var r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
        public Vector3 ScreenToViewportPoint(Vector3 s) { var r = pixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }

        public Ray ViewportPointToRay(Vector3 v)
        {
            var near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            var dir = orthographic ? transform.forward : near - transform.position;
            return new Ray(near, dir);
        }
        public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        /// <summary>
        /// Allocates nothing and always reports success, and the depth and format arguments are
        /// ignored, whereas Unity creates the texture on the GPU and can fail.
        /// </summary>
        public bool Create() { return true; }
    }
}
