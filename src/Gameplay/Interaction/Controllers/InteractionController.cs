/*
 * Turns interaction input into at most one running interaction at a time. Each update asks the
 * scanner for a target while gameplay input is active and nothing is running, and announces
 * changes through TargetChanged. A press re-checks that target and matches its input type, then
 * stores a CancellationTokenSource as the busy marker and awaits InteractAsync. A version counter,
 * bumped on enable, disable and menu entry, keeps stale results from being reported.
 */
using System;
using System.Threading;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Interaction;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Controllers
{
    /// <summary>
    /// Связывает ввод, InteractionScanner и IInteractor.
    /// Контроллер не координирует группы и не применяет действия напрямую.
    /// </summary>
    public class InteractionController : Controller
    {
        private readonly IInteractor _interactor;
        private readonly IInteractionScanner _scanner;
        private readonly IInteractionInput _input;
        private readonly ICommonInput _commonInput;
        /// <summary>
        /// Non-null exactly while an interaction runs; only the run that created it clears it.
        /// </summary>
        private CancellationTokenSource _operation;
        /// <summary>
        /// A run captures this before awaiting and raises InteractionFinished only if it is
        /// unchanged.
        /// </summary>
        private int _version;

        public IInteractable CurrentTarget { get; private set; }

        public bool IsBusy => _operation != null;

        public event Action<IInteractable> TargetChanged;
        public event Action<InteractionResult> InteractionFinished;

        public InteractionController(
            IInteractor interactor,
            IInteractionScanner scanner,
            IInteractionInput input,
            ICommonInput commonInput)
        {
            _interactor = interactor ?? throw new ArgumentNullException(nameof(interactor));
            _scanner = scanner ?? throw new ArgumentNullException(nameof(scanner));
            _input = input ?? throw new ArgumentNullException(nameof(input));
            _commonInput = commonInput ?? throw new ArgumentNullException(nameof(commonInput));
        }

        protected override void OnEnable()
        {
            _version++;
            _input.InteractPressed += OnInteractPressed;
            _commonInput.ModeChanged += OnModeChanged;
            _input.PickUpPressed += OnPickUpPressed;
        }

        protected override void OnDisable()
        {
            _version++;
            _input.InteractPressed -= OnInteractPressed;
            _commonInput.ModeChanged -= OnModeChanged;
            _operation?.Cancel();
            SetTarget(null);
            _input.PickUpPressed -= OnPickUpPressed;
        }

        protected override void UpdateLogic(float deltaTime)
        {
            RefreshTarget();
        }

        private bool CanRun =>
            IsEnabled &&
            !_input.IsPlacementMode &&
            _commonInput.CurrentMode == CommonInputMode.Gameplay &&
            _interactor.BodyTransform != null;

        private void RefreshTarget()
        {
            // While busy or unable to run, no target is offered, so nothing else can be selected
            // during an interaction.
            if (!CanRun || IsBusy)
            {
                SetTarget(null);
                return;
            }

            // A returned target whose Unity object has been destroyed is replaced by null.
            IInteractable target = _scanner.FindTarget(CurrentTarget);
            SetTarget(IsAlive(target) ? target : null);
        }

        /// <summary>
        /// This is async void, so every exception is caught inside it; none reaches the input
        /// event.
        /// </summary>
        private async void ExecuteInteraction(InteractionInputType inputType)
        {
            if (!CanRun || IsBusy)
                return;

            int version = _version;
            CancellationTokenSource operation = null;

            try
            {
                // The target is refreshed right before use, so the press acts on the current
                // selection; a target bound to the other input, such as a PickUp target on an
                // Interact press, is ignored.
                RefreshTarget();
                IInteractable target = CurrentTarget;

                if (!CanRun || !IsAlive(target))
                    return;
                if (target.InputType != inputType)
                    return;

                operation = new CancellationTokenSource();
                _operation = operation;
                SetTarget(null);

                var result = await target.InteractAsync(_interactor, operation.Token);

                // A result is reported only if nothing made the run stale: opening the menu
                // mid-dialogue bumps _version and cancels, so the result is dropped.
                if (CanRun && version == _version && !operation.IsCancellationRequested)
                    InteractionFinished?.Invoke(result);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);

                // Exceptions are always logged, but reported as a Failed result only while the run
                // is still current.
                if (CanRun && version == _version)
                    InteractionFinished?.Invoke(InteractionResult.Failed(exception.Message));
            }
            finally
            {
                if (operation != null)
                {
                    // The field is cleared only if it still holds this run's source; the source is
                    // disposed either way.
                    if (ReferenceEquals(_operation, operation))
                        _operation = null;

                    operation.Dispose();
                }
            }
        }

        private void OnModeChanged()
        {
            CommonInputMode mode = _commonInput.CurrentMode;

            if (mode != CommonInputMode.Gameplay)
                SetTarget(null);

            // Any non-gameplay mode clears the target, but only Menu cancels a running
            // interaction. In other modes the interaction keeps running, but CanRun is false, so
            // its result is not reported unless gameplay mode returns first.
            if (mode == CommonInputMode.Menu)
            {
                _version++;
                _operation?.Cancel();
            }
        }

        private void SetTarget(IInteractable target)
        {
            // TargetChanged fires only when the reference actually changes, not on every update.
            if (ReferenceEquals(CurrentTarget, target))
                return;

            CurrentTarget = target;
            TargetChanged?.Invoke(target);
        }

        private static bool IsAlive(IInteractable target)
        {
            if (target == null)
                return false;

            // A destroyed Unity object is caught by its overloaded null comparison; a plain object
            // only needs the null check.
            return target is not UnityEngine.Object unityObject ||
                   unityObject != null;
        }

        private void OnInteractPressed()
        {
            ExecuteInteraction(InteractionInputType.Interact);
        }

        private void OnPickUpPressed()
        {
            // The extra carried != null check uses Unity's comparison, so a destroyed body is
            // never queried.
            if (_interactor is _Project.Develop.Runtime.Gameplay.Carrying.Contracts.ICarrier carrier &&
                carrier.CarriedItem?.Body is { } carried &&
                carried != null &&
                carried.TryGetComponent<_Project.Develop.Runtime.Gameplay.Offerings.DonationStick>(out _))
            {
                // R balances the held stick. It must neither quietly drop it, nor open a second interaction.
                return;
            }

            ExecuteInteraction(InteractionInputType.PickUp);
        }
    }
}
