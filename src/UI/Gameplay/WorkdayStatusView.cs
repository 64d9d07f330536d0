/*
 * Shows the day number, a shift countdown or phase label, and the budget in two top-left labels
 * built in code under a given layer. It polls the day controller every frame. Refresh does nothing
 * until Initialize has run and the controller reports itself initialized.
 */
using _Project.Develop.Runtime.Gameplay.Days;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Gameplay
{
	// Small workday label. It creates its own TMP text with the theme's readable
	// font inside the given layer, plus a day heading placed above it.
	public sealed class WorkdayStatusView : MonoBehaviour
	{
		private DayCycleController _day;
		private TextMeshProUGUI _text;
		private TextMeshProUGUI _heading;
		/// <summary>
		/// Holds the last combined heading and budget text; when it matches, Refresh returns early,
		/// so unchanged frames write nothing to the labels.
		/// </summary>
		private string _previous;

		public void Initialize(DayCycleController day, _Project.Develop.Runtime.Gameplay.PneumaticMail.PneumaticMailController mail, Transform layer)
		{
			_day = day;

			GameObject go = new GameObject("Workday status", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Shadow));
			RectTransform rect = (RectTransform)go.transform;
			rect.SetParent(layer, false);
			rect.pivot = new Vector2(0f, 1f);
			rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
			// With the pivot and anchors at the top-left, the body sits 24 px from the left edge
			// and 62 px down, below the heading, which is placed 24 px down.
			rect.anchoredPosition = new Vector2(24f, -62f);
			rect.sizeDelta = new Vector2(480f, 70f);
			_text = go.GetComponent<TextMeshProUGUI>();
			_text.font = ChurchUITheme.Readable;
			_text.color = new Color32(245, 229, 184, 255);
			_text.alignment = TextAlignmentOptions.TopLeft;
			_text.raycastTarget = false;
			_text.fontSize = 23f;
			go.GetComponent<Shadow>().effectDistance = new Vector2(1.5f, -1.5f);
			_heading = ChurchUITheme.Label(layer, "Day heading", "", 23, new Vector2(620f, 40f), Vector2.zero,
				anchorTopLeft: true);
			RectTransform headingRect = _heading.rectTransform;
			headingRect.pivot = new Vector2(0f, 1f);
			headingRect.anchorMin = headingRect.anchorMax = new Vector2(0f, 1f);
			headingRect.anchoredPosition = new Vector2(24f, -24f);
			_heading.color = _text.color;
			_heading.alignment = TextAlignmentOptions.TopLeft;

			Refresh();
		}

		private void Update() => Refresh();

		private void Refresh()
		{
			if (_text == null || _day == null || !_day.IsInitialized)
				return;

			// Remaining time is rounded up to whole seconds, so 125.2 s becomes 126 s and shows as
			// 02:06. Outside a running shift, the preparation phase and every other phase each get
			// their own label.
			string shift = _day.IsShiftRunning
			    ? $" · {Mathf.CeilToInt(_day.RemainingTime) / 60:00}:{Mathf.CeilToInt(_day.RemainingTime) % 60:00}"
			    : _day.Phase == DayPhase.Preparation ? " · подготовка" : " · смена завершена";
			string next = $"День {_day.DayNumber}{shift}\nДеньги: ${_day.ChurchBudget}";
			if (next == _previous)
				return;

			_previous = next;
			_heading.text = $"День {_day.DayNumber}{shift}";
			_text.text = $"Деньги: ${_day.ChurchBudget}";
		}
	}
}
