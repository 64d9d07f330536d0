/*
 * Gathers config objects keyed by type from each loader in turn and then serves them by type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace _Project.Develop.Runtime.Utilities.ConfigsManagement
{
    public class ConfigsProviderService
    {
        private readonly IConfigsLoader[] _loaders;
        private readonly Dictionary<Type, object> _configs = new();

        public ConfigsProviderService(params IConfigsLoader[] loaders)
        {
            _loaders = loaders;
        }

        /// <summary>
        /// When run as a Unity coroutine, each loader's enumerator finishes before the next one
        /// starts.
        /// </summary>
        public IEnumerator LoadAsync()
        {
            // A reload starts from empty, so configs from an earlier load are dropped.
            _configs.Clear();

            foreach (IConfigsLoader loader in _loaders)
            {
                yield return loader.LoadAsync(loadedConfigs =>
                {
                    foreach (var config in loadedConfigs)
                        _configs.Add(config.Key, config.Value);
                });
            }
        }

        public T GetConfig<T>() where T : class
        {
            // Requesting a type before loading has finished, or a type no loader supplies, throws.
            if (_configs.ContainsKey(typeof(T)) == false)
                throw new InvalidOperationException($"Not found config by {typeof(T)}");

            return (T)_configs[typeof(T)];
        }
    }
}
