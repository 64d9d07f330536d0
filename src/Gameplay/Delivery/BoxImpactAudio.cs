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
        /// When two boxes meet, only the upper one sounds, so one knock plays once.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            if (collision.relativeVelocity.magnitude < MinImpactSpeed) return;
            BoxImpactAudio other = collision.rigidbody != null ? collision.rigidbody.GetComponent<BoxImpactAudio>() : null;
            if (other != null && other.transform.position.y > transform.position.y) return;
            ChurchAudio.PlayCueAt(other != null ? ChurchSound.BoxStack : ChurchSound.BoxFloor, transform.position);
        }
    }

}
