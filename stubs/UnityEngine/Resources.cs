// Stand-in for UnityEngine (core module): Resources — builds assets from JSON files under <AppContext.BaseDirectory>/Resources.
//
// Asset file format: Resources.Load("Some/Path") reads Resources/Some/Path.json.
// - A ScriptableObject (or another asset: AudioMixer, Material, ...): { "$type": "Full.Type.Name", "<field>": value, ... } — only the fields that differ from the code's defaults.
// - A prefab: { "name": "Root", "active": true, "layer": 0, "tag": "Untagged",
//               "components": [ { "$type": "Full.Type.Name", "enabled": true, "<field>": value, ... } ],
//               "children": [ <same shape> ] }
//   The Transform is implicit; an entry with "$type": "UnityEngine.Transform" / "UnityEngine.RectTransform" sets its values
//   (localPosition, localEulerAngles, localScale; anchorMin, anchorMax, anchoredPosition, sizeDelta, pivot), and RectTransform
//   makes the object's transform a RectTransform. Type names are full names, resolved across all loaded assemblies.
// - Keys name a serialized field (or a former name), a [field: SerializeField] property, else a public settable property.
// - Values: numbers, strings, bools; enums by name or number; arrays for arrays and List<T>; objects for [Serializable]
//   classes/structs by field name (an optional "$type" picks a subclass); Vector2/3/4, Quaternion, Color, Color32 as
//   [x, y, z(, w)] / [r, g, b(, a)] or objects; LayerMask as an int.
// - References to UnityEngine.Object:
//   { "$ref": "Child/Grandchild" }  an object of the same file by its path from the root ("" = the root); the field's type decides:
//                                   GameObject, Transform, or GetComponent of the field's (possibly interface) type there.
//   { "$asset": "Other/Path" }      Resources.Load of another asset; a Component-typed field gets the prefab root's component.
//   "$blank"                        a new blank placeholder of the field's type (missing art: Sprite, AudioClip, Mesh, ...), named "blank".
// Prefab assets live outside every scene (no messages, not found by FindObjectsByType); Instantiate clones them into the active scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance) => Pick(LoadAsset(path), systemTypeInstance);

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var result = new List<Object>();
            IEnumerable<GameObject> all = SceneManager.AllSceneObjects()
                .Concat(s_Cache.Values.OfType<GameObject>().Where(Object.IsAlive).SelectMany(g => g.Walk(true)));
            foreach (GameObject go in all)
            {
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (Component c in go.m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) result.Add(c);
            }
            foreach (Object a in Object.s_Assets) if (type.IsInstanceOfType(a)) result.Add(a);
            return result.ToArray();
        }

        // The asset as the requested type: itself, or a prefab root's component.
        internal static Object Pick(Object asset, Type type)
        {
            if (!Object.IsAlive(asset)) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && (typeof(Component).IsAssignableFrom(type) || type.IsInterface)) return go.GetComponent(type);
            return null;
        }

        internal static Object LoadAsset(string path)
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            if (s_Cache.TryGetValue(path, out Object cached) && Object.IsAlive(cached)) return cached;
            string file = Path.Combine(Root, path + ".json");
            if (!File.Exists(file)) return null;
            JObject json;
            try { json = JObject.Parse(File.ReadAllText(file)); }
            catch (Exception e)
            {
                Debug.LogError($"Resources: cannot read '{file}': {e.Message}");
                return null;
            }
            return new AssetReader(path).Read(json);
        }

        internal static void Cache(string path, Object asset) => s_Cache[path] = asset;

        internal static void ClearCache()
        {
            foreach (Object o in s_Cache.Values.ToList()) if (Object.IsAlive(o)) Object.DestroyImmediate(o);
            s_Cache.Clear();
        }

        internal static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out Type t) && t != null) return t;
                t = Type.GetType(name);
                if (t == null)
                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                        if ((t = asm.GetType(name)) != null) break;
                return s_Types[name] = t;
            }
        }

        private sealed class AssetReader
        {
            private readonly string m_Path;
            private GameObject m_Root;
            private readonly List<(object target, JObject data)> m_Pending = new List<(object, JObject)>();

            public AssetReader(string path) { m_Path = path; }

            private string DefaultName => m_Path.Substring(m_Path.LastIndexOf('/') + 1);

            public Object Read(JObject json)
            {
                if (json["components"] == null && json["children"] == null && json["$type"] != null)
                {
                    Type type = ResolveType((string)json["$type"]);
                    if (type == null || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogError($"Resources '{m_Path}': unknown asset type '{json["$type"]}'.");
                        return null;
                    }
                    // A ScriptableObject, or another asset such as an AudioMixer or a Material.
                    var asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateRaw(type) : (Object)Activator.CreateInstance(type, true);
                    asset.name = DefaultName;
                    Cache(m_Path, asset);
                    Apply(asset, json);
                    (asset as ScriptableObject)?.RunCreatedMessages();
                    return asset;
                }
                m_Root = BuildGameObject(json, null);
                if (json["name"] == null) m_Root.name = DefaultName;
                Cache(m_Path, m_Root);
                foreach (var (target, data) in m_Pending) Apply(target, data);
                return m_Root;
            }

            private GameObject BuildGameObject(JObject j, Transform parent)
            {
                var go = new GameObject((string)j["name"] ?? "GameObject", (SceneData)null);
                go.m_ActiveSelf = j["active"]?.Value<bool>() ?? true;
                go.layer = j["layer"]?.Value<int>() ?? 0;
                go.tag = (string)j["tag"] ?? "Untagged";
                if (parent != null)
                {
                    go.m_Transform.m_Parent = parent;
                    parent.m_Children.Add(go.m_Transform);
                }
                var claimed = new HashSet<Component>();
                if (j["components"] is JArray comps)
                    foreach (JObject cj in comps.OfType<JObject>())
                    {
                        Type t = ResolveType((string)cj["$type"]);
                        if (t == null || !typeof(Component).IsAssignableFrom(t))
                        {
                            Debug.LogError($"Resources '{m_Path}': unknown component type '{cj["$type"]}'.");
                            continue;
                        }
                        Component c;
                        if (typeof(Transform).IsAssignableFrom(t)) c = go.AddComponent(t);
                        else
                        {
                            // A component [RequireComponent] already added is the one the entry describes.
                            c = go.m_Components.FirstOrDefault(x => x.GetType() == t && !(x is Transform) && !claimed.Contains(x)) ?? go.AddComponent(t);
                        }
                        claimed.Add(c);
                        m_Pending.Add((c, cj));
                    }
                if (j["children"] is JArray children)
                    foreach (JObject child in children.OfType<JObject>()) BuildGameObject(child, go.m_Transform);
                return go;
            }

            private void Apply(object target, JObject data)
            {
                Type type = target.GetType();
                foreach (JProperty p in data.Properties())
                {
                    if (p.Name.StartsWith("$")) continue;
                    if (p.Name == "enabled" && target is Behaviour b) { b.m_Enabled = p.Value.Value<bool>(); continue; }
                    MemberInfo m = Serializer.FindMember(type, p.Name);
                    if (m == null)
                    {
                        Debug.LogWarning($"Resources '{m_Path}': {type.Name} has no serialized field '{p.Name}'.");
                        continue;
                    }
                    try
                    {
                        if (m is FieldInfo f) f.SetValue(target, Convert(p.Value, f.FieldType));
                        else ((PropertyInfo)m).SetValue(target, Convert(p.Value, ((PropertyInfo)m).PropertyType));
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Resources '{m_Path}': cannot set {type.Name}.{p.Name}: {e.Message}");
                    }
                }
            }

            private object Convert(JToken tok, Type type)
            {
                if (tok.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
                if (tok is JObject o && o["$ref"] != null) return ResolveRef((string)o["$ref"], type);
                if (tok is JObject a && a["$asset"] != null)
                {
                    Object asset = LoadAsset((string)a["$asset"]);
                    if (asset == null) Debug.LogError($"Resources '{m_Path}': asset '{a["$asset"]}' not found.");
                    return Pick(asset, type);
                }
                if (tok.Type == JTokenType.String && (string)tok == "$blank") return Blank(type);
                if (typeof(Object).IsAssignableFrom(type))
                {
                    Debug.LogError($"Resources '{m_Path}': a {type.Name} reference needs $ref, $asset or \"$blank\".");
                    return null;
                }
                if (type.IsEnum)
                    return tok.Type == JTokenType.String ? Enum.Parse(type, (string)tok, true) : Enum.ToObject(type, tok.Value<long>());
                if (type == typeof(string)) return tok.Type == JTokenType.String ? (string)tok : tok.ToString();
                if (type.IsPrimitive) return tok.ToObject(type);
                if (type.IsArray)
                {
                    Type et = type.GetElementType();
                    var items = ((JArray)tok).Select(x => Convert(x, et)).ToArray();
                    Array arr = Array.CreateInstance(et, items.Length);
                    for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    Type et = type.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (JToken x in (JArray)tok) list.Add(Convert(x, et));
                    return list;
                }
                if (tok is JArray vec && type.IsValueType)
                {
                    // Vector2/3/4, Quaternion, Color, Color32...: the public fields in declaration order.
                    object box = Activator.CreateInstance(type);
                    FieldInfo[] fs = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
                    for (int i = 0; i < vec.Count && i < fs.Length; i++) fs[i].SetValue(box, vec[i].ToObject(fs[i].FieldType));
                    return box;
                }
                if (tok.Type == JTokenType.Integer || tok.Type == JTokenType.Float)
                {
                    // e.g. LayerMask from an int
                    MethodInfo conv = type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x =>
                        x.Name == "op_Implicit" && x.ReturnType == type && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsPrimitive);
                    if (conv != null) return conv.Invoke(null, new[] { tok.ToObject(conv.GetParameters()[0].ParameterType) });
                }
                if (tok is JObject obj)
                {
                    Type actual = obj["$type"] != null ? ResolveType((string)obj["$type"]) ?? type : type;
                    object instance = actual.IsValueType ? Activator.CreateInstance(actual) : Serializer.CreateInstance(actual);
                    Apply(instance, obj);
                    return instance;
                }
                return tok.ToObject(type);
            }

            private object ResolveRef(string path, Type type)
            {
                if (m_Root == null)
                {
                    Debug.LogError($"Resources '{m_Path}': $ref is only valid inside a prefab.");
                    return null;
                }
                Transform t = string.IsNullOrEmpty(path) ? m_Root.m_Transform : m_Root.m_Transform.Find(path);
                if (t == null)
                {
                    Debug.LogError($"Resources '{m_Path}': no object at '{path}'.");
                    return null;
                }
                if (type == typeof(GameObject) || type == typeof(Object)) return t.gameObject;
                if (type.IsInstanceOfType(t)) return t;
                Component c = t.gameObject.GetComponent(type);
                if (c == null) Debug.LogError($"Resources '{m_Path}': no {type.Name} on '{path}'.");
                return c;
            }

            private object Blank(Type type)
            {
                try
                {
                    if (typeof(Component).IsAssignableFrom(type))
                        return new GameObject("blank", (SceneData)null).AddComponent(type);
                    if (typeof(ScriptableObject).IsAssignableFrom(type))
                    {
                        ScriptableObject so = ScriptableObject.CreateRaw(type);
                        so.name = "blank";
                        return so;
                    }
                    var o = (Object)Activator.CreateInstance(type, true);
                    o.name = "blank";
                    return o;
                }
                catch (Exception e)
                {
                    Debug.LogError($"Resources '{m_Path}': cannot make a blank {type.Name}: {e.Message}");
                    return null;
                }
            }
        }
    }
}
