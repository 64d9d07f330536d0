/*
 * Contract with a readiness flag, CanExecute, and an attempt whose success comes back as a bool.
 */
namespace _Project.Develop.Runtime.Gameplay.Interaction.Contracts
{
    public interface IHoldInteraction
    {
        bool CanExecute { get; }

        bool TryExecute();
    }
}
