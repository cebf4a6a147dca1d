// Stand-in for the Unity engine (UnityEngine): Resources from src/Assets/Resources, TextAsset, ScriptableObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public byte[] bytes => data;
        public long dataSize => data.Length;
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className)
        {
            var t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetTypes().FirstOrDefault(x => x.Name == className || x.FullName == className)).FirstOrDefault(x => x != null);
            return t == null ? null : CreateInstance(t);
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }

    public static class Resources
    {
        internal static int buildingPrefab;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static string root;

        // src/Assets/Resources found by walking up from the app's folder, or env GAME_RESOURCES.
        public static string RootPath
        {
            get
            {
                if (root != null) return root;
                var env = Environment.GetEnvironmentVariable("GAME_RESOURCES");
                if (!string.IsNullOrEmpty(env)) return root = env;
                for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                {
                    var p = Path.Combine(d.FullName, "src", "Assets", "Resources");
                    if (Directory.Exists(p)) return root = p;
                }
                return root = Path.Combine(AppContext.BaseDirectory, "Resources");
            }
        }

        internal static void ClearCache() => cache.Clear();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (typeof(Component).IsAssignableFrom(type)) return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
            if (cache.TryGetValue(path, out var hit) && type.IsInstanceOfType(hit) && hit) return hit;
            var obj = LoadUncached(path, type);
            if (obj == null) return null;
            obj.resourcePath = path;
            if (obj.name == "") obj.name = Path.GetFileName(path);
            return cache[path] = obj;
        }

        static Object LoadUncached(string path, Type type)
        {
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                var builder = Builders.Prefab(path);
                if (builder != null)
                {
                    buildingPrefab++;
                    try { return (GameObject)builder.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                    finally { buildingPrefab--; }
                }
            }
            var file = FindFile(path);
            if (file != null)
            {
                // ScriptableObjects are read from .json files in JsonUtility's form, where Unity
                // loads them from its own serialized asset files.
                if (file.EndsWith(".json") && (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object)))
                {
                    var so = LoadScriptable(file, type);
                    if (so != null || type != typeof(Object)) return so;
                }
                if (type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(File.ReadAllBytes(file));
            }
            // Art: a blank object of the type when a file of that name is there (a placeholder); a missing asset is null, as in Unity.
            if (file == null || type == typeof(Object) || type.IsAbstract || typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(GameObject)
                || type == typeof(TextAsset) || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null)
                return null;
            return (Object)Activator.CreateInstance(type, true);
        }

        // A path names the asset without its extension, as in Unity (one given with it finds nothing).
        static string FindFile(string path)
        {
            var full = Path.Combine(RootPath, path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => Path.GetFileName(f).StartsWith(name + ".") && !f.EndsWith(".meta") && !f.EndsWith(".cs"))
                .OrderBy(f => f.Length).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
        }

        static Object LoadScriptable(string file, Type type)
        {
            var json = File.ReadAllText(file);
            var declared = JsonUtility.DeclaredType(json);
            var t = declared ?? type;
            if (!typeof(ScriptableObject).IsAssignableFrom(t) || t.IsAbstract || !type.IsAssignableFrom(t)) return null;
            var so = ScriptableObject.CreateInstance(t);
            JsonUtility.FromJsonOverwrite(json, so);
            return so;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            var found = new List<Object>();
            var dir = Path.Combine(RootPath, path);
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (f.EndsWith(".meta") || f.EndsWith(".cs")) continue;
                    var rel = Path.GetRelativePath(RootPath, f).Replace('\\', '/');
                    var o = Load(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length), type);
                    if (o != null && !found.Contains(o)) found.Add(o);
                }
            // Prefabs made by registered builders whose path lies under the folder are added after
            // the files, although no file backs them; Unity's LoadAll reads only assets in the
            // folder.
            foreach (var b in Builders.All())
                if (b.attr is PrefabBuilderAttribute p && p.Path.StartsWith(path.TrimEnd('/') + "/"))
                {
                    var o = Load(p.Path, type);
                    if (o != null) found.Add(o);
                }
            return found.ToArray();
        }

        /// <summary>
        /// Does nothing, where Unity frees the asset's memory and reloads it from disk on its next
        /// use.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// Returned already complete and frees nothing, where Unity unloads unreferenced assets
        /// over the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }
}
