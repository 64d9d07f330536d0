/*
 * Holds a scene's spawn point, exit point and wander transforms for guests; Validate enforces the
 * layout the spawner needs before it uses the route.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests.Routing
{
    public class GuestRoute : MonoBehaviour
    {
        [SerializeField] private GuestPoint _spawnPoint;
        [SerializeField] private GuestPoint _exitPoint;
        [SerializeField] private Transform[] _wanderPoints = Array.Empty<Transform>();

        public GuestPoint SpawnPoint => _spawnPoint;
        public GuestPoint ExitPoint => _exitPoint;
        public Transform[] WanderPoints => _wanderPoints;

        public void Validate()
        {
            if (_spawnPoint == null || _exitPoint == null)
                throw new InvalidOperationException(
                    $"Гости {name}: назначьте точки появления и выхода.");

            if (_spawnPoint == _exitPoint)
                throw new InvalidOperationException(
                    "Точки появления и выхода гостей должны различаться.");

            // Guests are created directly at the spawn point's position, so a spawn point that has
            // any approach points is rejected.
            if (_spawnPoint.ApproachPoints.Length != 0)
                throw new InvalidOperationException(
                    "У точки появления не должно быть пути подхода.");
        }
    }
}
