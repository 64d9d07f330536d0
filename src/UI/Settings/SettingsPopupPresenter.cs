/*
 * Presents the settings popup. Initialize snapshots the service's current settings as the applied
 * baseline, fills the view's option lists and subscribes to view and input events. Apply copies
 * the view's selections onto a clone of the current settings, applies them through SettingsService
 * and saves through the data provider, restoring the previous settings if anything throws.
 * HasChanges compares the view against the baseline to enable Apply. The _saving, _closing and
 * _disposed flags make the handlers ignore input during a save, after a close request and after
 * Dispose.
 */
using System;
using System.Linq;
using _Project.Develop.Runtime.UI.Core.Popup;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.DataManagement.DataProviders;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;

namespace _Project.Develop.Runtime.UI.Settings
{
    public class SettingsPopupPresenter : PopupPresenterBase
    {
        private readonly SettingsPopupView _view;
        private readonly SettingsService _settings;
        private readonly SettingsDataProvider _dataProvider;
        private readonly ICommonInput _input;
        /// <summary>
        /// Order must match the screen-mode labels built in Initialize, because the view's dropdown
        /// index selects directly from this array.
        /// </summary>
        private readonly UnityEngine.FullScreenMode[] _screenModes =
        {
            UnityEngine.FullScreenMode.FullScreenWindow,
            UnityEngine.FullScreenMode.Windowed
        };
        /// <summary>
        /// Order matches the frame-rate labels "30" to "240" followed by the localized unlimited
        /// entry.
        /// </summary>
        private readonly FrameRateLimit[] _frameRates =
        {
            FrameRateLimit.FPS30,
            FrameRateLimit.FPS60,
            FrameRateLimit.FPS120,
            FrameRateLimit.FPS144,
            FrameRateLimit.FPS240,
            FrameRateLimit.Unlimited
        };
        private bool _saving;
        private bool _closing;
        private bool _disposed;
        /// <summary>
        /// Baseline for HasChanges and for the values shown in the view. It is replaced only after
        /// a save succeeds.
        /// </summary>
        private SettingsData _appliedSettings;
        /// <summary>
        /// Parallel to the language dropdown: index i holds the code of the locale whose name is
        /// listed at i.
        /// </summary>
        private string[] _languageCodes;
        private Vector2Int[] _resolutions;
        private UnityEngine.FullScreenMode SelectedScreenMode => _screenModes[_view.ScreenModeIndex];
        public SettingsPopupPresenter(
            ICoroutinesPerformer coroutines,
            SettingsPopupView view,
            SettingsService settings,
            SettingsDataProvider dataProvider,
            ICommonInput input)
            : base(coroutines)
        {
            _view = view;
            _settings = settings;
            _dataProvider = dataProvider;
            _input = input;
        }

        private Vector2Int SelectedResolution => _resolutions[_view.ResolutionIndex];
        private FrameRateLimit SelectedFrameRate => _frameRates[_view.FrameRateIndex];

        protected override PopupViewBase PopupView => _view;
        public GameObject FirstSelected => _view.FirstSelected;

        public override void Initialize()
        {
            base.Initialize();

            // The snapshot has to be taken before anything below reads _appliedSettings.
            _appliedSettings = _settings.GetSnapshot();

            _view.SetMouseSensitivityRange(_settings.MinMouseSensitivity, _settings.MaxMouseSensitivity);
            _view.SetMouseSensitivity(_appliedSettings.MouseSensitivity);
            // Must run before RefreshVideoValues, which looks up indices in _resolutions.
            InitializeResolutions();
            _view.SetQualityOptions(QualitySettings.names.ToList());
            _view.SetScreenModeOptions(new System.Collections.Generic.List<string>
            {
                LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Settings.ScreenMode.Fullscreen"),
                LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Settings.ScreenMode.Windowed")
            });
            _view.SetFrameRateOptions(new System.Collections.Generic.List<string>
            {
                "30",
                "60",
                "120",
                "144",
                "240",
                LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Settings.FrameRate.Unlimited")
            });
            RefreshVideoValues();
            var locales = LocalizationSettings.AvailableLocales.Locales;
            _languageCodes = locales.Select(locale => locale.Identifier.Code).ToArray();
            var languageNames = locales.Select(locale => locale.LocaleName).ToList();
            // A saved code with no matching locale gives -1, clamped to 0, so the first locale is
            // shown and Apply becomes available because it differs from the baseline.
            int languageIndex = Array.IndexOf(_languageCodes, _appliedSettings.LanguageCode);
            _view.SetLanguages(languageNames, Mathf.Max(0, languageIndex));
            _view.SetValues(
                _appliedSettings.MasterVolume,
                _appliedSettings.MusicVolume,
                _appliedSettings.SfxVolume);

            _view.ApplyClicked += OnApplyClicked;
            _view.CancelClicked += OnCancelClicked;
            // The input device's cancel action closes the popup just like the Cancel button, and
            // Dispose removes both subscriptions.
            _input.CancelPressed += OnCancelClicked;
            _view.ResetClicked += OnResetClicked;
            _view.ValuesChanged += RefreshApplyButton;
            RefreshApplyButton();
        }

