/*
 * Runs a confirm-or-cancel popup. Configure fills the view's texts and stores the action to run on
 * confirm. Initialize subscribes to the view's Confirmed and Cancelled events and to the input's
 * cancel press, and Dispose removes the same handlers. Whichever handler fires first decides the
 * outcome, and both then ask the base class to close the popup.
 */
using System;

using _Project.Develop.Runtime.UI.Core.Popup;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.Input.Common;

using UnityEngine;

namespace _Project.Develop.Runtime.UI.Confirm
{
	public class ConfirmPopupPresenter : PopupPresenterBase
	{
		private readonly ConfirmPopupView _view;
		private Action _onConfirmed;
		private readonly ICommonInput _input;
		/// <summary>
		/// Set by the first decision, so later clicks or cancel presses are ignored and the confirm
		/// action runs at most once; nothing here resets it.
		/// </summary>
		private bool _decisionMade;

		public ConfirmPopupPresenter(ICoroutinesPerformer coroutinesPerformer, ConfirmPopupView view, ICommonInput input)
			: base(coroutinesPerformer)
		{
			_view = view;
			_input = input;
		}

		protected override PopupViewBase PopupView => _view;
		public GameObject FirstSelected => _view.FirstSelected;

		public override void Initialize()
		{
			base.Initialize();

			_view.Confirmed += OnConfirmed;
			_view.Cancelled += OnCancelled;
			_input.CancelPressed += OnCancelled;
		}

		public override void Dispose()
		{
			_view.Confirmed -= OnConfirmed;
			_view.Cancelled -= OnCancelled;
			_input.CancelPressed -= OnCancelled;
			base.Dispose();
		}

		public void Configure(string title, string message, string confirmText, string cancelText, Action confirmAction)
		{
			_view.SetTitleText(title);
			_view.SetMessage(message);
			_view.SetConfirmText(confirmText);
			_view.SetCancelText(cancelText);

			_onConfirmed = confirmAction;
		}

		private void OnCancelled()
		{
			if (_decisionMade) return;
			_decisionMade = true;
			OnCloseRequest();
		}

		private void OnConfirmed()
		{
			if (_decisionMade) return;
			_decisionMade = true;
			_onConfirmed?.Invoke();
			OnCloseRequest();
		}
	}
}
