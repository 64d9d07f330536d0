/*
 * Converts a direction into horizontal velocity on the motor. The y component is dropped and the
 * length capped at 1 before scaling by speed.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement {
    public class DirectionalMover : IMover {
        private readonly CharacterMotor _motor;
        private readonly float _speed;

        public DirectionalMover(CharacterMotor motor, float speed) {
            _motor = motor;
            _speed = speed;
        }

        public void Move(Vector3 direction) {
            direction.y = 0;
            // (3,0,4) becomes (0.6,0,0.8)·speed, while a shorter (0.3,0,0.4) of length 0.5 gives
            // half speed, so analog input scales speed.
            var velocity = Vector3.ClampMagnitude(direction, 1f) * _speed;
            _motor.SetHorizontalVelocity(velocity);
        }
    }
}
