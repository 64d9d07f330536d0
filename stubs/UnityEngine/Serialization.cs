// Stand-in for UnityEngine (core module): serialized-field rules, deep copy with remapping, Instantiate's tree clone, JsonUtility's contract.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Serializer
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, FieldInfo[]> s_TransformExtra = new Dictionary<Type, FieldInfo[]>();
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static bool IsCoreBase(Type k) => k == typeof(object) || k == typeof(Object) || k == typeof(Component) || k == typeof(Behaviour)
            || k == typeof(MonoBehaviour) || k == typeof(ScriptableObject) || k == typeof(Transform) || k == typeof(ValueType);

        /// Public instance fields without [NonSerialized] and non-public ones with [SerializeField] (incl. [field: SerializeField]
        /// backing fields), on the type and its bases, whose type Unity can serialize. Readonly fields are skipped, as in Unity.
        public static FieldInfo[] GetSerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
                var list = new List<FieldInfo>();
                var chain = new List<Type>();
                for (Type k = type; k != null && !IsCoreBase(k); k = k.BaseType) chain.Add(k);
                chain.Reverse(); // base fields first, as Unity writes them
                foreach (Type k in chain)
                foreach (FieldInfo f in k.GetFields(Declared))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
                return s_Fields[type] = list.ToArray();
            }
        }

        public static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElementType(t.GetGenericArguments()[0]);
            return IsElementType(t);
        }

        private static bool IsElementType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || t.IsPointer || t.IsByRef || t.ContainsGenericParameters) return false;
            // Interface and abstract field types are rejected even when marked
            // [SerializeReference], an attribute this stub never checks; Unity serializes such
            // fields, so here Instantiate does not copy them and data keys cannot reach them.
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            string ns = t.Namespace ?? "";
            if (ns == "System" || ns.StartsWith("System.")) return false;
            if (t.IsValueType && ns.StartsWith("UnityEngine")) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        // Fields a Transform subclass (RectTransform) adds: copied whole by Instantiate.
        private static FieldInfo[] TransformExtraFields(Type type)
        {
            lock (s_TransformExtra)
            {
                if (s_TransformExtra.TryGetValue(type, out FieldInfo[] f)) return f;
                var list = new List<FieldInfo>();
                for (Type k = type; k != null && k != typeof(Transform); k = k.BaseType)
                    list.AddRange(k.GetFields(Declared).Where(x => !x.IsLiteral && !x.IsInitOnly));
                return s_TransformExtra[type] = list.ToArray();
            }
        }

        public static void CopyFields(object src, object dst, Dictionary<Object, Object> remap, int depth = 0)
        {
            FieldInfo[] fields = src is Transform ? TransformExtraFields(src.GetType()) : GetSerializedFields(src.GetType());
            foreach (FieldInfo f in fields) f.SetValue(dst, CopyValue(f.GetValue(src), remap, depth));
        }

        /// A deep copy of a serialized value: [Serializable] classes/structs, arrays and lists copied; UnityEngine.Object
        /// references pointed at their clones when remap has them, kept otherwise.
        public static object CopyValue(object v, Dictionary<Object, Object> remap, int depth = 0)
        {
            // A null [Serializable] class, array or list stays null in a clone; Unity's serializer
            // has no null for these outside [SerializeReference], so there the clone gets an empty
            // array or list or a default instance.
            if (v == null) return null;
            if (v is Object o) return remap != null && remap.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (depth > 10) return null; // Unity's serialization depth limit
            if (v is Array a)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), remap, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) nl.Add(CopyValue(item, remap, depth + 1));
                return nl;
            }
            if (t.IsValueType)
            {
                if ((t.Namespace ?? "").StartsWith("UnityEngine")) return v;
                CopyFields(v, v, remap, depth + 1); // v is already a boxed copy
                return v;
            }
            if (!IsElementType(t)) return v;
            object copy = CreateInstance(t);
            CopyFields(v, copy, remap, depth + 1);
            return copy;
        }

        public static object CreateInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        /// The member a data key names: a serialized field (or its former name), a [field: SerializeField] property's backing field,
        /// else a public settable property.
        public static MemberInfo FindMember(Type type, string key)
        {
            FieldInfo[] fields = GetSerializedFields(type);
            foreach (FieldInfo f in fields) if (f.Name == key) return f;
            string backing = "<" + key + ">k__BackingField";
            foreach (FieldInfo f in fields) if (f.Name == backing) return f;
            foreach (FieldInfo f in fields)
                foreach (UnityEngine.Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes<UnityEngine.Serialization.FormerlySerializedAsAttribute>())
                    if (a.oldName == key) return f;
            PropertyInfo p = type.GetProperty(key, BindingFlags.Instance | BindingFlags.Public);
            if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) return p;
            return null;
        }
    }

    internal static class Instantiation
    {
        public static GameObject CloneTree(GameObject src, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            var remap = new Dictionary<Object, Object>();
            var pairs = new List<(Component src, Component dst)>();
            GameObject root = CloneGameObject(src, remap, pairs);
            root.name = src.name + "(Clone)";
            foreach (var (s, d) in pairs) Serializer.CopyFields(s, d, remap);

            Transform st = src.m_Transform, rt = root.m_Transform;
            if ((object)parent != null && parent.m_Destroyed) parent = null;
            if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                root.SetSceneRecursive(parent.gameObject.m_Scene);
                if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
                else if (worldStays)
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                    Vector3 ps = parent.lossyScale, ws = st.lossyScale;
                    rt.localScale = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
                }
                if (root.m_Scene != null) Activation.Activate(root);
            }
            else
            {
                rt.m_LocalPosition = position ?? st.position;
                rt.m_LocalRotation = rotation ?? st.rotation;
                root.AttachToScene(SceneManager.SceneForNewObjects);
            }
            return root;
        }

        private static GameObject CloneGameObject(GameObject src, Dictionary<Object, Object> remap, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, (SceneData)null) { hideFlags = src.hideFlags };
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            remap[src] = go;
            Transform st = src.m_Transform;
            if (st.GetType() != typeof(Transform))
            {
                go.ReplaceTransform(st.GetType());
                pairs.Add((st, go.m_Transform));
            }
            Transform t = go.m_Transform;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            remap[st] = t;

            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component nc = go.CreateComponentRaw(c.GetType());
                nc.hideFlags = c.hideFlags;
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                go.m_Components.Add(nc);
                remap[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (Transform child in st.m_Children)
            {
                if (child.m_Destroyed) continue;
                GameObject cc = CloneGameObject(child.gameObject, remap, pairs);
                cc.m_Transform.m_Parent = t;
                t.m_Children.Add(cc.m_Transform);
            }
            return go;
        }
    }

    // JsonUtility's view of a type: its serialized fields (UnityEngine.Object references are left out).
    internal sealed class SerializedFieldsResolver : DefaultContractResolver
    {
        /// <summary>
        /// Unity's JsonUtility writes a UnityEngine.Object field as an object holding its
        /// instanceID; here such fields are left out of the contract, so they are neither written
        /// nor read.
        /// </summary>
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            => Serializer.GetSerializedFields(objectType).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).Cast<MemberInfo>().ToList();

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty p = base.CreateProperty(member, memberSerialization);
            p.Readable = true;
            p.Writable = true;
            return p;
        }
    }
}
