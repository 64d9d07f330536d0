/*
 * Takes values from a save-data object through ReadFrom; it is contravariant in TData.
 */
namespace _Project.Develop.Runtime.Utilities.DataManagement.DataProviders
{
    public interface IDataReader<in TData> where TData : ISaveData
    {
        void ReadFrom(TData data);
    }
}
