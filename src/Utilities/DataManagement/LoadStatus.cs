/*
 * Load outcomes: success, missing entry, invalid data or general failure.
 */
namespace _Project.Develop.Runtime.Utilities.DataManagement
{
    public enum LoadStatus
    {
        Success,
        NotFound,
        InvalidData,
        Failed
    }
}
