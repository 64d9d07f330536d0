using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    /// <summary>
    /// Base of the code-driven interactables: the hero's interaction runs synchronously through
    /// Perform. It declares no Unity messages, so subclasses keep their own.
    /// </summary>
    public abstract class PneumaticInteractable : MonoBehaviour, IInteractable
    {
        public virtual Transform InteractionPoint => transform;
        public virtual InteractionInputType InputType => InteractionInputType.Interact;
        public abstract string InteractionText { get; }

        public abstract InteractionResult Perform(Hero.Hero hero);

        /// <summary>
        /// Only the hero can use these objects; guests and other interactors are refused.
        /// </summary>
        public bool CanInteract(IInteractor interactor)
        {
            return isActiveAndEnabled && interactor is Hero.Hero;
        }

        public Task<InteractionResult> InteractAsync(IInteractor interactor, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!isActiveAndEnabled)
                return Task.FromResult(InteractionResult.Unavailable("Объект недоступен."));
            return Task.FromResult(interactor is Hero.Hero hero
                ? Perform(hero)
                : InteractionResult.Rejected("Этим может пользоваться только смотритель."));
        }
    }
}
