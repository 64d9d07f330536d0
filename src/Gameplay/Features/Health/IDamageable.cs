/*
 * Contract for anything that accepts a float amount of damage.
 */
namespace _Project.Develop.Runtime.Gameplay.Features.Health
{
    public interface IDamageable
    {
        void TakeDamage(float damage);
    }
}
