/*
 * Runs up to two scripted guests each day: an observer who walks to one observation point, and a
 * dancer who roams wander points, dances and earns money. Initialize must run first; it stores the
 * day cycle, factory, route and hero holder, and registers this director with the day cycle. Tick
 * resets state when the day number changes and counts time while the doors are open. It spawns
 * each guest through TrySpawn, sends both home when the shift ends, and drops each one once its
 * guest object is destroyed. Each spawned guest is wrapped in the nested Visitor, which owns its
 * movement, dance timers and payments.
 */
using System;
using System.Collections.Generic;
using _Project.Develop.Runtime.Configs.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Guests.Controllers;
using _Project.Develop.Runtime.Gameplay.Guests.Factories;
using _Project.Develop.Runtime.Gameplay.Guests.Routing;
using _Project.Develop.Runtime.Gameplay.Guests.Views;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.PneumaticMail;
using UnityEngine;
using UnityEngine.AI;

namespace _Project.Develop.Runtime.Gameplay.Guests
{
    [DisallowMultipleComponent]
    public sealed class SpecialGuestDirector : MonoBehaviour
    {
        [SerializeField] private SpecialGuestConfig _config;
        [SerializeField] private Transform _observerCorner;
        [SerializeField, InspectorName("Точки наблюдателя")]
        private Transform[] _observerPoints = Array.Empty<Transform>();

        private DayCycleController _day;
        private GuestFactory _factory;
        private GuestRoute _route;
        private MainHeroHolderService _heroHolder;

        private Visitor _observer;
        private Visitor _dancer;
        /// <summary>
        /// Starts at -1 so the first Tick normally sees a changed day and runs the per-day reset.
        /// </summary>
        private int _dayNumber = -1;
        private bool _scheduled;
        /// <summary>
        /// A visited flag stays false while spawning only returns early for a busy spawn point, so
        /// TrySpawn is retried on later ticks. Once the flag is set, that guest is not spawned
        /// again that day.
        /// </summary>
        private bool _observerVisited;
        private bool _dancerVisited;
        private bool _dancerSelected;
        /// <summary>
        /// Counts only the seconds in which the shift runs with the doors open; _dancerArrival and
        /// EntranceDelay are compared against it.
        /// </summary>
        private float _openingTime;
        private float _dancerArrival;

        /// <summary>
        /// Counts the visitors whose guest object still exists, from 0 to 2.
        /// </summary>
        public int ActiveCount =>
            (_observer == null || _observer.Guest.IsDestroyed ? 0 : 1) +
            (_dancer == null || _dancer.Guest.IsDestroyed ? 0 : 1);

        public void Initialize(
            DayCycleController day,
            GuestFactory factory,
            GuestRoute route,
            MainHeroHolderService heroHolder)
        {
            _day = day;
            _factory = factory;
            _route = route;
            _heroHolder = heroHolder;

            // With no config assigned in the inspector, the asset is loaded from Resources; if
            // that also yields nothing, Tick stays idle.
            if (_config == null)
                _config = Resources.Load<SpecialGuestConfig>(
                    "Configs/Gameplay/Guests/SpecialVisitors");

            if (_observerPoints == null || _observerPoints.Length == 0)
                BindObserverPointsFromScene();

            day.AttachSpecialGuests(this);
        }

        /// <summary>
        /// Searches every object in this scene, inactive ones included, for names that normalize to
        /// point, point1, point2 or point3. Spaces and parentheses are dropped and case is ignored,
        /// so "Point (1)" fills slot 1. The first match per slot wins. The result is ordered by
        /// slot with empty slots removed, replaces _observerPoints, and its length is returned.
        /// </summary>
        public int BindObserverPointsFromScene()
        {
            Transform[] found = new Transform[4];
            UnityEngine.SceneManagement.Scene scene = gameObject.scene;

            foreach (GameObject root in scene.GetRootGameObjects())
            {
                foreach (Transform candidate in root.GetComponentsInChildren<Transform>(true))
                {
                    string normalized = candidate.name
                        .Replace(" ", "")
                        .Replace("(", "")
                        .Replace(")", "")
                        .ToLowerInvariant();

                    int slot = normalized == "point" ? 0 :
                        normalized == "point1" ? 1 :
                        normalized == "point2" ? 2 :
                        normalized == "point3" ? 3 : -1;

                    if (slot >= 0 && found[slot] == null)
                        found[slot] = candidate;
                }
            }

            var result = new List<Transform>();

            foreach (Transform transform in found)
                if (transform != null)
                    result.Add(transform);

            _observerPoints = result.ToArray();
            return _observerPoints.Length;
        }

