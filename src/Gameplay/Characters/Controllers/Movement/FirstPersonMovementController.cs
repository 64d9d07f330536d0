/*
 * Turns 2D move input into a flat world direction relative to the way the body faces, then passes
 * it to the mover. In any mode other than Gameplay, it sends zero so the character stops.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Contracts;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Controllers.Movement
{
    public class FirstPersonMovementController : Controller
    {
        private readonly IDirectionalMover _mover;
        private readonly ICharacterInput _characterInput;

        public FirstPersonMovementController(IDirectionalMover mover, ICharacterInput characterInput)
        {
            _mover = mover;
            _characterInput = characterInput;
        }

        protected override void UpdateLogic(float deltaTime)
        {
            if (_characterInput.CurrentMode != CommonInputMode.Gameplay)
            {
                _mover.SetMoveDirection(Vector3.zero);
                return;
            }

            Vector2 direction = _characterInput.Move;
            // Input y maps to forward and input x to right.
            Vector3 worldDirection = _mover.BodyTransform.forward * direction.y
                                     + _mover.BodyTransform.right * direction.x;
            // Any vertical part from a tilted body is dropped so movement stays horizontal.
            worldDirection.y = 0f;
            // Only lengths above 1 are cut down. Input (1, 1) has length about 1.41 and ends up at
            // about 0.71 per axis; smaller analog input is left as it is.
            worldDirection = Vector3.ClampMagnitude(worldDirection, 1f);
            _mover.SetMoveDirection(worldDirection);
        }
    }
}
