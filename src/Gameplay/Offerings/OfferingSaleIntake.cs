/*
 * A trigger zone that offers every loose Carryable body entering or resting inside it to the
 * AfterHoursStation for sale. OnTriggerStay repeats the attempt on each physics step while the
 * body stays, and the result is discarded.
 */
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Offerings
{
    public sealed class OfferingSaleIntake : MonoBehaviour
    {
        public AfterHoursStation Station;

        private void OnTriggerEnter(Collider other)
        {
            Receive(other);
        }

        private void OnTriggerStay(Collider other)
        {
            Receive(other);
        }

        private void Receive(Collider other)
        {
            var body = other.attachedRigidbody;
            if (body == null || Station == null)
            {
                return;
            }
            // Items still being held are skipped.
            var carryable = body.GetComponent<Carryable>();
            if (carryable == null || carryable.IsCarried)
            {
                return;
            }
            Station.TrySellItem(body, null, out _);
        }
    }
}
