/*
 * Main menu view that turns button clicks into plain events and can lock itself through a
 * CanvasGroup. In Awake, when a church save exists, it clones the play button into a Continue
 * button placed 100 units lower. Otherwise it moves the settings and exit buttons up by 100.
 * Listeners are added in OnEnable and removed in OnDisable.
 */
using System;
using _Project.Develop.Runtime.UI.Core;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.MainScene
{
    public class MainSceneScreenView : MonoBehaviour, IView
    {
        [SerializeField] private Button _playButton;
        /// <summary>
        /// Not serialized: it is created in Awake only when a save exists and is null otherwise.
        /// </summary>
        private Button _continueButton;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Button _exitButton;

        private CanvasGroup _canvasGroup;

        public event Action PlayClicked;
        public event Action ContinueClicked;
        public event Action SettingsClicked;
        public event Action ExitClicked;
        /// <summary>
        /// Focus starts on Continue when it exists, and on Play otherwise.
        /// </summary>
        public GameObject FirstSelected => _continueButton != null
            ? _continueButton.gameObject
            : _playButton.gameObject;
        public GameObject ExitSelected => _exitButton.gameObject;
        public GameObject SettingsSelected => _settingsButton.gameObject;

        public void SetInteractable(bool value)
        {
            // Turning off raycast blocking as well lets pointer clicks pass through the panel
            // while it is locked.
            _canvasGroup.interactable = value;
            _canvasGroup.blocksRaycasts = value;
        }

        private void Awake()
        {
            // Needs a CanvasGroup on the same object, because SetInteractable relies on it.
            _canvasGroup = GetComponent<CanvasGroup>();

            if (PlayerPrefs.HasKey(_Project.Develop.Runtime.Gameplay.Development.ChurchDevelopment.SaveKey))
            {
                _continueButton = Instantiate(_playButton, _playButton.transform.parent);
                _continueButton.name = "ContinueButton";
                // Clears runtime listeners on the clone; its own handler is attached in OnEnable,
                // which runs after Awake.
                _continueButton.onClick.RemoveAllListeners();
                _continueButton.transform.GetComponent<RectTransform>().anchoredPosition -= new Vector2(0, 100);

                // The clone copies the play button's labels, so each LocalizedLabel is disabled
                // and every TMP_Text child gets the fixed continue text.
                foreach (_Project.Develop.Runtime.UI.CommonViews.LocalizedLabel label in _continueButton.GetComponentsInChildren<_Project.Develop.Runtime.UI.CommonViews.LocalizedLabel>())
                    label.enabled = false;
                foreach (TMPro.TMP_Text text in _continueButton.GetComponentsInChildren<TMPro.TMP_Text>())
                    text.text = "Продолжить";

                ChurchUITheme.Button(_continueButton, false);
            }
            else
            {
                // Shifts these buttons up by the 100 units the continue button would otherwise
                // take below Play.
                _settingsButton.transform.GetComponent<RectTransform>().anchoredPosition += Vector2.up * 100;
                _exitButton.transform.GetComponent<RectTransform>().anchoredPosition += Vector2.up * 100;
            }
        }

        private void OnEnable()
        {
            _playButton.onClick.AddListener(OnPlayClicked);
            if (_continueButton != null)
                _continueButton.onClick.AddListener(OnContinueClicked);
            _settingsButton.onClick.AddListener(OnSettingsClicked);
            _exitButton.onClick.AddListener(OnExitClicked);
        }

        private void OnDisable()
        {
            _playButton.onClick.RemoveListener(OnPlayClicked);
            if (_continueButton != null)
                _continueButton.onClick.RemoveListener(OnContinueClicked);
            _settingsButton.onClick.RemoveListener(OnSettingsClicked);
            _exitButton.onClick.RemoveListener(OnExitClicked);
        }

        private void OnPlayClicked()
        {
            PlayClicked?.Invoke();
        }

        private void OnContinueClicked()
        {
            ContinueClicked?.Invoke();
        }

        private void OnSettingsClicked()
        {
            SettingsClicked?.Invoke();
        }

        private void OnExitClicked()
        {
            ExitClicked?.Invoke();
        }
    }
}
