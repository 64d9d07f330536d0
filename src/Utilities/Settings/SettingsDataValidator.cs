/*
 * Decides whether a settings record can be accepted. It must be non-null, have a positive width
 * and height, use defined screen-mode and frame-rate-limit values, and have finite volume and
 * sensitivity values. Ranges are not checked here, so finite out-of-range values pass and are left
 * to be clamped later.
 */
using System;
using _Project.Develop.Runtime.Utilities.DataManagement;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.Settings
{
    public static class SettingsDataValidator
    {
        public static bool IsValid(SettingsData settings)
        {
            return settings != null &&
                settings.ResolutionWidth > 0 &&
                settings.ResolutionHeight > 0 &&
                Enum.IsDefined(typeof(FullScreenMode), settings.ScreenMode) &&
                Enum.IsDefined(typeof(FrameRateLimit), settings.FrameRateLimit) &&
                IsFinite(settings.MasterVolume) &&
                IsFinite(settings.MusicVolume) &&
                IsFinite(settings.SfxVolume) &&
                IsFinite(settings.MouseSensitivity);
        }

        /// <summary>
        /// Rejects NaN and both infinities. Any other float passes, including negatives.
        /// </summary>
        private static bool IsFinite(float value)
        {
            return float.IsNaN(value) == false && float.IsInfinity(value) == false;
        }
    }
}
