/*
 * Turns a target transform smoothly by a fixed Euler offset, measured from its local rotation at
 * the start of the call. Invalid settings throw InvalidOperationException instead of returning a
 * result. A target destroyed during the turn ends the call as cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    /// <summary>
    /// Плавно поворачивает объект относительно его текущего локального поворота.
    /// </summary>
    public sealed class RotateObjectInteractionAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField]
        private Transform _target;

        [SerializeField]
        private float _duration = 1.0f;

        [SerializeField]
        private Vector3 _rotationOffset;

        /// <inheritdoc />
        public async Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            // Configuration errors reach the caller as exceptions, not as a Failed result.
            cancellationToken.ThrowIfCancellationRequested();

            if (_target == null)
                throw new InvalidOperationException(
                    "RotateObjectInteractionAction requires a target.");

            if (float.IsNaN(_duration)
                || float.IsInfinity(_duration)
                || _duration < 0.0f)
            {
                throw new InvalidOperationException(
                    "RotateObjectInteractionAction duration must be finite and non-negative.");
            }

            if (!IsFinite(_rotationOffset.x)
                || !IsFinite(_rotationOffset.y)
                || !IsFinite(_rotationOffset.z))
            {
                throw new InvalidOperationException(
                    "RotateObjectInteractionAction rotation offset must be finite.");
            }

            // Start and end are taken from the rotation at call time, so each repeated interaction
            // adds the offset again.
            Quaternion startRotation = _target.localRotation;
            Quaternion endRotation =
                startRotation * Quaternion.Euler(_rotationOffset);

            float elapsedTime = 0.0f;

            // Example: with a duration of 1 s and an offset of (0, 90, 0), after 0.25 s progress
            // is 0.25 and the target is 22.5° around Y from the start. A zero duration skips the
            // loop, so nothing divides by zero and the end rotation is set directly.
            while (elapsedTime < _duration)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // A target destroyed during the turn is reported as cancellation.
                if (_target == null)
                    throw new OperationCanceledException(cancellationToken);

                // Uses scaled delta time, so the turn stops advancing while the game is paused.
                elapsedTime += Time.deltaTime;

                float progress =
                    Mathf.Clamp01(elapsedTime / _duration);

                // The offset is scaled rather than slerped, so a turn past 180° goes the whole way
                // round instead of taking the shortest arc.
                _target.localRotation =
                    startRotation * Quaternion.Euler(_rotationOffset * progress);

                await Task.Yield();
            }

            cancellationToken.ThrowIfCancellationRequested();

            if (_target == null)
                throw new OperationCanceledException(cancellationToken);

            // The end rotation is set exactly, because the last step might fall short of it.
            _target.localRotation = endRotation;

            return InteractionResult.Success();
        }

        /// <summary>
        /// True for any value that is neither NaN nor infinite.
        /// </summary>
        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value)
                && !float.IsInfinity(value);
        }
    }
}
