/*
 * Derives a one-way dead flag from a health value. The flag starts true if health is already zero
 * or below, and becomes true the first time a change brings health to zero or below. It never
 * returns to false, even if health rises again. Dispose unsubscribes, and later notifications do
 * nothing.
 */
using _Project.Develop.Runtime.Utilities.Foundation.Reactive;
using System;

namespace _Project.Develop.Runtime.Gameplay.Features.LifeCycle
{
    public class LifeCycle : IDisposable
    {
        private readonly ReactiveVariable<bool> _isDead;
        private readonly IDisposable _healthSubscription;

        private bool _disposed;

        public IReadOnlyVariable<bool> IsDead => _isDead;

        public LifeCycle(IReadOnlyVariable<float> health)
        {
            if (health == null)
                throw new ArgumentNullException(nameof(health));

            _isDead = new(health.Value <= 0);
            _healthSubscription = health.Subscribe(OnHealthChanged);
        }

        private void OnHealthChanged(float oldValue, float newValue)
        {
            // Once dead, later health changes are ignored, so the flag is set only once.
            if (_disposed || _isDead.Value)
                return;

            if (newValue <= 0)
                _isDead.Value = true;
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            _healthSubscription.Dispose();
        }
    }
}
