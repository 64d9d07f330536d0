/*
 * Groups several controllers behind one: enabling, disabling or updating the composite forwards
 * the call to each child in array order, and the base class lets these through only on a real
 * state change or while the composite is enabled.
 */
namespace _Project.Develop.Runtime.Utilities.Controllers
{
    public class CompositeController : Controller
    {
        private readonly Controller[] _controllers;

        public CompositeController(params Controller[] controllers)
        {
            _controllers = controllers;
        }

        protected override void OnEnable()
        {
            foreach (Controller controller in _controllers)
                controller.Enable();
        }

        protected override void OnDisable()
        {
            foreach (Controller controller in _controllers)
                controller.Disable();
        }

        protected override void UpdateLogic(float deltaTime)
        {
            foreach (Controller controller in _controllers)
                controller.Update(deltaTime);
        }
    }
}
