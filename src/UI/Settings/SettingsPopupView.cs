/*
 * Settings popup view. Read-only properties expose the current value of every slider, dropdown and
 * toggle, and the Set methods fill them without firing change callbacks, so loading values never
 * counts as a user edit. Any user change to a slider, dropdown or the toggle raises the single
 * ValuesChanged event. Apply, cancel and reset raise their own events, and reset passes the index
 * of the tab shown. Lock and apply-state changes rebuild tab navigation, since navigation links
 * only controls that are active and interactable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using _Project.Develop.Runtime.UI.Core.Popup;

namespace _Project.Develop.Runtime.UI.Settings
{
    public class SettingsPopupView : PopupViewBase
    {
        [SerializeField] private Slider _masterVolume;
        [SerializeField] private Slider _musicVolume;
        [SerializeField] private Slider _sfxVolume;
        [SerializeField] private Slider _mouseSensitivity;
        [SerializeField] private Button _applyButton;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private Button _firstTabButton;
        /// <summary>
        /// Holds the tab state: it supplies the reset index and rebuilds keyboard and gamepad
        /// navigation.
        /// </summary>
        [SerializeField] private SettingsTabsView _tabsView;
        [SerializeField] private TMP_Dropdown _language;
        [SerializeField] private TMP_Dropdown _screenMode;
        [SerializeField] private TMP_Dropdown _resolution;
        [SerializeField] private TMP_Dropdown _frameRate;
        [SerializeField] private TMP_Dropdown _quality;
        [SerializeField] private Toggle _vSync;
        [SerializeField] private Button _resetButton;

        /// <summary>
        /// Dropdown values are option indices, so they only mean something against the option lists
        /// set through the Set...Options methods.
        /// </summary>
        public int ScreenModeIndex => _screenMode.value;
        public int ResolutionIndex => _resolution.value;
        public int FrameRateIndex => _frameRate.value;
        public int QualityIndex => _quality.value;
        public bool IsVSyncEnabled => _vSync.isOn;

        public event Action ApplyClicked;
        public event Action CancelClicked;
        public event Action<int> ResetClicked;
        public event Action ValuesChanged;
        public float MasterVolume => _masterVolume.value;
        public float MusicVolume => _musicVolume.value;
        public float SfxVolume => _sfxVolume.value;
        public float MouseSensitivity => _mouseSensitivity.value;
        public int LanguageIndex => _language.value;

        public GameObject FirstSelected => _firstTabButton.gameObject;
        public GameObject AfterApplySelected => _cancelButton.gameObject;

        /// <summary>
        /// Writes without notify so filling the sliders does not raise ValuesChanged; Unity sliders
        /// clamp each value into their min and max.
        /// </summary>
        public void SetValues(float masterVolume, float musicVolume, float sfxVolume)
        {
            _masterVolume.SetValueWithoutNotify(masterVolume);
            _musicVolume.SetValueWithoutNotify(musicVolume);
            _sfxVolume.SetValueWithoutNotify(sfxVolume);
        }

        /// <summary>
        /// Call this before SetMouseSensitivity, since the slider clamps its value into this range.
        /// With a range of 0.1 to 5, a value of 10 is stored as 5.
        /// </summary>
        public void SetMouseSensitivityRange(float min, float max)
        {
            _mouseSensitivity.minValue = min;
            _mouseSensitivity.maxValue = max;
        }

        public void SetMouseSensitivity(float value)
        {
            _mouseSensitivity.SetValueWithoutNotify(value);
        }

        /// <summary>
        /// Locks or unlocks every edit and footer control and leaves the tab buttons as they are.
        /// Navigation is then rebuilt, because locked controls drop out of the chain.
        /// </summary>
        public void SetInteractable(bool value)
        {
            _masterVolume.interactable = value;
            _musicVolume.interactable = value;
            _sfxVolume.interactable = value;
            _applyButton.interactable = value;
            _cancelButton.interactable = value;
            _resetButton.interactable = value;
            _language.interactable = value;
            _screenMode.interactable = value;
            _resolution.interactable = value;
            _frameRate.interactable = value;
            _quality.interactable = value;
            _vSync.interactable = value;
            _mouseSensitivity.interactable = value;
            _tabsView.RefreshNavigation();
        }

        /// <summary>
        /// Only the apply button changes; navigation is rebuilt so focus skips Apply while it is
        /// unavailable.
        /// </summary>
        public void SetApplyAvailable(bool available)
        {
            _applyButton.interactable = available;
            _tabsView.RefreshNavigation();
        }

        /// <summary>
        /// The index is set after the new options, so it refers to the new list and the caption
        /// shows that entry.
        /// </summary>
        public void SetLanguages(List<string> names, int selected)
        {
            _language.ClearOptions();
            _language.AddOptions(names);
            SetLanguageIndex(selected);
        }

        public void SetLanguageIndex(int index)
        {
            _language.SetValueWithoutNotify(index);
            // Refreshes the caption so it shows the entry at the new index.
            _language.RefreshShownValue();
        }

        public void SetQualityOptions(List<string> names)
        {
            _quality.ClearOptions();
            _quality.AddOptions(names);
        }

        /// <summary>
        /// Call this after the quality, screen mode and frame rate options are set, since each
        /// index selects from those lists. None of these writes raises ValuesChanged.
        /// </summary>
        public void SetVideoValues(int qualityIndex, bool vSyncEnabled, int screenModeIndex, int frameRateIndex)
        {
            _quality.SetValueWithoutNotify(qualityIndex);
            _quality.RefreshShownValue();
            _vSync.SetIsOnWithoutNotify(vSyncEnabled);
            _screenMode.SetValueWithoutNotify(screenModeIndex);
            _screenMode.RefreshShownValue();
            _frameRate.SetValueWithoutNotify(frameRateIndex);
            _frameRate.RefreshShownValue();
        }

        public void SetScreenModeOptions(List<string> names)
        {
            _screenMode.ClearOptions();
            _screenMode.AddOptions(names);
        }

        public void SetFrameRateOptions(List<string> names)
        {
            _frameRate.ClearOptions();
            _frameRate.AddOptions(names);
        }

        /// <summary>
        /// Same order as SetLanguages: new options first, then the selected index and caption.
        /// </summary>
        public void SetResolutionOptions(List<string> names, int selected)
        {
            _resolution.ClearOptions();
            _resolution.AddOptions(names);
            SetResolutionIndex(selected);
        }

        public void SetResolutionIndex(int index)
        {
            _resolution.SetValueWithoutNotify(index);
            _resolution.RefreshShownValue();
        }

        /// <summary>
        /// Listeners exist only while the popup object is enabled, and OnDisable removes the same
        /// set, so reopening never doubles them.
        /// </summary>
        private void OnEnable()
        {
            _applyButton.onClick.AddListener(OnApplyClicked);
            _cancelButton.onClick.AddListener(OnCancelClicked);
            _resetButton.onClick.AddListener(OnResetClicked);
            _masterVolume.onValueChanged.AddListener(OnVolumeChanged);
            _musicVolume.onValueChanged.AddListener(OnVolumeChanged);
            _sfxVolume.onValueChanged.AddListener(OnVolumeChanged);
            // Every value callback discards the new value and only raises ValuesChanged; listeners
            // read current values back through the properties.
            _mouseSensitivity.onValueChanged.AddListener(OnSensitivityChanged);
            _language.onValueChanged.AddListener(OnLanguageChanged);
            _screenMode.onValueChanged.AddListener(OnVideoOptionChanged);
            _resolution.onValueChanged.AddListener(OnVideoOptionChanged);
            _frameRate.onValueChanged.AddListener(OnVideoOptionChanged);
            _quality.onValueChanged.AddListener(OnQualityChanged);
            _vSync.onValueChanged.AddListener(OnVSyncChanged);
        }

        private void OnDisable()
        {
            _applyButton.onClick.RemoveListener(OnApplyClicked);
            _cancelButton.onClick.RemoveListener(OnCancelClicked);
            _resetButton.onClick.RemoveListener(OnResetClicked);
            _masterVolume.onValueChanged.RemoveListener(OnVolumeChanged);
            _musicVolume.onValueChanged.RemoveListener(OnVolumeChanged);
            _sfxVolume.onValueChanged.RemoveListener(OnVolumeChanged);
            _mouseSensitivity.onValueChanged.RemoveListener(OnSensitivityChanged);
            _language.onValueChanged.RemoveListener(OnLanguageChanged);
            _screenMode.onValueChanged.RemoveListener(OnVideoOptionChanged);
            _resolution.onValueChanged.RemoveListener(OnVideoOptionChanged);
            _frameRate.onValueChanged.RemoveListener(OnVideoOptionChanged);
            _quality.onValueChanged.RemoveListener(OnQualityChanged);
            _vSync.onValueChanged.RemoveListener(OnVSyncChanged);
        }

        private void OnApplyClicked()
        {
            ApplyClicked?.Invoke();
        }

        private void OnCancelClicked()
        {
            CancelClicked?.Invoke();
        }

        private void OnVolumeChanged(float value)
        {
            ValuesChanged?.Invoke();
        }

        private void OnSensitivityChanged(float value)
        {
            ValuesChanged?.Invoke();
        }

        private void OnLanguageChanged(int value)
        {
            ValuesChanged?.Invoke();
        }

        private void OnQualityChanged(int value)
        {
            ValuesChanged?.Invoke();
        }

        private void OnVSyncChanged(bool value)
        {
            ValuesChanged?.Invoke();
        }

        private void OnVideoOptionChanged(int value)
        {
            ValuesChanged?.Invoke();
        }

        private void OnResetClicked()
        {
            // Sends the index of the tab now shown, or -1 when no tab is shown.
            ResetClicked?.Invoke(_tabsView.CurrentIndex);
        }
    }
}
