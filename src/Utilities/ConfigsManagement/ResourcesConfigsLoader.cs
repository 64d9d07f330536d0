/*
 * Loads a fixed set of config ScriptableObjects from Resources paths keyed by config type, one per
 * frame, and passes the complete type-to-asset dictionary to the callback once every asset has
 * loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Project.Develop.Runtime.Configs;
using _Project.Develop.Runtime.Configs.Gameplay.Characters;
using _Project.Develop.Runtime.Configs.Gameplay.Guests;
using _Project.Develop.Runtime.Configs.Gameplay.Hero;
using _Project.Develop.Runtime.Configs.Gameplay.Placement;
using _Project.Develop.Runtime.Configs.UI;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.ConfigsManagement
{
    public class ResourcesConfigsLoader : IConfigsLoader
    {
        private readonly ResourcesAssetsLoader _resources;
        private readonly Dictionary<Type, string> _configsResourcesPaths;

        public ResourcesConfigsLoader(ResourcesAssetsLoader resources)
        {
            // Keys are the types callers later request; each asset must sit at its Resources path
            // and be an instance of that type, or the cast in GetConfig throws.
            _configsResourcesPaths = new Dictionary<Type, string>
            {
                [typeof(GameSettingsConfig)] = "Configs/GameSettingsConfig",
                [typeof(HeroConfig)] = "Configs/Gameplay/Hero/HeroConfig",
                [typeof(GravityConfig)] = "Configs/Gameplay/Characters/GravityConfig",
                [typeof(GuestSpawnConfig)] = "Configs/Gameplay/Guests/GuestSpawnConfig",
                [typeof(OutlineConfig)] = "Configs/UI/OutlineConfig",
                [typeof(PlacementConfig)] = "Configs/Gameplay/Placement/PlacementConfig",
            };
            _resources = resources;
        }

        public IEnumerator LoadAsync(Action<Dictionary<Type, object>> onConfigsLoaded)
        {
            var loadedConfigs = new Dictionary<Type, object>();

            foreach (var resource in _configsResourcesPaths)
            {
                // A missing asset throws here and ends the enumerator before the callback, so this
                // loader adds no configs at all.
                ScriptableObject loadedResource = _resources.Load<ScriptableObject>(resource.Value);

                loadedConfigs.Add(resource.Key, loadedResource);

                // One yield per asset spreads the six loads over six frames.
                yield return null;
            }

            // Called once with all loaded configs; a null callback is skipped.
            onConfigsLoaded?.Invoke(loadedConfigs);
        }
    }
}
