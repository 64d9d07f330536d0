/*
 * Stores saves as strings in Unity PlayerPrefs, using the key itself as the entry name. Every call
 * finishes synchronously and returns a completed task; writes and deletes call PlayerPrefs.Save
 * immediately so changes reach storage without waiting for the application to quit.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.DataManagement.DataRepository
{
    public class PlayerPrefsDataRepository : IDataRepository
    {
        public Task<bool> ExistsAsync(string key)
        {
            return Task.FromResult(PlayerPrefs.HasKey(key));
        }

        public Task<string> ReadAsync(string key)
        {
            return Task.FromResult(PlayerPrefs.GetString(key));
        }

        public Task RemoveAsync(string key)
        {
            PlayerPrefs.DeleteKey(key);
            PlayerPrefs.Save();
            return Task.CompletedTask;
        }

        public Task WriteAsync(string key, string serializedData)
        {
            PlayerPrefs.SetString(key, serializedData);
            PlayerPrefs.Save();
            return Task.CompletedTask;
        }
    }
}
