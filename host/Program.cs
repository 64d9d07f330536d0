// The start: stands in for the Unity player. It boots the entry scene, gives the stand-in engine
// the minimal scenes, runs frames and turns typed commands into keyboard and mouse input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using _Project.Develop.Runtime.Infrastructure.EntryPoint;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        public const float FrameTime = 1f / 60f;

        /// <summary>
        /// The player runs frames in real time; tests run them as fast as they can.
        /// </summary>
        private static bool _realTime;

        public static int Main(string[] args)
        {
            TextReader commands = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            _realTime = true;

            Start();

            string line;
            while (!Application.QuitRequested && (line = commands.ReadLine()) != null)
            {
                if (!Run(line.Trim()))
                    break;
            }

            Console.WriteLine("Host: the game has ended.");
            return 0;
        }

        /// <summary>
        /// Registers the scenes and creates the entry scene's only object, as the first scene would.
        /// </summary>
        public static void Start()
        {
            RegisterScenes();
            Engine.Boot();
            new GameObject("GameEntryPoint").AddComponent<GameEntryPoint>();
        }

        /// <summary>
        /// Each scene holds only the objects without which its bootstrap cannot start; they ship as
        /// prefab files under Resources/Scenes.
        /// </summary>
        public static void RegisterScenes()
        {
            foreach (string scene in new[] { "MainScene", "GameplayScene" })
                SceneManager.RegisterScene(scene, () => Instantiate(scene));
        }

        public static void Wait(float seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (float elapsed = 0f; elapsed < seconds && !Application.QuitRequested; elapsed += FrameTime)
            {
                Engine.Step(FrameTime);
                if (_realTime && clock.Elapsed.TotalSeconds < elapsed)
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(elapsed - clock.Elapsed.TotalSeconds));
            }
        }

        private static void Instantiate(string scene)
        {
            GameObject root = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/" + scene));
            root.name = scene;
        }

        private static bool Run(string line)
        {
            string[] parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
                return true;

            string argument = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "wait": Wait(float.Parse(argument, CultureInfo.InvariantCulture)); break;
                case "press": InputDriver.Press(Control(argument)); break;
                case "release": InputDriver.Release(Control(argument)); break;
                case "tap": InputDriver.Tap(Control(argument)); break;
                case "look":
                    float[] delta = argument.Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    InputDriver.MoveMouse(new Vector2(delta[0], delta[1]));
                    Engine.Step(FrameTime);
                    break;
                case "click": Click(argument); break;
                case "screen": Console.Write(Screen()); break;
                case "quit": return false;
                default: Console.WriteLine($"Host: unknown command '{line}'."); break;
            }

            return true;
        }

        private static string Control(string key) => key == "mouse" ? "leftButton" : key;

        /// <summary>
        /// Clicks a button by its label, a dropdown by its caption or an open dropdown list's item by its label.
        /// </summary>
        private static void Click(string label)
        {
            Selectable target = UnityEngine.Object.FindObjectsByType<Selectable>(FindObjectsSortMode.None)
                .FirstOrDefault(s => s.isActiveAndEnabled && s.IsInteractable() && HasLabel(s, label));

            if (target == null)
            {
                Console.WriteLine($"Host: no active button '{label}'.");
                return;
            }

            PointerDriver.Click(target.gameObject);
            Engine.Step(FrameTime);
        }

        /// <summary>
        /// Every active, visible text and button label in hierarchy order, and the main camera.
        /// </summary>
        public static string Screen()
        {
            var output = new System.Text.StringBuilder("--- screen ---\n");
            foreach (GameObject root in Roots())
                foreach (Component item in root.GetComponentsInChildren<Component>())
                    if (Visible(item.transform) && Describe(item) is string line)
                        output.AppendLine(line);

            Camera camera = Camera.main;
            if (camera != null)
                output.AppendLine($"camera at {camera.transform.position} facing {camera.transform.forward}");

            return output.Append("--------------\n").ToString();
        }

        /// <summary>
        /// A text as the player reads it (a button's label in brackets), or a slider's or toggle's state.
        /// </summary>
        private static string Describe(Component item) => item switch
        {
            TMP_Text text when text.isActiveAndEnabled && !string.IsNullOrWhiteSpace(text.text) =>
                text.GetComponentInParent<Button>() != null ? $"[{text.text}]" : text.text,
            Slider slider when slider.isActiveAndEnabled => $"{slider.name}: {slider.value.ToString("0.##", CultureInfo.InvariantCulture)}",
            Toggle toggle when toggle.isActiveAndEnabled => $"{toggle.name}: {(toggle.isOn ? "on" : "off")}",
            _ => null
        };

        /// <summary>
        /// A button or toggle shown with this label, or a dropdown showing it as its caption.
        /// </summary>
        public static bool HasLabel(Selectable selectable, string label) =>
            (selectable is Button or TMP_Dropdown or Toggle) && Label(selectable) == label;

        private static string Label(Selectable selectable)
        {
            TMP_Text text = selectable is TMP_Dropdown dropdown ? dropdown.captionText : selectable.GetComponentInChildren<TMP_Text>();
            return text != null ? text.text : selectable.name;
        }

        private static bool Visible(Transform transform)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.TryGetComponent(out CanvasGroup group) && group.alpha <= 0f)
                    return false;

            return true;
        }

        private static GameObject[] Roots()
        {
            return UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID)
                .Where(t => t.parent == null && t.gameObject.activeInHierarchy)
                .Select(t => t.gameObject)
                .ToArray();
        }
    }
}
