namespace _Project.Develop.Runtime.Utilities.DataManagement
{
    /// <summary>
    /// Marks a type that SaveLoadService may store.
    /// </summary>
    public interface ISaveData
    {
    }
}
