/*
 * Tracks guests waiting at one donation spot in arrival order. A guest's position in the list
 * decides where it goes: index 0 goes to the payment point, and index n goes to waiting point n-1.
 * When a guest leaves, everyone behind moves up, so callers must read GetTarget again.
 */
using _Project.Develop.Runtime.Gameplay.Guests.Routing;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests.Activities
{
    /// <summary>
    /// Общая очередь донатчиков: первую точку занимает тот, кто подошёл первым.
    /// </summary>
    [RequireComponent(typeof(GuestActivity))]
    public sealed class DonationQueue : MonoBehaviour
    {
        [SerializeField] private GuestPoint[] _waitingPoints = Array.Empty<GuestPoint>();

        private readonly List<Guest> _guests = new();

        public bool TryJoin(Guest guest)
        {
            // Capacity is the number of waiting points plus the payment spot; with 3 waiting
            // points, 4 guests fit. An inactive queue accepts no one.
            if (!isActiveAndEnabled || _guests.Count >= _waitingPoints.Length + 1)
            {
                return false;
            }

            _guests.Add(guest);
            return true;
        }

        public GuestPoint GetTarget(Guest guest, GuestPoint paymentPoint)
        {
            int index = _guests.IndexOf(guest);
            if (index < 0)
            {
                // A guest that is not in the queue gets no target.
                return null;
            }

            return index == 0 ? paymentPoint : _waitingPoints[index - 1];
        }

        public void Leave(Guest guest)
        {
            _guests.Remove(guest);
        }
    }
}
