/*
 * Persistent audio hub reached through the static Current. It plays one-shot sounds, pitched cues,
 * positional sounds and background music that depends on the scene, and it maps normalized slider
 * volumes to exposed mixer parameters in decibels. Awake must run before any call: it sets
 * Current, creates missing sources and loads the music config from Resources when none is
 * assigned. On each scene load the scene name picks the menu or gameplay track, and unless that
 * clip is already playing a coroutine fades out, swaps the clip and fades back in. Without a mixer
 * the setters do nothing and the getters report on and full volume.
 */
using System.Collections;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;
using UnityEngine.Audio;

namespace _Project.Develop.Runtime.Utilities.AudioManagement
{
    public class AudioService : MonoBehaviour
    {
        /// <summary>
        /// −80 dB counts as silence and 0 dB as the unchanged level.
        /// </summary>
        private const float MutedMixerVolume = -80f;
        private const float EnabledMixerVolume = 0f;
        /// <summary>
        /// Slider values at or below this map straight to mute, avoiding log10(0); log10(0.0001) ×
        /// 20 is −80 anyway, so the curve stays continuous.
        /// </summary>
        private const float MinimumNormalizedVolume = 0.0001f;
        /// <summary>
        /// Names of exposed mixer parameters; they must match the mixer asset, or GetFloat fails
        /// and SetFloat has no effect.
        /// </summary>
        private const string MasterVolumeKey = "MVolume";
        private const string MusicVolumeKey = "MusVolume";
        private const string SoundVolumeKey = "SFXVolume";

        [SerializeField] private AudioMixer _audioMixer;
        [SerializeField] private AudioSource _soundsSource;
        [SerializeField] private AudioSource _musicSource;
        [SerializeField] private BackgroundMusicConfig _backgroundMusic;
        private Coroutine _musicFade;
        /// <summary>
        /// Twelve voices, created lazily, so that up to twelve pitched cues can overlap.
        /// </summary>
        private readonly AudioSource[] _cueVoices = new AudioSource[12];
        /// <summary>
        /// Slot where the search for a free voice starts next time.
        /// </summary>
        private int _nextVoice;

        public static AudioService Current { get; private set; }

        public bool IsSoundOn => IsVolumeOn(SoundVolumeKey);
        public bool IsMusicOn => IsVolumeOn(MusicVolumeKey);
        public float MasterVolume => GetNormalizedVolume(MasterVolumeKey);
        public float MusicVolume => GetNormalizedVolume(MusicVolumeKey);
        public float SoundVolume => GetNormalizedVolume(SoundVolumeKey);

        private void Awake()
        {
            Current = this;
            // Keeps the service across scene loads; a later Awake on another instance would take
            // over Current.
            DontDestroyOnLoad(gameObject);
            EnsureAudioSources();
            EnsureMusicSource();
            if (_backgroundMusic == null)
                _backgroundMusic = Resources.Load<BackgroundMusicConfig>("Audio/BackgroundMusic");
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnMusicSceneLoaded;
        }

        /// <summary>
        /// Applies music for the scene that is active at start instead of waiting for the next
        /// load.
        /// </summary>
        private void Start() => OnMusicSceneLoaded(UnityEngine.SceneManagement.SceneManager.GetActiveScene(), UnityEngine.SceneManagement.LoadSceneMode.Single);

        private void OnDestroy()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnMusicSceneLoaded;
            if (Current == this) Current = null;
        }

        private void EnsureMusicSource()
        {
            if (_musicSource == null)
            {
                // Reuses an existing child named MusicSource before creating a new one.
                Transform existing = transform.Find("MusicSource");
                if (existing != null) _musicSource = existing.GetComponent<AudioSource>();
            }

            if (_musicSource == null)
            {
                GameObject source = new GameObject("MusicSource");
                source.transform.SetParent(transform, false);
                _musicSource = source.AddComponent<AudioSource>();
            }

            _musicSource.playOnAwake = false;
            _musicSource.loop = true;
            _musicSource.spatialBlend = 0f;
            // FindMatchingGroups matches by path, so the exact name check picks the group named
            // Music; with no match the source plays unrouted.
            if (_audioMixer != null)
                foreach (AudioMixerGroup group in _audioMixer.FindMatchingGroups("Music"))
                    if (group.name == "Music") { _musicSource.outputAudioMixerGroup = group; break; }
        }

