/*
 * Marks a spot where guests can do one type of activity. It keeps itself in a
 * GuestActivityRegistry only while it is enabled and, if it has a Placeable, placed. Initialize
 * sets the registry. OnEnable, OnDisable and placement changes then add or remove the entry again.
 * IsUsable and IsAvailable are the live checks the registry filters on; IsAvailable also needs the
 * point to be free.
 */
using _Project.Develop.Runtime.Gameplay.Guests.Routing;
using _Project.Develop.Runtime.Gameplay.Placement;
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests.Activities
{
    public class GuestActivity : MonoBehaviour
    {
        [SerializeField] private GuestActivityType _type;
        [SerializeField] private GuestPoint _point;

        [Tooltip("Время остановки у точки без взаимодействия.")]
        [SerializeField, Min(0f)] private float _stayDuration = 5f;

        private Placeable _placeable;
        private GuestActivityRegistry _registry;

        public GuestActivityType Type => _type;
        public GuestPoint Point => _point;
        public float StayDuration => Mathf.Max(0f, _stayDuration);
        /// <summary>
        /// Without a Placeable, the placement condition counts as met.
        /// </summary>
        public bool IsUsable => isActiveAndEnabled && (_placeable == null || _placeable.IsPlaced) && _point != null && _point.isActiveAndEnabled;
        public bool IsAvailable => IsUsable && _point.IsFree;

        private void Awake()
        {
            _placeable = GetComponent<Placeable>();

            // A missing point throws here, so every later use of Point assumes it is set.
            if (_point == null)
                throw new InvalidOperationException("В GuestActivity не назначена точка интереса.");
        }

        public void Initialize(GuestActivityRegistry registry)
        {
            if (registry == null)
                throw new ArgumentNullException(nameof(registry));

            // The activity is removed from a previous registry first, so it is never listed in
            // two.
            _registry?.Unregister(this);
            _registry = registry;
            // Registration does nothing until a registry is assigned, so an OnEnable before
            // Initialize registers nothing; this call catches up.
            RefreshRegistration();
        }

        private void OnEnable()
        {
            if (_placeable != null)
                _placeable.PlacementChanged += OnPlacementChanged;

            RefreshRegistration();
        }

        private void OnDisable()
        {
            if (_placeable != null)
                _placeable.PlacementChanged -= OnPlacementChanged;

            RemoveFromRegistry();
        }

        private void OnPlacementChanged(bool isPlaced) => RefreshRegistration();

        private void RefreshRegistration()
        {
            if (_registry == null)
                return;

            // The Placeable is read directly rather than using the event argument, so every
            // trigger checks the same current state.
            bool isPlaced = _placeable == null || _placeable.IsPlaced;

            if (!isActiveAndEnabled || !isPlaced)
            {
                RemoveFromRegistry();
                return;
            }

            // Register returns false for an entry already listed, so the log appears only on a
            // real addition.
            if (_registry.Register(this))
                Debug.Log($"[GuestActivities] Добавлено занятие {_type}: {name}", this);
        }

        private void RemoveFromRegistry()
        {
            // The removal log likewise appears only when an entry was actually removed.
            if (_registry != null && _registry.Unregister(this))
                Debug.Log($"[GuestActivities] Убрано занятие {_type}: {name}", this);
        }
    }
}
