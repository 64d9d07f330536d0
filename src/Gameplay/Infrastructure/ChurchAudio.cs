/*
 * Plays church sounds from a sound bank through an AudioService. Initialize makes the instance the
 * static current one and starts its looping ambience, and the static helpers then reach that
 * instance's bank and service. PlayCue and PlayCueAt fall back to a bank loaded from Resources and
 * to AudioService.Current when no instance is current. The footstep, sermon and source-creation
 * helpers instead do nothing or return null without a current instance.
 */
using _Project.Develop.Runtime.Utilities.AudioManagement;
using UnityEngine;
using UnityEngine.Audio;

namespace _Project.Develop.Runtime.Gameplay.Infrastructure
{
    public sealed class ChurchAudio : MonoBehaviour
    {
        [SerializeField] private ChurchSoundBank _bank;
        [SerializeField] private Transform _streetEmitter;
        private static ChurchAudio _current;
        private AudioService _audio;
        private static ChurchAudioConfiguration _configuration;

        /// <summary>
        /// Prefers the current instance's serialized bank. Otherwise it loads the configuration
        /// asset once and uses its bank, and returns null when neither exists; a failed load is
        /// retried on the next access.
        /// </summary>
        private static ChurchSoundBank Bank
        {
            get
            {
                if (_current != null && _current._bank != null)
                    return _current._bank;

                if (_configuration == null)
                    _configuration =
                        Resources.Load<ChurchAudioConfiguration>("Audio/ChurchAudio");

                return _configuration != null ? _configuration.Bank : null;
            }
        }

        public void Initialize(AudioService audio)
        {
            // Set before any ambience starts because StartAmbience adds its sources through this
            // service.
            _audio = audio;
            _current = this;
            // Church ambience is fully 2D (spatial blend 0). Street ambience plays fully 3D at its
            // emitter, and only when one is assigned.
            StartAmbience(ChurchSound.ChurchAmbience, transform, 0f);
            if (_streetEmitter != null)
                StartAmbience(ChurchSound.StreetAmbience, _streetEmitter, 1f);
        }

        /// <summary>
        /// Returns silently when the bank has no cue or the cue yields no clip. Otherwise a child
        /// object named after the sound is placed at the emitter and loops the clip at the cue
        /// volume, with linear rolloff from 1.5 to 9 units.
        /// </summary>
        private void StartAmbience(ChurchSound sound, Transform emitter, float spatialBlend)
        {
            ChurchSoundBank.Cue cue = _bank?.Find(sound);
            AudioClip clip = cue?.PickClip();
            if (clip == null)
                return;

            var owner = new GameObject(sound.ToString());
            owner.transform.SetParent(transform, false);
            owner.transform.position = emitter.position;
            AudioSource source = _audio.AddSfxSource(owner, spatialBlend);
            source.clip = clip;
            source.loop = true;
            source.volume = cue.Volume;
            source.minDistance = 1.5f;
            source.maxDistance = 9;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.Play();
        }

        public static AudioSource CreateSermonSource(Transform parent)
        {
            // Requires a current instance whose bank has a Sermon cue. The source gets no clip
            // here; PlaySermonPhrase assigns one per phrase.
            if (_current == null || _current._bank?.Find(ChurchSound.Sermon) == null)
                return null;

            var owner = new GameObject("Sermon audio");
            owner.transform.SetParent(parent, false);
            AudioSource source = _current._audio.AddSfxSource(owner, 1f);
            source.minDistance = 2;
            source.maxDistance = 15;
            return source;
        }

        public static void PlayCue(ChurchSound sound)
        {
            ChurchSoundBank.Cue cue = Bank?.Find(sound);
            AudioClip clip = cue?.PickClip();
            // Prefers the current instance's service over the global one. Nothing plays if either
            // the clip or the service is missing.
            AudioService audio = _current != null
                ? _current._audio
                : AudioService.Current;
            if (clip != null && audio != null)
                audio.SoundPlayConfigured(clip, cue.Volume, cue.PickPitch());
        }

        public static void PlayCueAt(ChurchSound sound, Vector3 position)
        {
            ChurchSoundBank.Cue cue = Bank?.Find(sound);
            AudioClip clip = cue?.PickClip();
            AudioService audio = _current != null
                ? _current._audio
                : AudioService.Current;
            if (clip != null && audio != null)
                audio.SoundPlayAtPoint(clip, position, cue.Volume, cue.PickPitch());
        }

        public static AudioSource CreateSfxSource(GameObject owner, float spatialBlend)
        {
            return _current != null
                ? _current._audio.AddSfxSource(owner, spatialBlend)
                : null;
        }

        public static void PlayFootstep(AudioSource source)
        {
            ChurchSoundBank.Cue cue = _current != null
                ? _current._bank?.Find(ChurchSound.Footstep)
                : null;
            var clip = cue?.PickClip();
            if (source == null || clip == null)
                return;

            // Footsteps always vary pitch by at least ±0.06: a cue variation of 0.02 still gives a
            // pitch between 0.94 and 1.06.
            float variation = Mathf.Max(0.06f, cue.PitchVariation);
            source.pitch = 1f + Random.Range(-variation, variation);
            source.PlayOneShot(clip, cue.Volume);
        }

        public static float PlaySermonPhrase(AudioSource source, bool emphasis)
        {
            var cue = _current != null
                ? _current._bank?.Find(
                    emphasis ? ChurchSound.SermonEmphasis : ChurchSound.Sermon)
                : null;
            var clip = cue?.PickClip();
            if (source == null || clip == null)
                return 0.5f;

            source.clip = clip;
            source.volume = cue.Volume;
            source.pitch = cue.PickPitch();
            source.Play();
            // Returns the real playback time so the caller can time the next phrase. For example,
            // a 3 s clip at pitch 1.2 lasts 2.5 s; without a source or clip the method returns 0.5
            // s instead.
            return clip.length / source.pitch;
        }

        private void OnDestroy()
        {
            // Clears only when still current, so destroying an older instance leaves a newer one
            // registered.
            if (_current == this)
                _current = null;
        }
    }
}
