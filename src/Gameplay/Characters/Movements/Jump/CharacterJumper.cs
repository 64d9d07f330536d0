/*
 * Turns jump requests into an upward velocity on CharacterGravity, using a jump buffer and coyote
 * time. Jump only records a request by filling the buffer timer, and Update decides whether it
 * fires. While grounded and not rising, Update clears the consumed flag. While grounded and
 * unconsumed, it refills the coyote timer. A buffered request fires on ground or inside a
 * remaining coyote window, after which both timers count down. The consumed flag allows one jump
 * per takeoff until the character lands again.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Ground;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Jump
{
    public class CharacterJumper
    {
        private readonly IGroundChecker _groundChecker;
        private readonly CharacterGravity _characterGravity;
        private readonly float _jumpHeight;
        private readonly float _gravity;
        private readonly float _coyoteTime;
        private readonly float _jumpBufferTime;
        private bool _jumpConsumed;
        
        private float _coyoteTimer;
        private float _jumpBufferTimer;
        

        public CharacterJumper(
            IGroundChecker groundChecker,
            CharacterGravity characterGravity,
            float jumpHeight,
            float gravity,
            float coyoteTime = 0.12f,
            float jumpBufferTime = 0.12f)
        {
            if (float.IsNaN(jumpHeight) || 
                float.IsInfinity(jumpHeight) || 
                jumpHeight <= 0f)
                throw new ArgumentOutOfRangeException(nameof(jumpHeight));

            if (float.IsNaN(gravity) || 
                float.IsInfinity(gravity) || 
                gravity >= 0f)
                throw new ArgumentOutOfRangeException(nameof(gravity));

            // Coyote time may be zero, which limits jumps to grounded frames. A zero buffer would
            // leave the timer at 0 and fail the "> 0" check, so Jump would never fire.
            if (coyoteTime < 0f || 
                jumpBufferTime <= 0f ||
                float.IsNaN(coyoteTime) || 
                float.IsNaN(jumpBufferTime) ||
                float.IsInfinity(coyoteTime) ||
                float.IsInfinity(jumpBufferTime))
                throw new ArgumentOutOfRangeException(nameof(coyoteTime));

            _groundChecker = groundChecker;
            _characterGravity = characterGravity;
            _jumpHeight = jumpHeight;
            _gravity = gravity;
            _coyoteTime = coyoteTime;
            _jumpBufferTime = jumpBufferTime;
        }

        public void Jump()
        {
            _jumpBufferTimer = _jumpBufferTime;
        }

        
        public void Update(float deltaTime)
        {
            // Requiring non-positive velocity keeps the flag set on a frame where the checker
            // still reports ground right after a launch, which blocks a double jump.
            if (_groundChecker.IsGrounded && _characterGravity.VerticalVelocity <= 0f)
            {
                _jumpConsumed = false;
            }

            if (_groundChecker.IsGrounded && !_jumpConsumed)
            {
                _coyoteTimer = _coyoteTime;
            }

            if (_jumpBufferTimer > 0f && !_jumpConsumed)
            {
                if (_groundChecker.IsGrounded || _coyoteTimer > 0f)
                {
                    ExecuteJump();
                }
            }

            // Timers drop after the check, so a request gets its full window. With a 0.12 buffer
            // and dt 0.05, it is tested at 0.12, 0.07 and 0.02 remaining.
            _coyoteTimer = Mathf.Max(0f, _coyoteTimer - deltaTime);
            _jumpBufferTimer = Mathf.Max(0f, _jumpBufferTimer - deltaTime);
        }
        
        private void ExecuteJump()
        {
            _jumpBufferTimer = 0f;
            _coyoteTimer = 0f;
            _jumpConsumed = true;

            // v = √(2·h·|g|); for height 2 and gravity -20, √80 ≈ 8.94. CharacterGravity uses
            // multiplier 1 while rising, so the apex approximates the height.
            var jumpVelocity = Mathf.Sqrt(_jumpHeight * -2f * _gravity);
            _characterGravity.SetVerticalVelocity(jumpVelocity);
        }
        
    }
}