        public override void Dispose()
        {
            // Set first so an OnApplyClicked still awaiting its save skips view updates when it
            // resumes.
            _disposed = true;
            _view.ApplyClicked -= OnApplyClicked;
            _view.CancelClicked -= OnCancelClicked;
            _input.CancelPressed -= OnCancelClicked;
            _view.ResetClicked -= OnResetClicked;
            _view.ValuesChanged -= RefreshApplyButton;
            base.Dispose();
        }

        /// <summary>
        /// Async void: every exception is caught and logged here, since no caller can observe it.
        /// </summary>
        private async void OnApplyClicked()
        {
            if (_disposed || _saving || _closing || !HasChanges)
            {
                return;
            }

            _saving = true;
            _view.SetInteractable(false);
            SettingsData previous = null;
            bool settingsUpdated = false;
            bool appliedSuccessfully = false;
            try
            {
                previous = _settings.GetSnapshot();
                // Works on a clone so previous stays untouched and can be restored on rollback.
                var changed = previous.Clone();
                changed.MasterVolume = _view.MasterVolume;
                changed.MusicVolume = _view.MusicVolume;
                changed.SfxVolume = _view.SfxVolume;
                changed.MouseSensitivity = _view.MouseSensitivity;
                changed.LanguageCode = SelectedLanguageCode;
                var resolution = SelectedResolution;
                changed.ResolutionWidth = resolution.x;
                changed.ResolutionHeight = resolution.y;
                changed.ScreenMode = SelectedScreenMode;
                changed.FrameRateLimit = SelectedFrameRate;
                changed.QualityIndex = _view.QualityIndex;
                changed.IsVSyncEnabled = _view.IsVSyncEnabled;
                _settings.UpdateSettings(changed);
                // Set only after UpdateSettings returns, so rollback runs only once the service's
                // state has actually been replaced.
                settingsUpdated = true;
                _settings.ApplySettings();

                // The popup may be disposed while this awaits, which is why view updates below
                // check _disposed again.
                var saveResult = await _dataProvider.SaveAsync();
                if (!saveResult.IsSuccess)
                    throw new System.InvalidOperationException("Could not save settings: " + saveResult.Error);

                // Re-reads from the service so the baseline matches whatever the service stored,
                // not just the view's raw values.
                _appliedSettings = _settings.GetSnapshot();
                appliedSuccessfully = true;
                if (!_disposed)
                {
                    _view.SetMouseSensitivity(_appliedSettings.MouseSensitivity);
                    _view.SetValues(
                        _appliedSettings.MasterVolume,
                        _appliedSettings.MusicVolume,
                        _appliedSettings.SfxVolume);
                    _view.SetLanguageIndex(Array.IndexOf(_languageCodes, _appliedSettings.LanguageCode));
                    RefreshVideoValues();
                }
            }
            catch (Exception exception)
            {
                // Restores and reapplies the previous settings. A failure while restoring is
                // logged separately, and the original exception is still logged after it.
                if (settingsUpdated)
                {
                    try
                    {
                        _settings.UpdateSettings(previous);
                        _settings.ApplySettings();
                    }
                    catch (Exception rollbackException)
                    {
                        Debug.LogException(rollbackException);
                    }
                }
                Debug.LogException(exception);
            }
            finally
            {
                // Runs on success and failure alike. Focus moves to AfterApplySelected only after
                // a successful save.
                _saving = false;
                if (!_disposed)
                {
                    _view.SetInteractable(true);
                    RefreshApplyButton();
                    if (appliedSuccessfully && EventSystem.current != null)
                    {
                        EventSystem.current.SetSelectedGameObject(_view.AfterApplySelected);
                    }
                }
            }
        }

        private void OnCancelClicked()
        {
            if (_disposed || _saving || _closing)
            {
                return;
            }

            RequestClose();
        }

        private void RequestClose()
        {
            // Never cleared, so once close is requested, Apply, Cancel and Reset are all ignored
            // for the rest of this presenter's life.
            _closing = true;
            OnCloseRequest();
        }

