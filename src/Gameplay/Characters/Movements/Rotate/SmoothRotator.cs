/*
 * Turns a transform toward a stored horizontal direction over time. SetRotateDirection only
 * records the target, and each Update rotates the transform toward it.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate
{
    public class SmoothRotator : IRotator
    {
        private readonly Transform _transform;
        private readonly float _rotationSpeed;
        
        public Quaternion CurrentRotation => _transform.rotation;
        private Vector3 _currentDirection;

        public SmoothRotator(Transform transform, float rotationSpeed)
        {
            _transform = transform;
            // A negative speed becomes 0, so the transform then never turns.
            _rotationSpeed = Mathf.Max(0f, rotationSpeed);
        }
        
        public void SetRotateDirection(Vector3 direction)
        {
            direction.y = 0f;
            _currentDirection = direction;
        }
        
        public void Update(float deltaTime)
        {
            // Targets shorter than 0.05 are ignored, including the initial zero vector, so nothing
            // turns until a direction is set.
            if (_currentDirection.sqrMagnitude <= 0.0025f)
                return;

            var desiredRotation = Quaternion.LookRotation(_currentDirection);
            
            // Turns at most rotationSpeed·deltaTime degrees per call; at 360 and dt 0.02 that is
            // 7.2°. The target persists, so turning continues across frames.
            _transform.rotation = Quaternion.RotateTowards(
                _transform.rotation,
                desiredRotation,
                _rotationSpeed * deltaTime);
        }
    }
}
