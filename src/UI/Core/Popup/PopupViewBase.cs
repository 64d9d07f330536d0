using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Core.Popup
{
    /// <summary>
    /// A popup's body and its anticlicker backdrop, shown and hidden by PopupAnimationsCreator.
    /// Subclasses may add steps to the show animation.
    /// </summary>
    public abstract class PopupViewBase : MonoBehaviour, IShowableView
    {
        [SerializeField] private CanvasGroup _body;
        [SerializeField] private Image _anticlicker;
        [SerializeField] private PopupAnimationTypes _animationType = PopupAnimationTypes.Expand;
        [SerializeField, Range(0f, 1f)] private float _anticlickerMaxAlpha = 0.8f;

        public Tween Show()
        {
            Sequence animation = PopupAnimationsCreator.CreateShowAnimation(_body, _anticlicker, _animationType, _anticlickerMaxAlpha);
            ModifyShowAnimation(animation);
            return animation;
        }

        public Tween Hide()
        {
            return PopupAnimationsCreator.CreateHideAnimation(_body, _anticlicker, _animationType, _anticlickerMaxAlpha);
        }

        protected virtual void ModifyShowAnimation(Sequence animation)
        {
        }
    }
}
