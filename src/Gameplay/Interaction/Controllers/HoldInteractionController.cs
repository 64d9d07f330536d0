/*
 * Runs a hold-to-interact gesture on top of InteractionController. A press of interact records the
 * current target and its IHoldInteraction, but only when the action can execute. Each update then
 * adds deltaTime while these conditions hold: the mode is Gameplay, interact is still held, the
 * controller is not busy, and the target has not changed. When the time reaches the duration, the
 * action runs. ProgressChanged reports the clamped progress on every frame that accumulates time,
 * and reports 0 on every reset. Input subscriptions exist only between OnEnable and OnDisable.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Interaction;
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Controllers
{
    public class HoldInteractionController : Controller
    {
        private readonly InteractionController _interaction;
        private readonly IInteractionInput _input;
        private readonly ICommonInput _commonInput;
        private readonly float _duration;

        /// <summary>
        /// _target and _action are both set or both null, and _action == null means no hold is in
        /// progress.
        /// </summary>
        private IInteractable _target;
        private IHoldInteraction _action;
        private float _elapsed;

        /// <summary>
        /// Progress is the elapsed time as a fraction of the duration, clamped to [0, 1]. For
        /// example, 0.3 s of a 1.5 s hold gives 0.2.
        /// </summary>
        public float Progress =>
            Mathf.Clamp01(_elapsed / _duration);

        public event Action<float> ProgressChanged;

        public HoldInteractionController(
            InteractionController interaction,
            IInteractionInput input,
            ICommonInput commonInput,
            float duration)
        {
            _interaction = interaction;
            _input = input;
            _commonInput = commonInput;
            // The 0.1 floor keeps Progress from dividing by zero. A configured duration of 0
            // becomes 0.1, so the hold completes after about 0.1 s of accumulated frame time.
            _duration = Mathf.Max(0.1f, duration);
        }

        protected override void OnEnable()
        {
            _input.InteractPressed += OnInteractPressed;
            // A pick-up press or any mode change cancels a hold that is in progress.
            _input.PickUpPressed += ResetHold;
            _commonInput.ModeChanged += ResetHold;
        }

        protected override void OnDisable()
        {
            _input.InteractPressed -= OnInteractPressed;
            _input.PickUpPressed -= ResetHold;
            _commonInput.ModeChanged -= ResetHold;
            // Resetting here clears the hold state and sends 0 to listeners, so a half-filled
            // progress display does not stay behind when the controller is disabled.
            ResetHold();
        }

        private void OnInteractPressed()
        {
            // Every press starts from zero and drops any earlier hold, even when the new press
            // does not qualify.
            ResetHold();

            if (_commonInput.CurrentMode != CommonInputMode.Gameplay
                || _interaction.IsBusy)
            {
                return;
            }

            IInteractable target = _interaction.CurrentTarget;

            // The comparison component == null uses Unity's overloaded equality, so it also
            // rejects a target that has been destroyed but is still referenced.
            if (target is not Component component || component == null)
                return;

            // TryGetComponent looks only on the target's own GameObject, so the hold action must
            // sit beside the IInteractable component.
            if (!component.TryGetComponent(out IHoldInteraction action))
                return;

            if (!action.CanExecute)
                return;

            _target = target;
            _action = action;
        }

        protected override void UpdateLogic(float deltaTime)
        {
            if (_action == null)
                return;

            // If any of these conditions breaks, the hold is cancelled. Looking away changes
            // CurrentTarget, which resets the accumulated time.
            if (_commonInput.CurrentMode != CommonInputMode.Gameplay
                || !_input.IsInteractHeld
                || _interaction.IsBusy
                || _interaction.CurrentTarget != _target)
            {
                ResetHold();
                return;
            }

            // This catches a target that was destroyed during the hold. Such a target still
            // compares equal to CurrentTarget by reference.
            if (_target is UnityEngine.Object targetObject && targetObject == null)
            {
                ResetHold();
                return;
            }

            if (!_action.CanExecute)
            {
                ResetHold();
                return;
            }

            // Progress is reported on every frame that accumulates time, not only when it changes
            // noticeably.
            _elapsed += deltaTime;
            ProgressChanged?.Invoke(Progress);

            if (_elapsed < _duration)
                return;

            // The action is copied before ResetHold clears _action. Resetting before TryExecute
            // means listeners see 0 and the state is already cleared while the action runs. Its
            // return value is ignored.
            IHoldInteraction action = _action;
            ResetHold();
            action.TryExecute();
        }

        private void ResetHold()
        {
            _target = null;
            _action = null;
            _elapsed = 0f;
            ProgressChanged?.Invoke(0f);
        }
    }
}
