using System.Collections.Generic;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Gameplay
{
    /// <summary>
    /// Outlines the renderers under this object while shown: the outline colour and width go into
    /// each renderer's property block, next to whatever else the block holds (tints stay).
    /// </summary>
    public class InteractionOutlineTarget : MonoBehaviour
    {
        private const string OutlineColor = "_OutlineColor";
        private const string OutlineWidth = "_OutlineWidth";

        private readonly List<Renderer> _outlined = new List<Renderer>();
        private MaterialPropertyBlock _block;

        public void Show(Color color, float width)
        {
            Hide();
            _block ??= new MaterialPropertyBlock();
            foreach (var renderer in GetComponentsInChildren<Renderer>())
            {
                // Particles (candle flames, smoke) get no outline.
                if (renderer is ParticleSystemRenderer)
                    continue;
                renderer.GetPropertyBlock(_block);
                _block.SetColor(OutlineColor, color);
                _block.SetFloat(OutlineWidth, width);
                renderer.SetPropertyBlock(_block);
                _outlined.Add(renderer);
            }
        }

        public void Hide()
        {
            // Only the renderers outlined by Show are reset; a zero width is "no outline".
            foreach (var renderer in _outlined)
            {
                if (renderer == null)
                    continue;
                renderer.GetPropertyBlock(_block);
                _block.SetColor(OutlineColor, Color.clear);
                _block.SetFloat(OutlineWidth, 0f);
                renderer.SetPropertyBlock(_block);
            }
            _outlined.Clear();
        }

        private void OnDisable() => Hide();
    }
}
