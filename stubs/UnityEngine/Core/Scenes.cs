// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes built by [SceneBuilder] methods, DontDestroyOnLoad scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.StandIn
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SceneBuilderAttribute : Attribute
    {
        public readonly string Name;
        public readonly int BuildIndex;
        public SceneBuilderAttribute(string name, int buildIndex = -1) { Name = name; BuildIndex = buildIndex; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PrefabBuilderAttribute : Attribute
    {
        public readonly string Path;
        public PrefabBuilderAttribute(string path) { Path = path; }
    }

    public static class Builders
    {
        static List<(Attribute attr, MethodInfo method)> found;

        public static IEnumerable<(Attribute attr, MethodInfo method)> All()
        {
            if (found != null) return found;
            try { Assembly.Load("Game"); } catch (Exception) { }
            found = new List<(Attribute, MethodInfo)>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!asm.GetReferencedAssemblies().Any(a => a.Name == "UnityEngine")) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        foreach (var a in m.GetCustomAttributes<SceneBuilderAttribute>()) found.Add((a, m));
                        foreach (var a in m.GetCustomAttributes<PrefabBuilderAttribute>()) found.Add((a, m));
                    }
            }
            return found;
        }
        public static MethodInfo Scene(string name) => All().FirstOrDefault(b => b.attr is SceneBuilderAttribute s && s.Name == name).method;
        public static MethodInfo Scene(int index) => All().FirstOrDefault(b => b.attr is SceneBuilderAttribute s && s.BuildIndex == index).method;
        public static MethodInfo Prefab(string path) => All().FirstOrDefault(b => b.attr is PrefabBuilderAttribute p && p.Path == path).method;
    }
}

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        static int nextHandle;
        public readonly string name;
        public readonly int buildIndex, handle = ++nextHandle;
        public bool loaded = true;
        public SceneData(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
    }

    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        /// <summary>
        /// This path is fixed and built from the name; Unity returns the scene asset's real path,
        /// which need not be under Assets/Scenes.
        /// </summary>
        public string path => data == null ? "" : $"Assets/Scenes/{data.name}.unity";
        public int buildIndex => data?.buildIndex ?? -1;
        public int handle => data?.handle ?? 0;
        public bool isLoaded => data != null && data.loaded;
        public bool IsValid() => data != null;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects()
        {
            var d = data;
            return d == null ? new GameObject[0] : GameObject.Live().Where(g => g.transform.parent == null && g.sceneData == d).ToArray();
        }
        public bool Equals(Scene other) => data == other.data;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
    }

    public static class SceneManager
    {
        static readonly List<SceneData> loaded = new List<SceneData> { new SceneData("", -1) };
        static SceneData ddol;
        static readonly List<(string name, int index, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, int, LoadSceneMode, AsyncOperation)>();
        internal static SceneData ActiveData { get; private set; } = loaded[0];
        internal static SceneData DontDestroyScene => ddol ??= new SceneData("DontDestroyOnLoad", -1);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => loaded.Count;
        public static Scene GetActiveScene() => new Scene(ActiveData);
        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.name == name));
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = ActiveData;
            ActiveData = scene.data;
            activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => pending.Add((sceneName, -1, mode, null));
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => pending.Add((null, sceneBuildIndex, mode, null));
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, -1, mode, op));
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            pending.Add((null, sceneBuildIndex, mode, op));
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var s = loaded.FirstOrDefault(d => d.name == sceneName);
            if (s != null) Unload(s);
            var op = new AsyncOperation();
            // The unload happens at once and the operation comes back already complete, even when
            // no scene has that name; Unity unloads over later frames.
            op.Complete();
            return op;
        }

        static void Unload(SceneData s)
        {
            foreach (var g in new Scene(s).GetRootGameObjects()) g.DestroyNow();
            s.loaded = false;
            loaded.Remove(s);
            sceneUnloaded?.Invoke(new Scene(s));
        }

        // Loads requested before this frame, at its start (as Unity does); one asked for during a load waits a frame.
        internal static void ProcessPending()
        {
            for (int n = pending.Count; n > 0 && pending.Count > 0; n--)
            {
                var p = pending[0];
                if (p.op != null && !p.op.allowSceneActivation) return;
                pending.RemoveAt(0);
                Load(p.name, p.index, p.mode);
                p.op?.Complete();
            }
        }

        static void Load(string name, int index, LoadSceneMode mode)
        {
            var builder = name != null ? Builders.Scene(name) : Builders.Scene(index);
            var attr = builder?.GetCustomAttribute<SceneBuilderAttribute>();
            name ??= attr?.Name ?? $"Scene{index}";
            if (index < 0) index = attr?.BuildIndex ?? -1;
            if (mode == LoadSceneMode.Single)
                foreach (var s in loaded.ToArray()) Unload(s);
            var data = new SceneData(name, index);
            loaded.Add(data);
            var previous = ActiveData;
            ActiveData = data;
            Time.levelLoadTime = Time.time;
            // A scene with no builder still loads here, empty, with only a log message; Unity logs
            // an error and loads nothing for a scene that is not in the build settings.
            if (builder == null) Debug.Log($"Scene '{name}' has no builder: loaded empty.");
            else
            {
                // Roots the build made, also those it kept with DontDestroyOnLoad (a manager's Instance asked for).
                var before = new HashSet<GameObject>(GameObject.Live().Where(g => g.transform.parent == null));
                Lifecycle.Suspend();
                try { builder.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception ex) { Debug.LogException(ex); }
                finally { Lifecycle.Resume(GameObject.Live().Where(g => g.transform.parent == null && !before.Contains(g)).ToArray()); }
            }
            if (mode == LoadSceneMode.Additive && previous.loaded) ActiveData = previous;
            else if (previous != data) activeSceneChanged?.Invoke(new Scene(previous), new Scene(data));
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        internal static void ResetScenes()
        {
            pending.Clear();
            loaded.Clear();
            loaded.Add(ActiveData = new SceneData("", -1));
            ddol = null;
        }
    }
}
