/*
 * Lists the three player views; the explicit values keep serialized choices stable if the members
 * are reordered.
 */
namespace _Project.Develop.Runtime.Configs.Gameplay.Characters
{
    public enum PlayerCharacterType
    {
        FirstPerson = 0,
        ThirdPerson = 1,
        TopDown = 2,
    }
}
