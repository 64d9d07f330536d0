/*
 * Drives one guest through a visit as a per-tick state machine on two axes: the visit part
 * (activity, donation, exit) and the phase, which is what the guest is doing right now. Each
 * UpdateLogic tick first checks availability, pokes and patience, then dispatches on the phase.
 * SetDestination, StartMovement and OnArrived walk the guest through a point's approach transforms
 * with a NavMeshMoveToPointController. StartInteraction then either stays for a duration or runs a
 * GuestInteractController. At most one child controller is held in _activeController, and
 * ClearActiveController tears it down before a new one is stored. Failures funnel into Recover,
 * which retries, moves on to the exit, or ends the visit.
 */
using System;
using System.Collections.Generic;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.Gameplay.Guests.Activities;
using _Project.Develop.Runtime.Gameplay.Guests.Routing;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Utilities.Controllers;
using UnityEngine;
using UnityEngine.AI;

namespace _Project.Develop.Runtime.Gameplay.Guests.Controllers
{
    /// <summary>
    /// Completed is raised when the guest reaches the exit point. Failed is raised with a message
    /// when the guest or route becomes unusable, or when the exit stays unreachable after repeated
    /// retries.
    /// </summary>
    public class AIGuestController : Controller
    {
        private readonly Guest _guest;
        private readonly GuestRoute _route;
        private readonly GuestActivitySelector _selector;
        /// <summary>
        /// Comes from the guest's needs. An empty list in expansion mode makes the guest wander
        /// rather than leave.
        /// </summary>
        private readonly IReadOnlyList<GuestActivityPreference> _preferences;
        private readonly float _retryDelay;
        private readonly float _decisionInterval;
        private readonly float _arrivalDistance;
        private readonly float _stuckTimeout;
        private readonly GuestActivityRegistry _activities;
        /// <summary>
        /// While the guest carries an offering, this single Offering entry with weight 1 replaces
        /// the guest's own preferences in selection.
        /// </summary>
        private static readonly GuestActivityPreference[] OfferingPreferences =
        {
            new(GuestActivityType.Offering, 1f)
        };
        /// <summary>
        /// The limit for one counter that both the activity part and the exit part increment.
        /// </summary>
        private const int MaxActivityFailures = 3;
        /// <summary>
        /// Patience must be strictly above this for a donation of 1. At exactly 20 the amount is 0.
        /// </summary>
        private const float MinimumDonationPatience = 20f;

        /// <summary>
        /// Set only while the guest holds a place in a donation queue; LeaveDonationQueue clears
        /// it.
        /// </summary>
        private DonationQueue _donationQueue;

        /// <summary>
        /// The point the guest occupies and holds reserved, or null. It is released when the guest
        /// walks elsewhere or the controller is disabled.
        /// </summary>
        private GuestPoint _currentPoint;
        /// <summary>
        /// The point the guest is heading to, reserved by the selector or the donation queue before
        /// SetDestination is called.
        /// </summary>
        private GuestPoint _destinationPoint;
        private GuestActivity _activity;
        private Controller _activeController;

        private Phase _phase;
        private VisitPart _part;
        /// <summary>
        /// Index into the destination's ApproachPoints. When it equals their count, the guest is
        /// walking to the point's own transform.
        /// </summary>
        private int _approachIndex;
        /// <summary>
        /// Reset only after a non-donation activity completes, so failures carry over from the
        /// activity part into the exit part.
        /// </summary>
        private int _activityFailures;
        /// <summary>
        /// Countdown that throttles activity choice and exit retries. It is clamped at zero each
        /// tick.
        /// </summary>
        private float _decisionTimer;
        /// <summary>
        /// True when no activity could be reserved. It makes ChoosingActivity drain patience at the
        /// waiting rate.
        /// </summary>
        private bool _waitingForActivity;
        private float _stayTime;
        private readonly GuestVisitNeeds _needs;

        public event Action Completed;
        public event Action<string> Failed;
        public event Action<int> VoluntaryDonationReceived;

