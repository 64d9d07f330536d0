/*
 * Plays footstep sounds from animation events, gated by the motion state that SetMotion pushes in;
 * the audio source is created on the first accepted step and then reused.
 */
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    [DisallowMultipleComponent]
    public sealed class AnimationFootstepAudio : MonoBehaviour
    {
        private AudioSource _source;
        private bool _moving;
        private float _nextStep;

        /// <summary>
        /// Steps count only above 0.15 speed, on the ground and alive.
        /// </summary>
        public void SetMotion(float speed, bool grounded, bool dead) =>
            _moving = speed > .15f && grounded && !dead;

        public void Footstep(AnimationEvent contact)
        {
            // Steps are skipped while paused, within 0.16 s of the last step, or when the clip is
            // blended below 0.35 weight.
            if (!_moving || Time.timeScale == 0 || Time.time < _nextStep ||
                contact.animatorClipInfo.weight < .35f) return;
            if (_source == null) _source = ChurchAudio.CreateSfxSource(gameObject, 0);
            if (_source == null) return;
            _nextStep = Time.time + .16f;
            ChurchAudio.PlayFootstep(_source);
        }
    }
}
