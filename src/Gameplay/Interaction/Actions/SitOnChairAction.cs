/*
 * Lets a guest sit on a chair and wait for a sermon. ExecuteAsync seats the guest and polls each
 * frame until a sermon completes, the guest wants to leave after pokes, or patience runs out; it
 * then stands them up at the stand pose. A sermon runner claims a waiting chair with
 * TryBeginSermon, passing a session object, and only that same object can complete or cancel it.
 * Patience drains only while no session holds the chair, and the finally block clears occupant and
 * session state however the wait ends.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    public class SitOnChairAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField] private Transform _seatPose;
        [SerializeField] private Transform _standPose;

        private Guest _occupant;
        private object _sermonSession;
        private bool _sermonCompleted;

        /// <summary>
        /// The chair counts as free once the seated guest is destroyed, even before ExecuteAsync
        /// clears the occupant.
        /// </summary>
        public bool IsOccupied => _occupant != null && !_occupant.IsDestroyed;

        /// <summary>
        /// A chair is claimable only while its guest is actually seated, no session holds it and no
        /// sermon has finished for this sitting.
        /// </summary>
        public bool IsWaitingForSermon => isActiveAndEnabled
                                          && IsOccupied
                                          && _occupant.IsAvailable
                                          && _occupant.IsSeated
                                          && _sermonSession == null
                                          && !_sermonCompleted;

        /// <summary>
        /// Returns false for a null session or a chair that isn't waiting. On success, the session
        /// object becomes the key that CompleteSermon and CancelSermon check.
        /// </summary>
        public bool TryBeginSermon(object session)
        {
            if (session == null || !IsWaitingForSermon)
                return false;

            _sermonSession = session;
            return true;
        }

        /// <summary>
        /// Calls from any other session are ignored. Setting the completed flag ends the wait loop
        /// in ExecuteAsync; when church development is enabled, the guest is also charged and the
        /// reward is shown.
        /// </summary>
        public void CompleteSermon(object session)
        {
            if (_sermonSession != session)
                return;

            _sermonCompleted = true;
            var development = Development.ChurchDevelopment.Current;
            if (development != null && development.Enabled)
            {
                int reward = _occupant.PayForSermon(development.CreditSermon);
                if (reward > 0)
                {
                    var go = new GameObject("Sermon reward");
                    go.transform.position = _occupant.Position + Vector3.up * 1.6f;
                    // Moves the popup 0.1 above the top of the first enabled sprite. If no sprite
                    // is enabled, it stays 1.6 above the guest position.
                    foreach (var renderer in _occupant.Character.GetComponentsInChildren<SpriteRenderer>())
                    {
                        if (!renderer.enabled)
                            continue;

                        Bounds bounds = renderer.bounds;
                        go.transform.position = new Vector3(bounds.center.x, bounds.max.y + 0.1f, bounds.center.z);
                        break;
                    }

                    go.AddComponent<PneumaticMail.FloatingOrderReward>().Initialize(
                        Camera.main,
                        reward);
                }
            }

            _sermonSession = null;
        }

        public void CancelSermon(object session)
        {
            if (_sermonSession == session)
                _sermonSession = null;
        }

        public async Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            IInteractor interactor = context.Interactor;
            if (interactor is not Guest guest)
                return InteractionResult.Rejected("Сесть может только гость.");

            if (_seatPose == null || _standPose == null)
                return InteractionResult.Failed("На стуле не назначены Seat Pose или Stand Pose.");

            if (IsOccupied)
                return InteractionResult.Rejected("Стул занят.");

            if (!guest.TrySit(_seatPose))
                return InteractionResult.Failed("Гость не смог сесть.");

            Vector3 standPosition = _standPose.position;
            Quaternion standRotation = _standPose.rotation;

            _occupant = guest;
            _sermonSession = null;
            _sermonCompleted = false;
            float previousTime = Time.time;
            bool timedOut = false;

            Debug.Log("[Guest] Сел и ждёт проповедь.", guest.Character);

            try
            {
                while (!_sermonCompleted && !guest.WantsToLeaveAfterPokes)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!guest.IsAvailable || !isActiveAndEnabled)
                        return InteractionResult.Unavailable("Гость или стул недоступны.");

                    float currentTime = Time.time;
                    // Clamped at zero so patience is never refilled by a negative step. The first
                    // step is measured from the moment the guest sat.
                    float deltaTime = Mathf.Max(0f, currentTime - previousTime);
                    previousTime = currentTime;

                    // Patience drains at the wait rate times the frame's elapsed time, but only
                    // while no sermon is running.
                    if (_sermonSession == null)
                    {
                        guest.SpendPatienceOverTime(GuestVisitNeeds.WaitPatiencePerSecond, deltaTime);
                        if (!guest.Needs.HasPatience)
                        {
                            timedOut = true;
                            break;
                        }
                    }

                    await Task.Yield();
                }

                // Standing up can fail on a given frame, so it is retried every frame until it
                // succeeds or the guest becomes unavailable.
                while (guest.IsSeated)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!guest.IsAvailable)
                        return InteractionResult.Unavailable("Гость недоступен.");

                    if (guest.TryStandUp(standPosition, standRotation))
                        break;

                    await Task.Yield();
                }

                // Checked before the timeout, so the poke reason wins if both apply.
                if (guest.WantsToLeaveAfterPokes)
                    return InteractionResult.Rejected("Гость обиделся и уходит после тычков.");

                if (timedOut)
                {
                    Debug.Log("[Guest] Не дождался проповеди и уходит.", guest.Character);
                    return InteractionResult.Rejected("Гость не дождался проповеди.");
                }

                Debug.Log("[Guest] Прослушал проповедь.", guest.Character);
                return InteractionResult.Success();
            }
            finally
            {
                // Also runs on cancellation, exceptions and early returns. A guest still seated is
                // stood up and the chair is freed for the next guest.
                if (guest.IsAvailable && guest.IsSeated)
                    guest.TryStandUp(standPosition, standRotation);

                _occupant = null;
                _sermonSession = null;
                _sermonCompleted = false;
            }
        }
    }
}
