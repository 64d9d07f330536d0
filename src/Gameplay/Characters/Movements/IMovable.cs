/*
 * Contract exposing the current velocity of something that moves.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements
{
    public interface IMovable
    {
        Vector3 CurrentVelocity { get; }
    }
}
