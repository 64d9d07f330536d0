/*
 * Drives a Unity CharacterController from horizontal and vertical velocities set separately. Each
 * Update combines them into one Move call scaled by deltaTime. Set values persist until replaced,
 * and CurrentVelocity reports what the last Update applied.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements {

    public class CharacterMotor  {
        private readonly CharacterController _controller;
        public Vector3 CurrentVelocity { get; private set; }
        
        public bool IsGrounded => _controller.isGrounded;

        public CharacterMotor(CharacterController controller) {
            _controller = controller;
        }
        
        private Vector3 _horizontalVelocity;
        private float _verticalVelocity;

        public void SetHorizontalVelocity(Vector3 velocity)
        {
            _horizontalVelocity = velocity; 
        }
        
        public void SetVerticalVelocity(float velocity)
        {
            _verticalVelocity = velocity; 
        }

        public CollisionFlags Update(float deltaTime) {
            
            CurrentVelocity = _horizontalVelocity + Vector3.up * _verticalVelocity;
            var flag = _controller.Move(CurrentVelocity * deltaTime);

            // Hitting a ceiling while rising zeroes the stored vertical speed and removes it from
            // CurrentVelocity. A later SetVerticalVelocity overwrites this.
            if ((flag & CollisionFlags.Above) != 0 && _verticalVelocity > 0f)
            {
                _verticalVelocity = 0f;
                CurrentVelocity = _horizontalVelocity;
            }

            return flag;
        }
    }
}
