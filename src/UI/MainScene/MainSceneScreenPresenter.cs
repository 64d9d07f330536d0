/*
 * Drives the main menu screen: Initialize subscribes to the view's button events, and each handler
 * acts only while the presenter is not disposed, no popup is open and the app is in the MainMenu
 * state. Play starts a fresh game at once when there is no church save; otherwise it asks for
 * confirmation first. Continue loads the Gameplay scene and keeps the save. Settings and Exit open
 * popups, lock the view and hand focus to the popup, and their close callbacks unlock the view and
 * move focus back. Dispose unsubscribes and disposes child presenters.
 */
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.Confirm;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.Settings;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _Project.Develop.Runtime.UI.MainScene
{
    public class MainSceneScreenPresenter : IPresenter
    {
        private readonly MainSceneScreenView _view;
        private readonly SceneSwitcherService _sceneSwitcher;
        private readonly ICoroutinesPerformer _coroutines;
        private readonly AppStateService _appState;
        private readonly MainScenePopupService _popupService;
        private readonly List<IPresenter> _childPresenters = new List<IPresenter>();
        private bool _initialized;
        private bool _disposed;
        /// <summary>
        /// Set while a confirm or settings popup is open. It blocks every button handler and is
        /// cleared by the close callbacks.
        /// </summary>
        private bool _popupOpen;

        public MainSceneScreenPresenter(
            MainSceneScreenView view,
            SceneSwitcherService sceneSwitcher,
            ICoroutinesPerformer coroutines,
            AppStateService appState,
            MainScenePopupService popupService)
        {
            _view = view;
            _sceneSwitcher = sceneSwitcher;
            _coroutines = coroutines;
            _appState = appState;
            _popupService = popupService;
        }

        public GameObject FirstSelected => _view.FirstSelected;

        public void Initialize()
        {
            // Initialize after Dispose throws, and a second call while initialized does nothing,
            // so events are never subscribed twice.
            if (_disposed) throw new ObjectDisposedException(nameof(MainSceneScreenPresenter));
            if (_initialized) return;

            _view.PlayClicked += OnPlayClicked;
            _view.ContinueClicked += OnContinueClicked;
            _view.SettingsClicked += OnSettingsClicked;
            _view.ExitClicked += OnExitClicked;
            _initialized = true;
            foreach (IPresenter p in _childPresenters) p.Initialize();
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // Events were subscribed only if Initialize ran, so unsubscribing is limited to that
            // case. The early return above makes repeated Dispose calls harmless.
            if (_initialized)
            {
                _view.PlayClicked -= OnPlayClicked;
                _view.ContinueClicked -= OnContinueClicked;
                _view.SettingsClicked -= OnSettingsClicked;
                _view.ExitClicked -= OnExitClicked;
            }
            _initialized = false;
            foreach (IPresenter p in _childPresenters) p.Dispose();
            _childPresenters.Clear();
        }

        private void OnPlayClicked()
        {
            if (_disposed || _popupOpen || _appState.Current != AppState.MainMenu) return;
            // Without a save there is no progress to lose, so the new game starts without a
            // prompt.
            if (!PlayerPrefs.HasKey(_Project.Develop.Runtime.Gameplay.Development.ChurchDevelopment.SaveKey))
            {
                StartNewGame();
                return;
            }
            _popupOpen = true;
            _view.SetInteractable(false);
            ConfirmPopupPresenter popup = _popupService.OpenConfirmation("Exit.Title", "Exit.Message", StartNewGame, OnConfirmationClosed);
            // Replaces the popup's title, message and button texts and sets StartNewGame as its
            // confirm action.
            popup.Configure("Начать заново?", "Текущий прогресс церкви будет заменён новым прохождением.",
                "Начать", "Отмена", StartNewGame);
            EventSystem.current?.SetSelectedGameObject(popup.FirstSelected);
        }

        private void StartNewGame()
        {
            // Deletes the save key and flushes PlayerPrefs before the switch, so the key is gone
            // by the time the Gameplay scene loads.
            PlayerPrefs.DeleteKey(_Project.Develop.Runtime.Gameplay.Development.ChurchDevelopment.SaveKey);
            PlayerPrefs.Save();
            _coroutines.StartPerform(_sceneSwitcher.ProcessSwitchTo(Scenes.Gameplay));
        }

        private void OnContinueClicked()
        {
            if (_disposed || _popupOpen || _appState.Current != AppState.MainMenu) return;
            _coroutines.StartPerform(_sceneSwitcher.ProcessSwitchTo(Scenes.Gameplay));
        }

        private void OnExitClicked()
        {
            if (_disposed || _popupOpen || _appState.Current != AppState.MainMenu) return;

            _popupOpen = true;
            _view.SetInteractable(false);

            // If opening the popup throws, the close callback runs to clear the popup flag and
            // unlock the view, and then the exception is rethrown.
            try
            {
                ConfirmPopupPresenter popup = _popupService.OpenConfirmation(
                    "Exit.Title",
                    "Exit.Message",
                    QuitGame,
                    OnConfirmationClosed);

                if (EventSystem.current != null)
                    EventSystem.current.SetSelectedGameObject(popup.FirstSelected);
            }
            catch
            {
                OnConfirmationClosed();
                throw;
            }
        }

        private void OnConfirmationClosed()
        {
            // The flag is cleared even after Dispose; the view and focus are touched only while
            // the presenter is not disposed.
            _popupOpen = false;
            if (_disposed) return;

            _view.SetInteractable(true);
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(_view.ExitSelected);
        }

        private void QuitGame()
        {
            // In the editor quitting is only logged, since Application.Quit has no effect there.
            if (Application.isEditor)
                Debug.Log("Выход подтверждён.");
            else
                Application.Quit();
        }

        private void OnSettingsClicked()
        {
            if (_disposed || _popupOpen || _appState.Current != AppState.MainMenu) return;

            _popupOpen = true;
            _view.SetInteractable(false);

            try
            {
                SettingsPopupPresenter popup = _popupService.OpenSettings(OnSettingsClosed);
                if (EventSystem.current != null)
                    EventSystem.current.SetSelectedGameObject(popup.FirstSelected);
            }
            catch
            {
                OnSettingsClosed();
                throw;
            }
        }

        private void OnSettingsClosed()
        {
            _popupOpen = false;
            if (_disposed) return;

            _view.SetInteractable(true);
            // Focus returns to the settings button, which opened the popup.
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(_view.SettingsSelected);
        }
    }
}
