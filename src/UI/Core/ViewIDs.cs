/*
 * String ids for views, each built with nameof so that it equals its member name; for example,
 * ViewIDs.PausePopup is "PausePopup".
 */
namespace _Project.Develop.Runtime.UI.Core
{
    public interface IView
    {
        /// <summary>
        /// IView also carries a TestPopup constant, with the same value as ViewIDs.TestPopup.
        /// </summary>
        public const string TestPopup = nameof(TestPopup);
    }
    
    public static class ViewIDs
    {
        public const string TestPopup = nameof(TestPopup);
        public const string ConfirmPopup = nameof(ConfirmPopup);
        public const string SettingsPopup = nameof(SettingsPopup);
        public const string PausePopup = nameof(PausePopup);
        public const string MainSceneScreen = nameof(MainSceneScreen);
    }
}
