/*
 * Sets up the main scene in three steps. ProcessRegistrations stores the container, resolves input
 * and app state from it and adds the scene's registrations. Initialize binds the serialized UI
 * input to the input reader. Run resolves the screen presenter, moves UI selection to its first
 * element, frees the cursor and sets the main-menu state. The later steps use fields set by
 * ProcessRegistrations, so it must run first.
 */
using System.Collections;
using _Project.Develop.Runtime.Infrastructure;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.MainScene;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _Project.Develop.Runtime.MainScene.Infrastructure
{
    public class MainSceneBootstrap : SceneBootstrap
    {
        [SerializeField] private EventSystem _eventSystem;
        [SerializeField] private CommonInputUIBinding _uiInput;
        private DIContainer _container;
        private ICommonInput _input;
        private AppStateService _appState;
        
        public override void ProcessRegistrations(
            DIContainer container,
            IInputSceneArgs sceneArgs = default)
        {
            _container = container;
            _input = _container.Resolve<ICommonInput>();
            _appState = _container.Resolve<AppStateService>();
            
            MainSceneContextRegistrations.Process(_container);
        }

        public override IEnumerator Initialize()
        {
            Debug.Log("Инициализация основной сцены");
            
            // The cast assumes the container's ICommonInput is a CommonInputReader; any other
            // implementation throws InvalidCastException.
            _uiInput.Initialize((CommonInputReader)_input);
            
            yield break;
        }
        
        public override void Run()
        {
            Debug.Log("Старт основной сцены");
            
            var screen = _container.Resolve<MainSceneScreenPresenter>();
            
            // Setting both the default and the current selection lets keyboard or gamepad
            // navigation start on the screen's first element.
            _eventSystem.firstSelectedGameObject = screen.FirstSelected;
            _eventSystem.SetSelectedGameObject(screen.FirstSelected);
            
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            
            _appState.SetState(AppState.MainMenu);
        }
    }
}