        /// <summary>
        /// Picks a random active point. If points exist but none is active, it returns null, and
        /// TrySpawn then gives up on the observer for the day. Only with no points at all does it
        /// fall back to _observerCorner, which may itself be null.
        /// </summary>
        private Transform ChooseObserverPoint()
        {
            var candidates = new List<Transform>();

            if (_observerPoints != null)
                foreach (Transform transform in _observerPoints)
                    if (transform != null && transform.gameObject.activeInHierarchy)
                        candidates.Add(transform);

            if (candidates.Count > 0)
                return candidates[UnityEngine.Random.Range(0, candidates.Count)];

            return _observerPoints == null || _observerPoints.Length == 0
                ? _observerCorner
                : null;
        }

        /// <summary>
        /// A deltaTime of zero or less does nothing, including the day reset.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if (_day == null || _config == null || deltaTime <= 0f)
                return;

            if (_dayNumber != _day.DayNumber)
            {
                // A new day disposes any guests left from the previous one before clearing the
                // flags. _dancerSelected is not cleared here because it is rolled again when the
                // new day's schedule is drawn.
                _observer?.Dispose();
                _dancer?.Dispose();

                _observer = null;
                _dancer = null;
                _dayNumber = _day.DayNumber;
                _scheduled = _observerVisited = _dancerVisited = false;
                _openingTime = 0f;
            }

            if (_day.IsShiftRunning && _day.AreDoorsOpen)
            {
                if (!_scheduled)
                {
                    _scheduled = true;
                    // Example: a DancerChance of 0.05 gives a dancer on about one day in twenty,
                    // and DancerArrivalDelay (20, 60) draws an arrival between 20 and 60 seconds.
                    _dancerSelected = UnityEngine.Random.value < _config.DancerChance;
                    _dancerArrival = UnityEngine.Random.Range(
                        _config.DancerArrivalDelay.x,
                        _config.DancerArrivalDelay.y);
                }

                _openingTime += deltaTime;

                // The else makes the dancer wait until the observer has spawned or been given up.
                // With EntranceDelay 8 and an arrival of 30, the observer comes at 8 seconds and
                // the dancer at 30. At most one spawn happens per tick.
                if (!_observerVisited && _openingTime >= _config.EntranceDelay)
                    TrySpawn(false);
                else if (_dancerSelected && !_dancerVisited && _openingTime >= _dancerArrival)
                    TrySpawn(true);
            }

            // GoHome is called on every tick while the shift is stopped; Visitor ignores the
            // repeats once it is leaving.
            if (!_day.IsShiftRunning)
            {
                _observer?.GoHome();
                _dancer?.GoHome();
            }

            _observer?.Tick(deltaTime);
            _dancer?.Tick(deltaTime);

            // A visitor is dropped only after its guest object is destroyed, and that is also when
            // ActiveCount falls.
            if (_observer != null && _observer.Guest.IsDestroyed)
            {
                _observer.Dispose();
                _observer = null;
            }

            if (_dancer != null && _dancer.Guest.IsDestroyed)
            {
                _dancer.Dispose();
                _dancer = null;
            }
        }

        /// <summary>
        /// Spawns one special guest at the route's spawn point. A missing route, or a spawn point
        /// that is busy or disabled, just returns, so the next Tick tries again.
        /// </summary>
        private void TrySpawn(bool dancer)
        {
            if (_route == null || !_route.SpawnPoint.IsFree || !_route.SpawnPoint.isActiveAndEnabled)
                return;

            GuestConfig config = dancer ? _config.Dancer : _config.Observer;

            if (config == null)
            {
                // An observer that cannot come is given up for the day, so the dancer's turn
                // still comes.
                if (!dancer)
                    _observerVisited = true;
                return;
            }

            // The observer's destination is chosen before any guest is created, so nothing is
            // spawned when there is nowhere to go.
            Transform observerDestination = dancer ? null : ChooseObserverPoint();

            if (!dancer && observerDestination == null)
            {
                _observerVisited = true;
                return;
            }

            Guest guest = null;

            try
            {
                guest = _factory.Create(
                    config,
                    _route.SpawnPoint.Position,
                    _route.SpawnPoint.Rotation,
                    true);

                // The reservation can fail after the guest is created. Then the new guest is
                // destroyed and the visited flag stays unset, so the spawn is tried again later.
                if (!_route.SpawnPoint.TryReserve(guest))
                {
                    guest.Character.Destroy();
                    return;
                }

                var visitor = new Visitor(this, guest, dancer, observerDestination);

                if (dancer)
                {
                    _dancer = visitor;
                    _dancerVisited = true;
                }
                else
                {
                    _observer = visitor;
                    _observerVisited = true;
                }

                // Start runs after the visitor is stored. If it throws, the catch below releases
                // the spawn point and destroys the guest, and the field keeps the visitor until
                // Tick sees the guest destroyed.
                visitor.Start();
            }
            catch (Exception exception)
            {
                // Any exception marks that guest as visited, so a failing spawn is not retried on
                // every tick for the rest of the day. The reservation is released and a partly
                // created guest is destroyed.
                if (guest != null)
                {
                    _route.SpawnPoint.Release(guest);

                    if (!guest.IsDestroyed)
                        guest.Character.Destroy();
                }

                if (dancer)
                    _dancerVisited = true;
                else
                    _observerVisited = true;

                Debug.LogWarning(
                    "Не удалось создать особого гостя: " + exception.Message,
                    this);
            }
        }

