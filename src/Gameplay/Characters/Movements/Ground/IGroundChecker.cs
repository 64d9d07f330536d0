/*
 * Contract exposing whether something is currently on the ground.
 */
namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Ground
{
    public interface IGroundChecker
    {
        bool IsGrounded { get; }
    }
}
