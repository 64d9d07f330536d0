/*
 * Switches settings tabs and builds explicit keyboard and gamepad navigation for the shown tab.
 * Enabling hooks a click handler on every tab button and shows the first tab. Disabling unhooks
 * them and forgets the current tab, so each enable starts on tab 0 again. ShowTab activates one
 * panel, restyles the buttons, rebuilds navigation and raises TabChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Settings
{
    public class SettingsTabsView : MonoBehaviour
    {
        [SerializeField] private Tab[] _tabs;
        [SerializeField] private Selectable[] _footerControls;
        /// <summary>
        /// -1 means no tab is shown, and RefreshNavigation does nothing in that state.
        /// </summary>
        private int _currentIndex = -1;
        /// <summary>
        /// Keeps each delegate so OnDisable can remove the exact instance it added.
        /// </summary>
        private UnityAction[] _handlers;

        public int CurrentIndex => _currentIndex;
        public event Action<int> TabChanged;

        private void OnEnable()
        {
            _handlers = new UnityAction[_tabs.Length];
            for (int i = 0; i < _tabs.Length; i++)
            {
                // Copied so each lambda captures its own index rather than the shared loop
                // variable.
                int index = i;
                _handlers[i] = () => ShowTab(index);
                _tabs[i].Button.onClick.AddListener(_handlers[i]);
            }
            if (_tabs.Length > 0) ShowTab(0);
        }

        private void OnDisable()
        {
            for (int i = 0; i < _tabs.Length; i++) _tabs[i].Button.onClick.RemoveListener(_handlers[i]);
            _currentIndex = -1;
        }

        public void ShowTab(int index)
        {
            if (index < 0 || index >= _tabs.Length) throw new ArgumentOutOfRangeException(nameof(index));
            // Clicking the tab already shown changes nothing and raises no event.
            if (_currentIndex == index) return;
            for (int i = 0; i < _tabs.Length; i++)
            {
                _tabs[i].Panel.SetActive(i == index);
                ChurchUITheme.Button(_tabs[i].Button, i == index);
            }
            _currentIndex = index;
            RefreshNavigation();
            TabChanged?.Invoke(index);
        }

        /// <summary>
        /// Tab buttons wrap up and down and go right to the first usable control. Controls chain
        /// downward and end at the first footer control. Footer controls link left and right and go
        /// up to the last control. With 3 tabs, tab 0 goes up to tab 2 and tab 2 goes down to tab
        /// 0. Empty lists fall back to the tab button.
        /// </summary>
        public void RefreshNavigation()
        {
            if (_currentIndex < 0) return;
            Tab tab = _tabs[_currentIndex];
            List<Selectable> controls = GetAvailable(tab.Controls), footer = GetAvailable(_footerControls);
            Selectable afterControls = footer.Count > 0 ? footer[0] : tab.Button;
            Selectable firstControl = controls.Count > 0 ? controls[0] : afterControls;
            Selectable lastControl = controls.Count > 0 ? controls[controls.Count - 1] : tab.Button;

            for (int i = 0; i < _tabs.Length; i++)
            {
                Navigation n = _tabs[i].Button.navigation;
                n.mode = Navigation.Mode.Explicit;
                n.selectOnLeft = null;
                n.selectOnRight = firstControl;
                n.selectOnUp = _tabs[(i + _tabs.Length - 1) % _tabs.Length].Button;
                n.selectOnDown = _tabs[(i + 1) % _tabs.Length].Button;
                _tabs[i].Button.navigation = n;
            }
            for (int i = 0; i < controls.Count; i++)
            {
                Navigation n = controls[i].navigation;
                n.mode = Navigation.Mode.Explicit;
                n.selectOnUp = i > 0 ? controls[i - 1] : tab.Button;
                n.selectOnDown = i < controls.Count - 1 ? controls[i + 1] : afterControls;
                n.selectOnLeft = tab.Button;
                controls[i].navigation = n;
            }
            for (int i = 0; i < footer.Count; i++)
            {
                Navigation n = footer[i].navigation;
                n.mode = Navigation.Mode.Explicit;
                n.selectOnUp = lastControl;
                n.selectOnDown = null;
                n.selectOnLeft = i > 0 ? footer[i - 1] : null;
                n.selectOnRight = i < footer.Count - 1 ? footer[i + 1] : null;
                footer[i].navigation = n;
            }
        }

        /// <summary>
        /// Keeps entries that exist, are active and enabled, and are interactable; a null array
        /// yields an empty list.
        /// </summary>
        private static List<Selectable> GetAvailable(Selectable[] items)
        {
            List<Selectable> result = new List<Selectable>();
            if (items == null) return result;
            foreach (Selectable item in items)
                if (item != null && item.isActiveAndEnabled && item.IsInteractable()) result.Add(item);
            return result;
        }

        [Serializable]
        private class Tab
        {
            public Button Button;
            public GameObject Panel;
            public Selectable[] Controls;
        }
    }
}
