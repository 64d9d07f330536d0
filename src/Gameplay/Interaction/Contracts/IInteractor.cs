/*
 * An interactor exposes only its body Transform to the code that uses it.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Contracts
{
    public interface IInteractor
    {
        Transform BodyTransform { get; }
    }
}
