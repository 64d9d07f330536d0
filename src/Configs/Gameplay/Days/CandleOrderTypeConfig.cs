/*
 * Defines one candle order type: an id, display text, wax look, prefabs, burn time and reward.
 * PickNote builds the note shown for an order. The BurnDuration and Reward getters clamp again on
 * read, so the values they return respect the same floors as the Inspector.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Days
{
    [CreateAssetMenu(menuName = "Configs/Gameplay/Pneumatic Mail/Candle Type")]
    public sealed class CandleOrderTypeConfig : ScriptableObject
    {
        [SerializeField] private string _id = "red";
        [SerializeField] private string _displayName = "Красная свеча";
        [SerializeField, TextArea(3, 8)] private string _noteText = "Зажечь красную свечу.";
        [SerializeField] private Color _waxColor = new Color(0.75f, 0.08f, 0.06f);
        [SerializeField] private Material _waxMaterial;
        [SerializeField, Min(0.1f)] private float _burnDuration = 45f;
        [SerializeField, Min(1f)] private int _reward = 5;
        /// <summary>
        /// Unity's Random.Range(int, int) treats the upper bound as exclusive, so PickNote can
        /// reach every index of this array.
        /// </summary>
        [SerializeField, TextArea(2, 5)] private string[] _noteVariants = Array.Empty<string>();

        [SerializeField] private GameObject _candlePrefab;
        [SerializeField] private GameObject _charcoalPrefab;

        public string Id => _id;
        public string DisplayName => _displayName;
        public string NoteText => _noteText;
        public Color WaxColor => _waxColor;
        public Material WaxMaterial => _waxMaterial;
        /// <summary>
        /// With at least one variant, PickNote picks one at random and appends a line that holds
        /// the display name. With three variants, for example, the index is 0, 1 or 2. With no
        /// variants, it returns NoteText unchanged.
        /// </summary>
        public string PickNote()
        {
            if (_noteVariants.Length > 0)
                return _noteVariants[UnityEngine.Random.Range(0, _noteVariants.Length)] + "\nСвеча: " + _displayName + ".";
            return _noteText;
        }
        public GameObject CandlePrefab => _candlePrefab;
        public GameObject CharcoalPrefab => _charcoalPrefab;
        /// <summary>
        /// The getter clamps again because the Inspector floor does not cover values stored any
        /// other way. A stored 0 reads as 0.1, and a stored reward of 0 reads as 1.
        /// </summary>
        public float BurnDuration => Mathf.Max(0.1f, _burnDuration);
        public int Reward => Mathf.Max(1, _reward);
    }
}
