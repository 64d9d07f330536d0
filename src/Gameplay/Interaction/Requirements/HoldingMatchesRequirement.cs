/*
 * Requirement that is satisfied when the interactor is a carrier holding an item whose Rigidbody
 * carries a Matches component. The failure reason is set first, so every false return shares that
 * message. It is cleared only on success.
 */
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Requirements
{
    public class HoldingMatchesRequirement : MonoBehaviour, IInteractionRequirement
    {
        public bool IsSatisfied(InteractionContext context, out string failureReason)
        {
            failureReason = "Нужно держать спички в руках.";

            if (context.Interactor is not ICarrier carrier)
                return false;

            ICarryable item = carrier.CarriedItem;
            if (item == null || !item.IsCarried)
                return false;

            Rigidbody body = item.Body;
            // TryGetComponent searches only the body's own GameObject, so a Matches component on a
            // child of it does not count.
            if (body == null || !body.TryGetComponent(out Matches _))
                return false;

            failureReason = string.Empty;
            return true;
        }
    }
}
