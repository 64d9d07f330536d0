/*
 * Player settings as plain public fields, stored together as one save entry.
 */
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.DataManagement
{
    public class SettingsData : ISaveData
    {
        public string LanguageCode;
        public FullScreenMode ScreenMode;
        public int ResolutionWidth;
        public int ResolutionHeight;
        public bool IsVSyncEnabled;
        public FrameRateLimit FrameRateLimit;
        public int QualityIndex;
        public float MasterVolume;
        public float MusicVolume;
        public float SfxVolume;
        public float MouseSensitivity;

        /// <summary>
        /// Copies each of the eleven fields into a new instance; a field added to the class must
        /// also be added here or the copy will keep its default value.
        /// </summary>
        public SettingsData Clone()
        {
            return new SettingsData
            {
                ScreenMode = ScreenMode,
                ResolutionWidth = ResolutionWidth,
                ResolutionHeight = ResolutionHeight,
                IsVSyncEnabled = IsVSyncEnabled,
                FrameRateLimit = FrameRateLimit,
                QualityIndex = QualityIndex,
                MasterVolume = MasterVolume,
                MusicVolume = MusicVolume,
                SfxVolume = SfxVolume,
                MouseSensitivity = MouseSensitivity,
                LanguageCode = LanguageCode
            };
        }
    }
}
