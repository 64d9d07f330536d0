/*
 * Saves, loads, removes and checks save data chosen by its type argument; LoadAsync takes an
 * optional predicate, null by default, and returns a LoadResult.
 */
using System;
using System.Threading.Tasks;

namespace _Project.Develop.Runtime.Utilities.DataManagement
{
    public interface ISaveLoadService
    {
        Task<LoadResult<TData>> LoadAsync<TData>(Func<TData, bool> validator = null) where TData : class, ISaveData;
        Task<SaveResult> SaveAsync<TData>(TData data) where TData : ISaveData;
        Task RemoveAsync<TData>() where TData : ISaveData;
        Task<bool> ExistsAsync<TData>() where TData : ISaveData;
    }
}
