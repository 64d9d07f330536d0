/*
 * Drives a list of controllers each frame, pairing each with a predicate that says when to drop
 * it. Update first prunes every entry whose predicate returns true, disabling its controller, then
 * updates the rest. Dispose disables all remaining controllers and empties the list.
 */
using System;
using System.Collections.Generic;

namespace _Project.Develop.Runtime.Utilities.Controllers
{
    public class ControllersUpdateService : IDisposable
    {
        private List<ControllersToReason> _controllers = new List<ControllersToReason>();

        /// <summary>
        /// Adding does not enable the controller; its Update does nothing until Enable is called
        /// elsewhere.
        /// </summary>
        public void Add(Controller controller, Func<bool> removeReason)
        {
            _controllers.Add(new ControllersToReason(controller, removeReason));
        }

        public void Update(float deltaTime)
        {
            // Pruning runs before updating, so a controller whose reason became true is disabled
            // and not updated on that frame.
            _controllers.RemoveAll((item) =>
            {
                if (item.RemoveReason() == false)
                    return false;

                item.Controller.Disable();
                return true;
            });

            foreach (var item in _controllers)
            {
                item.Controller?.Update(deltaTime);
            }
        }

        public void Dispose()
        {
            foreach (var item in _controllers)
            {
                item.Controller.Disable();
            }

            _controllers.Clear();
        }
    }

    public class ControllersToReason
    {
        public ControllersToReason(Controller controller, Func<bool> removeReason)
        {
            Controller = controller;
            RemoveReason = removeReason;
        }

        public Controller Controller { get; }

        public Func<bool> RemoveReason { get; }
    }
}
