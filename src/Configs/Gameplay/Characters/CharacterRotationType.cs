/*
 * Names the two rotation modes a CharacterConfig can choose from: Instant and Smooth.
 */
namespace _Project.Develop.Runtime.Configs.Gameplay.Characters
{
    public enum CharacterRotationType
    {
        Instant,
        Smooth
    }
}
