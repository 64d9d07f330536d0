/*
 * Carries no data; the gameplay bootstrap accepts this type or null.
 */
using _Project.Develop.Runtime.Utilities.SceneManagement;

namespace _Project.Develop.Runtime.Gameplay.Infrastructure
{
    public class GameplayInputArgs : IInputSceneArgs
    {
    }
}
