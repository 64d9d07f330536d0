/*
 * Drives the game end to end through TestGame and its static helpers (Eyes, Hold, Look). The tests
 * start a run from the main menu, move the hero with held keys and the mouse, pause, change the
 * look sensitivity and return to the menu. They assert on the active scene, the eye transform, the
 * cursor lock, the time scale and the rendered text screen. Tests that need a run save write it
 * into PlayerPrefs and then restart the game, so the menu sees the save when it starts.
 */
using System.IO;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.UI.Gameplay.Pause;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestGame;

namespace Game.Tests
{
    public class GameplayTests
    {
        [Fact]
        public void PlayWithoutASaveStartsANewRunWithTheHeroAndTheWorkdayHud()
        {
            TestGame.Play();

            Assert.Equal("GameplayScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            // The hero's eyes start 1.6 m above the origin.
            Assert.Equal(new Vector3(0f, 1.6f, 0f), Eyes.position);
            string screen = Host.Program.Screen();
            Assert.Contains("Деньги: $0", screen);
            Assert.Contains("День 1 · подготовка", screen);
        }

        [Fact]
        public void WithARunSaveContinueEntersItAndPlayAsksBeforeStartingAnew()
        {
            TestGame.Reset();
            // Only the presence of the key is needed here, so an empty JSON object is enough for
            // the menu to offer continuing.
            PlayerPrefs.SetString(ChurchDevelopment.SaveKey, "{}");
            PlayerPrefs.Save();
            TestGame.Restart();
            TestGame.Click("Продолжить");
            TestGame.WaitUntil(() => TestGame.Log.Contains("Log: Игровая сцена запущена"));
            // Continuing keeps the save.
            Assert.True(PlayerPrefs.HasKey(ChurchDevelopment.SaveKey));

            TestGame.Restart();
            TestGame.Click("Играть");
            // With a save present, Play first shows a confirmation. Confirming starts a new run
            // and deletes the save key.
            Assert.Contains("Начать заново?", Host.Program.Screen());
            TestGame.Click("Начать");
            TestGame.WaitUntil(() => TestGame.Log.Contains("Log: Игровая сцена запущена"));
            Assert.False(PlayerPrefs.HasKey(ChurchDevelopment.SaveKey));
        }

        [Fact]
        public void HeroWalksTurnsAndJumpsBackToTheGround()
        {
            TestGame.Play();

            Hold("w", 1f);
            // One second of holding forward covers about 5 m along z.
            Assert.InRange(Eyes.position.z, 4.5f, 5.5f);

            Look(100f, 0f);
            // 100 mouse units to the side give forward.x of about 0.17, which is sin 10°, so the
            // default turn is a tenth of a degree per unit.
            Assert.InRange(Eyes.forward.x, 0.16f, 0.18f);

            InputDriver.Tap("space");
            Host.Program.Wait(0.2f);
            // 0.2 s after the jump the eyes are above 2 m. After 1.5 s more they are back at 1.6
            // m, to two decimals.
            Assert.True(Eyes.position.y > 2f);
            Host.Program.Wait(1.5f);
            Assert.Equal(1.6f, Eyes.position.y, 2);
        }

        [Fact]
        public void JumpNeedsGroundAndPitchStaysWithinItsLimits()
        {
            TestGame.Play();

            float highest = 0f;
            InputDriver.Tap("space");
            // Runs 90 frames and taps again at frame 20, while the hero is still in the air.
            for (int frame = 0; frame < 90; frame++)
            {
                if (frame == 20) InputDriver.Tap("space");
                Host.Program.Wait(Host.Program.FrameTime);
                highest = Mathf.Max(highest, Eyes.position.y);
            }
            // One jump of 1.2 m from eyes at 1.6 m: a jump in the air would go higher.
            Assert.InRange(highest, 2.6f, 2.85f);

            // A huge downward move pushes the pitch to its clamp. The angle between forward and
            // its horizontal projection is the pitch, expected at about 80°.
            Look(0f, -10000f);
            Assert.InRange(Vector3.Angle(Eyes.forward, Vector3.ProjectOnPlane(Eyes.forward, Vector3.up)), 79f, 80.5f);
        }

        [Fact]
        public void PauseStopsTimeAndInputUntilResumed()
        {
            TestGame.Play();

            TestGame.Press("escape");
            // Pausing stops time and frees the cursor.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Hold("w", 0.5f);
            // Movement held during the pause does nothing.
            Assert.Equal(0f, Eyes.position.z);

            TestGame.Click("Продолжить");
            Assert.Equal(1f, Time.timeScale);
            Hold("w", 0.5f);
            // After resuming, half a second of forward moves more than 2 m.
            Assert.True(Eyes.position.z > 2f);

            TestGame.Press("escape");
            // A second escape closes the pause again and restores the time scale.
            TestGame.Press("escape");
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void LookSensitivityFollowsTheSetting()
        {
            TestGame.Play();
            TestGame.Press("escape");
            TestGame.Click("Настройки");
            TestGame.Click("Управление");
            // The slider value is set directly, to double the default of 1 implied by the look
            // test above.
            TestGame.Find<Slider>("MouseSensitivity").value = 2f;
            TestGame.Click("Применить");
            // Waits until the settings file is written, so the applied value has been saved before
            // the popups close.
            TestGame.WaitUntil(() => File.Exists(TestGame.SavePath("GameSettingsData.json")));
            TestGame.Click("Закрыть");
            TestGame.Click("Продолжить");

            Look(100f, 0f);

            // At sensitivity 2, the same 100 units give about 0.34, which is sin 20°: twice the
            // default turn.
            Assert.InRange(Eyes.forward.x, 0.33f, 0.35f);
        }

        [Fact]
        public void MainMenuFromPauseLeavesTheSceneAndDisposesItsObjects()
        {
            TestGame.Play();
            TestGame.Press("escape");

            TestGame.Click("Главное меню");
            // The main scene's start line is logged once at boot and once more after returning, so
            // a count of two means the menu is back.
            TestGame.WaitUntil(() => TestGame.Log.FindAll(line => line == "Log: Старт основной сцены").Count == 2);

            // Nothing from the gameplay scene is left, including inactive objects. The camera is
            // gone and the time scale is restored.
            Assert.Empty(Object.FindObjectsByType<Character>(FindObjectsInactive.Include));
            Assert.Empty(Object.FindObjectsByType<PausePopupView>(FindObjectsInactive.Include));
            Assert.Null(Camera.main);
            Assert.Equal(1f, Time.timeScale);
            Assert.Contains("[Играть]\n[Настройки]\n[Выход]", Host.Program.Screen());
        }
    }
}
