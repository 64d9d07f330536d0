// Stand-in for UnityEngine.UI (controls): Selectable with navigation, Button, Toggle, Slider and Scrollbar.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp;
        [SerializeField] private Selectable m_SelectOnDown;
        [SerializeField] private Selectable m_SelectOnLeft;
        [SerializeField] private Selectable m_SelectOnRight;

        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }

        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }

    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] private Color m_NormalColor, m_HighlightedColor, m_PressedColor, m_SelectedColor, m_DisabledColor;
        [SerializeField] private float m_FadeDuration;

        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
        public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }
        public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }
        public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }
        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
        public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            m_NormalColor = Color.white,
            m_HighlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            m_PressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            m_SelectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            m_DisabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            m_FadeDuration = 0.1f,
        };
    }

    // Colour transitions are bookkeeping only (nothing is drawn); the pointer/selection state is kept.
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        private static readonly List<Selectable> s_Enabled = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private bool m_Interactable = true;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        /// <summary>
        /// Only the flag is stored in this stub. In Unity, turning it off also clears the selection
        /// when this object is selected, and it re-evaluates the colour transition.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        // Own flag and every enabled CanvasGroup above (up to one that ignores parent groups).
        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.Allows(transform, g => g.interactable);

        protected override void OnEnable()
        {
            if (!s_Enabled.Contains(this)) s_Enabled.Add(this);
        }

        protected override void OnDisable()
        {
            s_Enabled.Remove(this);
        }

        internal static void ResetStatics() => s_Enabled.Clear();

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// The directions here are world axes. Unity first rotates them by the transform's
        /// rotation, so a rotated control navigates along its own axes there.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() => Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
        public virtual Selectable FindSelectableOnRight() => Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
        public virtual Selectable FindSelectableOnUp() => Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        public virtual Selectable FindSelectableOnDown() => Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);

        private Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 direction)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            return (m_Navigation.mode & axis) != 0 ? FindSelectable(direction) : null;
        }

        // Nearest interactable, active, navigable Selectable in a world direction: candidates whose centre lies beyond this
        // one's rect edge in that direction, scored by (distance along the direction) / (distance squared).
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            // The start point scales the unit direction by half the rect's size, so a diagonal
            // lands inside the rect, about 0.35 of its size from the centre on each axis. Unity
            // divides by the largest component instead, which reaches the corner.
            var from = WorldPoint(this, new Vector2(dir.x * 0.5f, dir.y * 0.5f));
            Selectable best = null;
            float bestScore = 0f;
            foreach (var candidate in s_Enabled)
            {
                if (candidate == this || candidate == null || !candidate.IsInteractable() || candidate.navigation.mode == Navigation.Mode.None || !candidate.isActiveAndEnabled)
                    continue;
                var offset = WorldPoint(candidate, Vector2.zero) - from;
                float along = Vector3.Dot(dir, offset);
                if (along <= 0f) continue;
                float score = along / offset.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = candidate; }
            }
            return best;
        }

        // A point of the selectable's rect: its centre moved by a fraction of its size.
        private static Vector3 WorldPoint(Selectable s, Vector2 fraction)
        {
            if (!(s.transform is RectTransform rt)) return s.transform.position;
            rt.Refresh();
            var r = rt.rect;
            return rt.TransformPoint(new Vector3(r.x + r.width * (0.5f + fraction.x), r.y + r.height * (0.5f + fraction.y), 0f));
        }

        private static void Navigate(AxisEventData eventData, Selectable target)
        {
            if (target != null && target.IsActive()) eventData.selectedObject = target.gameObject;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        // A left press selects the object when it is interactable and navigable.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            var es = EventSystem.current;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && es != null) es.SetSelectedGameObject(gameObject, eventData);
        }

        /// <summary>
        /// These pointer and selection handlers are empty in this stub. In Unity they track
        /// pointer-down, pointer-inside and selection, and they drive the state transition.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool sendCallback)
        {
            // No toggle group is consulted here. In Unity, a toggle in an active ToggleGroup
            // reports the change to the group, which can switch the group's other toggles off.
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (sendCallback) m_OnValueChanged.Invoke(m_IsOn);
        }

        private void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        // Changing the range re-clamps the value (notifying if it changes).
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public virtual float value { get => m_WholeNumbers ? (float)Math.Round(m_Value) : m_Value; set => Set(value, true); }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private float Clamp(float input)
        {
            // The bounds are put in order first, so with minValue 1 and maxValue 0 an input of 0.5
            // stays 0.5. Unity's Slider clamps to minValue and then to maxValue as given, which
            // yields 1 there.
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            return m_WholeNumbers ? (float)Math.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Clamp(input);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        private bool Horizontal => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;
        private bool Reversed => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
        private float Step => m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;

        // Along its own axis with automatic navigation, a slider keeps the move for itself (it changes the value).
        public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic && Horizontal ? null : base.FindSelectableOnLeft();
        public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic && Horizontal ? null : base.FindSelectableOnRight();
        public override Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Automatic && !Horizontal ? null : base.FindSelectableOnUp();
        public override Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Automatic && !Horizontal ? null : base.FindSelectableOnDown();

        // A move along the axis with nothing to navigate to on that side steps the value (a tenth of the range, or 1).
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            float sign = Reversed ? -1f : 1f;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left when Horizontal && FindSelectableOnLeft() == null: Set(value - sign * Step, true); break;
                case MoveDirection.Right when Horizontal && FindSelectableOnRight() == null: Set(value + sign * Step, true); break;
                case MoveDirection.Down when !Horizontal && FindSelectableOnDown() == null: Set(value - sign * Step, true); break;
                case MoveDirection.Up when !Horizontal && FindSelectableOnUp() == null: Set(value + sign * Step, true); break;
                default: base.OnMove(eventData); break;
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_Value;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public RectTransform handleRect { get => m_HandleRect; set => m_HandleRect = value; }
        public Direction direction { get => m_Direction; set => m_Direction = value; }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp01(input);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }
}
