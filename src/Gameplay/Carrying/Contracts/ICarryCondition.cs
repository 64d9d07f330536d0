/*
 * Contract exposing one flag that says whether carrying is allowed.
 */
namespace _Project.Develop.Runtime.Gameplay.Carrying.Contracts
{
    public interface ICarryCondition
    {
        bool CanCarry { get; }
    }
}
