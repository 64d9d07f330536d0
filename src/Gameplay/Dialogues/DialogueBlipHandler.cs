/*
 * Plays short voice sounds while a Yarn Spinner line types out, using a voice profile chosen by a
 * markup attribute on the line. OnPrepareForLine stops any sound, stores the TMP_Text and picks
 * the profile. OnLineDisplayBegin primes the letter counter. OnCharacterWillAppear then runs once
 * per character: it waits briefly after punctuation and plays a random clip every few letters,
 * limited to a minimum interval between blips. Because OnCharacterWillAppear reads the stored
 * text, OnPrepareForLine must run first. Dismissing the line or disabling the component stops the
 * sound.
 */
using System;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using Yarn.Markup;
using Yarn.Unity;

namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    public sealed class DialogueBlipHandler : ActionMarkupHandler
    {
        [SerializeField] private DialogueVoiceProfile[] _voices = Array.Empty<DialogueVoiceProfile>();
        [SerializeField] private AudioMixerGroup _output;

        private AudioSource _source;
        private DialogueVoiceProfile _voice;
        private TMP_Text _text;
        private int _lettersSinceBlip;
        private float _nextBlipTime;

        private void Awake()
        {
            // The source is created here, non-spatial and routed to _output; the marker methods
            // use it without a null check, so Awake must have run.
            _source = gameObject.AddComponent<AudioSource>();
            _source.playOnAwake = false;
            _source.spatialBlend = 0f;
            _source.outputAudioMixerGroup = _output;
        }

        public override void OnPrepareForLine(MarkupParseResult line, TMP_Text text)
        {
            _source.Stop();
            _voice = null;
            _text = text;

            foreach (var tag in line.Attributes)
            {
                // Only an attribute named "voice" that has a string property also named "voice"
                // can select a profile.
                if (tag.Name != "voice" || !tag.Properties.TryGetValue("voice", out var value) || value.Type != MarkupValueType.String)
                    continue;

                // The first profile whose Id matches wins, and the return also ends the attribute
                // scan. If nothing matches, _voice stays null and the whole line is silent.
                foreach (var voice in _voices)
                {
                    if (voice != null && voice.Id == value.StringValue)
                    {
                        _voice = voice;
                        return;
                    }
                }
            }
        }

        public override void OnLineDisplayBegin(MarkupParseResult line, TMP_Text text)
        {
            // Starting the counter at the threshold lets the first letter blip at once. With
            // LettersPerBlip 2, the counter goes from 2 to 3 on the first letter, which passes the
            // check; _nextBlipTime 0 clears the time gate.
            _lettersSinceBlip = _voice != null ? _voice.LettersPerBlip : 0;
            _nextBlipTime = 0f;
        }

        public override async YarnTask OnCharacterWillAppear(int index, MarkupParseResult line, CancellationToken cancellationToken)
        {
            // Without a profile this returns before the punctuation delay, so the line also gets
            // no pauses.
            if (_voice == null || !isActiveAndEnabled)
                return;

            if (cancellationToken.IsCancellationRequested)
            {
                _source.Stop();
                return;
            }

            var info = _text.textInfo;

            // The index is checked against the laid-out character count before characterInfo is
            // read.
            if (index < 0 || index >= info.characterCount)
                return;

            var character = info.characterInfo[index].character;

            // The pause goes before the first non-punctuation character after punctuation, so runs
            // such as "?!" pause once. In "Hi, you", the space waits 100 ms because the character
            // before it is a comma.
            if (index > 0 && PauseAfter(character) == 0)
            {
                int pause = PauseAfter(info.characterInfo[index - 1].character);
                // No extra pause where a "pause" markup attribute already sits here. Its position
                // is compared with both the rendered index and the character's index in the source
                // string. Cancellation ends the delay without throwing, and the check below then
                // stops the sound.
                if (pause > 0 && !HasExplicitPause(line, index, info.characterInfo[index].index))
                    await YarnTask.Delay(pause, cancellationToken).SuppressCancellationThrow();
            }

            if (cancellationToken.IsCancellationRequested)
            {
                _source.Stop();
                return;
            }

            // Spaces and punctuation never count toward a blip.
            if (!char.IsLetterOrDigit(character))
                return;

            _lettersSinceBlip++;

            // Both gates must pass. While the time gate holds, the counter keeps rising, so the
            // first letter after the interval ends plays.
            if (_lettersSinceBlip < _voice.LettersPerBlip || Time.unscaledTime < _nextBlipTime)
                return;

            var clip = _voice.PickClip();

            // With no clip the counter is not reset, so the next letter tries again.
            if (clip == null)
                return;

            _lettersSinceBlip = 0;
            _nextBlipTime = Time.unscaledTime + _voice.BlipInterval;
            _source.clip = clip;
            _source.volume = _voice.Volume;
            _source.pitch = _voice.NextPitch;
            _source.Play();
        }

        public override void OnLineDisplayComplete() {}

        public override void OnLineWillDismiss() => _source.Stop();

        private void OnDisable()
        {
            if (_source != null)
                _source.Stop();
        }

        /// <summary>
        /// Delay in milliseconds after a character: 100 for clause marks, 250 for sentence ends, 0
        /// otherwise.
        /// </summary>
        private static int PauseAfter(char character)
        {
            return character switch
            {
                ',' or ';' or ':' or '—' => 100,
                '.' or '!' or '?' or '…' => 250,
                _ => 0,
            };
        }

        private static bool HasExplicitPause(MarkupParseResult line, int index, int textIndex)
        {
            foreach (var attribute in line.Attributes)
            {
                if (attribute.Name != "pause")
                    continue;

                if (attribute.Position == index || attribute.Position == textIndex)
                    return true;
            }

            return false;
        }
    }
}
