/*
 * EntranceDoor passes player use to DayCycleController.TryUseEntrance and, each frame, swings its
 * hinges toward open or closed according to AreDoorsOpen. PlayerOnlyBarrier sets its box collider
 * to touch only the player body layer.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.PneumaticMail;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    public sealed class EntranceDoor : PneumaticInteractable
    {
        [SerializeField] private DayCycleController _day;
        /// <summary>
        /// Hinges are paired by index with _openAngles; a hinge with no matching angle stays at its
        /// closed pose.
        /// </summary>
        [SerializeField] private Transform[] _hinges = Array.Empty<Transform>();
        [SerializeField] private float[] _openAngles = { -90f, 90f };
        [SerializeField, Min(0.05f)] private float _duration = 0.7f;
        [SerializeField] private Transform _interactionPoint;
        /// <summary>
        /// Rest rotations captured in Awake; open targets are offsets from these.
        /// </summary>
        private Quaternion[] _closed;
        private Collider[][] _colliders;
        /// <summary>
        /// Each collider's enabled state as it was in Awake, restored once the hinge settles, so
        /// colliders disabled at start stay disabled.
        /// </summary>
        private bool[][] _collisionStates;

        public override Transform InteractionPoint => _interactionPoint != null ? _interactionPoint : transform;

        public override string InteractionText => _day != null && _day.AreDoorsOpen ? "Закрыть вход" : "Открыть вход";

        private void Awake()
        {
            _closed = new Quaternion[_hinges.Length];
            _colliders = new Collider[_hinges.Length][];
            _collisionStates = new bool[_hinges.Length][];
            for (int i = 0; i < _hinges.Length; i++)
            {
                // A null hinge leaves its slots empty, and Update skips it the same way.
                if (_hinges[i] == null) continue;
                _closed[i] = _hinges[i].localRotation;
                _colliders[i] = _hinges[i].GetComponentsInChildren<Collider>(true);
                _collisionStates[i] = Array.ConvertAll(
                    _colliders[i],
                    c => c.enabled);
            }
        }

        public override InteractionResult Perform(Hero.Hero hero)
        {
            if (_day == null) return InteractionResult.Unavailable("Дверь ещё не готова.");
            return _day.TryUseEntrance(out string reason) ? InteractionResult.Success() : InteractionResult.Rejected(reason);
        }

        private void Update()
        {
            if (_day == null || _closed == null) return;
            for (int i = 0; i < _hinges.Length; i++)
            {
                if (_hinges[i] == null) continue;
                float angle = _day.AreDoorsOpen && i < _openAngles.Length ? _openAngles[i] : 0f;
                Quaternion target = _closed[i] * Quaternion.Euler(0f, angle, 0f);
                // The step is 90 degrees per _duration seconds; with 0.7 that is about 128.6
                // degrees per second, so a 90-degree swing takes 0.7 seconds and a 180-degree one
                // twice as long.
                _hinges[i].localRotation = Quaternion.RotateTowards(_hinges[i].localRotation, target, 90f / Mathf.Max(0.05f, _duration) * Time.deltaTime);
                bool complete = Quaternion.Angle(_hinges[i].localRotation, target) < 0.01f;
                // Keep the door colliders disabled until the hinge reaches its pose, so the swinging
                // door does not push the character.
                for (int c = 0; c < _colliders[i].Length; c++)
                    if (_colliders[i][c] != null && !_colliders[i][c].isTrigger)
                        _colliders[i][c].enabled = complete && _collisionStates[i][c];
            }
        }
    }

    /// <summary>A barrier that collides only with the player body; everything else passes through.</summary>
    [RequireComponent(typeof(BoxCollider))]
    public sealed class PlayerOnlyBarrier : MonoBehaviour
    {
        /// <summary>
        /// Layer index whose bit mask is the only one included below.
        /// </summary>
        public const int PlayerBodyLayer = 8;
        private void Awake()
        {
            var box = GetComponent<BoxCollider>();
            // Include and exclude masks limit contacts to the player body layer, and the high
            // override priority lets these masks take precedence over lower-priority overrides on
            // the other collider.
            box.includeLayers = 1 << PlayerBodyLayer;
            box.excludeLayers = ~(1 << PlayerBodyLayer);
            box.layerOverridePriority = 100;
            // Default raycasts skip this layer, so interaction rays pass through the barrier.
            gameObject.layer = 2; // Ignore Raycast
        }
    }
}
