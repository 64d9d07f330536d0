/*
 * Asset describing one dialogue voice: the id that line markup matches, volume, letters per blip,
 * a maximum blip rate, pitch randomisation and the clip pool. The getters clamp values so the blip
 * handler always gets usable numbers.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    [CreateAssetMenu(fileName = "DialogueVoice", menuName = "Configs/Dialogue Voice")]
    public sealed class DialogueVoiceProfile : ScriptableObject
    {
        [SerializeField] private string _id = "phone";
        [SerializeField, Range(0f, 1f)] private float _volume = 0.55f;
        [SerializeField, Min(1)] private int _lettersPerBlip = 2;

        [Tooltip("Максимум слогов в секунду, пока печатается текст.")]
        [SerializeField, Range(1f, 24f)] private float _blipsPerSecond = 6f;
        [SerializeField, Range(0.5f, 2f)] private float _basePitch = 1f;
        [SerializeField, Range(0f, 0.3f)] private float _pitchVariation = 0.08f;

        [SerializeField] private AudioClip[] _clips;

        public string Id => _id;
        public float Volume => _volume;
        public int LettersPerBlip => Mathf.Max(1, _lettersPerBlip);
        /// <summary>
        /// Seconds between blips. At 6 blips per second this gives about 0.167 s; the Max keeps the
        /// divisor at 1 or above.
        /// </summary>
        public float BlipInterval => 1f / Mathf.Max(1f, _blipsPerSecond);
        /// <summary>
        /// Each read gives a fresh random pitch. With base 1 and variation 0.08, the result lies
        /// between 0.92 and 1.08.
        /// </summary>
        public float NextPitch => _basePitch + Random.Range(-_pitchVariation, _pitchVariation);

        public AudioClip PickClip()
        {
            if (_clips == null || _clips.Length == 0)
                return null;

            // The integer Random.Range excludes its upper bound, so any clip can be chosen.
            return _clips[Random.Range(0, _clips.Length)];
        }
    }
}
