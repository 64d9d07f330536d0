/*
 * Supplies the player's save data through the DataProvider base and the save/load service it is
 * given.
 */
using _Project.Develop.Runtime.Utilities.ConfigsManagement;

namespace _Project.Develop.Runtime.Utilities.DataManagement.DataProviders
{
    public class PlayerDataProvider : DataProvider<PlayerData>
    {
        private readonly ConfigsProviderService _configsProviderService;

        public PlayerDataProvider(
            ISaveLoadService saveLoadService,
            ConfigsProviderService configsProviderService)
        : base(saveLoadService)
        {
            _configsProviderService = configsProviderService;
        }

        /// <summary>
        /// Returns a new, empty PlayerData on every call, so callers never share one default
        /// instance.
        /// </summary>
        protected override PlayerData GetOriginData()
        {
            return new();
        }
    }
}
