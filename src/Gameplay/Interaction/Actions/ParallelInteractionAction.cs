/*
 * Runs a list of configured interaction actions at the same time, as one action, and reports the
 * first unsuccessful result. Before any child starts, ValidateActions walks the list and any
 * nested groups with one shared visited set. A missing, wrong, disabled, repeated or
 * self-referencing entry therefore stops the run early. Each child runs through ExecuteChildAsync
 * with a shared linked cancellation source and a FailureState. The first non-success result is
 * stored and the source is cancelled, which stops the siblings but leaves the caller's token
 * untouched. CollectReferencedActions does the same validation without running anything and
 * gathers every action reachable through nested groups.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    /// <summary>
    /// Точка входа назначенной сценарной цепочки. Сам запускает назначенные
    /// действия одновременно. Дополнительные ветви не добавляются в ссылку
    /// взаимодействия и выполняются только через эту группу.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Interaction/Actions/Parallel")]
    public sealed class ParallelInteractionAction : MonoBehaviour, IInteractionAction
    {
        /// <summary>
        /// Each entry must be a component that implements IInteractionAction. The serializer does
        /// not check this; ValidateActions checks it at run time.
        /// </summary>
        [SerializeField]
        [Tooltip("Компоненты действий, которые запускаются одновременно. В основном списке взаимодействия укажите только эту группу.")]
        private List<MonoBehaviour> _actions = new();

        /// <inheritdoc />
        public async Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Убеждаемся, что корневая группа и каждое действие подключены и назначены один раз.
            var rootVisited = new HashSet<IInteractionAction> { this };
            // The set starts with this group, so a child or nested group that points back to it is
            // reported as a cycle.
            InteractionResult validation = ValidateActions(rootVisited);
            if (!validation.IsSuccess)
                return validation;

            // Validation has already confirmed that every entry implements the interface, so this
            // copy into an array only casts.
            IInteractionAction[] actions = new IInteractionAction[_actions.Count];
            for (int index = 0; index < actions.Length; index++)
                actions[index] = (IInteractionAction)_actions[index];

            using CancellationTokenSource operation =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The linked source above lets any child cancel its siblings without cancelling the
            // caller. failure is shared by all children and keeps the first unsuccessful result.
            var failure = new FailureState();
            // All children are started before any of them is awaited, so they run concurrently.
            // With an empty list no task starts and the group succeeds.
            Task[] tasks = new Task[actions.Length];
            for (int index = 0; index < actions.Length; index++)
                tasks[index] = ExecuteChildAsync(
                    actions[index],
                    context,
                    operation,
                    failure);

            // Example: children A, B and C run and B returns Rejected first. B's result is stored
            // and the shared source is cancelled. If A and C end by observing that token, this
            // await throws OperationCanceledException, which the filter below absorbs. A child
            // exception of another kind propagates, and so does cancellation from the caller.
            try
            {
                await Task.WhenAll(tasks);
            }
            catch (OperationCanceledException)
                when (!cancellationToken.IsCancellationRequested && failure.Result.HasValue)
            {
                // Дождались остановки всех сценариев; результат неудачи вернётся ниже.
            }

            // Cancellation by the caller takes priority over any stored failure.
            cancellationToken.ThrowIfCancellationRequested();
            // All child tasks have finished by this point, so Result no longer changes. With no
            // stored failure the group reports success.
            return failure.Result ?? InteractionResult.Success();
        }

        /// <summary>
        /// Checks entries in order and returns at the first problem. A null list or a non-action
        /// entry gives Failed. An action already in visited gives Failed as a duplicate or cycle. A
        /// disabled component gives Unavailable. Nested groups are checked recursively with the
        /// same set, so one action reached from two branches also counts as a duplicate.
        /// </summary>
        private InteractionResult ValidateActions(
            HashSet<IInteractionAction> visited)
        {
            if (_actions == null)
            {
                return InteractionResult.Failed(
                    "У параллельного действия не задан список действий.");
            }

            foreach (MonoBehaviour component in _actions)
            {
                if (component == null || component is not IInteractionAction action)
                {
                    return InteractionResult.Failed(
                        "В параллельной группе есть пустой или неподходящий компонент.");
                }

                if (!visited.Add(action))
                {
                    return InteractionResult.Failed(
                        "Параллельная группа содержит повтор действия или циклическую ссылку.");
                }

                if (!component.isActiveAndEnabled)
                {
                    return InteractionResult.Unavailable(
                        "Компонент параллельного действия отключён.");
                }

                if (action is ParallelInteractionAction nestedGroup)
                {
                    InteractionResult nestedValidation =
                        nestedGroup.ValidateActions(visited);

                    if (!nestedValidation.IsSuccess)
                        return nestedValidation;
                }
            }

            return InteractionResult.Success();
        }

        /// <summary>
        /// Проверяет вложенные группы без выполнения и собирает все назначенные действия.
        /// </summary>
        internal InteractionResult CollectReferencedActions(
            HashSet<IInteractionAction> referenced)
        {
            // A fresh visited set keeps this check independent of any run. Nothing is added to the
            // caller's set unless the whole tree validates.
            var visited = new HashSet<IInteractionAction> { this };

            InteractionResult validation = ValidateActions(visited);

            if (!validation.IsSuccess)
                return validation;

            CollectReferences(referenced);
            return InteractionResult.Success();
        }

        /// <summary>
        /// Adds every action reachable from this group to referenced, recursing into nested groups.
        /// An action already in the set is skipped together with its subtree. The group itself is
        /// not added.
        /// </summary>
        private void CollectReferences(
            HashSet<IInteractionAction> referenced)
        {
            foreach (MonoBehaviour component in _actions)
            {
                if (component is not IInteractionAction action
                    || !referenced.Add(action))
                    continue;

                if (action is ParallelInteractionAction nestedGroup)
                    nestedGroup.CollectReferences(referenced);
            }
        }

        /// <summary>
        /// Turns one child's outcome into shared state. Success simply returns. A non-success
        /// result is stored if it is the first, and then the siblings are cancelled. Any exception
        /// also cancels the siblings before it is rethrown.
        /// </summary>
        private static async Task ExecuteChildAsync(
            IInteractionAction action,
            InteractionContext context,
            CancellationTokenSource operation,
            FailureState failure)
        {
            try
            {
                // If a sibling started earlier has already failed synchronously, this child throws
                // here instead of running.
                operation.Token.ThrowIfCancellationRequested();
                InteractionResult result = await action.ExecuteAsync(
                    context,
                    operation.Token);

                if (result.IsSuccess)
                    return;

                // The lock together with ??= keeps only the earliest failure, even when children
                // complete concurrently.
                lock (failure)
                {
                    failure.Result ??= result;
                }

                // The source is cancelled only after the result is stored. So when the siblings'
                // cancellation reaches the group's catch filter, the filter finds a failure.
                operation.Cancel();
            }
            catch
            {
                operation.Cancel();
                throw;
            }
        }

        /// <summary>
        /// Reference-type holder shared by all children of one run; it also serves as the lock
        /// object.
        /// </summary>
        private sealed class FailureState
        {
            public InteractionResult? Result;
        }
    }
}
