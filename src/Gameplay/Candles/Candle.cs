/*
 * Models a candle that burns for a random time between two durations, then goes out and raises
 * BurnedOut. A static set shared by every candle holds those that are lit and enabled, and
 * GetPatienceDrainMultiplier counts them per scene. Lighting, putting out and enable changes keep
 * that set in step with IsLit, and RefreshVisual shows or hides the flame object and light to
 * match. Disabling a candle removes it from the count, and because Update stops while disabled,
 * its remaining burn time pauses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace _Project.Develop.Runtime.Gameplay.Candles
{
    public class Candle : MonoBehaviour
    {
        /// <summary>
        /// Data serialized under the field name _burnDuration loads into this minimum.
        /// </summary>
        [FormerlySerializedAs("_burnDuration")]
        [SerializeField, Min(0.1f)] private float _minBurnDuration = 45f;
        [SerializeField, Min(0.1f)] private float _maxBurnDuration = 75f;
        [SerializeField] private bool _startLit = true;
        [SerializeField] private GameObject _flame;
        [SerializeField] private Light _light;

        private static readonly HashSet<Candle> BurningCandles = new();
        private float _remainingBurnTime;

        public bool IsLit { get; private set; }
        public Transform FlameTransform => _flame != null ? _flame.transform : null;

        public event Action BurnedOut;

        /// <summary>
        /// Setting both bounds to the same value makes the next ignition burn for exactly that time
        /// (at least 0.1 s). Clearing _startLit also stops Awake, if it has not yet run, from
        /// lighting the candle.
        /// </summary>
        public void ConfigureUnlit(float duration)
        {
            _startLit = false;
            _minBurnDuration = _maxBurnDuration = Mathf.Max(0.1f, duration);
            Extinguish();
        }

        /// <summary>
        /// Each lit candle in the scene lowers the multiplier by 1/50: 10 lit gives 1 − 10/50 =
        /// 0.8, and 50 or more gives 0.
        /// </summary>
        public static float GetPatienceDrainMultiplier(UnityEngine.SceneManagement.Scene scene)
        {
            int lit = 0;
            foreach (Candle candle in BurningCandles)
            {
                if (candle.gameObject.scene == scene)
                    lit++;
            }

            return 1f - Mathf.Min(lit, 50) / 50f;
        }

        private void Awake()
        {
            // If Awake runs before the object is active and enabled, TryIgnite may not register
            // the candle, but OnEnable adds it because IsLit is already true.
            if (_startLit)
                TryIgnite();
            else
                RefreshVisual();
        }

        private void Update()
        {
            if (!IsLit)
                return;

            _remainingBurnTime -= Time.deltaTime;
            if (_remainingBurnTime > 0f)
                return;

            // The candle is put out before BurnedOut is raised, so handlers see IsLit as false and
            // may call TryIgnite again.
            Extinguish();
            BurnedOut?.Invoke();
        }

        private void OnEnable()
        {
            if (IsLit)
                BurningCandles.Add(this);
        }

        /// <summary>
        /// Only leaves the count; IsLit and the remaining time stay, so re-enabling the candle
        /// resumes the burn.
        /// </summary>
        private void OnDisable() => BurningCandles.Remove(this);

        public bool TryIgnite()
        {
            // Returns false for an already lit candle, so its burn timer is never restarted.
            if (IsLit)
                return false;

            float minBurnDuration = Mathf.Max(0.1f, _minBurnDuration);
            // Keeps the upper bound at least the lower one; with the defaults the burn lasts
            // between 45 and 75 seconds.
            float maxBurnDuration = Mathf.Max(minBurnDuration, _maxBurnDuration);
            _remainingBurnTime = UnityEngine.Random.Range(minBurnDuration, maxBurnDuration);
            IsLit = true;
            if (isActiveAndEnabled)
                BurningCandles.Add(this);
            RefreshVisual();
            return true;
        }

        public void Extinguish()
        {
            // Zeroing the time means a later TryIgnite always rolls a new duration.
            _remainingBurnTime = 0f;
            IsLit = false;
            BurningCandles.Remove(this);
            RefreshVisual();
        }

        private void RefreshVisual()
        {
            if (_flame != null)
                _flame.SetActive(IsLit);
            if (_light != null)
                _light.enabled = IsLit;
        }
    }
}
