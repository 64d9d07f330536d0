// Stand-in for Input System (devices and update): keyboard and mouse controls set by InputDriver, the per-frame input update.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The input update runs on Engine.EarlyUpdate: InputDriver's pending state is applied to the devices,
    /// every enabled action is updated from its bindings (callbacks fire here), then onAfterUpdate is raised.
    /// </summary>
    public static class InputSystem
    {
        internal static long s_UpdateCount; // never reset, so stale "this frame" marks can't match again
        private static readonly List<InputAction> s_Enabled = new List<InputAction>();

        public static event Action onAfterUpdate;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Engine.EarlyUpdate += Update;
            Engine.Resetting += ResetAll;
        }

        internal static void Register(InputAction action, bool enabled)
        {
            if (enabled) s_Enabled.Add(action); else s_Enabled.Remove(action);
        }

        public static void Update()
        {
            long update = ++s_UpdateCount;
            InputDriver.Apply(update);
            foreach (var action in s_Enabled.ToArray())
                if (action.enabled) action.Update(update);
            var handlers = onAfterUpdate;
            if (handlers == null) return;
            foreach (Action h in handlers.GetInvocationList())
            {
                try { h(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static void ResetAll()
        {
            foreach (var action in s_Enabled.ToArray()) action.Clear();
            s_Enabled.Clear();
            onAfterUpdate = null;
            InputDriver.Clear();
        }
    }

    /// <summary>
    /// Stand-in only: sets the devices' state, applied at the next input update. Control names are the Input System's
    /// ("w", "space", "escape", "enter", "upArrow", "leftButton", "rightButton"), or full paths such as "&lt;Keyboard&gt;/w".
    /// </summary>
    public static class InputDriver
    {
        private static readonly HashSet<ButtonControl> s_Held = new HashSet<ButtonControl>();
        private static readonly HashSet<ButtonControl> s_Taps = new HashSet<ButtonControl>();
        private static readonly HashSet<ButtonControl> s_ReleaseNext = new HashSet<ButtonControl>();
        private static Vector2 s_Delta;
        private static Vector2? s_Position;

        public static void Press(string control) { var c = Find(control); s_Held.Add(c); s_ReleaseNext.Remove(c); }
        public static void Release(string control) { var c = Find(control); s_Held.Remove(c); s_Taps.Remove(c); }
        /// <summary>Down at the next update, up at the one after.</summary>
        public static void Tap(string control) => s_Taps.Add(Find(control));
        /// <summary>Mouse delta for the next update only; the position is not moved by it.</summary>
        public static void MoveMouse(Vector2 delta) => s_Delta += delta;
        public static void SetMousePosition(Vector2 position) => s_Position = position;

        private static ButtonControl Find(string control) =>
            InputControlPath.Resolve(control) as ButtonControl ?? throw new ArgumentException($"Unknown input control '{control}'", nameof(control));

        internal static void Clear()
        {
            s_Held.Clear(); s_Taps.Clear(); s_ReleaseNext.Clear(); s_Delta = default; s_Position = null;
            Keyboard.current.Clear();
            Mouse.current.Clear();
        }

        internal static void Apply(long update)
        {
            foreach (var c in s_ReleaseNext) s_Held.Remove(c);
            s_ReleaseNext.Clear();
            foreach (var c in s_Taps) { s_Held.Add(c); s_ReleaseNext.Add(c); }
            s_Taps.Clear();
            Keyboard.current.Apply(s_Held, update);
            Mouse.current.Apply(s_Held, update, s_Delta, s_Position);
            s_Delta = default;
            s_Position = null;
        }
    }

    public abstract class InputControl
    {
        internal abstract Vector2 ReadVector();
    }

    public class Mouse
    {
        private static Mouse s_Current;
        /// <summary>
        /// Always creates a mouse, so current is never null here; in the Input System,
        /// Mouse.current is null while no mouse is connected.
        /// </summary>
        public static Mouse current => s_Current ??= new Mouse();

        public ButtonControl leftButton { get; }
        public Vector2Control position { get; }
        // Read only through the bindings ("<Mouse>/rightButton", "<Mouse>/delta", "<Mouse>/scroll").
        private readonly ButtonControl _rightButton;
        private readonly Vector2Control _delta, _scroll;
        private readonly Dictionary<string, InputControl> _children = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        private Mouse()
        {
            leftButton = Add(new ButtonControl(), "leftButton");
            _rightButton = Add(new ButtonControl(), "rightButton");
            position = Add(new Vector2Control(), "position");
            _delta = Add(new Vector2Control(), "delta");
            _scroll = Add(new Vector2Control(), "scroll");
        }

        private T Add<T>(T control, string name) where T : InputControl
        {
            _children[name] = control;
            return control;
        }

        internal InputControl GetChild(string name) => _children.TryGetValue(name, out var c) ? c : null;

        internal void Apply(HashSet<ButtonControl> held, long update, Vector2 delta, Vector2? position)
        {
            leftButton.Set(held.Contains(leftButton), update);
            _rightButton.Set(held.Contains(_rightButton), update);
            // Scroll is never written in this stub and stays at zero, unlike a real mouse, whose
            // scroll control follows the wheel.
            _delta.value = delta;
            if (position.HasValue) this.position.value = position.Value;
        }

        internal void Clear()
        {
            leftButton.Clear(); _rightButton.Clear();
            position.value = _delta.value = _scroll.value = default;
        }
    }

    public class Keyboard
    {
        private static Keyboard s_Current;
        /// <summary>
        /// The keyboard is likewise created on demand and is never null here, while the real
        /// Keyboard.current is null when no keyboard is present.
        /// </summary>
        public static Keyboard current => s_Current ??= new Keyboard();

        // The keys that the game's bindings and the host's documented commands use, by their control names.
        private static readonly string[] KeyNames =
            { "w", "a", "s", "d", "e", "q", "r", "f", "space", "enter", "escape", "tab", "upArrow", "downArrow", "leftArrow", "rightArrow" };

        private readonly Dictionary<string, ButtonControl> _keys = new Dictionary<string, ButtonControl>(StringComparer.OrdinalIgnoreCase);

        private Keyboard()
        {
            // Only the keys in KeyNames get a control, so a binding to any other key resolves to
            // null and never actuates; the real Keyboard has a control for every key.
            foreach (var n in KeyNames) _keys[n] = new ButtonControl();
        }

        internal InputControl GetChild(string name) => _keys.TryGetValue(name, out var c) ? c : null;

        public ButtonControl eKey => _keys["e"];
        public ButtonControl qKey => _keys["q"];

        internal void Apply(HashSet<ButtonControl> held, long update)
        {
            foreach (var k in _keys.Values) k.Set(held.Contains(k), update);
        }

        internal void Clear() { foreach (var c in _keys.Values) c.Clear(); }
    }

    /// <summary>Binding paths to controls: "&lt;Keyboard&gt;/w", "&lt;Mouse&gt;/position", or a bare control name.
    /// Other devices have no control here and never actuate.</summary>
    internal static class InputControlPath
    {
        public static InputControl Resolve(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            path = path.Trim();
            var m = Regex.Match(path, @"^<(\w+)>/(.+)$");
            if (!m.Success) return Keyboard.current.GetChild(path) ?? Mouse.current.GetChild(path);
            string control = m.Groups[2].Value;
            return m.Groups[1].Value.ToLowerInvariant() switch
            {
                "keyboard" => Keyboard.current.GetChild(control),
                "mouse" => Mouse.current.GetChild(control),
                _ => null,
            };
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        public const float PressPoint = 0.5f;
        private bool _pressed;
        private long _downUpdate = -1, _upUpdate = -1;

        public bool isPressed => _pressed;
        public bool wasPressedThisFrame => _downUpdate == InputSystem.s_UpdateCount;
        public bool wasReleasedThisFrame => _upUpdate == InputSystem.s_UpdateCount;
        internal override Vector2 ReadVector() => new Vector2(_pressed ? 1f : 0f, 0f);

        internal void Set(bool pressed, long update)
        {
            if (pressed && !_pressed) _downUpdate = update;
            if (!pressed && _pressed) _upUpdate = update;
            _pressed = pressed;
        }

        internal void Clear() { _pressed = false; _downUpdate = _upUpdate = -1; }
    }

    public class Vector2Control : InputControl
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
        internal override Vector2 ReadVector() => value;
    }
}
