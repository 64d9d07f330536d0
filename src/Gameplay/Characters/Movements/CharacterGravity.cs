/*
 * Tracks one vertical velocity under gravity for a character. Update either snaps it to a grounded
 * stick value or integrates gravity, and SetVerticalVelocity lets the jumper replace it with a
 * launch speed. Reading VerticalVelocity and passing it on to a motor is left to the caller.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Ground;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements {
    public class CharacterGravity
    {
        private readonly IGroundChecker _groundChecker;
        private readonly float _gravity;
        private readonly float _fallGravityMultiplier;
        private readonly float _groundedStickForce;

        private float _verticalVelocity;
        public float VerticalVelocity => _verticalVelocity;

        public CharacterGravity(
            float gravity,
            float fallGravityMultiplier,
            float groundedStickForce,
            IGroundChecker groundChecker)
        {
            _gravity = gravity;
            _fallGravityMultiplier = fallGravityMultiplier;
            _groundedStickForce = groundedStickForce;
            _groundChecker = groundChecker;
        }

        public void SetVerticalVelocity(float velocity)
        {
            _verticalVelocity = velocity;
        }

        public void Update(float deltaTime)
        {
            // Once grounded and moving down, velocity is reset to the stick force each frame
            // instead of accumulating, so falls don't build speed while standing.
            if (_groundChecker.IsGrounded && _verticalVelocity < 0f)
            {
                _verticalVelocity = _groundedStickForce;
                return;
            }

            // Falling uses the multiplier; rising or zero velocity uses 1. With gravity -20,
            // multiplier 2, velocity -1 and dt 0.1, velocity becomes -1 + (-20·2·0.1) = -5. Rising
            // at 5 gives 5 + (-20·0.1) = 3.
            var multiplier = _verticalVelocity < 0f
                ? _fallGravityMultiplier
                : 1f;

            _verticalVelocity += _gravity * multiplier * deltaTime;
        }
    }
}
