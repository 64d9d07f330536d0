/*
 * Takes an offering from a guest interactor and places a newly instantiated box on the reception
 * counter. While the counter is occupied, the guest waits frame by frame and spends patience for
 * the elapsed time. During that wait IsWaitingForSpace is set, and NeedsService exposes it. Once
 * space frees up, availability is checked again, the box is created and placed, and only then is
 * the guest told it placed its offering. The finally block clears the flag and destroys a box that
 * was created but not placed.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Offerings;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    /// <summary>
    /// Ставит коробку с подношением и освобождает Guest для следующей цели.
    /// </summary>
    public class ReceiveGuestOfferingAction : MonoBehaviour, IInteractionAction, IServiceRequestSource
    {
        [SerializeField]
        private OfferingReception _reception;

        [SerializeField]
        private Carryable _offeringPrefab;

        /// <summary>
        /// True only inside the wait loop of a running ExecuteAsync, and reset on every exit.
        /// </summary>
        public bool IsWaitingForSpace { get; private set; }
        public bool NeedsService => IsWaitingForSpace;

        /// <inheritdoc />
        public async Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            IInteractor interactor = context.Interactor;

            if (interactor is not Guest guest)
            {
                return InteractionResult.Rejected(
                    "Подношение может передать только гость.");
            }

            if (!guest.HasOffering)
            {
                return InteractionResult.Rejected(
                    "У гостя нет подношения.");
            }

            // Missing setup gives Failed, unlike the guest checks above, which give Rejected.
            if (_reception == null
                || !_reception.isActiveAndEnabled
                || _offeringPrefab == null)
            {
                return InteractionResult.Failed(
                    "Не настроены прилавок или префаб коробки.");
            }

            Carryable offering = null;
            bool placed = false;

            try
            {
                // Time of the previous pass, used to measure how long each waiting pass lasted.
                float previousTime = Time.time;

                while (_reception != null && _reception.IsOccupied)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!guest.IsAvailable
                        || !isActiveAndEnabled
                        || !_reception.isActiveAndEnabled)
                    {
                        return InteractionResult.Unavailable(
                            "Гость или прилавок недоступны.");
                    }

                    // Set again on each pass, so the flag stays up for as long as the counter
                    // stays occupied.
                    IsWaitingForSpace = true;
                    await Task.Yield();
                    cancellationToken.ThrowIfCancellationRequested();
                    float now = Time.time;
                    // Example: if Time.time moves from 3.00 to 3.02, patience is spent for 0.02 s
                    // at WaitPatiencePerSecond. Max keeps the step from going negative.
                    float deltaTime = Mathf.Max(0.0f, now - previousTime);
                    previousTime = now;
                    guest.SpendPatienceOverTime(GuestVisitNeeds.WaitPatiencePerSecond, deltaTime);

                    // Running out of patience ends the wait as Rejected, and PlaceOffering is
                    // never called.
                    if (!guest.Needs.HasPatience)
                    {
                        return InteractionResult.Rejected(
                            "У гостя закончилось терпение у прилавка.");
                    }
                }

                IsWaitingForSpace = false;
                cancellationToken.ThrowIfCancellationRequested();

                // Everything is checked again after the wait, because the guest, this component or
                // the counter may have changed during the yields.
                if (!guest.IsAvailable
                    || !isActiveAndEnabled
                    || _reception == null
                    || !_reception.isActiveAndEnabled)
                {
                    return InteractionResult.Unavailable(
                        "Гость или прилавок недоступны.");
                }

                // The box is created at the counter position before TryPlace. If placing fails,
                // the finally block destroys it.
                offering = Instantiate(
                    _offeringPrefab,
                    _reception.transform.position,
                    Quaternion.identity);

                if (!_reception.TryPlace(offering))
                {
                    return InteractionResult.Failed(
                        "Не удалось поставить коробку.");
                }

                // Marked before PlaceOffering, so the finally block keeps the box even if the
                // guest call throws.
                placed = true;
                guest.PlaceOffering();
                Debug.Log("[Guest] Оставил подношение и идёт дальше.", guest.Character);

                return InteractionResult.Success();
            }
            finally
            {
                IsWaitingForSpace = false;

                if (!placed && offering != null)
                    Destroy(offering.gameObject);
            }
        }
    }
}
