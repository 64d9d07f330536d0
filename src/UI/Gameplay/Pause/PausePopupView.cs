/*
 * Pause menu view with resume, settings and main-menu buttons, each click re-raised as a plain C#
 * event. SetInteractable toggles all three buttons together.
 */
using System;

using _Project.Develop.Runtime.UI.Core.Popup;

using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Gameplay.Pause
{
	public class PausePopupView : PopupViewBase
	{
		[SerializeField] private Button _resumeButton;
		[SerializeField] private Button _settingsButton;
		[SerializeField] private Button _mainMenuButton;

		public event Action ResumeClicked;
		public event Action SettingsClicked;
		public event Action MainMenuClicked;

		/// <summary>
		/// The resume and settings buttons are exposed as GameObjects so callers can choose which
		/// one receives selection.
		/// </summary>
		public GameObject FirstSelected => _resumeButton.gameObject;
		public GameObject SettingsSelected => _settingsButton.gameObject;

		public void SetInteractable(bool value)
		{
			_resumeButton.interactable = value;
			_settingsButton.interactable = value;
			_mainMenuButton.interactable = value;
		}

		/// <summary>
		/// Listeners exist only while the component is enabled, so a disabled popup raises no
		/// events and re-enabling does not subscribe twice.
		/// </summary>
		private void OnEnable()
		{
			_resumeButton.onClick.AddListener(OnResumeClicked);
			_settingsButton.onClick.AddListener(OnSettingsClicked);
			_mainMenuButton.onClick.AddListener(OnMainMenuClicked);
		}

		private void OnDisable()
		{
			_resumeButton.onClick.RemoveListener(OnResumeClicked);
			_settingsButton.onClick.RemoveListener(OnSettingsClicked);
			_mainMenuButton.onClick.RemoveListener(OnMainMenuClicked);
		}

		private void OnResumeClicked() => ResumeClicked?.Invoke();
		private void OnSettingsClicked() => SettingsClicked?.Invoke();
		private void OnMainMenuClicked() => MainMenuClicked?.Invoke();
	}
}
