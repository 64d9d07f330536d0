/*
 * Combat input that exposes whether fire is pressed.
 */
namespace _Project.Develop.Runtime.Utilities.Input.Combat
{
    public interface ICombatInput
    {
        bool FirePressed { get; }
    }
}