        private void OnMusicSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            if (_backgroundMusic == null) return;

            AudioClip clip;
            float volume;
            // Only the main and gameplay scenes change music; other scenes leave the current track
            // alone.
            if (scene.name == Scenes.MainScene)
            {
                clip = _backgroundMusic.MenuTrack;
                volume = _backgroundMusic.MenuVolume;
            }
            else if (scene.name == Scenes.Gameplay)
            {
                clip = _backgroundMusic.GameplayTrack;
                volume = _backgroundMusic.GameplayVolume;
            }
            else return;

            // A running fade is stopped first, so the check below sees the source as that fade
            // left it.
            if (_musicFade != null) { StopCoroutine(_musicFade); _musicFade = null; }
            // Same clip already playing, or no clip on either side: only the volume is set.
            // Returning to the menu while the menu track plays just resets it to MenuVolume.
            if (clip == _musicSource.clip && (_musicSource.isPlaying || clip == null))
            {
                _musicSource.volume = clip != null ? volume : 0f;
                return;
            }

            _musicFade = StartCoroutine(ChangeMusic(clip, volume));
        }

        private IEnumerator ChangeMusic(AudioClip clip, float targetVolume)
        {
            // Each half takes half of FadeDuration, so 0.8 gives 0.4 s out and 0.4 s in, in
            // unscaled time so a zero time scale does not freeze it; a duration of 0 skips both
            // loops.
            float halfDuration = _backgroundMusic.FadeDuration * 0.5f;
            float startVolume = _musicSource.volume;
            if (_musicSource.isPlaying)
                for (float elapsed = 0f; elapsed < halfDuration; elapsed += Time.unscaledDeltaTime)
                {
                    _musicSource.volume = Mathf.Lerp(startVolume, 0f, elapsed / halfDuration);
                    yield return null;
                }

            _musicSource.Stop();
            _musicSource.clip = clip;
            _musicSource.volume = 0f;
            if (clip != null)
            {
                _musicSource.Play();
                for (float elapsed = 0f; elapsed < halfDuration; elapsed += Time.unscaledDeltaTime)
                {
                    _musicSource.volume = Mathf.Lerp(0f, targetVolume, elapsed / halfDuration);
                    yield return null;
                }
                // The loop ends before elapsed reaches halfDuration, so the exact target is set
                // here.
                _musicSource.volume = targetVolume;
            }
            _musicFade = null;
        }

        public void SoundPlayConfigured(AudioClip clip, float volume, float pitch)
        {
            if (clip == null) return;

            // If all voices are busy, the voice at _nextVoice is cut off and reused.
            int selected = _nextVoice;
            for (int offset = 0; offset < _cueVoices.Length; offset++)
            {
                // The search wraps around: with _nextVoice 10, offset 3 gives slot 1.
                int slot = (_nextVoice + offset) % _cueVoices.Length;
                if (_cueVoices[slot] == null || !_cueVoices[slot].isPlaying)
                {
                    selected = slot;
                    break;
                }
            }

            _nextVoice = (selected + 1) % _cueVoices.Length;
            AudioSource voice = _cueVoices[selected];
            if (voice == null)
                voice = _cueVoices[selected] = AddSfxSource(gameObject, 0f);

            voice.clip = clip;
            voice.volume = Mathf.Clamp01(volume);
            // Pitch is kept between 0.1 and 3, volume between 0 and 1.
            voice.pitch = Mathf.Clamp(pitch, 0.1f, 3f);
            voice.Play();
        }

        public void SoundPlay(AudioClip audioClip)
        {
            if (audioClip == null)
                return;

            // PlayOneShot on the shared source, so it uses that source's pitch and needs the
            // source that Awake ensures.
            _soundsSource.PlayOneShot(audioClip);
        }

        public void SoundPlay(AudioClip audioClip, float minimumPitch, float maximumPitch)
        {
            if (audioClip == null)
                return;

            // A one-shot follows its source's pitch for as long as it sounds, so the random pitch
            // goes to a voice of its own, at the sounds source's volume.
            SoundPlayConfigured(audioClip, _soundsSource.volume, Random.Range(minimumPitch, maximumPitch));
        }

        public void SoundPlayAtPoint(AudioClip audioClip, Vector3 position, float volume = 1, float pitch = 1)
        {
            if (audioClip == null)
                return;

            // A temporary child placed at the position, fully 3D and audible up to 16 units away.
            GameObject newAudioSource = new("Spatial sound: " + audioClip.name);
            newAudioSource.transform.SetParent(transform);
            newAudioSource.transform.position = position;

            AudioSource audioSource = AddSfxSource(newAudioSource, 1f);
            audioSource.clip = audioClip;
            audioSource.volume = volume;
            audioSource.pitch = pitch;
            audioSource.maxDistance = 16;
            audioSource.Play();

            // Lives for the clip length scaled by pitch: a 2 s clip at pitch 2 is destroyed after
            // 1 s; the 0.01 floor avoids dividing by zero.
            Destroy(newAudioSource, audioClip.length / Mathf.Max(0.01f, pitch));
        }

        public AudioSource AddSfxSource(GameObject owner, float spatialBlend)
        {
            AudioSource source = owner.AddComponent<AudioSource>();
            source.playOnAwake = false;
            // Shares the sound source's mixer group, so the sound volume setting applies to it
            // too.
            source.outputAudioMixerGroup = _soundsSource.outputAudioMixerGroup;
            source.spatialBlend = spatialBlend;
            return source;
        }

        /// <summary>
        /// The on and off toggles write 0 or −80 dB directly, replacing any slider level.
        /// </summary>
        public void SoundsOn() => SetVolume(SoundVolumeKey, EnabledMixerVolume);
        public void SoundsOff() => SetVolume(SoundVolumeKey, MutedMixerVolume);

        public void MusicsOn() => SetVolume(MusicVolumeKey, EnabledMixerVolume);
        public void MusicsOff() => SetVolume(MusicVolumeKey, MutedMixerVolume);

        public void SetMasterVolume(float volume) => SetNormalizedVolume(MasterVolumeKey, volume);
        public void SetMusicVolume(float volume) => SetNormalizedVolume(MusicVolumeKey, volume);
        public void SetSoundVolume(float volume) => SetNormalizedVolume(SoundVolumeKey, volume);

        private void EnsureAudioSources()
        {
            if (_soundsSource == null)
                _soundsSource = gameObject.AddComponent<AudioSource>();
        }

        private bool IsVolumeOn(string volumeKey)
        {
            if (_audioMixer == null)
                return true;

            // Reads as on only when the parameter exists and is above −80 dB.
            return _audioMixer.GetFloat(volumeKey, out float volume)
                && volume > MutedMixerVolume;
        }

        private float GetNormalizedVolume(string volumeKey)
        {
            if (_audioMixer == null || _audioMixer.GetFloat(volumeKey, out float volume) == false)
                return 1f;

            // Decibels to linear: −6 dB gives about 0.5, −80 dB gives 0.0001.
            return Mathf.Pow(10f, volume / 20f);
        }

        private void SetNormalizedVolume(string volumeKey, float volume)
        {
            float normalizedVolume = Mathf.Clamp01(volume);
            // For example, 0.5 becomes log10(0.5) × 20 ≈ −6.02 dB.
            float mixerVolume = normalizedVolume <= MinimumNormalizedVolume
                ? MutedMixerVolume
                : Mathf.Log10(normalizedVolume) * 20f;

            SetVolume(volumeKey, mixerVolume);
        }

        private void SetVolume(string volumeKey, float volume)
        {
            if (_audioMixer == null)
                return;

            _audioMixer.SetFloat(volumeKey, volume);
        }
    }
}
