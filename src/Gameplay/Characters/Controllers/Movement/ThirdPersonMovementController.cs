/*
 * For third-person control, maps move input to a world direction through the direction provider.
 * The same direction drives both movement and facing, so the character turns toward where it
 * walks. Outside Gameplay mode, and when the controller is disabled, both are set to zero.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Contracts;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Controllers.Movement
{
    public class ThirdPersonMovementController : Controller
    {
        private readonly IDirectionalMover _mover;
        private readonly IRotatable _rotatable;
        private readonly IMovementDirectionProvider _directionProvider;
        private readonly ICharacterInput _characterInput;

        public ThirdPersonMovementController(
            IDirectionalMover mover,
            IRotatable rotatable,
            IMovementDirectionProvider directionProvider,
            ICharacterInput characterInput)
        {
            _mover = mover;
            _rotatable = rotatable;
            _directionProvider = directionProvider;
            _characterInput = characterInput;
        }

        protected override void UpdateLogic(float deltaTime)
        {
            if (_characterInput.CurrentMode != CommonInputMode.Gameplay)
            {
                Stop();
                return;
            }

            // The provider does the whole input-to-world mapping; this class adds no clamping or
            // flattening.
            Vector3 worldDirection = _directionProvider.GetMoveDirection(_characterInput.Move);

            _mover.SetMoveDirection(worldDirection);
            _rotatable.SetRotateDirection(worldDirection);
        }

        /// <summary>
        /// UpdateLogic does not run while disabled, so without this the mover and rotator would
        /// keep their last direction.
        /// </summary>
        protected override void OnDisable() => Stop();

        private void Stop()
        {
            _mover.SetMoveDirection(Vector3.zero);
            _rotatable.SetRotateDirection(Vector3.zero);
        }
    }
}
