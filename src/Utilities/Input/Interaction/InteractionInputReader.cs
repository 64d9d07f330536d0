/*
 * Turns the Interaction action map's performed callbacks into plain C# events, and fires nothing
 * unless the reader is initialized, not disposed, and the shared common input is in Gameplay mode.
 * A placement-mode flag, set from outside, remaps the buttons: while it is on, PickUp confirms,
 * Throw and Placement cancel, and Interact and Drop do nothing. Initialize must run before any
 * event can fire, and Dispose undoes its subscriptions, releases the actions and drops every
 * listener.
 */
using System;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.Input.Common;
using UnityEngine.InputSystem;

namespace _Project.Develop.Runtime.Utilities.Input.Interaction
{
    /// <summary>
    /// Runtime-обертка над картой действий Interaction, сгенерированной из InputActions.
    /// </summary>
    public class InteractionInputReader : IInteractionInput, IInitializable, IDisposable
    {
        private readonly InteractionInputActions _actions = new InteractionInputActions();
        private readonly ICommonInput _commonInput;

        private bool _initialized;
        private bool _disposed;

        public event Action PickUpPressed;
        public event Action ThrowPressed;
        public event Action DropPressed;
        public event Action InteractPressed;
        public event Action PlacementPressed;
        public event Action PlacementConfirmPressed;
        public event Action PlacementCancelPressed;

        /// <summary>
        /// Every event and read checks this gate, and it is re-evaluated on each access, so a mode
        /// change takes effect even before UpdateMode runs.
        /// </summary>
        private bool CanRead =>
            _initialized &&
            !_disposed &&
            _commonInput.CurrentMode == CommonInputMode.Gameplay;

        public bool IsInteractHeld =>
            CanRead &&
            !IsPlacementMode &&
            _actions.Interaction.Interact.IsPressed();

        public InteractionInputReader(ICommonInput commonInput)
        {
            _commonInput = commonInput ?? throw new ArgumentNullException(nameof(commonInput));
        }

        public bool IsPlacementMode { get; private set; }
        /// <summary>
        /// Returns 0 when reading is gated or placement mode is off, so callers can apply the value
        /// without checking.
        /// </summary>
        public float PlacementRotation => CanRead && IsPlacementMode
            ? _actions.Interaction.Rotate.ReadValue<float>()
            : 0f;

        /// <summary>
        /// Only sets the flag and enables or disables no action, so the handlers below reroute the
        /// presses instead.
        /// </summary>
        public void SetPlacementMode(bool active)
        {
            IsPlacementMode = active;
        }

        public void Initialize()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(InteractionInputReader));

            if (_initialized)
                return;

            _actions.Interaction.PickUp.performed += OnPickUp;
            _actions.Interaction.Throw.performed += OnThrow;
            _actions.Interaction.Drop.performed += OnDrop;
            _actions.Interaction.Interact.performed += OnInteract;
            _actions.Interaction.Placement.performed += OnPlacement;
            _commonInput.ModeChanged += UpdateMode;

            _initialized = true;
            // Runs after _initialized is set, because CanRead is false until then; without this
            // call the map would stay disabled until the first ModeChanged.
            UpdateMode();
        }

        private void UpdateMode()
        {
            // Keeping the map disabled outside Gameplay stops its actions from performing at all
            // in other modes.
            if (CanRead)
                _actions.Interaction.Enable();
            else
                _actions.Interaction.Disable();
        }

        private void OnPlacement(InputAction.CallbackContext context)
        {
            if (!CanRead)
                return;

            // The Placement button toggles: in placement mode it asks for a cancel, otherwise it
            // asks to enter placement.
            if (IsPlacementMode)
                PlacementCancelPressed?.Invoke();
            else
                PlacementPressed?.Invoke();
        }

        private void OnInteract(InputAction.CallbackContext context)
        {
            if (CanRead && !IsPlacementMode)
                InteractPressed?.Invoke();
        }

        private void OnThrow(InputAction.CallbackContext context)
        {
            if (!CanRead)
                return;

            if (IsPlacementMode)
                PlacementCancelPressed?.Invoke();
            else
                ThrowPressed?.Invoke();
        }

        private void OnPickUp(InputAction.CallbackContext context)
        {
            if (!CanRead)
                return;

            if (IsPlacementMode)
                PlacementConfirmPressed?.Invoke();
            else
                PickUpPressed?.Invoke();
        }

        private void OnDrop(InputAction.CallbackContext context)
        {
            if (CanRead && !IsPlacementMode)
                DropPressed?.Invoke();
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            // Handlers are attached only by Initialize, so there is nothing to unsubscribe if it
            // never ran.
            if (_initialized)
            {
                _commonInput.ModeChanged -= UpdateMode;
                _actions.Interaction.PickUp.performed -= OnPickUp;
                _actions.Interaction.Throw.performed -= OnThrow;
                _actions.Interaction.Drop.performed -= OnDrop;
                _actions.Interaction.Interact.performed -= OnInteract;
                _actions.Interaction.Placement.performed -= OnPlacement;
            }

            // _disposed stays true afterwards, so a later Initialize throws instead of reusing the
            // released actions.
            _actions.Disable();
            _actions.Dispose();
            _initialized = false;
            PickUpPressed = null;
            ThrowPressed = null;
            DropPressed = null;
            InteractPressed = null;
            PlacementPressed = null;
            PlacementConfirmPressed = null;
            PlacementCancelPressed = null;
            IsPlacementMode = false;
        }
    }
}
