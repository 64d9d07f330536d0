/*
 * Contract for applying look deltas and changing look sensitivity.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate
{
    public interface ILookRotator
    {
        void Rotate(Vector2 lookDelta);
        void SetLookSensitivity(float sensitivity);
    }
}
