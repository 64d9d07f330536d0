/*
 * Puts the configured item into the interactor's hands synchronously. The interactor must be an
 * ICarrier and the item field an ICarryable, and the carrier's TryPickUp decides between Success
 * and Rejected.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    /// <summary>Кладёт предмет в руки инициатора взаимодействия.</summary>
    [AddComponentMenu("Interaction/Actions/Pick Up")]
    public sealed class PickUpInteractionAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField]
        private MonoBehaviour _item;

        /// <inheritdoc />
        public Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // An interactor that cannot carry gives Rejected. A missing or wrong item below gives
            // Failed instead.
            if (context.Interactor is not ICarrier carrier)
            {
                return Task.FromResult(InteractionResult.Rejected(
                    "Этот персонаж не может переносить предметы."));
            }

            if (_item == null || _item is not ICarryable item)
            {
                return Task.FromResult(InteractionResult.Failed(
                    "Назначьте компонент, реализующий ICarryable."));
            }

            // Any false from TryPickUp becomes Rejected. Every path finishes without awaiting and
            // is wrapped with Task.FromResult.
            return Task.FromResult(carrier.TryPickUp(item)
                ? InteractionResult.Success()
                : InteractionResult.Rejected(
                    "Не удалось поднять предмет: руки заняты или предмет недоступен."));
        }
    }
}
