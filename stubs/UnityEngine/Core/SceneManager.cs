// Stand-in for UnityEngine.SceneManagement: Scene, SceneManager, LoadSceneMode.
// Scenes are not written: loading one makes an empty scene, runs the builder that the start registered for that name
// with SceneManager.RegisterSceneBuilder(string name, Action<Scene> build) (the registration order gives the build
// indices; a scene with no builder loads empty and says so), and raises the events; a Single load first destroys every
// object not marked DontDestroyOnLoad.
// LoadScene and LoadSceneAsync take effect at the start of the next EngineLoop.Step().
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_handle;
        internal Scene(int handle) { m_handle = handle; }
        internal SceneManager.Data data => SceneManager.Find(m_handle);

        public int handle => m_handle;
        public string name => data?.name;
        /// <summary>
        /// This stub builds the path from the scene name, whereas Unity returns the asset path the
        /// scene was actually loaded from.
        /// </summary>
        public string path => data == null ? "" : "Assets/Scenes/" + data.name + ".unity";
        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.loaded;
        public bool isDirty => false;
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() => data != null && data.loaded;
        /// <summary>
        /// A scene that is not loaded or not valid gives an empty array in this stub, because its
        /// roots were destroyed or never existed. Unity throws an ArgumentException for a scene
        /// that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            int h = m_handle;
            return EngineLoop.s_gameObjects.FindAll(g => g.transform.m_parent == null && g.m_scene == h).ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

        public bool Equals(Scene other) => m_handle == other.m_handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => m_handle;
        public static bool operator ==(Scene a, Scene b) => a.m_handle == b.m_handle;
        public static bool operator !=(Scene a, Scene b) => a.m_handle != b.m_handle;
    }

    public static class SceneManager
    {
        internal sealed class Data { public int handle, buildIndex; public string name; public bool loaded; }

        internal const int DontDestroyHandle = -1;
        static readonly Data s_dontDestroy = new Data { handle = DontDestroyHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
        static readonly List<Data> s_scenes = new List<Data>();
        static readonly Dictionary<int, Data> s_all = new Dictionary<int, Data>();
        static readonly List<string> s_build = new List<string>();
        static readonly Dictionary<string, Action<Scene>> s_builders = new Dictionary<string, Action<Scene>>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static int s_nextHandle, s_active, s_building;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // How the start builds a named scene; the name also joins the build list (its build index is its position).
        public static void RegisterSceneBuilder(string name, Action<Scene> build)
        {
            if (!s_build.Contains(name)) s_build.Add(name);
            s_builders[name] = build;
        }
        public static bool HasSceneBuilder(string name) => s_builders.ContainsKey(name);

        internal static Data Find(int handle) => handle == DontDestroyHandle ? s_dontDestroy : s_all.TryGetValue(handle, out Data d) ? d : null;
        internal static int CreationHandle { get { if (s_building != 0) return s_building; Active(); return s_active; } }

        static Data Active()
        {
            if (s_scenes.Count == 0) { var d = New("Untitled", -1); s_active = d.handle; }
            return Find(s_active) ?? s_scenes[0];
        }

        static Data New(string name, int buildIndex)
        {
            var d = new Data { handle = ++s_nextHandle, name = name, buildIndex = buildIndex, loaded = true };
            s_scenes.Add(d);
            s_all[d.handle] = d;
            return d;
        }

        public static int sceneCount { get { Active(); return s_scenes.Count; } }
        public static int sceneCountInBuildSettings => s_build.Count;
        public static Scene GetActiveScene() => new Scene(Active().handle);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.handle == DontDestroyHandle) return false;
            Scene old = GetActiveScene();
            s_active = scene.handle;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) { Active(); return new Scene(s_scenes[index].handle); }
        public static Scene GetSceneByName(string name) { Active(); return new Scene(s_scenes.Find(d => d.name == name)?.handle ?? 0); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { Active(); return new Scene(s_scenes.Find(d => d.buildIndex == buildIndex)?.handle ?? 0); }
        public static Scene CreateScene(string sceneName) { Active(); return new Scene(New(sceneName, -1).handle); }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go != null && go.transform.parent == null && scene.isLoaded) go.m_scene = scene.handle;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex, mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex >= 0 && sceneBuildIndex < s_build.Count) return LoadSceneAsync(s_build[sceneBuildIndex], mode);
            Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
            return null;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_pending.Add((sceneName, mode, op));
            return op;
        }

        // Called at the start of each frame: performs queued loads in order; one held by allowSceneActivation = false holds the rest.
        internal static void ProcessPending()
        {
            while (s_pending.Count > 0)
            {
                var (name, mode, op) = s_pending[0];
                if (!op.allowSceneActivation) { op.progress = 0.9f; return; }
                s_pending.RemoveAt(0);
                Load(name, mode);
                op.Complete();
                EngineLoop.s_operations.Add(op);
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            Scene old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
                foreach (Data d in s_scenes.ToArray()) Unload(d);
            // Unity rejects a scene name that is not in the build settings with an error and loads
            // nothing. Here any name loads, and one that was never registered gets build index -1,
            // because IndexOf finds no match.
            Data data = New(name, s_build.IndexOf(name));
            var scene = new Scene(data.handle);
            if (mode == LoadSceneMode.Single) { s_active = data.handle; Time.LevelLoaded(); }
            if (s_builders.TryGetValue(name, out Action<Scene> build))
            {
                s_building = data.handle;
                try { build(scene); }
                catch (Exception e) { EngineLoop.Report(e, null); }
                finally { s_building = 0; }
            }
            else Debug.Log("Scene '" + name + "' has no builder: it loaded empty.");
            sceneLoaded?.Invoke(scene, mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, scene);
        }

        static void Unload(Data d)
        {
            foreach (GameObject go in new Scene(d.handle).GetRootGameObjects()) EngineLoop.DestroyNow(go);
            d.loaded = false;
            s_scenes.Remove(d);
            if (s_active == d.handle) s_active = s_scenes.Count > 0 ? s_scenes[0].handle : 0;
            sceneUnloaded?.Invoke(new Scene(d.handle));
        }

        public static bool UnloadScene(string sceneName) => UnloadSceneAsync(sceneName) != null;
        public static bool UnloadScene(int sceneBuildIndex) => UnloadSceneAsync(sceneBuildIndex) != null;
        public static bool UnloadScene(Scene scene) => UnloadSceneAsync(scene) != null;
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);
        /// <summary>
        /// The unload happens at once in this stub, so roots are destroyed and sceneUnloaded is
        /// raised before the method returns. Unity performs the unload asynchronously over later
        /// frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            Data d = scene.handle == DontDestroyHandle ? null : Find(scene.handle);
            if (d == null || !d.loaded || s_scenes.Count < 2) return null;
            Unload(d);
            return new AsyncOperation(true);
        }

        internal static void Reset()
        {
            s_scenes.Clear(); s_all.Clear(); s_pending.Clear();
            s_active = s_building = 0;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }
    }
}