        /// <summary>
        /// Volumes and sensitivity are compared with Mathf.Approximately to absorb slider float
        /// noise. Every other field must match exactly.
        /// </summary>
        private bool HasChanges =>
            !Mathf.Approximately(_view.MasterVolume, _appliedSettings.MasterVolume)
            || !Mathf.Approximately(_view.MusicVolume, _appliedSettings.MusicVolume)
            || !Mathf.Approximately(_view.SfxVolume, _appliedSettings.SfxVolume)
            || SelectedLanguageCode != _appliedSettings.LanguageCode
            || _view.QualityIndex != _appliedSettings.QualityIndex
            || _view.IsVSyncEnabled != _appliedSettings.IsVSyncEnabled
            || SelectedScreenMode != _appliedSettings.ScreenMode
            || SelectedFrameRate != _appliedSettings.FrameRateLimit
            || SelectedResolution.x != _appliedSettings.ResolutionWidth
            || SelectedResolution.y != _appliedSettings.ResolutionHeight
            || !Mathf.Approximately(_view.MouseSensitivity, _appliedSettings.MouseSensitivity);

        /// <summary>
        /// Reads the view's language index directly, so an index outside _languageCodes throws.
        /// </summary>
        private string SelectedLanguageCode => _languageCodes[_view.LanguageIndex];

        private void RefreshApplyButton()
        {
            if (!_disposed)
                _view.SetApplyAvailable(!_saving && !_closing && HasChanges);
        }

        private void RefreshVideoValues()
        {
            // A screen mode or frame rate missing from the arrays maps to index 0, e.g. an
            // unlisted FrameRateLimit shows as "30".
            _view.SetVideoValues(
                _appliedSettings.QualityIndex,
                _appliedSettings.IsVSyncEnabled,
                Mathf.Max(0, Array.IndexOf(_screenModes, _appliedSettings.ScreenMode)),
                Mathf.Max(0, Array.IndexOf(_frameRates, _appliedSettings.FrameRateLimit)));
            _view.SetResolutionIndex(Array.IndexOf(
                _resolutions,
                new Vector2Int(_appliedSettings.ResolutionWidth, _appliedSettings.ResolutionHeight)));
        }

        private void InitializeResolutions()
        {
            var saved = new Vector2Int(_appliedSettings.ResolutionWidth, _appliedSettings.ResolutionHeight);
            // The saved size is appended and Distinct removes duplicates, so it is always
            // selectable even if the display does not report it. Example: display sizes 1920×1080
            // and 1280×720 with 1600×900 saved give [1280×720, 1600×900, 1920×1080], with the
            // saved size at index 1.
            _resolutions = Screen.resolutions
                .Select(resolution => new Vector2Int(resolution.width, resolution.height))
                .Append(saved)
                .Distinct()
                .OrderBy(resolution => resolution.x)
                .ThenBy(resolution => resolution.y)
                .ToArray();
            var labels = _resolutions
                .Select(resolution => $"{resolution.x} × {resolution.y}")
                .ToList();
            _view.SetResolutionOptions(labels, Array.IndexOf(_resolutions, saved));
        }

        /// <summary>
        /// Resets only the given tab's controls in the view to the defaults. Nothing is applied
        /// until Apply, and an unknown tab index returns without refreshing.
        /// </summary>
        private void OnResetClicked(int tabIndex)
        {
            if (_disposed || _saving || _closing)
                return;

            var defaults = _settings.GetDefaultSettings();
            switch (tabIndex)
            {
                case (int)SettingsTab.Language:
                    _view.SetLanguageIndex(Array.IndexOf(_languageCodes, defaults.LanguageCode));
                    break;
                case (int)SettingsTab.Video:
                    var resolution = new Vector2Int(defaults.ResolutionWidth, defaults.ResolutionHeight);
                    int resolutionIndex = Array.IndexOf(_resolutions, resolution);
                    // A default size missing from the list is inserted in sorted order. Indices
                    // shift, so the whole option list is rebuilt rather than only the selection
                    // changed.
                    if (resolutionIndex < 0)
                    {
                        _resolutions = _resolutions.Append(resolution)
                            .OrderBy(item => item.x)
                            .ThenBy(item => item.y)
                            .ToArray();
                        resolutionIndex = Array.IndexOf(_resolutions, resolution);
                        _view.SetResolutionOptions(
                            _resolutions
                                .Select(item => $"{item.x} × {item.y}")
                                .ToList(),
                            resolutionIndex);
                    }
                    else
                    {
                        _view.SetResolutionIndex(resolutionIndex);
                    }
                    _view.SetVideoValues(
                        defaults.QualityIndex,
                        defaults.IsVSyncEnabled,
                        Mathf.Max(0, Array.IndexOf(_screenModes, defaults.ScreenMode)),
                        Mathf.Max(0, Array.IndexOf(_frameRates, defaults.FrameRateLimit)));
                    break;
                case (int)SettingsTab.Sound:
                    _view.SetValues(
                        defaults.MasterVolume,
                        defaults.MusicVolume,
                        defaults.SfxVolume);
                    break;
                case (int)SettingsTab.Controls:
                    _view.SetMouseSensitivity(defaults.MouseSensitivity);
                    break;
                default:
                    return;
            }

            RefreshApplyButton();
        }
    }
}
