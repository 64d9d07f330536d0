/*
 * Contract that turns a two-component input into a 3D move direction.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement
{
    public interface IMovementDirectionProvider
    {
        Vector3 GetMoveDirection(Vector2 input);
    }
}
