/*
 * Stops player control when the hero dies by disabling the controller and zeroing the character's
 * move direction. This happens at construction if the hero is already dead, whenever the death
 * flag turns true, and on Dispose.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Gameplay.Features.LifeCycle;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    public class HeroDeathHandler : IDisposable
    {
        private readonly Character _character;
        private readonly CompositeController _controller;
        private readonly IDisposable _subscription;
        private bool _disposed;

        public HeroDeathHandler(Character character, CompositeController controller, LifeCycle lifeCycle)
        {
            _character = character;
            _controller = controller;
            _subscription = lifeCycle.IsDead.Subscribe(OnDeathChanged);

            // Covers a hero already dead at construction without depending on what Subscribe
            // reports.
            if (lifeCycle.IsDead.Value)
                StopControl();
        }

        private void OnDeathChanged(bool oldValue, bool isDead)
        {
            // After Dispose, death changes are ignored.
            if (!_disposed && isDead)
                StopControl();
        }

        private void StopControl()
        {
            _controller.Disable();
            
            // A destroyed character compares equal to null and is skipped, so this also works
            // during teardown.
            if (_character != null)
                _character.SetMoveDirection(UnityEngine.Vector3.zero);
        }

        public void Dispose()
        {
            if (_disposed) 
                return;
            
            _disposed = true;
            _subscription.Dispose();
            StopControl();
        }
    }
}