        /// <summary>
        /// retryDelay reaches the selector unclamped, while this class keeps a copy of at least
        /// 0.1s. A decisionInterval of 0 becomes 0.1s.
        /// </summary>
        public AIGuestController(Guest guest, GuestRoute route, GuestActivityRegistry activities, float retryDelay, float decisionInterval,
            float arrivalDistance = 0.15f, float stuckTimeout = 3f)
        {
            _guest = guest ?? throw new ArgumentNullException(nameof(guest));
            if (route == null) throw new ArgumentNullException(nameof(route));
            _route = route;
            _needs = guest.Needs;
            _activities = activities;
            _preferences = _needs.Preferences;
            _selector = new GuestActivitySelector(activities, guest, retryDelay);
            _retryDelay = Mathf.Max(0.1f, retryDelay);
            _decisionInterval = Mathf.Max(0.1f, decisionInterval);
            _arrivalDistance = arrivalDistance;
            _stuckTimeout = stuckTimeout;
        }

        /// <summary>
        /// Re-enabling after the visit completed just disables again. Otherwise the guest restarts
        /// choosing, and _activityFailures and the needs are kept.
        /// </summary>
        protected override void OnEnable()
        {
            if (_phase == Phase.Completed)
            {
                Disable();
                return;
            }

            // The spawn point becomes the current point only if this guest holds its reservation,
            // so it is released once the guest walks away.
            _currentPoint = _route.SpawnPoint.IsReservedBy(_guest) ? _route.SpawnPoint : null;
            BeginChoosing();
        }

        /// <summary>
        /// The order of checks matters. Availability, pokes, donation-queue health and patience all
        /// run before the phase dispatch, and each early return skips the dispatch for this tick.
        /// </summary>
        protected override void UpdateLogic(float deltaTime)
        {
            if (!_guest.IsAvailable || _route == null || !_route.isActiveAndEnabled)
            {
                Fail("Гость или маршрут недоступны.");
                return;
            }

            // A seated guest is not sent away after pokes until it is no longer seated.
            if (_guest.WantsToLeaveAfterPokes && _part != VisitPart.Exit && !_guest.IsSeated)
            {
                ClearActiveController();

                if (_destinationPoint != null)
                    _destinationPoint.Release(_guest);

                _destinationPoint = null;
                LeaveUnsatisfied("Гость обиделся и уходит после тычков.");
                return;
            }

            // While donating, losing the queue or the donation activity ends the donation through
            // Recover, which sends the guest to the exit.
            if (_part == VisitPart.Donation && (_donationQueue == null || !_donationQueue.isActiveAndEnabled || _activity == null || !_activity.IsUsable))
            {
                Recover("Очередь пожертвований стала недоступна.");
                return;
            }

            // Patience drains during the activity part in every phase except Interacting. Only
            // waiting-while-choosing, moving and wandering cost anything; Staying and
            // StartingMovement fall into the zero branch.
            if (_part == VisitPart.Activity && _phase != Phase.Interacting)
            {
                _guest.SpendPatienceOverTime(_phase switch
                {
                    Phase.ChoosingActivity when _waitingForActivity => GuestVisitNeeds.WaitPatiencePerSecond,
                    Phase.Moving => GuestVisitNeeds.TravelPatiencePerSecond,
                    Phase.Wandering => GuestVisitNeeds.WaitPatiencePerSecond,
                    _ => 0f
                }, deltaTime);

                if (!_needs.HasPatience)
                {
                    ClearActiveController();

                    if (_destinationPoint != null)
                        _destinationPoint.Release(_guest);

                    _destinationPoint = null;
                    LeaveUnsatisfied("У гостя закончилось терпение.");
                    return;
                }
            }

            // A guest that is queueing or walking to donate loses 3 patience per second. The slot it
            // was walking to is released before it leaves, so the next guest in the queue can take it.
            if (_part == VisitPart.Donation && (_phase == Phase.WaitingInDonationQueue || _phase == Phase.Moving))
            {
                _guest.SpendPatienceOverTime(GuestVisitNeeds.WaitPatiencePerSecond, deltaTime);

                if (!_needs.HasPatience)
                {
                    ClearActiveController();

                    if (_destinationPoint != null)
                        _destinationPoint.Release(_guest);

                    _destinationPoint = null;
                    LeaveUnsatisfied("Не дождался пожертвования.");
                    return;
                }
            }

            // The decision timer is decremented once per tick before any phase logic reads it.
            _decisionTimer = Mathf.Max(0f, _decisionTimer - deltaTime);
            // Usability is only checked once an activity is committed. The choosing and wandering
            // phases have no activity yet.
            if (_part == VisitPart.Activity && _phase != Phase.ChoosingActivity && _phase != Phase.Wandering &&
                (_activity == null || !_activity.IsUsable))
            {
                Recover("Выбранное занятие стало недоступно.");
                return;
            }

            switch (_phase)
            {
                case Phase.WaitingForPoint:
                    TryStartMovement();
                    break;
                case Phase.ChoosingActivity:
                    TryChooseActivity();
                    break;
                case Phase.Wandering:
                    // Wandering still retries selection. If a choice succeeded, the phase changed
                    // and the wander controller was cleared, so it must not be updated.
                    TryChooseActivity();
                    if (_phase == Phase.Wandering)
                        _activeController?.Update(deltaTime);
                    break;
                case Phase.Moving:
                case Phase.Interacting:
                    // Relies on StartMovement or StartInteraction having stored the child
                    // controller that drives these phases.
                    _activeController.Update(deltaTime);
                    break;
                case Phase.StartingInteraction:
                    StartInteraction();
                    break;
                case Phase.StartingMovement:
                    StartMovement();
                    break;
                case Phase.Staying:
                    // Counts down the activity's StayDuration. For example, 5s at 60 ticks per
                    // second completes after about 300 ticks.
                    _stayTime -= deltaTime;
                    if (_stayTime <= 0f) CompleteActivity();
                    break;
                case Phase.WaitingInDonationQueue:
                    AdvanceDonationQueue();
                    break;
                case Phase.Completed:
                    break;
            }
        }

