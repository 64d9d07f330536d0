// Stand-in for Input System (actions): assets read from the Input System JSON, maps, actions with bindings, phases and callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public struct InputBinding
    {
        public string name { get; set; }
        public Guid id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this = default;
            this.path = path; this.action = action; this.groups = groups; this.processors = processors; this.interactions = interactions; this.name = name;
        }

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        // A mask matches when each field it sets matches (groups: one of the binding's ';'-separated groups).
        internal bool Matches(InputBinding mask)
        {
            static bool Eq(string m, string v) => m == null || string.Equals(m, v, StringComparison.OrdinalIgnoreCase);
            if (!Eq(mask.name, name) || !Eq(mask.action, action) || (mask.path != null && !Eq(mask.path, effectivePath))) return false;
            if (mask.id != Guid.Empty && mask.id != id) return false;
            return mask.groups == null || (groups ?? "").Split(';').Any(g => mask.groups.Split(';').Contains(g, StringComparer.OrdinalIgnoreCase));
        }

        public override string ToString() => string.IsNullOrEmpty(action) ? effectivePath : $"{action}:{effectivePath}";
    }

    public struct InputControlScheme
    {
        public string name { get; }
        public string bindingGroup { get; }
        public InputControlScheme(string name, string bindingGroup = null) { this.name = name; this.bindingGroup = bindingGroup ?? name; }
    }

    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        InputBinding? bindingMask { get; set; }
        ReadOnlyArray<InputDevice>? devices { get; set; }
        ReadOnlyArray<InputControlScheme> controlSchemes { get; }
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
        int FindBinding(InputBinding bindingMask, out InputAction action);
    }

    /// <summary>An asset of action maps. Built from the Input System JSON with <see cref="FromJson"/> (see the parser below for the shape).</summary>
    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        private readonly List<InputActionMap> _maps = new List<InputActionMap>();
        private readonly List<InputControlScheme> _schemes = new List<InputControlScheme>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(_maps.ToArray());
        public ReadOnlyArray<InputControlScheme> controlSchemes => new ReadOnlyArray<InputControlScheme>(_schemes.ToArray());
        public InputBinding? bindingMask { get; set; } // kept, not applied
        public ReadOnlyArray<InputDevice>? devices { get; set; } // kept, not applied
        public bool enabled => _maps.Any(m => m.enabled);
        public IEnumerable<InputBinding> bindings => _maps.SelectMany(m => m.bindings);

        // JSON: {"name","maps":[{"name","id","actions":[{"name","type","id","expectedControlType","processors","interactions","initialStateCheck"}],
        //        "bindings":[{"name","id","path","interactions","processors","groups","action","isComposite","isPartOfComposite"}]}],
        //        "controlSchemes":[{"name","bindingGroup"}]}. Composite parts follow their composite binding.
        public static InputActionAsset FromJson(string json)
        {
            var root = JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"] ?? "";
            foreach (var m in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)m["name"]) { asset = asset, id = ParseId(m["id"]) };
                foreach (var a in m["actions"] ?? new JArray())
                {
                    Enum.TryParse((string)a["type"] ?? "Value", true, out InputActionType type);
                    var action = new InputAction((string)a["name"], type, null, (string)a["interactions"], (string)a["processors"], (string)a["expectedControlType"])
                    { id = ParseId(a["id"]), initialStateCheck = (bool?)a["initialStateCheck"] ?? false };
                    map.AddAction(action);
                }
                foreach (var b in m["bindings"] ?? new JArray())
                {
                    var binding = new InputBinding((string)b["path"], (string)b["action"], (string)b["groups"], (string)b["processors"], (string)b["interactions"], (string)b["name"])
                    { id = ParseId(b["id"]), isComposite = (bool?)b["isComposite"] ?? false, isPartOfComposite = (bool?)b["isPartOfComposite"] ?? false };
                    map.AddBinding(binding);
                }
                asset._maps.Add(map);
            }
            foreach (var s in root["controlSchemes"] ?? new JArray())
                asset._schemes.Add(new InputControlScheme((string)s["name"], (string)s["bindingGroup"]));
            return asset;
        }

        private static Guid ParseId(JToken t) => Guid.TryParse((string)t ?? "", out var g) ? g : Guid.NewGuid();

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var map = _maps.FirstOrDefault(m => InputActionMap.NameOrIdIs(m.name, m.id, nameOrId));
            if (map == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'");
            return map;
        }

        // "Map/Action" or an action name or id searched in every map.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction action = null;
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            if (slash > 0) action = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else foreach (var m in _maps) if ((action = m.FindAction(actionNameOrId)) != null) break;
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'");
            return action;
        }

        public int FindBinding(InputBinding mask, out InputAction action)
        {
            foreach (var m in _maps) { int i = m.FindBinding(mask, out action); if (i >= 0) return i; }
            action = null;
            return -1;
        }

        public int FindControlSchemeIndex(string name) => _schemes.FindIndex(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase));
        public InputControlScheme? FindControlScheme(string name) { int i = FindControlSchemeIndex(name); return i < 0 ? null : _schemes[i]; }
        public bool Contains(InputAction action) => action?.actionMap != null && _maps.Contains(action.actionMap);
        public void Enable() { foreach (var m in _maps) m.Enable(); }
        public void Disable() { foreach (var m in _maps) m.Disable(); }
        public IEnumerator<InputAction> GetEnumerator() => _maps.SelectMany(m => m.actions).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class InputActionMap : IInputActionCollection2, IDisposable
    {
        private readonly List<InputAction> _actions = new List<InputAction>();
        private readonly List<InputBinding> _bindings = new List<InputBinding>();

        public string name { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(_actions.ToArray());
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(_bindings.ToArray());
        IEnumerable<InputBinding> IInputActionCollection2.bindings => _bindings;
        public ReadOnlyArray<InputControlScheme> controlSchemes => asset != null ? asset.controlSchemes : default;
        public InputBinding? bindingMask { get; set; } // kept, not applied
        public ReadOnlyArray<InputDevice>? devices { get; set; } // kept, not applied
        public bool enabled => _actions.Any(a => a.enabled);

        public InputActionMap(string name = null) { this.name = name ?? ""; }

        internal static bool NameOrIdIs(string name, Guid id, string s) =>
            string.Equals(name, s, StringComparison.OrdinalIgnoreCase) || (Guid.TryParse(s?.Trim('{', '}') ?? "", out var g) && g == id);

        internal void AddAction(InputAction action) { action.actionMap = this; _actions.Add(action); }

        internal void AddBinding(InputBinding binding)
        {
            _bindings.Add(binding);
            FindAction(binding.action)?.AddBinding(binding);
        }

        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
        {
            var action = _actions.FirstOrDefault(a => NameOrIdIs(a.name, a.id, nameOrId));
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{nameOrId}' in map '{name}'");
            return action;
        }

        public int FindBinding(InputBinding mask, out InputAction action)
        {
            foreach (var a in _actions)
            {
                var b = a.m_Bindings;
                for (int i = 0; i < b.Count; i++) if (b[i].Matches(mask)) { action = a; return i; }
            }
            action = null;
            return -1;
        }

        public bool Contains(InputAction action) => action != null && action.actionMap == this;
        public void Enable() { foreach (var a in _actions) a.Enable(); }
        public void Disable() { foreach (var a in _actions) a.Disable(); }
        public void Dispose() => Disable();
        public IEnumerator<InputAction> GetEnumerator() => _actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => asset != null ? $"{asset.name}:{name}" : name;
    }

    public sealed class InputAction
    {
        public struct CallbackContext
        {
            private readonly Vector2 _value;
            private readonly bool _isVector;

            internal CallbackContext(InputAction action, InputActionPhase phase, InputControl control, Vector2 value, bool isVector)
            {
                this.action = action; this.phase = phase; this.control = control; _value = value; _isVector = isVector;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public InputControl control { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(_value, _isVector, action);
            public bool ReadValueAsButton() => (_isVector ? _value.magnitude : Mathf.Abs(_value.x)) >= ButtonControl.PressPoint;
            public object ReadValueAsObject() => _isVector ? _value : _value.x;
            public override string ToString() => $"{{ action={action} phase={phase} }}";
        }

        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        private readonly List<Source> _sources = new List<Source>();
        private InputActionPhase _phase = InputActionPhase.Waiting;
        private Vector2 _value;
        private bool _isVector, _actuated, _pressed;
        private long _pressedUpdate = -1, _releasedUpdate = -1, _performedUpdate = -1;

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public string expectedControlType { get; set; }
        public string interactions { get; }
        public string processors { get; }
        public bool initialStateCheck { get; set; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase => enabled ? _phase : InputActionPhase.Disabled;
        public bool inProgress => phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
        public bool triggered => WasPerformedThisFrame();
        public InputControl activeControl { get; private set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings.ToArray());

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name ?? ""; this.type = type; this.interactions = interactions; this.processors = processors; this.expectedControlType = expectedControlType;
            if (!string.IsNullOrEmpty(binding)) AddBinding(new InputBinding(binding, name));
        }

        internal void AddBinding(InputBinding b)
        {
            m_Bindings.Add(b);
            if (b.isPartOfComposite)
            {
                if (_sources.LastOrDefault() is Composite c) c.Add(b.name, InputControlPath.Resolve(b.effectivePath), b.processors);
            }
            else if (b.isComposite) _sources.Add(new Composite(b.effectivePath, b.processors));
            else _sources.Add(new Single(InputControlPath.Resolve(b.effectivePath), b.processors));
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            _phase = InputActionPhase.Waiting;
            _value = default; _isVector = false; activeControl = null;
            // Like the Input System, a control already held when a button is enabled does not trigger it
            // (no initial state check); Value actions do check, so they fire on the next update.
            float mag = Evaluate(out _, out _, out _);
            _pressed = mag >= ButtonControl.PressPoint;
            _actuated = type != InputActionType.Value && !initialStateCheck && _pressed;
            InputSystem.Register(this, true);
        }

        public void Disable()
        {
            if (!enabled) return;
            bool cancel = _phase == InputActionPhase.Started || _phase == InputActionPhase.Performed;
            var value = _value; var vec = _isVector; var control = activeControl;
            enabled = false;
            InputSystem.Register(this, false);
            Clear();
            // Disabling an action in progress cancels it.
            if (cancel) Raise(canceled, new CallbackContext(this, InputActionPhase.Canceled, control, value, vec));
        }

        internal void Clear()
        {
            enabled = false; _phase = InputActionPhase.Waiting; _value = default; _isVector = false;
            _actuated = _pressed = false; activeControl = null;
        }

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(_value, _isVector, this);
        public object ReadValueAsObject() => _isVector ? _value : _value.x;
        public bool IsPressed() => enabled && _pressed;
        public bool WasPressedThisFrame() => enabled && _pressedUpdate == InputSystem.s_UpdateCount;
        public bool WasReleasedThisFrame() => enabled && _releasedUpdate == InputSystem.s_UpdateCount;
        public bool WasPerformedThisFrame() => enabled && _performedUpdate == InputSystem.s_UpdateCount;
        public override string ToString() => actionMap != null ? $"{actionMap.name}/{name}" : name;

        internal static TValue Convert<TValue>(Vector2 v, bool isVector, InputAction action) where TValue : struct
        {
            float scalar = isVector ? v.magnitude : v.x;
            object result;
            if (typeof(TValue) == typeof(Vector2)) result = isVector ? v : new Vector2(v.x, 0f);
            else if (typeof(TValue) == typeof(float)) result = scalar;
            else if (typeof(TValue) == typeof(double)) result = (double)scalar;
            else if (typeof(TValue) == typeof(int)) result = (int)scalar;
            else if (typeof(TValue) == typeof(bool)) result = Mathf.Abs(scalar) >= ButtonControl.PressPoint;
            else throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{action}' (value type {(isVector ? "Vector2" : "float")})");
            return (TValue)result;
        }

        // The bound control with the largest actuation wins (the Input System's conflict resolution).
        private float Evaluate(out Vector2 value, out bool isVector, out InputControl control)
        {
            value = default; isVector = expectedControlType == "Vector2" || expectedControlType == "Delta"; control = null;
            float best = 0f;
            foreach (var s in _sources)
            {
                var v = s.Read(out bool vec, out var c);
                if (vec) isVector = true;
                v = InputProcessors.Apply(processors, v, vec);
                float mag = vec ? v.magnitude : Mathf.Abs(v.x);
                if (mag > best || control == null && c != null && mag == best) { best = mag; value = v; control = c; }
            }
            return best;
        }

        // Runs once per input update for an enabled action.
        internal void Update(long update)
        {
            float mag = Evaluate(out var v, out bool vec, out var control);
            bool pressed = mag >= ButtonControl.PressPoint;
            if (pressed && !_pressed) _pressedUpdate = update;
            if (!pressed && _pressed) _releasedUpdate = update;
            _pressed = pressed;
            bool changed = v != _value;
            _value = v; _isVector = vec;
            if (control != null) activeControl = control;
            switch (type)
            {
                case InputActionType.Button:
                    if (pressed && !_actuated)
                    {
                        _actuated = true;
                        if (!Fire(InputActionPhase.Started, started, control, v, vec)) return;
                        _performedUpdate = update;
                        Fire(InputActionPhase.Performed, performed, control, v, vec);
                    }
                    else if (!pressed && _actuated)
                    {
                        _actuated = false;
                        if (_phase != InputActionPhase.Waiting) { Fire(InputActionPhase.Canceled, canceled, control, v, vec); if (enabled) _phase = InputActionPhase.Waiting; }
                    }
                    break;
                case InputActionType.Value:
                    if (mag > 0f)
                    {
                        bool first = !_actuated;
                        _actuated = true;
                        if (first && !Fire(InputActionPhase.Started, started, control, v, vec)) return;
                        if (first || changed)
                        {
                            _performedUpdate = update;
                            if (Fire(InputActionPhase.Performed, performed, control, v, vec)) _phase = InputActionPhase.Started;
                        }
                    }
                    else if (_actuated)
                    {
                        _actuated = false;
                        Fire(InputActionPhase.Canceled, canceled, control, v, vec);
                        if (enabled) _phase = InputActionPhase.Waiting;
                    }
                    break;
                default: // PassThrough: performed on every change, no started/canceled.
                    if (changed)
                    {
                        _performedUpdate = update;
                        if (Fire(InputActionPhase.Performed, performed, control, v, vec)) _phase = InputActionPhase.Waiting;
                    }
                    break;
            }
        }

        // Returns whether the action is still enabled after its handlers ran.
        private bool Fire(InputActionPhase phase, Action<CallbackContext> handlers, InputControl control, Vector2 v, bool vec)
        {
            if (!enabled) return false;
            _phase = phase;
            Raise(handlers, new CallbackContext(this, phase, control, v, vec));
            return enabled;
        }

        // A throwing handler is logged and does not stop the others (as in the Input System).
        private static void Raise(Action<CallbackContext> handlers, CallbackContext context)
        {
            if (handlers == null) return;
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(context); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        private abstract class Source
        {
            protected readonly string Processors;
            protected Source(string processors) { Processors = processors; }
            public abstract Vector2 Read(out bool isVector, out InputControl control);
        }

        private sealed class Single : Source
        {
            private readonly InputControl _control;
            public Single(InputControl control, string processors) : base(processors) { _control = control; }
            public override Vector2 Read(out bool isVector, out InputControl control)
            {
                control = _control;
                isVector = _control is Vector2Control;
                return InputProcessors.Apply(Processors, _control?.ReadVector() ?? default, isVector);
            }
        }

        // 2DVector / Dpad (up, down, left, right), 1DAxis (negative, positive), OneModifier / ButtonWithOneModifier (modifier, binding|button).
        private sealed class Composite : Source
        {
            private readonly string _kind;
            private readonly bool _normalize;
            private readonly Dictionary<string, List<(InputControl control, string processors)>> _parts = new Dictionary<string, List<(InputControl, string)>>(StringComparer.OrdinalIgnoreCase);

            public Composite(string path, string processors) : base(processors)
            {
                path ??= "";
                int paren = path.IndexOf('(');
                _kind = (paren >= 0 ? path.Substring(0, paren) : path).Trim().ToLowerInvariant();
                var mode = Regex.Match(path, @"mode\s*=\s*(\d+)");
                _normalize = !mode.Success || mode.Groups[1].Value == "1"; // DigitalNormalized by default
            }

            public void Add(string part, InputControl control, string processors)
            {
                if (!_parts.TryGetValue(part ?? "", out var list)) _parts[part ?? ""] = list = new List<(InputControl, string)>();
                list.Add((control, processors));
            }

            private float Part(string name, ref InputControl control)
            {
                float best = 0f;
                if (_parts.TryGetValue(name, out var list))
                    foreach (var (c, p) in list)
                    {
                        if (c == null) continue;
                        float v = Mathf.Abs(InputProcessors.Apply(p, c.ReadVector(), false).x);
                        if (v > best) { best = v; control = c; }
                    }
                return best;
            }

            public override Vector2 Read(out bool isVector, out InputControl control)
            {
                control = null;
                Vector2 result;
                isVector = _kind == "2dvector" || _kind == "dpad";
                if (isVector)
                {
                    float up = Btn(Part("up", ref control)), down = Btn(Part("down", ref control));
                    float left = Btn(Part("left", ref control)), right = Btn(Part("right", ref control));
                    result = new Vector2(right - left, up - down);
                    if (_normalize && result.sqrMagnitude > 0f) result = result.normalized;
                }
                else if (_kind == "1daxis" || _kind == "axis")
                    result = new Vector2(Btn(Part("positive", ref control)) - Btn(Part("negative", ref control)), 0f);
                else if (_kind == "onemodifier" || _kind == "buttonwithonemodifier")
                {
                    InputControl ignored = null;
                    bool mod = Part("modifier", ref ignored) >= ButtonControl.PressPoint;
                    result = new Vector2(mod ? Mathf.Max(Part("binding", ref control), Part("button", ref control)) : 0f, 0f);
                }
                else result = default;
                return InputProcessors.Apply(Processors, result, isVector);
            }

            private static float Btn(float v) => v >= ButtonControl.PressPoint ? 1f : 0f;
        }
    }

    /// <summary>A reference object to an action (a ScriptableObject, so it can be destroyed).</summary>
    public class InputActionReference : ScriptableObject
    {
        private InputAction _action;
        public InputAction action => _action;
        public void Set(InputAction action) { _action = action; name = action != null ? action.ToString() : ""; }
        public static InputActionReference Create(InputAction action)
        {
            if (action == null) return null;
            var reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }
        public static implicit operator InputAction(InputActionReference reference) => reference != null ? reference.action : null;
        public InputAction ToInputAction() => action;
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] _array;
        public ReadOnlyArray(TValue[] array) { _array = array; }
        public int Count => _array?.Length ?? 0;
        public TValue this[int index] => _array != null ? _array[index] : throw new ArgumentOutOfRangeException(nameof(index));
        public TValue[] ToArray() => _array != null ? (TValue[])_array.Clone() : Array.Empty<TValue>();
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(_array ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public static implicit operator ReadOnlyArray<TValue>(TValue[] array) => new ReadOnlyArray<TValue>(array);
    }
}
