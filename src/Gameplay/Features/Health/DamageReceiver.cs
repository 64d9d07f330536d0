/*
 * Applies damage to a Health attribute. NaN, infinite and negative amounts throw, and zero damage
 * or empty health is ignored.
 */
using System;

namespace _Project.Develop.Runtime.Gameplay.Features.Health
{
    public sealed class DamageReceiver : IDamageable
    {
        private readonly Attributes.Health _health;

        public DamageReceiver(Attributes.Health health)
        {
            _health = health ?? throw new ArgumentNullException(nameof(health));
        }

        public void TakeDamage(float damage)
        {
            if (float.IsNaN(damage) || float.IsInfinity(damage) || damage < 0f)
                throw new ArgumentOutOfRangeException(nameof(damage));

            // Both early returns mean Reduce is called only with a positive amount on non-empty
            // health.
            if (_health.IsEmpty || damage == 0f)
                return;

            _health.Reduce(damage);
        }
    }
}
