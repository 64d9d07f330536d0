/*
 * Builds the project-wide DI container at startup, keeps it alive across scene loads, and runs the
 * startup sequence as a coroutine on the container's coroutine performer. Awake registers and
 * initializes the services. Initialize then shows the loading screen, loads configs, and sets up
 * app settings, which need localization ready. It then hides the screen and switches to the main
 * scene. OnDestroy disposes the container.
 */
using System.Collections;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.LoadingScreen;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.DataManagement.DataProviders;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.Settings;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace _Project.Develop.Runtime.Infrastructure.EntryPoint
{
    public class GameEntryPoint : MonoBehaviour
    {
        private DIContainer _projectContainer;

        private void Awake()
        {
            // The container lives only as long as this object, because OnDestroy disposes it, so
            // the object must survive scene switches.
            DontDestroyOnLoad(gameObject);

            Debug.Log("Процесс регистрации сервисов всего проекта");
            _projectContainer = new DIContainer();
            ProjectContextRegistrations.Process(_projectContainer);
            _projectContainer.Initialize();

            // The coroutine runs on the performer resolved from the container rather than on this
            // MonoBehaviour.
            _projectContainer.Resolve<ICoroutinesPerformer>()
                .StartPerform(Initialize(_projectContainer));
        }

        private IEnumerator Initialize(DIContainer container)
        {
            ILoadingScreen loadingScreen = container.Resolve<ILoadingScreen>();
            SceneSwitcherService sceneSwitcherService = container.Resolve<SceneSwitcherService>();
            // The result is discarded; resolving it here forces the provider to be created before
            // configs and settings load.
            container.Resolve<PlayerDataProvider>();

            loadingScreen.Show();

            Debug.Log("Начинается инициализация сервисов");
            // Configs load before settings, and the loading screen stays up until both finish.
            yield return container.Resolve<ConfigsProviderService>().LoadAsync();
            yield return SetupAppSettings();
            Debug.Log("Завершается инициализация сервисов");
            loadingScreen.Hide();

            yield return sceneSwitcherService.ProcessSwitchTo(Scenes.MainScene);
        }

        private IEnumerator SetupAppSettings()
        {
            SettingsService settingsService = _projectContainer.Resolve<SettingsService>();
            SettingsDataProvider settingsDataProvider = _projectContainer.Resolve<SettingsDataProvider>();

            yield return WaitForLocalization();
            settingsService.Initialize();
            // A Task can't be yielded by a coroutine directly, so the loop below polls IsCompleted
            // once per frame.
            Task<LoadResult<SettingsData>> loadTask = settingsDataProvider.LoadAsync();

            while (!loadTask.IsCompleted)
                yield return null;

            // GetResult runs only after completion, so it doesn't block the main thread; a faulted
            // task rethrows here.
            LoadResult<SettingsData> loadResult = loadTask.GetAwaiter().GetResult();

            // Failed stops startup with an exception, while InvalidData only logs a warning and
            // startup continues.
            if (loadResult.Status == LoadStatus.Failed)
                throw new System.InvalidOperationException("Settings could not be loaded. " + loadResult.Error);

            if (loadResult.Status == LoadStatus.InvalidData)
                Debug.LogWarning("Saved settings are invalid; defaults are used. " + loadResult.Error);

            yield return WaitForLocalization();
        }

        private void OnDestroy()
        {
            // The field is cleared before Dispose so it never refers to a disposed container; the
            // null check covers an Awake that never assigned it.
            DIContainer container = _projectContainer;
            _projectContainer = null;
            container?.Dispose();
        }

        private IEnumerator WaitForLocalization()
        {
            var operation = LocalizationSettings.InitializationOperation;

            if (!operation.IsDone)
                yield return operation;

            // Any status other than Succeeded throws, ending the startup coroutine, with the
            // operation's exception as the inner one.
            if (operation.Status != UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                throw new System.InvalidOperationException("Localization initialization failed.", operation.OperationException);
        }
    }
}
