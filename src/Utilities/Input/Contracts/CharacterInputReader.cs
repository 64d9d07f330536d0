/*
 * Exposes player Move, Look and Jump from its own action set, readable only while the shared
 * ICommonInput is in Gameplay mode. Initialize subscribes to ModeChanged and enables or disables
 * the Player map to match the mode. Dispose unsubscribes and releases the actions.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.Input.Common;

namespace _Project.Develop.Runtime.Utilities.Input.Contracts
{
    public class CharacterInputReader : ICharacterInput, IInitializable, IDisposable
    {
        private readonly CharacterInputActions _actions = new CharacterInputActions();
        private readonly ICommonInput _commonInput;
        private bool _initialized;
        private bool _disposed;

        public CharacterInputReader(ICommonInput commonInput)
        {
            _commonInput = commonInput ?? throw new ArgumentNullException(nameof(commonInput));
        }

        public event Action JumpPressed;

        public CommonInputMode CurrentMode => _commonInput.CurrentMode;

        public Vector2 Move => CanRead ? _actions.Player.Move.ReadValue<Vector2>() : Vector2.zero;
        public Vector2 Look => CanRead ? _actions.Player.Look.ReadValue<Vector2>() : Vector2.zero;
        /// <summary>
        /// Every read and the Jump event go through this check, and Move and Look return
        /// Vector2.zero when it fails.
        /// </summary>
        private bool CanRead => _initialized && !_disposed && CurrentMode == CommonInputMode.Gameplay;

        public void Initialize()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(CharacterInputReader));
            if (_initialized) return;

            _actions.Player.Jump.performed += OnJump;
            _commonInput.ModeChanged += UpdateMode;
            // Set before UpdateMode because CanRead is false while _initialized is false, which
            // would leave the map disabled.
            _initialized = true;
            UpdateMode();
        }

        private void UpdateMode()
        {
            // The Player map is enabled only in Gameplay mode, so its actions receive no input in
            // any other mode.
            if (CanRead) _actions.Player.Enable();
            else _actions.Player.Disable();
        }

        private void OnJump(InputAction.CallbackContext context)
        {
            if (CanRead) JumpPressed?.Invoke();
        }

        public void Dispose()
        {
            if (_disposed) return;
            // Set first so that CanRead turns false for any read during teardown.
            _disposed = true;

            if (_initialized)
            {
                _commonInput.ModeChanged -= UpdateMode;
                _actions.Player.Jump.performed -= OnJump;
            }
            _actions.Disable();
            _actions.Dispose();
            _initialized = false;
            JumpPressed = null;
        }
    }
}
