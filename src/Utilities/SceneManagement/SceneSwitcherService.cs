/*
 * Drives a scene change as one coroutine, in a fixed order. The app enters the Loading state and
 * the loading screen shows, then the previous scene container is disposed and the scene loads
 * asynchronously. The scene's SceneBootstrap then registers into a new child of the project
 * container, which is initialized before the bootstrap initializes and runs. _sceneContainer is
 * the only state kept between switches, and it lives until the next switch disposes it.
 */
using System;
using System.Collections;
using _Project.Develop.Runtime.Infrastructure;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.LoadingScreen;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.SceneManagement
{
    /// <summary>
    /// Switches scenes behind the loading screen: the previous scene container is disposed, the
    /// scene is loaded, and its SceneBootstrap runs in a new child of the project container.
    /// </summary>
    public class SceneSwitcherService
    {
        private readonly SceneLoaderService _sceneLoader;
        private readonly ILoadingScreen _loadingScreen;
        private readonly DIContainer _projectContainer;
        private readonly AppStateService _appState;
        private DIContainer _sceneContainer;

        public SceneSwitcherService(
            SceneLoaderService sceneLoader,
            ILoadingScreen loadingScreen,
            DIContainer projectContainer,
            AppStateService appState)
        {
            _sceneLoader = sceneLoader;
            _loadingScreen = loadingScreen;
            _projectContainer = projectContainer;
            _appState = appState;
        }

        /// <summary>
        /// Nothing runs until the caller iterates this, normally as a Unity coroutine. sceneArgs
        /// may be null and is passed unchanged to ProcessRegistrations.
        /// </summary>
        public IEnumerator ProcessSwitchTo(string sceneName, IInputSceneArgs sceneArgs = null)
        {
            // Leaving Paused through Loading also restores the time scale.
            _appState.SetState(AppState.Loading);
            _loadingScreen.Show();

            // The old container is disposed before the new scene loads, and ?. covers the first
            // switch, when none exists yet.
            _sceneContainer?.Dispose();
            _sceneContainer = null;

            yield return _sceneLoader.LoadAsync(sceneName);

            // If the loaded scene has no SceneBootstrap this throws, leaving the loading screen up
            // and _sceneContainer null.
            SceneBootstrap bootstrap = FindBootstrap(sceneName);
            _sceneContainer = new DIContainer(_projectContainer);

            bootstrap.ProcessRegistrations(_sceneContainer, sceneArgs);
            _sceneContainer.Initialize();

            yield return bootstrap.Initialize();

            // The loading screen is hidden only after the bootstrap's Initialize coroutine has
            // finished, and before Run.
            _loadingScreen.Hide();
            bootstrap.Run();
        }

        private static SceneBootstrap FindBootstrap(string sceneName)
        {
            // Searches the named loaded scene's root objects in order, including inactive
            // children, and the first SceneBootstrap found wins.
            foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName).GetRootGameObjects())
            {
                SceneBootstrap bootstrap = root.GetComponentInChildren<SceneBootstrap>(true);
                if (bootstrap != null)
                    return bootstrap;
            }

            throw new InvalidOperationException($"Scene '{sceneName}' has no SceneBootstrap.");
        }
    }
}
