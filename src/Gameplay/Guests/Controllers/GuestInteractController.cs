/*
 * Runs one guest action against an IInteractable asynchronously and reports a single
 * InteractionResult through Finished. Enabling bumps a version number and starts Execute with a
 * fresh cancellation source. Disabling bumps the version and cancels, so a result from an earlier
 * run that completes later is dropped. UpdateLogic does nothing; the work happens in the async
 * continuation.
 */
using System;
using System.Threading;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Utilities.Controllers;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests.Controllers
{
    public class GuestInteractController : Controller
    {
        private readonly Guest _guest;
        private readonly IInteractable _target;
        private CancellationTokenSource _operation;
        /// <summary>
        /// Identifies the current run. Execute compares its captured copy against this to ignore
        /// stale completions.
        /// </summary>
        private int _version;

        public event Action<InteractionResult> Finished;

        public GuestInteractController(Guest guest, IInteractable target)
        {
            _guest = guest ?? throw new ArgumentNullException(nameof(guest));
            _target = target ?? throw new ArgumentNullException(nameof(target));
        }

        protected override void OnEnable()
        {
            _version++;
            _operation = new CancellationTokenSource();
            Execute(_version, _operation.Token);
        }

        protected override void UpdateLogic(float deltaTime)
        {
        }

        protected override void OnDisable()
        {
            _version++;

            var operation = _operation;
            _operation = null;

            if (operation == null)
                return;

            operation.Cancel();
            operation.Dispose();
        }

        /// <summary>
        /// An async void method, so every exception is caught here. Cancellation reports only for
        /// the current run, and any other exception becomes a failed result.
        /// </summary>
        private async void Execute(int version, CancellationToken token)
        {
            using var actionOperation = CancellationTokenSource.CreateLinkedTokenSource(token);

            InteractionResult result;

            try
            {
                if (!_guest.IsAvailable)
                {
                    result = InteractionResult.Unavailable("Гость недоступен.");
                }
                else
                {
                    Debug.Log($"[Guest] Запускает действие: {_target.InteractionText}", _guest.Character);
                    result = await _guest.TryActionAsync(_target, actionOperation.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // Reports a cancellation only if this run is still current and enabled, meaning it
                // was not cancelled by OnDisable.
                if (IsEnabled && version == _version)
                    Complete(InteractionResult.Unavailable("Действие отменено."));
                return;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                result = InteractionResult.Failed("Ошибка действия гостя.");
            }

            if (!IsEnabled || version != _version || actionOperation.IsCancellationRequested)
                return;

            Complete(result);
        }

        /// <summary>
        /// Disable runs before Finished is raised, so a handler may start a new controller without
        /// this one completing again.
        /// </summary>
        private void Complete(InteractionResult result)
        {
            Disable();
            Finished?.Invoke(result);
        }
    }
}
