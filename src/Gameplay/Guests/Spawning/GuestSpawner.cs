/*
 * Spawns guests across a day on a timer and wraps each one in an AIGuestController, which runs its
 * visit using the route and the activity registry. The expected order is to construct with a guest
 * config list, call Initialize once with a route, call ResetForDay before each day, call Start,
 * then call Update every frame. Stop pauses spawning, and Dispose disables all controllers.
 * Configs are drawn from a bag that refills when empty and avoids spawning the same config twice
 * in a row. Live visits sit in a controller-to-guest map, and entries whose guest is destroyed are
 * pruned on each Update and by ResetForDay.
 */
using System;
using System.Collections.Generic;
using _Project.Develop.Runtime.Configs.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Guests.Activities;
using _Project.Develop.Runtime.Gameplay.Guests.Controllers;
using _Project.Develop.Runtime.Gameplay.Guests.Factories;
using _Project.Develop.Runtime.Gameplay.Guests.Routing;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.Utilities.Controllers;
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Development;

namespace _Project.Develop.Runtime.Gameplay.Guests.Spawning
{
    public class GuestSpawner : IDisposable
    {
        private readonly GuestFactory _guestFactory;
        private readonly ControllersUpdateService _controllersUpdate;
        private readonly SceneUnityObjects _sceneObjects;
        private readonly GuestActivityRegistry _activities;
        private readonly IReadOnlyList<GuestConfig> _guestConfigs;
        /// <summary>
        /// Configs not yet used in the current bag round; an entry is removed only on a successful
        /// spawn, and the bag is refilled from _guestConfigs when empty.
        /// </summary>
        private readonly List<GuestConfig> _remainingConfigs = new();
        /// <summary>
        /// One entry per visit; it can still hold destroyed guests until PruneFinished runs.
        /// </summary>
        private readonly Dictionary<AIGuestController, Guest> _controllers = new();
        /// <summary>
        /// Scratch list reused by PruneFinished, because the dictionary cannot be modified while it
        /// is being enumerated.
        /// </summary>
        private readonly List<AIGuestController> _finishedControllers = new();

        private float _interval;
        private int _maxConcurrentGuests;
        /// <summary>
        /// Zero means no daily cap, unlike _maxConcurrentGuests, where zero admits nobody.
        /// </summary>
        private int _maxGuestsPerDay;
        /// <summary>
        /// Set by ResetForDay; Start refuses to run until it is set.
        /// </summary>
        private bool _dayConfigured;
        private GuestConfig _lastSpawnedConfig;
        private GuestPoint _spawnPoint;
        private GuestRoute _route;

        private bool _running;
        private bool _disposed;
        private float _timeUntilSpawn;

        public int SpawnedCount { get; private set; }
        /// <summary>
        /// Raised with each amount reported by any spawned guest's controller.
        /// </summary>
        public event Action<int> VoluntaryDonationReceived;

        public GuestSpawner(
            GuestFactory guestFactory,
            ControllersUpdateService controllersUpdate,
            SceneUnityObjects sceneObjects,
            GuestSpawnConfig spawnConfig,
            GuestActivityRegistry activities)
        {
            _guestFactory = guestFactory;
            _controllersUpdate = controllersUpdate;
            _sceneObjects = sceneObjects;
            _activities = activities ?? throw new ArgumentNullException(nameof(activities));

            if (spawnConfig == null)
                throw new InvalidOperationException("Не назначен конфиг спавнера гостей.");

            _guestConfigs = spawnConfig.GuestConfigs;

            if (_guestConfigs == null || _guestConfigs.Count == 0)
                throw new InvalidOperationException("В GuestSpawnConfig не назначены конфиги гостей.");

            // Rejects null entries and duplicates; a duplicate would appear twice in every bag
            // round.
            HashSet<GuestConfig> uniqueConfigs = new();

            for (int i = 0; i < _guestConfigs.Count; i++)
            {
                if (_guestConfigs[i] == null)
                    throw new InvalidOperationException($"В списке гостей пустой элемент {i}.");

                if (!uniqueConfigs.Add(_guestConfigs[i]))
                    throw new InvalidOperationException($"Конфиг гостя {_guestConfigs[i].name} указан в списке повторно.");
            }
        }

