/*
 * Stores designer-edited sound cues in a Unity asset. Each cue ties a ChurchSound value to a set
 * of clips, a volume and a pitch spread. Find returns the cue, which then picks a random clip and
 * pitch for each playback.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Infrastructure
{
    [CreateAssetMenu(fileName = "ChurchSoundBank", menuName = "Configs/Church Sound Bank")]
    public sealed class ChurchSoundBank : ScriptableObject
    {
        [SerializeField] private Cue[] _cues = Array.Empty<Cue>();

        public Cue Find(ChurchSound sound)
        {
            // Returns the first non-null cue whose Sound matches. Null entries are skipped, and
            // null is returned when nothing matches.
            foreach (Cue c in _cues)
                if (c != null && c.Sound == sound) return c;
            return null;
        }

        [Serializable]
        public sealed class Cue
        {
            public ChurchSound Sound;
            public AudioClip[] Clips;

            [Range(0f, 1f)] public float Volume = 0.7f;
            [Range(0f, 0.3f)] public float PitchVariation = 0.04f;

            public AudioClip PickClip()
            {
                if (Clips == null || Clips.Length == 0) return null;
                // The int overload of Random.Range leaves out its upper bound. With 3 clips the
                // index is 0, 1 or 2.
                return Clips[UnityEngine.Random.Range(0, Clips.Length)];
            }

            /// <summary>
            /// With PitchVariation 0.04, the pitch falls between 0.96 and 1.04.
            /// </summary>
            public float PickPitch() => 1f + UnityEngine.Random.Range(-PitchVariation, PitchVariation);
        }
    }
}
