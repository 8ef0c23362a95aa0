// Stand-ins for UnityEngine's renderers and art assets (headless): art is a blank placeholder that keeps its settings.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; } = 1;
        public int height { get; set; } = 1;
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum TextureWrapMode { Repeat, Clamp }

    // Keeps its pixels, so that what a script paints can be read back.
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        Color[] Pixels { get { return pixels ?? (pixels = new Color[width * height]); } }
        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    if (x + i < width && y + j < height) Pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }
        /// <summary>
        /// Does nothing, where Unity uploads pixel changes to the graphics card; GetPixels reads
        /// the kept array either way.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Keeps only the texture's name; Unity's sprite also keeps its texture, rect and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { name = texture != null ? texture.name : "" };
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Bounds bounds { get; set; }
        /// <summary>
        /// Leaves colors32 as it was, unlike Unity's Clear, which drops all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals() { }
    }

    public class Font : Object { }

    public class Light : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static FogMode fogMode { get; set; }
    }

    // Immediate-mode GUI: nothing is drawn headless.
    public class GUIStyleState { public Color textColor { get; set; } }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Copies only fontSize; Unity's copy constructor copies the whole style.
        /// </summary>
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public class GUISkin { public GUIStyle button { get; } = new GUIStyle(); }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        /// <summary>
        /// Never null, even for an unknown name; Unity's Find returns null then.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    // Keeps the colours, textures and numbers set on it, by property name or id.
    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        Material() { } // the blank placeholder that Resources.Load gives
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.props) props[p.Key] = p.Value;
        }

        /// <summary>
        /// Id keys are kept apart from name keys, so a value set by id is never found by a name
        /// lookup; in Unity both reach one property.
        /// </summary>
        static string Key(int id) { return "#" + id; }
        T Get<T>(string key, T fallback) { object v; return props.TryGetValue(key, out v) && v is T t ? t : fallback; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        public void SetColor(string n, Color c) { props[n] = c; }
        public Color GetColor(string n) { return Get(n, Color.white); }
        public void SetTexture(string n, Texture t) { props[n] = t; }
        public Texture GetTexture(string n) { return Get<Texture>(n, null); }
        public void SetFloat(int id, float f) { props[Key(id)] = f; }
        public void SetTextureOffset(string n, Vector2 o) { props[n + "_Offset"] = o; }
        public Vector2 GetTextureOffset(string n) { return Get(n + "_Offset", Vector2.zero); }
    }

    public class Renderer : Component
    {
        Material[] shared = { new Material((Shader)null) };
        bool instanced;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        // As in Unity, material gives this renderer its own copy on first use.
        public Material material
        {
            get
            {
                if (!instanced && shared.Length > 0 && shared[0] != null) { shared[0] = new Material(shared[0]); instanced = true; }
                return shared.Length > 0 ? shared[0] : null;
            }
            set { sharedMaterial = value; instanced = true; }
        }
        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; }
        }
        public Material[] materials
        {
            get
            {
                if (!instanced) { for (int i = 0; i < shared.Length; i++) if (shared[i] != null) shared[i] = new Material(shared[i]); instanced = true; }
                return (Material[])shared.Clone();
            }
            set { shared = (Material[])value.Clone(); instanced = true; }
        }
        public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = (Material[])value.Clone(); instanced = false; } }

        /// <summary>
        /// A box at the world position sized by lossyScale; Unity's bounds enclose the drawn
        /// geometry.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh shared;
        public Mesh sharedMesh { get { return shared; } set { shared = value; } }
        /// <summary>
        /// Gives the shared mesh itself, making one only when none is set; Unity's mesh getter
        /// first duplicates a shared mesh for this filter.
        /// </summary>
        public Mesh mesh { get { return shared ?? (shared = new Mesh()); } set { shared = value; } }
    }

    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    // Sends nothing: these machines have no network, so every request ends in a network error.
    public class WWW : CustomYieldInstruction, System.IDisposable
    {
        public WWW(string url) { this.url = url; }
        public string url { get; private set; }
        public bool isDone { get { return true; } }
        public string error { get { return "Cannot resolve destination host"; } }
        public string text { get { return ""; } }
        public Texture2D texture { get { return new Texture2D(); } }
        public override bool keepWaiting { get { return false; } }
        public void Dispose() { }
    }
}
