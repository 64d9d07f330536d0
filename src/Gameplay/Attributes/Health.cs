/*
 * Tracks a health value between zero and a fixed maximum and publishes changes through a reactive
 * variable that readers can observe. It starts full and checks every input before changing the
 * value.
 */
using _Project.Develop.Runtime.Gameplay.Features.Health;
using _Project.Develop.Runtime.Utilities.Foundation.Reactive;
using System;

namespace _Project.Develop.Runtime.Gameplay.Attributes
{
    public class Health : IHealth
    {
        private readonly ReactiveVariable<float> _currentValue = new();

        public Health(float maxValue)
        {
            // Rejects NaN, infinity and non-positive maxima, so the clamping in Reduce and
            // Increase always has a valid upper bound.
            if (float.IsNaN(maxValue) || float.IsInfinity(maxValue) || maxValue <= 0f)
                throw new ArgumentOutOfRangeException(nameof(maxValue));

            MaxValue = maxValue;
            _currentValue.Value = MaxValue;
        }

        public float MaxValue { get; }
        public IReadOnlyVariable<float> CurrentValue => _currentValue;
        /// <summary>
        /// True once damage brings the value to exactly 0, since Reduce never goes lower.
        /// </summary>
        public bool IsEmpty => _currentValue.Value <= 0f;

        public void Reduce(float value)
        {
            if (float.IsNaN(value) || float.IsInfinity(value) || value < 0f)
                throw new ArgumentOutOfRangeException(nameof(value));

            // Floors at zero: with 30 left, Reduce(50) leaves 0, not −20. Reduce(0) is accepted.
            _currentValue.Value = Math.Max(0f, _currentValue.Value - value);
        }

        public void Increase(float value)
        {
            // Unlike Reduce, a zero amount throws here. With a maximum of 100 and 90 left,
            // Increase(25) caps at 100.
            if (float.IsNaN(value) || float.IsInfinity(value) || value <= 0f)
                throw new ArgumentOutOfRangeException(nameof(value));

            _currentValue.Value = Math.Min(MaxValue, _currentValue.Value + value);
        }
    }
}
