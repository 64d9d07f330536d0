// Stand-in for UnityEngine (core module): the frame loop (stand-in only), message dispatch, activation and destruction.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static event Action EarlyUpdate;
        public static event Action PhysicsUpdate;
        public static event Action PreLateUpdate;
        public static event Action EndOfFrame;
        public static event Action Resetting;

        internal static readonly MainThreadContext s_Context = new MainThreadContext();
        // Components that got Awake and have Start/Update/LateUpdate/FixedUpdate, in registration order.
        internal static readonly List<Component> s_Live = new List<Component>();
        private static readonly List<(Object obj, float due)> s_PendingDestroy = new List<(Object, float)>();
        private static bool s_AfterSceneLoadPending;

        static Engine() => InstallContext();

        // The thread that creates objects and steps frames is the main thread: `await` continuations come back to it, once a frame.
        internal static void InstallContext()
        {
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        public static void Step(float deltaTime)
        {
            InstallContext();
            s_Context.m_MainThread = Thread.CurrentThread;
            Time.Advance(deltaTime);

            Raise(EarlyUpdate);
            SceneManager.ProcessPending();
            if (s_AfterSceneLoadPending && SceneManager.sceneCount > 0)
            {
                s_AfterSceneLoadPending = false;
                RunRuntimeInitializeMethods(RuntimeInitializeLoadType.AfterSceneLoad);
            }

            s_Live.RemoveAll(c => c.m_Destroyed);
            Component[] live = s_Live.ToArray();
            foreach (Component c in live)
            {
                if (c.m_Started || !c.m_EnabledCalled || c.m_Destroyed) continue;
                c.m_Started = true;
                Messages.Call(c, Messages.Of(c).Start);
            }

            while (Time.NextFixedStep())
            {
                foreach (Component c in live)
                {
                    MethodInfo m = Messages.Of(c).FixedUpdate;
                    if (m != null && c.m_Started && c.m_EnabledCalled && !c.m_Destroyed) Messages.Call(c, m);
                }
                Raise(PhysicsUpdate);
            }
            Time.EndFixed();

            foreach (Component c in live)
            {
                MethodInfo m = Messages.Of(c).Update;
                if (m != null && c.m_Started && c.m_EnabledCalled && !c.m_Destroyed) Messages.Call(c, m);
            }

            CoroutineRunner.Tick();
            s_Context.Pump();
            Raise(PreLateUpdate);

            foreach (Component c in live)
            {
                MethodInfo m = Messages.Of(c).LateUpdate;
                if (m != null && c.m_Started && c.m_EnabledCalled && !c.m_Destroyed) Messages.Call(c, m);
            }

            Raise(EndOfFrame);
            ProcessDestroys();
        }

        private static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_PendingDestroy.Add((obj, t <= 0f ? float.NegativeInfinity : Time.time + t));
        }

        private static void ProcessDestroys()
        {
            if (s_PendingDestroy.Count == 0) return;
            var due = s_PendingDestroy.Where(p => p.due <= Time.time).ToList();
            s_PendingDestroy.RemoveAll(p => p.due <= Time.time);
            foreach (var p in due)
                if (Object.IsAlive(p.obj)) p.obj.DestroyNow();
        }

        /// Destroys every object (DontDestroyOnLoad ones too), clears scenes, time, PlayerPrefs (in memory) and the Resources cache.
        public static void Reset()
        {
            foreach (GameObject root in SceneManager.AllRoots().ToList()) Object.DestroyImmediate(root);
            Resources.ClearCache();
            foreach (Object a in Object.s_Assets.ToList()) a.m_Destroyed = true;
            Object.s_Assets.Clear();
            Raise(Resetting);
            s_Live.Clear();
            s_PendingDestroy.Clear();
            CoroutineRunner.Clear();
            s_Context.Clear();
            SceneManager.ResetState();
            Time.Reset();
            PlayerPrefs.ResetState();
            Application.ResetState();
            Screen.ResetState();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            s_AfterSceneLoadPending = false;
        }

        /// Runs the [RuntimeInitializeOnLoadMethod] methods as the player does at start: SubsystemRegistration ... BeforeSceneLoad now,
        /// AfterSceneLoad once the first scene has loaded.
        public static void Boot()
        {
            InstallContext();
            RunRuntimeInitializeMethods(RuntimeInitializeLoadType.SubsystemRegistration);
            RunRuntimeInitializeMethods(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunRuntimeInitializeMethods(RuntimeInitializeLoadType.BeforeSplashScreen);
            RunRuntimeInitializeMethods(RuntimeInitializeLoadType.BeforeSceneLoad);
            s_AfterSceneLoadPending = true;
        }

        public static void RunRuntimeInitializeMethods(RuntimeInitializeLoadType loadType)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                string n = asm.GetName().Name ?? "";
                if (asm.IsDynamic || n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard"
                    || n.StartsWith("xunit") || n.StartsWith("Newtonsoft") || n.StartsWith("testhost")) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attr == null || attr.loadType != loadType || m.GetParameters().Length != 0) continue;
                    try { m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    // Unity messages found by name (any access, declared on the class or a base), cached per type.
    internal sealed class Messages
    {
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy;
        public bool PerFrame;
        private static readonly Dictionary<Type, Messages> s_Cache = new Dictionary<Type, Messages>();
        private static readonly Dictionary<(Type, string), MethodInfo[]> s_Named = new Dictionary<(Type, string), MethodInfo[]>();

        public static Messages Of(object o)
        {
            Type t = o.GetType();
            if (s_Cache.TryGetValue(t, out Messages m)) return m;
            m = new Messages
            {
                Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"), Update = Find(t, "Update"),
                LateUpdate = Find(t, "LateUpdate"), FixedUpdate = Find(t, "FixedUpdate"), OnDisable = Find(t, "OnDisable"), OnDestroy = Find(t, "OnDestroy")
            };
            m.PerFrame = m.Start != null || m.Update != null || m.LateUpdate != null || m.FixedUpdate != null;
            s_Cache[t] = m;
            return m;
        }

        private static MethodInfo Find(Type t, string name)
        {
            for (Type k = t; k != null && k != typeof(Object) && k != typeof(object); k = k.BaseType)
            {
                MethodInfo m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) return m;
            }
            return null;
        }

        public static void Call(object target, MethodInfo m)
        {
            if (m == null) return;
            try
            {
                object r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (r is System.Collections.IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e); // IEnumerator Start()
            }
            catch (Exception e) { Debug.LogException(e, target as Object); }
        }

        // SendMessage: methods of that name with no parameter or one parameter accepting the value.
        public static void Send(object target, string name, object value)
        {
            Type t = target.GetType();
            if (!s_Named.TryGetValue((t, name), out MethodInfo[] ms))
            {
                var list = new List<MethodInfo>();
                for (Type k = t; k != null && k != typeof(Object); k = k.BaseType)
                    foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length <= 1 && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition())) list.Add(m);
                s_Named[(t, name)] = ms = list.Take(1).ToArray();
            }
            foreach (MethodInfo m in ms)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && value != null && !ps[0].ParameterType.IsInstanceOfType(value)) continue;
                try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, ps.Length == 0 ? null : new[] { value }, null); }
                catch (Exception e) { Debug.LogException(e, target as Object); }
            }
        }
    }

    // Awake/OnEnable/OnDisable/OnDestroy bookkeeping for objects in scenes (prefab assets get none).
    internal static class Activation
    {
        public static void Changed(GameObject go, bool wasLive)
        {
            bool live = go.IsLive;
            if (live && !wasLive) Activate(go);
            else if (!live && wasLive) Deactivate(go);
        }

        public static void Activate(GameObject go)
        {
            if (!go.IsLive) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.IsLive) return;
                AwakeAndEnable(c);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf && go.IsLive) Activate(child.gameObject);
        }

        public static void AwakeAndEnable(Component c)
        {
            if (c.m_Destroyed || !c.m_GameObject.IsLive) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Messages msg = Messages.Of(c);
                if (msg.PerFrame) Engine.s_Live.Add(c);
                Messages.Call(c, msg.Awake);
            }
            if (!(c is Behaviour b) || b.m_Enabled) Enable(c);
        }

        public static void Enable(Component c)
        {
            if (c.m_EnabledCalled || c.m_Destroyed || !c.m_GameObject.IsLive) return;
            c.m_EnabledCalled = true;
            Messages.Call(c, Messages.Of(c).OnEnable);
        }

        public static void Disable(Component c, bool deactivating)
        {
            if (!c.m_EnabledCalled) return;
            c.m_EnabledCalled = false;
            // Unity stops coroutines when the object is deactivated or destroyed, not when the behaviour is disabled.
            if (deactivating && c is MonoBehaviour mb) CoroutineRunner.StopAll(mb);
            Messages.Call(c, Messages.Of(c).OnDisable);
        }

        public static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray()) Disable(c, true);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Deactivate(child.gameObject);
        }

        public static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            Disable(c, true);
            if (c is MonoBehaviour mb) CoroutineRunner.StopAll(mb);
            if (c.m_Awoken) Messages.Call(c, Messages.Of(c).OnDestroy);
            c.m_Destroyed = true;
            c.m_GameObject?.m_Components.Remove(c);
            if (c is MonoBehaviour m2) m2.CancelDestroyToken();
        }

        public static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            var all = go.Walk(true).ToList();
            if (go.IsLive) Deactivate(go);
            foreach (GameObject g in all)
            foreach (Component c in g.m_Components.ToArray())
            {
                if (c.m_Destroyed) continue;
                if (c is MonoBehaviour mb) CoroutineRunner.StopAll(mb);
                if (c.m_Awoken) Messages.Call(c, Messages.Of(c).OnDestroy);
            }
            Transform t = go.m_Transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else go.m_Scene?.roots.Remove(go);
            foreach (GameObject g in all)
            {
                g.m_Destroyed = true;
                foreach (Component c in g.m_Components)
                {
                    c.m_Destroyed = true;
                    if (c is MonoBehaviour mb) mb.CancelDestroyToken();
                }
            }
        }
    }

    // Unity's main-thread SynchronizationContext: posted callbacks run once a frame, after Update, on the thread that steps the engine.
    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly Queue<(SendOrPostCallback cb, object state)> m_Queue = new Queue<(SendOrPostCallback, object)>();
        internal Thread m_MainThread;

        public override void Post(SendOrPostCallback d, object state) { lock (m_Queue) m_Queue.Enqueue((d, state)); }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (m_MainThread == null || Thread.CurrentThread == m_MainThread) d(state);
            else
            {
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void Pump()
        {
            int n;
            lock (m_Queue) n = m_Queue.Count; // callbacks posted while pumping wait for the next frame
            for (int i = 0; i < n; i++)
            {
                (SendOrPostCallback cb, object state) item;
                lock (m_Queue) { if (m_Queue.Count == 0) return; item = m_Queue.Dequeue(); }
                try { item.cb(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal void Clear() { lock (m_Queue) m_Queue.Clear(); }
    }
}
