// Stand-in for UnityEngine.UI (graphics): Graphic, Image, Text, VertexHelper and the small effect components.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Nothing is drawn. A graphic marked dirty is rebuilt (OnPopulateMesh into a VertexHelper) at the end of the frame or on
    // Canvas.ForceUpdateCanvases, while active, as Unity's canvas update would.
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static readonly HashSet<Graphic> s_Dirty = new HashSet<Graphic>();

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// Empty in this stub, so no layout rebuild is queued, unlike Unity, which marks the
        /// graphic for the layout rebuilder. SetMaterialDirty below likewise does nothing.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() => s_Dirty.Add(this);
        public virtual void SetMaterialDirty() { }

        protected override void OnEnable() => SetAllDirty();

        // Default mesh: one quad covering the rect.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = rectTransform.rect;
            vh.AddVert(new Vector3(r.x, r.y), color, Vector2.zero);
            vh.AddVert(new Vector3(r.x, r.y + r.height), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.x + r.width, r.y + r.height), color, Vector2.one);
            vh.AddVert(new Vector3(r.x + r.width, r.y), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        internal virtual void Rebuild()
        {
            using (var vh = new VertexHelper()) OnPopulateMesh(vh);
        }

        internal static void RebuildDirty()
        {
            if (s_Dirty.Count == 0) return;
            var dirty = new List<Graphic>(s_Dirty);
            s_Dirty.Clear();
            foreach (var graphic in dirty)
            {
                if (graphic == null || !graphic.isActiveAndEnabled) continue;
                try { graphic.Rebuild(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Engine.EndOfFrame += RebuildDirty;
            Engine.Resetting += () => { s_Dirty.Clear(); Selectable.ResetStatics(); };
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>
    /// Keeps sprite, type and preserveAspect but always rebuilds as the base class's single rect
    /// quad. Unity's Image builds sliced, tiled or filled geometry according to type.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        private Sprite m_OverrideSprite;

        public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetAllDirty(); } }
        // Reading gives the sprite shown: the override if set, else sprite.
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        public Type type { get => m_Type; set { m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get => m_PreserveAspect; set { m_PreserveAspect = value; SetVerticesDirty(); } }
    }

    /// <summary>
    /// Rebuilds as the base class's single rect quad, unlike Unity's Text, which builds one quad
    /// per visible character.
    /// </summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] private Font m_Font;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;

        public Font font { get => m_Font; set { m_Font = value; SetAllDirty(); } }
        public FontStyle fontStyle { get => m_FontStyle; set { m_FontStyle = value; SetVerticesDirty(); } }
    }

    // Collects the vertices and triangles that a graphic's OnPopulateMesh adds.
    public class VertexHelper : IDisposable
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();
        private readonly List<Color32> m_Colors = new List<Color32>();
        private readonly List<Vector4> m_Uv0 = new List<Vector4>();
        private readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Positions.Count;

        public void Clear() { m_Positions.Clear(); m_Colors.Clear(); m_Uv0.Clear(); m_Indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) { m_Positions.Add(position); m_Colors.Add(color); m_Uv0.Add(uv0); }
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
        public void Dispose() => Clear();
    }

    /// <summary>
    /// Adds no shadow geometry in this stub. Only effectDistance is kept, while Unity's Shadow
    /// duplicates the mesh offset by it.
    /// </summary>
    public class Shadow : UIBehaviour
    {
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Vector2 effectDistance { get => m_EffectDistance; set => m_EffectDistance = value; }
    }

    // Clips children to its rect in Unity; here only marks the object.
    public class RectMask2D : UIBehaviour
    {
    }
}
