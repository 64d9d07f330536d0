/*
 * Lists the guest configs a spawner can draw from, exposed as a read-only list over the serialized
 * array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Guests
{
    [CreateAssetMenu(fileName = "GuestSpawnConfig", menuName = "Configs/Gameplay/Guests/NewGuestSpawnConfig")]
    public class GuestSpawnConfig : ScriptableObject
    {
        [SerializeField] private GuestConfig[] _guestConfigs = Array.Empty<GuestConfig>();

        public IReadOnlyList<GuestConfig> GuestConfigs => _guestConfigs;
    }
}
