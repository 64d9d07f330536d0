/*
 * Unity component that starts and stops coroutines for code that is not itself a MonoBehaviour;
 * Awake keeps it alive across scene loads.
 */
using System.Collections;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.CoroutinesManagement
{
    public class CoroutinesPerformer : MonoBehaviour, ICoroutinesPerformer
    {
        private void Awake()
        {
            DontDestroyOnLoad(this);
        }

        public Coroutine StartPerform(IEnumerator coroutineFunction)
        {
            return StartCoroutine(coroutineFunction);
        }

        public void StopPerform(Coroutine coroutine)
        {
            // this != null uses Unity's destroyed-object check, so stopping after destruction does
            // nothing.
            if (this != null && coroutine != null)
                StopCoroutine(coroutine);
        }
    }
}
