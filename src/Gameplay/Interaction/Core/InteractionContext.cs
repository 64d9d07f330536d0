/*
 * Immutable pair of the interactor and the target that is handed to requirements and actions. The
 * constructor rejects null for either one, but default(InteractionContext) still has both null.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using System;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Core
{
    public readonly struct InteractionContext
    {
        public IInteractor Interactor { get; }
        public IInteractable Target { get; }

        public InteractionContext(
            IInteractor interactor,
            IInteractable target)
        {
            Interactor = interactor
                ?? throw new ArgumentNullException(nameof(interactor));

            Target = target
                ?? throw new ArgumentNullException(nameof(target));
        }
    }
}
