/*
 * Player save payload with no fields; it serializes as an empty object.
 */
namespace _Project.Develop.Runtime.Utilities.DataManagement
{
    public class PlayerData : ISaveData
    {
    }
}
