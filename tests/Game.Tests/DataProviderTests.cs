/*
 * Checks that SettingsDataProvider passes no data to its registered readers when a load fails. A
 * stub save/load service returns a Failed result, and a Reader that appends whatever it receives
 * to a list shows that nothing arrived.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.DataManagement.DataProviders;
using Xunit;

namespace Game.Tests
{
    public class DataProviderTests
    {
        /// <summary>
        /// xUnit creates a fresh class instance for each test, so this list starts empty every
        /// time.
        /// </summary>
        private readonly List<SettingsData> _read = new List<SettingsData>();

        [Fact]
        public void FailedReadLeavesTheReadersUntouched()
        {
            var provider = new SettingsDataProvider(new FailingSaveLoadService(), null);
            provider.RegisterReader(new Reader(_read));

            // TestGame.Await gives the test the result of the provider's task, so it can assert on
            // it directly.
            LoadResult<SettingsData> result = TestGame.Await(provider.LoadAsync());

            Assert.Equal(LoadStatus.Failed, result.Status);
            Assert.Empty(_read);
        }

        private sealed class Reader : IDataReader<SettingsData>
        {
            private readonly List<SettingsData> _read;
            public Reader(List<SettingsData> read) => _read = read;
            public void ReadFrom(SettingsData data) => _read.Add(data);
        }

        /// <summary>
        /// Only LoadAsync returns a value. The other members throw, so the test also fails if a
        /// load tries to save, remove or check for existence.
        /// </summary>
        private sealed class FailingSaveLoadService : ISaveLoadService
        {
            public Task<LoadResult<TData>> LoadAsync<TData>(Func<TData, bool> validator = null) where TData : class, ISaveData
                => Task.FromResult(LoadResult<TData>.Failure(LoadStatus.Failed, "disk error"));
            public Task<SaveResult> SaveAsync<TData>(TData data) where TData : ISaveData => throw new InvalidOperationException();
            public Task RemoveAsync<TData>() where TData : ISaveData => throw new InvalidOperationException();
            public Task<bool> ExistsAsync<TData>() where TData : ISaveData => throw new InvalidOperationException();
        }
    }
}
