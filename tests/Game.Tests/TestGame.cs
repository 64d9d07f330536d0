using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Days;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tests
{
    /// <summary>
    /// Runs the game as the host does: a fresh engine and save folder per test, and frames.
    /// </summary>
    public static class TestGame
    {
        public static readonly List<string> Log = new List<string>();

        static TestGame()
        {
            Debug.Echo = false;
            Debug.Logged += (type, message) => Log.Add(type + ": " + message);
        }

        public static void Reset()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Directory.CreateTempSubdirectory().FullName);
            Engine.Reset();
        }

        /// <summary>
        /// Boots from GameEntryPoint, as the host does, and runs until the main menu has started.
        /// </summary>
        public static void Boot()
        {
            Reset();
            Restart();
        }

        /// <summary>
        /// A new start of the game on the same save folder.
        /// </summary>
        public static void Restart()
        {
            Engine.Reset();
            Log.Clear();
            Host.Program.Start();
            WaitUntil(() => Log.Contains("Log: Старт основной сцены"));
        }

        /// <summary>
        /// Runs frames until the condition holds. Frames here take no real time, so each one also
        /// gives awaited file work (settings load and save) a moment to finish, as a real frame would.
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            for (int frame = 0; frame < 3000 && !condition(); frame++)
            {
                Engine.Step(Host.Program.FrameTime);
                System.Threading.Thread.Sleep(1);
            }

            Xunit.Assert.True(condition(), "The game did not reach the expected state.");
        }

        /// <summary>
        /// Boots and starts a new run from the menu's Play, up to the gameplay scene's start.
        /// </summary>
        public static void Play()
        {
            Boot();
            Click("Играть");
            WaitUntil(() => Log.Contains("Log: Игровая сцена запущена"));
        }

        public static Transform Eyes => Camera.main.transform;

        public static DayCycleController Day => Find<DayCycleController>("DayCycle");

        public static void Hold(string key, float seconds)
        {
            InputDriver.Press(key);
            Host.Program.Wait(seconds);
            InputDriver.Release(key);
            Host.Program.Wait(0.2f);
        }

        public static void Look(float dx, float dy)
        {
            InputDriver.MoveMouse(new Vector2(dx, dy));
            Host.Program.Wait(0.1f);
        }

        /// <summary>
        /// Reads or sets a field the game keeps to itself, where it offers no other way to see or
        /// link it (as a scene would hold the link).
        /// </summary>
        public static object Field(object target, string name) => FieldOf(target, name).GetValue(target);

        public static void SetField(object target, string name, object value) => FieldOf(target, name).SetValue(target, value);

        private static FieldInfo FieldOf(object target, string name)
            => target.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        public static void Press(string key)
        {
            UnityEngine.InputSystem.InputDriver.Tap(key);
            Host.Program.Wait(0.1f);
        }

        public static T Find<T>(string name) where T : Component
            => UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include).Single(item => item.name == name);

        public static string SavePath(string file) => Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_DIR"), file);

        /// <summary>
        /// A pointer click on the active button with this label, then a few frames.
        /// </summary>
        public static void Click(string label)
        {
            UnityEngine.UI.Selectable target = UnityEngine.Object.FindObjectsByType<UnityEngine.UI.Selectable>(FindObjectsSortMode.None)
                .Single(s => Host.Program.HasLabel(s, label));
            UnityEngine.EventSystems.PointerDriver.Click(target.gameObject);
            Host.Program.Wait(0.5f);
        }

        public static T Await<T>(Task<T> task)
        {
            WaitUntil(() => task.IsCompleted);
            return task.GetAwaiter().GetResult();
        }
    }
}
