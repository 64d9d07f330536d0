/*
 * Returns whether a context passes this check, with a failure reason as out text.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Core;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Contracts
{
    public interface IInteractionRequirement
    {
        bool IsSatisfied(InteractionContext context, out string failureReason);
    }
}
