/*
 * Single-method hook for setup work, run through Initialize.
 */
namespace _Project.Develop.Runtime.Infrastructure.DI
{
    public interface IInitializable
    {
        void Initialize();
    }
}
