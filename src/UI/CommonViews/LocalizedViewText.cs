/*
 * Extension helpers for localized TMP text. SetSource routes a new key through the label's
 * binding, or writes it as plain text if there is none. Bind walks a hierarchy, inactive objects
 * included, and attaches or reuses a binding on each text and dropdown.
 */
using _Project.Develop.Runtime.Utilities.Foundation.Text;
using TMPro;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.CommonViews
{
    public static class LocalizedViewText
    {
        public static void SetSource(this TMP_Text text, string source, string area = "UI")
        {
            LocalizedTextBinding binding = text.GetComponent<LocalizedTextBinding>();

            if (binding != null)
                binding.SetSource(source, area);
            else
                text.text = source;
        }

        public static void Bind(GameObject root, ITextLocalizer localizer)
        {
            foreach (TMP_Text text in root.GetComponentsInChildren<TMP_Text>(true))
            {
                // Texts inside a dropdown are skipped because the dropdown binding rebuilds them
                // from its own keys.
                if (text.GetComponentInParent<TMP_Dropdown>() != null)
                    continue;

                LocalizedTextBinding binding = text.GetComponent<LocalizedTextBinding>()
                    ?? text.gameObject.AddComponent<LocalizedTextBinding>();
                binding.Initialize(text, localizer);
            }

            foreach (TMP_Dropdown dropdown in root.GetComponentsInChildren<TMP_Dropdown>(true))
            {
                LocalizedDropdownBinding binding = dropdown.GetComponent<LocalizedDropdownBinding>()
                    ?? dropdown.gameObject.AddComponent<LocalizedDropdownBinding>();
                binding.Initialize(dropdown, localizer);
            }
        }
    }
}
