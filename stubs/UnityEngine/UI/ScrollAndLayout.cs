// Stand-in for UnityEngine.UI (scrolling and layout): ScrollRect, layout groups, LayoutElement and ContentSizeFitter.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // No drag, inertia or elastic motion: the content moves only when code sets its position or the normalized positions.
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        /// <summary>
        /// Stored only: the content is never clamped or pulled back, unlike Unity, which enforces
        /// the Clamped and Elastic bounds every frame.
        /// </summary>
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        /// <summary>
        /// Only syncs the bar's value here, so moving the scrollbar does not scroll the content.
        /// Unity subscribes to the scrollbar's onValueChanged.
        /// </summary>
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set { m_VerticalScrollbar = value; UpdateScrollbars(); } }
        public RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public virtual void StopMovement() { }

        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalized(0), GetNormalized(1));
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        // Content and view extents along an axis, in the view's local space.
        private bool Extents(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            contentMin = contentSize = viewMin = viewSize = 0f;
            var view = viewRect;
            if (m_Content == null || view == null) return false;
            view.Refresh();
            m_Content.Refresh();
            var vr = view.rect;
            viewMin = axis == 0 ? vr.x : vr.y;
            viewSize = axis == 0 ? vr.width : vr.height;
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            var a = view.InverseTransformPoint(corners[0]);
            var b = view.InverseTransformPoint(corners[2]);
            contentMin = Mathf.Min(axis == 0 ? a.x : a.y, axis == 0 ? b.x : b.y);
            contentSize = Mathf.Abs(axis == 0 ? b.x - a.x : b.y - a.y);
            return true;
        }

        // 0 = content's start (left/bottom) shown, 1 = its end (right/top) shown.
        private float GetNormalized(int axis)
        {
            if (!Extents(axis, out var contentMin, out var contentSize, out var viewMin, out var viewSize)) return 0f;
            float hidden = contentSize - viewSize;
            if (hidden <= 0f) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / hidden;
        }

        // Moves the content (anchoredPosition, assuming the content's parent has the view's scale, as with content inside the viewport).
        private void SetNormalized(float value, int axis)
        {
            if (!Extents(axis, out var contentMin, out var contentSize, out var viewMin, out var viewSize)) return;
            float hidden = contentSize - viewSize;
            float offset = (viewMin - contentMin) - value * hidden;
            if (Mathf.Abs(offset) < 0.0001f) return;
            var p = m_Content.anchoredPosition;
            m_Content.anchoredPosition = axis == 0 ? new Vector2(p.x + offset, p.y) : new Vector2(p.x, p.y + offset);
            UpdateScrollbars();
            // Fires at once for each axis that moves, so setting normalizedPosition can invoke it
            // twice. Unity raises onValueChanged from LateUpdate, once, after the content's
            // position has changed.
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        private void UpdateScrollbars()
        {
            if (m_Content == null) return;
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.SetValueWithoutNotify(GetNormalized(0));
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.SetValueWithoutNotify(GetNormalized(1));
        }
    }

    // Layout is bookkeeping: the values are kept, children are not arranged and nothing is resized.
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_MinWidth = -1f, m_MinHeight = -1f, m_PreferredWidth = -1f, m_PreferredHeight = -1f;

        public float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;
        [SerializeField] private bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true;
        [SerializeField] private bool m_ChildControlWidth = true, m_ChildControlHeight = true;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] private FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] private FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }
    }
}