        /// <summary>
        /// Example: without development, 5 concurrent guests and 3 seats give 3. With development
        /// on, the level's ConcurrentGuests applies, or 0 when CanAdmitGuests is false, and seats
        /// are ignored.
        /// </summary>
        public int AdmissionLimit
        {
            get
            {
                if (ChurchDevelopment.Current != null && ChurchDevelopment.Current.Enabled)
                {
                    return ChurchDevelopment.Current.CanAdmitGuests
                        ? ChurchDevelopment.Current.Level.ConcurrentGuests
                        : 0;
                }

                return Mathf.Min(_maxConcurrentGuests, _activities.SeatCount);
            }
        }

        /// <summary>
        /// Counts only live guests, so a visit whose character was destroyed stops counting even
        /// before it is pruned.
        /// </summary>
        public int ActiveCount
        {
            get
            {
                int count = 0;
                foreach (Guest guest in _controllers.Values)
                    if (!guest.IsDestroyed) count++;
                return count;
            }
        }

        public void Initialize(GuestRoute route)
        {
            if (_route != null)
                throw new InvalidOperationException("Спавнер уже инициализирован.");

            if (route == null)
                throw new ArgumentNullException(nameof(route));

            route.Validate();
            _route = route;
            _spawnPoint = route.SpawnPoint;
        }

        /// <summary>
        /// Refuses to start a day while any guest is live. It resets the counters, the timer, the
        /// bag and the last config, and leaves the spawner stopped, so Start must follow.
        /// </summary>
        public void ResetForDay(float interval, int maxConcurrentGuests, int maxGuestsPerDay)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(GuestSpawner));

            if (float.IsNaN(interval) ||
                float.IsInfinity(interval) ||
                interval < 0f ||
                maxConcurrentGuests < 0 ||
                maxGuestsPerDay < 0)
            {
                // Every invalid value is reported under the interval parameter name.
                throw new ArgumentOutOfRangeException(nameof(interval), "Неверные настройки появления гостей.");
            }

            if (ActiveCount > 0)
                throw new InvalidOperationException("Нельзя начать новый день, пока в церкви есть гости.");

            PruneFinished();

