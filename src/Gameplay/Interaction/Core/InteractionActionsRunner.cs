/*
 * Runs a list of action components one after another for an interaction, awaiting each and
 * stopping at the first result that is not a success. A first pass asks each
 * ParallelInteractionAction to collect the actions it references into a set. Actions in that set
 * are skipped in the sequential pass, so they are not run again here. Cancellation is checked
 * before and after each step and surfaces as OperationCanceledException rather than as a result.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Core
{
    public static class InteractionActionsRunner
    {
        public static async Task<InteractionResult> ExecuteAsync(
            MonoBehaviour[] components,
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            // grouped stays null when no ParallelInteractionAction is present, so the membership
            // check later is skipped.
            HashSet<IInteractionAction> grouped = null;
            foreach (MonoBehaviour component in components)
            {
                if (component is ParallelInteractionAction parallel)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    grouped ??= new HashSet<IInteractionAction>();
                    InteractionResult collect = parallel.CollectReferencedActions(grouped);
                    // If collection fails, its result is returned before any action has run.
                    if (!collect.IsSuccess)
                        return collect;
                }
            }

            foreach (MonoBehaviour component in components)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // A null or non-action entry fails the whole run instead of being skipped.
                // Destroyed components also count as null through Unity's equality.
                if (component == null
                    || component is not IInteractionAction action)
                {
                    return InteractionResult.Failed(
                        "В списке действий есть пустой или неподходящий компонент.");
                }

                if (grouped != null && grouped.Contains(action))
                    continue;

                // A disabled or inactive action component stops the run as Unavailable. The
                // actions before it have already executed.
                if (!component.isActiveAndEnabled)
                {
                    return InteractionResult.Unavailable(
                        "Компонент действия отключён.");
                }

                InteractionResult result = await action.ExecuteAsync(
                    context,
                    cancellationToken);

                // The second check throws even when an action returned normally after the token
                // was cancelled, so a cancelled run never reports success.
                cancellationToken.ThrowIfCancellationRequested();

                if (!result.IsSuccess)
                    return result;
            }

            return InteractionResult.Success();
        }
    }
}
