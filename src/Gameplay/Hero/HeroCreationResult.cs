/*
 * Pairs a created hero with its top-level controller and a death handler that stops control on
 * death. Dispose runs once and releases the handler, disables the controller and disposes the
 * hero, in that order. The factory also reads IsDisposed in the condition it registers with the
 * update service.
 */
using System;
using _Project.Develop.Runtime.Utilities.Controllers;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    public class HeroCreationResult
    {
        private readonly HeroDeathHandler _deathHandler;

        public Hero Hero { get; }
        public CompositeController Controller { get; }

        public bool IsDisposed { get; private set; }

        public HeroCreationResult(Hero hero, CompositeController controller)
        {
            Hero = hero ?? throw new ArgumentNullException(nameof(hero));
            Controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _deathHandler = new HeroDeathHandler(hero.Character, controller, hero.LifeCycle);
        }

        public void Dispose()
        {
            if (IsDisposed) 
                return;
            
            IsDisposed = true;
            _deathHandler.Dispose();
            Controller.Disable();
            Hero.Dispose();
        }
    }
}
