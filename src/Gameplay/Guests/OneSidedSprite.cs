/*
 * Hides a sprite while the camera sees its back, so a flat guest shows from only one side. Each
 * late update compares the chosen facing with the direction to the camera and sets
 * forceRenderingOff. The value the flag had on enable is kept, so a sprite already hidden stays
 * hidden, and that value is restored on disable.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SpriteRenderer))]
    public class OneSidedSprite : MonoBehaviour
    {
        [SerializeField] private Camera _camera;
        [SerializeField] private bool _reverseSide;

        private SpriteRenderer _sprite;
        private bool _previousForceRenderingOff;
        private void Awake() => _sprite = GetComponent<SpriteRenderer>();

        private void OnEnable() => _previousForceRenderingOff = _sprite.forceRenderingOff;

        private void LateUpdate()
        {
            if (_camera == null)
                _camera = Camera.main;

            if (_camera == null)
                return;

            Vector3 side = -transform.forward;

            if (_reverseSide)
                side = -side;

            Vector3 toCamera = _camera.orthographic
                ? -_camera.transform.forward
                : _camera.transform.position - transform.position;

            // Example: if the facing is -forward and the camera stands straight behind the object,
            // the dot product is negative and the sprite is hidden. Exactly edge-on, the dot
            // product is 0 and the sprite is hidden too.
            bool visible = Vector3.Dot(side, toCamera) > 0f;
            _sprite.forceRenderingOff = _previousForceRenderingOff || !visible;
        }

        private void OnDisable()
        {
            if (_sprite != null)
                _sprite.forceRenderingOff = _previousForceRenderingOff;
        }
    }
}
