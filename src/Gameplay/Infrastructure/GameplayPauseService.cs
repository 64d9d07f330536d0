/*
 * Handles the pause input during gameplay. On a press it switches the app state to Paused, frees
 * the cursor, opens the pause popup and wires the popup's settings and main-menu requests.
 * Initialize must run before presses are heard, and Dispose detaches everything. The flags
 * _settingsOpen, _leaving and _disposed guard every handler. They make clicks do nothing while
 * settings are open, during the switch to the main menu, or after teardown. Closing the popup
 * returns the app to Gameplay and restores the cursor saved at pause time.
 */
using System;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.Gameplay;
using _Project.Develop.Runtime.UI.Gameplay.Pause;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _Project.Develop.Runtime.Gameplay.Infrastructure
{
    public class GameplayPauseService : IInitializable, IDisposable
    {
        private readonly ICommonInput _input;
        private readonly AppStateService _appState;
        private readonly GameplayPopupService _popups;
        private readonly SceneSwitcherService _sceneSwitcher;
        private readonly ICoroutinesPerformer _coroutines;

        private PausePopupPresenter _pause;
        /// <summary>
        /// True while the settings popup opened from pause is up. While it is set, further settings
        /// or main-menu requests do nothing.
        /// </summary>
        private bool _settingsOpen;
        /// <summary>
        /// Set once a switch to the main menu starts. It is never cleared, so every handler ignores
        /// input from then on.
        /// </summary>
        private bool _leaving;
        private bool _disposed;
        private CursorLockMode _previousCursorLock;
        private bool _previousCursorVisible;

        public GameplayPauseService(ICommonInput input, AppStateService appState, GameplayPopupService popups,
            SceneSwitcherService sceneSwitcher, ICoroutinesPerformer coroutines)
        {
            _input = input;
            _appState = appState;
            _popups = popups;
            _sceneSwitcher = sceneSwitcher;
            _coroutines = coroutines;
        }

        public void Initialize() => _input.PausePressed += OnPausePressed;

        /// <summary>
        /// Setting _disposed first makes any popup callback that arrives later return early.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            _input.PausePressed -= OnPausePressed;
            UnsubscribeFromPause();
            _pause = null;

            // If torn down while paused, the service puts the state back to Gameplay and restores
            // the saved cursor, so Paused is not left behind.
            if (_appState.Current == AppState.Paused)
            {
                _appState.SetState(AppState.Gameplay);
                RestoreCursor();
            }
        }

        private void OnPausePressed()
        {
            // Opens only from active gameplay, with no popup already open. A second press while
            // paused is ignored here. Closing is handled through the popup's own callback.
            if (_disposed || _leaving || _pause != null || _appState.Current != AppState.Gameplay) return;

            // Запоминаем состояние только после подтверждения перехода в паузу.
            _previousCursorLock = Cursor.lockState;
            _previousCursorVisible = Cursor.visible;
            _appState.SetState(AppState.Paused);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            try
            {
                _pause = _popups.OpenPause(OnPauseClosed);
                _pause.SettingsRequested += OnSettingsRequested;
                _pause.MainMenuRequested += OnMainMenuRequested;
                Select(_pause.FirstSelected);
            }
            catch
            {
                _appState.SetState(AppState.Gameplay);
                RestoreCursor();
                throw;
            }
        }

        private void OnPauseClosed()
        {
            // Subscriptions and _pause are cleared before the early return, so a later press can
            // open a fresh popup. When _leaving is set, the state stays Paused during the scene
            // switch.
            UnsubscribeFromPause();
            _pause = null;
            if (_disposed || _leaving || _appState.Current != AppState.Paused) return;
            Select(null);
            _appState.SetState(AppState.Gameplay);
            RestoreCursor();
        }

        private void OnSettingsRequested()
        {
            if (_disposed || _leaving || _settingsOpen || _pause == null) return;
            _settingsOpen = true;
            // The pause popup is made non-interactable while settings are on top, and focus moves
            // to the settings popup's first control.
            _pause.SetInteractable(false);
            try
            {
                Select(_popups.OpenSettings(OnSettingsClosed).FirstSelected);
            }
            catch
            {
                // If opening settings throws, this reuses the close path to clear _settingsOpen
                // and re-enable the pause popup.
                OnSettingsClosed();
                throw;
            }
        }

        private void OnSettingsClosed()
        {
            _settingsOpen = false;
            if (_disposed || _leaving || _pause == null) return;
            _pause.SetInteractable(true);
            // Focus returns to the pause popup's settings button.
            Select(_pause.SettingsSelected);
        }

        private void OnMainMenuRequested()
        {
            if (_disposed || _leaving || _settingsOpen || _pause == null) return;
            _leaving = true;
            _pause.SetInteractable(false);
            Select(null);
            // The scene switch runs as a coroutine with null scene args. The pause popup stays
            // disabled, and focus stays cleared until then.
            _coroutines.StartPerform(_sceneSwitcher.ProcessSwitchTo(Scenes.MainScene, null));
        }

        private void UnsubscribeFromPause()
        {
            if (_pause == null) return;
            _pause.SettingsRequested -= OnSettingsRequested;
            _pause.MainMenuRequested -= OnMainMenuRequested;
        }

        private void RestoreCursor()
        {
            Cursor.lockState = _previousCursorLock;
            Cursor.visible = _previousCursorVisible;
        }

        /// <summary>
        /// Does nothing without an active EventSystem. Passing null clears the current selection.
        /// </summary>
        private static void Select(GameObject target)
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(target);
        }
    }
}
