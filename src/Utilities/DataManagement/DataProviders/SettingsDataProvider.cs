/*
 * Supplies settings save data through the DataProvider base: the default value comes from the game
 * settings config, and data is checked with SettingsDataValidator.
 */
using _Project.Develop.Runtime.Configs;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.Settings;

namespace _Project.Develop.Runtime.Utilities.DataManagement.DataProviders
{
    public class SettingsDataProvider : DataProvider<SettingsData>
    {
        private readonly ConfigsProviderService _configsProviderService;

        public SettingsDataProvider(
            ISaveLoadService saveLoadService,
            ConfigsProviderService configsProviderService)
            : base(saveLoadService)
        {
            _configsProviderService = configsProviderService;
        }

        protected override SettingsData GetOriginData()
        {
            // The config is fetched on every call rather than cached in the constructor.
            GameSettingsConfig settingsConfig =
                _configsProviderService.GetConfig<GameSettingsConfig>();

            return settingsConfig.GetDefaultSettings();
        }

        /// <summary>
        /// Delegates to the shared validator so the rules for a usable settings record live in one
        /// place.
        /// </summary>
        protected override bool IsValid(SettingsData data)
        {
            return SettingsDataValidator.IsValid(data);
        }
    }
}
