/*
 * Snaps a transform to face a horizontal direction at once; Update does nothing because there is
 * no rotation left to animate.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate
{
    public class InstantRotator : IRotator
    {
        private readonly Transform _bodyTransform;

        public InstantRotator(Transform bodyTransform)
        {
            _bodyTransform = bodyTransform;
        }

        public void SetRotateDirection(Vector3 direction)
        {
            direction.y = 0f;

            // 0.0025 is length 0.05 squared; shorter vectors, such as idle input, keep the last
            // facing instead of feeding LookRotation a near-zero vector.
            if (direction.sqrMagnitude <= 0.0025f)
                return;

            _bodyTransform.rotation = Quaternion.LookRotation(direction, Vector3.up);
        }

        public void Update(float deltaTime)
        {
        }
    }
}
