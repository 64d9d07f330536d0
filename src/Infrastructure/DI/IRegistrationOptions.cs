/*
 * Registration options with a single choice, NonLazy.
 */
namespace _Project.Develop.Runtime.Infrastructure.DI
{
    public interface IRegistrationOptions
    {
        void NonLazy();
    }
}
