/*
 * Configures one guest type: the character body and gravity to use, decision and retry timing,
 * optional needs, arrival and stuck thresholds, sprites for three states, and the seating offset
 * and look limits. Unlike the day configs, the getters here return fields as stored, so the Min
 * and Range attributes constrain values only when they are edited in the Inspector.
 */
using UnityEngine;
using _Project.Develop.Runtime.Configs.Gameplay.Characters;
using _Project.Develop.Runtime.Gameplay.Guests;
using CharacterConfig = _Project.Develop.Runtime.Configs.Gameplay.Characters.CharacterConfig;

namespace _Project.Develop.Runtime.Configs.Gameplay.Guests
{
    [CreateAssetMenu(fileName = "GuestConfig", menuName = "Configs/Gameplay/Guests/NewGuestConfig")]
    public class GuestConfig : ScriptableObject
    {
        [Header("Персонаж")]
        [SerializeField] private CharacterConfig _characterConfig;
        [SerializeField] private GravityConfig _gravityConfig;

        [Header("Поведение")]
        [SerializeField] private bool _hasOffering = true;
        /// <summary>
        /// Both delays have a 0.1 Inspector floor, so neither can be set to zero there.
        /// </summary>
        [SerializeField, Min(0.1f)] private float _activityRetryDelay = 3f;
        [SerializeField, Min(0.1f)] private float _decisionInterval = 0.5f;
        [Tooltip("Дополнительные потребности. Проповедь и подношение добавляются автоматически.")]
        [SerializeField] private GuestNeedOption[] _optionalNeeds = System.Array.Empty<GuestNeedOption>();

        [Header("Движение к точке")]
        [SerializeField, Min(0.01f)] private float _arrivalDistance = 0.15f;
        [SerializeField, Min(0.1f)] private float _stuckTimeout = 3f;

        [Header("Изображения")]
        [SerializeField, Min(0.01f)] private float _visualScale = 1f;
        /// <summary>
        /// Each sprite pair is created with new, so a freshly created asset holds an instance in
        /// every slot rather than null.
        /// </summary>
        [SerializeField] private GuestSpritePair _defaultSprites = new GuestSpritePair();
        [SerializeField] private GuestSpritePair _carryingSprites = new GuestSpritePair();
        [SerializeField] private GuestSpritePair _seatedSprites = new GuestSpritePair();

        [Header("Посадка")]
        [Tooltip("Смещение от Seat Pose в метрах, в осях точки: X — вправо, Y — вверх, Z — вперёд.")]
        [SerializeField, InspectorName("Смещение от точки посадки")] private Vector3 _seatedOffset = Vector3.zero;

        [Header("Взгляд сидящего гостя")]
        [Tooltip("Максимальный поворот в каждую сторону от направления стула.")]
        [SerializeField, Range(0f, 90f)] private float _seatedLookAngle = 25f;
        [SerializeField, Min(1f)] private float _seatedLookSpeed = 100f;

        public CharacterConfig CharacterConfig => _characterConfig;
        public GravityConfig GravityConfig => _gravityConfig;
        public bool HasOffering => _hasOffering;
        public float ActivityRetryDelay => _activityRetryDelay;
        public float DecisionInterval => _decisionInterval;
        public float ArrivalDistance => _arrivalDistance;
        public float StuckTimeout => _stuckTimeout;
        public GuestSpritePair DefaultSprites => _defaultSprites;
        public float VisualScale => _visualScale;
        public GuestSpritePair CarryingSprites => _carryingSprites;
        public GuestSpritePair SeatedSprites => _seatedSprites;
        public Vector3 SeatedOffset => _seatedOffset;
        public float SeatedLookAngle => _seatedLookAngle;
        public float SeatedLookSpeed => _seatedLookSpeed;
        /// <summary>
        /// Returns the serialized array through IReadOnlyList without copying it.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<GuestNeedOption> OptionalNeeds => _optionalNeeds;
    }
}
