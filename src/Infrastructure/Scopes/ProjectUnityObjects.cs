/*
 * Tracks the GameObjects of components passed to Own and destroys them in reverse order of
 * ownership on Dispose. The empty subclasses give project and scene scopes distinct types for
 * separate DI registration.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Develop.Runtime.Infrastructure.Scopes
{
    public class ScopeUnityObjects : System.IDisposable
    {
        private readonly List<GameObject> _objects = new List<GameObject>();

        public T Own<T>(T component) where T : Component
        {
            _objects.Add(component.gameObject);
            return component;
        }

        public void Dispose()
        {
            for (int i = _objects.Count - 1; i >= 0; i--)
            {
                // Skips entries Unity has already destroyed, since the list keeps them.
                if (_objects[i] != null)
                    Object.Destroy(_objects[i]);
            }

            _objects.Clear();
        }
    }

    public class ProjectUnityObjects : ScopeUnityObjects
    {
    }

    public class SceneUnityObjects : ScopeUnityObjects
    {
    }
}
