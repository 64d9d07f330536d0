/*
 * Shows a guest through a front and a back sprite renderer. It picks the sprites and offsets from
 * the guest state: seated wins over carrying an offering, which wins over the default pair.
 * Initialize checks its input, scales both renderers from their first-seen scale and subscribes to
 * the state's Changed event while the component is enabled. OnEnable and OnDisable keep that
 * subscription in step with the component. SetAnimationFrame puts one frame on both renderers
 * until a null frame or the next state change restores the state sprites.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests.Views
{
    /// <summary>
    /// MonoBehaviour-представление гостя: передний и задний план.
    /// Состояние гостя напрямую выбирает обычный, сидячий или грузовой спрайт.
    /// </summary>
    [DisallowMultipleComponent]
    public class GuestView : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _frontRenderer;
        [SerializeField] private SpriteRenderer _backRenderer;

        private GuestState _state;
        private GuestSpritePair _defaultSprites;
        private GuestSpritePair _carryingSprites;
        private GuestSpritePair _seatedSprites;
        private bool _subscribed;
        private Vector3 _frontInitialScale;
        private Vector3 _backInitialScale;
        private Vector3 _frontInitialPosition;
        private Vector3 _backInitialPosition;

        public void Initialize(
            GuestState state,
            GuestSpritePair defaultSprites,
            GuestSpritePair carryingSprites,
            GuestSpritePair seatedSprites,
            float visualScale)
        {
            if (state == null)
                throw new ArgumentNullException(nameof(state));

            if (_frontRenderer == null || _backRenderer == null)
                throw new InvalidOperationException("В GuestView не назначены рендереры.");

            ValidatePair(defaultSprites, nameof(defaultSprites));
            ValidatePair(carryingSprites, nameof(carryingSprites));
            ValidatePair(seatedSprites, nameof(seatedSprites));

            if (visualScale <= 0f || float.IsNaN(visualScale) || float.IsInfinity(visualScale))
                throw new ArgumentOutOfRangeException(nameof(visualScale));

            // Scales and positions are captured only on the first Initialize, so a later call
            // scales from the original sizes instead of compounding. Refresh adds the sprite
            // offsets to these positions.
            if (_state == null)
            {
                _frontInitialScale = _frontRenderer.transform.localScale;
                _backInitialScale = _backRenderer.transform.localScale;
                _frontInitialPosition = _frontRenderer.transform.localPosition;
                _backInitialPosition = _backRenderer.transform.localPosition;
            }

            _frontRenderer.transform.localScale = _frontInitialScale * visualScale;
            _backRenderer.transform.localScale = _backInitialScale * visualScale;
            // Unsubscribes from the previous state before replacing it, so the old state's Changed
            // no longer calls Refresh.
            Unsubscribe();
            _state = state;
            _defaultSprites = defaultSprites;
            _carryingSprites = carryingSprites;
            _seatedSprites = seatedSprites;

            // On an inactive component, the subscription and the first Refresh wait for OnEnable.
            if (isActiveAndEnabled)
                Subscribe();
        }

        private void OnEnable()
        {
            if (_state != null)
                Subscribe();
        }

        private void OnDisable() => Unsubscribe();

        /// <summary>
        /// _subscribed prevents a second handler registration, while Refresh runs on every call to
        /// pick up the current state.
        /// </summary>
        private void Subscribe()
        {
            if (!_subscribed)
            {
                _state.Changed += Refresh;
                _subscribed = true;
            }

            Refresh();
        }

        private void Unsubscribe()
        {
            if (!_subscribed)
                return;

            _state.Changed -= Refresh;
            _subscribed = false;
        }

        /// <summary>
        /// A frame replaces both sprites but leaves the offsets unchanged.
        /// </summary>
        public void SetAnimationFrame(Sprite frame)
        {
            if (frame == null)
            {
                Refresh();
                return;
            }

            _frontRenderer.sprite = frame;
            _backRenderer.sprite = frame;
        }

        /// <summary>
        /// Example: a seated guest holding an offering still shows the seated pair.
        /// </summary>
        private void Refresh()
        {
            GuestSpritePair sprites = _state.IsSeated
                ? _seatedSprites
                : _state.HasOffering ? _carryingSprites : _defaultSprites;

            _frontRenderer.sprite = sprites.Front;
            _backRenderer.sprite = sprites.Back;
            _frontRenderer.transform.localPosition =
                _frontInitialPosition + sprites.FrontOffset;
            _backRenderer.transform.localPosition =
                _backInitialPosition + sprites.BackOffset;
        }

        /// <summary>
        /// Rejects a null pair or one whose IsComplete is false; the error message asks for both
        /// front and back sprites.
        /// </summary>
        private static void ValidatePair(GuestSpritePair sprites, string parameterName)
        {
            if (sprites == null || !sprites.IsComplete)
            {
                throw new ArgumentException(
                    "Нужны передний и задний спрайты.",
                    parameterName);
            }
        }
    }
}
