/*
 * Animates a sprite's local transform by code alone. It adds a walk bounce, tilt and stretch
 * weighted by horizontal body speed, idle breathing, a one-shot bow, a short hit squash, and a
 * clamped seated turn toward the hero. Each LateUpdate advances the phases and rebuilds position,
 * rotation and scale from the values captured in Awake, so nothing accumulates. OnDisable restores
 * those values. ConfigureSeatedLook supplies the state and hero source that the seated turn reads.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Hero;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests
{
    [DisallowMultipleComponent]
    public class GuestSpriteAnimator : MonoBehaviour
    {
        [Header("Ходьба")]
        [SerializeField, Min(0.01f)] private float _stepLength = 0.6f;
        [SerializeField, Min(0f)] private float _bounceHeight = 0.03f;
        [SerializeField, Min(0f)] private float _walkTilt = 3f;
        [SerializeField, Range(0f, 0.1f)] private float _walkStretch = 0.025f;
        [SerializeField, Min(0.01f)] private float _fullAnimationSpeed = 1.5f;
        
        /// <summary>
        /// The walk weight changes by at most this much per second; 6 reaches a full blend in about
        /// 0.17 s.
        /// </summary>
        [SerializeField, Min(0.01f)] private float _blendSpeed = 6f;
        [Header("Дыхание")]
        [SerializeField, Min(0f)] private float _breathingFrequency = 0.3f;
        [SerializeField, Range(0f, 0.1f)] private float _breathingAmount = 0.015f;
        [Header("Поклон")]
        [SerializeField, Min(0.1f)] private float _bowDuration = 0.7f;
        [SerializeField] private float _bowAngle = 12f;
        [SerializeField, Range(0f, 0.3f)] private float _bowCompression = 0.12f;

        [SerializeField] private CharacterController _bodyCollider;

        private Vector3 _initialPosition;
        private Quaternion _initialRotation;
        private Vector3 _initialScale;
        private float _walkPhase;
        private float _breathingPhase;
        private float _walkWeight;
        private bool _isBowing;
        private float _bowTime;
        private float _hitTimeLeft;
        private const float HitDuration = 0.28f;
        private GuestState _state;
        private MainHeroHolderService _heroHolder;
        /// <summary>
        /// Defaults used until ConfigureSeatedLook supplies clamped values; the seated turn stays
        /// off until a state is given.
        /// </summary>
        private float _seatedLookAngle = 25f;
        private float _seatedLookSpeed = 100f;
        private float _seatedYaw;
        

        private void Awake()
        {
            if (_bodyCollider == null)
                _bodyCollider = GetComponentInParent<CharacterController>();

            _initialPosition = transform.localPosition;
            _initialRotation = transform.localRotation;
            _initialScale = transform.localScale;

            // Random starting phases keep guests spawned together from bobbing in lockstep.
            _walkPhase = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            _breathingPhase = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
        }
        
        private void LateUpdate()
        {
            float deltaTime = Time.deltaTime;
            // A zero delta, as with a paused time scale, freezes the current pose.
            if (deltaTime <= 0f) 
                return;

            float speed = GetMovementSpeed();
            // Speed 0.75 with a full speed of 1.5 gives a target weight of 0.5.
            float targetWalkWeight = Mathf.Clamp01(speed / _fullAnimationSpeed);
            _walkWeight = Mathf.MoveTowards(_walkWeight, targetWalkWeight, _blendSpeed * deltaTime);
            // The phase gains π per step length travelled. Because |sin| repeats every π, the
            // bounce happens once per step while the tilt alternates sides. Speed 1.2 with step
            // 0.6 gives 2π per second.
            _walkPhase += speed / Mathf.Max(0.01f, _stepLength) * Mathf.PI * deltaTime;
            _walkPhase = Mathf.Repeat(_walkPhase, Mathf.PI * 2f);
            _breathingPhase = Mathf.Repeat(_breathingPhase + (Mathf.PI * 2f * _breathingFrequency * deltaTime), Mathf.PI * 2f);
            UpdateSeatedLook(deltaTime);
            ApplyPose(deltaTime);
        }

        public void ConfigureSeatedLook(GuestState state, MainHeroHolderService heroHolder,
            float angle, float speed)
        {
            _state = state;
            _heroHolder = heroHolder;
            _seatedLookAngle = Mathf.Clamp(angle, 0f, 90f);
            _seatedLookSpeed = Mathf.Max(1f, speed);
            _seatedYaw = 0f;
        }

        /// <summary>
        /// The target yaw is 0 unless a living hero exists. Otherwise it is the signed horizontal
        /// angle from the sprite's rest forward (parent rotation × initial rotation) to the hero,
        /// clamped to ±angle: a hero 60° to the right with a 25° limit gives 25. The yaw then eases
        /// toward the target at seatedLookSpeed degrees per second.
        /// </summary>
        private void UpdateSeatedLook(float deltaTime)
        {
            if (_state == null || !_state.IsSeated)
            {
                _seatedYaw = 0f;
                return;
            }

            float targetYaw = 0f;
            Hero.Hero hero = _heroHolder?.Hero;
            if (hero != null && hero.Character != null && !hero.LifeCycle.IsDead.Value)
            {
                Vector3 toHero = Vector3.ProjectOnPlane(hero.BodyTransform.position - transform.position, Vector3.up);
                Quaternion baseRotation = transform.parent != null ? transform.parent.rotation : Quaternion.identity;
                Vector3 seatedForward = Vector3.ProjectOnPlane(baseRotation * _initialRotation * Vector3.forward, Vector3.up);
                // Near-zero vectors give no usable angle, so the target stays 0.
                if (toHero.sqrMagnitude > 0.0001f && seatedForward.sqrMagnitude > 0.0001f)
                    targetYaw = Mathf.Clamp(Vector3.SignedAngle(seatedForward, toHero, Vector3.up),
                        -_seatedLookAngle, _seatedLookAngle);
            }
            _seatedYaw = Mathf.MoveTowards(_seatedYaw, targetYaw, _seatedLookSpeed * deltaTime);
        }

        /// <summary>
        /// A bow already in progress can't be restarted, and a disabled animator refuses.
        /// </summary>
        public bool TryBow()
        {
            if (!isActiveAndEnabled || _isBowing)
                return false;

            _isBowing = true;
            _bowTime = 0f;
            return true;
        }

        public void PlayHitReaction() => _hitTimeLeft = HitDuration;
        
        private float GetMovementSpeed()
        {
            // A disabled collider, as while seated, reads as standing still, so breathing takes
            // over.
            if (_bodyCollider == null || !_bodyCollider.enabled || !_bodyCollider.gameObject.activeInHierarchy)
                return 0f;
            Vector3 velocity = _bodyCollider.velocity;
            velocity.y = 0f;
            return velocity.magnitude;
        }
        
        private void ApplyPose(float deltaTime)
        {
            _hitTimeLeft = Mathf.Max(0f, _hitTimeLeft - deltaTime);
            // Progress runs from 0 to 1 over 0.28 s. The wave is one sine cycle fading out: at
            // 0.25 it is sin(π/2)·0.75·0.35 ≈ 0.26. With no hit, progress is 1 and the wave is 0.
            float hitProgress = 1f - (_hitTimeLeft / HitDuration);
            float hitWave = Mathf.Sin(hitProgress * Mathf.PI * 2f) * (1f - hitProgress) * 0.35f;
            
            float bowProgress = 0f;
            if (_isBowing)
            {
                _bowTime += deltaTime;
                float normalizedTime = Mathf.Clamp01(_bowTime / Mathf.Max(0.1f, _bowDuration));
                // sin(πt) rises to 1 halfway through the bow and returns to 0 at the end, where
                // the bow is cleared.
                bowProgress = Mathf.Sin(normalizedTime * Mathf.PI);
                if (normalizedTime >= 1f)
                    _isBowing = false;
            }
            
            float bounce = Mathf.Abs(Mathf.Sin(_walkPhase)) * _bounceHeight * _walkWeight;
            float tilt = Mathf.Sin(_walkPhase) * _walkTilt * _walkWeight;
            float doubleStepStretch = -Mathf.Cos(_walkPhase * 2f) * _walkStretch * _walkWeight;
            // Breathing fades out as the walk weight rises, so it only shows when idle.
            float breathing = Mathf.Sin(_breathingPhase) * _breathingAmount * (1f - _walkWeight);

            float yScale = 1f + doubleStepStretch + breathing - bowProgress * _bowCompression + hitWave;
            // The width moves against the height stretch, so the sprite squashes instead of only
            // growing or shrinking.
            float xScale = 1f - doubleStepStretch * 0.5f + bowProgress * _bowCompression * 0.3f - hitWave * 0.5f;

            transform.localPosition = _initialPosition + Vector3.up * bounce;
            // The seated yaw turns around Y before the tilt and bow lean are applied around the
            // sprite's Z axis.
            transform.localRotation = _initialRotation * Quaternion.Euler(0f, _seatedYaw, 0f) * Quaternion.Euler(0f, 0f, tilt + bowProgress * _bowAngle);
            transform.localScale = Vector3.Scale(_initialScale, new Vector3(xScale, yScale, 1f));
        }

        private void OnDisable()
        {
            _isBowing = false;
            _hitTimeLeft = 0f;
            _walkWeight = 0f;
            _seatedYaw = 0f;
            transform.localPosition = _initialPosition;
            transform.localRotation = _initialRotation;
            transform.localScale = _initialScale;
        }
    }
}
