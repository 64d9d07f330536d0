// Stand-in for UnityEngine.UI (event system): selection, event data, handler interfaces, ExecuteEvents and the pointer driver.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Enabled = new List<EventSystem>();
        private static EventSystem s_Current;

        [SerializeField] private GameObject m_FirstSelected;
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        // The most recently enabled event system.
        public static EventSystem current { get => s_Current; set => s_Current = value; }
        public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;
        public BaseInputModule currentInputModule
        {
            get
            {
                // Unity also asks each module whether it is supported and should activate; this
                // stub returns the first module on the object that is active and enabled.
                foreach (var module in GetComponents<BaseInputModule>())
                    if (module.isActiveAndEnabled) return module;
                return null;
            }
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        // Sends IDeselectHandler to the old selection and ISelectHandler to the new one.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected) return;
            m_SelectionGuard = true;
            try
            {
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        // There is no raycasting: the pointer counts as over a UI object during the frame of a PointerDriver.Click on it.
        public bool IsPointerOverGameObject() => PointerDriver.IsOverUI;

        protected override void OnEnable()
        {
            s_Enabled.Remove(this);
            s_Enabled.Add(this);
            // Unity keeps the first enabled event system as current, so enabling a second one does
            // not take over; here the most recently enabled one always becomes current.
            s_Current = this;
        }

        protected override void OnDisable()
        {
            s_Enabled.Remove(this);
            if (ReferenceEquals(s_Current, this))
                s_Current = s_Enabled.Count > 0 ? s_Enabled[s_Enabled.Count - 1] : null;
        }

        protected override void Start()
        {
            if (m_CurrentSelected == null && m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected);
        }

        // As in Unity, the current event system drives its input module once a frame.
        private void Update()
        {
            if (s_Current != this) return;
            // Unity also updates every module each frame and activates or deactivates modules as
            // the current one changes; this stub only calls Process on the current module.
            currentInputModule?.Process();
        }

        internal static void ResetStatics()
        {
            s_Enabled.Clear();
            s_Current = null;
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Engine.Resetting += () => { ResetStatics(); PointerDriver.ResetStatics(); };
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        // Called by the current EventSystem's Update, once a frame.
        public virtual void Process() { }
    }

    /// <summary>
    /// Unlike Unity, there is no used flag and no Use method, so Reset does nothing.
    /// </summary>
    public abstract class AbstractEventData
    {
        public virtual void Reset() { }
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public GameObject selectedObject
        {
            get { var es = System(); return es != null ? es.currentSelectedGameObject : null; }
            set { var es = System(); if (es != null) es.SetSelectedGameObject(value, this); }
        }
        /// <summary>
        /// Unity uses only the event system given to the constructor and throws when it is null;
        /// this stub falls back to EventSystem.current and, if that is null too, gives null or
        /// ignores the set.
        /// </summary>
        private EventSystem System() => m_EventSystem != null ? m_EventSystem : EventSystem.current;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
        public GameObject pointerPress { get; set; }
    }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; } = MoveDirection.None;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (data is T result) return result;
            throw new ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

        // Handlers on the object, in component order: components that implement T and are enabled, on an active object.
        private static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var result = new List<T>();
            if (target == null || !target.activeInHierarchy) return result;
            foreach (var component in target.GetComponents<Component>())
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                    result.Add(handler);
            return result;
        }

        // Calls every handler of T on the target; an exception in one is logged and the others still run. True if any handler was found.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var handler in handlers)
            {
                try { functor(handler, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        // The object itself or its nearest ancestor that has a handler of T.
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
    }

    // Stand-in-only: a left-button mouse click on a UI object, as the pointer input module would send it.
    public static class PointerDriver
    {
        private static GameObject s_Hovered;
        private static int s_ClickFrame = -1;

        internal static bool IsOverUI => s_ClickFrame == Time.frameCount && s_Hovered != null && s_Hovered.activeInHierarchy;

        // Pointer exit (previous target), enter, down, up and click, each sent up the hierarchy to the first handler.
        // Pointer down on a Selectable selects it; pressing something that is not selectable clears the selection.
        // Returns false, sending nothing, when the target is inactive or a CanvasGroup above it blocks raycasts.
        public static bool Click(GameObject target)
        {
            if (target == null || !target.activeInHierarchy || !CanvasGroup.Allows(target.transform, g => g.blocksRaycasts)) return false;
            var es = EventSystem.current;
            var data = new PointerEventData(es) { button = PointerEventData.InputButton.Left };

            // Unity's pointer input module sends exit and enter to every object between the old or
            // new target and their common ancestor; here each event goes only to the nearest
            // handler at or above the object.
            if (s_Hovered != null && s_Hovered != target) ExecuteEvents.ExecuteHierarchy(s_Hovered, data, ExecuteEvents.pointerExitHandler);
            if (s_Hovered != target) ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerEnterHandler);
            s_Hovered = target;
            s_ClickFrame = Time.frameCount;

            if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(target) != es.currentSelectedGameObject)
                es.SetSelectedGameObject(null, data);
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler)
                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (data.pointerPress != null) ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (data.pointerPress != null && data.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(target))
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            data.pointerPress = null;
            return true;
        }

        internal static void ResetStatics()
        {
            s_Hovered = null;
            s_ClickFrame = -1;
        }
    }
}
