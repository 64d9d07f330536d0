/*
 * Sets up the gameplay scene in three steps that must run in order. ProcessRegistrations keeps the
 * container and adds the gameplay services. Initialize creates the hero and wires the scene
 * components in dependency order. Run enters the Gameplay state, enables hero control and locks
 * the cursor. Each frame, Update advances the controllers, day cycle, special guests and pneumatic
 * mail, but only in the Gameplay state and not while the day cycle is transitioning. OnDestroy
 * disposes what hero creation produced.
 */
using System;
using System.Collections;
using _Project.Develop.Runtime.Configs.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Guests.Routing;
using _Project.Develop.Runtime.Gameplay.Guests.Spawning;
using _Project.Develop.Runtime.Gameplay.Guests.Factories;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Dialogues;
using _Project.Develop.Runtime.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.Gameplay.Items.Factories;
using _Project.Develop.Runtime.Infrastructure;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Gameplay.PneumaticMail;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.UI.Gameplay;
using _Project.Develop.Runtime.Utilities.AudioManagement;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Infrastructure
{
    public class GameplaySceneBootstrap : SceneBootstrap
    {
        [SerializeField] private GuestRoute _guestRoute;
        [SerializeField] private DayCycleController _dayCycle;
        [SerializeField] private ShopTerminal _shopTerminal;
        [SerializeField] private TutorialPhone _tutorialPhone;
        [SerializeField] private PneumaticMailController _pneumaticMail;
        private GuestSpawner _guestSpawner;
        private SpecialGuestDirector _specialGuests;
        [SerializeField] private CommonInputUIBinding _uiInput;
        [SerializeField] private Transform _spawnPoint;
        [SerializeField] private YarnDialogueService _dialogues;
        private ControllersUpdateService _controllersUpdate;
        private CompositeController _heroController;
        private DIContainer _container;
        private GameplayInputArgs _inputArgs;
        private AppStateService _appState;
        private ICommonInput _input;

        private Hero.Hero _hero;
        private HeroCreationResult _createdHero;

        public override void ProcessRegistrations(DIContainer container, IInputSceneArgs sceneArgs = null)
        {
            // Null is allowed and leaves _inputArgs null. Any other args type throws at once.
            if (sceneArgs != null && sceneArgs is not GameplayInputArgs) throw new ArgumentException("Expected GameplayInputArgs.", nameof(sceneArgs));
            _inputArgs = sceneArgs as GameplayInputArgs;
            _container = container;
            // AppStateService and ICommonInput are not registered by GameplayContextRegistrations,
            // so they must already be in the container passed in.
            _appState = _container.Resolve<AppStateService>();
            _input = _container.Resolve<ICommonInput>();

            GameplayContextRegistrations.Process(_container);
        }

        public override IEnumerator Initialize()
        {
            Debug.Log("Инициализация игровой сцены");

            // The cast throws InvalidCastException if ICommonInput is backed by a different type.
            _uiInput.Initialize((CommonInputReader)_input);

            _controllersUpdate = _container.Resolve<ControllersUpdateService>();

            var configsProviderService = _container.Resolve<ConfigsProviderService>();
            HeroConfig heroConfig = configsProviderService.GetConfig<HeroConfig>();

            HeroFactory heroFactory = _container.Resolve<HeroFactory>();

            // The creation result owns both the hero and its controller, and OnDestroy disposes
            // it.
            _createdHero = heroFactory.Create(heroConfig, _spawnPoint.position);
            _hero = _createdHero.Hero;
            _heroController = _createdHero.Controller;

            Character character = _hero.Character;
            // Layer 8 is fixed in code; changing the project's layer setup requires updating
            // PlayerBodyLayer.
            character.gameObject.layer = PlayerOnlyBarrier.PlayerBodyLayer;
            // ChurchAudio is optional and is looked up only on this GameObject.
            if (TryGetComponent<ChurchAudio>(out var audio))
                audio.Initialize(_container.Resolve<AudioService>());
            _container.Resolve<SceneUnityObjects>().Own(character);

            MainHeroHolderService heroHolder = _container.Resolve<MainHeroHolderService>();
            // The holder is filled before the spawner and special guest director are initialized,
            // since guests reach the hero through it.
            heroHolder.SetHero(_hero);

            if (_guestRoute == null) throw new InvalidOperationException("Не назначен маршрут гостей.");
            _guestSpawner = _container.Resolve<GuestSpawner>();
            _guestSpawner.Initialize(_guestRoute);
            // ChurchDevelopment is optional. A null value is still passed to the day cycle.
            var development = GetComponent<ChurchDevelopment>();
            development?.Initialize();
            _container.Resolve<ItemFactory>().InitializeScene(gameObject.scene);
            if (_dayCycle == null) throw new InvalidOperationException("Назначьте Day Cycle в GameplaySceneBootstrap.");
            _dayCycle.Initialize(_guestSpawner, _hero, development);
            _specialGuests = GetComponent<SpecialGuestDirector>();
            // SpecialGuestDirector is optional. Without it, _specialGuests stays null and Update
            // skips it.
            if (_specialGuests != null)
                _specialGuests.Initialize(_dayCycle, _container.Resolve<GuestFactory>(), _guestRoute, _container.Resolve<MainHeroHolderService>());
            // Tutorials and the day transition view are added only when development exists and is
            // Enabled. Checkpoint is called after both are in place.
            if (development != null && development.Enabled)
            {
                gameObject.AddComponent<ChurchTutorials>()
                    .Initialize(development, _container.Resolve<GameplayUIRoot>().PopupsLayer);
                _dayCycle.gameObject.AddComponent<DayTransitionView>()
                    .Initialize(_container.Resolve<GameplayUIRoot>().PopupsLayer);
                development.Checkpoint();
            }
            if (_pneumaticMail != null) _pneumaticMail.Initialize(_dayCycle, _hero, _appState, _input, _container.Resolve<ItemFactory>(), _container.Resolve<GameplayUIRoot>().PopupsLayer);
            // WorkdayStatusView is always added and receives _pneumaticMail even when none is
            // assigned.
            gameObject.AddComponent<WorkdayStatusView>().Initialize(_dayCycle, _pneumaticMail, _container.Resolve<GameplayUIRoot>().PopupsLayer);
            if (_shopTerminal != null) _shopTerminal.Initialize(
                _dayCycle, _input, _appState, _container.Resolve<ItemFactory>(),
                _container.Resolve<GameplayUIRoot>().PopupsLayer);
            // Dialogues are required and initialized before the optional tutorial phone, which
            // takes them as a dependency.
            if (_dialogues == null) throw new InvalidOperationException("Назначьте Dialogues в GameplaySceneBootstrap.");
            _dialogues.Initialize(_input);
            if (_tutorialPhone != null) _tutorialPhone.Initialize(
                _dayCycle, _dialogues, _container.Resolve<ItemFactory>(), _appState);

            // All setup above runs synchronously, so the coroutine finishes in its first step.
            yield break;
        }

        public override void Run()
        {
            _appState.SetState(AppState.Gameplay);

            // A hero that is already dead keeps its controller disabled.
            if (!_hero.LifeCycle.IsDead.Value)
            {
                _heroController.Enable();
            }
            
            // The pause service saves this locked, hidden state when pausing and restores it on
            // resume.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            Debug.Log("Игровая сцена запущена");
        }

        private void Update()
        {
            // _appState is null until ProcessRegistrations runs. Nothing ticks while Paused or in
            // any non-Gameplay state.
            if (_appState == null || _appState.Current != AppState.Gameplay) return;
            if (_dayCycle != null && _dayCycle.IsTransitioning) return;
            // Controllers are updated first, then the day cycle, special guests and pneumatic
            // mail, all with the same frame delta.
            _controllersUpdate?.Update(Time.deltaTime);
            _dayCycle?.Tick(Time.deltaTime);
            _specialGuests?.Tick(Time.deltaTime);
            _pneumaticMail?.Tick(Time.deltaTime);
        }

        private void OnDestroy()
        {
            // Fields are cleared after disposal, so a repeated call does nothing.
            _createdHero?.Dispose();
            _createdHero = null;
            _hero = null;
            _heroController = null;
        }
    }
}
