/*
 * Contract for something that moves along a given direction.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement
{
    public interface IMover
    {
        void Move(Vector3 direction);
    }
}
