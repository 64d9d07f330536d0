/*
 * Builds a playable hero from a HeroConfig. It creates the character, health, life cycle and
 * carrier, and wires the optional HeroView. Then it builds a movement controller for the
 * configured camera type and adds interaction, carrying and shooting. The resulting composite is
 * registered with a condition that turns true once the result is disposed or the character is
 * gone. Creation is all-or-nothing: on any exception, what was built so far is disabled or
 * disposed and the character's GameObject is destroyed before the exception is rethrown.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay.Carrying;
using _Project.Develop.Runtime.Configs.Gameplay.Characters;
using _Project.Develop.Runtime.Configs.Gameplay.Characters.Cameras;
using _Project.Develop.Runtime.Configs.Gameplay.Hero;
using _Project.Develop.Runtime.Configs.Gameplay.Interaction;
using _Project.Develop.Runtime.Gameplay.Attributes;
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Carrying.Controllers;
using _Project.Develop.Runtime.Gameplay.Cameras;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Characters.Factories;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using _Project.Develop.Runtime.Gameplay.Combat.Controllers;
using _Project.Develop.Runtime.Gameplay.Combat.Factories;
using _Project.Develop.Runtime.Gameplay.Features.Health;
using _Project.Develop.Runtime.Gameplay.Interaction.Factories;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Combat;
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Features.LifeCycle;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    public class HeroFactory
    {
        private readonly CameraFactory _cameraFactory;
        private readonly CharacterFactory _characterFactory;
        private readonly CharacterControllerFactory _controllerFactory;
        private readonly ControllersUpdateService _controllersUpdate;
        private readonly InteractionFactory _interactionFactory;
        private readonly ILookSensitivity _settings;
        private readonly ICombatInput _combatInput;
        private readonly ShooterFactory _shooterFactory;

        public HeroFactory(CameraFactory cameraFactory, CharacterFactory characterFactory,
            CharacterControllerFactory controllersFactory, ControllersUpdateService controllersUpdate,
            ILookSensitivity settings, InteractionFactory interactionFactory,
            ICombatInput combatInput, ShooterFactory shooterFactory)
        {
            _cameraFactory = cameraFactory ?? throw new ArgumentNullException(nameof(cameraFactory));
            _characterFactory = characterFactory ?? throw new ArgumentNullException(nameof(characterFactory));
            _controllerFactory = controllersFactory ?? throw new ArgumentNullException(nameof(controllersFactory));
            _controllersUpdate = controllersUpdate ?? throw new ArgumentNullException(nameof(controllersUpdate));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _interactionFactory = interactionFactory ?? throw new ArgumentNullException(nameof(interactionFactory));
            _combatInput = combatInput ?? throw new ArgumentNullException(nameof(combatInput));
            _shooterFactory = shooterFactory ?? throw new ArgumentNullException(nameof(shooterFactory));
        }

        public HeroCreationResult Create(HeroConfig config, Vector3 position)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            // Only the carry config is checked up front; other sections are checked where they are
            // used, inside the try, so their failures still trigger cleanup.
            if (config.CarryConfig == null)
                throw new InvalidOperationException("HeroConfig requires a CarryConfig.");

            // These are declared outside the try so the catch can tear down whatever was built
            // before a failure; anything still null was never created.
            Character character = null;
            LifeCycle lifeCycle = null;
            CompositeController heroController = null;
            Hero hero = null;
            ItemCarrier carrier = null;
            try
            {
                character = _characterFactory.Create(config.CharacterConfig.BodyConfig, config.CharacterConfig.GravityConfig, position);

                var health = new Health(config.MaxHealth);
                var damageReceiver = new DamageReceiver(health);
                // The life cycle is built from the health's current value, and its IsDead flag is
                // what Hero and HeroDeathHandler subscribe to.
                lifeCycle = new LifeCycle(health.CurrentValue);

                // The hold point sits at HoldOffset under the eyes point; the first-person path
                // later moves it under the camera.
                Transform holdPoint = CreateHoldPoint(character, config.CarryConfig);
                carrier = new ItemCarrier(holdPoint, config.CarryConfig);
                // The driver is added to the character's GameObject, so it goes away when that
                // object is destroyed.
                character.gameObject.AddComponent<CarryPhysicsDriver>().Initialize(carrier);

                hero = new Hero(character, health, damageReceiver, lifeCycle, carrier);
                // The view is optional and may be inactive; without it, no presentation component
                // is added.
                var heroView = character.GetComponentInChildren<HeroView>(true);
                if (heroView != null)
                {
                    heroView.SetFirstPerson(config.CharacterConfig.CharacterType ==
                                            PlayerCharacterType.FirstPerson);
                    character.gameObject.AddComponent<HeroPresentation>().Initialize(hero, heroView);
                }

                // ThirdPerson and TopDown share the orbit-camera path and differ only in the
                // topDown flag. An unknown type throws, which runs the cleanup.
                CompositeController movementController = config.CharacterConfig.CharacterType switch
                {
                    PlayerCharacterType.FirstPerson => CreateFPSController(hero,
                        config.CharacterConfig.FirstPersonConfig, config.InteractionConfig, holdPoint),

                    PlayerCharacterType.ThirdPerson => CreateTPSController(hero,
                            config.CharacterConfig.ThirdPersonConfig, topDown: false,
                            config.InteractionConfig),

                    PlayerCharacterType.TopDown => CreateTPSController(hero,
                        config.CharacterConfig.TopDownConfig, topDown: true,
                        config.InteractionConfig),
                    _ => throw new ArgumentOutOfRangeException(nameof(config.CharacterConfig.CharacterType))
                };

                // Assigned before wrapping so that, if carrying or shooting setup throws, the
                // catch still disables the movement controller.
                heroController = movementController;
                var carryController = new CarryUpdateController(carrier);
                // The hero shoots from its camera, so a shot goes through the crosshair.
                Transform shootPoint = character.GetComponentInChildren<Camera>().transform;
                var shootingController = new HeroShootingController(
                    _shooterFactory.CreateRaycast(shootPoint, config.ShootRange, config.ShootHitMask), _combatInput);
                // Movement runs first, then carrying and shooting, inside one composite that the
                // result owns and disables.
                heroController = new CompositeController(movementController, carryController, shootingController);
                // The result builds the death handler, which subscribes to the life cycle right
                // away.
                var result = new HeroCreationResult(hero, heroController);
                Character createdCharacter = character;
                // The condition checks the result, then uses Unity's null check plus IsDestroyed
                // on the character.
                _controllersUpdate.Add(heroController,
                    () => result.IsDisposed || createdCharacter == null || createdCharacter.IsDestroyed);

                return result;
            }
            catch
            {
                // Cleanup runs only for objects that were reached. Carrier and life cycle are
                // disposed directly because a failure can occur before the hero that owns them
                // exists.
                heroController?.Disable();
                hero?.Dispose();
                carrier?.Dispose();
                lifeCycle?.Dispose();
                if (character != null)
                    UnityEngine.Object.Destroy(character.gameObject);
                throw;
            }
        }

        /// <summary>
        /// First person: the camera sits at the eyes point, the hold point moves under the camera,
        /// and a rotator clamps pitch between MinPitch and MaxPitch using the base and user
        /// sensitivities.
        /// </summary>
        private CompositeController CreateFPSController(Hero hero, FirstPersonCameraConfig config,
            InteractionConfig interactionConfig, Transform holdPoint)
        {
            Character character = hero.Character;
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            if (character.EyesPoint == null)
                throw new InvalidOperationException("FPS player requires an eyes point.");

            var camera = _cameraFactory.CreateFirstPersonCamera(character.EyesPoint);
            // worldPositionStays is false, so HoldOffset becomes the offset from the camera and
            // carried items move with it.
            holdPoint.SetParent(camera.transform, false);

            ILookRotator rotator = new FirstPersonRotator(
                character,
                camera.transform,
                config.BaseLookSensitivity,
                _settings.MouseSensitivity,
                config.MinPitch,
                config.MaxPitch);

            CompositeController compositeController = _controllerFactory.CreateFPSCompositeController(
                character,
                rotator,
                character.JumpAbility);

            return AddInteraction(hero, camera, compositeController, interactionConfig);
        }

        private CompositeController CreateTPSController(Hero hero, OrbitCameraConfig config, bool topDown,
            InteractionConfig interactionConfig)
        {
            Character character = hero.Character;
            // The orbit camera follows the body transform and takes the user's mouse sensitivity.
            var orbit = _cameraFactory.CreateOrbitCamera(character.BodyTransform, config, _settings.MouseSensitivity);

            CompositeController compositeController = topDown
                ? _controllerFactory.CreateTopDownCompositeController(character, character, orbit,
                    character.JumpAbility)
                : _controllerFactory.CreateTPSCompositeController(character, character, orbit, orbit,
                    character.JumpAbility);

            // Interaction needs a Camera component, which is taken from the orbit's camera
            // transform.
            Camera camera = orbit.CameraTransform.GetComponent<Camera>();
            return AddInteraction(hero, camera, compositeController, interactionConfig);
        }

        private CompositeController AddInteraction(Hero hero, Camera camera, CompositeController characterController,
            InteractionConfig config)
        {
            // A null interaction config means no interaction, and the movement controller is
            // returned unwrapped.
            if (config == null)
                return characterController;
            Character character = hero.Character;
            if (character.EyesPoint == null)
                throw new InvalidOperationException("Interaction requires an EyesPoint on the character.");

            CompositeController interactionController = _interactionFactory.Create(
                hero, character.EyesPoint, camera, config);

            return new CompositeController(characterController, interactionController);
        }

        private static Transform CreateHoldPoint(Character character, CarryConfig config)
        {
            // This runs for every camera type, so a character without an EyesPoint cannot become a
            // hero even in third person or top-down.
            if (character.EyesPoint == null)
                throw new InvalidOperationException("Carrying requires an EyesPoint on the character.");

            var holdPoint = new GameObject("CarryHoldPoint").transform;
            holdPoint.SetParent(character.EyesPoint, false);
            holdPoint.localPosition = config.HoldOffset;
            // Identity local rotation makes the hold point face the same way as its parent.
            holdPoint.localRotation = Quaternion.identity;
            return holdPoint;
        }
    }
}
