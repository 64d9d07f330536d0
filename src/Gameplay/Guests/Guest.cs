/*
 * Wraps a character's body, NavMesh agent and shared GuestState as an interactor, and tracks the
 * guest's money, poke count and one-time payment flags. Seated and offering flags live in
 * GuestState, and patience lives in GuestVisitNeeds. Sitting turns off the agent, character and
 * collider and snaps the body to the seat. Standing samples the NavMesh near a target point and
 * rolls back if the agent cannot land on it. Money leaves through a one-time voluntary donation, a
 * one-time sermon payment that respects a reserve, and per-poke forced donations.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Candles;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Guests.Activities;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;
using UnityEngine.AI;

namespace _Project.Develop.Runtime.Gameplay.Guests
{
    public class Guest : IInteractor
    {
        /// <summary>
        /// Forced donations are taken only on these poke counts. The 8th poke takes
        /// FirstForcedDonation (1 coin) and the 58th takes the caller's finalDonation. Every other
        /// poke takes nothing but still costs patience.
        /// </summary>
        private const int FirstDonationPoke = 8;
        private const int FirstForcedDonation = 1;
        private const int FinalDonationPoke = 58;
        private readonly CharacterController _bodyCollider;
        private readonly NavMeshAgent _agent;
        private readonly GuestState _state;
        public Character Character { get; }

        public bool IsDestroyed => Character == null || Character.IsDestroyed;
        /// <summary>
        /// Most actions below bail out when this is false, so a guest whose GameObject is inactive
        /// in the hierarchy can't sit, pay or interact.
        /// </summary>
        public bool IsAvailable => !IsDestroyed && Character.gameObject.activeInHierarchy;
        public bool IsSeated => _state.IsSeated;
        public bool HasOffering => _state.HasOffering;
        public bool WantsToLeaveAfterPokes { get; private set; }
        public GuestVisitNeeds Needs { get; }
        public Vector3 Position => Character.Position;
        public Transform BodyTransform => Character.BodyTransform;
        /// <summary>
        /// The default of 10 is always overwritten by the constructor with the clamped money
        /// argument.
        /// </summary>
        public int Money { get; private set; } = 10;
        /// <summary>
        /// Set by the first ResolveVoluntaryDonation call even when that call gave 0, so the guest
        /// gets only one chance.
        /// </summary>
        private bool _voluntaryDonationResolved;
        private int _pokeCount;
        private readonly int _sermonPayment;
        private readonly int _donationReserve;
        private readonly Vector3 _seatedOffset;
        private bool _sermonPaid;

        /// <summary>
        /// Negative money, sermon payment and reserve are clamped to 0. When needs is null, default
        /// needs are built from state.HasOffering with no optional needs. It throws if the
        /// character, state, CharacterController or NavMeshAgent is missing.
        /// </summary>
        public Guest(Character character, GuestState state, GuestVisitNeeds needs = null, int money = 10,
            int sermonPayment = 0, int donationReserve = 0, Vector3 seatedOffset = default)
        {
            if (character == null)
                throw new ArgumentNullException(nameof(character));

            _state = state ?? throw new ArgumentNullException(nameof(state));
            Needs = needs ?? new GuestVisitNeeds(state.HasOffering, null);
            Money = Mathf.Max(0, money);
            _sermonPayment = Mathf.Max(0, sermonPayment);
            _donationReserve = Mathf.Max(0, donationReserve);
            _seatedOffset = seatedOffset;

            _bodyCollider = character.GetComponent<CharacterController>();
            if (_bodyCollider == null)
                throw new InvalidOperationException("У Character отсутствует CharacterController.");

            Character = character;
            _agent = character.GetComponent<NavMeshAgent>();

            if (_agent == null)
                throw new InvalidOperationException("У гостя отсутствует NavMeshAgent.");
        }

        /// <summary>
        /// Clears move and rotate input. It halts the agent and drops its path only when the agent
        /// is enabled and on a NavMesh, because Unity accepts those calls only then.
        /// </summary>
        public void Stop()
        {
            if (IsDestroyed)
                return;

            Character.SetMoveDirection(Vector3.zero);
            Character.SetRotateDirection(Vector3.zero);

            if (_agent.isActiveAndEnabled && _agent.isOnNavMesh)
            {
                _agent.isStopped = true;
                _agent.ResetPath();
            }
        }
        
        public void PlaceOffering() => _state.MarkOfferingPlaced();

        /// <summary>
        /// The drain equals rate × elapsed × the scene's candle multiplier. For example, 3 per
        /// second over 0.5 s with a multiplier of 2 drains 3. A non-positive rate or elapsed time
        /// drains nothing.
        /// </summary>
        public void SpendPatienceOverTime(float ratePerSecond, float elapsed)
        {
            if (ratePerSecond <= 0f || elapsed <= 0.0f)
                return;

            float drainMultiplier = Candle.GetPatienceDrainMultiplier(Character.gameObject.scene);
            Needs.SpendPatience(ratePerSecond * elapsed * drainMultiplier);
        }

        /// <summary>
        /// The amount is clamped to [0, Money]: asking for 15 with Money 10 gives 10 and leaves 0.
        /// It returns 0 once the chance is used or after the guest decided to leave from pokes.
        /// </summary>
        public int ResolveVoluntaryDonation(int requestedAmount)
        {
            if (_voluntaryDonationResolved || WantsToLeaveAfterPokes)
                return 0;

            _voluntaryDonationResolved = true;
            int amount = Mathf.Clamp(requestedAmount, 0, Money);
            Money -= amount;
            return amount;
        }

        /// <summary>
        /// Pays min(sermonPayment, Money − reserve): with Money 10, reserve 4 and payment 8, it
        /// pays 6. If credit rejects the amount, nothing is deducted and _sermonPaid stays false,
        /// so a later call can try again.
        /// </summary>
        public int PayForSermon(Func<int, bool> credit)
        {
            if (_sermonPaid || !IsAvailable)
                return 0;

            int amount = Mathf.Min(_sermonPayment, Mathf.Max(0, Money - _donationReserve));
            if (amount <= 0 || !credit(amount))
                return 0;

            Money -= amount;
            _sermonPaid = true;
            return amount;
        }

        /// <summary>
        /// Each accepted poke raises the count, spends patiencePenalty and may take a donation. It
        /// returns true even when amount is 0, and false only when the poke is refused. After the
        /// 58th poke, or once patience reaches 0, WantsToLeaveAfterPokes blocks further pokes and
        /// the voluntary donation.
        /// </summary>
        public bool TryResolveForcedDonation(float patiencePenalty, int finalDonation, out int amount)
        {
            amount = 0;
            if (WantsToLeaveAfterPokes || !Needs.HasPatience)
                return false;

            _pokeCount++;
            Needs.SpendPatience(patiencePenalty);
            int requested = _pokeCount switch
            {
                FirstDonationPoke => FirstForcedDonation,
                FinalDonationPoke => finalDonation,
                _ => 0
            };

            amount = Mathf.Clamp(requested, 0, Money);
            Money -= amount;
            WantsToLeaveAfterPokes = _pokeCount >= FinalDonationPoke || !Needs.HasPatience;
            return true;
        }

        /// <summary>
        /// Stop runs while the agent is still enabled, then the agent, Character and collider are
        /// disabled so nothing moves the body off the seat. The offset is in the seat's local
        /// space: (0,0,0.2) on a seat turned 90° around Y lands 0.2 along world +X.
        /// </summary>
        public bool TrySit(Transform seatPose)
        {
            if (seatPose == null || !IsAvailable || IsSeated || !Character.enabled)
                return false;

            Stop();
            _agent.enabled = false;
            Character.enabled = false;
            _bodyCollider.enabled = false;
            Vector3 seatedPosition = seatPose.position + seatPose.rotation * _seatedOffset;
            BodyTransform.SetPositionAndRotation(seatedPosition, seatPose.rotation);
            _state.MarkSeated();
            return true;
        }

        /// <summary>
        /// Looks for a NavMesh point within 0.5 units that matches the agent's type and area mask.
        /// The body moves there before the agent is re-enabled so the agent can snap onto it. If
        /// the agent still isn't on the mesh, the seat pose is restored and the guest stays seated.
        /// </summary>
        public bool TryStandUp(Vector3 position, Quaternion rotation)
        {
            if (!IsAvailable || !IsSeated)
                return false;

            NavMeshQueryFilter filter = new() { agentTypeID = _agent.agentTypeID, areaMask = _agent.areaMask };
            if (!NavMesh.SamplePosition(position, out NavMeshHit hit, 0.5f, filter))
                return false;

            Vector3 seatPosition = BodyTransform.position;
            Quaternion seatRotation = BodyTransform.rotation;
            BodyTransform.SetPositionAndRotation(hit.position, rotation);
            _agent.enabled = true;
            if (!_agent.isOnNavMesh)
            {
                _agent.enabled = false;
                BodyTransform.SetPositionAndRotation(seatPosition, seatRotation);
                return false;
            }

            // Syncs the agent's simulated position with the moved body and leaves it stopped
            // before the collider and Character take over again.
            _agent.nextPosition = hit.position;
            _agent.isStopped = true;
            _bodyCollider.enabled = true;
            Character.enabled = true;
            _state.MarkStanding();
            return true;
        }
        
        /// <summary>
        /// Throws if cancellation was already requested. A null target, a destroyed Unity target or
        /// an unavailable guest gives an Unavailable result instead of calling InteractAsync.
        /// </summary>
        public Task<InteractionResult> TryActionAsync(IInteractable target, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return IsAvailable && target != null && (target is not UnityEngine.Object unityObject || unityObject != null)
                ? target.InteractAsync(this, cancellationToken)
                : Task.FromResult(InteractionResult.Unavailable("Гость или объект недоступен."));
        }
    }
}
