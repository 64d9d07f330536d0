/*
 * Registers the project-wide services in the DIContainer. Each service gets a factory that builds
 * it and resolves its dependencies through the same container. Three registrations are marked
 * NonLazy: ProjectUnityObjects, ICommonInput and ITextLocalizer. The coroutines performer, loading
 * screen and audio service are prefabs loaded from Resources; each is instantiated and passed
 * through ProjectUnityObjects.Own. The optional save directory reaches only the save-load service.
 */
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using _Project.Develop.Runtime.Utilities.AudioManagement;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.DataManagement.DataProviders;
using _Project.Develop.Runtime.Utilities.DataManagement.DataRepository;
using _Project.Develop.Runtime.Utilities.DataManagement.KeysStorage;
using _Project.Develop.Runtime.Utilities.DataManagement.Serializers;
using _Project.Develop.Runtime.Utilities.Foundation.Text;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Localization;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using _Project.Develop.Runtime.Utilities.Settings;
using _Project.Develop.Runtime.UI;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.LoadingScreen;
using UnityEngine;

namespace _Project.Develop.Runtime.Infrastructure.EntryPoint
{
    public class ProjectContextRegistrations
    {
        public static void Process(DIContainer container, string saveDirectory = null)
        {
            container
                .RegisterAsSingle(_ => new ProjectUnityObjects())
                .NonLazy();

            container
                .RegisterAsSingle<ICommonInput>(CreateCommonInputReader)
                .NonLazy();

            // AppStateService is built on the ICommonInput registration above, so state changes
            // switch the mode of that input reader.
            container
                .RegisterAsSingle(c =>
                    new AppStateService(c.Resolve<ICommonInput>()));

            container
                .RegisterAsSingle<ITextLocalizer>(_ => new GameTextLocalizer())
                .NonLazy();

            container
                .RegisterAsSingle<ICoroutinesPerformer>(CreateCoroutinesPerformer);

            container
                .RegisterAsSingle<ILoadingScreen>(CreateLoadingScreen);

            container
                .RegisterAsSingle(CreateConfigsProviderService);

            container
                .RegisterAsSingle(CreateResourcesAssetsLoader);

            container
                .RegisterAsSingle(CreateSceneSwitcherService);

            container
                .RegisterAsSingle(CreateSceneLoaderService);

            container
                .RegisterAsSingle(CreateSettingsService);

            container
                .RegisterAsSingle(CreateAudioService);

            // The factory takes only the container, so a lambda captures saveDirectory and passes
            // it on.
            container
                .RegisterAsSingle<ISaveLoadService>(c => CreateSaveLoadService(c, saveDirectory));

            container
                .RegisterAsSingle(CreateSettingsDataProvider);

            container
                .RegisterAsSingle(CreatePlayerDataProvider);

            container
                .RegisterAsSingle(CreateProjectPresentersFactory);
            
            container
                .RegisterAsSingle(CreateViewsFactory);
        }

        private static CoroutinesPerformer CreateCoroutinesPerformer(DIContainer container)
        {
            ResourcesAssetsLoader assetsLoader = container.Resolve<ResourcesAssetsLoader>();
            
            // Loads the prefab from the Resources path "Utilities/CoroutinesPerformer" and
            // instantiates a copy; the instance Own returns is the one registered.
            CoroutinesPerformer prefab = assetsLoader.Load<CoroutinesPerformer>("Utilities/CoroutinesPerformer");
            
            return container
                .Resolve<ProjectUnityObjects>()
                .Own(Object.Instantiate(prefab));
        }

        private static StandardLoadingScreen CreateLoadingScreen(DIContainer container)
        {
            ResourcesAssetsLoader assetsLoader = container.Resolve<ResourcesAssetsLoader>();
            
            StandardLoadingScreen prefab = assetsLoader.Load<StandardLoadingScreen>("Utilities/StandardLoadingScreen");
            
            return container
                .Resolve<ProjectUnityObjects>()
                .Own(Object.Instantiate(prefab));
        }