        /// <summary>
        /// For outside callers that demand a donation. amount stays 0 and false is returned when
        /// the controller is disabled, the guest is unavailable, or the guest is already exiting.
        /// </summary>
        public bool TryDemandDonation(float patiencePenalty, int finalDonation, out int amount)
        {
            amount = 0;
            return IsEnabled && _guest.IsAvailable && _part != VisitPart.Exit &&
                   _guest.TryResolveForcedDonation(patiencePenalty, finalDonation, out amount);
        }

        /// <summary>
        /// Gives up the queue place, the child controller and both reserved points, so other guests
        /// can take them.
        /// </summary>
        protected override void OnDisable()
        {
            LeaveDonationQueue();
            ClearActiveController();
            if (_destinationPoint != null) _destinationPoint.Release(_guest);
            if (_currentPoint != null) _currentPoint.Release(_guest);
            _destinationPoint = null;
            _currentPoint = null;
        }

        /// <summary>
        /// Acts only in the exit part once the retry timer has run out, and waits while the guest
        /// is seated.
        /// </summary>
        private void TryStartMovement()
        {
            if (_decisionTimer > 0f || _part != VisitPart.Exit) return;
            if (_guest.IsSeated) return;

            var exit = _route.ExitPoint;
            if (exit == null || !exit.isActiveAndEnabled)
            {
                Fail("Точка выхода не назначена или отключена.");
                return;
            }

            SetDestination(exit);
        }

        private void BeginChoosing()
        {
            _activity = null;
            _part = VisitPart.Activity;
            _phase = Phase.ChoosingActivity;
            _waitingForActivity = false;
            _decisionTimer = 0f;
        }

        /// <summary>
        /// The timer is reset before the attempt, so a failed attempt waits a full decision
        /// interval before the next one.
        /// </summary>
        private void TryChooseActivity()
        {
            if (_decisionTimer > 0f || _guest.IsSeated) return;
            _decisionTimer = _decisionInterval;

            if (_needs.AllSatisfied)
            {
                // With no preferences, no donation activity and expansion enabled, the guest
                // wanders instead of leaving.
                if (_preferences.Count == 0 && !HasDonationActivity() && IsExpansion)
                {
                    _waitingForActivity = true;
                    TryWander();
                    return;
                }
                ClearActiveController();
                ChooseDonationOrExit();
                return;
            }

            var preferences = _guest.HasOffering ? OfferingPreferences : _preferences;

            // On success the selector has reserved the activity, and the guest heads to the
            // activity's point.
            if (_selector.TrySelectAndReserve(preferences, _needs.Completed, out var selected))
            {
                _waitingForActivity = false;
                ClearActiveController();
                _activity = selected;
                Debug.Log($"[Guest] Выбрана потребность {selected.Type}: {selected.name}", _guest.Character);
                SetDestination(selected.Point);
                return;
            }

            // Nothing could be reserved. The guest waits, draining patience, and in expansion mode
            // walks to a random wander point meanwhile.
            _waitingForActivity = true;
            if (IsExpansion) TryWander();
        }

