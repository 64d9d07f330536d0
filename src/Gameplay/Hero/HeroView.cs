/*
 * Drives the Animator parameters Speed, Grounded, VerticalSpeed and Dead from SetMotion. The same
 * motion goes to a footstep audio component, which is found on the animator's object or added to
 * it in Awake. It also owns a FirstPersonBodyVisibility that is created the first time first
 * person is turned on. That object is applied only while this component is enabled and is disposed
 * on destroy.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    public sealed class HeroView : MonoBehaviour
    {
        /// <summary>
        /// Parameter hashes are computed once from the names, so the animator controller must
        /// define parameters with exactly these names.
        /// </summary>
        private static readonly int Speed = Animator.StringToHash(nameof(Speed));
        private static readonly int Grounded = Animator.StringToHash(nameof(Grounded));
        private static readonly int VerticalSpeed = Animator.StringToHash(nameof(VerticalSpeed));
        private static readonly int Dead = Animator.StringToHash(nameof(Dead));

        [SerializeField] private Animator _animator;
        [SerializeField, Min(0f)] private float _speedDamping = 0.1f;
        [SerializeField] private string _headBoneName = "Head";
        [SerializeField, Range(0.01f, 1f)] private float _headWeightThreshold = 0.5f;
        private FirstPersonBodyVisibility _bodyVisibility;
        private bool _firstPerson;
        private AnimationFootstepAudio _footsteps;

        private void Awake()
        {
            if (_animator != null)
            {
                // Root motion is turned off so animation clips cannot move the hero's transform.
                _animator.applyRootMotion = false;
                _footsteps = _animator.GetComponent<AnimationFootstepAudio>();
                if (_footsteps == null)
                    _footsteps = _animator.gameObject.AddComponent<AnimationFootstepAudio>();
            }
        }

        public void SetFirstPerson(bool firstPerson)
        {
            // Turning first person off before it was ever on creates nothing and has no effect.
            if (_bodyVisibility == null && firstPerson)
                _bodyVisibility = new FirstPersonBodyVisibility(transform, _headBoneName, _headWeightThreshold);
            _firstPerson = firstPerson;
            // The flag is stored either way, and OnEnable re-applies it if the view was disabled
            // at the time.
            _bodyVisibility?.SetFirstPerson(firstPerson && isActiveAndEnabled);
        }

        private void OnEnable() => _bodyVisibility?.SetFirstPerson(_firstPerson);

        private void OnDisable() => _bodyVisibility?.SetFirstPerson(false);

        private void OnDestroy()
        {
            _bodyVisibility?.Dispose();
            _bodyVisibility = null;
        }

        public void SetMotion(float speed, bool grounded, float verticalSpeed, bool dead, float deltaTime)
        {
            // Footsteps are updated even when the animator is missing or disabled.
            if (_footsteps != null)
                _footsteps.SetMotion(speed, grounded, dead);
            if (_animator == null || !_animator.isActiveAndEnabled)
                return;

            // The damped overload eases Speed toward the new value over _speedDamping seconds
            // instead of jumping.
            _animator.SetFloat(Speed, speed, _speedDamping, deltaTime);
            _animator.SetBool(Grounded, grounded);
            _animator.SetFloat(VerticalSpeed, verticalSpeed);
            _animator.SetBool(Dead, dead);
        }
    }
}
