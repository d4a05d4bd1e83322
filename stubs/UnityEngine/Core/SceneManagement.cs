// Stand-in for the engine's SceneManagement (UnityEngine.SceneManagement): the scene list, loading (scenes load empty) and its callbacks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        SceneManager.SceneData Data { get { int h = handle; return SceneManager.loaded.FirstOrDefault(s => s.handle == h); } }

        public string name => Data?.name;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data != null;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Host.SceneObjects().Where(g => g.transform.parent == null && g.sceneHandle == h).ToArray();
        }
        public override bool Equals(object other) => other is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        internal class SceneData { public int handle; public string name; public int buildIndex; }

        internal const int DontDestroyHandle = -1;
        static int nextHandle = 1;
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        internal static readonly Dictionary<int, Func<bool>> holds = new Dictionary<int, Func<bool>>();
        static SceneData active;
        static List<string> buildScenes => Host.BuildScenes;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static int ActiveHandle { get { if (active == null) ResetScenes(); return active.handle; } }
        public static int sceneCount => loaded.Count;

        internal static void ResetScenes()
        {
            loaded.Clear();
            holds.Clear();
            active = new SceneData { handle = nextHandle++, name = buildScenes.Count > 0 ? buildScenes[0] : "Main", buildIndex = buildScenes.Count > 0 ? 0 : -1 };
            loaded.Add(active);
            Time.levelLoadNow = Time.now;
        }

        public static Scene GetActiveScene() => new Scene(ActiveHandle);
        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.name == name)?.handle ?? 0);

        public static bool SetActiveScene(Scene scene)
        {
            var data = loaded.FirstOrDefault(s => s.handle == scene.handle);
            if (data == null) return false;
            var old = GetActiveScene();
            active = data;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent == null && scene.IsValid()) go.sceneHandle = scene.handle;
        }

        // A scene of the build list (any name while Host.BuildScenes is empty), or null with the engine's error.
        static SceneData Resolve(string name, int index)
        {
            if (name != null && buildScenes.Count == 0) return new SceneData { name = name, buildIndex = -1 };
            if (name != null) index = buildScenes.IndexOf(name);
            else if (buildScenes.Count == 0) return new SceneData { name = index.ToString(), buildIndex = index };
            if (index >= 0 && index < buildScenes.Count) return new SceneData { name = buildScenes[index], buildIndex = index };
            Debug.LogError("Scene '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
            return null;
        }

        static void Load(SceneData data, LoadSceneMode mode)
        {
            if (data == null) return;
            data.handle = nextHandle++;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Host.SceneObjects().Where(g => g.transform.parent == null && g.sceneHandle != DontDestroyHandle).ToArray())
                    Host.DestroyNow(go);
                foreach (var s in loaded.ToArray()) { loaded.Remove(s); sceneUnloaded?.Invoke(new Scene(s.handle)); }
                var old = active;
                loaded.Add(data);
                active = data;
                Time.levelLoadNow = Time.now;
                activeSceneChanged?.Invoke(new Scene(old.handle), new Scene(data.handle));
            }
            else loaded.Add(data);
            sceneLoaded?.Invoke(new Scene(data.handle), mode);
        }

        // As in the engine, LoadScene finishes at the start of the next frame.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) { var d = Resolve(sceneName, -1); Later(() => Load(d, mode), d); }
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { var d = Resolve(null, sceneBuildIndex); Later(() => Load(d, mode), d); }

        static AsyncOperation Later(Action action, SceneData scene = null)
        {
            var op = new AsyncOperation { progressValue = 0.9f, finish = action };
            if (scene != null) op.ready = () => !holds.TryGetValue(scene.handle, out var ready) || ready();
            Host.pendingOps.Add((op, Time.frameCount));
            return op;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { var d = Resolve(sceneName, -1); return d == null ? null : Later(() => Load(d, mode), d); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { var d = Resolve(null, sceneBuildIndex); return d == null ? null : Later(() => Load(d, mode), d); }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Later(() => Unload(loaded.FirstOrDefault(s => s.name == sceneName)));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => Later(() => Unload(loaded.FirstOrDefault(s => s.buildIndex == sceneBuildIndex)));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Later(() => Unload(loaded.FirstOrDefault(s => s.handle == scene.handle)));

        static void Unload(SceneData data)
        {
            if (data == null) return;
            foreach (var go in Host.SceneObjects().Where(g => g.transform.parent == null && g.sceneHandle == data.handle).ToArray())
                Host.DestroyNow(go);
            loaded.Remove(data);
            if (active == data && loaded.Count > 0) active = loaded[0];
            sceneUnloaded?.Invoke(new Scene(data.handle));
        }
    }
}
