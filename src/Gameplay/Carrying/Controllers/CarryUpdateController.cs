/*
 * Turns the item carrier's simulation on when this controller is enabled and off when it is
 * disabled; its per-frame update does nothing.
 */
using System;
using _Project.Develop.Runtime.Utilities.Controllers;

namespace _Project.Develop.Runtime.Gameplay.Carrying.Controllers
{
    public class CarryUpdateController : Controller
    {
        private readonly ItemCarrier _carrier;

        public CarryUpdateController(ItemCarrier carrier)
        {
            // A null carrier fails here at construction rather than later, at enable time.
            _carrier = carrier ?? throw new ArgumentNullException(nameof(carrier));
        }

        protected override void OnEnable()
        {
            _carrier.SetSimulationEnabled(true);
        }

        protected override void OnDisable()
        {
            _carrier.SetSimulationEnabled(false);
        }

        protected override void UpdateLogic(float deltaTime)
        {
        }
    }
}
