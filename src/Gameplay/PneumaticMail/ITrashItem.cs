/*
 * Discardable object with a flag saying whether discard is allowed.
 */
namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    public interface ITrashItem
    {
        bool CanDiscard { get; }
        void Discard();
    }
}