        private void OnDestroy()
        {
            _observer?.Dispose();
            _dancer?.Dispose();
        }

        /// <summary>
        /// Drives one special guest. The walking, dancing and leaving flags decide what Tick does,
        /// and each MoveTo swaps in a new NavMesh controller that moves the character.
        /// </summary>
        private sealed class Visitor : IDisposable
        {
            public readonly Guest Guest;

            private readonly SpecialGuestDirector _owner;
            private readonly bool _isDancer;
            private readonly GuestView _view;
            private readonly Transform _observerDestination;

            private NavMeshMoveToPointController _movement;
            private bool _walking;
            private bool _dancing;
            private bool _leaving;
            private float _danceTime;
            private float _segmentTime;
            private float _exitTime;
            private int _payments;
            /// <summary>
            /// Holds the index of the last wander point so the next Wander picks a different one;
            /// -1 means none has been used yet.
            /// </summary>
            private int _lastPoint = -1;

            public Visitor(
                SpecialGuestDirector owner,
                Guest guest,
                bool dancer,
                Transform observerDestination)
            {
                _owner = owner;
                Guest = guest;
                _isDancer = dancer;
                _observerDestination = observerDestination;
                // MoveTo and the dance loop use _view directly, so the guest's character is
                // expected to carry a GuestView.
                _view = guest.Character.GetComponentInChildren<GuestView>(true);
            }

            public void Start()
            {
                if (_isDancer)
                    Wander();
                else
                    MoveTo(_observerDestination);
            }

            public void Tick(float deltaTime)
            {
                if (Guest.IsDestroyed)
                    return;

                // Frees the spawn point once the guest is more than 0.8 units from it (0.64 is 0.8
                // squared), so the next guest can spawn.
                if ((Guest.Position - _owner._route.SpawnPoint.Position).sqrMagnitude > 0.64000005f)
                    _owner._route.SpawnPoint.Release(Guest);

                // The movement update can destroy the guest, for example through Dispose on a
                // failed move, hence the second check.
                _movement?.Update(deltaTime);

                if (Guest.IsDestroyed)
                    return;

                if (_leaving)
                {
                    // A leaving guest is disposed 25 seconds after setting off, even if it never
                    // reaches the exit.
                    _exitTime += deltaTime;

                    if (_exitTime > 25f)
                        Dispose();

                    return;
                }

                if (_walking)
                    return;

                // While standing or dancing, the guest turns toward the hero on the horizontal
                // plane. A flat distance under 0.1 units is skipped so a near-zero vector is not
                // normalized.
                Hero.Hero hero = _owner._heroHolder.Hero;

                if (hero != null && hero.Character != null)
                {
                    Vector3 direction = hero.BodyTransform.position - Guest.Position;
                    direction.y = 0f;

                    if (direction.sqrMagnitude > 0.01f)
                        Guest.Character.SetRotateDirection(direction.normalized);
                }

                if (!_dancing)
                    return;

                SpecialGuestConfig config = _owner._config;

                // _danceTime is capped at DanceDuration and carries across wander stops, so the
                // total counts over all segments. _segmentTime restarts at each BeginDance.
                _danceTime = Mathf.Min(config.DanceDuration, _danceTime + deltaTime);
                _segmentTime += deltaTime;

                Sprite[] frames = config.DanceFrames;

                // Example: at 8 frames per second after 2.3 seconds of dancing, the index is
                // floor(18.4) = 18, taken modulo the frame count.
                if (frames != null && frames.Length > 0)
                    _view.SetAnimationFrame(frames[
                        Mathf.FloorToInt(_danceTime * config.DanceFrameRate) % frames.Length]);

                // The small epsilon lets an interval boundary reached by float summing pay on that
                // tick. With a duration of 30 and an interval of 2, there are 15 payments. A long
                // frame that spans several intervals pays them all in the loop. A payment the day
                // refuses still counts and is not retried.
                int expectedPayments = Mathf.FloorToInt((_danceTime + .0001f) / config.PaymentInterval);

                while (_payments < expectedPayments)
                {
                    _payments++;

                    if (_owner._day.TryCreditSpecialGuest(config.Payment))
                    {
                        // A floating reward marker is spawned 1.8 units above the guest only for
                        // payments the day accepts.
                        var reward = new GameObject("Dance reward");
                        reward.transform.position = Guest.Position + Vector3.up * 1.80f;
                        reward.AddComponent<FloatingOrderReward>()
                            .Initialize(Camera.main, config.Payment);
                    }
                }

                // Dancing ends for good at DanceDuration; otherwise, after each
                // DanceSegmentDuration the dancer walks to another wander point.
                if (_danceTime >= config.DanceDuration)
                    GoHome();
                else if (_segmentTime >= config.DanceSegmentDuration)
                    Wander();
            }

