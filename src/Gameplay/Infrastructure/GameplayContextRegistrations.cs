/*
 * Registers the gameplay scene's services in the DI container, each through a factory method that
 * receives the container and resolves its own dependencies inside its body. Some types are
 * resolved here but never registered here, so they must already be resolvable from the container:
 * ICommonInput, ResourcesAssetsLoader, ConfigsProviderService, SettingsService, AppStateService,
 * SceneSwitcherService, ICoroutinesPerformer, ViewsFactory and ProjectPresentersFactory. Process
 * is the entry point. The private methods only build single instances from resolved parts.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Guests;
using _Project.Develop.Runtime.Configs.Gameplay.Placement;
using _Project.Develop.Runtime.Configs.UI;
using _Project.Develop.Runtime.Gameplay.Cameras;
using _Project.Develop.Runtime.Gameplay.Characters.Factories;
using _Project.Develop.Runtime.Gameplay.Combat.Factories;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Guests.Activities;
using _Project.Develop.Runtime.Gameplay.Guests.Factories;
using _Project.Develop.Runtime.Gameplay.Guests.Spawning;
using _Project.Develop.Runtime.Gameplay.Interaction.Factories;
using _Project.Develop.Runtime.Gameplay.Items.Factories;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.Gameplay;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.UI;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.Input.Combat;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Contracts;
using _Project.Develop.Runtime.Utilities.Input.Interaction;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using _Project.Develop.Runtime.Utilities.Settings;

namespace _Project.Develop.Runtime.Gameplay.Infrastructure
{
    public class GameplayContextRegistrations
    {
        public static void Process(DIContainer container)
        {
            // A few registrations are chained with NonLazy: SceneUnityObjects, the three input
            // readers, GameplayUIRoot and GameplayPauseService. The rest are left unmarked.
            container.RegisterAsSingle(_ => new SceneUnityObjects()).NonLazy();
            // CharacterInputReader, InteractionInputReader and CombatInputReader each wrap the
            // same resolved ICommonInput. Each one is registered under its interface rather than
            // its concrete type.
            container.RegisterAsSingle<ICharacterInput>(CreateCharacterInputReader).NonLazy();

            // The order of registrations does not follow dependency order. For example,
            // CreateInteractionFactory resolves GameplayUIRoot, which is registered further down.
            // This works because every Resolve call sits inside a factory body, not in Process
            // itself.
            container.RegisterAsSingle(CreateCameraFactory);
            container.RegisterAsSingle(CreateHeroFactory);
            container.RegisterAsSingle(CreateCharacterFactory);
            container.RegisterAsSingle(CreateCharacterControllerFactory);
            // MainHeroHolderService starts empty. GameplaySceneBootstrap fills it with SetHero
            // after the hero is created.
            container.RegisterAsSingle(CreateMainHeroHolderService);
            container.RegisterAsSingle(CreateControllersUpdateService);

            container.RegisterAsSingle<IInteractionInput>(CreateInteractionInputReader).NonLazy();
            container.RegisterAsSingle(CreateInteractionFactory);
            container.RegisterAsSingle<ICombatInput>(c => new CombatInputReader(c.Resolve<ICommonInput>())).NonLazy();
            container.RegisterAsSingle(_ => new ShooterFactory());

            container.RegisterAsSingle(CreateGuestFactory);
            container.RegisterAsSingle(CreateGuestSpawner);
            container.RegisterAsSingle(CreateGuestActivityRegistry);
            container.RegisterAsSingle(CreateItemFactory);

            container.RegisterAsSingle(CreatePopupService);
            container.RegisterAsSingle(CreateUIRoot).NonLazy();
            container.RegisterAsSingle(CreateGameplayPresentersFactory);
            container.RegisterAsSingle(CreateGameplayPauseService).NonLazy();
        }

        private static CharacterFactory CreateCharacterFactory(DIContainer container)
        {
            return new CharacterFactory();
        }

        /// <summary>
        /// HeroFactory pulls in eight collaborators. These are the camera, character and controller
        /// factories, the update service, settings, interaction factory, combat input and shooter
        /// factory. Resolving it therefore triggers creation of all of these.
        /// </summary>
        private static HeroFactory CreateHeroFactory(DIContainer container)
        {
            var cameraFactory = container.Resolve<CameraFactory>();
            var characterFactory = container.Resolve<CharacterFactory>();
            var controllerFactory = container.Resolve<CharacterControllerFactory>();
            var updateService = container.Resolve<ControllersUpdateService>();
            var settings = container.Resolve<SettingsService>();
            var interactionFactory = container.Resolve<InteractionFactory>();

            return new HeroFactory(cameraFactory, characterFactory, controllerFactory, updateService, settings, interactionFactory,
                container.Resolve<ICombatInput>(), container.Resolve<ShooterFactory>());
        }

        /// <summary>
        /// The controller factory receives the character input and settings, so every controller it
        /// builds reads from the same ICharacterInput.
        /// </summary>
        private static CharacterControllerFactory CreateCharacterControllerFactory(DIContainer container)
        {
            var input = container.Resolve<ICharacterInput>();
            var settings = container.Resolve<SettingsService>();
            return new CharacterControllerFactory(input, settings);
        }

        private static MainHeroHolderService CreateMainHeroHolderService(DIContainer container)
        {
            return new MainHeroHolderService();
        }

        private static ControllersUpdateService CreateControllersUpdateService(DIContainer container)
        {
            return new ControllersUpdateService();
        }

        private static CharacterInputReader CreateCharacterInputReader(DIContainer container)
        {
            var commonInput = container.Resolve<ICommonInput>();
            return new CharacterInputReader(commonInput);
        }

        private static CameraFactory CreateCameraFactory(DIContainer container)
        {
            var resourcesAssetsLoader = container.Resolve<ResourcesAssetsLoader>();
            return new CameraFactory(resourcesAssetsLoader);
        }

        private static InteractionInputReader CreateInteractionInputReader(DIContainer container)
        {
            return new InteractionInputReader(container.Resolve<ICommonInput>());
        }

        private static InteractionFactory CreateInteractionFactory(DIContainer container)
        {
            // Outline and placement configs are read once, when the factory is built, and handed
            // to InteractionFactory.
            var configsProvider = container.Resolve<ConfigsProviderService>();
            var outlineConfig = configsProvider.GetConfig<OutlineConfig>();
            var placementConfig = configsProvider.GetConfig<PlacementConfig>();
            // Resolving GameplayUIRoot here can instantiate the UI root prefab through
            // CreateUIRoot.
            return new InteractionFactory(container.Resolve<IInteractionInput>(), container.Resolve<ICommonInput>(), container.Resolve<GameplayUIRoot>(), outlineConfig, placementConfig);
        }

        private static GuestFactory CreateGuestFactory(DIContainer container)
        {
            var characterFactory = container.Resolve<CharacterFactory>();
            // GuestFactory gets the hero holder itself, not a hero. The hero is looked up through
            // the holder after the bootstrap has set it.
            var mainHero = container.Resolve<MainHeroHolderService>();
            return new GuestFactory(characterFactory, mainHero);
        }

        private static GuestSpawner CreateGuestSpawner(DIContainer container)
        {
            var configs = container.Resolve<ConfigsProviderService>();
            // The spawn config is fetched when the spawner is created and passed in alongside the
            // scene objects and activity registry.
            var spawnConfig = configs.GetConfig<GuestSpawnConfig>();

            return new GuestSpawner(
                container.Resolve<GuestFactory>(),
                container.Resolve<ControllersUpdateService>(),
                container.Resolve<SceneUnityObjects>(), spawnConfig,
                container.Resolve<GuestActivityRegistry>());
        }

        private static ItemFactory CreateItemFactory(DIContainer container)
        {
            // GuestSpawner and ItemFactory both resolve GuestActivityRegistry from the container,
            // which is how items and guests share activity data.
            return new ItemFactory(container.Resolve<GuestActivityRegistry>());
        }

        private static GuestActivityRegistry CreateGuestActivityRegistry(DIContainer container)
        {
            return new GuestActivityRegistry();
        }

        private static GameplayPauseService CreateGameplayPauseService(DIContainer container)
        {
            // The pause service needs the popup service, which in turn needs the UI root and
            // presenter factories. Its creation therefore pulls in the whole UI chain.
            return new GameplayPauseService(container.Resolve<ICommonInput>(),
                container.Resolve<AppStateService>(),
                container.Resolve<GameplayPopupService>(),
                container.Resolve<SceneSwitcherService>(),
                container.Resolve<ICoroutinesPerformer>());
        }

        private static GameplayPresentersFactory CreateGameplayPresentersFactory(DIContainer container)
        {
            // The presenters factory receives the container itself and resolves what it needs
            // later.
            return new GameplayPresentersFactory(container);
        }

        private static GameplayUIRoot CreateUIRoot(DIContainer container)
        {
            ResourcesAssetsLoader loader = container.Resolve<ResourcesAssetsLoader>();
            // The prefab is loaded by its Resources path. Loader.Load's result is passed straight
            // to Instantiate.
            var uiRootPrefab = loader.Load<GameplayUIRoot>("UI/Gameplay/GameplayUIRoot");

            // The new instance is handed to SceneUnityObjects.Own, and Own's return value is what
            // gets registered as GameplayUIRoot.
            return container
                .Resolve<SceneUnityObjects>()
                .Own(UnityEngine.Object.Instantiate(uiRootPrefab));
        }

        private static GameplayPopupService CreatePopupService(DIContainer container)
        {
            // The popup service receives both project-wide and gameplay presenter factories, plus
            // the UI root that popups are placed under.
            return new GameplayPopupService(
                container.Resolve<ViewsFactory>(),
                container.Resolve<ProjectPresentersFactory>(),
                container.Resolve<GameplayPresentersFactory>(),
                container.Resolve<GameplayUIRoot>());
        }
    }
}
