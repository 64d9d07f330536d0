/*
 * Contract for objects an interactor can use: the input that triggers them, a Transform point,
 * prompt text, a check against the interactor, and an async interaction returning an
 * InteractionResult.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Contracts
{
    public interface IInteractable
    {
        InteractionInputType InputType { get; }
        Transform InteractionPoint { get; }
        string InteractionText { get; }

        bool CanInteract(IInteractor interactor);
        
        Task<InteractionResult> InteractAsync(IInteractor interactor, CancellationToken cancellationToken);
    }
}
