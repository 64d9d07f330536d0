using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Configs;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.DataManagement.DataProviders;
using _Project.Develop.Runtime.Utilities.DataManagement.DataRepository;
using _Project.Develop.Runtime.Utilities.DataManagement.KeysStorage;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DataProviderTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly List<SettingsData> _read = new List<SettingsData>();
        private readonly SettingsDataProvider _provider;

        public DataProviderTests()
        {
            TestGame.Reset();
            var configs = new ConfigsProviderService(new TestConfigsLoader());
            new GameObject("Coroutines").AddComponent<CoroutinesPerformer>().StartPerform(configs.LoadAsync());

            _provider = new SettingsDataProvider(
                new SaveLoadService(new _Project.Develop.Runtime.Utilities.DataManagement.Serializers.JsonSerializer(),
                    new MapDataKeysStorage(), new LocalFileDataRepository(_folder, "json")),
                configs);
            _provider.RegisterReader(new Reader(_read));
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void MissingFileGivesTheReadersTheConfigDefaults()
        {
            LoadResult<SettingsData> result = TestGame.Await(_provider.LoadAsync());

            Assert.Equal(LoadStatus.NotFound, result.Status);
            Assert.Equal("ru", Assert.Single(_read).LanguageCode);
        }

        [Theory]
        [InlineData("not json {")]
        [InlineData("{ \"ResolutionWidth\": 0, \"ResolutionHeight\": 600 }")]
        public void UnreadableOrInvalidDataGivesTheDefaults(string content)
        {
            File.WriteAllText(Path.Combine(_folder, "GameSettingsData.json"), content);

            LoadResult<SettingsData> result = TestGame.Await(_provider.LoadAsync());

            Assert.Equal(LoadStatus.InvalidData, result.Status);
            Assert.Equal(1f, Assert.Single(_read).MasterVolume);
        }

        [Fact]
        public void FailedReadLeavesTheReadersUntouched()
        {
            var provider = new SettingsDataProvider(new FailingSaveLoadService(), null);
            provider.RegisterReader(new Reader(_read));

            LoadResult<SettingsData> result = TestGame.Await(provider.LoadAsync());

            Assert.Equal(LoadStatus.Failed, result.Status);
            Assert.Empty(_read);
        }

        [Fact]
        public void SaveWritesWhatTheWritersFillAndLoadReadsItBack()
        {
            _provider.RegisterWriter(new Writer());

            SaveResult saved = TestGame.Await(_provider.SaveAsync());
            LoadResult<SettingsData> loaded = TestGame.Await(_provider.LoadAsync());

            Assert.True(saved.IsSuccess);
            Assert.Equal(LoadStatus.Success, loaded.Status);
            Assert.Equal(0.25f, Assert.Single(_read).MusicVolume);
        }

        private sealed class TestConfigsLoader : IConfigsLoader
        {
            public IEnumerator LoadAsync(Action<Dictionary<Type, object>> onConfigsLoaded)
            {
                onConfigsLoaded(new Dictionary<Type, object>
                {
                    [typeof(GameSettingsConfig)] = Resources.Load<GameSettingsConfig>("Configs/GameSettingsConfig")
                });
                yield break;
            }
        }

        private sealed class Reader : IDataReader<SettingsData>
        {
            private readonly List<SettingsData> _read;
            public Reader(List<SettingsData> read) => _read = read;
            public void ReadFrom(SettingsData data) => _read.Add(data);
        }

        private sealed class Writer : IDataWriter<SettingsData>
        {
            public void WriteTo(SettingsData data) => data.MusicVolume = 0.25f;
        }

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
