/*
 * Each LateUpdate reads the hero's horizontal speed, vertical velocity and grounded state and
 * passes them, with the death flag, to HeroView. While the character or its collider is disabled,
 * it reports zero speed and grounded. Nothing happens until Initialize supplies the hero and view.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    public sealed class HeroPresentation : MonoBehaviour
    {
        private Hero _hero;
        private HeroView _view;
        private CharacterController _body;

        public void Initialize(Hero hero, HeroView view)
        {
            _hero = hero ?? throw new System.ArgumentNullException(nameof(hero));
            _view = view != null ? view : throw new System.ArgumentNullException(nameof(view));
            _body = hero.Character.GetComponent<CharacterController>();
        }

        private void LateUpdate()
        {
            if (_hero == null || _hero.Character == null || _view == null || _body == null || Time.deltaTime <= 0f)
                return;

            bool active = _hero.Character.isActiveAndEnabled && _body.enabled;
            Vector3 velocity = active ? _body.velocity : Vector3.zero;
            float speed = new Vector2(velocity.x, velocity.z).magnitude;
            float vertical = active ? _hero.Character.CurrentVelocity.y : 0f;
            // Grounded requires the collider to be grounded and the hero not rising faster than
            // 0.1 units per second.
            bool grounded = !active || (_body.isGrounded && vertical <= 0.1f);

            _view.SetMotion(speed, grounded, vertical, _hero.LifeCycle.IsDead.Value, Time.deltaTime);
        }
    }
}
