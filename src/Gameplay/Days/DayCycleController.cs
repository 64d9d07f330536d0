/*
 * Runs one in-game workday from preparation through the shift, open doors, guest departure,
 * closing, quota payment and sleep. It does this on top of the DayCycle it owns and a
 * ChurchEconomy budget. Initialize must be called once with a spawner and hero; Tick then advances
 * the cycle each frame with the live guest count and updates the spawner. Player actions arrive
 * through Try* methods that check CanUse first and return a reason string when they refuse. Phase
 * and door events from the cycle are passed on to UnityEvents and C# events, and they also start
 * or stop guest admission. Sleeping moves the economy, spawner and hero into the next day:
 * synchronously without ChurchDevelopment, or through SleepAsync and a transition view when it is
 * present.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Configs.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Guests.Spawning;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using UnityEngine;
using UnityEngine.Events;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    /// <summary>
    /// Ведет один рабочий день с утра до ночи.
    /// </summary>
    [DisallowMultipleComponent]
    public class DayCycleController : MonoBehaviour
    {
        /// <summary>
        /// Ordered day configs: day N reads index N-1, and GetConfig clamps the index, so days past
        /// the end reuse the last entry.
        /// </summary>
        [SerializeField] private GameDaySequenceConfig _sequence;
        /// <summary>
        /// Initialize requires this point; the hero is teleported here every morning.
        /// </summary>
        [SerializeField] private Transform _wakePoint;
        /// <summary>
        /// Delay handed to the spawner each time admissions are refreshed while the shift runs with
        /// open doors.
        /// </summary>
        [SerializeField, Min(0f)] private float _guestEntranceDelay = 8f;
        [SerializeField] private UnityEvent _doorsOpened = new UnityEvent();
        [SerializeField] private UnityEvent _doorsClosed = new UnityEvent();
        [SerializeField] private UnityEvent _dayStarted = new UnityEvent();
        /// <summary>
        /// Holds the budget, the quota-paid flag and the failed-quota count; every credit and spend
        /// in this class goes through it.
        /// </summary>
        private readonly ChurchEconomy _economy = new ChurchEconomy();
        private DebugCheatsConfig _cheats;
        /// <summary>
        /// This flag and _lastCheatAmount remember the last applied cheat target, so the budget is
        /// topped up once per target value rather than every frame.
        /// </summary>
        private bool _moneyCheatApplied;
        private int _lastCheatAmount;
        private GuestSpawner _spawner;
        private Hero.Hero _hero;
        private DayCycle _cycle;
        private SpecialGuestDirector _specialGuests;
        /// <summary>
        /// Returns 0 before Initialize; with development the quota comes from the development
        /// config, otherwise from the day config.
        /// </summary>
        public int DailyQuota => IsInitialized
            ? Development != null ? Development.Config.Quota(DayNumber) : GetConfig(DayNumber).Quota
            : 0;
        public ChurchDevelopment Development { get; private set; }
        public bool IsTransitioning { get; private set; }
        public Utilities.Foundation.Reactive.IReadOnlyVariable<int> Budget => _economy.Budget;
        public int ChurchBudget => Budget.Value;
        public int FailedQuotas => _economy.FailedQuotas;
        /// <summary>
        /// A day whose quota is 0 counts as paid even though the economy flag was never set.
        /// </summary>
        public bool QuotaPaid => _economy.QuotaPaid || (IsInitialized && DailyQuota == 0);
        /// <summary>
        /// An unpaid quota blocks sleeping only once FailedQuotas is above zero, so the first miss
        /// is tolerated.
        /// </summary>
        public bool CanSleepWithQuota => QuotaPaid || FailedQuotas == 0;
        /// <summary>
        /// Shopping is limited to the Preparation and Closed phases, outside the sleep transition.
        /// </summary>
        public bool CanShop => IsInitialized && isActiveAndEnabled && !IsTransitioning &&
                               (Phase == DayPhase.Preparation || Phase == DayPhase.Closed);

        /// <summary>Removes the price from the church budget while shopping is allowed.</summary>
        public bool TrySpendShopMoney(int price) => CanShop && _economy.TrySpend(price);
        /// <summary>
        /// Selling offerings is narrower than buying: only the Closed phase qualifies.
        /// </summary>
        public bool TryCreditOfferingSale(int price) =>
            CanShop && Phase == DayPhase.Closed && _economy.TryCredit(price);

        /// <summary>
        /// Pays the daily quota only when the church budget can actually cover it and the church is closed.
        /// </summary>
        public bool TryPayQuota(out string reason)
        {
            // On success CanUse leaves reason empty, so a later refusal by the economy returns
            // false with an empty reason.
            if (!CanUse(out reason)) return false;
            if (Phase != DayPhase.Closed) { reason = "Сначала закрой церковь."; return false; }
            if (QuotaPaid) { reason = "Квота уже сдана."; return false; }
            int price = DailyQuota;
            // The budget is checked here so the player sees the exact shortfall; for example, a
            // quota of 150 with a budget of 120 reports a shortfall of 30.
            if (ChurchBudget < price)
            {
                reason = $"Не хватает ${price - ChurchBudget}.";
                return false;
            }

            if (!_economy.TryPayQuota(price)) return false;
            reason = $"Квота сдана. Списано ${price}.";
            ChurchTutorials.Record("quota");
            ChurchAudio.PlayCue(ChurchSound.QuotaPaid);
            return true;
        }
        public GameDayConfig CurrentDayConfig => IsInitialized ? GetConfig(DayNumber) : null;
        public bool IsShiftRunning => _cycle != null && _cycle.IsShiftRunning;
        public bool AreDoorsOpen => _cycle != null && _cycle.AreDoorsOpen;
        public event Action<bool> DoorsChanged;

        /// <summary>
        /// Candle orders are credited only during a running shift, while dispatched orders below
        /// are accepted in any phase except RunComplete, including after closing.
        /// </summary>
        public bool TryCreditCandleOrder(int amount) => IsShiftRunning && _economy.TryCredit(amount);

        public bool TryCreditDispatchedOrder(int amount) =>
            IsInitialized && Phase != DayPhase.RunComplete && _economy.TryCredit(amount);
        public event Action DonationsChanged;
        /// <summary>
        /// The cycle is created at the end of Initialize; until then DayNumber reads 1 and Phase
        /// reads Preparation.
        /// </summary>
        public bool IsInitialized => _cycle != null;
        public int DayNumber => _cycle?.DayNumber ?? 1;
        public int DailyDonations { get; private set; }
        public int DailyForcedDonations { get; private set; }
        public bool CanDemandDonation => Phase == DayPhase.ReceivingGuests || Phase == DayPhase.WaitingForGuestsToLeave;
        public DayPhase Phase => _cycle?.Phase ?? DayPhase.Preparation;
        public float RemainingTime => _cycle?.RemainingTime ?? 0f;
        public event Action<DayPhase> PhaseChanged;
        public event Action<GameDayConfig> DayStarted;
        public event Action DayEnded;
        public void AttachSpecialGuests(SpecialGuestDirector visitors) => _specialGuests = visitors;
        /// <summary>
        /// Regular and special guests are summed; this total blocks sleeping, changes the door
        /// message and is fed into the cycle update.
        /// </summary>
        public int ActiveGuests =>
            (_spawner?.ActiveCount ?? 0) + (_specialGuests != null ? _specialGuests.ActiveCount : 0);
        public bool TryCreditSpecialGuest(int amount) => IsShiftRunning && _economy.TryCredit(amount);
        public int GuestLimit => _spawner?.AdmissionLimit ?? 0;

        /// <summary>
        /// All validation runs before any field is assigned, so a throw leaves the controller
        /// uninitialized; a second call throws.
        /// </summary>
        public void Initialize(GuestSpawner spawner, Hero.Hero hero, ChurchDevelopment development = null)
        {
            if (IsInitialized) throw new InvalidOperationException("Цикл дня уже инициализирован.");
            if (_wakePoint == null) throw new InvalidOperationException("В DayCycleController назначьте Wake Point в комнате служащего.");
            if (_sequence == null || _sequence.Days == null || _sequence.Days.Count == 0)
                throw new InvalidOperationException("Назначьте конфиг последовательности с хотя бы одним днём.");
            foreach (GameDayConfig item in _sequence.Days)
                if (item == null) throw new InvalidOperationException("В списке настроек дней есть пустой элемент.");

            _spawner = spawner ?? throw new ArgumentNullException(nameof(spawner));
            _hero = hero ?? throw new ArgumentNullException(nameof(hero));
            // A disabled development instance is treated as absent; then the run starts on day 1
            // with the economy's default state.
            Development = development != null && development.Enabled ? development : null;
            Development?.Bind(this);
            // With development, the start day, morning budget and failed-quota count are restored
            // from its save.
            int startDay = Development != null ? Development.Save.Day : 1;
            if (Development != null)
                _economy.RestoreMorning(Development.Save.Budget, Development.Save.FailedQuotas);

            // The cheat config may be missing; ApplyMoneyCheat then does nothing.
            _cheats = Resources.Load<DebugCheatsConfig>("Configs/Debug/Cheats");
            ApplyMoneyCheat();

            GameDayConfig firstDay = GetConfig(startDay);
            ResetSpawner(firstDay);
            // The cycle starts with the duration from Duration(startDay), which prefers the
            // development config over the day config.
            _cycle = new DayCycle(Duration(startDay), _sequence.Days.Count, Development != null, startDay);
            _cycle.PhaseChanged += OnPhaseChanged;
            _cycle.DoorsChanged += OnDoorsChanged;
            _spawner.VoluntaryDonationReceived += OnVoluntaryDonationReceived;
            // The doors start closed, and listeners are told so before DayStarted fires.
            _doorsClosed.Invoke();
            _dayStarted.Invoke();
            DayStarted?.Invoke(firstDay);
            DonationsChanged?.Invoke();
            ChurchAudio.PlayCue(ChurchSound.Morning);
        }

        public void Tick(float deltaTime)
        {
            // Nothing advances before Initialize, while disabled, during the async transition, or
            // for a zero or negative delta.
            if (!IsInitialized || !isActiveAndEnabled || IsTransitioning || deltaTime <= 0f) return;
            // Rechecked every tick so a runtime change to the cheat config takes effect.
            ApplyMoneyCheat();
            // The ShiftEnd cue plays only on the tick where the shift changes from running to
            // stopped.
            bool wasShiftRunning = _cycle.IsShiftRunning;
            _cycle.Update(deltaTime, ActiveGuests);
            if (wasShiftRunning && !_cycle.IsShiftRunning)
                ChurchAudio.PlayCue(ChurchSound.ShiftEnd);
            _spawner.Update(deltaTime);
        }

        /// <summary>
        /// Raises the budget to the cheat target but never lowers it; with a target of 10000 and a
        /// budget of 2500 it credits 7500, and with a budget of 12000 it credits nothing.
        /// </summary>
        private void ApplyMoneyCheat()
        {
            if (_cheats == null || !_cheats.LotsOfMoney)
            {
                // Clearing the flag means that re-enabling the cheat tops the budget up again.
                _moneyCheatApplied = false;
                return;
            }

            int target = _cheats.MoneyAmount;
            // For the same target the top-up is skipped, so money spent afterwards is not refilled
            // each frame.
            if (_moneyCheatApplied && _lastCheatAmount == target) return;
            _moneyCheatApplied = true;
            _lastCheatAmount = target;
            int deficit = target - ChurchBudget;
            if (deficit > 0) _economy.TryCredit(deficit);
        }

        /// <summary>Используется кнопкой двери: сначала открывает, затем закрывает двери.</summary>
        public bool TryUseEntrance(out string reason)
        {
            reason = string.Empty;
            if (!CanUse(out reason)) return false;

            // Opening takes priority over closing; with development, admission must also be
            // unlocked, and the message depends on whether a guest activity was bought.
            if (_cycle.CanOpen)
            {
                if (Development != null && !Development.CanAdmitGuests)
                {
                    reason = Development.HasGuestActivity
                        ? "Утром ответьте на звонок о расширении."
                        : "Сначала купите активность для гостей у компьютера.";
                    return false;
                }
                return _cycle.TryOpen();
            }
            if (_cycle.CanClose) return _cycle.TryClose();

            // Fallback reason chosen by phase; any remaining guest also gives the wait message
            // outside the waiting phase.
            reason = Phase == DayPhase.RunComplete
                ? "Все смены пройдены."
                : Phase == DayPhase.Preparation
                    ? "Сначала начните рабочий день отдельной кнопкой."
                : Phase == DayPhase.WaitingForGuestsToLeave || ActiveGuests > 0
                    ? "Дождитесь ухода всех гостей."
                    : "Двери уже закрыты. Можно идти спать.";
            return false;
        }

        /// <summary>Отдельная кнопка смены. Двери остаются закрытыми, пока смена не готова.</summary>
        public bool TryStartShift(out string reason)
        {
            if (!CanUse(out reason)) return false;
            // On day 1 with development, the shift stays blocked until the save marks the intro
            // call as explained.
            if (DayNumber == 1 && Development != null && !Development.Save.IntroExplained)
            {
                reason = "Сначала ответьте на утренний звонок и дослушайте разговор.";
                return false;
            }
            if (_cycle.TryStartShift())
            {
                ChurchTutorials.Record("shift");
                ChurchAudio.PlayCue(ChurchSound.ShiftStart);
                return true;
            }
            reason = "Рабочий день уже начат или завершён. Следующий начнётся после сна.";
            return false;
        }

        /// <summary>
        /// Synchronous day change, used only without development; with development it refuses and
        /// SleepAsync must be used.
        /// </summary>
        public bool TrySleep(out string reason)
        {
            if (!CanUse(out reason)) return false;
            // The order of checks decides which reason the player sees: quota first, then the end
            // of the run, then cycle and guest state.
            if (!CanSleepWithQuota)
            {
                reason = "Один пропуск квоты уже использован. Сначала оплатите взнос.";
                return false;
            }
            if (Phase == DayPhase.RunComplete) { reason = "Все смены пройдены."; return false; }
            if (!_cycle.CanSleep || ActiveGuests > 0)
            {
                reason = "Дождитесь конца рабочего дня и ухода всех гостей.";
                return false;
            }
            if (_wakePoint == null) { reason = "Не назначена точка пробуждения."; return false; }
            if (Development != null)
            {
                // With development active, the asynchronous transition to the next morning is used instead.
                reason = "Используйте переход ко следующему утру.";
                return false;
            }

            // DayEnded fires before the economy settles the day, so listeners see the day's last
            // budget and quota state.
            DayEnded?.Invoke();
            // A true result is treated as a missed quota and logged.
            if (_economy.FinishDay(DailyQuota))
                Debug.Log($"[Day] Квота за день {DayNumber} не сдана. Штрафных дней: {FailedQuotas}.", this);

            // On the last day the run is finished instead of advanced; the spawner, hero and
            // economy are left untouched.
            if (_cycle.IsLastDay)
                return _cycle.TryFinishRun();

            GameDayConfig nextDay = GetConfig(DayNumber + 1);
            ResetSpawner(nextDay);
            // The hero drops what it holds before being teleported to the wake point.
            _hero.Drop();
            _hero.Character.Teleport(_wakePoint.position, _wakePoint.rotation);
            _economy.BeginNextDay();
            DailyDonations = 0;
            DailyForcedDonations = 0;
            // Without development, Duration(day) equals the config duration, so reading
            // nextDay.Duration directly gives the same value.
            _cycle.TryStartNextDay(nextDay.Duration);
            _dayStarted.Invoke();
            DayStarted?.Invoke(nextDay);
            DonationsChanged?.Invoke();
            reason = string.Empty;
            return true;
        }

        /// <summary>
        /// The first failing condition sets the reason; an empty reason means the controller is
        /// usable.
        /// </summary>
        private bool CanUse(out string reason)
        {
            reason = IsTransitioning ? "Начинается новый день."
                : !IsInitialized ? "Цикл дня ещё не готов."
                : !isActiveAndEnabled ? "Цикл дня отключён."
                : _hero == null || _hero.Character == null || _hero.LifeCycle.IsDead.Value
                    ? "Игрок недоступен." : string.Empty;
            return reason.Length == 0;
        }

        /// <summary>
        /// Clamps to the sequence; with 5 days configured, day 7 maps to index 4 and day 0 to index
        /// 0.
        /// </summary>
        private GameDayConfig GetConfig(int dayNumber) =>
            _sequence.Days[Mathf.Clamp(dayNumber - 1, 0, _sequence.Days.Count - 1)];

        private float Duration(int day) =>
            Development != null ? Development.Config.Duration(day) : GetConfig(day).Duration;

        /// <summary>
        /// Without development it falls back to TrySleep. Otherwise it disables the character body,
        /// plays the DayTransitionView on this GameObject if there is one, and then advances the
        /// day.
        /// </summary>
        public async Task<bool> SleepAsync(CancellationToken token = default)
        {
            if (Development == null) return TrySleep(out _);
            // Same preconditions as TrySleep, but a failure returns false with no reason.
            if (!CanUse(out _) || !_cycle.CanSleep || ActiveGuests > 0 || !CanSleepWithQuota) return false;
            // IsTransitioning blocks Tick, CanUse and CanShop until the finally block clears it.
            IsTransitioning = true;
            var transition = GetComponent<DayTransitionView>();
            var body = _hero.Character;
            bool wasEnabled = body.enabled;
            body.enabled = false;
            try
            {
                if (transition != null) await transition.Show(DayNumber + 1, token);
                // Cancellation during the transition aborts before any day state changes, and the
                // finally block still restores everything.
                token.ThrowIfCancellationRequested();
                DayEnded?.Invoke();
                // A missed quota is written to the save so a warning can be shown on the next
                // morning.
                if (_economy.FinishDay(DailyQuota))
                {
                    Development.Save.QuotaWarningPending = true;
                    Development.Save.LastMissedQuotaDay = DayNumber;
                }
                int nextDay = DayNumber + 1;
                ResetSpawner(GetConfig(nextDay));
                _hero.Drop();
                body.Teleport(_wakePoint.position, _wakePoint.rotation);
                _economy.BeginNextDay();
                DailyDonations = 0;
                DailyForcedDonations = 0;
                _cycle.TryStartNextDay(Duration(nextDay));
                _dayStarted.Invoke();
                DayStarted?.Invoke(GetConfig(nextDay));
                DonationsChanged?.Invoke();
                ChurchAudio.PlayCue(ChurchSound.Morning);
                return true;
            }
            finally
            {
                // The body and controller may be destroyed during the await; Unity's overloaded
                // null comparison detects that before they are touched.
                if (body != null) body.enabled = wasEnabled;
                if (this != null)
                {
                    IsTransitioning = false;
                    if (transition != null) transition.Hide();
                    // A checkpoint is taken whether the transition completed, threw or was
                    // cancelled.
                    if (Development != null) Development.Checkpoint();
                }
            }
        }

        /// <summary>
        /// With development, the prestige level supplies interval and concurrency and the daily cap
        /// argument is 0; without it, all three values come from the day config.
        /// </summary>
        private void ResetSpawner(GameDayConfig config)
        {
            ChurchProgressionConfig.PrestigeLevel level = Development != null ? Development.Level : null;
            _spawner.ResetForDay(
                level == null ? config.GuestInterval : level.GuestInterval,
                level == null ? config.MaxConcurrentGuests : level.ConcurrentGuests,
                level == null ? config.MaxGuestsPerDay : 0);
        }
        private void OnVoluntaryDonationReceived(int amount)
        {
            // Voluntary donations count only while guests are being received or are leaving; at
            // other times they are ignored.
            if (!CanDemandDonation) return;
            if (!_economy.TryCredit(amount)) return;
            DailyDonations += amount;
            ChurchAudio.PlayCue(ChurchSound.Donation);
            ChurchTutorials.Record("donation");
            DonationsChanged?.Invoke();
            Debug.Log($"[Day] Пожертвование +${amount}. За смену: ${DailyDonations}.", this);
        }

        public void CreditForcedDonation(int amount)
        {
            // Same phase gate as voluntary donations, but only DailyForcedDonations grows and
            // DonationsChanged is not raised.
            if (!CanDemandDonation || !_economy.TryCredit(amount)) return;
            DailyForcedDonations += amount;
            ChurchAudio.PlayCue(ChurchSound.Donation);
        }

        private void OnPhaseChanged(DayPhase phase)
        {
            // Admissions are re-evaluated before listeners are notified of the new phase.
            RefreshGuestAdmissions();
            Debug.Log($"[Day] День {DayNumber}: {phase}", this);
            PhaseChanged?.Invoke(phase);
        }

        private void OnDoorsChanged(bool open)
        {
            ChurchAudio.PlayCue(open ? ChurchSound.DoorOpen : ChurchSound.DoorClose);
            if (open) ChurchTutorials.Record("doors");
            if (open) _doorsOpened.Invoke(); else _doorsClosed.Invoke();
            RefreshGuestAdmissions();
            DoorsChanged?.Invoke(open);
        }

        private void RefreshGuestAdmissions()
        {
            // The spawner runs only while enabled, in a running shift, with the doors open; any
            // other combination stops it.
            if (isActiveAndEnabled && IsShiftRunning && AreDoorsOpen) _spawner.Start(_guestEntranceDelay);
            else _spawner.Stop();
        }

        /// <summary>
        /// Disabling stops spawning, and OnEnable resumes it if the conditions still hold.
        /// </summary>
        private void OnDisable()
        {
            _spawner?.Stop();
        }

        private void OnEnable()
        {
            if (IsInitialized) RefreshGuestAdmissions();
        }

        /// <summary>
        /// Unsubscribes from the cycle and spawner so they keep no reference to this destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            if (_cycle != null)
            {
                _cycle.PhaseChanged -= OnPhaseChanged;
                _cycle.DoorsChanged -= OnDoorsChanged;
            }

            if (_spawner != null) _spawner.VoluntaryDonationReceived -= OnVoluntaryDonationReceived;

            _spawner?.Stop();
        }
    }
}