        private bool IsExpansion => ChurchDevelopment.Current != null && ChurchDevelopment.Current.Enabled;

        /// <summary>
        /// Checks only whether any donation activity is registered, by returning on the first one
        /// yielded. It does not check whether that activity is usable.
        /// </summary>
        private bool HasDonationActivity()
        {
            foreach (var _ in _activities.GetActivities(GuestActivityType.Donation))
                return true;
            return false;
        }

        /// <summary>
        /// Does nothing if already wandering or if no wander points exist. The integer Random.Range
        /// excludes its upper bound, so every index is valid.
        /// </summary>
        private void TryWander()
        {
            if (_phase == Phase.Wandering || _route.WanderPoints.Length == 0)
                return;

            var point = _route.WanderPoints[UnityEngine.Random.Range(0, _route.WanderPoints.Length)];
            // A null entry leaves the phase unchanged, and the next attempt waits for the decision
            // timer.
            if (point == null) return;

            // The guest is walking away from its current point, so the point is freed for others.
            if (_currentPoint != null)
            {
                _currentPoint.Release(_guest);
                _currentPoint = null;
            }

            var controller = new NavMeshMoveToPointController(_guest.Character, point, _arrivalDistance,
                _stuckTimeout);
            controller.Arrived += EndWander;
            controller.MovementFailed += EndWander;
            _activeController = controller;
            _phase = Phase.Wandering;
            controller.Enable();
        }

        /// <summary>
        /// Handles both arrival and movement failure. The next choice is delayed by the retry
        /// delay.
        /// </summary>
        private void EndWander()
        {
            ClearActiveController();
            _phase = Phase.ChoosingActivity;
            _waitingForActivity = true;
            _decisionTimer = _retryDelay;
        }

        /// <summary>
        /// Donates only when GetDonationAmount is above 0 and the guest has money. Otherwise the
        /// guest wanders, if it has no preferences in expansion mode, or exits.
        /// </summary>
        private void ChooseDonationOrExit()
        {
            if (GetDonationAmount() == 0 || _guest.Money <= 0)
            {
                if (IsExpansion && _preferences.Count == 0 && _guest.Money > 0 && _needs.HasPatience)
                {
                    _part = VisitPart.Activity;
                    _phase = Phase.ChoosingActivity;
                    _waitingForActivity = true;
                    TryWander();
                    return;
                }

                BeginExit();
                return;
            }

            // Joins the first donation activity whose queue accepts the guest. Activities without
            // a DonationQueue are skipped.
            foreach (var activity in _activities.GetActivities(GuestActivityType.Donation))
            {
                var queue = activity.GetComponent<DonationQueue>();
                if (queue == null || !queue.TryJoin(_guest)) continue;

                _activity = activity;
                _donationQueue = queue;
                _part = VisitPart.Donation;
                _phase = Phase.WaitingInDonationQueue;
                _waitingForActivity = false;
                if (_currentPoint != null) _currentPoint.Release(_guest);
                _currentPoint = null;
                // Called at once so the guest starts toward its queue slot in the same tick.
                AdvanceDonationQueue();
                return;
            }

            // No queue accepted the guest. A guest with no preferences in expansion mode wanders
            // instead of exiting.
            if (IsExpansion && _preferences.Count == 0)
            {
                _part = VisitPart.Activity;
                _phase = Phase.ChoosingActivity;
                _waitingForActivity = true;
                TryWander();
                return;
            }

            BeginExit();
        }

        /// <summary>
        /// Runs each tick while waiting in the queue. If the target slot is the current point the
        /// guest stays; if another guest holds it, the reservation fails and the call retries next
        /// tick.
        /// </summary>
        private void AdvanceDonationQueue()
        {
            var target = _donationQueue.GetTarget(_guest, _activity.Point);
            if (target == null || !target.isActiveAndEnabled)
            {
                Recover("Место в очереди пожертвований недоступно.");
                return;
            }

            if (target == _currentPoint || !target.TryReserve(_guest)) return;
            SetDestination(target);
        }

        private void LeaveDonationQueue()
        {
            if (_donationQueue != null)
                _donationQueue.Leave(_guest);
            _donationQueue = null;
        }

