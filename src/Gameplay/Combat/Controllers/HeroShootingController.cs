/*
 * Fires the shooter on every logic update in which fire input reads pressed, ignoring the TryShoot
 * result. Any rate limit lies with the shooter. Null arguments throw at construction.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Combat.Contracts;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Combat;

namespace _Project.Develop.Runtime.Gameplay.Combat.Controllers
{
    public class HeroShootingController : Controller
    {
        private readonly IShooter _shooter;
        private readonly ICombatInput _input;

        public HeroShootingController(IShooter shooter, ICombatInput input)
        {
            _shooter = shooter ?? throw new ArgumentNullException(nameof(shooter));
            _input = input ?? throw new ArgumentNullException(nameof(input));
        }
        
        protected override void UpdateLogic(float deltaTime)
        {
            if (_input.FirePressed)
                _shooter.TryShoot();
        }
    }
}
