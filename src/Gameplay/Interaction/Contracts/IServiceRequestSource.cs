/*
 * Flag showing whether an object currently needs service.
 */
namespace _Project.Develop.Runtime.Gameplay.Interaction.Contracts
{
    public interface IServiceRequestSource
    {
        bool NeedsService { get; }
    }
}
