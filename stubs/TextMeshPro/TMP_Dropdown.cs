// Stand-in for TextMesh Pro (dropdown): TMP_Dropdown options, value and caption, and its option list.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    // A click or Submit opens the option list: a child "Dropdown List" with one toggle item per option, labelled with
    // its text (no template, nothing drawn). Choosing an item sets the value and closes the list.
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        private GameObject m_Dropdown;

        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options; set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        // Clamped to the options; onValueChanged is raised when it changes.
        public int value { get => m_Value; set => Set(value, true); }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        /// <summary>
        /// With no options the value becomes 0, and onValueChanged fires if it was not 0 before;
        /// TMP's dropdown instead leaves the value alone when the option list is empty.
        /// </summary>
        private void Set(int input, bool sendCallback)
        {
            int v = m_Options.Count == 0 ? 0 : Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (v == m_Value) return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            var option = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (m_CaptionText != null) m_CaptionText.text = option?.text ?? "";
        }

        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Show(); }
        public virtual void OnSubmit(BaseEventData eventData) => Show();

        // Items navigate up and down among themselves; the current option's item is selected.
        public void Show()
        {
            // No blocker is made, so a click outside does not close the list, unlike TMP, which
            // lays a full-screen blocker over the canvas that hides the list when clicked.
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
            m_Dropdown = new GameObject("Dropdown List");
            m_Dropdown.transform.SetParent(transform, false);
            var items = new List<Toggle>();
            for (int i = 0; i < m_Options.Count; i++)
            {
                var item = new GameObject($"Item {i}: {m_Options[i].text}");
                item.transform.SetParent(m_Dropdown.transform, false);
                var label = new GameObject("Item Label");
                label.transform.SetParent(item.transform, false);
                label.AddComponent<TextMeshProUGUI>().text = m_Options[i].text;
                var toggle = item.AddComponent<Toggle>();
                toggle.SetIsOnWithoutNotify(i == m_Value);
                int index = i;
                toggle.onValueChanged.AddListener(_ => OnSelectItem(index));
                items.Add(toggle);
            }
            for (int i = 0; i < items.Count; i++)
                items[i].navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = i > 0 ? items[i - 1] : null,
                    selectOnDown = i + 1 < items.Count ? items[i + 1] : null,
                };
            if (m_Value < items.Count) items[m_Value].Select();
        }

        public void Hide()
        {
            if (m_Dropdown == null) return;
            // The list goes at once, with no fade, whereas TMP fades it out and destroys it only
            // after alphaFadeSpeed.
            Destroy(m_Dropdown);
            m_Dropdown = null;
            Select();
        }

        private void OnSelectItem(int index)
        {
            value = index;
            Hide();
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var text in options) m_Options.Add(new OptionData(text)); RefreshShownValue(); }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