            /// <summary>
            /// Scans the wander points from a random start. It skips the previous point, inactive
            /// points, points closer than 1.5 units to a live observer (2.25 is 1.5 squared), and
            /// points with no NavMesh within 0.25 units. If none qualify, the dancer dances where
            /// it stands.
            /// </summary>
            private void Wander()
            {
                Transform[] points = _owner._route.WanderPoints;

                if (points == null || points.Length == 0)
                {
                    BeginDance();
                    return;
                }

                int start = UnityEngine.Random.Range(0, points.Length);

                for (int i = 0; i < points.Length; i++)
                {
                    int slot = (start + i) % points.Length;

                    if (points[slot] == null || slot == _lastPoint ||
                        !points[slot].gameObject.activeInHierarchy)
                        continue;

                    if (_owner._observer != null && !_owner._observer.Guest.IsDestroyed)
                    {
                        Vector3 peer = points[slot].position -
                                       _owner._observer.Guest.Position;

                        if (peer.sqrMagnitude < 2.25f)
                            continue;
                    }

                    if (NavMesh.SamplePosition(points[slot].position, out _, 0.25f, NavMesh.AllAreas))
                    {
                        _lastPoint = slot;
                        MoveTo(points[slot]);
                        return;
                    }
                }

                BeginDance();
            }

            /// <summary>
            /// Disables any previous controller before replacing it, and clears the dance frame so
            /// the view shows its state sprites again. The new controller's Arrived and
            /// MovementFailed events lead to Arrived and Dispose.
            /// </summary>
            private void MoveTo(Transform target)
            {
                _movement?.Disable();
                _view.SetAnimationFrame(null);
                _dancing = false;
                _walking = true;
                _movement = new NavMeshMoveToPointController(
                    Guest.Character,
                    target,
                    0.20f,
                    5f);
                _movement.Arrived += Arrived;
                _movement.MovementFailed += Dispose;
                _movement.Enable();
            }

            /// <summary>
            /// Reaching the exit while leaving destroys the guest, and a dancer starts dancing at a
            /// wander point. An observer just stops and faces the hero.
            /// </summary>
            private void Arrived()
            {
                _walking = false;

                if (_leaving)
                    Dispose();
                else if (_isDancer)
                    BeginDance();
            }

            private void BeginDance()
            {
                _movement?.Disable();
                _walking = false;
                _dancing = true;
                _segmentTime = 0f;

                if (!Guest.IsDestroyed)
                    Guest.Character.SetMoveDirection(Vector3.zero);
            }

            /// <summary>
            /// Only the first call has effect: dancing stops and the guest heads to the route's
            /// exit point.
            /// </summary>
            public void GoHome()
            {
                if (_leaving || Guest.IsDestroyed)
                    return;

                _leaving = true;
                _dancing = false;
                MoveTo(_owner._route.ExitPoint.transform);
            }

            /// <summary>
            /// Disables movement, frees the spawn point and destroys the character if it still
            /// exists. The director clears its reference only when Tick later sees the guest
            /// destroyed.
            /// </summary>
            public void Dispose()
            {
                _movement?.Disable();
                _owner._route.SpawnPoint.Release(Guest);

                if (!Guest.IsDestroyed)
                    Guest.Character.Destroy();
            }
        }
    }
}
