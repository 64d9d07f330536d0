// Stand-in for UnityEngine (UI module): RectTransform layout math, Canvas and CanvasGroup.
using System;
using UnityEngine.UI;

namespace UnityEngine
{
    // The layout values are the state. localPosition.xy is kept at the anchor reference point in the parent's rect plus
    // anchoredPosition (written on every change, and for the subtree when a rect changes); a move made directly on
    // localPosition is taken into anchoredPosition. Without a RectTransform parent, anchoredPosition is localPosition.xy.
    // rect: a root canvas (not world space) is the screen size; another RectTransform without a rect parent is its sizeDelta.
    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchoredPosition;
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_PlacedAt; // localPosition.xy as last written here

        public RectTransform() { }

        public Vector2 anchorMin { get => m_AnchorMin; set { Adopt(); m_AnchorMin = value; PlaceTree(); } }
        public Vector2 anchorMax { get => m_AnchorMax; set { Adopt(); m_AnchorMax = value; PlaceTree(); } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { Adopt(); m_SizeDelta = value; PlaceTree(); } }
        public Vector2 pivot { get => m_Pivot; set { Adopt(); m_Pivot = value; PlaceTree(); } }
        public Vector2 anchoredPosition { get { Adopt(); return m_AnchoredPosition; } set { Adopt(); m_AnchoredPosition = value; PlaceTree(); } }

        public Vector2 offsetMin
        {
            get { var a = anchoredPosition; return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y); }
            set
            {
                var current = offsetMin;
                var d = new Vector2(value.x - current.x, value.y - current.y);
                m_SizeDelta = new Vector2(m_SizeDelta.x - d.x, m_SizeDelta.y - d.y);
                m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + d.x * (1f - m_Pivot.x), m_AnchoredPosition.y + d.y * (1f - m_Pivot.y));
                PlaceTree();
            }
        }

        public Vector2 offsetMax
        {
            get { var a = anchoredPosition; return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y)); }
            set
            {
                var current = offsetMax;
                var d = new Vector2(value.x - current.x, value.y - current.y);
                m_SizeDelta = new Vector2(m_SizeDelta.x + d.x, m_SizeDelta.y + d.y);
                m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + d.x * m_Pivot.x, m_AnchoredPosition.y + d.y * m_Pivot.y);
                PlaceTree();
            }
        }

        // In local space, relative to the pivot.
        public Rect rect
        {
            get
            {
                Vector2 size;
                var parentRect = parent as RectTransform;
                if (parentRect != null)
                {
                    var p = parentRect.rect;
                    size = new Vector2(p.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, p.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
                }
                else if (TryGetComponent<Canvas>(out var canvas) && canvas.renderMode != RenderMode.WorldSpace)
                    size = new Vector2(Screen.width, Screen.height);
                else
                    size = m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Refresh();
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        // Anchor reference point in the parent's local space: where anchoredPosition (0,0) puts the pivot.
        private Vector2 ReferencePoint()
        {
            var parentRect = parent as RectTransform;
            if (parentRect == null) return Vector2.zero;
            var p = parentRect.rect;
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(p.x + p.width * ax, p.y + p.height * ay);
        }

        private void Adopt()
        {
            var local = localPosition;
            if (local.x == m_PlacedAt.x && local.y == m_PlacedAt.y) return;
            m_AnchoredPosition = new Vector2(m_AnchoredPosition.x + local.x - m_PlacedAt.x, m_AnchoredPosition.y + local.y - m_PlacedAt.y);
            m_PlacedAt = new Vector2(local.x, local.y);
        }

        private void Place()
        {
            var reference = ReferencePoint();
            var target = new Vector2(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y);
            var local = localPosition;
            if (local.x != target.x || local.y != target.y) localPosition = new Vector3(target.x, target.y, local.z);
            m_PlacedAt = target;
        }

        private void PlaceTree()
        {
            Place();
            foreach (Transform child in this)
                if (child is RectTransform rectChild) { rectChild.Adopt(); rectChild.PlaceTree(); }
        }

        // Brings localPosition of this rect and its rect ancestors up to date (after a reparent or a parent's change).
        internal void Refresh()
        {
            if (parent is RectTransform parentRect) parentRect.Refresh();
            Adopt();
            Place();
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private int m_SortingOrder;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        // Rebuilds the graphics marked dirty now (they are otherwise rebuilt at the end of the frame).
        public static void ForceUpdateCanvases() => Graphic.RebuildDirty();
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }

        // False if an enabled group on the object or above it says no; a group with ignoreParentGroups ends the walk.
        internal static bool Allows(Transform from, Func<CanvasGroup, bool> flag)
        {
            for (var t = from; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!flag(group)) return false;
                    stop |= group.ignoreParentGroups;
                }
                if (stop) return true;
            }
            return true;
        }
    }
}
