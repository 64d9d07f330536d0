/*
 * Slides a target Transform by a fixed offset over a set duration, one step per yielded
 * continuation, and succeeds when it reaches the end point.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    public sealed class MoveInteractionAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField] private Transform _target;
        [SerializeField] private Vector3 _offset;
        [SerializeField] private float _duration = 1f;

        public async Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (_target == null)
                throw new InvalidOperationException("MoveInteractionAction requires a target.");

            // Bad settings throw rather than return a failed result; the controller logs the
            // exception and reports it as Failed.
            if (float.IsNaN(_duration) || float.IsInfinity(_duration) || _duration < 0f)
                throw new InvalidOperationException("MoveInteractionAction duration must be finite and non-negative.");

            if (!IsFinite(_offset.x) || !IsFinite(_offset.y) || !IsFinite(_offset.z))
                throw new InvalidOperationException("MoveInteractionAction offset must be finite.");

            // The path starts wherever the target is now, so repeated interactions keep adding the
            // offset.
            Vector3 startPosition = _target.position;
            Vector3 endPosition = startPosition + _offset;

            float elapsedTime = 0f;

            // A zero duration skips the loop and snaps straight to the end. With duration 1 and
            // deltaTime 0.3, the steps are 0.3, 0.6, 0.9 and 1.2, and Clamp01 holds the last one
            // at 1.
            while (elapsedTime < _duration)
            {
                // Esli cancellationToken bil to otmenitsya i vipolneniye zadachi
                cancellationToken.ThrowIfCancellationRequested();

                // A target destroyed mid-move counts as cancellation, which the controller drops
                // silently.
                if (_target == null)
                    throw new OperationCanceledException(cancellationToken);

                elapsedTime += Time.deltaTime;

                float normalizedTime = Mathf.Clamp01(elapsedTime / _duration);
                _target.position = Vector3.Lerp(startPosition, endPosition, normalizedTime);

                await Task.Yield();
            }

            cancellationToken.ThrowIfCancellationRequested();

            if (_target == null)
                throw new OperationCanceledException(cancellationToken);

            // This puts the target exactly on the end point, whatever the last interpolated step
            // was.
            _target.position = endPosition;

            return InteractionResult.Success();
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
    }
}