        private static ConfigsProviderService CreateConfigsProviderService(DIContainer container)
        {
            // The configs loader is not registered itself; it is built here on the shared
            // ResourcesAssetsLoader and passed only to ConfigsProviderService.
            ResourcesConfigsLoader resourcesConfigsLoader = new ResourcesConfigsLoader(container.Resolve<ResourcesAssetsLoader>());

            return new ConfigsProviderService(resourcesConfigsLoader);
        }

        private static ResourcesAssetsLoader CreateResourcesAssetsLoader(DIContainer container)
        {
            return new ResourcesAssetsLoader();
        }

        private static SceneSwitcherService CreateSceneSwitcherService(DIContainer container)
        {
            // The scene switcher receives the container itself along with the loader, loading
            // screen and app state service, so resolving it also builds the loading-screen prefab
            // instance.
            return new SceneSwitcherService(container.Resolve<SceneLoaderService>(),
                container.Resolve<ILoadingScreen>(), container, container.Resolve<AppStateService>());
        }

        private static SceneLoaderService CreateSceneLoaderService(DIContainer container)
        {
            return new SceneLoaderService();
        }

        private static SettingsService CreateSettingsService(DIContainer container)
        {
            // SettingsService needs AudioService, so resolving settings also instantiates the
            // audio prefab.
            return new SettingsService(container.Resolve<ConfigsProviderService>(),
                container.Resolve<AudioService>());
        }

        private static AudioService CreateAudioService(DIContainer container)
        {
            ResourcesAssetsLoader assetsLoader = container.Resolve<ResourcesAssetsLoader>();
            
            AudioService prefab = assetsLoader.Load<AudioService>("Utilities/AudioService");
            
            return container
                .Resolve<ProjectUnityObjects>()
                .Own(Object.Instantiate(prefab));
        }

        private static CommonInputReader CreateCommonInputReader(DIContainer container)
        {
            return new CommonInputReader();
        }

        private static SaveLoadService CreateSaveLoadService(DIContainer container, string saveDirectory)
        {
            // Saves go to the directory given to Process; without one, in the editor, under
            // Application.dataPath, the project's Assets folder, and in a player build under
            // Application.persistentDataPath. "json" is the repository's second argument.
            JsonSerializer serializer = new JsonSerializer();
            // The serializer, keys storage and file repository are built directly for this service
            // and are not registered in the container.
            IDataKeysStorage keysStorage = new MapDataKeysStorage();
            IDataRepository repository = new LocalFileDataRepository(
                saveDirectory ?? (Application.isEditor ? Application.dataPath : Application.persistentDataPath), "json");

            return new SaveLoadService(serializer, keysStorage, repository);
        }

        private static SettingsDataProvider CreateSettingsDataProvider(DIContainer container)
        {
            // The provider is built on the ISaveLoadService registration, so it uses the directory
            // chosen in CreateSaveLoadService.
            SettingsDataProvider dataProvider = new SettingsDataProvider(container.Resolve<ISaveLoadService>(),
                container.Resolve<ConfigsProviderService>());

            SettingsService settingsService = container.Resolve<SettingsService>();
            
            // SettingsService is registered as both reader and writer, so resolving this provider
            // also builds SettingsService and, through it, AudioService.
            dataProvider.RegisterReader(settingsService);
            dataProvider.RegisterWriter(settingsService);
            
            return dataProvider;
        }

        private static PlayerDataProvider CreatePlayerDataProvider(DIContainer container)
        {
            // Uses the same ISaveLoadService and ConfigsProviderService registrations as the
            // settings provider, so player data goes to the same directory.
            return new PlayerDataProvider(container.Resolve<ISaveLoadService>(),
                container.Resolve<ConfigsProviderService>());
        }

        private static ViewsFactory CreateViewsFactory(DIContainer container)
        {
            return new ViewsFactory(container.Resolve<ResourcesAssetsLoader>());
        }

        private static ProjectPresentersFactory CreateProjectPresentersFactory(DIContainer container)
        {
            // The presenters factory gets the whole container rather than single services.
            return new ProjectPresentersFactory(container);
        }
    }
}
