/*
 * Lets the hero serve a confession at the assigned booth. It checks the interactor, the hero's
 * state, the booth and this component, then stops the hero's movement and awaits the booth's
 * ServeAsync, returning its result unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Confession;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    /// <summary>
    /// Игрок останавливается и обслуживает исповедь в назначенной исповедальне.
    /// </summary>
    public class ServeConfessionAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField]
        private ConfessionBooth _booth;

        /// <inheritdoc />
        public async Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            IInteractor interactor = context.Interactor;

            // Only the Hero may serve and other interactors are Rejected. A missing or dead
            // character gives Unavailable.
            if (interactor is not Hero.Hero hero)
            {
                return InteractionResult.Rejected(
                    "Обслуживать исповедь может только игрок.");
            }

            if (hero.Character == null || hero.LifeCycle.IsDead.Value)
            {
                return InteractionResult.Unavailable(
                    "Игрок недоступен.");
            }

            if (_booth == null)
            {
                return InteractionResult.Failed(
                    "Не назначена исповедальня.");
            }

            if (!isActiveAndEnabled)
            {
                return InteractionResult.Unavailable(
                    "Действие отключено.");
            }

            // Sets the move direction to zero before serving starts.
            hero.Character.SetMoveDirection(Vector3.zero);

            // The linked token ends the service when the caller cancels or this component is
            // destroyed. It is disposed once ServeAsync has finished.
            using var operation = CancellationTokenSource
                .CreateLinkedTokenSource(
                    cancellationToken,
                    destroyCancellationToken);

            return await _booth.ServeAsync(operation.Token);
        }
    }
}
