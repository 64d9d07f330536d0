// Stand-in for UnityEngine (audio module): sources, clips and mixers keep their values and time their playback; nothing is heard.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        [field: SerializeField] public float length { get; private set; }
    }

    public class AudioSource : Behaviour
    {
        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1f;
        [field: SerializeField] public float pitch { get; set; } = 1f;
        [field: SerializeField] public bool loop { get; set; }
        [field: SerializeField] public bool playOnAwake { get; set; } = true;
        [field: SerializeField] public float spatialBlend { get; set; }
        [field: SerializeField] public float minDistance { get; set; } = 1f;
        [field: SerializeField] public float maxDistance { get; set; } = 500f;
        [field: SerializeField] public AudioRolloffMode rolloffMode { get; set; }
        [field: SerializeField] public AudioMixerGroup outputAudioMixerGroup { get; set; }

        private bool _playing;
        private float _endTime; // Time.time at which a non-looping clip ends

        // Playing until clip.length / pitch seconds of scaled time have passed, or for ever while looping.
        public bool isPlaying => _playing && isActiveAndEnabled && (loop || Time.time < _endTime);

        public void Play()
        {
            // As in Unity, a disabled source or one without a clip does not start.
            _playing = clip != null && isActiveAndEnabled;
            float rate = Mathf.Abs(pitch);
            _endTime = rate > 0f ? Time.time + (clip != null ? clip.length : 0f) / rate : float.PositiveInfinity;
        }
        public void Stop() => _playing = false;

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
        }

        private void OnEnable() { if (playOnAwake && clip != null) Play(); }
        private void OnDisable() => Stop();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        // Data: group paths ("Master", "Master/Music", ...) and exposed parameter names (default 0 dB until set).
        [SerializeField] private List<string> groups = new List<string> { "Master" };
        [SerializeField] private List<string> exposedParameters = new List<string>();
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        private readonly Dictionary<string, AudioMixerGroup> _groups = new Dictionary<string, AudioMixerGroup>();

        public bool SetFloat(string name, float value) { _values[name] = value; return true; }

        public bool GetFloat(string name, out float value)
        {
            if (_values.TryGetValue(name, out value)) return true;
            value = 0f;
            return exposedParameters.Contains(name);
        }

        // Groups whose path contains subPath (case-insensitive); the same group object each time.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = new List<AudioMixerGroup>();
            foreach (string path in groups)
            {
                if (!string.IsNullOrEmpty(subPath) && path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) < 0) continue;
                if (!_groups.TryGetValue(path, out var group) || group == null)
                    _groups[path] = group = new AudioMixerGroup { name = path.Substring(path.LastIndexOf('/') + 1) };
                found.Add(group);
            }
            return found.ToArray();
        }
    }
}
