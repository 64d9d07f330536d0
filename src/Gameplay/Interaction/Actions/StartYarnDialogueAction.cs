/*
 * Lets the player hero start a Yarn dialogue at a configured start node. After checking that the
 * hero is alive, a service is assigned, the action is enabled and no other dialogue runs, it stops
 * the hero and returns the service's dialogue result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Dialogues;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    public class StartYarnDialogueAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField] private YarnDialogueService _dialogues;
        [SerializeField] private string _startNode = "TestConfession";

        public async Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            IInteractor interactor = context.Interactor;
            if (interactor is not Hero.Hero hero)
                return InteractionResult.Rejected("Начать разговор может только игрок.");

            if (hero.Character == null || hero.LifeCycle.IsDead.Value)
                return InteractionResult.Unavailable("Игрок недоступен.");

            if (_dialogues == null)
                return InteractionResult.Failed("Не назначен Yarn Dialogue Service.");

            if (!isActiveAndEnabled)
                return InteractionResult.Unavailable("Действие отключено.");

            if (_dialogues.IsBusy)
                return InteractionResult.Rejected("Уже идёт другой разговор.");

            // Clears the move direction so the hero doesn't keep walking through the conversation.
            hero.Character.SetMoveDirection(Vector3.zero);

            // The dialogue is cancelled when either the caller cancels or this component is
            // destroyed. The linked source is disposed after the await completes.
            using var operation = CancellationTokenSource.CreateLinkedTokenSource(
                cancellationToken,
                destroyCancellationToken);

            return await _dialogues.PlayAsync(
                _startNode,
                operation.Token);
        }
    }
}
