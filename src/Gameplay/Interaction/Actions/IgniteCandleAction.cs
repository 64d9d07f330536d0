/*
 * Lights a referenced Candle when any interactor uses it; the interactor itself is not checked.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Candles;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    /// <summary>Lights one candle through the player's interaction prompt.</summary>
    public class IgniteCandleAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField] private Candle _candle;

        public Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A missing candle counts as a setup failure. TryIgnite returning false is a normal
            // refusal, reported as Rejected with the already-burning message.
            if (_candle == null)
                return Task.FromResult(InteractionResult.Failed("Не назначена свеча."));
            if (!_candle.TryIgnite())
                return Task.FromResult(InteractionResult.Rejected("Свеча уже горит."));
            return Task.FromResult(InteractionResult.Success());
        }
    }
}
