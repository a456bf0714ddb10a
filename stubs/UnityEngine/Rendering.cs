// Stand-in for UnityEngine (the Unity engine): rendering classes. Nothing is drawn; they hold the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { PingPong = 4 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, LowerLeft }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        static Texture2D s_White;
        public static Texture2D whiteTexture => s_White ??= new Texture2D(4, 4) { name = "White" };

        // Decodes the image (StbImageSharp) into its pixels, the bottom row first as Unity keeps them.
        public bool LoadImage(byte[] data)
        {
            if (data == null || !StbImageSharp.ImageInfo.FromStream(new System.IO.MemoryStream(data)).HasValue) return false;
            var image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            width = image.Width;
            height = image.Height;
            m_Pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var i = ((height - 1 - y) * width + x) * 4;
                    m_Pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            return true;
        }

        Color[] Pixels => m_Pixels ??= new Color[width * height];
        public Color GetPixel(int x, int y) => x >= 0 && y >= 0 && x < width && y < height ? Pixels[y * width + x] : Color.clear;
        public Color[] GetPixels() => (Color[])Pixels.Clone();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) => m_Pixels = (Color[])colors.Clone();
        public void Apply() { }

        // Lays the textures out in one row (no real packing: the pixels are not copied); returns their UV rects.
        public Rect[] PackTextures(Texture2D[] textures, int padding)
        {
            int w = 0, h = 0;
            foreach (var t in textures) { w += t.width + padding; h = Math.Max(h, t.height); }
            width = Math.Max(1, w); height = Math.Max(1, h); m_Pixels = null;
            var r = new Rect[textures.Length];
            float x = 0;
            for (int i = 0; i < textures.Length; i++)
            {
                r[i] = new Rect(x / width, 0, (float)textures[i].width / width, (float)textures[i].height / height);
                x += textures[i].width + padding;
            }
            return r;
        }
    }

    public enum RenderTextureFormat { Default = 7 }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) => new(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public Vector4 border { get; private set; }
        public Vector2[] uv
        {
            get
            {
                float w = texture?.width ?? 1, h = texture?.height ?? 1;
                return new[] { new Vector2(rect.xMin / w, rect.yMax / h), new Vector2(rect.xMax / w, rect.yMax / h), new Vector2(rect.xMin / w, rect.yMin / h), new Vector2(rect.xMax / w, rect.yMin / h) };
            }
        }
        // No physics shapes are authored for these sprites.
        public int GetPhysicsShapeCount() => 0;
        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape) { physicsShape.Clear(); return 0; }
        public Bounds bounds => new(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new() { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit, border = border, name = texture?.name ?? "" };
    }

    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new();
        static readonly Dictionary<string, Shader> s_Shaders = new();
        public static Shader Find(string name)
        {
            if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }
        public static int PropertyToID(string name)
        {
            lock (s_Ids) { if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1; return id; }
        }
        internal static string IdToName(int id) { lock (s_Ids) foreach (var kv in s_Ids) if (kv.Value == id) return kv.Key; return id.ToString(); }
        public static void SetGlobalFloat(int nameID, float value) { }
    }

    public class Material : Object
    {
        Dictionary<string, object> m_Values = new();
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Values = new Dictionary<string, object>(source.m_Values);
        }
        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        T Get<T>(string n, T d) => m_Values.TryGetValue(n, out var v) && v is T t ? t : d;
        public bool HasProperty(string n) => m_Values.ContainsKey(n);
        public bool HasProperty(int id) => HasProperty(Shader.IdToName(id));
        public void SetColor(string n, Color c) => m_Values[n] = c;
        public void SetColor(int id, Color c) => SetColor(Shader.IdToName(id), c);
        public Color GetColor(string n) => Get(n, Color.white);
        public Color GetColor(int id) => GetColor(Shader.IdToName(id));
        public void SetFloat(string n, float f) => m_Values[n] = f;
        public void SetFloat(int id, float f) => SetFloat(Shader.IdToName(id), f);
        public float GetFloat(string n) => Get(n, 0f);
        public float GetFloat(int id) => GetFloat(Shader.IdToName(id));
        public void SetInt(string n, int i) => m_Values[n] = (float)i;
        public void SetFloatArray(string n, float[] v) => m_Values[n] = v;
        public void SetFloatArray(int id, float[] v) => SetFloatArray(Shader.IdToName(id), v);
        public float[] GetFloatArray(int id) => Get<float[]>(Shader.IdToName(id), null);
        public void SetVectorArray(string n, Vector4[] v) => m_Values[n] = v;
        public void SetVectorArray(int id, Vector4[] v) => SetVectorArray(Shader.IdToName(id), v);
        public Vector4[] GetVectorArray(int id) => Get<Vector4[]>(Shader.IdToName(id), null);
        public void SetVector(string n, Vector4 v) => m_Values[n] = v;
        public void SetVector(int id, Vector4 v) => SetVector(Shader.IdToName(id), v);
        public Vector4 GetVector(string n) => Get(n, Vector4.zero);
        public Vector4 GetVector(int id) => GetVector(Shader.IdToName(id));
        public void SetTexture(string n, Texture t) => m_Values[n] = t;
        public void SetTexture(int id, Texture t) => SetTexture(Shader.IdToName(id), t);
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public void EnableKeyword(string k) => m_Values["keyword:" + k] = true;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_Values = new();
        public void SetFloat(int id, float f) => m_Values[id] = f;
        public void SetColor(string n, Color c) => m_Values[Shader.PropertyToID(n)] = c;
        public void SetColor(int id, Color c) => m_Values[id] = c;
        public void SetVector(int id, Vector4 v) => m_Values[id] = v;
        public void SetTexture(string n, Texture t) => m_Values[Shader.PropertyToID(n)] = t;
        public void SetFloatArray(int id, float[] v) => m_Values[id] = v;
        public void SetVectorArray(int id, Vector4[] v) => m_Values[id] = v;
        public void SetInt(int id, int i) => m_Values[id] = (float)i;
        public bool HasProperty(int id) => m_Values.ContainsKey(id);
        T Get<T>(int id) => m_Values.TryGetValue(id, out var v) && v is T t ? t : default;
        public float GetFloat(int id) => Get<float>(id);
        public Color GetColor(int id) => Get<Color>(id);
        public Vector4 GetVector(int id) => Get<Vector4>(id);
        public float[] GetFloatArray(int id) => Get<float[]>(id);
        public Vector4[] GetVectorArray(int id) => Get<Vector4[]>(id);
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
        public Color[] colors { get; set; } = Array.Empty<Color>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Bounds bounds { get; set; }
        public Rendering.IndexFormat indexFormat { get; set; }
        public int subMeshCount { get; set; } = 1;

        // Merges the meshes into this one, their vertices moved by each instance's matrix (one sub-mesh when mergeSubMeshes).
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var v = new List<Vector3>(); var u = new List<Vector2>(); var c = new List<Color>(); var t = new List<int>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                var offset = v.Count;
                foreach (var p in ci.mesh.vertices) v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(p) : p);
                u.AddRange(ci.mesh.uv);
                c.AddRange(ci.mesh.colors);
                foreach (var i in ci.mesh.triangles) t.Add(i + offset);
            }
            vertices = v.ToArray(); uv = u.ToArray(); colors = c.ToArray(); triangles = t.ToArray();
            subMeshCount = mergeSubMeshes ? 1 : Math.Max(1, combine.Length);
            RecalculateBounds();
        }
        public void Clear() { vertices = Array.Empty<Vector3>(); normals = Array.Empty<Vector3>(); uv = Array.Empty<Vector2>(); colors = Array.Empty<Color>(); triangles = Array.Empty<int>(); }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) uv = v.ToArray(); }
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals() { }
        public void RecalculateTangents() { }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = Array.Empty<Material>();
        bool m_Instanced;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool receiveShadows { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public Bounds bounds => new(transform.position, Vector3.zero);
        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set { m_Materials = new[] { value }; m_Instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set { m_Materials = (Material[])value.Clone(); m_Instanced = false; } }
        // The first access makes the renderer's own copies of its materials, as Unity does.
        public Material material { get => materials.Length > 0 ? m_Materials[0] : null; set => materials = new[] { value }; }
        public Material[] materials
        {
            get
            {
                if (!m_Instanced)
                {
                    for (int i = 0; i < m_Materials.Length; i++)
                        if (m_Materials[i]) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                    m_Instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = (Material[])value.Clone(); m_Instanced = true; }
        }
        MaterialPropertyBlock m_Block;
        public void SetPropertyBlock(MaterialPropertyBlock block) => m_Block = block;
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh ??= new Mesh(); set => sharedMesh = value; }
    }

    public class MeshRenderer : Renderer { }

    public enum SpriteDrawMode { Simple, Tiled }
    public enum SpriteSortPoint { Center, Pivot }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public SpriteDrawMode drawMode { get; set; }
        public SpriteSortPoint spriteSortPoint { get; set; }
        public Vector2 size { get; set; }
    }

    public sealed class TrailRenderer : Renderer
    {
        public void Clear() { }
    }


    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new(0, 0, 1, 1);
        public void Render() { }
        public void CopyFrom(Camera other)
        {
            (orthographic, orthographicSize, fieldOfView, nearClipPlane, depth) = (other.orthographic, other.orthographicSize, other.fieldOfView, other.nearClipPlane, other.depth);
            (backgroundColor, cullingMask, targetTexture, rect) = (other.backgroundColor, other.cullingMask, other.targetTexture, other.rect);
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // Screen mapping of an orthographic camera looking down +z (a perspective one maps the same way at unit depth).
        float HalfHeight => orthographic ? orthographicSize : MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var l = transform.InverseTransformPoint(p);
            var h = HalfHeight * (orthographic ? 1 : MathF.Max(l.z, 1e-5f));
            return new Vector3(0.5f + l.x / (2 * h * aspect), 0.5f + l.y / (2 * h), l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var h = HalfHeight * (orthographic ? 1 : v.z);
            return transform.TransformPoint(new Vector3((v.x - 0.5f) * 2 * h * aspect, (v.y - 0.5f) * 2 * h, v.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { var v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z));
        public Ray ScreenPointToRay(Vector3 s)
        {
            var near = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
            return new Ray(orthographic ? near : transform.position, orthographic ? transform.forward : near - transform.position);
        }
    }

    public struct Ray
    {
        Vector3 m_Origin, m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get => m_Origin; set => m_Origin = value; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector3 GetPoint(float d) => m_Origin + m_Direction * d;
    }

    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;
        public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
        public bool Raycast(Ray ray, out float enter)
        {
            var d = Vector3.Dot(ray.direction, m_Normal);
            var n = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(d, 0)) { enter = 0; return false; }
            enter = n / d;
            return enter > 0;
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color, Material mat) { }
    }

    public static class GL
    {
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new(0.2f, 0.2f, 0.2f, 1);
    }

    public enum LODFadeMode { None, CrossFade }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) : this()
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public sealed class LODGroup : Component
    {
        LOD[] m_LODs = Array.Empty<LOD>();
        public bool animateCrossFading { get; set; }
        public LODFadeMode fadeMode { get; set; }
        public void SetLODs(LOD[] lods) => m_LODs = (LOD[])lods.Clone();
        public void RecalculateBounds() { }
    }

}
