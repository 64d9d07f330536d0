/*
 * End-to-end tests of the settings popup, driven through TestGame on a fresh temporary save
 * folder. They click buttons by their Russian labels and press keys, then check the audio service,
 * the widgets and the JSON save file. The cases cover applying and persisting a volume, closing
 * without applying, resetting one tab, rolling back when the save fails, correcting or rejecting
 * stored values, switching language, and rebinding localized texts. A music volume of 0.8 is the
 * default these assertions rely on.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using _Project.Develop.Runtime.UI.CommonViews;
using _Project.Develop.Runtime.UI.Settings;
using _Project.Develop.Runtime.Utilities.Foundation.Text;
using _Project.Develop.Runtime.Utilities.AudioManagement;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Find uses Single over active and inactive objects, so it throws unless exactly one
        /// object has this name.
        /// </summary>
        private static Slider Music => TestGame.Find<Slider>("MusicVolume");
        private static string SaveFile => TestGame.SavePath("GameSettingsData.json");
        /// <summary>
        /// True while the search still finds any SettingsPopupView.
        /// </summary>
        private static bool PopupOpen => Object.FindObjectsByType<SettingsPopupView>(FindObjectsSortMode.None).Length > 0;

        private static void OpenSoundTab()
        {
            TestGame.Boot();
            TestGame.Click("Настройки");
            TestGame.Click("Звук");
        }

        [Fact]
        public void AppliedVolumeReachesTheMixerIsSavedAndComesBackOnTheNextStart()
        {
            OpenSoundTab();
            // The language dropdown sits on another tab, so it must be inactive once the sound tab
            // is open.
            Assert.False(TestGame.Find<TMP_Dropdown>("Language").isActiveAndEnabled);

            // From the tab to the master volume, down to the music, one step up.
            TestGame.Press("d");
            TestGame.Press("s");
            TestGame.Press("d");
            TestGame.Click("Применить");
            // Saving is awaited file work, so frames run until the file appears.
            TestGame.WaitUntil(() => File.Exists(SaveFile));

            // One step up from the default 0.8 gives 0.9.
            Assert.Equal(0.9f, AudioService.Current.MusicVolume, 3);
            // Matches literal text, so it depends on the serializer writing a space after the
            // colon.
            Assert.Contains("\"MusicVolume\": 0.9", File.ReadAllText(SaveFile));

            // Restart keeps the save folder, so the value must come back from the file.
            TestGame.Restart();
            Assert.Equal(0.9f, AudioService.Current.MusicVolume, 3);
            TestGame.Click("Настройки");
            TestGame.Click("Звук");
            Assert.Equal(0.9f, Music.value, 3);
        }

        [Fact]
        public void CloseAndTheCancelKeyLeaveTheSettingsUnchanged()
        {
            OpenSoundTab();
            // Moving the slider alone leaves the mixer and the file untouched until Apply.
            Music.value = 0.3f;

            TestGame.Click("Закрыть");
            Assert.False(PopupOpen);
            // Focus must return to the button that opened the popup.
            Assert.Equal("SettingsButton", EventSystem.current.currentSelectedGameObject.name);
            Assert.Equal(0.8f, AudioService.Current.MusicVolume, 3);
            Assert.False(File.Exists(SaveFile));

            TestGame.Click("Настройки");
            TestGame.Press("escape");
            Assert.False(PopupOpen);
        }

        [Fact]
        public void ResetRestoresTheDefaultsOfTheCurrentTabOnly()
        {
            OpenSoundTab();
            Music.value = 0.3f;
            TestGame.Find<Slider>("MouseSensitivity").value = 3f;

            TestGame.Click("Сбросить");

            Assert.Equal(0.8f, Music.value, 3);
            // Sensitivity belongs to another tab, so resetting the sound tab keeps its 3.
            Assert.Equal(3f, TestGame.Find<Slider>("MouseSensitivity").value);
        }

        [Fact]
        public void FailedSaveRollsTheAppliedSettingsBack()
        {
            OpenSoundTab();
            // A directory at the file's path makes the save fail.
            Directory.CreateDirectory(SaveFile);
            Music.value = 0.3f;

            TestGame.Click("Применить");
            TestGame.WaitUntil(() => TestGame.Log.Exists(line => line.Contains("Could not save settings")));

            // After the failure, the volume is back at 0.8 and Apply stays usable.
            Assert.Equal(0.8f, AudioService.Current.MusicVolume, 3);
            Assert.True(TestGame.Find<Button>("ApplyButton").interactable);
        }

        [Fact]
        public void SavedValuesAreCorrectedAndABrokenFileFallsBackToDefaults()
        {
            TestGame.Reset();
            // Each value is out of range or unknown; the asserts below expect 1.5 to become 1, -1
            // to become 0, width 320 to become 640, "xx" to become Русский, and sensitivity 99 to
            // become 5.
            File.WriteAllText(SaveFile, "{ \"LanguageCode\": \"xx\", \"ScreenMode\": 3, \"ResolutionWidth\": 320, \"ResolutionHeight\": 900, " +
                "\"FrameRateLimit\": 60, \"MusicVolume\": 1.5, \"SfxVolume\": -1, \"MouseSensitivity\": 99 }");
            TestGame.Restart();

            Assert.Equal(1f, AudioService.Current.MusicVolume, 3);
            Assert.Equal(0f, AudioService.Current.SoundVolume, 3);
            Assert.Equal(640, Screen.width);
            TestGame.Click("Настройки");
            Assert.Equal("Русский", TestGame.Find<TMP_Dropdown>("Language").captionText.text);
            Assert.Equal(5f, TestGame.Find<Slider>("MouseSensitivity").value);

            // Unreadable JSON, then JSON that the settings validator rejects.
            foreach (string invalid in new[] { "{ broken", "{ \"ResolutionWidth\": 0, \"ResolutionHeight\": 600 }" })
            {
                File.WriteAllText(SaveFile, invalid);
                TestGame.Restart();
                // Both inputs must be logged as invalid and replaced by defaults, so music returns
                // to 0.8.
                Assert.Contains(TestGame.Log, line => line.StartsWith("Warning: Saved settings are invalid"));
                Assert.Equal(0.8f, AudioService.Current.MusicVolume, 3);
            }
        }

        [Fact]
        public void ChosenLanguageRelabelsTheMenuAndTheTableTexts()
        {
            TestGame.Boot();
            TestGame.Click("Настройки");

            TestGame.Click("Русский");
            TestGame.Click("English");
            TestGame.Click("Применить");
            TestGame.WaitUntil(() => File.Exists(SaveFile));
            TestGame.Click("Close");

            // Once English is applied, the menu and the exit prompt must show English texts.
            Assert.Contains("[Play]\n[Settings]\n[Exit]", Host.Program.Screen());
            TestGame.Click("Exit");
            Assert.Contains("Quit the game?", Host.Program.Screen());
        }

        /// <summary>Gives a source as "language:area.source", in the language the test switches to.</summary>
        private sealed class TaggingLocalizer : ITextLocalizer
        {
            private string _language = "ru";

            public event System.Action Changed;

            public string Get(string area, string source) => $"{_language}:{area}.{source}";

            public void Switch(string language)
            {
                _language = language;
                // Fired after the language changes, so handlers read the new one.
                Changed?.Invoke();
            }
        }

        [Fact]
        public void APanelBoundTwiceStillTranslatesItsTextsAndOptionsFromTheirSources()
        {
            TestGame.Reset();
            var localizer = new TaggingLocalizer();
            var panel = new GameObject("Panel");
            TMP_Text title = new GameObject("Title").AddComponent<TextMeshProUGUI>();
            title.transform.SetParent(panel.transform);
            // The text's starting value serves as its source key.
            title.text = "Settings.Title";
            var quality = new GameObject("Quality").AddComponent<TMP_Dropdown>();
            quality.transform.SetParent(panel.transform);
            quality.AddOptions(new List<string> { "Low", "High" });

            LocalizedViewText.Bind(panel, localizer);
            // Binding again must not translate already translated text: the result
            // "en:UI.Settings.Title" shows that each text and option is still built from its first
            // source, not from "ru:UI.Settings.Title".
            LocalizedViewText.Bind(panel, localizer);
            localizer.Switch("en");

            Assert.Equal("en:UI.Settings.Title", title.text);
            Assert.Equal(new[] { "en:UI.Low", "en:UI.High" }, quality.options.Select(option => option.text));
        }
    }
}
