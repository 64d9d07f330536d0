using _Project.Develop.Runtime.Utilities.Foundation.Text;
using TMPro;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.CommonViews
{
    public sealed class LocalizedTextBinding : MonoBehaviour
    {
        private TMP_Text _text;
        private ITextLocalizer _localizer;
        private string _source;
        private string _area;
        private string _prefix = "";

        public void Initialize(TMP_Text text, ITextLocalizer localizer)
        {
            // Unsubscribes from any earlier localizer so repeated Initialize calls leave one
            // handler.
            Release();
            // Whatever text the label holds when first bound becomes the lookup key in area "UI";
            // binding the same label again keeps its key, since the label now shows a translation.
            if (_text != text)
            {
                _source = text.text;
                _area = "UI";
            }

            _text = text;
            _localizer = localizer;
            localizer.Changed += Refresh;
            Refresh();
        }

        public void SetSource(string source, string area)
        {
            _source = source;
            _area = area;
            Refresh();
        }

        public void SetPrefix(string prefix)
        {
            _prefix = prefix;
            Refresh();
        }

        private void Refresh()
        {
            if (_text != null)
                _text.text = _prefix + _localizer.Get(_area, _source);
        }

        private void Release()
        {
            if (_localizer != null)
                _localizer.Changed -= Refresh;
        }

        private void OnDestroy() => Release();
    }
}
