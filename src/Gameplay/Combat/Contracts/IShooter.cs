/*
 * Contract for a shooter whose shot attempt reports whether it succeeded.
 */
namespace _Project.Develop.Runtime.Gameplay.Combat.Contracts
{
    public interface IShooter
    {
        bool TryShoot();
    }
}
