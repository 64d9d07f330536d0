/*
 * Contract for something that holds one carryable item and can pick it up, drop it or throw it.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Carrying.Contracts
{
    public interface ICarrier
    {
        ICarryable CarriedItem { get; }

        bool TryPickUp(ICarryable item);
        void Drop();
        void Throw(Vector3 direction);
        void ThrowAt(Vector3 target);
    }
}
