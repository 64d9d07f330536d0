/*
 * Drives the booted game through its main menu with simulated clicks and key presses, then
 * inspects the scene and the audio service. The exit tests open the confirmation popup and check
 * that «Да» requests a quit. They check that «Отмена» or the escape key closes the popup without
 * quitting, makes the menu screen interactable again and puts the selection back on the exit
 * button. The audio test checks that the music source switches clip and volume when the gameplay
 * scene loads, and that button clicks and pitched one-shots leave AudioSources on the audio
 * service.
 */
using System.Linq;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.UI.Confirm;
using _Project.Develop.Runtime.UI.MainScene;
using _Project.Develop.Runtime.Utilities.AudioManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class MenuAudioAndExitTests
    {
        /// <summary>
        /// FindObjectsByType skips inactive objects by default, so a popup that is deactivated
        /// counts as closed just as a destroyed one does.
        /// </summary>
        private static bool ConfirmationOpen => Object.FindObjectsByType<ConfirmPopupView>(FindObjectsSortMode.None).Length > 0;

        [Fact]
        public void ConfirmingTheExitQuitsTheGame()
        {
            TestGame.Boot();
            TestGame.Click("Выход");

            TestGame.Click("Да");

            Assert.True(Application.QuitRequested);
        }

        [Fact]
        public void CancellingTheExitClosesThePopupAndGivesTheMenuBack()
        {
            TestGame.Boot();
            TestGame.Click("Выход");
            // Opening the popup moves the EventSystem selection onto the object named
            // CancelButton.
            Assert.Equal("CancelButton", EventSystem.current.currentSelectedGameObject.name);

            TestGame.Click("Отмена");

            Assert.False(Application.QuitRequested);
            Assert.False(ConfirmationOpen);
            // Single() also fails the test unless exactly one main screen view exists.
            Assert.True(Object.FindObjectsByType<MainSceneScreenView>(FindObjectsSortMode.None).Single().GetComponent<CanvasGroup>().interactable);
            Assert.Equal("ExitButton", EventSystem.current.currentSelectedGameObject.name);

            // The menu takes clicks again: the cancel key closes the new popup the same way.
            TestGame.Click("Выход");
            TestGame.Press("escape");
            Assert.False(ConfirmationOpen);
            Assert.False(Application.QuitRequested);
        }

        [Fact]
        public void MusicFollowsTheSceneAndButtonSoundsPlayThroughTheAudioService()
        {
            TestGame.Boot();
            var music = Resources.Load<BackgroundMusicConfig>("Audio/BackgroundMusic");
            // The music plays on the audio service's child named MusicSource, so its clip and
            // volume show the current track.
            AudioSource source = AudioService.Current.transform.Find("MusicSource").GetComponent<AudioSource>();
            Assert.Same(music.MenuTrack, source.clip);
            Assert.True(source.isPlaying);

            TestGame.Click("Настройки");
            TestGame.Click("Звук");
            AudioClip click = Resources.Load<ChurchSoundBank>("Audio/ChurchSoundBank").Find(ChurchSound.UIClick).Clips[0];
            // Clicking the two buttons is enough to leave an AudioSource holding the first UI
            // click clip on the service.
            Assert.Contains(AudioService.Current.GetComponents<AudioSource>(), voice => voice.clip == click);
            // A shot at a random pitch keeps that pitch while it sounds.
            AudioService.Current.SoundPlay(click, 1.4f, 1.6f);
            // Pitches are drawn from 1.4 to 1.6 here, so any voice below 1.4 has lost its pitch.
            Assert.Contains(AudioService.Current.GetComponents<AudioSource>(), voice => voice.clip == click && voice.pitch >= 1.4f);

            // An empty factory is enough, since only the scene change matters for the music; the
            // one-second wait gives the track time to switch.
            SceneManager.RegisterScene("GameplayScene", () => { });
            SceneManager.LoadSceneAsync("GameplayScene", LoadSceneMode.Single);
            Host.Program.Wait(1f);
            Assert.Same(music.GameplayTrack, source.clip);
            // Volumes are compared to three decimal places.
            Assert.Equal(music.GameplayVolume, source.volume, 3);
        }
    }
}
