/*
 * Holds the designer-set defaults for screen, graphics, audio, controls and language, and turns
 * them into a fresh SettingsData through GetDefaultSettings. The resolution is not stored in the
 * asset. It is read from the monitor's current resolution each time defaults are built, so the
 * same asset gives different defaults on different displays.
 */
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs
{
    [CreateAssetMenu(fileName = "GameSettingsConfig", menuName = "Configs/NewGameSettingsConfig")]
    public class GameSettingsConfig : ScriptableObject
    {
        [field: Header("Screen"), SerializeField]
        public FullScreenMode DefaultScreenMode { get; private set; }
        [field: SerializeField]
        public bool DefaultVSync { get; private set; }
        [field: SerializeField]
        public FrameRateLimit DefaultFrameRateLimit { get; private set; }

        [field: Header("Graphics"), SerializeField]
        public int DefaultQualityIndex { get; private set; }

        [field: Header("Audio"), SerializeField]
        public float DefaultMasterVolume { get; private set; }
        [field: SerializeField]
        public float DefaultMusicVolume { get; private set; }
        [field: SerializeField]
        public float DefaultSfxVolume { get; private set; }

        [field: Header("Controls"), SerializeField]
        public float DefaultMouseSensitivity { get; private set; }
        /// <summary>
        /// Neither sensitivity bound is applied to DefaultMouseSensitivity here; GetDefaultSettings
        /// copies that value as it is.
        /// </summary>
        [field: SerializeField]
        public float MinMouseSensitivity { get; private set; }
        [field: SerializeField]
        public float MaxMouseSensitivity { get; private set; }
        [field: SerializeField]
        public string DefaultLanguageCode { get; private set; } = "en";

        /// <summary>
        /// Builds a new object on every call, so callers can change the result without touching the
        /// asset; the width and height come from Screen.currentResolution at that moment.
        /// </summary>
        public SettingsData GetDefaultSettings()
        {
            return new SettingsData
            {
                ScreenMode = DefaultScreenMode,
                ResolutionWidth = Screen.currentResolution.width,
                ResolutionHeight = Screen.currentResolution.height,
                IsVSyncEnabled = DefaultVSync,
                FrameRateLimit = DefaultFrameRateLimit,
                QualityIndex = DefaultQualityIndex,
                MasterVolume = DefaultMasterVolume,
                MusicVolume = DefaultMusicVolume,
                SfxVolume = DefaultSfxVolume,
                MouseSensitivity = DefaultMouseSensitivity,
                LanguageCode = DefaultLanguageCode
            };
        }
    }
}
