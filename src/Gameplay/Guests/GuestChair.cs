/*
 * Ties a guest seat point to a Placeable chair: the GuestPoint is enabled only while the chair
 * reports being placed and is switched off when the chair is disabled. The chair may be carried
 * only while its point is free and nobody occupies it through the sit action.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using _Project.Develop.Runtime.Gameplay.Guests.Routing;
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;
using _Project.Develop.Runtime.Gameplay.Placement;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests
{
    [RequireComponent(typeof(Placeable))]
    public class GuestChair : MonoBehaviour, ICarryCondition
    {
        [SerializeField] private GuestPoint _guestPoint;
        [SerializeField] private SitOnChairAction _sitAction;
        private Placeable _placeable;

        public bool CanCarry => _guestPoint.IsFree && !_sitAction.IsOccupied;

        private void Awake()
        {
            _placeable = GetComponent<Placeable>();
            // Fails at Awake so a misconfigured prefab can't reach CanCarry or RefreshAvailability
            // with missing references.
            if (_guestPoint == null || _sitAction == null)
                throw new InvalidOperationException("В GuestChair не назначены точка гостя или действие посадки.");
        }

        private void OnEnable()
        {
            _placeable.PlacementChanged += OnPlacementChanged;
            // Resyncs on enable, because placement events fired while disabled were not received.
            RefreshAvailability();
        }

        private void OnDisable()
        {
            _placeable.PlacementChanged -= OnPlacementChanged;
            if (_guestPoint != null)
                _guestPoint.enabled = false;
        }

        private void OnPlacementChanged(bool isPlaced) => RefreshAvailability();

        private void RefreshAvailability() => _guestPoint.enabled = _placeable.IsPlaced;
    }
}
