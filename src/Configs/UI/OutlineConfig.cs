/*
 * Width and color for the interaction outline, with width kept between 1 and 8.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.UI
{
    [CreateAssetMenu(fileName = "OutlineConfig", menuName = "Configs/UI/Interaction Outline")]
    public class OutlineConfig : ScriptableObject
    {
        [SerializeField, Range(1f, 8f)] private float _width = 2f;
        [SerializeField] private Color _color = new Color(1f, 0.85f, 0.35f, 1f);

        /// <summary>
        /// Clamps again on read, so a stored value outside 1–8 still yields a usable width.
        /// </summary>
        public float Width => Mathf.Clamp(_width, 1f, 8f);
        public Color Color => _color;
    }
}
