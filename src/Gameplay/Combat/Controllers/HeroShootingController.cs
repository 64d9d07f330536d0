using System;
using _Project.Develop.Runtime.Gameplay.Combat.Contracts;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Combat;

namespace _Project.Develop.Runtime.Gameplay.Combat.Controllers
{
    /// <summary>
    /// Fires once per frame in which the combat input reports fire pressed.
    /// </summary>
    public class HeroShootingController : Controller
    {
        private readonly IShooter _shootable;
        private readonly ICombatInput _input;

        public HeroShootingController(IShooter shootable, ICombatInput input)
        {
            _shootable = shootable ?? throw new ArgumentNullException(nameof(shootable));
            _input = input ?? throw new ArgumentNullException(nameof(input));
        }
        
        protected override void UpdateLogic(float deltaTime)
        {
            if (_input.FirePressed)
                _shootable.TryShoot();
        }
    }
}
