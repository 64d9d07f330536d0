/*
 * Shows a confirmation dialog with a title, a message and two labelled buttons, and turns the
 * button clicks into Confirmed and Cancelled events. Button listeners are attached only while the
 * component is enabled.
 */
using System;

using _Project.Develop.Runtime.UI.Core.Popup;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Confirm
{
	public class ConfirmPopupView : PopupViewBase
	{
		[SerializeField] private TMP_Text _title;
		[SerializeField] private TMP_Text _message;

		[SerializeField] private TMP_Text _confirmText;
		[SerializeField] private TMP_Text _cancelText;

		[SerializeField] private Button _confirmButton;
		[SerializeField] private Button _cancelButton;

		public event Action Confirmed;
		public event Action Cancelled;
		/// <summary>
		/// The cancel button is exposed as the initial selection target.
		/// </summary>
		public GameObject FirstSelected => _cancelButton.gameObject;

		public void SetTitleText(string text)
		{
			_title.text = text;
		}

		public void SetMessage(string message)
		{
			_message.text = message;
		}

		public void SetConfirmText(string text)
		{
			_confirmText.text = text;
		}

		public void SetCancelText(string text)
		{
			_cancelText.text = text;
		}

		/// <summary>
		/// Adding listeners in OnEnable and removing them in OnDisable keeps one listener per
		/// button across repeated show and hide cycles.
		/// </summary>
		private void OnEnable()
		{
			_confirmButton.onClick.AddListener(OnConfirmButtonClicked);
			_cancelButton.onClick.AddListener(OnCancelButtonClicked);
		}

		private void OnDisable()
		{
			_confirmButton.onClick.RemoveListener(OnConfirmButtonClicked);
			_cancelButton.onClick.RemoveListener(OnCancelButtonClicked);
		}

		private void OnConfirmButtonClicked()
		{
			Confirmed?.Invoke();
		}

		private void OnCancelButtonClicked()
		{
			Cancelled?.Invoke();
		}
	}
}
