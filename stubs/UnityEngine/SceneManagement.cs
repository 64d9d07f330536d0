// Stand-in for UnityEngine (SceneManagement): scenes built by registered builders instead of scene files.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public bool loaded;
        public bool building; // objects created while the scene builds get Awake/OnEnable once it is built, as scene objects do
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }
        internal SceneData Data => m_Data;

        public int handle => m_Data?.handle ?? 0;
        public string name => m_Data?.name;
        public bool isLoaded => m_Data != null && m_Data.loaded;
        public bool IsValid() => m_Data != null && (m_Data.loaded || SceneManager.IsKnown(m_Data));
        public GameObject[] GetRootGameObjects() => m_Data == null ? Array.Empty<GameObject>() : m_Data.roots.Where(g => !g.m_Destroyed).ToArray();

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public override string ToString() => name ?? "(invalid scene)";
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static readonly List<string> s_BuildOrder = new List<string>();
        private static readonly List<SceneData> s_Scenes = new List<SceneData>(); // loaded (or loading), not DontDestroyOnLoad
        private static readonly List<(string name, LoadSceneMode mode, SceneData unload, AsyncOperation op)> s_Pending = new List<(string, LoadSceneMode, SceneData, AsyncOperation)>();
        private static SceneData s_Active, s_Loading, s_DontDestroy;
        private static int s_NextHandle = 1;

        // ---- stand-in only ----
        /// Registers how to build a scene: the action creates the scene's objects (they belong to the scene being loaded) and sets
        /// their fields; as for objects of a scene file, their Awake/OnEnable run after the action returns.
        public static void RegisterScene(string name, Action build)
        {
            Engine.InstallContext();
            if (!s_Builders.ContainsKey(name)) s_BuildOrder.Add(name);
            s_Builders[name] = build;
        }
        internal static bool IsRegistered(string name) => name != null && s_Builders.ContainsKey(name);

        // ---- Unity API ----
        public static int sceneCount => s_Scenes.Count;

        public static Scene GetActiveScene() => new Scene(s_Active ?? DefaultScene());

        public static Scene GetSceneByName(string name)
        {
            SceneData d = s_Scenes.LastOrDefault(s => s.name == name);
            return new Scene(d);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!IsRegistered(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            s_Pending.Add((sceneName, mode, null, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData d = scene.Data;
            // This stub lets the last loaded scene be unloaded too, leaving no active scene until
            // GetActiveScene or a new object brings back an empty untitled one; Unity refuses to
            // unload the only loaded scene and logs an error instead.
            if (d == null || !s_Scenes.Contains(d) || s_Pending.Any(p => p.unload == d))
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            var op = new AsyncOperation();
            s_Pending.Add((null, LoadSceneMode.Additive, d, op));
            return op;
        }

        // ---- engine side ----
        internal static SceneData DontDestroyOnLoadScene => s_DontDestroy ??= new SceneData { handle = s_NextHandle++, name = "DontDestroyOnLoad", loaded = true };
        internal static SceneData SceneForNewObjects => s_Loading ?? s_Active ?? DefaultScene();
        internal static bool IsKnown(SceneData d) => s_Scenes.Contains(d) || d == s_DontDestroy;

        // With no scene loaded yet (tests, host start), objects go to an empty untitled scene, as in a new player.
        private static SceneData DefaultScene()
        {
            var d = new SceneData { handle = s_NextHandle++, name = "", loaded = true };
            s_Scenes.Add(d);
            s_Active = d;
            return d;
        }

        internal static IEnumerable<GameObject> AllRoots()
        {
            foreach (SceneData s in s_Scenes.ToList()) foreach (GameObject g in s.roots.ToList()) yield return g;
            if (s_DontDestroy != null) foreach (GameObject g in s_DontDestroy.roots.ToList()) yield return g;
        }

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            foreach (GameObject root in AllRoots()) foreach (GameObject g in root.Walk(true)) yield return g;
        }

        // Runs the loads and unloads asked for since the last frame (called early in Engine.Step).
        internal static void ProcessPending()
        {
            // Every queued load and unload runs to completion here within one call, in request
            // order, and each AsyncOperation is marked done right after its scene work, whereas
            // Unity loads a scene in the background and can spread the work over several frames.
            while (s_Pending.Count > 0)
            {
                var p = s_Pending[0];
                s_Pending.RemoveAt(0);
                if (p.unload != null) Unload(p.unload);
                else Load(p.name, p.mode);
                p.op.Complete();
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData s in s_Scenes.ToList()) Unload(s);
            var d = new SceneData { handle = s_NextHandle++, name = name };
            s_Scenes.Add(d);
            if (mode == LoadSceneMode.Single || s_Active == null) s_Active = d;
            SceneData prevLoading = s_Loading;
            s_Loading = d;
            d.building = true;
            try { s_Builders[name]?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_Loading = prevLoading; d.building = false; }
            foreach (GameObject root in d.roots.ToList()) Activation.Activate(root);
            d.loaded = true;
            Raise(sceneLoaded, h => ((Action<Scene, LoadSceneMode>)h)(new Scene(d), mode));
        }

        private static void Unload(SceneData d)
        {
            if (!s_Scenes.Contains(d)) return;
            foreach (GameObject g in d.roots.ToList()) Object.DestroyImmediate(g);
            d.loaded = false;
            s_Scenes.Remove(d);
            if (s_Active == d) s_Active = s_Scenes.LastOrDefault();
            Raise(sceneUnloaded, h => ((Action<Scene>)h)(new Scene(d)));
        }

        private static void Raise(Delegate handlers, Action<Delegate> call)
        {
            if (handlers == null) return;
            foreach (Delegate h in handlers.GetInvocationList())
            {
                try { call(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void ResetState()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            s_Active = s_Loading = null;
            s_DontDestroy = null;
        }
    }
}
