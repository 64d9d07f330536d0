// Stand-in for UnityEngine (core module): GameObject — components, active state, layers, tags, scene membership.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene; // null: a prefab asset (outside every scene)
        private int m_Layer;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, SceneManager.SceneForNewObjects) { }
        public GameObject(string name, params Type[] components) : this(name, (SceneData)null)
        {
            foreach (Type t in components) AddComponent(t);
            AttachToScene(SceneManager.SceneForNewObjects);
        }

        // Creates the object outside every scene (prefab assets, clones before they are placed).
        internal GameObject(string name, SceneData scene)
        {
            Engine.InstallContext();
            SetName(name);
            m_Transform = (Transform)CreateComponentRaw(typeof(Transform));
            m_Components.Add(m_Transform);
            if (scene != null) AttachToScene(scene);
        }

        internal void AttachToScene(SceneData scene)
        {
            if (scene == null || m_Scene != null) return;
            SetSceneRecursive(scene);
            scene.roots.Add(this);
            Activation.Activate(this);
        }

        internal void SetSceneRecursive(SceneData scene)
        {
            m_Scene = scene;
            foreach (Transform c in m_Transform.m_Children) c.gameObject.SetSceneRecursive(scene);
        }

        internal void MoveToScene(SceneData scene)
        {
            if (m_Scene == scene) return;
            bool wasLive = IsLive;
            m_Scene?.roots.Remove(this);
            SetSceneRecursive(scene);
            scene.roots.Add(this);
            Activation.Changed(this, wasLive);
        }

        public Transform transform => m_Transform;

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);
        internal bool IsLive => !m_Destroyed && m_Scene != null && !m_Scene.building && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool wasLive = IsLive;
            m_ActiveSelf = value;
            Activation.Changed(this, wasLive);
        }

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }
        /// <summary>
        /// Any string is accepted here, while Unity throws for a tag that is not defined in the tag
        /// manager.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }

        public Scene scene => new Scene(m_Scene);

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Unity refuses a second component of a type marked DisallowMultipleComponent and returns
        /// null; this stub adds it regardless.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) throw new InvalidOperationException("The GameObject has been destroyed.");
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && !t.IsInterface && GetComponent(t) == null) AddComponent(t);

            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
                return ReplaceTransform(componentType);
            }
            Component c = CreateComponentRaw(componentType);
            m_Components.Add(c);
            if (IsLive) Activation.AwakeAndEnable(c);
            return c;
        }

        internal Component CreateComponentRaw(Type type)
        {
            GameObject prev = Component.s_Constructing;
            Component.s_Constructing = this;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = this;
                return c;
            }
            catch (TargetInvocationException e) when (e.InnerException != null) { throw e.InnerException; }
            finally { Component.s_Constructing = prev; }
        }

        // A RectTransform (or other Transform subclass) takes the Transform's place, keeping the hierarchy.
        internal Transform ReplaceTransform(Type type)
        {
            Transform old = m_Transform;
            var t = (Transform)CreateComponentRaw(type);
            t.m_Parent = old.m_Parent;
            t.m_Children.AddRange(old.m_Children);
            foreach (Transform c in t.m_Children) c.m_Parent = t;
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
            m_Components[m_Components.IndexOf(old)] = t;
            m_Transform = t;
            old.m_Destroyed = true;
            if (IsLive) Activation.AwakeAndEnable(t);
            return t;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components) if (c is T t && !c.m_Destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject go in Walk(includeInactive))
            {
                T c = go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (GameObject go in Walk(includeInactive))
                foreach (Component c in go.m_Components)
                    if (c is T t && !c.m_Destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        // Depth-first, parent before children; inactive subtrees skipped unless includeInactive.
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            var stack = new Stack<GameObject>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                if (go.m_Destroyed) continue;
                yield return go;
                List<Transform> ch = go.m_Transform.m_Children;
                for (int i = ch.Count - 1; i >= 0; i--)
                    if (includeInactive || ch[i].gameObject.m_ActiveSelf) stack.Push(ch[i].gameObject);
            }
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.CreatePrimitiveMesh(type);
            go.AddComponent<MeshRenderer>();
            // Plane and Quad get no collider in this stub, while in Unity they get a MeshCollider.
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
            }
            return go;
        }

        internal override void DestroyNow() => Activation.DestroyGameObject(this);
    }
}
