/*
 * Drives either shift start or the guest entrance on the assigned day-cycle controller, depending
 * on _button. A press calls the matching Try method, dips the cap briefly and plays an accept or
 * reject sound. It then returns success or the controller's reason for rejecting. While the
 * component is enabled, the indicator tint follows the controller's phase and door events. A
 * world-space caption is built in Awake with its own material copy, which OnDestroy releases.
 */
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.PneumaticMail;
using TMPro;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    public sealed class DayControlButton : PneumaticInteractable
    {
        public enum ButtonType
        {
            StartShift,
            Entrance
        }

        [SerializeField]
        private DayCycleController _dayCycle;
        [SerializeField]
        private ButtonType _button;
        [SerializeField]
        private Renderer _indicator;
        [SerializeField]
        private Transform _cap;

        /// <summary>
        /// Rest position captured in Awake; LateUpdate eases the cap back toward it.
        /// </summary>
        private Vector3 _capRest;
        /// <summary>
        /// Time until which the cap is held down, set 0.12 s ahead on each press.
        /// </summary>
        private float _pressUntil;
        private MaterialPropertyBlock _tint;
        private GameObject _caption;
        private Material _captionMaterial;

        /// <summary>
        /// For the entrance button the prompt depends on AreDoorsOpen: it offers to close the
        /// entrance while the doors are open, and to open it while they are shut.
        /// </summary>
        public override string InteractionText =>
            _button == ButtonType.StartShift
                ? "Начать рабочий день"
                : (_dayCycle != null && _dayCycle.AreDoorsOpen ? "Закрыть вход для гостей" : "Открыть вход для гостей");

        private void Awake()
        {
            // PropertyBlock не изменяет общий материал индикатора.
            _tint = new MaterialPropertyBlock();
            if (_cap != null) _capRest = _cap.localPosition;

            GameObject caption = new GameObject("Button caption", typeof(TextMeshPro));
            _caption = caption;
            // The StartShift caption starts hidden, and LateUpdate keeps it hidden every frame.
            if (_button == ButtonType.StartShift) caption.SetActive(false);
            caption.transform.SetParent(transform, false);
            caption.transform.localPosition = new Vector3(-0.1f, -0.18f, 0f);
            caption.transform.localRotation = Quaternion.Euler(0f, -90f, 0f);
            TextMeshPro label = caption.GetComponent<TextMeshPro>();
            label.font = UI.ChurchUITheme.Current.BodyTMP;
            // A per-button copy of the font material, so changing its depth test leaves other text
            // using the same font untouched.
            _captionMaterial = new Material(label.font.material);
            // With LessEqual depth testing, geometry in front of the label hides it instead of the
            // label drawing over everything.
            _captionMaterial.SetFloat("_ZTestMode", (float)UnityEngine.Rendering.CompareFunction.LessEqual);
            label.fontSharedMaterial = _captionMaterial;
            label.text = _button == ButtonType.StartShift ? "СМЕНА" : "ДВЕРИ";
            label.alignment = TextAlignmentOptions.Center;
            label.fontSize = 2.5f;
            label.rectTransform.sizeDelta = new Vector2(0.5f, 0.12f);
            Refresh();
        }

        private void LateUpdate()
        {
            if (_cap != null)
            {
                // The factor 1 − e^(−35·dt) makes the easing independent of frame rate: at 60 fps
                // it closes about 0.44 of the remaining gap per frame. While pressed, the target
                // is 0.018 units below rest.
                _cap.localPosition = Vector3.Lerp(
                    _cap.localPosition,
                    _capRest + (Time.time < _pressUntil ? Vector3.down * 0.018f : Vector3.zero),
                    1f - Mathf.Exp(-35f * Time.deltaTime));
            }

            Camera view = Camera.main;
            // The 9 is a squared distance, so the entrance caption appears only within 3 units of
            // the main camera.
            _caption.SetActive(_button != ButtonType.StartShift && view != null &&
                               (view.transform.position - transform.position).sqrMagnitude < 9f);
        }

        private void OnDestroy()
        {
            if (_captionMaterial != null) Destroy(_captionMaterial);
        }

        private void OnEnable()
        {
            // Without a controller the button never subscribes, and Perform reports it as
            // unavailable.
            if (_dayCycle == null) return;
            _dayCycle.PhaseChanged += OnPhaseChanged;
            _dayCycle.DoorsChanged += OnDoorsChanged;
            Refresh();
        }

        private void OnDisable()
        {
            // Mirrors OnEnable, so a disabled button leaves no handlers on the controller.
            if (_dayCycle == null) return;
            _dayCycle.PhaseChanged -= OnPhaseChanged;
            _dayCycle.DoorsChanged -= OnDoorsChanged;
        }

        public override InteractionResult Perform(Hero.Hero hero)
        {
            if (_dayCycle == null)
            {
                return InteractionResult.Unavailable("Контроллер дня не назначен.");
            }

            string reason;
            bool done = _button == ButtonType.StartShift
                ? _dayCycle.TryStartShift(out reason)
                : _dayCycle.TryUseEntrance(out reason);
            // The cap dips on every press, whether it succeeds or is rejected.
            _pressUntil = Time.time + 0.12f;
            ChurchAudio.PlayCueAt(
                done ? ChurchSound.ButtonRoom : ChurchSound.ButtonReject,
                transform.position);
            return done ? InteractionResult.Success() : InteractionResult.Rejected(reason);
        }

        private void OnPhaseChanged(DayPhase phase) => Refresh();
        private void OnDoorsChanged(bool open) => Refresh();

        private void Refresh()
        {
            if (_dayCycle == null || _indicator == null || _tint == null)
            {
                return;
            }

            // Green means running or open, red means neither.
            bool isActive = _button == ButtonType.StartShift ? _dayCycle.IsShiftRunning : _dayCycle.AreDoorsOpen;
            Color color = isActive ? new Color(0.2f, 0.95f, 0.3f) : new Color(0.85f, 0.15f, 0.1f);
            // PropertyBlock не затрагивает .material и не создаёт runtime-копию.
            _indicator.GetPropertyBlock(_tint);
            // Both names are set so the tint applies whether the indicator's shader uses
            // _BaseColor or _Color.
            _tint.SetColor("_BaseColor", color);
            _tint.SetColor("_Color", color);
            _indicator.SetPropertyBlock(_tint);
        }
    }
}
