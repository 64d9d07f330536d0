/*
 * Moves a target back and forth between its first-seen position and that position plus an offset,
 * animating over the set duration each time the interaction runs. Both endpoints are captured on
 * the first run and kept, so every later run toggles between the same two points. The toggle flag
 * flips only after a move finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    public sealed class ToggleMoveInteractionAction :
        MonoBehaviour,
        IInteractionAction
    {
        [SerializeField] private Transform _target;
        [SerializeField] private float _duration = 1f;

        [Tooltip("World-space offset from the initial position to the moved position.")]
        [SerializeField] private Vector3 _offset;

        private Vector3 _initialPosition;
        private Vector3 _movedPosition;
        private bool _isInitialized;
        private bool _isMoved;

        public async Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (_target == null)
                throw new InvalidOperationException(
                    "ToggleMoveInteractionAction requires a target.");

            if (!IsFinite(_duration) || _duration < 0f)
                throw new InvalidOperationException(
                    "ToggleMoveInteractionAction duration must be finite and non-negative.");

            if (!IsFinite(_offset.x) || !IsFinite(_offset.y) || !IsFinite(_offset.z))
                throw new InvalidOperationException(
                    "ToggleMoveInteractionAction offset must be finite.");

            // Captured lazily, so the rest position is wherever the target stands at the first
            // interaction.
            if (!_isInitialized)
            {
                _initialPosition = _target.position;
                _movedPosition = _initialPosition + _offset;
                _isInitialized = true;
            }

            // Starts from the current position, not an endpoint. A cancelled move leaves the
            // target part-way and does not flip the flag, so the next run continues toward the
            // same end.
            Vector3 startPosition = _target.position;
            Vector3 endPosition = _isMoved
                ? _initialPosition
                : _movedPosition;

            float elapsedTime = 0f;

            // A zero duration skips the loop and the target snaps to the end. With a duration of 1
            // and frames of 0.25 s, the target reaches 25%, 50%, 75% and then 100%.
            while (elapsedTime < _duration)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // A destroyed target is reported as cancellation.
                if (_target == null)
                    throw new OperationCanceledException(cancellationToken);

                elapsedTime += Time.deltaTime;

                float normalizedTime = Mathf.Clamp01(elapsedTime / _duration);

                _target.position = Vector3.Lerp(
                    startPosition,
                    endPosition,
                    normalizedTime);

                await Task.Yield();
            }

            cancellationToken.ThrowIfCancellationRequested();

            if (_target == null)
                throw new OperationCanceledException(cancellationToken);

            _target.position = endPosition;
            _isMoved = !_isMoved;

            return InteractionResult.Success();
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value)
                   && !float.IsInfinity(value);
        }
    }
}
