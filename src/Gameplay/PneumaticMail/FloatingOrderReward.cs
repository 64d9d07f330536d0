using _Project.Develop.Runtime.UI;
using TMPro;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    /// <summary>
    /// A "+$N" label that rises from where money was earned, turns to the given camera (the main
    /// camera when that one is gone) and fades out, then removes itself.
    /// </summary>
    public sealed class FloatingOrderReward : MonoBehaviour
    {
        private const float Lifetime = 1.6f;
        private const float RiseSpeed = 0.35f;

        private Camera _camera;
        private TextMeshPro _label;
        private float _age;

        public void Initialize(Camera camera, int amount)
        {
            _camera = camera;
            _label = gameObject.AddComponent<TextMeshPro>();
            _label.font = ChurchUITheme.Current.BodyTMP;
            _label.text = $"+${amount}";
            _label.fontSize = 3f;
            _label.alignment = TextAlignmentOptions.Center;
            _label.color = new Color32(255, 214, 92, 255);
            _label.raycastTarget = false;
            _label.rectTransform.sizeDelta = new Vector2(1f, 0.4f);
            Face();
        }

        private void LateUpdate()
        {
            if (_label == null)
                return;
            _age += Time.deltaTime;
            transform.position += Vector3.up * (RiseSpeed * Time.deltaTime);
            Face();
            // Fully opaque for the first half, then fading linearly to nothing.
            Color color = _label.color;
            color.a = 1f - Mathf.Clamp01((_age - Lifetime * 0.5f) / (Lifetime * 0.5f));
            _label.color = color;
            if (_age >= Lifetime)
                Destroy(gameObject);
        }

        /// <summary>
        /// Text reads correctly when its forward points away from the viewer.
        /// </summary>
        private void Face()
        {
            Camera view = _camera != null && _camera.isActiveAndEnabled ? _camera : Camera.main;
            if (view != null)
                transform.rotation = Quaternion.LookRotation(transform.position - view.transform.position, view.transform.up);
        }
    }
}
