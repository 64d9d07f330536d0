/*
 * Contract for a mover that takes a direction, reports its velocity and exposes its body position.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement
{
    public interface IDirectionalMover : ITransformPosition
    {
        Vector3 CurrentVelocity { get; }
        void SetMoveDirection(Vector3 direction);
    }
}
