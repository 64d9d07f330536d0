/*
 * Plays one assigned clip through the AudioSource on the same object and succeeds at once, without
 * waiting for the sound to end. Reset sets editor defaults on the source, Awake caches it, and
 * ExecuteAsync fetches it again if the cache is empty.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    /// <summary>Одноразово воспроизводит назначенный звуковой клип.</summary>
    [RequireComponent(typeof(AudioSource))]
    public sealed class PlaySoundInteractionAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField]
        private AudioClip _clip;

        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float _volume = 1.0f;

        private AudioSource _source;

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor. It sets the source
        /// not to play on awake and to full 3D spatial blend.
        /// </summary>
        private void Reset()
        {
            AudioSource source = GetComponent<AudioSource>();
            source.playOnAwake = false;
            source.spatialBlend = 1.0f;
        }

        private void Awake()
        {
            _source = GetComponent<AudioSource>();
            _source.playOnAwake = false;
        }

        /// <inheritdoc />
        public Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (_clip == null)
            {
                return Task.FromResult(InteractionResult.Failed(
                    "Не назначен звуковой клип."));
            }

            // Covers calls made before Awake has run, such as on an object that has never been
            // active.
            if (_source == null)
                _source = GetComponent<AudioSource>();

            // A disabled source or object gives Unavailable and plays nothing.
            if (_source == null || !_source.isActiveAndEnabled)
            {
                return Task.FromResult(InteractionResult.Unavailable(
                    "Источник звука недоступен."));
            }

            // PlayOneShot layers over any sound already playing on the source, so repeated
            // interactions overlap. _volume scales the clip between 0 and 1.
            _source.PlayOneShot(_clip, _volume);
            return Task.FromResult(InteractionResult.Success());
        }
    }
}
