/*
 * Turns any value into a string and back, chosen by the type argument.
 */
namespace _Project.Develop.Runtime.Utilities.DataManagement.Serializers
{
    public interface IDataSerializer
    {
        string Serialize<TData>(TData data);
        TData Deserialize<TData>(string serializedData);
    }
}
