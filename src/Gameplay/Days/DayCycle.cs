/*
 * Runs a state machine over a run of days. TryStartShift moves Preparation to ReceivingGuests, and
 * Update counts the timer down only in that phase. When the timer runs out, the phase becomes
 * Closed, or WaitingForGuestsToLeave if guests remain; a waiting day closes once no guests are
 * left. From Closed, TryStartNextDay returns to Preparation with a new duration, or TryFinishRun
 * ends a finite run on its last day. PhaseChanged fires on every phase set, and DoorsChanged only
 * on a real change.
 */
using System;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    /// <summary>
    /// Дневные фазы: подготовка, приём гостей, ожидание ухода гостей и закрытое
    /// состояние до сна.
    /// </summary>
    public sealed class DayCycle
    {
        /// <summary>
        /// Not readonly, because TryStartNextDay replaces it for the coming day.
        /// </summary>
        private float _duration;
        private readonly int _dayCount;
        private readonly bool _endless;

        public event Action<DayPhase> PhaseChanged;
        public event Action<bool> DoorsChanged;

        public DayPhase Phase { get; private set; }
        public int DayNumber { get; private set; } = 1;
        public float RemainingTime { get; private set; }
        public bool IsShiftRunning => Phase == DayPhase.ReceivingGuests;
        public bool AreDoorsOpen { get; private set; }

        public bool CanStartShift => Phase == DayPhase.Preparation;
        public bool CanOpen => IsShiftRunning && !AreDoorsOpen;
        public bool CanClose => IsShiftRunning && AreDoorsOpen;
        public bool CanSleep => Phase == DayPhase.Closed;
        /// <summary>
        /// An endless run never has a last day.
        /// </summary>
        public bool IsLastDay => !_endless && DayNumber == _dayCount;

        public DayCycle(float duration, int dayCount, bool endless = false, int startDay = 1)
        {
            ValidateDuration(duration);
            if (dayCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(dayCount));
            }

            // A startDay below 1 is raised to 1, and the timer starts full.
            _dayCount = dayCount; _endless = endless; DayNumber = Math.Max(1, startDay); _duration = duration; RemainingTime = duration;
        }

        public bool TryStartShift()
        {
            if (!CanStartShift)
            {
                return false;
            }

            SetPhase(DayPhase.ReceivingGuests);
            return true;
        }

        public bool TryOpen()
        {
            if (!CanOpen)
            {
                return false;
            }

            SetDoors(true);
            return true;
        }

        public void Update(float deltaTime, int activeGuests)
        {
            // Non-finite and non-positive deltas are ignored, so one bad frame cannot freeze, jump
            // or rewind the timer.
            if (float.IsNaN(deltaTime) || float.IsInfinity(deltaTime) || deltaTime <= 0f)
            {
                return;
            }

            if (Phase == DayPhase.ReceivingGuests)
            {
                RemainingTime = Math.Max(0f, RemainingTime - deltaTime);
                if (RemainingTime <= 0f)
                {
                    // If two guests are inside when time runs out, the phase becomes
                    // WaitingForGuestsToLeave and the doors are forced open, even if they had been
                    // closed. With no guests the phase is Closed and the doors are shut.
                    SetPhase(activeGuests > 0 ? DayPhase.WaitingForGuestsToLeave : DayPhase.Closed);
                    SetDoors(activeGuests > 0);
                }
            }
            else if (Phase == DayPhase.WaitingForGuestsToLeave && activeGuests <= 0)
            {
                // Doors shut before the phase changes, so PhaseChanged listeners already see them
                // closed.
                SetDoors(false);
                SetPhase(DayPhase.Closed);
            }
        }

        public bool TryClose()
        {
            if (!CanClose)
            {
                return false;
            }

            SetDoors(false);
            return true;
        }

        // Новая длительность применится именно к следующему дню, не меняя
        // текущий.
        public bool TryStartNextDay(float duration)
        {
            // The int.MaxValue check stops DayNumber++ from overflowing in an endless run.
            if (!CanSleep || IsLastDay || DayNumber == int.MaxValue)
            {
                return false;
            }

            // Checked only after the state tests, so a refused call never throws, and an invalid
            // duration throws before any state changes.
            ValidateDuration(duration);
            _duration = duration;
            RemainingTime = _duration;
            DayNumber++;
            SetDoors(false);
            SetPhase(DayPhase.Preparation);
            return true;
        }

        public bool TryFinishRun()
        {
            if (!CanSleep || !IsLastDay)
            {
                return false;
            }

            SetPhase(DayPhase.RunComplete);
            return true;
        }

        private void SetPhase(DayPhase phase)
        {
            Phase = phase;
            PhaseChanged?.Invoke(phase);
        }

        private void SetDoors(bool open)
        {
            // Setting the same state again raises no event.
            if (AreDoorsOpen == open)
            {
                return;
            }

            AreDoorsOpen = open;
            DoorsChanged?.Invoke(open);
        }
        private static void ValidateDuration(float duration)
        {
            if (float.IsNaN(duration) || float.IsInfinity(duration) || duration <= 0f)
            {
                throw new ArgumentOutOfRangeException(nameof(duration), "Длительность дня должна быть положительной.");
            }
        }
    }
}
