/*
 * A held stick the player thrusts forward to force a donation out of a guest. Mount pins it
 * kinematically to a hold point, and Unmount returns it to physics. Poke starts a short thrust
 * that LateUpdate animates, and HitGuest runs once at the impact moment to find a GuestPokeTarget
 * and credit what it gives to the DayCycleController. A non-null _aim marks a poke in progress.
 */
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Guests;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Offerings
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Rigidbody))]
    public sealed class DonationStick : MonoBehaviour
    {
        /// <summary>
        /// The whole thrust lasts 0.14 s. The tip reaches full extension at 0.05 s, which is also
        /// when the hit is checked.
        /// </summary>
        private const float PokeDuration = 0.14f;
        private const float ImpactTime = 0.05f;

        [SerializeField, Min(0.1f)] private float _reach = 2.3f;
        [SerializeField, Min(0f)] private float _patiencePenalty = 1f;
        [SerializeField, Min(2)] private int _finalDonation = 4;
        [SerializeField] private DayCycleController _day;

        private Rigidbody _body;
        private Transform _holdPoint;
        private Vector3 _holdOffset;
        private Transform _aim;
        private Transform _owner;
        private int _pickupFrame;
        private float _pokeTime;

        private void Awake()
        {
            _body = GetComponent<Rigidbody>();
        }

        public void Mount(Transform holdPoint, Vector3 offset)
        {
            _holdPoint = holdPoint;
            _holdOffset = offset;
            _pickupFrame = Time.frameCount;
            // Kinematic with collisions off, the mounted stick follows the hold point exactly
            // without pushing anything; Unmount re-enables both.
            _body.linearVelocity = Vector3.zero;
            _body.angularVelocity = Vector3.zero;
            _body.collisionDetectionMode = CollisionDetectionMode.Discrete;
            _body.interpolation = RigidbodyInterpolation.None;
            _body.detectCollisions = false;
            _body.isKinematic = true;
            ApplyPose(0f);
        }

        public void Unmount()
        {
            if (_holdPoint == null)
            {
                return;
            }
            _holdPoint = null;
            _aim = null;
            _owner = null;
            _body.isKinematic = false;
            _body.detectCollisions = true;
        }

        public void Poke(Transform aim, Transform owner)
        {
            // Ignored when unmounted, while a poke is already running, or on the same frame Mount
            // ran.
            if (_holdPoint == null || _aim != null || _pickupFrame == Time.frameCount)
            {
                return;
            }

            _aim = aim;
            _owner = owner;
            _pokeTime = 0f;
            ChurchAudio.PlayCueAt(ChurchSound.StickSwing, transform.position);
        }

        /// <summary>
        /// Runs after every Update, so the pose follows a hold point moved this frame. Extension
        /// ramps from 0 to 1 over ImpactTime, then back to 0 by PokeDuration: at 0.025 s it is 0.5,
        /// and at 0.095 s it is 1 − 0.045/0.09 = 0.5.
        /// </summary>
        private void LateUpdate()
        {
            if (_holdPoint == null)
            {
                return;
            }
            if (_aim == null)
            {
                ApplyPose(0f);
                return;
            }

            var previous = _pokeTime;
            _pokeTime += Time.deltaTime;
            var extension = _pokeTime <= ImpactTime
                ? _pokeTime / ImpactTime
                : 1f - Mathf.Clamp01((_pokeTime - ImpactTime) / (PokeDuration - ImpactTime));
            ApplyPose(extension);

            // Fires only on the one frame that crosses ImpactTime, so a poke hits at most once.
            if (previous < ImpactTime && _pokeTime >= ImpactTime)
            {
                HitGuest();
            }
            if (_pokeTime >= PokeDuration)
            {
                _aim = null;
                _owner = null;
            }
        }

        private void ApplyPose(float extension)
        {
            // The rest pose is the hold offset in the hold point's space. During a poke the stick
            // moves toward a point 1.25 units ahead of the aim.
            var mountPoint = _holdPoint.TransformPoint(_holdOffset);
            var position = _aim == null
                ? mountPoint
                : Vector3.Lerp(mountPoint, _aim.position + _aim.forward * 1.25f, extension);
            transform.SetPositionAndRotation(position, _holdPoint.rotation);
        }

        private void HitGuest()
        {
            if (_day == null || !_day.CanDemandDonation)
            {
                return;
            }

            GuestPokeTarget target = null;
            // RaycastAll returns hits in no set order, so the nearest is tracked by hand, starting
            // from the reach limit. Colliders of the stick and its owner are skipped. Triggers
            // only count when they carry a GuestPokeTarget, and a nearer solid collider without
            // one clears the target, so walls block the poke.
            var closest = _reach;
            var hits = Physics.RaycastAll(_aim.position, _aim.forward, _reach, ~0,
                QueryTriggerInteraction.Collide);
            foreach (var hit in hits)
            {
                var hitTransform = hit.collider.transform;
                if (hit.distance > closest || hitTransform.IsChildOf(transform) ||
                    (_owner != null && hitTransform.IsChildOf(_owner)))
                {
                    continue;
                }
                var candidate = hit.collider.GetComponentInParent<GuestPokeTarget>();
                if (hit.collider.isTrigger && candidate == null)
                {
                    continue;
                }
                closest = hit.distance;
                target = candidate;
            }
            if (target == null)
            {
                return;
            }
            // The reaction and sounds play whenever the demand succeeds; money is credited only
            // when the guest actually gave something.
            if (!target.Controller.TryDemandDonation(_patiencePenalty, _finalDonation,
                    out var collected))
            {
                return;
            }

            target.PlayHitReaction();
            ChurchAudio.PlayCueAt(ChurchSound.StickHit, target.transform.position);
            ChurchAudio.PlayCueAt(ChurchSound.GuestYelp, target.transform.position);
            if (collected > 0)
            {
                _day.CreditForcedDonation(collected);
                Debug.Log($"[DonationStick] Гость отдал ${collected}.", target);
            }
        }
    }
}
