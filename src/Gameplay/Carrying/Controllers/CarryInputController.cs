/*
 * Turns interaction input into carrier actions: drop, throw toward what the crosshair points at,
 * and poke with a held DonationStick. Handlers are subscribed in OnEnable and removed in
 * OnDisable. UpdateLogic does nothing, so all work happens in the event handlers.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Offerings;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Interaction;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Carrying.Controllers
{
    public class CarryInputController : Controller
    {
        private readonly ICarrier _carrier;
        private readonly IInteractionInput _input;
        private readonly Transform _aim;

        public CarryInputController(ICarrier carrier, IInteractionInput input, Transform aim)
        {
            _carrier = carrier ?? throw new ArgumentNullException(nameof(carrier));
            _input = input ?? throw new ArgumentNullException(nameof(input));
            // This check uses Unity's equality, so a destroyed transform is also rejected.
            if (aim == null) throw new ArgumentNullException(nameof(aim));
            _aim = aim;
        }

        protected override void OnEnable()
        {
            _input.DropPressed += OnDrop;
            _input.ThrowPressed += OnThrow;
            _input.PickUpPressed += OnPoke;
        }

        protected override void OnDisable()
        {
            _input.DropPressed -= OnDrop;
            _input.ThrowPressed -= OnThrow;
            _input.PickUpPressed -= OnPoke;
        }

        protected override void UpdateLogic(float deltaTime) { }

        private void OnDrop() => _carrier.Drop();

        private void OnThrow()
        {
            // A throw with nothing held does nothing.
            if (_carrier.CarriedItem?.Body == null) return;

            // A camera on the aim transform or one of its children gives a ray through the centre
            // of the view. Without a camera, the ray runs straight along the aim's forward.
            Camera camera = _aim.GetComponent<Camera>();
            if (camera == null) camera = _aim.GetComponentInChildren<Camera>();
            Ray ray = camera != null
                ? camera.ViewportPointToRay(new Vector3(0.5f, 0.5f))
                : new Ray(_aim.position, _aim.forward);

            // If nothing is hit within 50 units, the target is the point 15 units along the ray.
            Vector3 aimPoint = ray.GetPoint(15f);
            float nearestDistance = float.MaxValue;
            Transform ownerTransform = (_carrier as IInteractor)?.BodyTransform;

            // RaycastAll returns hits in no set order, so the loop keeps the nearest one itself.
            // Trigger colliders are not returned. The held item and anything under the owner's
            // body are skipped so the throw does not aim at them.
            RaycastHit[] hits = Physics.RaycastAll(ray, 50f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            foreach (RaycastHit hit in hits)
            {
                if (hit.rigidbody == _carrier.CarriedItem.Body)
                    continue;

                if (ownerTransform != null && hit.transform.IsChildOf(ownerTransform))
                    continue;

                if (hit.distance >= nearestDistance)
                    continue;

                nearestDistance = hit.distance;
                aimPoint = hit.point;
            }

            _carrier.ThrowAt(aimPoint);
        }

        private void OnPoke()
        {
            Rigidbody held = _carrier.CarriedItem?.Body;
            // Only a held DonationStick reacts to the pick-up button here; with any other item the
            // press does nothing.
            if (held != null && held.TryGetComponent(out DonationStick stick))
                stick.Poke(_aim, (_carrier as IInteractor)?.BodyTransform);
        }
    }
}
