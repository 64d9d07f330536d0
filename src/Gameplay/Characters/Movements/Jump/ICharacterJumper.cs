/*
 * Contract for something that performs a jump on request.
 */
namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Jump
{
    public interface ICharacterJumper
    {
        void Jump();
    }
}
