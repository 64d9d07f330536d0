// Stand-in for UnityEngine (rendering): renderers, meshes, materials, sprites, fonts and lights keep their values and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [field: SerializeField] public bool renderPostProcessing { get; set; }
    }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum SkinQuality { Auto, Bone1, Bone2, Bone4 }
    public enum SpriteMeshType { FullRect, Tight }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Renderer : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        [field: SerializeField] public bool receiveShadows { get; set; } = true;
        [field: SerializeField] public bool forceRenderingOff { get; set; }
        [field: SerializeField] public uint renderingLayerMask { get; set; } = 1;
        [field: SerializeField] public int sortingOrder { get; set; }
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private bool m_HasLocalBounds;
        [SerializeField] private Bounds m_LocalBounds;
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(_block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) { if (properties == null) _block.Clear(); else _block.CopyFrom(properties); }

        // Bounds in the renderer's own space: set explicitly, else the mesh's/sprite's, else a unit box.
        public Bounds localBounds { get => m_HasLocalBounds ? m_LocalBounds : DefaultLocalBounds(); set { m_LocalBounds = value; m_HasLocalBounds = true; } }
        protected virtual Bounds DefaultLocalBounds() => new Bounds(Vector3.zero, Vector3.one);
        protected virtual Transform BoundsSpace => transform;

        // World-space axis-aligned box around the transformed corners of localBounds.
        public Bounds bounds
        {
            get
            {
                Bounds local = localBounds;
                Matrix4x4 m = BoundsSpace.localToWorldMatrix;
                Vector3 min = local.min, max = local.max, lo = default, hi = default;
                for (int c = 0; c < 8; c++)
                {
                    Vector3 p = m.MultiplyPoint3x4(new Vector3((c & 1) == 0 ? min.x : max.x, (c & 2) == 0 ? min.y : max.y, (c & 4) == 0 ? min.z : max.z));
                    if (c == 0) { lo = p; hi = p; continue; }
                    lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
                    hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        protected override Bounds DefaultLocalBounds() =>
            TryGetComponent(out MeshFilter filter) && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.DefaultLocalBounds();
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
        [field: SerializeField] public Transform[] bones { get; set; } = new Transform[0];
        [field: SerializeField] public Transform rootBone { get; set; }
        [field: SerializeField] public SkinQuality quality { get; set; }
        [field: SerializeField] public bool updateWhenOffscreen { get; set; }
        protected override Bounds DefaultLocalBounds() => sharedMesh != null ? sharedMesh.bounds : base.DefaultLocalBounds();
        protected override Transform BoundsSpace => rootBone != null ? rootBone : transform;
    }

    public class SpriteRenderer : Renderer
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        protected override Bounds DefaultLocalBounds() => sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public class ParticleSystemRenderer : Renderer { }

    public class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    [Serializable]
    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public class Mesh : Object
    {
        [Serializable] private class SubMesh { public int[] triangles = new int[0]; }

        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private SubMesh[] m_SubMeshes = { new SubMesh() };
        [field: SerializeField] public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        [field: SerializeField] public Bounds bounds { get; set; }

        /// <summary>
        /// Always true in this stub, whereas Unity reports false for a mesh whose CPU-side data is
        /// not kept readable.
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => m_Vertices.Length;
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); } }

        public int subMeshCount
        {
            get => m_SubMeshes.Length;
            set { var s = new SubMesh[Math.Max(0, value)]; for (int i = 0; i < s.Length; i++) s[i] = i < m_SubMeshes.Length ? m_SubMeshes[i] : new SubMesh(); m_SubMeshes = s; }
        }
        public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].triangles.Clone();
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) => SetTriangles((IEnumerable<int>)triangles, submesh, calculateBounds);
        private void SetTriangles(IEnumerable<int> triangles, int submesh, bool calculateBounds)
        {
            m_SubMeshes[submesh] = new SubMesh { triangles = new List<int>(triangles).ToArray() };
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            Vector3 lo = m_Vertices[0], hi = m_Vertices[0];
            foreach (var v in m_Vertices)
            {
                lo = new Vector3(Mathf.Min(lo.x, v.x), Mathf.Min(lo.y, v.y), Mathf.Min(lo.z, v.z));
                hi = new Vector3(Mathf.Max(hi.x, v.x), Mathf.Max(hi.y, v.y), Mathf.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        // Stand-in only (for GameObject.CreatePrimitive): a vertex-less mesh with the primitive's bounds.
        internal static Mesh CreatePrimitiveMesh(PrimitiveType type)
        {
            Vector3 size = type switch
            {
                PrimitiveType.Capsule or PrimitiveType.Cylinder => new Vector3(1, 2, 1),
                PrimitiveType.Plane => new Vector3(10, 0, 10),
                PrimitiveType.Quad => new Vector3(1, 1, 0),
                _ => Vector3.one,
            };
            return new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Found = new Dictionary<string, Shader>();

        // Every name resolves: the same Shader object per name.
        public static Shader Find(string name)
        {
            // Unlike Unity's Shader.Find, which gives null for a shader it cannot find, this stub
            // makes and caches a new Shader for any unknown non-null name.
            if (name == null) return null;
            if (!Found.TryGetValue(name, out var shader) || shader == null) Found[name] = shader = new Shader { name = name };
            return shader;
        }
        internal static void ClearFound() => Found.Clear();
    }

    public class Material : Object
    {
        [field: SerializeField] public Shader shader { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public Texture mainTexture { get; set; }
        [field: SerializeField] public int renderQueue { get; set; } = 2000;
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            if (source == null) return;
            name = source.name; shader = source.shader; color = source.color; mainTexture = source.mainTexture; renderQueue = source.renderQueue;
            foreach (var p in source._floats) _floats[p.Key] = p.Value;
            foreach (var p in source._colors) _colors[p.Key] = p.Value;
        }

        public void SetFloat(string name, float value) => _floats[name] = value;
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public void SetFloat(string name, float value) => _floats[name] = value;
        public void SetColor(string name, Color value) => _colors[name] = value;
        public void Clear() { _floats.Clear(); _colors.Clear(); }
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            if (other == this) return;
            Clear();
            foreach (var p in other._floats) _floats[p.Key] = p.Value;
            foreach (var p in other._colors) _colors[p.Key] = p.Value;
        }
    }

    public class Texture : Object
    {
        [field: SerializeField] public int width { get; private set; } = 1;
        [field: SerializeField] public int height { get; private set; } = 1;
    }

    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        [field: SerializeField] public Rect rect { get; private set; } = new Rect(0, 0, 100, 100);
        [field: SerializeField] public Vector2 pivot { get; private set; } = new Vector2(50, 50); // in pixels, from the rect's corner
        [field: SerializeField] public float pixelsPerUnit { get; private set; } = 100f;

        // Local box of the sprite's quad: rect size in units, offset so the pivot sits at the origin.
        public Bounds bounds => new Bounds(
            new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

        /// <summary>
        /// The texture, extrude and meshType arguments are ignored here, unlike Unity, which builds
        /// the sprite from the texture; only rect, pivot (scaled from 0–1 to pixels) and
        /// pixelsPerUnit are kept.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight) =>
            new Sprite { rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public class Font : Object
    {
        [SerializeField] private Material m_Material;
        public static event Action<Font> textureRebuilt;
        internal static void ClearTextureRebuilt() => textureRebuilt = null;

        // A font always has a material; a placeholder one is made when the data gives none.
        public Material material { get => m_Material != null ? m_Material : m_Material = new Material { name = name + " Material" }; set => m_Material = value; }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        [field: SerializeField] public string text { get; set; } = "";
        [field: SerializeField] public Font font { get; set; }
        [field: SerializeField] public int fontSize { get; set; }
        [field: SerializeField] public float characterSize { get; set; } = 1f;
        [field: SerializeField] public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public class Light : Behaviour { }

    internal static class RenderingModule
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => Engine.Resetting += () => { Shader.ClearFound(); Font.ClearTextureRebuilt(); Gizmos.Reset(); };
    }

    // Nothing is drawn; the state is kept so a caller can restore it.
    public static class Gizmos
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        internal static void Reset() { matrix = Matrix4x4.identity; color = Color.white; }
    }
}
