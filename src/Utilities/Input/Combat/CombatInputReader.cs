/*
 * Reads the combat fire button and lets it through only while the common input is in Gameplay
 * mode. Initialize subscribes to mode changes and syncs the combat action map at once; each later
 * change enables or disables that map to match. FirePressed is false before Initialize, after
 * Dispose and outside Gameplay. Dispose unsubscribes, disables and disposes the actions, and makes
 * any later Initialize throw.
 */
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.Input.Common;
using System;

namespace _Project.Develop.Runtime.Utilities.Input.Combat
{
    public class CombatInputReader : ICombatInput, IInitializable, IDisposable
    {
        private readonly CombatInputActions _actions = new();
        private readonly ICommonInput _commonInput;

        private bool _initialized;
        private bool _disposed;

        public CombatInputReader(ICommonInput commonInput)
        {
            _commonInput = commonInput
                           ?? throw new ArgumentNullException(nameof(commonInput));
        }

        private bool CanRead =>
            _initialized
            && !_disposed
            && _commonInput.CurrentMode == CommonInputMode.Gameplay;

        /// <summary>
        /// The CanRead check also keeps the actions from being read after they are disposed.
        /// </summary>
        public bool FirePressed =>
            CanRead
                ? _actions.Combat.Fire.WasPressedThisFrame()
                : false;

        public void Initialize()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(CombatInputReader));

            if (_initialized)
                return;

            // Set before UpdateMode because CanRead requires it; otherwise the first sync would
            // always disable the map.
            _initialized = true;
            _commonInput.ModeChanged += UpdateMode;

            UpdateMode();
        }

        private void UpdateMode()
        {
            if (CanRead)
            {
                _actions.Combat.Enable();
                return;
            }

            _actions.Combat.Disable();
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            // Only an initialized reader has subscribed, so only then is there a handler to
            // remove.
            if (_initialized)
                _commonInput.ModeChanged -= UpdateMode;

            _actions.Disable();
            _actions.Dispose();

            _initialized = false;
        }
    }
}
