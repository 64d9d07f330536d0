/*
 * Popup view with one text label; its show animation adds a 0.2 s text fade-in after the steps the
 * base animation adds.
 */
using DG.Tweening;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Core.Popup.TestPopup
{
	public class TestPopupView : PopupViewBase
	{
		[SerializeField] private TMP_Text _text;

		public void SetText(string text)
		{
			_text.text = text;
		}

		protected override void ModifyShowAnimation(Sequence animation)
		{
			base.ModifyShowAnimation(animation);

			animation.Append(_text.DOFade(1f, 0.2f).From(0f));
		}
	}
}
