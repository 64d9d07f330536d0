/*
 * Contract for anything that rotates from a two-component input.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements
{
    public interface ILookable
    {
        void Rotate(Vector2 rotation);
    }
}
