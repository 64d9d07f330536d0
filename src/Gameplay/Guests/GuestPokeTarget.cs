/*
 * Makes a guest hittable by the donation stick. Initialize stores the controller and adds a child
 * trigger capsule that copies the CharacterController's center, height and radius. Hits are
 * forwarded to the guest's sprite animator when one exists among its children.
 */
using _Project.Develop.Runtime.Gameplay.Guests.Controllers;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests
{
    public sealed class GuestPokeTarget : MonoBehaviour
    {
        private GuestSpriteAnimator _animator;
        public AIGuestController Controller { get; private set; }

        public void Initialize(AIGuestController controller)
        {
            Controller = controller;
            _animator = GetComponentInChildren<GuestSpriteAnimator>();
            CharacterController bodyCollider = GetComponent<CharacterController>();
            GameObject targetObject = new("Donation stick target");
            // Parented without keeping world position, so the copied collider values line up in
            // the body's local space.
            targetObject.transform.SetParent(transform, false);
            CapsuleCollider target = targetObject.AddComponent<CapsuleCollider>();
            target.isTrigger = true;
            target.center = bodyCollider.center;
            target.height = bodyCollider.height;
            target.radius = bodyCollider.radius;
        }

        /// <summary>
        /// Does nothing if no GuestSpriteAnimator was found under the guest.
        /// </summary>
        public void PlayHitReaction() => _animator?.PlayHitReaction();
    }
}
