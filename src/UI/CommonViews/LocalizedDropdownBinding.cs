/*
 * Keeps a TMP dropdown's option labels translated. It stores the untranslated keys, rebuilds the
 * options from them through the localizer in area "UI" on every Changed event, and keeps the
 * selected index across each rebuild. SetOptions replaces the keys.
 */
using System.Collections.Generic;
using System.Linq;
using _Project.Develop.Runtime.Utilities.Foundation.Text;
using TMPro;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.CommonViews
{
    public sealed class LocalizedDropdownBinding : MonoBehaviour
    {
        private TMP_Dropdown _dropdown;
        private ITextLocalizer _localizer;
        private List<string> _sources;

        public void Initialize(TMP_Dropdown dropdown, ITextLocalizer localizer)
        {
            // Unsubscribing from the previous localizer lets Initialize run again without leaving
            // a second handler attached.
            if (_localizer != null)
                _localizer.Changed -= Refresh;

            // The dropdown's option texts are captured once, when it is first bound, as the
            // untranslated keys; every later refresh translates from these, never from what is shown.
            if (_dropdown != dropdown)
                _sources = dropdown.options.Select(option => option.text).ToList();

            _dropdown = dropdown;
            _localizer = localizer;
            localizer.Changed += Refresh;
            Refresh();
        }

        public void SetOptions(List<string> sources, int selected)
        {
            _sources = new List<string>(sources);
            _dropdown.SetValueWithoutNotify(selected);
            Refresh(selected);
        }

        private void Refresh() => Refresh(_dropdown.value);

        private void Refresh(int selected)
        {
            if (_dropdown == null)
                return;

            _dropdown.ClearOptions();
            // For example, keys [a, b] become two options showing Get("UI", a) and Get("UI", b),
            // in the same order.
            _dropdown.AddOptions(_sources.Select(source => _localizer.Get("UI", source)).ToList());
            // SetValueWithoutNotify restores the index without raising onValueChanged, so a
            // language change isn't reported as a user selection.
            _dropdown.SetValueWithoutNotify(selected);
            _dropdown.RefreshShownValue();
        }

        private void OnDestroy()
        {
            if (_localizer != null)
                _localizer.Changed -= Refresh;
        }
    }
}
