/*
 * Configures the tube dispenser: the interval between tubes, the initial delay, the ejection speed
 * and direction, the clearance needed at an outlet, the tube prefab and the candle order types on
 * offer. Every numeric getter re-clamps to its Inspector floor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Days
{
    [CreateAssetMenu(menuName = "Configs/Gameplay/Pneumatic Mail/Machine")]
    public sealed class PneumaticMachineConfig : ScriptableObject
    {
        [Tooltip("Пауза между тубами в секундах. Меньше пауза — больше писем за рабочий день. Дневного лимита нет.")]
        [SerializeField, Min(0.05f)] private float _releaseInterval = 16f;
        [SerializeField, Min(0f)] private float _initialDelay = 3f;
        [Tooltip("Начальная скорость физической тубы, м/с.")]
        [SerializeField, Min(0f)] private float _ejectionSpeed = 1f;
        [Tooltip("Расстояние, которое должна освободить туба перед повторным выпуском из той же трубы.")]
        [SerializeField, Min(0.01f)] private float _outletClearance = 0.35f;
        [Tooltip("Направление относительно точки выпуска. Тубы не ждут приземления предыдущей.")]
        [SerializeField] private Vector3 _localEjectionDirection = Vector3.left;
        [SerializeField] private GameObject _tubePrefab;
        [SerializeField] private CandleOrderTypeConfig[] _orderTypes = Array.Empty<CandleOrderTypeConfig>();

        public GameObject TubePrefab => _tubePrefab;
        /// <summary>
        /// These floors repeat the Min attributes, so values stored outside the Inspector still
        /// read as at least 0.05, 0 and 0.01.
        /// </summary>
        public float ReleaseInterval => Mathf.Max(0.05f, _releaseInterval);
        public float InitialDelay => Mathf.Max(0f, _initialDelay);
        public float EjectionSpeed => Mathf.Max(0f, _ejectionSpeed);
        public float OutletClearance => Mathf.Max(0.01f, _outletClearance);
        /// <summary>
        /// A zero vector falls back to Vector3.left. Any other vector is normalized to length 1, so
        /// (0, 0, 2) reads as (0, 0, 1).
        /// </summary>
        public Vector3 LocalEjectionDirection =>
            _localEjectionDirection.sqrMagnitude > 0f ? _localEjectionDirection.normalized : Vector3.left;
        /// <summary>
        /// Exposes the serialized array directly, so it may be empty or contain null entries.
        /// </summary>
        public IReadOnlyList<CandleOrderTypeConfig> OrderTypes => _orderTypes;
    }
}
