/*
 * Fires an instant ray from a shoot point's position along its forward axis. The ray reaches up to
 * a fixed range, tests only the hit mask layers and ignores trigger colliders. A hit is published
 * through the Hit event for listeners, and nothing else is done with it.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Combat.Contracts;
using _Project.Develop.Runtime.Utilities.Foundation.Reactive;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Combat.Shooting
{
    public class RaycastShooter : IShooter
    {
        public IReadOnlyEvent<RaycastHit> Hit => _hit;
        
        private readonly ReactiveEvent<RaycastHit> _hit = new();
        private readonly Transform _shootPoint;
        private readonly float _range;
        private readonly LayerMask _hitMask;
        
        public RaycastShooter(Transform shootPoint, float range, LayerMask hitMask)
        {
            if (shootPoint == null) throw new ArgumentNullException(nameof(shootPoint));
            if (float.IsNaN(range) || float.IsInfinity(range) || range <= 0f) throw new ArgumentOutOfRangeException(nameof(range));
            
            _shootPoint = shootPoint;
            _range = range;
            _hitMask = hitMask;
        }
        

        public bool TryShoot()
        {
            // Unity's overloaded null check also catches a destroyed transform, which is the only
            // case that returns false.
            if (_shootPoint == null) return false;
            
            var ray = new Ray(_shootPoint.position, _shootPoint.forward);

            // Raycast reports only the nearest collider within range.
            if (Physics.Raycast(ray, out var hit, _range, _hitMask, QueryTriggerInteraction.Ignore))
            {
                _hit.Invoke(hit);
            }
            
            // Returns true on a miss too, so the result means a shot was fired, not that something
            // was hit.
            return true;
        }
    }
}
