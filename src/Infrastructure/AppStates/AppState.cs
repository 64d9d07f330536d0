/*
 * Top-level application states: loading, main menu, gameplay and paused.
 */
namespace _Project.Develop.Runtime.Infrastructure.AppStates
{
    public enum AppState
    {
        Loading,
        MainMenu,
        Gameplay,
        Paused
    }
}
