/*
 * Lets the hero read a sermon at the reading point for every chair in the same scene that accepts
 * it. ExecuteAsync checks the hero and the distance, and enrols chairs with a fresh session
 * object. It then plays timed phrases until the duration ends, waits for the last phrase, plays a
 * closing phrase and completes the sermon on each listener. If the hero dies or leaves range, the
 * component is disabled, or the call is cancelled, the sermon ends early. The finally block stops
 * the voice, cancels the session on the chairs and clears the running flag. NeedsService asks for
 * service only while no sermon runs and some chair is waiting.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    /// <summary>
    /// Игрок читает проповедь у кафедры для всех ожидающих слушателей.
    /// Пока идёт проповедь, звучат фразы; после последней фразы проповедь
    /// завершается у всех слушателей.
    /// </summary>
    public class ReadSermonAction : MonoBehaviour, IInteractionAction, IServiceRequestSource
    {
        /// <summary>
        /// Length of the timed phrase part, in scaled seconds. ExecuteAsync clamps it to at least 1
        /// again.
        /// </summary>
        [SerializeField]
        [Min(1.0f)]
        private float _duration = 10.0f;

        /// <summary>
        /// Compared squared against the hero's body position; 2.5 gives a limit of 6.25.
        /// </summary>
        [Tooltip("Максимальное расстояние игрока от места чтения.")]
        [SerializeField]
        [Min(0.5f)]
        private float _maxDistance = 2.5f;

        [SerializeField]
        private UnityEvent _bookOpened = new();

        [SerializeField]
        private UnityEvent _bookClosed = new();

        /// <summary>
        /// Set from enrolment until the finally block. It blocks a second concurrent sermon and
        /// hides the service request.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Chair cache for HasWaitingListeners, refreshed at most every 0.5 s of unscaled time.
        /// </summary>
        private SitOnChairAction[] _chairs;
        private float _nextChairScan;
        public bool IsRunning => _isRunning;
        public bool NeedsService => isActiveAndEnabled
            && !_isRunning
            && HasWaitingListeners();

        /// <summary>
        /// Example: a call at unscaled time 10.0 rescans and sets the next scan to 10.5, and calls
        /// until then reuse the array. Destroyed chairs are skipped by the null check, and only
        /// chairs in this object's scene count.
        /// </summary>
        private bool HasWaitingListeners()
        {
            if (_chairs == null || Time.unscaledTime >= _nextChairScan)
            {
                _nextChairScan = Time.unscaledTime + 0.5f;
                _chairs = FindObjectsByType<SitOnChairAction>(
                    FindObjectsInactive.Exclude);
            }

            foreach (SitOnChairAction chair in _chairs)
            {
                if (chair != null
                    && chair.gameObject.scene == gameObject.scene
                    && chair.IsWaitingForSermon)
                {
                    return true;
                }
            }

            return false;
        }

        /// <inheritdoc />
        public async Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            IInteractor interactor = context.Interactor;

            // Only the Hero may read; other interactors are Rejected.
            if (interactor is not Hero.Hero hero)
            {
                return InteractionResult.Rejected(
                    "Читать проповедь может только игрок.");
            }

            if (_isRunning)
                return InteractionResult.Rejected("Проповедь уже идёт.");

            if (hero.Character == null || hero.LifeCycle.IsDead.Value)
            {
                return InteractionResult.Unavailable(
                    "Игрок недоступен.");
            }

            // The reading point is the target's interaction point and stays fixed for the whole
            // sermon. Distances are compared squared.
            Vector3 readingPosition = context.Target.InteractionPoint.position;
            float maxDistanceSquared = _maxDistance * _maxDistance;

            if ((hero.BodyTransform.position - readingPosition).sqrMagnitude
                > maxDistanceSquared)
            {
                return InteractionResult.Rejected(
                    "Подойдите к кафедре.");
            }

            // A new object for each run identifies this sermon to every chair, so the begin,
            // complete and cancel calls all refer to the same session.
            var session = new object();
            var listeners = new System.Collections.Generic.List<SitOnChairAction>();

            foreach (SitOnChairAction chair
                in FindObjectsByType<SitOnChairAction>(FindObjectsInactive.Exclude))
            {
                if (chair.gameObject.scene != gameObject.scene)
                    continue;

                // Only chairs whose TryBeginSermon accepts the session become listeners.
                if (chair.TryBeginSermon(session))
                    listeners.Add(chair);
            }

            // With no listener, no chair accepted the session, so there is nothing to undo.
            if (listeners.Count == 0)
            {
                return InteractionResult.Rejected(
                    "Пока никто не ждёт проповедь.");
            }

            // Set just before the try, so every exit below passes through the finally block that
            // clears it.
            _isRunning = true;

            AudioSource voice = ChurchAudio.CreateSermonSource(
                context.Target.InteractionPoint);

            try
            {
                _bookOpened.Invoke();
                Debug.Log(
                    $"[Sermon] Начало проповеди. Слушателей: {listeners.Count}.",
                    this);

                // Timing uses scaled Time.time, so a paused game stretches the sermon. Mathf.Max
                // keeps at least 1 s even if the field holds less.
                float finishAt = Time.time + Mathf.Max(1.0f, _duration);
                float nextPhrase = Time.time;

                while (Time.time < finishAt)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!isActiveAndEnabled
                        || hero.Character == null
                        || hero.LifeCycle.IsDead.Value)
                    {
                        return InteractionResult.Unavailable(
                            "Проповедь прервана.");
                    }

                    if ((hero.BodyTransform.position - readingPosition).sqrMagnitude
                        > maxDistanceSquared)
                    {
                        return InteractionResult.Rejected(
                            "Проповедь прервана: вы отошли от кафедры.");
                    }

                    // Example: if PlaySermonPhrase returns 2.0 at time 5.0, the next phrase is due
                    // between 7.12 and 7.32. No phrase starts while the time scale is zero or
                    // there is no voice.
                    if (voice != null
                        && Time.time >= nextPhrase
                        && Time.timeScale > 0.0f)
                    {
                        nextPhrase = Time.time
                            + ChurchAudio.PlaySermonPhrase(voice, false)
                            + Random.Range(0.12f, 0.32f);
                    }

                    // Yielding lets the game go on between checks. Each pass re-checks
                    // cancellation, the hero and the distance.
                    await Task.Yield();
                }

                // After the timed part, this waits for the current phrase to stop playing before
                // the closing phrase starts.
                while (voice != null && voice.isPlaying)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!isActiveAndEnabled
                        || hero.Character == null
                        || hero.LifeCycle.IsDead.Value
                        || (hero.BodyTransform.position - readingPosition).sqrMagnitude
                        > maxDistanceSquared)
                    {
                        return InteractionResult.Rejected(
                            "Проповедь прервана.");
                    }

                    await Task.Yield();
                }

                // The closing phrase, requested with true, is waited out for its returned length
                // under the same interruption checks.
                if (voice != null)
                {
                    float finalEnd = Time.time
                        + ChurchAudio.PlaySermonPhrase(voice, true);

                    while (Time.time < finalEnd)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (!isActiveAndEnabled
                            || hero.Character == null
                            || hero.LifeCycle.IsDead.Value
                            || (hero.BodyTransform.position
                                - readingPosition).sqrMagnitude
                            > maxDistanceSquared)
                        {
                            return InteractionResult.Rejected(
                                "Проповедь прервана.");
                        }

                        await Task.Yield();
                    }
                }

                // Listeners are completed only on this path. The finally block below still calls
                // CancelSermon with the same session on every listener, after completion as well
                // as after an early exit.
                foreach (SitOnChairAction chair in listeners)
                {
                    if (chair != null)
                        chair.CompleteSermon(session);
                }

                Debug.Log("[Sermon] Проповедь завершена.", this);
                ChurchTutorials.Record("sermon");
                return InteractionResult.Success();
            }
            finally
            {
                // Runs on success, early return and exception alike. It destroys the temporary
                // voice object, and the book-closed event fires last.
                if (voice != null)
                {
                    voice.Stop();
                    Destroy(voice.gameObject);
                }

                foreach (SitOnChairAction chair in listeners)
                {
                    if (chair != null)
                        chair.CancelSermon(session);
                }

                _isRunning = false;
                _bookClosed.Invoke();
            }
        }
    }
}
