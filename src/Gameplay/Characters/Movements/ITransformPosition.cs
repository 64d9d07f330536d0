/*
 * Extends ITransform with a read-only world position.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements
{
    public interface ITransformPosition : ITransform
    {
        Vector3 Position { get; }
    }
}
