/*
 * Drives Yarn dialogue with the E key and splits long lines into text pages. Initialize disables
 * the runner's own advancer components and gives every line presenter panel a fixed bottom-centre
 * layout, a fixed font and paged overflow. It also hides the panel's buttons and adds key hints.
 * While a dialogue runs, LateUpdate finds the visible presenter and returns to page 1 whenever its
 * text changes. A tap of E calls Advance, and a long hold skips through YarnDialogueService.
 * Nothing happens until Initialize has set the runner.
 */
using System.Linq;
using _Project.Develop.Runtime.UI;
using _Project.Develop.Runtime.UI.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Yarn.Unity;

namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    public sealed class PagedDialogueControls : MonoBehaviour
    {
        private DialogueRunner _runner;
        private LinePresenter[] _lines;
        private string _text;
        private TMP_Text _activeLabel;
        private float _heldTime;
        private YarnDialogueService _service;
        private bool _skipping;
        private bool _armed;

        public void Initialize(DialogueRunner runner)
        {
            _runner = runner;
            // YarnDialogueService is looked up on this object; the hold-to-skip path calls it.
            _service = GetComponent<YarnDialogueService>();
            _lines = runner.DialoguePresenters.OfType<LinePresenter>().ToArray();

            foreach (var behaviour in runner.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Types are matched by name as well, and inactive children are included, so only
                // this class advances lines.
                if (behaviour is LineAdvancer || behaviour.GetType().FullName.Contains("LineAdvancerInput"))
                    behaviour.enabled = false;
            }

            foreach (var presenter in _lines)
            {
                if (presenter.canvasGroup == null || presenter.lineText == null)
                    continue;

                var panelRect = presenter.canvasGroup.transform as RectTransform;

                // Fitters and layout groups are turned off so they cannot resize the fixed rects
                // set below.
                foreach (var fitter in panelRect.GetComponentsInChildren<ContentSizeFitter>(true))
                    fitter.enabled = false;

                foreach (var group in panelRect.GetComponentsInChildren<LayoutGroup>(true))
                    group.enabled = false;

                // The panel is anchored at the bottom centre, 30 units up, and is 1380 by 248.
                panelRect.pivot = panelRect.anchorMin = panelRect.anchorMax = new Vector2(.5f, 0f);
                panelRect.anchoredPosition = new Vector2(0f, 30f);
                panelRect.sizeDelta = new Vector2(1380f, 248f);

                var label = presenter.lineText;
                label.font = ChurchUITheme.Readable;
                label.fontSize = 27f;
                label.enableAutoSizing = false;
                // Page overflow keeps the font size fixed and moves extra text to further pages,
                // which Advance steps through.
                label.overflowMode = TextOverflowModes.Page;
                label.rectTransform.SetParent(panelRect, false);
                label.rectTransform.anchorMin = Vector2.zero;
                label.rectTransform.anchorMax = Vector2.one;
                label.rectTransform.offsetMin = new Vector2(38f, 98f);
                label.rectTransform.offsetMax = new Vector2(-38f, -58f);

                if (presenter.characterNameText != null)
                {
                    var name = presenter.characterNameText;
                    name.rectTransform.SetParent(panelRect, false);
                    name.rectTransform.pivot = name.rectTransform.anchorMin = name.rectTransform.anchorMax = new Vector2(0f, 1f);
                    name.rectTransform.anchoredPosition = new Vector2(38f, -22f);
                    name.rectTransform.sizeDelta = new Vector2(900f, 40f);
                    name.font = ChurchUITheme.Current.HeadingTMP;
                    name.fontSize = 26f;
                    name.color = new Color32(255, 211, 60, 255);
                }

                // Buttons are hidden because E is the only way to advance.
                foreach (var button in panelRect.GetComponentsInChildren<Button>(true))
                    button.gameObject.SetActive(false);

                var hints = InputHintView.Create(panelRect, 8f);
                hints.Show(("E", "Дальше"), ("E", "(зажать) — пропустить"));
            }
        }

        private void LateUpdate()
        {
            // Clearing everything here means the next dialogue starts unarmed, with no stale label
            // or text.
            if (_runner == null || !_runner.IsDialogueRunning)
            {
                _heldTime = 0f;
                _skipping = false;
                _armed = false;
                _activeLabel = null;
                _text = null;
                return;
            }

            var keyboard = Keyboard.current;

            if (keyboard == null)
                return;

            // E must be released once before it counts, so the press that opened the dialogue does
            // not also advance or skip it. Releasing it also ends a skip: a call may start its next
            // dialogue on the frame after the skip, with no frame between them to reset it.
            if (!keyboard.eKey.isPressed)
            {
                _armed = true;
                _heldTime = 0f;
                _skipping = false;
            }

            if (_armed && keyboard.eKey.isPressed)
            {
                // Unscaled time keeps the hold working when the time scale is zero.
                _heldTime += Time.unscaledDeltaTime;

                // Holding E for 0.65 s skips once. _skipping blocks taps until E is released or the
                // dialogue ends.
                if (_heldTime >= .65f && !_skipping)
                {
                    _skipping = true;
                    _service.SkipToEnd();
                    return;
                }
            }

            // Only a presenter that is almost fully faded in counts, so a panel that is still
            // fading is ignored.
            var presenter = _lines.FirstOrDefault(p => p != null && p.canvasGroup != null && p.canvasGroup.alpha > .95f && p.lineText != null && p.lineText.gameObject.activeInHierarchy);

            if (presenter == null)
                return;

            var label = presenter.lineText;

            // A new label or new text goes back to page 1. The mesh is rebuilt so the page data in
            // textInfo matches the text.
            if (_activeLabel != label || _text != label.text)
            {
                _activeLabel = label;
                _text = label.text;
                label.pageToDisplay = 1;
                label.ForceMeshUpdate();
            }

            // Taps are ignored until E has been released once, and while a skip is held.
            if (!_armed || _skipping)
                return;

            if (keyboard.eKey.wasPressedThisFrame)
                Advance(label);
        }

        private void Advance(TMP_Text label)
        {
            label.ForceMeshUpdate();
            // A page count of 0 is treated as 1, and the current page is clamped into range.
            int pages = Mathf.Max(1, label.textInfo.pageCount);
            int page = Mathf.Clamp(label.pageToDisplay, 1, pages);

            // If the typewriter has not yet revealed the current page's last character, the tap
            // only hurries the line. For example, when page 1 ends at character 120 and 80 are
            // visible, the line is hurried.
            if (label.textInfo.characterCount > 0 && label.maxVisibleCharacters <= label.textInfo.pageInfo[page - 1].lastCharacterIndex)
            {
                _runner.RequestHurryUpLine();
                return;
            }

            // When the page is fully shown and more pages follow, the next page is shown.
            if (page < pages)
            {
                label.pageToDisplay = page + 1;
                return;
            }

            // Only after the last page is fully shown does the runner move to the next line.
            _runner.RequestNextLine();
        }
    }
}
