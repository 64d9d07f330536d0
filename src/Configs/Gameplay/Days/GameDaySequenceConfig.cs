/*
 * Lists the day configs of a playthrough in order and exposes them as a read-only list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Days
{
    [CreateAssetMenu(fileName = "GameDaySequenceConfig", menuName = "Configs/Gameplay/Days/Day Sequence")]
    public sealed class GameDaySequenceConfig : ScriptableObject
    {
        [Tooltip("Дни прохождения в порядке от первого до последнего.")]
        [SerializeField] private GameDayConfig[] _days = Array.Empty<GameDayConfig>();

        /// <summary>
        /// Returns the serialized array itself through IReadOnlyList; no copy is made, and entries
        /// can be null if slots are left empty.
        /// </summary>
        public IReadOnlyList<GameDayConfig> Days => _days;
    }
}
