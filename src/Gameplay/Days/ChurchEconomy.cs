/*
 * Keeps a budget that never goes below zero and is published as a reactive value, together with
 * the quota state for the current day. Credits and spends either apply in full or leave the budget
 * unchanged. The quota can be paid at most once per day, and only before FinishDay. FinishDay
 * counts a failure when the quota was not paid. BeginNextDay clears both per-day flags, and
 * RestoreMorning also calls it.
 */
using _Project.Develop.Runtime.Utilities.Foundation.Reactive;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    /// <summary>
    /// Бюджет и дневная квота: зачисление, траты, оплата квоты и подсчёт
    /// неоплаченных квот.
    /// </summary>
    public sealed class ChurchEconomy
    {
        private readonly ReactiveVariable<int> _budget = new ReactiveVariable<int>(0);
        private bool _dayFinished;

        public IReadOnlyVariable<int> Budget => _budget;
        public bool QuotaPaid { get; private set; }
        public int FailedQuotas { get; private set; }

        /// <summary>
        /// Negative saved values are clamped to zero, and a fresh day begins, so a restored morning
        /// never keeps the paid or finished flags.
        /// </summary>
        public void RestoreMorning(int budget, int failures)
        {
            _budget.Value = System.Math.Max(0, budget);
            FailedQuotas = System.Math.Max(0, failures);
            BeginNextDay();
        }

        public bool TryCredit(int amount)
        {
            // The overflow test is written as a subtraction so that it cannot overflow itself:
            // with a budget of 2,147,483,600, a credit of 100 is refused because only 47 fits.
            if (amount <= 0 || amount > int.MaxValue - _budget.Value)
            {
                return false;
            }

            _budget.Value += amount;
            return true;
        }

        public bool TrySpend(int amount)
        {
            if (amount <= 0 || _budget.Value < amount)
            {
                return false;
            }

            _budget.Value -= amount;
            return true;
        }

        public bool TryPayQuota(int amount)
        {
            // Once FinishDay has run, the quota is refused even if it was never paid.
            if (_dayFinished || QuotaPaid || amount <= 0 || _budget.Value < amount)
            {
                return false;
            }

            QuotaPaid = true;
            _budget.Value -= amount;
            return true;
        }

        /// <summary>
        /// Returns true only when this call records a new failure. A second call on the same day, a
        /// non-positive quota or a paid quota all return false.
        /// </summary>
        public bool FinishDay(int quota)
        {
            if (_dayFinished)
            {
                return false;
            }

            // Set before the quota test, so the day still counts as finished even when no failure
            // is recorded.
            _dayFinished = true;
            if (quota <= 0 || QuotaPaid)
            {
                return false;
            }

            FailedQuotas++;
            return true;
        }

        public void BeginNextDay()
        {
            QuotaPaid = false;
            _dayFinished = false;
        }
    }
}
