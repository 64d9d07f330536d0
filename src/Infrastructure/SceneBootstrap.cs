/*
 * Abstract scene setup contract: register services into a DI container with optional scene
 * arguments, initialize as a coroutine, then run.
 */
using System.Collections;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;

namespace _Project.Develop.Runtime.Infrastructure
{
    public abstract class SceneBootstrap : MonoBehaviour
    {
        public abstract void ProcessRegistrations(
            DIContainer container,
            IInputSceneArgs sceneArgs = default);

        public abstract IEnumerator Initialize();

        public abstract void Run();
    }
}
