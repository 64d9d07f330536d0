/*
 * Builds composite input controllers for first-person, third-person and top-down characters. Each
 * builder wraps the mover, rotator and jumper it is given, and every controller it makes shares
 * the input source and look-sensitivity source supplied at construction. Every public builder
 * creates a movement controller. The first- and third-person builders also add a look controller,
 * and top-down reuses the third-person movement controller with no look controller. A jump
 * controller is added only when a jumper is passed. Controllers go to CompositeController in a
 * fixed order: look, then movement, then jump.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Controllers;
using _Project.Develop.Runtime.Gameplay.Characters.Controllers.Movement;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Jump;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using _Project.Develop.Runtime.Utilities.Settings;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Contracts;

namespace _Project.Develop.Runtime.Gameplay.Characters.Factories
{
    public class CharacterControllerFactory
    {
        private readonly ICharacterInput _characterInput;
        /// <summary>
        /// Passed to every LookController this factory builds, so all of them read look sensitivity
        /// from one source.
        /// </summary>
        private readonly ILookSensitivity _settingsService;

        public CharacterControllerFactory(ICharacterInput characterInput, ILookSensitivity settingsService)
        {
            _settingsService = settingsService;
            _characterInput = characterInput;
        }

        private FirstPersonMovementController CreateFPSMovementController(IDirectionalMover mover)
        {
            return new FirstPersonMovementController(mover, _characterInput);
        }

        private ThirdPersonMovementController CreateTPSMovementController(
            IDirectionalMover mover,
            IRotatable rotatable,
            IMovementDirectionProvider directionProvider)
        {
            return new ThirdPersonMovementController(mover, rotatable, directionProvider, _characterInput);
        }

        private LookController CreateLookController(ILookRotator rotator)
        {
            return new LookController(_settingsService, rotator, _characterInput);
        }

        private JumpController CreateJumpController(ICharacterJumper characterJumper)
        {
            return new JumpController(characterJumper, _characterInput);
        }

        public CompositeController CreateFPSCompositeController(
            IDirectionalMover mover,
            ILookRotator rotator,
            ICharacterJumper characterJumper = null)
        {
            var movementController = CreateFPSMovementController(mover);
            var lookController = CreateLookController(rotator);

            // A character built without a jumper (for example, one whose config disables jumping)
            // gets a two-controller composite with no jump input handling.
            if (characterJumper == null)
                return new CompositeController(lookController, movementController);

            return new CompositeController(
                lookController,
                movementController,
                CreateJumpController(characterJumper));
        }

        public CompositeController CreateTPSCompositeController(
            IDirectionalMover mover,
            IRotatable rotatable,
            ILookRotator cameraRotator,
            IMovementDirectionProvider directionProvider,
            ICharacterJumper characterJumper = null)
        {
            var movementController = CreateTPSMovementController(mover, rotatable, directionProvider);
            var lookController = CreateLookController(cameraRotator);

            if (characterJumper == null)
                return new CompositeController(lookController, movementController);

            return new CompositeController(
                lookController,
                movementController,
                CreateJumpController(characterJumper));
        }

        /// <summary>
        /// Steers the body through the same third-person movement controller but adds no look
        /// controller, so look input has no effect in this mode.
        /// </summary>
        public CompositeController CreateTopDownCompositeController(
            IDirectionalMover mover,
            IRotatable rotatable,
            IMovementDirectionProvider directionProvider,
            ICharacterJumper characterJumper = null)
        {
            var movementController = CreateTPSMovementController(mover, rotatable, directionProvider);

            if (characterJumper == null)
                return new CompositeController(movementController);

            return new CompositeController(
                movementController,
                CreateJumpController(characterJumper));
        }
    }
}
