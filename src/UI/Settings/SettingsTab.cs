namespace _Project.Develop.Runtime.UI.Settings
{
    /// <summary>
    /// The settings popup's tabs, in the order of SettingsTabsView's tabs.
    /// </summary>
    public enum SettingsTab
    {
        Language,
        Video,
        Sound,
        Controls
    }
}
