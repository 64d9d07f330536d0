// Stand-in for Input System (UI module): keyboard navigation, submit and cancel sent to the EventSystem's selected object.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// A BaseInputModule: as in Unity it must sit on the EventSystem's GameObject, whose Update calls Process once a frame
    /// while the module is enabled. Process: a new move (the move action's vector goes from zero, or changes direction) sends OnMove,
    /// a performed submit sends OnSubmit and a performed cancel OnCancel to EventSystem.current.currentSelectedGameObject.
    /// Pointer input is not read here (clicks come from PointerDriver). Referenced actions that are off are enabled while the
    /// module is enabled, and disabled again by it afterwards.
    /// </summary>
    public class InputSystemUIInputModule : BaseInputModule
    {
        private InputActionReference _point, _leftClick, _middleClick, _rightClick, _scrollWheel, _move, _submit, _cancel, _trackedPosition, _trackedOrientation;
        private readonly List<InputAction> _enabledByModule = new List<InputAction>();
        private MoveDirection _lastMove = MoveDirection.None;

        public InputActionAsset actionsAsset { get; set; }
        public InputActionReference point { get => _point; set => Swap(ref _point, value); }
        public InputActionReference leftClick { get => _leftClick; set => Swap(ref _leftClick, value); }
        public InputActionReference middleClick { get => _middleClick; set => Swap(ref _middleClick, value); }
        public InputActionReference rightClick { get => _rightClick; set => Swap(ref _rightClick, value); }
        public InputActionReference scrollWheel { get => _scrollWheel; set => Swap(ref _scrollWheel, value); }
        public InputActionReference move { get => _move; set => Swap(ref _move, value); }
        public InputActionReference submit { get => _submit; set => Swap(ref _submit, value); }
        public InputActionReference cancel { get => _cancel; set => Swap(ref _cancel, value); }
        public InputActionReference trackedDevicePosition { get => _trackedPosition; set => Swap(ref _trackedPosition, value); }
        public InputActionReference trackedDeviceOrientation { get => _trackedOrientation; set => Swap(ref _trackedOrientation, value); }

        private IEnumerable<InputActionReference> References() =>
            new[] { _point, _leftClick, _middleClick, _rightClick, _scrollWheel, _move, _submit, _cancel, _trackedPosition, _trackedOrientation };

        private void Swap(ref InputActionReference field, InputActionReference value)
        {
            if (ReferenceEquals(field, value)) return;
            var old = Action(field);
            if (old != null && _enabledByModule.Remove(old)) old.Disable();
            field = value;
            if (isActiveAndEnabled) EnableAction(Action(value));
        }

        private static InputAction Action(InputActionReference reference) => reference != null ? reference.action : null;

        private void EnableAction(InputAction action)
        {
            if (action == null || action.enabled) return;
            action.Enable();
            _enabledByModule.Add(action);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _lastMove = MoveDirection.None;
            foreach (var r in References()) EnableAction(Action(r));
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            foreach (var a in _enabledByModule) a.Disable();
            _enabledByModule.Clear();
        }

        public override void Process()
        {
            var system = EventSystem.current;
            var moveAction = Action(_move);
            var dir = MoveDirection.None;
            Vector2 vector = default;
            if (moveAction != null && moveAction.enabled)
            {
                vector = moveAction.ReadValue<Vector2>();
                if (vector.sqrMagnitude > 0f)
                    dir = Mathf.Abs(vector.x) > Mathf.Abs(vector.y)
                        ? (vector.x > 0 ? MoveDirection.Right : MoveDirection.Left)
                        : (vector.y > 0 ? MoveDirection.Up : MoveDirection.Down);
            }
            bool newMove = dir != MoveDirection.None && dir != _lastMove;
            _lastMove = dir;
            if (system == null) return;
            if (newMove && system.currentSelectedGameObject != null)
                ExecuteEvents.Execute(system.currentSelectedGameObject, new AxisEventData(system) { moveVector = vector, moveDir = dir }, ExecuteEvents.moveHandler);
            var submitAction = Action(_submit);
            if (submitAction != null && submitAction.WasPerformedThisFrame() && system.currentSelectedGameObject != null)
                ExecuteEvents.Execute(system.currentSelectedGameObject, new BaseEventData(system), ExecuteEvents.submitHandler);
            var cancelAction = Action(_cancel);
            if (cancelAction != null && cancelAction.WasPerformedThisFrame() && system.currentSelectedGameObject != null)
                ExecuteEvents.Execute(system.currentSelectedGameObject, new BaseEventData(system), ExecuteEvents.cancelHandler);
        }
    }
}
