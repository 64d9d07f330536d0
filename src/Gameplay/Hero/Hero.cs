/*
 * Hero bundles a character with its health, damage receiver, life cycle and item carrier, and
 * forwards carrying and damage calls to them. At construction it subscribes to the life cycle's
 * death flag and drops any carried item when the hero dies. After Dispose, pickups and damage are
 * ignored. Disposing releases the subscription, carrier and life cycle but not Health.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Attributes;
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using _Project.Develop.Runtime.Gameplay.Features.Health;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Features.LifeCycle;
using _Project.Develop.Runtime.Utilities.Foundation.Reactive;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    public class Hero : IDisposable, IHealth, IDamageable, ICarrier, IInteractor
    {
        private readonly ItemCarrier _carrier;
        private readonly IDisposable _deathSubscription;
        private bool _disposed;

        public Character Character { get; }
        public Health Health { get; }
        public IDamageable Damageable { get; }
        public LifeCycle LifeCycle { get; }
        public float MaxValue => Health.MaxValue;
        public IReadOnlyVariable<float> CurrentValue => Health.CurrentValue;
        public bool IsEmpty => Health.IsEmpty;
        public ICarryable CarriedItem => _carrier.CarriedItem;
        public Transform BodyTransform => Character.BodyTransform;

        public Hero(Character character, Health health, IDamageable damageable, LifeCycle lifeCycle,
            ItemCarrier carrier)
        {
            // Character is a Unity object, so this comparison also rejects a destroyed component;
            // the other arguments get plain null checks.
            Character = character != null ? character : throw new ArgumentNullException(nameof(character));
            Health = health ?? throw new ArgumentNullException(nameof(health));
            Damageable = damageable ?? throw new ArgumentNullException(nameof(damageable));
            LifeCycle = lifeCycle ?? throw new ArgumentNullException(nameof(lifeCycle));
            _carrier = carrier ?? throw new ArgumentNullException(nameof(carrier));
            _deathSubscription = LifeCycle.IsDead.Subscribe(OnDeathChanged);
        }

        public bool TryPickUp(ICarryable item)
        {
            // Refuses after Dispose, while dead, or once the character is gone; otherwise the
            // carrier decides.
            if (_disposed || LifeCycle.IsDead.Value || Character == null || Character.IsDestroyed)
                return false;
            return _carrier.TryPickUp(item);
        }

        public void Throw(Vector3 direction)
        {
            // The sound plays before the carrier acts, at the item's current position; with
            // nothing carried, no sound plays.
            PlayThrowSound();
            _carrier.Throw(direction);
        }

        public void ThrowAt(Vector3 target)
        {
            PlayThrowSound();
            _carrier.ThrowAt(target);
        }

        private void PlayThrowSound()
        {
            if (CarriedItem?.Body != null)
                ChurchAudio.PlayCueAt(ChurchSound.Throw, CarriedItem.Body.position);
        }

        public void Drop() => _carrier.Drop();

        public void TakeDamage(float damage)
        {
            if (_disposed)
                return;
            Damageable.TakeDamage(damage);
        }

        public void Dispose()
        {
            // Later calls return at once, so nothing is disposed twice from here.
            if (_disposed)
                return;

            _disposed = true;
            _deathSubscription.Dispose();
            _carrier.Dispose();
            LifeCycle.Dispose();
        }

        /// <summary>
        /// Runs on each change of the dead flag, and dropping on death keeps a dead hero from
        /// holding an item.
        /// </summary>
        private void OnDeathChanged(bool oldValue, bool isDead)
        {
            if (isDead)
                Drop();
        }
    }
}
