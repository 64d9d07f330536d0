/*
 * Drives a phone that the hero answers during a day's preparation phase. While a call is pending
 * it rings on a timer. Answering plays church development tutorials (quota warning, intro,
 * expansion and per-purchase lessons), saving each one as explained. Without development, it plays
 * a first-day briefing and drops a starter package near a delivery point. Initialize must supply
 * the day cycle, dialogues, item factory and app state, and it binds a service outline to
 * NeedsService. The _answering flag blocks overlapping calls and is cleared in finally blocks.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Delivery;
using _Project.Develop.Runtime.Gameplay.Dialogues;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Items.Factories;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.UI.Gameplay;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    public sealed class TutorialPhone : MonoBehaviour, IInteractionAction, IServiceRequestSource
    {
        [SerializeField] private Transform _deliveryPoint;
        [SerializeField] private DeliveryBox _starterPackage;
        [SerializeField] private AudioClip _ringClip;
        private AudioSource _ringSource;
        private float _nextRing;

        private DayCycleController _day;
        private YarnDialogueService _dialogues;
        private ItemFactory _items;
        private AppStateService _appState;
        private bool _answering;
        private bool _briefed;
        private bool _delivered;

        /// <summary>
        /// All cases need an initialized, non-transitioning day in preparation during gameplay.
        /// With development, a call is pending while a quota warning, the intro or an unexplained
        /// purchase waits. Without it, a call is pending only on day one until the starter package
        /// is delivered.
        /// </summary>
        private bool CanAnswer => _day != null
                                  && _day.IsInitialized
                                  && !_day.IsTransitioning
                                  && _day.Phase == DayPhase.Preparation
                                  && _appState.Current == AppState.Gameplay
                                  && (_day.Development != null
                                      ? _day.Development.Save.QuotaWarningPending
                                        || !_day.Development.Save.IntroExplained
                                        || _day.Development.PendingTutorials().Count > 0
                                      : _day.DayNumber == 1 && !_delivered);

        public bool NeedsService => CanAnswer && !_answering;

        public void Initialize(DayCycleController day,
            YarnDialogueService dialogues,
            ItemFactory items,
            AppStateService appState)
        {
            _day = day;
            _dialogues = dialogues;
            _items = items;
            _appState = appState;

            // Reuses an existing outline or adds one, then binds this phone as its request source.
            var outline = GetComponent<ServiceRequestOutline>();
            if (outline == null)
                outline = gameObject.AddComponent<ServiceRequestOutline>();

            outline.Bind(this);

            if (_ringClip != null)
            {
                // Null when no ChurchAudio instance is current, and then Update returns early so
                // the phone never rings.
                _ringSource = ChurchAudio.CreateSfxSource(gameObject, 1f);
                if (_ringSource != null)
                {
                    _ringSource.minDistance = 2;
                    _ringSource.maxDistance = 18;
                }
            }
        }

        private void Update()
        {
            if (_ringSource == null)
                return;

            // Stops any ring as soon as the call is being answered or is no longer pending.
            if (!NeedsService)
            {
                if (_ringSource.isPlaying)
                    _ringSource.Stop();
                return;
            }

            // Rings at most every 5 s, or every clip length plus 2 s for longer clips: a 4 s clip
            // rings every 6 s.
            if (Time.time < _nextRing)
                return;

            _nextRing = Time.time + Mathf.Max(5f, _ringClip.length + 2f);
            _ringSource.PlayOneShot(_ringClip, 0.6f);
        }

        public async Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (context.Interactor is not Gameplay.Hero.Hero
                || !CanAnswer
                || _answering)
            {
                return InteractionResult.Rejected("Сейчас звонков нет.");
            }

            if (_ringSource != null)
                _ringSource.Stop();
            ChurchAudio.PlayCueAt(ChurchSound.PhonePickup, transform.position);

            // When development exists, only the tutorial path runs and the starter delivery is
            // never used.
            if (_day.Development != null)
                return await ExplainExpansion(cancellationToken);

            if (_deliveryPoint == null || _starterPackage == null
                                       || !_starterPackage.TryGetComponent(out BoxCollider box))
            {
                return InteractionResult.Failed("Стартовая доставка не настроена.");
            }

            _answering = true;

            try
            {
                // The briefing plays only once. If the drop point was blocked, answering again
                // goes straight to the delivery.
                if (!_briefed)
                {
                    InteractionResult briefing = await _dialogues.PlayAsync(
                        "FirstDayPhoneCall",
                        cancellationToken);

                    // A failed or cancelled dialogue result is returned as is, leaving _briefed
                    // false so the briefing replays next time.
                    if (!briefing.IsSuccess)
                        return briefing;

                    _briefed = true;
                }

                cancellationToken.ThrowIfCancellationRequested();

                // If no free spot is found, no package is created and the call stays pending, so
                // the player can clear the entrance and answer again.
                if (
                    !DeliveryDropPoint.TryGetPosition(_deliveryPoint, box, 2f, out Vector3 position))
                {
                    return InteractionResult.Rejected(
                        "Освободи место у входа и ответь на звонок снова.");
                }

                _items.Create(_starterPackage.gameObject, position, _deliveryPoint.rotation);
                // Setting this ends the day-one condition in CanAnswer, which stops the ringing.
                _delivered = true;
                return InteractionResult.Success();
            }
            finally
            {
                _answering = false;
            }
        }

        private async Task<InteractionResult> ExplainExpansion(CancellationToken token)
        {
            _answering = true;
            ChurchDevelopment development = _day.Development;

            try
            {
                // Each step is marked done only after its dialogue succeeds, so an interrupted
                // call resumes at the first unfinished step.
                if (development.Save.QuotaWarningPending)
                {
                    InteractionResult warning = await _dialogues.PlayAsync(
                        "ChurchQuotaWarning", token);
                    if (!warning.IsSuccess)
                        return warning;

                    development.Save.QuotaWarningPending = false;
                    development.Checkpoint();
                }

                if (!development.Save.IntroExplained)
                {
                    InteractionResult briefing = await _dialogues.PlayAsync(
                        "ChurchFirstMorning", token);
                    if (!briefing.IsSuccess)
                        return briefing;

                    development.Save.IntroExplained = true;
                }

                List<ChurchUnlock> pending = development.PendingTutorials();
                if (pending.Count > 0)
                {
                    // The general expansion explanation plays only once, before the first purchase
                    // lesson.
                    if (!development.Save.ExpansionExplained)
                    {
                        InteractionResult expansion =
                            await _dialogues.PlayAsync("ChurchExpansion", token);
                        if (!expansion.IsSuccess)
                            return expansion;

                        development.Save.ExpansionExplained = true;
                    }

                    string node;
                    // Two or more pending purchases share one combined node. A single purchase
                    // picks a node by product kind, and any kind other than Sermon or Donation
                    // gets the offering tutorial.
                    if (pending.Count > 1)
                        node = "ChurchMultiplePurchases";
                    else
                        node = pending[0].Kind == ChurchProductKind.Sermon
                            ? "ChurchSermonTutorial"
                            : pending[0].Kind == ChurchProductKind.Donation
                                ? "ChurchDonationTutorial"
                                : "ChurchOfferingTutorial";

                    InteractionResult result = await _dialogues.PlayAsync(node, token);
                    if (!result.IsSuccess)
                        return result;

                    // All pending purchases are marked explained together, and only after their
                    // lesson succeeded.
                    foreach (ChurchUnlock unlock in pending)
                        development.Save.Explained.Add(unlock.Id);
                }

                // ChurchTutorials is optional on the development object; when present, its lessons
                // are refreshed before the final checkpoint.
                development.GetComponent<ChurchTutorials>()?.RefreshLessons();
                development.Checkpoint();
                return InteractionResult.Success();
            }
            finally
            {
                _answering = false;
            }
        }
    }
}
