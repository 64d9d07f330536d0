/*
 * Contract for a rotator that takes a direction and advances by a time step.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate
{
    public interface IRotator
    {
        void SetRotateDirection(Vector3 direction);
        void Update(float deltaTime);
    }
}