        /// <summary>
        /// Tiers by patience. For example 85 gives 4, 60 gives 2, 30 gives 1, and 20 gives 0.
        /// </summary>
        private int GetDonationAmount()
        {
            var patience = _needs.Patience;
            if (patience >= 80f) return 4;
            if (patience >= 50f) return 2;
            return patience > MinimumDonationPatience ? 1 : 0;
        }

        /// <summary>
        /// Clears the activity and resets the timer, so TryStartMovement heads for the exit on the
        /// next tick.
        /// </summary>
        private void BeginExit()
        {
            LeaveDonationQueue();
            _activity = null;
            _part = VisitPart.Exit;
            _phase = Phase.WaitingForPoint;
            _decisionTimer = 0f;
            Debug.Log("[Guest] Занятия завершены или недоступны. Идёт к выходу.", _guest.Character);
        }

        /// <summary>
        /// Only records the destination and switches phase. The movement controller is created by
        /// StartMovement on the next tick.
        /// </summary>
        private void SetDestination(GuestPoint point)
        {
            _destinationPoint = point;
            _approachIndex = 0;

            // The current point is kept if it is also the destination, so a guest never frees the
            // slot it is about to use.
            if (_currentPoint != null && _currentPoint != point)
            {
                _currentPoint.Release(_guest);
                _currentPoint = null;
            }

            _phase = Phase.StartingMovement;
        }

        /// <summary>
        /// Visits the approach points in order, then the point itself. With 2 approach points,
        /// indices 0 and 1 are approach legs and index 2 uses the point's transform.
        /// </summary>
        private void StartMovement()
        {
            if (_destinationPoint == null)
            {
                Recover("Точка назначения исчезла.");
                return;
            }

            Transform approach = _approachIndex < _destinationPoint.ApproachPoints.Length
                ? _destinationPoint.ApproachPoints[_approachIndex]
                : _destinationPoint.transform;

            if (approach == null)
            {
                Recover("В пути подхода не назначена точка.");
                return;
            }

            var controller = new NavMeshMoveToPointController(_guest.Character, approach, _arrivalDistance, _stuckTimeout);
            controller.Arrived += OnArrived;
            controller.MovementFailed += OnMovementFailed;
            _activeController = controller;
            _phase = Phase.Moving;
            controller.Enable();
        }

        private void OnArrived()
        {
            ClearActiveController();

            if (_destinationPoint == null)
            {
                Recover("Точка назначения исчезла.");
                return;
            }

            // Each finished approach leg advances the index and goes back through StartingMovement
            // for the next leg.
            if (_approachIndex < _destinationPoint.ApproachPoints.Length)
            {
                _approachIndex++;
                _phase = Phase.StartingMovement;
                return;
            }

            _currentPoint = _destinationPoint;
            _destinationPoint = null;
            // In the donation part, a queue slot other than the activity point means the guest is
            // still queueing. Reaching the activity point itself starts the donation interaction.
            _phase = _part == VisitPart.Donation && _currentPoint != _activity.Point ? Phase.WaitingInDonationQueue : Phase.StartingInteraction;
        }

        private void StartInteraction()
        {
            // Arriving at the exit ends the visit. Disable runs before Completed, so listeners see
            // a stopped controller.
            if (_part == VisitPart.Exit)
            {
                _phase = Phase.Completed;
                Disable();
                Completed?.Invoke();
                return;
            }

            if (_currentPoint == null)
            {
                Recover("Текущая точка исчезла.");
                return;
            }

            // A point with no interaction target is simply occupied for the activity's
            // StayDuration.
            if (!_currentPoint.HasInteraction)
            {
                _stayTime = _activity.StayDuration;
                _phase = Phase.Staying;
                return;
            }

            var controller = new GuestInteractController(_guest, _currentPoint.InteractionTarget);
            controller.Finished += OnInteractionFinished;
            _activeController = controller;
            _phase = Phase.Interacting;
            controller.Enable();
        }

        /// <summary>
        /// A rejected action makes the guest leave unsatisfied right away. Other failures go
        /// through Recover and count toward the retry limit.
        /// </summary>
        private void OnInteractionFinished(InteractionResult result)
        {
            ClearActiveController();

            if (!result.IsSuccess)
            {
                if (result.Status == InteractionStatus.Rejected)
                {
                    LeaveUnsatisfied(result.Message);
                    return;
                }

                Recover(result.Message);
                return;
            }

            CompleteActivity();
        }

