/*
 * Runs the pause menu by relaying resume, settings and main-menu clicks from the view, and it
 * treats the input's cancel press the same as resume. Resume closes the popup through the base
 * class. Settings and main menu are only raised as events for other code to handle. Two flags gate
 * every handler: one is set through SetInteractable and the other is set once closing starts.
 */
using System;

using _Project.Develop.Runtime.UI.Core.Popup;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.Input.Common;

using UnityEngine;

namespace _Project.Develop.Runtime.UI.Gameplay.Pause
{
	public class PausePopupPresenter : PopupPresenterBase
	{
		private readonly PausePopupView _view;
		private readonly ICommonInput _input;
		/// <summary>
		/// Mirrors the view's interactable state, so cancel presses from input are also ignored
		/// while the buttons are disabled.
		/// </summary>
		private bool _blocked;
		private bool _closing;

		public event Action SettingsRequested;
		public event Action MainMenuRequested;

		public PausePopupPresenter(ICoroutinesPerformer coroutines, PausePopupView view, ICommonInput input) : base(coroutines)
		{
			_view = view;
			_input = input;
		}

		protected override PopupViewBase PopupView => _view;
		public GameObject FirstSelected => _view.FirstSelected;
		public GameObject SettingsSelected => _view.SettingsSelected;

		public override void Initialize()
		{
			base.Initialize();
			_view.ResumeClicked += OnResumeClicked;
			_view.SettingsClicked += OnSettingsClicked;
			_view.MainMenuClicked += OnMainMenuClicked;
			_input.CancelPressed += OnResumeClicked;
		}

		public override void Dispose()
		{
			_view.ResumeClicked -= OnResumeClicked;
			_view.SettingsClicked -= OnSettingsClicked;
			_view.MainMenuClicked -= OnMainMenuClicked;
			_input.CancelPressed -= OnResumeClicked;
			base.Dispose();
		}

		public void SetInteractable(bool value)
		{
			_blocked = !value;
			_view.SetInteractable(value);
		}

		private void OnResumeClicked()
		{
			if (_blocked || _closing) return;
			_closing = true;
			// Buttons are disabled before the close request, so no button acts once closing has
			// begun.
			SetInteractable(false); OnCloseRequest();
		}

		private void OnSettingsClicked()
		{
			if (_blocked || _closing) return;
			SettingsRequested?.Invoke();
		}

		private void OnMainMenuClicked()
		{
			if (_blocked || _closing) return;
			MainMenuRequested?.Invoke();
		}
	}
}
