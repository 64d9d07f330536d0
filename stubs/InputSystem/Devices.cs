// Stand-in for Input System (devices and update): keyboard, mouse and pointer controls set by InputDriver, the per-frame input update.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
    /// ("w", "space", "escape", "enter", "leftShift", "upArrow", "f1", "1", "leftButton", "rightButton", "middleButton"),
    /// or full paths such as "&lt;Keyboard&gt;/w".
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
        /// <summary>Mouse (and pointer) delta for the next update only; the position is not moved by it.</summary>
        public static void MoveMouse(Vector2 delta) => s_Delta += delta;
        public static void SetMousePosition(Vector2 position) => s_Position = position;
        /// <summary>Releases everything at the next update.</summary>
        public static void Reset() { s_Held.Clear(); s_Taps.Clear(); s_ReleaseNext.Clear(); s_Delta = default; s_Position = null; }

        private static ButtonControl Find(string control) =>
            InputControlPath.Resolve(control) as ButtonControl ?? throw new ArgumentException($"Unknown input control '{control}'", nameof(control));

        internal static void Clear()
        {
            Reset();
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
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        public string path => device == null || device == this ? "/" + name : $"/{device.name}/{name}";
        public string displayName => name;
        internal abstract Vector2 ReadVector();
        public float EvaluateMagnitude() => this is Vector2Control ? ReadVector().magnitude : Mathf.Abs(ReadVector().x);
        public override string ToString() => $"{GetType().Name}:{path}";
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class InputDevice : InputControl
    {
        internal override Vector2 ReadVector() => default;
        internal virtual InputControl GetChild(string name) => null;
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; protected set; }
        public Vector2Control delta { get; protected set; }
        public ButtonControl press { get; protected set; }
        public static Pointer current => Mouse.current;
    }

    public class Mouse : Pointer
    {
        private static Mouse s_Current;
        public static new Mouse current => s_Current ??= new Mouse();

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control scroll { get; }
        private readonly Dictionary<string, InputControl> _children = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        private Mouse()
        {
            name = "Mouse";
            leftButton = Add(new ButtonControl(), "leftButton");
            rightButton = Add(new ButtonControl(), "rightButton");
            middleButton = Add(new ButtonControl(), "middleButton");
            position = Add(new Vector2Control(), "position");
            delta = Add(new Vector2Control(), "delta");
            scroll = Add(new Vector2Control(), "scroll");
            press = leftButton;
            _children["press"] = leftButton;
        }

        private T Add<T>(T control, string name) where T : InputControl
        {
            control.name = name; control.device = this; _children[name] = control;
            if (control is Vector2Control v) { _children[name + "/x"] = v.x; _children[name + "/y"] = v.y; }
            return control;
        }

        internal override InputControl GetChild(string name) => _children.TryGetValue(name, out var c) ? c : null;

        internal void Apply(HashSet<ButtonControl> held, long update, Vector2 delta, Vector2? position)
        {
            leftButton.Set(held.Contains(leftButton), update);
            rightButton.Set(held.Contains(rightButton), update);
            middleButton.Set(held.Contains(middleButton), update);
            this.delta.value = delta;
            if (position.HasValue) this.position.value = position.Value;
        }

        internal void Clear()
        {
            leftButton.Clear(); rightButton.Clear(); middleButton.Clear();
            position.value = delta.value = scroll.value = default;
        }
    }

    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock,
        NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class Keyboard : InputDevice
    {
        private static Keyboard s_Current;
        public static Keyboard current => s_Current ??= new Keyboard();

        private readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();
        private readonly Dictionary<string, ButtonControl> _byName = new Dictionary<string, ButtonControl>(StringComparer.OrdinalIgnoreCase);

        private Keyboard()
        {
            name = "Keyboard";
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None) continue;
                string n = key.ToString();
                // Control names: Digit1 -> "1", LeftShift -> "leftShift", A -> "a".
                n = n.StartsWith("Digit") ? n.Substring(5) : char.ToLowerInvariant(n[0]) + n.Substring(1);
                var control = new KeyControl { keyCode = key, name = n, device = this };
                _keys[key] = control;
                _byName[n] = control;
            }
            // Synthetic controls: pressed while either side (or any key) is.
            foreach (var n in new[] { "shift", "ctrl", "alt", "anyKey" }) _byName[n] = new ButtonControl { name = n, device = this };
        }

        public KeyControl this[Key key] => _keys.TryGetValue(key, out var k) ? k : throw new ArgumentOutOfRangeException(nameof(key));
        internal override InputControl GetChild(string name) => _byName.TryGetValue(name, out var c) ? c : null;

        public ButtonControl anyKey => _byName["anyKey"];
        public ButtonControl shiftKey => _byName["shift"];
        public ButtonControl ctrlKey => _byName["ctrl"];
        public ButtonControl altKey => _byName["alt"];
        public KeyControl aKey => this[Key.A]; public KeyControl bKey => this[Key.B]; public KeyControl cKey => this[Key.C]; public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E]; public KeyControl fKey => this[Key.F]; public KeyControl gKey => this[Key.G]; public KeyControl hKey => this[Key.H];
        public KeyControl iKey => this[Key.I]; public KeyControl jKey => this[Key.J]; public KeyControl kKey => this[Key.K]; public KeyControl lKey => this[Key.L];
        public KeyControl mKey => this[Key.M]; public KeyControl nKey => this[Key.N]; public KeyControl oKey => this[Key.O]; public KeyControl pKey => this[Key.P];
        public KeyControl qKey => this[Key.Q]; public KeyControl rKey => this[Key.R]; public KeyControl sKey => this[Key.S]; public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U]; public KeyControl vKey => this[Key.V]; public KeyControl wKey => this[Key.W]; public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y]; public KeyControl zKey => this[Key.Z];
        public KeyControl digit1Key => this[Key.Digit1]; public KeyControl digit2Key => this[Key.Digit2]; public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4]; public KeyControl digit5Key => this[Key.Digit5]; public KeyControl digit6Key => this[Key.Digit6];
        public KeyControl digit7Key => this[Key.Digit7]; public KeyControl digit8Key => this[Key.Digit8]; public KeyControl digit9Key => this[Key.Digit9];
        public KeyControl digit0Key => this[Key.Digit0];
        public KeyControl spaceKey => this[Key.Space]; public KeyControl enterKey => this[Key.Enter]; public KeyControl escapeKey => this[Key.Escape];
        public KeyControl tabKey => this[Key.Tab]; public KeyControl backspaceKey => this[Key.Backspace]; public KeyControl deleteKey => this[Key.Delete];
        public KeyControl leftShiftKey => this[Key.LeftShift]; public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl]; public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftAltKey => this[Key.LeftAlt]; public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl upArrowKey => this[Key.UpArrow]; public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow]; public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl f1Key => this[Key.F1]; public KeyControl f2Key => this[Key.F2]; public KeyControl f3Key => this[Key.F3]; public KeyControl f4Key => this[Key.F4];
        public KeyControl f5Key => this[Key.F5]; public KeyControl f6Key => this[Key.F6]; public KeyControl f7Key => this[Key.F7]; public KeyControl f8Key => this[Key.F8];
        public KeyControl f9Key => this[Key.F9]; public KeyControl f10Key => this[Key.F10]; public KeyControl f11Key => this[Key.F11]; public KeyControl f12Key => this[Key.F12];

        internal void Apply(HashSet<ButtonControl> held, long update)
        {
            bool any = false;
            foreach (var k in _keys.Values) { bool down = held.Contains(k); k.Set(down, update); any |= down; }
            _byName["shift"].Set(leftShiftKey.isPressed || rightShiftKey.isPressed, update);
            _byName["ctrl"].Set(leftCtrlKey.isPressed || rightCtrlKey.isPressed, update);
            _byName["alt"].Set(leftAltKey.isPressed || rightAltKey.isPressed, update);
            _byName["anyKey"].Set(any, update);
        }

        internal void Clear() { foreach (var c in _byName.Values) c.Clear(); }
    }

    /// <summary>Binding paths to controls: "&lt;Keyboard&gt;/w", "&lt;Mouse&gt;/scroll/y", "&lt;Pointer&gt;/position", "*/{Submit}", or a bare control name.
    /// Other devices (Gamepad, Touchscreen, XR...) have no control here and never actuate.</summary>
    internal static class InputControlPath
    {
        public static InputControl Resolve(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            path = path.Trim();
            var usage = Regex.Match(path, @"^\*/\{(\w+)\}$");
            if (usage.Success)
                return usage.Groups[1].Value.ToLowerInvariant() switch
                {
                    "submit" => Keyboard.current.enterKey,
                    "cancel" => Keyboard.current.escapeKey,
                    _ => null,
                };
            var m = Regex.Match(path, @"^<(\w+)>/(.+)$");
            if (!m.Success) m = Regex.Match(path, @"^/?(Keyboard|Mouse|Pointer)/(.+)$", RegexOptions.IgnoreCase);
            if (!m.Success) return Keyboard.current.GetChild(path) ?? Mouse.current.GetChild(path);
            string control = m.Groups[2].Value;
            return m.Groups[1].Value.ToLowerInvariant() switch
            {
                "keyboard" => Keyboard.current.GetChild(control),
                "mouse" or "pointer" => Mouse.current.GetChild(control),
                _ => null,
            };
        }
    }

    /// <summary>Binding/action processors: invert, invertVector2(invertX,invertY), scale(factor), scaleVector2(x,y), normalizeVector2, clamp(min,max).</summary>
    internal static class InputProcessors
    {
        public static Vector2 Apply(string processors, Vector2 v, bool isVector)
        {
            if (string.IsNullOrWhiteSpace(processors)) return v;
            foreach (Match m in Regex.Matches(processors, @"(\w+)\s*(?:\(([^)]*)\))?"))
            {
                var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var part in m.Groups[2].Value.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = part.Split('=');
                    if (kv.Length == 2) args[kv[0].Trim()] = kv[1].Trim();
                }
                float F(string key, float def) => args.TryGetValue(key, out var s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : def;
                bool B(string key, bool def) => args.TryGetValue(key, out var s) ? s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1" : def;
                switch (m.Groups[1].Value.ToLowerInvariant())
                {
                    case "invert": v = new Vector2(-v.x, isVector ? -v.y : v.y); break;
                    case "invertvector2": v = new Vector2(B("invertX", true) ? -v.x : v.x, B("invertY", true) ? -v.y : v.y); break;
                    case "scale": v = new Vector2(v.x * F("factor", 1f), isVector ? v.y * F("factor", 1f) : v.y); break;
                    case "scalevector2": v = new Vector2(v.x * F("x", 1f), v.y * F("y", 1f)); break;
                    case "normalizevector2": if (v.sqrMagnitude > 0f) v = v.normalized; break;
                    case "clamp": v = new Vector2(Mathf.Clamp(v.x, F("min", 0f), F("max", 0f)), v.y); break;
                }
            }
            return v;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal Func<float> getter;
        public override float ReadValue() => getter?.Invoke() ?? 0f;
        internal override Vector2 ReadVector() => new Vector2(ReadValue(), 0f);
    }

    public class ButtonControl : AxisControl
    {
        public const float PressPoint = 0.5f;
        private bool _pressed;
        private long _downUpdate = -1, _upUpdate = -1;

        public bool isPressed => _pressed;
        public bool wasPressedThisFrame => _downUpdate == InputSystem.s_UpdateCount;
        public bool wasReleasedThisFrame => _upUpdate == InputSystem.s_UpdateCount;
        public override float ReadValue() => _pressed ? 1f : 0f;

        internal void Set(bool pressed, long update)
        {
            if (pressed && !_pressed) _downUpdate = update;
            if (!pressed && _pressed) _upUpdate = update;
            _pressed = pressed;
        }

        internal void Clear() { _pressed = false; _downUpdate = _upUpdate = -1; }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;
        public AxisControl x { get; }
        public AxisControl y { get; }
        public Vector2Control()
        {
            x = new AxisControl { name = "x", getter = () => value.x };
            y = new AxisControl { name = "y", getter = () => value.y };
        }
        public override Vector2 ReadValue() => value;
        internal override Vector2 ReadVector() => value;
    }
}
