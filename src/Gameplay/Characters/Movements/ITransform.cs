/*
 * Contract exposing the Transform of a character's body.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements
{
    public interface ITransform
    {
        Transform BodyTransform { get; }
    }
}
