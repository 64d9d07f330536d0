using _Project.Develop.Runtime.Gameplay.Infrastructure;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Delivery

{

    /// <summary>
    /// One per GameObject.
    /// </summary>
    [DisallowMultipleComponent]

    public sealed class BoxImpactAudio : MonoBehaviour 
    {
        /// <summary>
        /// Slower touches, such as settling or being nudged, make no sound.
        /// </summary>
        private const float MinImpactSpeed = 0.5f;

        /// <summary>
        /// A box landing on another box sounds as stacking; on anything else, as hitting the floor.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            if (collision.relativeVelocity.magnitude < MinImpactSpeed) return;
            bool stacked = collision.rigidbody != null && collision.rigidbody.TryGetComponent(out BoxImpactAudio _);
            ChurchAudio.PlayCueAt(stacked ? ChurchSound.BoxStack : ChurchSound.BoxFloor, transform.position);
        }
    }

}
