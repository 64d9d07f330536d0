/*
 * Holds the current game settings, checks and normalizes incoming values, and pushes them to
 * Unity's quality, screen, frame-rate, audio and localization systems. Initialize must run first:
 * it loads GameSettingsConfig and seeds the data from its defaults, and the other public methods
 * throw until then. UpdateSettings only stores a normalized record; ApplySettings pushes it to the
 * engine. ReadFrom does both in that order. WriteTo copies the stored values into a caller's
 * object, and MouseSensitivityChanged fires each time settings are applied.
 */
using System;
using _Project.Develop.Runtime.Configs;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.AudioManagement;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.DataManagement.DataProviders;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace _Project.Develop.Runtime.Utilities.Settings
{
    public class SettingsService : IDataReader<SettingsData>, IDataWriter<SettingsData>, ILookSensitivity
    {
        /// <summary>
        /// Normalize raises smaller positive resolutions to these minimums rather than rejecting
        /// them; for example, 320x200 becomes 640x480.
        /// </summary>
        private const int MinResolutionWidth = 640;
        private const int MinResolutionHeight = 480;

        private readonly ConfigsProviderService _configsProviderService;
        private readonly AudioService _audioService;

        private GameSettingsConfig _defaultSettingsConfig;
        private SettingsData _data;

        public event Action<float> MouseSensitivityChanged;

        public SettingsService(
            ConfigsProviderService configsProviderService,
            AudioService audioService)
        {
            _configsProviderService = configsProviderService;
            _audioService = audioService;
        }

        /// <summary>
        /// Valid only after Initialize, because _data and _defaultSettingsConfig are null until
        /// then.
        /// </summary>
        public float MouseSensitivity => _data.MouseSensitivity;

        public float MinMouseSensitivity => _defaultSettingsConfig.MinMouseSensitivity;

        public float MaxMouseSensitivity => _defaultSettingsConfig.MaxMouseSensitivity;

        public void Initialize()
        {
            _defaultSettingsConfig = _configsProviderService.GetConfig<GameSettingsConfig>();
            // The config field is assigned first because EnsureInitialized checks it and Normalize
            // reads the sensitivity bounds from it. The defaults are stored here but not applied.
            UpdateSettings(_defaultSettingsConfig.GetDefaultSettings());
        }

        public void ReadFrom(SettingsData settings)
        {
            // The settings are stored before they are applied, so invalid input throws before any
            // engine setting changes.
            UpdateSettings(settings);
            ApplySettings();
        }

        public void WriteTo(SettingsData data)
        {
            EnsureInitialized();

            if (data == null)
                throw new ArgumentNullException(nameof(data));

            data.ScreenMode = _data.ScreenMode;
            data.ResolutionWidth = _data.ResolutionWidth;
            data.ResolutionHeight = _data.ResolutionHeight;
            data.IsVSyncEnabled = _data.IsVSyncEnabled;
            data.FrameRateLimit = _data.FrameRateLimit;
            data.QualityIndex = _data.QualityIndex;
            data.MasterVolume = _data.MasterVolume;
            data.MusicVolume = _data.MusicVolume;
            data.SfxVolume = _data.SfxVolume;
            data.MouseSensitivity = _data.MouseSensitivity;
            data.LanguageCode = _data.LanguageCode;
        }

        public SettingsData GetSnapshot()
        {
            EnsureInitialized();
            return _data.Clone();
        }

        public void UpdateSettings(SettingsData settings)
        {
            EnsureInitialized();

            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            // Normalize runs only after validation passes, and only on the clone, so rejected
            // input leaves the current _data in place.
            if (SettingsDataValidator.IsValid(settings) == false)
                throw new ArgumentException(nameof(settings));

            SettingsData normalized = settings.Clone();
            Normalize(normalized);
            _data = normalized;
        }

        public void ApplySettings()
        {
            EnsureInitialized();

            // ApplyLanguage can throw. By then the quality, screen, frame-rate and audio settings
            // have already been applied, and the sensitivity notification is skipped.
            ApplyQualitySettings();
            ApplyScreenSettings();
            ApplyFrameRateSettings();
            ApplyAudioSettings();
            ApplyLanguage();
            NotifyMouseSensitivityChanged();
        }

        public SettingsData GetDefaultSettings()
        {
            EnsureInitialized();

            // Defaults are normalized the same way as stored settings but are not validated.
            SettingsData settings = _defaultSettingsConfig.GetDefaultSettings();
            Normalize(settings);
            return settings;
        }

        private void ApplyQualitySettings()
        {
            QualitySettings.SetQualityLevel(_data.QualityIndex);
        }

        private void ApplyScreenSettings()
        {
            Screen.SetResolution(_data.ResolutionWidth, _data.ResolutionHeight, _data.ScreenMode);
        }

        private void ApplyFrameRateSettings()
        {
            // With VSync on, frame pacing is left to VSync and the target rate is set to the
            // Unlimited value. With VSync off, the chosen limit applies.
            QualitySettings.vSyncCount = _data.IsVSyncEnabled ? 1 : 0;
            Application.targetFrameRate =
                _data.IsVSyncEnabled ? (int)FrameRateLimit.Unlimited : (int)_data.FrameRateLimit;
        }

        private void ApplyAudioSettings()
        {
            _audioService.SetMasterVolume(_data.MasterVolume);
            _audioService.SetMusicVolume(_data.MusicVolume);
            _audioService.SetSoundVolume(_data.SfxVolume);
        }

        private void ApplyLanguage()
        {
            UnityEngine.Localization.Locale locale = LocalizationSettings.AvailableLocales.GetLocale(_data.LanguageCode);

            if (locale == null)
                throw new InvalidOperationException($"Language '{_data.LanguageCode}' is unavailable.");

            // Changing the locale raises SelectedLocaleChanged, which makes GameTextLocalizer
            // reload its table.
            if (LocalizationSettings.SelectedLocale != locale)
                LocalizationSettings.SelectedLocale = locale;
        }

        private void NotifyMouseSensitivityChanged()
        {
            MouseSensitivityChanged?.Invoke(_data.MouseSensitivity);
        }

        private void Normalize(SettingsData settings)
        {
            settings.ResolutionWidth = Mathf.Max(MinResolutionWidth, settings.ResolutionWidth);
            settings.ResolutionHeight = Mathf.Max(MinResolutionHeight, settings.ResolutionHeight);
            // Clamps the index to the defined quality levels; with six levels, 9 becomes 5 and -1
            // becomes 0.
            settings.QualityIndex = Mathf.Clamp(settings.QualityIndex, 0, QualitySettings.names.Length - 1);
            settings.MasterVolume = Mathf.Clamp01(settings.MasterVolume);
            settings.MusicVolume = Mathf.Clamp01(settings.MusicVolume);
            settings.SfxVolume = Mathf.Clamp01(settings.SfxVolume);
            // The sensitivity bounds come from the config. With bounds 0.1 to 5, a value of 8
            // becomes 5.
            settings.MouseSensitivity = Mathf.Clamp(
                settings.MouseSensitivity,
                _defaultSettingsConfig.MinMouseSensitivity,
                _defaultSettingsConfig.MaxMouseSensitivity);

            // A blank code takes the current locale. An unknown code returns null from GetLocale
            // and is then replaced by the current locale, so "xx" is stored as the selected
            // locale's code.
            UnityEngine.Localization.Locale locale = string.IsNullOrWhiteSpace(settings.LanguageCode)
                ? LocalizationSettings.SelectedLocale
                : LocalizationSettings.AvailableLocales.GetLocale(settings.LanguageCode);

            locale ??= LocalizationSettings.SelectedLocale;

            if (locale == null)
                throw new InvalidOperationException("No localization language is available.");

            // The stored code is always the matched locale's identifier code.
            settings.LanguageCode = locale.Identifier.Code;
        }

        private void EnsureInitialized()
        {
            // The config field doubles as the initialization flag.
            if (_defaultSettingsConfig == null)
                throw new InvalidOperationException($"{nameof(SettingsService)} must be initialized before use.");
        }
    }
}
