/*
 * Scales up and swaps the sprite of one focused button at a time, with focus coming from pointer
 * hover or from keyboard or gamepad navigation. The static _focused field holds the single focused
 * instance shared by every button, and Focus moves it while snapping the previous holder back to
 * its normal sprite and rest scale. Update eases each button's scale toward its target every frame
 * in unscaled time and picks the focused or normal sprite. Pointer entry turns off the
 * keyboard-navigation flag and also selects the object in the EventSystem, while OnSelect takes
 * focus only after a move event has set that flag. Clicks and submits play a cue only while the
 * button is interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using _Project.Develop.Runtime.Gameplay.Infrastructure;

namespace _Project.Develop.Runtime.UI
{
    [DisallowMultipleComponent]
    public sealed class ButtonHoverFeedback : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler, IMoveHandler, IPointerClickHandler, ISubmitHandler
    {
        /// <summary>
        /// Multiplier on the rest scale while focused: with 1.06, a button at scale 1 grows to
        /// 1.06.
        /// </summary>
        [SerializeField, Range(1f, 1.2f)] private float _hoverScale = 1.06f;

        private Button _button;
        private Image _image;
        private Sprite _normal;
        /// <summary>
        /// Rest scale captured in Awake; easing, Focus and OnDisable all return to it.
        /// </summary>
        private Vector3 _scale;

        /// <summary>
        /// Shared by all instances, so at most one button shows the focused look at a time.
        /// </summary>
        private static ButtonHoverFeedback _focused;
        private static bool _keyboardNavigation;

        /// <summary>
        /// Clears the shared state before any scene loads, so no button from an earlier run stays
        /// focused.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetFocus()
        {
            _focused = null;
            _keyboardNavigation = false;
        }

        private void Awake()
        {
            // Expects a Button on the same object; _image stays null when its target graphic is
            // not an Image, and sprite swaps are then skipped.
            _button = GetComponent<Button>();
            _image = _button.targetGraphic as Image;
            _scale = transform.localScale;
            _normal = ChurchUITheme.Sprite(ChurchSprite.ButtonNormal);
        }

        public void Configure()
        {
            // Configure can run before Awake, so it runs Awake itself when the button is not yet
            // cached.
            if (_button == null)
                Awake();

            _normal = ChurchUITheme.Sprite(ChurchSprite.ButtonNormal);
            if (_image != null)
            {
                // An override sprite would hide the assigned sprite, so it is cleared first.
                _image.overrideSprite = null;
                _image.sprite = _normal;
            }
        }

        private void Update()
        {
            // A button that turns non-interactable while focused gives up focus.
            if (_focused == this && (_button == null || _button.IsInteractable() == false)) Focus(null);
            bool focused = _button != null && _button.IsInteractable() && _focused == this;
            // Frame-rate independent easing: at 60 fps, 18 × 1/60 = 0.3 and 1 − e^−0.3 ≈ 0.26, so
            // about a quarter of the remaining gap closes each frame.
            float speed = 18f, t = 1f - Mathf.Exp(-speed * Time.unscaledDeltaTime);
            transform.localScale = Vector3.Lerp(transform.localScale, _scale * (focused ? _hoverScale : 1f), t);
            if (_image != null) _image.sprite = focused ? ChurchUITheme.Sprite(ChurchSprite.ButtonFocused) : _normal;
        }

        private static void Focus(ButtonHoverFeedback target)
        {
            // Refocusing the current holder does nothing; otherwise the old holder is restored at
            // once, without easing.
            if (_focused == target) return;
            if (_focused != null)
            {
                if (_focused._image != null) _focused._image.sprite = _focused._normal;
                _focused.transform.localScale = _focused._scale;
            }
            _focused = target;
        }

        public void OnPointerEnter(PointerEventData data)
        {
            // Pointer use ends keyboard mode, so the OnSelect raised by SetSelectedGameObject
            // below leaves focus to this handler.
            _keyboardNavigation = false;

            bool interactable = _button != null && _button.IsInteractable();
            Focus(interactable ? this : null);
            if (interactable == false) return;
            // Keeps the EventSystem selection on the hovered button, so later navigation starts
            // from it.
            EventSystem.current?.SetSelectedGameObject(gameObject);
            ChurchAudio.PlayCue(ChurchSound.UIHover);
        }

        public void OnPointerExit(PointerEventData data)
        {
            if (_focused == this) Focus(null);
        }

        public void OnSelect(BaseEventData data)
        {
            if (_keyboardNavigation) Focus(this);
        }

        public void OnDeselect(BaseEventData data)
        {
            if (_focused == this) Focus(null);
        }

        public void OnMove(AxisEventData data)
        {
            // Sets keyboard mode and focuses whatever is selected when the move arrives, or clears
            // focus if it has no ButtonHoverFeedback; OnSelect on a newly selected button then
            // takes focus because the flag is set.
            _keyboardNavigation = true;
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            Focus(selected != null ? selected.GetComponent<ButtonHoverFeedback>() : null);
        }

        /// <summary>
        /// Only the left mouse button plays the click cue.
        /// </summary>
        public void OnPointerClick(PointerEventData data) { if (data.button == PointerEventData.InputButton.Left) PlayClick(); }

        public void OnSubmit(BaseEventData data) => PlayClick();

        private void PlayClick()
        {
            if (_button != null && _button.IsInteractable()) ChurchAudio.PlayCue(ChurchSound.UIClick);
        }

        private void OnDisable()
        {
            if (_focused == this) Focus(null);
            // A zero scale means Awake has not run, and applying it would collapse the button.
            if (_scale != Vector3.zero) transform.localScale = _scale;
            if (_image != null && _normal != null) _image.sprite = _normal;
        }
    }
}
