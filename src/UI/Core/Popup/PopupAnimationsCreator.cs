/*
 * Builds DOTween sequences that animate a popup's dimming anticlicker image and its body canvas
 * group, chosen by animation type.
 */
using System;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Core.Popup
{
	public class PopupAnimationsCreator
	{
		/// <summary>
		/// Join runs the body tween alongside the anticlicker fade, so Expand lasts 0.5 s and Fade
		/// lasts 0.3 s. None gives an empty sequence, and any other value throws ArgumentException.
		/// </summary>
		public static Sequence CreateShowAnimation(
			CanvasGroup body, Image anticlicker, PopupAnimationTypes animationType, float anticlickerMaxAlpha) =>
			animationType switch
			{
				PopupAnimationTypes.None => DOTween.Sequence(),
				PopupAnimationTypes.Expand => DOTween.Sequence()
																					.Append(anticlicker.DOFade(anticlickerMaxAlpha, 0.2f)
																											.From(0f))
																					.Join(body.transform.DOScale(1f, 0.5f)
																										.From(0f)
																										.SetEase(Ease.OutBack)),
				PopupAnimationTypes.Fade => DOTween.Sequence()
																					.Append(anticlicker.DOFade(anticlickerMaxAlpha, 0.2f)
																										.From(0f))
																					.Join(body.DOFade(1f, 0.3f)
																									.From(0f)),
				_ => throw new ArgumentException(nameof(animationType))
			};

		public static Sequence CreateHideAnimation(
			CanvasGroup body, Image anticlicker, PopupAnimationTypes animationType, float anticlickerMaxAlpha) =>
			DOTween.Sequence();
	}
}
