/*
 * Boots the game through the test host, then checks the state it reaches. The checks cover the
 * hidden loading screen, the default settings, the active main scene with a clean log, and the
 * main menu with Play focused and UI input enabled.
 */
using System.Linq;
using _Project.Develop.Runtime.UI.LoadingScreen;
using _Project.Develop.Runtime.Utilities.AudioManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootLoadsTheServicesAndSettingsThenShowsTheMainMenu()
        {
            TestGame.Boot();

            // Single() also requires exactly one loading screen, counting inactive ones.
            Assert.False(Object.FindObjectsByType<StandardLoadingScreen>(FindObjectsInactive.Include).Single().IsShow);
            // No settings file yet: the config's defaults are applied.
            Assert.Equal(0.8f, AudioService.Current.MusicVolume, 3);
            Assert.Equal("MainScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Contains("Log: Старт основной сцены", TestGame.Log);
            // Every log line must start with "Log:", so any warning or error logged during boot
            // fails the test.
            Assert.DoesNotContain(TestGame.Log, line => !line.StartsWith("Log:"));
        }

        [Fact]
        public void MainMenuShowsItsButtonsWithFocusOnPlayAndTakesUIInput()
        {
            TestGame.Boot();

            string screen = Host.Program.Screen();
            // The three buttons must be rendered in this order, one per line.
            Assert.Contains("[Играть]\n[Настройки]\n[Выход]", screen);
            Assert.Equal("PlayButton", EventSystem.current.currentSelectedGameObject.name);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            Assert.True(Object.FindObjectsByType<InputSystemUIInputModule>(FindObjectsSortMode.None).Single().enabled);
        }
    }
}