        private void CompleteActivity()
        {
            if (_activity == null)
            {
                Recover("Точка интереса исчезла.");
                return;
            }

            // A donation pays the tier amount and sends the guest to the exit. BeginExit runs
            // before the event is raised.
            if (_activity.Type == GuestActivityType.Donation)
            {
                var donation = _guest.ResolveVoluntaryDonation(GetDonationAmount());
                BeginExit();
                if (donation > 0) VoluntaryDonationReceived?.Invoke(donation);
                return;
            }

            // Marks the need done and resets the failure count, then the guest picks its next
            // activity.
            _needs.Complete(_activity.Type);
            Debug.Log($"[Guest] Потребность {_activity.Type} выполнена.", _guest.Character);
            _activityFailures = 0;
            BeginChoosing();
        }

        private void OnMovementFailed()
        {
            Recover("Не удалось дойти до выбранной точки.");
        }

        /// <summary>
        /// In the donation part the guest exits. In the activity part it exits if all needs are
        /// met; otherwise it rejects the activity, counts a failure and retries, leaving
        /// unsatisfied on the third. In the exit part, the third failure raises Failed.
        /// </summary>
        private void Recover(string reason)
        {
            ClearActiveController();
            Debug.LogWarning($"[Guest] {reason}", _guest.Character);

            if (_destinationPoint != null)
                _destinationPoint.Release(_guest);
            _destinationPoint = null;
            if (_part == VisitPart.Donation)
            {
                BeginExit();
                return;
            }

            if (_part == VisitPart.Activity)
            {
                if (_needs.AllSatisfied)
                {
                    BeginExit();
                    return;
                }

                _selector.Reject(_activity);
                // A seated guest keeps its point; otherwise the failed activity's point is freed.
                if (_activity != null && _currentPoint == _activity.Point && !_guest.IsSeated)
                {
                    _currentPoint.Release(_guest);
                    _currentPoint = null;
                }

                _activityFailures++;
                if (_activityFailures >= MaxActivityFailures)
                {
                    LeaveUnsatisfied(reason);
                    return;
                }

                BeginChoosing();
                _decisionTimer = _retryDelay;
                return;
            }

            // The count continues from failures in the activity part. For example, two failed
            // activities plus one failed exit attempt reach the limit of 3.
            if (++_activityFailures >= MaxActivityFailures)
            {
                Fail("Не удалось вывести гостя: проверьте проход к выходу.");
                return;
            }

            _decisionTimer = _retryDelay;
            _phase = Phase.WaitingForPoint;
        }

        /// <summary>
        /// Nulls the field first, then unsubscribes every handler this class attaches, so the old
        /// controller's events no longer reach this class once it is disabled.
        /// </summary>
        private void ClearActiveController()
        {
            var controller = _activeController;
            _activeController = null;

            if (controller is NavMeshMoveToPointController movement)
            {
                movement.Arrived -= OnArrived;
                movement.MovementFailed -= OnMovementFailed;
                movement.Arrived -= EndWander;
                movement.MovementFailed -= EndWander;
            }
            else if (controller is GuestInteractController interaction)
            {
                interaction.Finished -= OnInteractionFinished;
            }

            controller?.Disable();
        }

        /// <summary>
        /// Disable runs the OnDisable cleanup before Failed is raised.
        /// </summary>
        private void Fail(string message)
        {
            Disable();
            Failed?.Invoke(message);
        }

        /// <summary>
        /// Records the reason on the needs, then heads to the exit instead of ending the visit on
        /// the spot.
        /// </summary>
        private void LeaveUnsatisfied(string reason)
        {
            _needs.MarkDissatisfied(reason);
            Debug.LogWarning($"[Guest] Уходит недовольным: {reason}", _guest.Character);
            BeginExit();
        }

        /// <summary>
        /// The current step within the visit part. StartingMovement and StartingInteraction each
        /// last one tick and hand off to the next step.
        /// </summary>
        private enum Phase
        {
            WaitingForPoint,
            ChoosingActivity,
            Moving,
            WaitingInDonationQueue,
            StartingInteraction,
            StartingMovement,
            Interacting,
            Staying,
            Completed,
            Wandering
        }

        private enum VisitPart
        {
            Activity,
            Donation,
            Exit
        }
    }
}
