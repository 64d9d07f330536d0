/*
 * Converts save data to indented JSON and back with Newtonsoft.Json. TypeNameHandling is None in
 * both directions, so no type names are written and none in the input are used to choose which
 * type is created.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace _Project.Develop.Runtime.Utilities.DataManagement.Serializers
{
    public class JsonSerializer : IDataSerializer
    {
        public string Serialize<TData>(TData data)
        {
            return JsonConvert.SerializeObject(data,
                new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    TypeNameHandling = TypeNameHandling.None
                });
        }

        public TData Deserialize<TData>(string serializedData)
        {
            return JsonConvert.DeserializeObject<TData>(serializedData,
                new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.None
                });
        }
    }
}
