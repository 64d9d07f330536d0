using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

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
            Log.Clear();
        }

        /// <summary>
        /// Boots from GameEntryPoint, as the host does, and runs until the main menu has started.
        /// </summary>
        public static void Boot()
        {
            Reset();
            Host.Program.Start();
            Host.Program.Wait(3f);
        }

        /// <summary>
        /// A pointer click on the active button with this label, then a few frames.
        /// </summary>
        public static void Click(string label)
        {
            UnityEngine.UI.Button button = UnityEngine.Object.FindObjectsByType<UnityEngine.UI.Button>(FindObjectsSortMode.None)
                .Single(b => b.GetComponentInChildren<TMPro.TMP_Text>().text == label);
            UnityEngine.EventSystems.PointerDriver.Click(button.gameObject);
            Host.Program.Wait(0.5f);
        }

        public static T Await<T>(Task<T> task)
        {
            for (int frame = 0; !task.IsCompleted && frame < 600; frame++)
                Engine.Step(Host.Program.FrameTime);

            return task.GetAwaiter().GetResult();
        }
    }
}
