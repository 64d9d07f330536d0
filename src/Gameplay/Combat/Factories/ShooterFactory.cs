/*
 * Creates raycast shooters behind the IShooter interface; the constructor throws on a null shoot
 * point or non-positive range.
 */
using _Project.Develop.Runtime.Gameplay.Combat.Contracts;
using _Project.Develop.Runtime.Gameplay.Combat.Shooting;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Combat.Factories
{
    public class ShooterFactory
    {
        public IShooter CreateRaycast(Transform shootPoint, float range, LayerMask hitMask)
        {
            return new RaycastShooter(shootPoint, range, hitMask);
        }
    }
}
