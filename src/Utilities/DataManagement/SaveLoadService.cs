/*
 * Saves and loads typed save data by looking up a storage key for the type, converting the object
 * to a string with the serializer, and passing that string to the repository. Loading reports
 * expected failures in a LoadResult rather than throwing: a missing entry, file or folder becomes
 * NotFound, access and other IO errors become Failed, and empty, unparsable, null or rejected
 * content becomes InvalidData. Saving likewise wraps JSON and IO errors in a SaveResult, but a
 * null argument still throws. Existence checks and removal pass straight to the repository with no
 * error wrapping.
 */
using System;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Utilities.DataManagement.DataRepository;
using _Project.Develop.Runtime.Utilities.DataManagement.KeysStorage;
using _Project.Develop.Runtime.Utilities.DataManagement.Serializers;
using Newtonsoft.Json;

namespace _Project.Develop.Runtime.Utilities.DataManagement
{
    public class SaveLoadService : ISaveLoadService
    {
        private readonly IDataSerializer _serializer;
        private readonly IDataKeysStorage _keysStorage;
        private readonly IDataRepository _repository;

        public SaveLoadService(IDataSerializer serializer,
                               IDataKeysStorage keysStorage,
                               IDataRepository repository)
        {
            _serializer = serializer;
            _keysStorage = keysStorage;
            _repository = repository;
        }

        /// <summary>
        /// The optional validator runs only after deserialization has produced a non-null object;
        /// passing none accepts any such object.
        /// </summary>
        public async Task<LoadResult<TData>> LoadAsync<TData>(Func<TData, bool> validator = null)
            where TData : class, ISaveData
        {
            string key = _keysStorage.GetKeyFor<TData>();
            string serializedData;

            try
            {
                // The existence check yields NotFound without an exception; the not-found catches
                // below cover an entry vanishing between this check and the read.
                bool exists = await _repository.ExistsAsync(key);
                if (!exists)
                    return LoadResult<TData>.Failure(LoadStatus.NotFound);

                serializedData = await _repository.ReadAsync(key);
            }
            catch (System.IO.FileNotFoundException exception)
            {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // they must be caught before it or they would be reported as Failed instead of
                // NotFound.
                return LoadResult<TData>.Failure(LoadStatus.NotFound, exception.Message);
            }
            catch (System.IO.DirectoryNotFoundException exception)
            {
                return LoadResult<TData>.Failure(LoadStatus.NotFound, exception.Message);
            }
            catch (System.UnauthorizedAccessException exception)
            {
                // UnauthorizedAccessException is not an IOException, so it needs its own catch to
                // become a Failed result.
                return LoadResult<TData>.Failure(LoadStatus.Failed, exception.Message);
            }
            catch (System.IO.IOException exception)
            {
                return LoadResult<TData>.Failure(LoadStatus.Failed, exception.Message);
            }

            // Parsing happens outside the try above, so its errors are handled only by
            // DeserializeData's own catch.
            return DeserializeData(serializedData, validator);
        }

        public async Task<SaveResult> SaveAsync<TData>(TData data)
            where TData : ISaveData
        {
            // A null argument is a caller error and throws instead of returning a failed
            // SaveResult.
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            string key = _keysStorage.GetKeyFor<TData>();
            string serializedData;

            try
            {
                // Only JsonException becomes a failed result; any other serializer exception
                // reaches the caller.
                serializedData = _serializer.Serialize(data);
            }
            catch (JsonException exception)
            {
                return SaveResult.Failure(exception.Message);
            }

            try
            {
                await _repository.WriteAsync(key, serializedData);
            }
            catch (System.UnauthorizedAccessException exception)
            {
                return SaveResult.Failure(exception.Message);
            }
            catch (System.IO.IOException exception)
            {
                return SaveResult.Failure(exception.Message);
            }

            return SaveResult.Success();
        }

        public Task<bool> ExistsAsync<TData>() where TData : ISaveData
        {
            string key = _keysStorage.GetKeyFor<TData>();
            return _repository.ExistsAsync(key);
        }

        /// <summary>
        /// Errors from the repository here are not wrapped and reach the caller unchanged.
        /// </summary>
        public Task RemoveAsync<TData>() where TData : ISaveData
        {
            string key = _keysStorage.GetKeyFor<TData>();
            return _repository.RemoveAsync(key);
        }

        private LoadResult<TData> DeserializeData<TData>(
            string serializedData,
            Func<TData, bool> validator)
            where TData : class, ISaveData
        {
            // Empty or whitespace-only text is rejected before the serializer sees it.
            if (string.IsNullOrWhiteSpace(serializedData))
                return LoadResult<TData>.Failure(
                    LoadStatus.InvalidData,
                    "Save contains no data.");

            TData data;

            try
            {
                data = _serializer.Deserialize<TData>(serializedData);
            }
            catch (JsonException exception)
            {
                return LoadResult<TData>.Failure(LoadStatus.InvalidData, exception.Message);
            }

            // The JSON text null parses to a null object without an exception, so it is caught
            // here instead.
            if (data == null)
                return LoadResult<TData>.Failure(
                    LoadStatus.InvalidData,
                    "Deserialized data is null.");

            // Short-circuits, so the validator is never called when it is null.
            bool isValid = validator == null || validator(data);
            if (!isValid)
                return LoadResult<TData>.Failure(
                    LoadStatus.InvalidData,
                    "Save data failed validation.");

            return LoadResult<TData>.Success(data);
        }
    }

    /// <summary>
    /// Outcome of a save: success with no error, or failure carrying the caught exception's
    /// message.
    /// </summary>
    public sealed class SaveResult
    {
        public bool IsSuccess { get; }
        public string Error { get; }

        private SaveResult(bool isSuccess, string error)
        {
            IsSuccess = isSuccess;
            Error = error;
        }

        public static SaveResult Success() => new(true, null);

        public static SaveResult Failure(string error) => new(false, error);
    }
}
