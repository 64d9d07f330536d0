/*
 * Scene component that turns a GameObject into an interaction target. CanInteract is a
 * side-effect-free check of availability plus every requirement. InteractAsync sets a busy flag,
 * checks the requirements again, and then runs the success actions. If the requirements reject, it
 * runs the rejected actions instead. Other failures are returned directly. The operation's token
 * is linked to the caller's token and to the object's destruction. Disabling the component, or
 * calling SetInteractionEnabled(false), cancels an interaction in progress. Exceptions other than
 * cancellation are logged and turned into Failed.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Objects
{
    public class InteractableObject : MonoBehaviour, IInteractable
    {
        [SerializeField] private Transform _interactionPoint;
        [SerializeField] private string _interactionText = "Взаимодействовать";
        [SerializeField] private InteractionInputType _inputType;
        [SerializeField] private bool _interactionEnabled = true;

        /// <summary>
        /// These arrays hold MonoBehaviours whose interfaces are checked only at run time, by
        /// CheckRequirements and InteractionActionsRunner.
        /// </summary>
        [SerializeField] private MonoBehaviour[] _requirements = Array.Empty<MonoBehaviour>();
        [SerializeField] private MonoBehaviour[] _successActions = Array.Empty<MonoBehaviour>();
        [SerializeField] private MonoBehaviour[] _rejectedActions = Array.Empty<MonoBehaviour>();

        /// <summary>
        /// _operation is non-null only while InteractAsync is running, which lets
        /// SetInteractionEnabled and OnDisable cancel that run.
        /// </summary>
        private CancellationTokenSource _operation;
        private bool _isBusy;

        /// <summary>
        /// Without an assigned point, the object's own transform is used for aiming and distance.
        /// </summary>
        public Transform InteractionPoint =>
            _interactionPoint != null ? _interactionPoint : transform;

        public string InteractionText => _interactionText;
        public bool IsBusy => _isBusy;
        public InteractionInputType InputType => _inputType;

        public bool CanInteract(IInteractor interactor)
        {
            if (!IsAvailable(interactor))
                return false;

            // The requirements are evaluated afresh on every call, and no result is cached between
            // calls.
            InteractionContext context = new(interactor, this);
            return CheckRequirements(context).IsSuccess;
        }

        public async Task<InteractionResult> InteractAsync(
            IInteractor interactor,
            CancellationToken cancellationToken)
        {
            // An already-cancelled token throws here, before the busy flag is set.
            cancellationToken.ThrowIfCancellationRequested();

            // IsAvailable includes !_isBusy, so a second call while a run is awaiting returns
            // Unavailable instead of overlapping with it.
            if (!IsAvailable(interactor))
            {
                return InteractionResult.Unavailable(
                    "Объект недоступен или взаимодействие уже выполняется.");
            }

            InteractionContext context = new(interactor, this);

            using CancellationTokenSource operation =
                CancellationTokenSource.CreateLinkedTokenSource(
                    cancellationToken,
                    destroyCancellationToken);

            try
            {
                _operation = operation;
                _isBusy = true;

                // This token cancels when the caller's token does, when the object is destroyed,
                // or when _operation.Cancel is called.
                CancellationToken token = operation.Token;
                token.ThrowIfCancellationRequested();

                InteractionResult requirementsResult =
                    CheckRequirements(context);

                if (!requirementsResult.IsSuccess)
                {
                    // Only a Rejected result runs the rejected actions. Failed or Unavailable
                    // results from misconfigured or disabled requirements are returned without
                    // running any actions.
                    if (requirementsResult.Status !=
                        InteractionStatus.Rejected)
                    {
                        return requirementsResult;
                    }

                    InteractionResult rejectedResult =
                        await InteractionActionsRunner.ExecuteAsync(
                            _rejectedActions,
                            context,
                            token);

                    // When the rejected actions all succeed, the caller still receives the
                    // Rejected result and the requirement's message. A failure among those actions
                    // replaces it.
                    return rejectedResult.IsSuccess
                        ? requirementsResult
                        : rejectedResult;
                }

                return await InteractionActionsRunner.ExecuteAsync(
                    _successActions,
                    context,
                    token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates to the caller instead of becoming a result, and the
                // finally block still clears the busy state.
                throw;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception, this);
                return InteractionResult.Failed(exception.Message);
            }
            finally
            {
                // The finally block runs before the using declaration disposes the linked source.
                // Clearing _operation first means a later Cancel call never reaches a disposed
                // source.
                _operation = null;
                _isBusy = false;
            }
        }

        public void SetInteractionEnabled(bool enabled)
        {
            _interactionEnabled = enabled;

            // Disabling cancels a run in progress. Enabling again does not restart anything.
            if (!enabled)
                _operation?.Cancel();
        }

        private bool IsAvailable(IInteractor interactor)
        {
            // isActiveAndEnabled is false when this component is disabled or its GameObject is
            // inactive. The BodyTransform check uses Unity's equality, so a destroyed body also
            // counts as unavailable.
            return isActiveAndEnabled
                   && _interactionEnabled
                   && !_isBusy
                   && interactor != null
                   && interactor.BodyTransform != null;
        }

        private InteractionResult CheckRequirements(
            InteractionContext context)
        {
            // Requirements are checked in array order, and the first failure wins. An empty array
            // gives Success.
            foreach (MonoBehaviour component in _requirements)
            {
                if (component == null
                    || component is not IInteractionRequirement requirement)
                {
                    return InteractionResult.Failed(
                        "В списке условий есть пустой или неподходящий компонент.");
                }

                // A disabled requirement blocks the interaction as Unavailable rather than being
                // skipped.
                if (!component.isActiveAndEnabled)
                {
                    return InteractionResult.Unavailable(
                        "Компонент условия отключён.");
                }

                if (!requirement.IsSatisfied(
                        context,
                        out string failureReason))
                {
                    // A blank reason from the requirement is replaced by the generic message, so a
                    // Rejected result always carries text.
                    return InteractionResult.Rejected(
                        string.IsNullOrWhiteSpace(failureReason)
                            ? "Условия взаимодействия не выполнены."
                            : failureReason);
                }
            }

            return InteractionResult.Success();
        }

        private void OnDisable()
        {
            // Deactivating the object cancels the linked token, so awaited actions observe
            // cancellation and InteractAsync rethrows it.
            _operation?.Cancel();
        }
    }
}
