using System.Collections.Generic;
using System.Threading.Tasks;

namespace _Project.Develop.Runtime.Utilities.DataManagement.DataProviders
{
    /// <summary>
    /// Loads one save type and hands it to its readers; a missing or invalid save hands them the
    /// origin data instead. Saving collects the state from every writer.
    /// </summary>
    public abstract class DataProvider<TData> where TData : class, ISaveData
    {
        private readonly ISaveLoadService _saveLoadService;
        private readonly List<IDataReader<TData>> _readers = new List<IDataReader<TData>>();
        private readonly List<IDataWriter<TData>> _writers = new List<IDataWriter<TData>>();

        protected DataProvider(ISaveLoadService saveLoadService)
        {
            _saveLoadService = saveLoadService;
        }

        public void RegisterReader(IDataReader<TData> reader) => _readers.Add(reader);

        public void RegisterWriter(IDataWriter<TData> writer) => _writers.Add(writer);

        /// <summary>
        /// A failed read leaves the readers untouched; the caller decides what to do.
        /// </summary>
        public async Task<LoadResult<TData>> LoadAsync()
        {
            LoadResult<TData> result = await _saveLoadService.LoadAsync<TData>(IsValid);

            if (result.IsSuccess)
                SendToReaders(result.Data);
            else if (result.Status != LoadStatus.Failed)
                SendToReaders(GetOriginData());

            return result;
        }

        public Task<SaveResult> SaveAsync()
        {
            TData data = GetOriginData();

            foreach (IDataWriter<TData> writer in _writers)
                writer.WriteTo(data);

            return _saveLoadService.SaveAsync(data);
        }

        protected abstract TData GetOriginData();

        protected virtual bool IsValid(TData data) => true;

        private void SendToReaders(TData data)
        {
            foreach (IDataReader<TData> reader in _readers)
                reader.ReadFrom(data);
        }
    }
}
