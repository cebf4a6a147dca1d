// Stand-in for the Unity engine (UnityEngine): GameObject (components, active state, tags, layers, scenes, messages, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed partial class GameObject : Object
    {
        static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        internal bool isAsset, notifiedActive;
        bool active = true;
        string objTag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Resources.buildingPrefab > 0;
            if (!isAsset) { sceneData = SceneManager.ActiveData; all.Add(this); }
            Attach(new Transform());
            notifiedActive = activeInHierarchy && Lifecycle.suspended == 0;
            foreach (var t in components) AddComponent(t);
        }

        internal static IEnumerable<GameObject> Live()
        {
            all.RemoveAll(g => g.destroyed);
            return all.ToArray();
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        /// <summary>
        /// Any string, even one never defined as a tag, is stored here, and null becomes
        /// "Untagged"; Unity rejects tags that are not defined in the Tag Manager.
        /// </summary>
        public string tag { get => objTag; set => objTag = value ?? "Untagged"; }
        /// <summary>
        /// Any int is kept here; Unity only accepts layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => active;
        internal bool activeChain => active && (transform.parent == null || transform.parent.gameObject.activeChain);
        internal bool IsAsset => transform.root.gameObject.isAsset;
        public bool activeInHierarchy => !destroyed && activeChain && !IsAsset;
        public Scene scene => new Scene(IsAsset ? null : transform.root.gameObject.sceneData);
        public bool CompareTag(string t) => objTag == t;

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Lifecycle.Refresh(this);
        }

        internal void SetActiveSilently(bool value) => active = value;

        internal T Attach<T>(T c) where T : Component
        {
            c.go = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                var rt = (Transform)Activator.CreateInstance(type, true);
                transform.ReplaceWith(rt);
                rt.go = this;
                components[0] = rt;
                return rt;
            }
            var c = Attach((Component)Activator.CreateInstance(type, true));
            Lifecycle.Added(c);
            return c;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            bool wasActive = activeInHierarchy;
            foreach (var child in transform.Children().ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray())
            {
                if (wasActive && c.onEnabled) { c.onEnabled = false; Messages.Send(c, "OnDisable"); }
                if (c.awoken) Messages.Send(c, "OnDestroy");
                (c as MonoBehaviour)?.StopAllCoroutines();
            }
            foreach (var c in components) c.destroyed = true;   // siblings stay reachable from OnDestroy, as in Unity
            transform.parentInternal?.childList.Remove(transform);
            destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !activeChain) yield break;
            yield return this;
            foreach (var child in transform.Children())
                foreach (var g in child.gameObject.Subtree(includeInactive)) yield return g;
        }
        IEnumerable<GameObject> Ancestry() { for (var t = transform; t != null; t = t.parent) yield return t.gameObject; }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Subtree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Subtree(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public T GetComponentInParent<T>() => GetComponentsInParent<T>(false).FirstOrDefault();
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInParent(Type type) => Ancestry().Where(g => g.activeChain).SelectMany(g => g.GetComponents(type)).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Ancestry().Where(g => includeInactive || g.activeChain).SelectMany(g => g.GetComponents<T>()).ToArray();

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Deliver(new[] { this }, methodName, value, options);
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => Deliver(Subtree(false), methodName, parameter, options);
        public void SendMessageUpwards(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver) => SendMessageUpwards(methodName, null, options);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) => Deliver(Ancestry(), methodName, value, options);

        static void Deliver(IEnumerable<GameObject> targets, string method, object arg, SendMessageOptions options)
        {
            bool any = false;
            foreach (var g in targets.ToArray())
                if (g.activeInHierarchy)
                    foreach (var c in g.components.OfType<MonoBehaviour>().ToArray())
                        any |= arg == null ? Messages.Send(c, method) : Messages.Send(c, method, arg);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {method} has no receiver!");
        }

        // A named object with a MeshRenderer; its collider comes from the physics part (AddPrimitiveCollider).
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Only a MeshRenderer is added here, with no MeshFilter or mesh; Unity's
            // CreatePrimitive also adds a MeshFilter holding the primitive's mesh.
            go.AddComponent<MeshRenderer>();
            AddPrimitiveCollider(go, type);
            return go;
        }
        static partial void AddPrimitiveCollider(GameObject go, PrimitiveType type);

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split('/', 2);
                foreach (var g in Live())
                    if (g.name == parts[0] && g.activeInHierarchy && (!name.StartsWith("/") || g.transform.parent == null))
                    {
                        var t = parts.Length > 1 ? g.transform.Find(parts[1]) : g.transform;
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return Live().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        /// <summary>
        /// A tag that is not defined just gives an empty array in this stub; Unity throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Live().Where(g => g.objTag == tag && g.activeInHierarchy).ToArray();
    }
}
