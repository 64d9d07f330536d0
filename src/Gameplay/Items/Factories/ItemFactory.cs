/*
 * Spawns item prefabs and prepares loaded scenes by wiring up their components. Every
 * GuestActivity under a root, inactive ones included, gets the shared GuestActivityRegistry, and
 * every DeliveryBox gets this factory. Create and InitializeScene both go through the same private
 * Initialize pass, so spawned items and scene objects are set up the same way.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Guests.Activities;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Items.Factories
{
    public class ItemFactory
    {
        private readonly GuestActivityRegistry _activities;

        public ItemFactory(GuestActivityRegistry activities)
        {
            _activities = activities ?? throw new ArgumentNullException(nameof(activities));
        }

        /// <summary>
        /// Создает предмет в заданной точке и инициализирует его активности
        /// и коробки доставки; при ошибке созданный объект уничтожается.
        /// </summary>
        public GameObject Create(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            if (prefab == null)
            {
                throw new ArgumentNullException(nameof(prefab));
            }

            var instance = UnityEngine.Object.Instantiate(prefab, position, rotation);
            // If Initialize throws, the half-prepared instance is destroyed and the exception is
            // rethrown to the caller. Unity defers the Destroy to the end of the frame.
            try
            {
                Initialize(instance);
                return instance;
            }
            catch
            {
                UnityEngine.Object.Destroy(instance);
                throw;
            }
        }

        public void InitializeScene(UnityEngine.SceneManagement.Scene scene)
        {
            // Only root objects are listed here; Initialize walks each root's whole hierarchy.
            foreach (var root in scene.GetRootGameObjects())
            {
                Initialize(root);
            }
        }

        private void Initialize(GameObject root)
        {
            var activities = root.GetComponentsInChildren<GuestActivity>(true);
            foreach (var activity in activities)
            {
                activity.Initialize(_activities);
            }

            var boxes = root.GetComponentsInChildren<_Project.Develop.Runtime.Gameplay.Delivery.DeliveryBox>(true);
            foreach (var box in boxes)
            {
                box.Initialize(this);
            }
        }
    }
}
