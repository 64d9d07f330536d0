/*
 * Holds the menu and gameplay music clips, their playback volumes from 0 to 1, and the
 * track-change time in seconds, read by the audio service when it switches music on scene loads.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.AudioManagement
{
    [CreateAssetMenu(fileName = "BackgroundMusic", menuName = "Configs/Audio/Background Music")]
    public sealed class BackgroundMusicConfig : ScriptableObject
    {
        [Header("Главное меню")]
        [SerializeField, InspectorName("Фоновая музыка меню")] private AudioClip _menuTrack;
        [SerializeField, Range(0f, 1f), InspectorName("Громкость трека меню")] private float _menuVolume = 0.35f;

        [Header("Игра")]
        [SerializeField, InspectorName("Фоновая музыка игры")] private AudioClip _gameplayTrack;
        [SerializeField, Range(0f, 1f), InspectorName("Громкость трека игры")] private float _gameplayVolume = 0.25f;

        [Header("Переход")]
        [SerializeField, Min(0f), InspectorName("Время смены музыки")] private float _fadeDuration = 0.8f;

        public AudioClip MenuTrack => _menuTrack;
        public AudioClip GameplayTrack => _gameplayTrack;
        public float MenuVolume => _menuVolume;
        public float GameplayVolume => _gameplayVolume;
        public float FadeDuration => _fadeDuration;
    }
}
