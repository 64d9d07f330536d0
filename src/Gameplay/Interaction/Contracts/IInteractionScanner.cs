/*
 * Chooses an interactable target and receives the current target as input.
 */
namespace _Project.Develop.Runtime.Gameplay.Interaction.Contracts
{
    public interface IInteractionScanner
    {
        IInteractable FindTarget(IInteractable currentTarget);
    }
}
