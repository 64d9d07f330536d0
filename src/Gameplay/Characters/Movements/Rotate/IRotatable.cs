/*
 * Contract for a rotating body that exposes its rotation and accepts a target direction.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate
{
    public interface IRotatable : ITransformPosition
    {
        Quaternion CurrentRotation { get; }
        void SetRotateDirection(Vector3 direction);
    }
}
