/*
 * Maps each save-data type to the fixed key it is stored under; asking for a type that is not in
 * the map throws KeyNotFoundException from the dictionary lookup.
 */
using System;
using System.Collections.Generic;

namespace _Project.Develop.Runtime.Utilities.DataManagement.KeysStorage
{
    public class MapDataKeysStorage : IDataKeysStorage
    {
        private readonly Dictionary<Type, string> Keys;

        public string GetKeyFor<TData>() where TData : ISaveData
        {
            return Keys[typeof(TData)];
        }

        public MapDataKeysStorage()
        {
            // Keys need not match type names: SettingsData is stored under a different name.
            Keys = new()
            {
                { typeof(PlayerData), "PlayerData" },
                { typeof(SettingsData), "GameSettingsData" },
            };
        }
    }
}
