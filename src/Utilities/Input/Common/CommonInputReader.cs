/*
 * Turns the UI Cancel and global Pause actions into events that depend on the current mode.
 * Initialize wires the handlers with all maps off, and SetMode then enables the UI map in UI mode
 * or the Global map in Gameplay mode. The action callbacks only set flags. FlushButtons runs after
 * each Input System update, raises at most one event, and does so only if the mode still matches.
 * Dispose unhooks the handlers, releases the actions and drops all subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.Input.Unity;

namespace _Project.Develop.Runtime.Utilities.Input.Common
{
    public class CommonInputReader : ICommonInput, IInitializable, IDisposable
    {
        private readonly Unity.CommonInput _actions = new Unity.CommonInput();
        private bool _initialized;
        private bool _disposed;
        private bool _cancelQueued;
        private bool _pauseQueued;

        public event Action ModeChanged;
        public event Action PausePressed;
        public event Action CancelPressed;

        public CommonInputMode CurrentMode { get; private set; }
        internal Unity.CommonInput Actions => _actions;

        public void Initialize()
        {
            ThrowIfDisposed();
            if (_initialized) return;

            // Every map starts off, so no action fires until SetMode picks a mode.
            _actions.Disable();
            _actions.Global.Pause.performed += OnPause;
            _actions.UI.Cancel.performed += OnCancel;
            InputSystem.onAfterUpdate += FlushButtons;
            _initialized = true;
        }

        public void SetMode(CommonInputMode mode)
        {
            ThrowIfDisposed();
            if (!_initialized) throw new InvalidOperationException("Common input must be initialized before use.");
            // Rejects values cast from integers that name no member, such as (CommonInputMode)99.
            if (!Enum.IsDefined(typeof(CommonInputMode), mode)) throw new ArgumentOutOfRangeException(nameof(mode));
            if (CurrentMode == mode) return;

            // Drops presses queued under the old mode so they cannot fire after the switch.
            _cancelQueued = _pauseQueued = false;
            _actions.Disable();
            CurrentMode = mode;
            // Modes other than UI and Gameplay leave every map disabled.
            switch (mode)
            {
                case CommonInputMode.UI: _actions.UI.Enable(); break;
                case CommonInputMode.Gameplay: _actions.Global.Enable(); break;
            }
            ModeChanged?.Invoke();
        }

        private void OnPause(InputAction.CallbackContext context) { if (CurrentMode == CommonInputMode.Gameplay) _pauseQueued = true; }

        private void OnCancel(InputAction.CallbackContext context) { if (CurrentMode == CommonInputMode.UI) _cancelQueued = true; }

        private void FlushButtons()
        {
            // The flags are copied and cleared before the disposed check, so a press never carries
            // into a later update.
            bool cancel = _cancelQueued;
            bool pause = _pauseQueued;
            _cancelQueued = _pauseQueued = false;
            if (_disposed) return;

            // The mode is checked again at flush time, and if both flags are set only Cancel is
            // raised.
            if (cancel && CurrentMode == CommonInputMode.UI) CancelPressed?.Invoke();
            else if (pause && CurrentMode == CommonInputMode.Gameplay) PausePressed?.Invoke();
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // This is removed whether or not Initialize ran, since removing a handler that was
            // never added has no effect.
            InputSystem.onAfterUpdate -= FlushButtons;
            if (_initialized)
            {
                _actions.Global.Pause.performed -= OnPause;
                _actions.UI.Cancel.performed -= OnCancel;
            }
            _actions.Disable();
            _actions.Dispose();
            CurrentMode = CommonInputMode.Disabled;
            ModeChanged = null;
            PausePressed = null;
            CancelPressed = null;
        }

        private void ThrowIfDisposed() { if (_disposed) throw new ObjectDisposedException(nameof(CommonInputReader)); }
    }
}