            _running = false;
            _interval = interval;
            _maxConcurrentGuests = maxConcurrentGuests;
            _maxGuestsPerDay = maxGuestsPerDay;
            _timeUntilSpawn = 0f;
            SpawnedCount = 0;
            _remainingConfigs.Clear();
            _lastSpawnedConfig = null;
            _dayConfigured = true;
        }

        public void Stop()
        {
            _running = false;
        }

        public void Start(float entranceDelay = 0f)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(GuestSpawner));

            if (!_dayConfigured)
                throw new InvalidOperationException("Сначала настройте появление гостей на день.");

            if (_spawnPoint == null)
                throw new InvalidOperationException("Спавнер не инициализирован.");

            // The delay applies only to a stopped spawner and never shortens a pending wait: 1
            // second remaining with a delay of 3 gives 3. Calling Start while running leaves the
            // timer alone.
            if (!_running)
                _timeUntilSpawn = Mathf.Max(_timeUntilSpawn, entranceDelay);

            _running = true;
        }

        public void Update(float deltaTime)
        {
            if (_disposed)
                return;

            // Runs even while stopped, so controllers of destroyed guests are disabled and dropped
            // promptly.
            PruneFinished();

            if (!_running || deltaTime <= 0f)
                return;

            if (_maxGuestsPerDay > 0 && SpawnedCount >= _maxGuestsPerDay)
                return;

            if (ActiveCount >= AdmissionLimit)
                return;

            if (_route == null || !_route.isActiveAndEnabled)
                return;

            if (_spawnPoint == null || !_spawnPoint.isActiveAndEnabled)
                return;

            // The countdown advances only when every gate above passes, so time spent at the
            // admission limit or with an inactive route does not count toward the next spawn.
            _timeUntilSpawn = Mathf.Max(0f, _timeUntilSpawn - deltaTime);

            // With the timer at 0 and the spawn point occupied, a spawn is retried every frame
            // until the point frees.
            if (_timeUntilSpawn > 0f || !_spawnPoint.IsFree)
                return;

            SpawnGuest();
        }

        private void SpawnGuest()
        {
            Guest guest = null;
            AIGuestController controller = null;

            try
            {
                // The config is picked first but leaves the bag only after the whole spawn
                // succeeds, so a failed attempt does not use it up.
                int configIndex = SelectConfigIndex();
                GuestConfig config = _remainingConfigs[configIndex];

                guest = _guestFactory.Create(
                    config,
                    _spawnPoint.Position,
                    _spawnPoint.Rotation
                );

                // If the reservation fails, the character is destroyed and nothing is counted; the
                // config stays in the bag and the timer is unchanged, so the next Update tries
                // again.
                if (!_spawnPoint.TryReserve(guest))
                {
                    guest.Character.Destroy();
                    return;
                }

                controller = new AIGuestController(
                    guest,
                    _route,
                    _activities,
                    config.ActivityRetryDelay,
                    config.DecisionInterval,
                    config.ArrivalDistance,
                    config.StuckTimeout);
                controller.VoluntaryDonationReceived += OnVoluntaryDonationReceived;
                guest.Character.gameObject.AddComponent<GuestPokeTarget>().Initialize(controller);

                // Both outcomes go through FinishVisit, which disables the controller, drops it
                // from the map and destroys the character if it still exists.
                controller.Completed += () =>
                {
                    Debug.Log(
                        $"[Guest] Посещение завершено. " +
                        $"Доволен: {!guest.Needs.IsDissatisfied}. " +
                        $"Причина: {guest.Needs.DissatisfactionReason}",
                        guest.Character);

                    FinishVisit(controller, guest);
                };

                controller.Failed += message =>
                {
                    Debug.LogWarning($"[Guest] Посещение прервано: {message}", guest.Character);
                    FinishVisit(controller, guest);
                };

                _sceneObjects.Own(guest.Character);
                _controllers.Add(controller, guest);
                _controllersUpdate.Add(controller, () => guest.IsDestroyed);

                SpawnedCount++;
                // Sets the next wait to the level's GuestInterval when development is enabled,
                // otherwise to the interval given to ResetForDay.
                _timeUntilSpawn = ChurchDevelopment.Current != null && ChurchDevelopment.Current.Enabled
                    ? ChurchDevelopment.Current.Level.GuestInterval
                    : _interval;
                _remainingConfigs.RemoveAt(configIndex);
                _lastSpawnedConfig = config;
                // The controller is enabled last, after all registration and bookkeeping.
                controller.Enable();
            }
            catch
            {
                // Undoes a partial spawn: it disables and unregisters the controller, frees the
                // spawn point and destroys the character. It then stops spawning, so Start is
                // needed again, and rethrows.
                controller?.Disable();
                if (controller != null)
                    _controllers.Remove(controller);

                if (guest != null)
                {
                    _spawnPoint.Release(guest);

                    if (!guest.IsDestroyed)
                        guest.Character.Destroy();
                }

                _running = false;
                throw;
            }
        }

        private void FinishVisit(AIGuestController controller, Guest guest)
        {
            controller.Disable();
            _controllers.Remove(controller);

            if (!guest.IsDestroyed)
                guest.Character.Destroy();
        }

        private void OnVoluntaryDonationReceived(int amount)
        {
            VoluntaryDonationReceived?.Invoke(amount);
        }

        /// <summary>
        /// Works in two passes because entries cannot be removed from the dictionary during its
        /// enumeration.
        /// </summary>
        private void PruneFinished()
        {
            _finishedControllers.Clear();

            foreach (KeyValuePair<AIGuestController, Guest> pair in _controllers)
                if (pair.Value.IsDestroyed)
                    _finishedControllers.Add(pair.Key);

            foreach (AIGuestController controller in _finishedControllers)
            {
                controller.Disable();
                _controllers.Remove(controller);
            }

            _finishedControllers.Clear();
        }

        /// <summary>
        /// Example: bag [A, B, C] with B spawned last swaps to [B, A, C] and draws from indices 1
        /// to 2, giving A or C. A bag refilled right after emptying still holds the last config, so
        /// repeats are avoided across rounds too; with a single config, a repeat is unavoidable.
        /// </summary>
        private int SelectConfigIndex()
        {
            if (_remainingConfigs.Count == 0)
                _remainingConfigs.AddRange(_guestConfigs);

            int firstCandidate = 0;

            if (_remainingConfigs.Count > 1)
            {
                int repeated = _remainingConfigs.IndexOf(_lastSpawnedConfig);

                if (repeated >= 0)
                {
                    GuestConfig first = _remainingConfigs[0];
                    _remainingConfigs[0] = _remainingConfigs[repeated];
                    _remainingConfigs[repeated] = first;
                    firstCandidate = 1;
                }
            }

            return UnityEngine.Random.Range(firstCandidate, _remainingConfigs.Count);
        }

        /// <summary>
        /// Calling it again has no effect. It only disables and forgets controllers and does not
        /// destroy characters; afterwards Update does nothing, and ResetForDay and Start throw.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            _running = false;

            foreach (AIGuestController controller in _controllers.Keys)
            {
                controller.Disable();
            }

            _controllers.Clear();
        }
    }
}
