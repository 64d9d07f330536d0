/*
 * Loading screen with show and hide calls and a flag for whether it is shown.
 */
namespace _Project.Develop.Runtime.UI.LoadingScreen
{
    public interface ILoadingScreen
    {
        bool IsShow { get; }

        void Show();
        void Hide();
    }
}
