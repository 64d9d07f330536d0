/*
 * One awaitable interaction step that receives an InteractionContext and a cancellation token, and
 * yields an InteractionResult.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Contracts
{
    public interface IInteractionAction
    {
        Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken);
    }
}
