using System.Collections.Generic;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Gameplay
{
    /// <summary>
    /// Highlights the renderers under this object while its bound source needs service. It writes
    /// its own property-block entries, so it does not fight with the look-at outline
    /// (InteractionOutlineTarget) on the same renderers.
    /// </summary>
    public class ServiceRequestOutline : MonoBehaviour
    {
        private const string HighlightColor = "_ServiceOutlineColor";
        private const string HighlightWidth = "_ServiceOutlineWidth";

        [SerializeField] private Color _color = new Color(1f, 0.55f, 0.15f, 1f);
        [SerializeField, Range(1f, 8f)] private float _width = 3f;

        private readonly List<Renderer> _highlighted = new List<Renderer>();
        private MaterialPropertyBlock _block;
        private IServiceRequestSource _source;
        private bool _shown;

        public void Bind(IServiceRequestSource source)
        {
            _source = source;
            Refresh();
        }

        private void LateUpdate() => Refresh();

        private void OnDisable() => SetShown(false);

        private void Refresh()
        {
            // A destroyed source (a Unity object compared to null) no longer asks for anything.
            var needsService = _source != null && !(_source is Object unityObject && unityObject == null)
                && _source.NeedsService;
            SetShown(needsService && isActiveAndEnabled);
        }

        private void SetShown(bool shown)
        {
            if (shown == _shown)
                return;
            _shown = shown;
            _block ??= new MaterialPropertyBlock();
            if (shown)
            {
                foreach (var renderer in GetComponentsInChildren<Renderer>())
                {
                    if (!(renderer is ParticleSystemRenderer))
                        _highlighted.Add(renderer);
                }
            }

            foreach (var renderer in _highlighted)
            {
                if (renderer == null)
                    continue;
                renderer.GetPropertyBlock(_block);
                _block.SetColor(HighlightColor, shown ? _color : Color.clear);
                _block.SetFloat(HighlightWidth, shown ? _width : 0f);
                renderer.SetPropertyBlock(_block);
            }

            if (!shown)
                _highlighted.Clear();
        }
    }
}
