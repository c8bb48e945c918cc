// Stand-in for the engine's renderer and GPU types (UnityEngine): materials, shaders, textures,
// render textures, renderers, meshes, line renderers, cameras, lights and render settings keep the
// values the scripts set. GL, Graphics.Blit and Gizmos draw nothing: the renderer is not rebuilt.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        public Shader(string name) { this.name = name; }
        /// <summary>
        /// Any name yields a shader, which is made and cached on its first request. Unity's
        /// Shader.Find returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!s_shaders.TryGetValue(name, out s)) s_shaders[name] = s = new Shader(name);
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        public Shader shader;
        public int renderQueue = 2000;
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; renderQueue = source.renderQueue; name = source.name; m_props = new Dictionary<string, object>(source.m_props); }

        T Get<T>(string n, T fallback) { object v; return m_props.TryGetValue(n, out v) && v is T ? (T)v : fallback; }
        public void SetFloat(string n, float v) { m_props[n] = v; }
        public float GetFloat(string n) { return Get(n, 0f); }
        public void SetColor(string n, Color v) { m_props[n] = v; }
        public Color GetColor(string n) { return Get(n, Color.white); }
        public void SetVector(string n, Vector4 v) { m_props[n] = v; }
        public void SetTexture(string n, Texture v) { m_props[n] = v; }
        public Texture GetTexture(string n) { return Get<Texture>(n, null); }
        public void SetTextureOffset(string n, Vector2 v) { m_props[n + "_ST.offset"] = v; }
        public Vector2 GetTextureOffset(string n) { return Get(n + "_ST.offset", Vector2.zero); }
        public void SetTextureScale(string n, Vector2 v) { m_props[n + "_ST.scale"] = v; }
        public Vector2 GetTextureScale(string n) { return Get(n + "_ST.scale", new Vector2(1, 1)); }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public bool SetPass(int pass) { return true; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }
    public enum DepthTextureMode { None = 0, Depth = 1 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width; this.height = height;
        }
        /// <summary>Copies the active render texture's pixels (all clear here: nothing is rendered).</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format;
        public int depth;
        internal bool m_inUse;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public static RenderTexture GetTemporary(int width, int height, int depth = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            RenderTexture rt = s_pool.FirstOrDefault(t => !t.m_inUse && t.width == width && t.height == height && t.depth == depth && t.format == format);
            if (rt == null) { rt = new RenderTexture(width, height, depth, format); s_pool.Add(rt); }
            rt.m_inUse = true;
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture rt) { if (rt != null) rt.m_inUse = false; }
    }

    public class Renderer : Component
    {
        Material[] m_shared = new Material[0];
        Material[] m_own;
        public bool enabled = true;
        public Material sharedMaterial
        {
            get { return m_shared.Length > 0 ? m_shared[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }
        public Material[] sharedMaterials { get { return (Material[])m_shared.Clone(); } set { m_shared = (Material[])value.Clone(); m_own = null; } }
        /// <summary>This renderer's own copies of its materials, made on first use.</summary>
        public Material[] materials
        {
            get
            {
                if (m_own == null) m_own = m_shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                return (Material[])m_own.Clone();
            }
            set { m_own = (Material[])value.Clone(); }
        }
        public Material material
        {
            get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
            set { Material[] m = materials; if (m.Length == 0) m = new Material[1]; m[0] = value; m_own = m; }
        }
        internal override void CopyState(Component source) { m_own = null; }
    }

    public class MeshRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        List<int[]> m_sub = new List<int[]> { new int[0] };
        public int subMeshCount
        {
            get { return m_sub.Count; }
            set { while (m_sub.Count < value) m_sub.Add(new int[0]); if (m_sub.Count > value) m_sub.RemoveRange(value, m_sub.Count - value); }
        }
        public int[] triangles { get { return m_sub.SelectMany(t => t).ToArray(); } set { m_sub = new List<int[]> { value }; } }
        /// <summary>
        /// This returns the stored array itself, so writing into it changes the mesh. Unity returns
        /// a new copy of the submesh's indices.
        /// </summary>
        public int[] GetTriangles(int submesh) { return m_sub[submesh]; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// The getter returns sharedMesh itself. Unity's mesh getter instead makes and assigns an
        /// instance copy of the shared mesh on first access.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[0];
        public int positionCount { get { return m_positions.Length; } set { System.Array.Resize(ref m_positions, value); } }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_positions[index]; }
    }

    public class Camera : Behaviour
    {
        public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); } }
        public RenderTexture targetTexture;
        public int cullingMask = -1;
        public float farClipPlane = 1000f, fieldOfView = 60f;
        /// <summary>
        /// This is a fixed 1920 by 1080 rectangle, and both aspect and WorldToViewportPoint are
        /// computed from it. In Unity, pixelRect follows the screen or the target texture.
        /// </summary>
        public Rect pixelRect = new Rect(0, 0, 1920, 1080);
        public DepthTextureMode depthTextureMode;
        public float aspect { get { return pixelRect.height == 0 ? 1 : pixelRect.width / pixelRect.height; } }
        /// <summary>Perspective projection: (0,0) bottom left, (1,1) top right, z the distance along forward.</summary>
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Mathf.Abs(l.z) < 1e-6f) return new Vector3(0.5f, 0.5f, l.z);
            return new Vector3(0.5f + l.x / (l.z * t * aspect) * 0.5f, 0.5f + l.y / (l.z * t) * 0.5f, l.z);
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;

    }

    public static class RenderSettings
    {
        public static Color ambientSkyColor, fogColor;
        public static float ambientIntensity = 1f, fogStartDistance, fogEndDistance = 300f;


        public static Material skybox;
    }

    public static class GL
    {
        public const int QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void TexCoord(Vector3 v) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
    }
}
