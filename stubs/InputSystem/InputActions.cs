// Stand-in for Input System (actions): assets read from the Input System JSON, maps, actions with bindings and the performed callback.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    /// <summary>An asset of action maps. Built from the Input System JSON with <see cref="FromJson"/> (see the parser below for the shape).</summary>
    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> _maps = new List<InputActionMap>();

        // JSON: {"name","maps":[{"name","actions":[{"name","type","expectedControlType"}],
        //        "bindings":[{"name","path","action","isComposite","isPartOfComposite"}]}]}. Composite parts follow their composite binding.
        public static InputActionAsset FromJson(string json)
        {
            var root = JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"] ?? "";
            foreach (var m in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)m["name"]);
                foreach (var a in m["actions"] ?? new JArray())
                {
                    Enum.TryParse((string)a["type"] ?? "Value", true, out InputActionType type);
                    map.AddAction(new InputAction((string)a["name"], type, (string)a["expectedControlType"]));
                }
                foreach (var b in m["bindings"] ?? new JArray())
                    map.FindAction((string)b["action"])?.AddBinding((string)b["name"], (string)b["path"], (bool?)b["isComposite"] ?? false, (bool?)b["isPartOfComposite"] ?? false);
                asset._maps.Add(map);
            }
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Matches the map's name only; the real FindActionMap also accepts a map id.
            var map = _maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'");
            return map;
        }

        public void Disable() { foreach (var m in _maps) m.Disable(); }
    }

    public sealed class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public string name { get; }

        public InputActionMap(string name = null) { this.name = name ?? ""; }

        internal void AddAction(InputAction action) { _actions.Add(action); }

        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
        {
            // Matches the action's name only, whereas the Input System also matches action ids.
            var action = _actions.FirstOrDefault(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{nameOrId}' in map '{name}'");
            return action;
        }

        public void Enable() { foreach (var a in _actions) a.Enable(); }
        public void Disable() { foreach (var a in _actions) a.Disable(); }
    }

    public sealed class InputAction
    {
        /// <summary>The performed handlers' parameter; the game reads nothing from it.</summary>
        public struct CallbackContext
        {
        }

        private readonly List<Source> _sources = new List<Source>();
        private Vector2 _value;
        private bool _isVector, _actuated, _pressed;
        private long _pressedUpdate = -1, _performedUpdate = -1;

        public string name { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; }
        public bool enabled { get; private set; }

        /// <summary>
        /// Only performed exists in this stub; the started and canceled callbacks of the real
        /// InputAction are absent, so nothing is raised when a control is released.
        /// </summary>
        public event Action<CallbackContext> performed;

        public InputAction(string name = null, InputActionType type = default, string expectedControlType = null)
        {
            this.name = name ?? ""; this.type = type; this.expectedControlType = expectedControlType;
        }

        internal void AddBinding(string name, string path, bool isComposite, bool isPartOfComposite)
        {
            if (isPartOfComposite)
            {
                if (_sources.LastOrDefault() is Composite c) c.Add(name, InputControlPath.Resolve(path));
            }
            else if (isComposite) _sources.Add(new Composite(path));
            else _sources.Add(new Single(InputControlPath.Resolve(path)));
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            _value = default; _isVector = false;
            // Like the Input System, a control already held when a button is enabled does not trigger it
            // (no initial state check); Value actions do check, so they fire on the next update.
            float mag = Evaluate(out _, out _);
            _pressed = mag >= ButtonControl.PressPoint;
            _actuated = type != InputActionType.Value && _pressed;
            InputSystem.Register(this, true);
        }

        public void Disable()
        {
            if (!enabled) return;
            InputSystem.Register(this, false);
            Clear();
        }

        internal void Clear()
        {
            enabled = false; _value = default; _isVector = false;
            _actuated = _pressed = false;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            object result;
            // Mismatched reads are converted here: a Vector2 from a float action gives (value, 0),
            // and a float from a vector action gives its magnitude. The Input System instead
            // throws InvalidOperationException when the requested type does not match the
            // control's value type.
            if (typeof(TValue) == typeof(Vector2)) result = _isVector ? _value : new Vector2(_value.x, 0f);
            else if (typeof(TValue) == typeof(float)) result = _isVector ? _value.magnitude : _value.x;
            else throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{this}' (value type {(_isVector ? "Vector2" : "float")})");
            return (TValue)result;
        }

        public bool IsPressed() => enabled && _pressed;
        public bool WasPressedThisFrame() => enabled && _pressedUpdate == InputSystem.s_UpdateCount;
        public bool WasPerformedThisFrame() => enabled && _performedUpdate == InputSystem.s_UpdateCount;
        public override string ToString() => name;

        // The bound control with the largest actuation wins (the Input System's conflict resolution).
        private float Evaluate(out Vector2 value, out bool isVector)
        {
            value = default; isVector = expectedControlType == "Vector2";
            float best = 0f;
            foreach (var s in _sources)
            {
                var v = s.Read(out bool vec);
                if (vec) isVector = true;
                float mag = vec ? v.magnitude : Mathf.Abs(v.x);
                if (mag > best) { best = mag; value = v; }
            }
            return best;
        }

        // Runs once per input update for an enabled action. A button performs when pressed, a Value action
        // whenever its value changes while actuated, a PassThrough action on every change.
        internal void Update(long update)
        {
            float mag = Evaluate(out var v, out bool vec);
            bool pressed = mag >= ButtonControl.PressPoint;
            if (pressed && !_pressed) _pressedUpdate = update;
            _pressed = pressed;
            bool changed = v != _value;
            _value = v; _isVector = vec;
            bool perform = type == InputActionType.Button ? pressed && !_actuated
                : changed && (mag > 0f || type == InputActionType.PassThrough);
            if (type == InputActionType.Button) _actuated = pressed;
            if (!perform) return;
            _performedUpdate = update;
            // A throwing handler is logged and does not stop the others (as in the Input System).
            if (performed == null) return;
            foreach (Action<CallbackContext> h in performed.GetInvocationList())
            {
                try { h(default); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        private abstract class Source
        {
            public abstract Vector2 Read(out bool isVector);
        }

        private sealed class Single : Source
        {
            private readonly InputControl _control;
            public Single(InputControl control) { _control = control; }
            public override Vector2 Read(out bool isVector)
            {
                isVector = _control is Vector2Control;
                return _control?.ReadVector() ?? default;
            }
        }

        // 2DVector (up, down, left, right; normalized), 1DAxis (negative, positive).
        private sealed class Composite : Source
        {
            private readonly bool _isVector;
            private readonly Dictionary<string, List<InputControl>> _parts = new Dictionary<string, List<InputControl>>(StringComparer.OrdinalIgnoreCase);

            public Composite(string path) { _isVector = string.Equals(path, "2DVector", StringComparison.OrdinalIgnoreCase); }

            public void Add(string part, InputControl control)
            {
                if (!_parts.TryGetValue(part ?? "", out var list)) _parts[part ?? ""] = list = new List<InputControl>();
                list.Add(control);
            }

            // 1 while any control of the part is pressed.
            private float Part(string name) =>
                _parts.TryGetValue(name, out var list) && list.Any(c => c != null && Mathf.Abs(c.ReadVector().x) >= ButtonControl.PressPoint) ? 1f : 0f;

            public override Vector2 Read(out bool isVector)
            {
                isVector = _isVector;
                if (!_isVector) return new Vector2(Part("positive") - Part("negative"), 0f);
                var result = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                return result.sqrMagnitude > 0f ? result.normalized : result;
            }
        }
    }

    /// <summary>A reference object to an action (a ScriptableObject, so it can be destroyed).</summary>
    public class InputActionReference : ScriptableObject
    {
        private InputAction _action;
        public InputAction action => _action;
        public static InputActionReference Create(InputAction action)
        {
            if (action == null) return null;
            var reference = CreateInstance<InputActionReference>();
            reference._action = action;
            return reference;
        }
    }
}
