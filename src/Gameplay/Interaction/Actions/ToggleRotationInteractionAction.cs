/*
 * Swings a target between a closed and an open local rotation over a set duration, like a door. It
 * refuses while already moving and can require a purchase owned through ChurchDevelopment. The
 * closed rotation is captured on the first run, and the open rotation is the closed one followed
 * by the offset. During the swing every non-trigger collider under the target is disabled; the
 * finally block clears IsMoving and restores each collider's earlier state, even after
 * cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    public sealed class ToggleRotationInteractionAction :
        MonoBehaviour,
        IInteractionAction
    {
        [SerializeField] private Transform _target;
        [SerializeField] private float _duration = 1f;

        [Tooltip("Local rotation offset from the initial closed pose to the open pose.")]
        [SerializeField] private Vector3 _rotationOffset = new Vector3(0f, 90f, 0f);

        private Quaternion _closedRotation;
        private Quaternion _openRotation;
        private bool _isInitialized;
        private bool _isOpen;
        /// <summary>
        /// Empty means no purchase is needed; otherwise church development must own this id.
        /// </summary>
        [SerializeField] private string _requiresPurchase;

        public bool IsOpen => _isOpen;

        public bool IsMoving { get; private set; }

        public async Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (IsMoving)
                return InteractionResult.Rejected("Дверь движется.");

            // Checked on every run, so closing an open door also requires ownership.
            if (!string.IsNullOrEmpty(_requiresPurchase)
                && (Gameplay.Development.ChurchDevelopment.Current == null
                    || !Gameplay.Development.ChurchDevelopment.Current.Owns(_requiresPurchase)))
            {
                return InteractionResult.Rejected(
                    "Открытие этой двери продаётся у компьютера за $670.");
            }

            if (_target == null)
                throw new InvalidOperationException(
                    "ToggleRotationInteractionAction requires a target.");

            if (!IsFinite(_duration) || _duration < 0f)
                throw new InvalidOperationException(
                    "ToggleRotationInteractionAction duration must be finite and non-negative.");

            if (!IsFinite(_rotationOffset.x)
                || !IsFinite(_rotationOffset.y)
                || !IsFinite(_rotationOffset.z))
                throw new InvalidOperationException(
                    "ToggleRotationInteractionAction rotation offset must be finite.");

            if (!_isInitialized)
            {
                _closedRotation = _target.localRotation;
                // The offset is applied in the target's own frame after the closed rotation. The
                // default (0, 90, 0) gives a quarter turn about the door's local up axis.
                _openRotation = _closedRotation
                                * Quaternion.Euler(_rotationOffset);
                _isInitialized = true;
            }

            Quaternion startRotation = _target.localRotation;
            Quaternion endRotation = _isOpen
                ? _closedRotation
                : _openRotation;

            float elapsedTime = 0f;
            // Includes inactive children, and every enabled state is recorded before any collider
            // is changed.
            Collider[] colliders = _target.GetComponentsInChildren<Collider>(
                includeInactive: true);
            bool[] collisionStates = Array.ConvertAll(
                colliders,
                collider => collider.enabled);

            IsMoving = true;
            // Triggers stay enabled; only solid colliders are switched off for the duration of the
            // swing.
            foreach (Collider collider in colliders)
            {
                if (!collider.isTrigger)
                    collider.enabled = false;
            }

            try
            {
                while (elapsedTime < _duration)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (_target == null)
                        throw new OperationCanceledException(cancellationToken);

                    elapsedTime += Time.deltaTime;

                    // A zero duration skips the loop and snaps to the end. Starting from the
                    // current rotation lets a cancelled swing resume from where it stopped.
                    float normalizedTime = Mathf.Clamp01(elapsedTime / _duration);

                    _target.localRotation = Quaternion.Slerp(
                        startRotation,
                        endRotation,
                        normalizedTime);

                    await Task.Yield();
                }

                cancellationToken.ThrowIfCancellationRequested();

                if (_target == null)
                    throw new OperationCanceledException(cancellationToken);

                _target.localRotation = endRotation;
                _isOpen = !_isOpen;

                return InteractionResult.Success();
            }
            finally
            {
                IsMoving = false;
                for (int i = 0; i < colliders.Length; i++)
                {
                    // The null check skips colliders that were destroyed during the swing.
                    if (colliders[i] != null)
                        colliders[i].enabled = collisionStates[i];
                }
            }
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value)
                   && !float.IsInfinity(value);
        }
    }
}
