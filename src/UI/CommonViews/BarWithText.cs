/*
 * Pairs a text label with a nested Bar: it writes the label directly and forwards the slider value
 * and fill color to that Bar.
 */
using _Project.Develop.Runtime.UI.Core;
using TMPro;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.CommonViews
{
	public class BarWithText : MonoBehaviour, IView
	{
		[SerializeField] private TMP_Text _text;
		[SerializeField] private Bar _bar;

		public void UpdateText(string text)
		{
			_text.text = text;
		}

		public void UpdateSlider(float sliderValue)
		{
			_bar.UpdateValue(sliderValue);
		}

		public void SetFillerColor(Color color)
		{
			_bar.SetFillerColor(color);
		}
	}
}
