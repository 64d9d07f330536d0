/*
 * Minimal IInteractor that exposes the interactor's body transform.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Core
{
    public class Interactor : IInteractor
    {
        public Transform BodyTransform { get; }

        public Interactor(Transform bodyTransform)
        {
            // Unity's bool conversion rejects both a null Transform and a destroyed one.
            BodyTransform = bodyTransform
                ? bodyTransform
                : throw new ArgumentNullException(nameof(bodyTransform));
        }
    }
}
