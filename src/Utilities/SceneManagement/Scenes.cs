/*
 * Gathers scene names as string constants so callers share the same name strings.
 */
namespace _Project.Develop.Runtime.Utilities.SceneManagement
{
    public class Scenes
    {
        public const string GameEntryPoint = "GameEntryPoint";
        public const string Empty = "Empty";
        public const string MainScene = "MainScene";
        public const string Gameplay = "GameplayScene";
    }
}
