/*
 * Contract for an object that can be carried: its Rigidbody, carried state, hold offset and
 * begin/end calls.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Carrying.Contracts
{
    public interface ICarryable
    {
        Rigidbody Body { get; }
        bool IsCarried { get; }
        Vector3 HoldOffset { get; }

        bool TryBeginCarry();
        void EndCarry();
    }
}
