// Stand-in for the Unity engine (not the engine): renderers, meshes, materials, textures, lights
// and cameras kept as plain data. Nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    /// <summary>
    /// Any name gives a new shader carrying that name, whereas Unity's Shader.Find returns null for
    /// a shader it cannot find.
    /// </summary>
    public class Shader : Object { public static Shader Find(string name) => new Shader { name = name }; }

    public class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, object> values = new System.Collections.Generic.Dictionary<string, object>();
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public int renderQueue = 2000;
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; renderQueue = source.renderQueue; name = source.name; foreach (var p in source.values) values[p.Key] = p.Value; }
        public void SetFloat(string property, float value) => values[property] = value;
        public void SetInt(string property, int value) => values[property] = value;
        public void SetColor(string property, Color value) => values[property] = value;
        public void EnableKeyword(string keyword) => values[keyword] = true;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0]; int[] tris = new int[0]; MeshGrid grid;
        public Rendering.IndexFormat indexFormat;
        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public Bounds bounds;
        public Vector3[] vertices { get => verts; set { verts = value; grid = null; RecalculateBounds(); } }
        public int[] triangles { get => tris; set { tris = value; grid = null; } }
        internal MeshGrid Grid => grid ??= new MeshGrid(this);
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            bounds = new Bounds(verts[0], Vector3.zero); foreach (var v in verts) bounds.Encapsulate(v);
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                var f = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
        /// <summary>The primitive shapes, kept as their bounding boxes.</summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            var size = type switch { PrimitiveType.Capsule or PrimitiveType.Cylinder => new Vector3(1, 2, 1), PrimitiveType.Plane => new Vector3(10, 0, 10), PrimitiveType.Quad => new Vector3(1, 1, 0), _ => Vector3.one };
            return new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
        }
    }

    public class MeshFilter : Component { public Mesh sharedMesh; }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material shared;
        bool own;
        public Material sharedMaterial { get => shared; set { shared = value; own = false; } }
        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get { if (!own && shared != null) { shared = new Material(shared); own = true; } return shared; }
            set { shared = value; own = true; }
        }
        public virtual Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh; if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                var m = transform.localToWorldMatrix; var b = mesh.bounds; var result = new Bounds(m.MultiplyPoint(b.center), Vector3.zero);
                for (int i = 0; i < 8; i++) result.Encapsulate(m.MultiplyPoint(b.center + Vector3.Scale(b.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
                return result;
            }
        }
    }
    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public float startWidth = 1, endWidth = 1;
        public Color startColor = Color.white, endColor = Color.white;
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public float widthMultiplier { get => startWidth; set => startWidth = endWidth = value; }
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < Math.Min(points.Length, positions.Length); i++) points[i] = positions[i]; }
        public override Bounds bounds { get { var b = new Bounds(points.Length > 0 ? points[0] : transform.position, Vector3.zero); foreach (var p in points) b.Encapsulate(p); return b; } }
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1, range = 10;
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        readonly int w, h; readonly Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) { w = width; h = height; pixels = new Color[width * height]; }
        static Texture2D white;
        public static Texture2D whiteTexture { get { if (white == null) { white = new Texture2D(4, 4); white.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray()); } return white; } }
        public void SetPixel(int x, int y, Color c) => pixels[y * w + x] = c;
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The field of view is a fixed 60 degrees here, unlike Unity's settable fieldOfView
        /// property, which only starts at 60. Camera.main below also ignores tags, whereas Unity
        /// picks only a camera tagged MainCamera.
        /// </summary>
        const float fieldOfView = 60;
        public float nearClipPlane = .3f;
        /// <summary>The first enabled camera on an active object.</summary>
        public static Camera main => Host.Live<Camera>().FirstOrDefault(c => c.enabled);
        /// <summary>Screen pixels from the bottom left, and depth along the view; points behind come out mirrored.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float focal = Screen.height * .5f / Mathf.Sin(fieldOfView * .5f * Mathf.Deg2Rad) * Mathf.Cos(fieldOfView * .5f * Mathf.Deg2Rad);
            float z = Mathf.Abs(local.z) < 1e-5f ? 1e-5f : local.z;
            return new Vector3(Screen.width * .5f + local.x / z * focal, Screen.height * .5f + local.y / z * focal, local.z);
        }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
