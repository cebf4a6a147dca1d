// Stand-in for the Unity engine (UnityEngine): which fields Unity serializes, and Instantiate's copy of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    public static class Serial
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform) };
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Public or [SerializeField] fields of serializable types; for engine stand-in types every field not [NonSerialized].
        public static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (fi.IsInitOnly || fi.IsDefined(typeof(NonSerializedAttribute)) || !IsSerializable(fi.FieldType)) continue;
                    if (fi.IsPublic || fi.IsDefined(typeof(SerializeField), true) || t.Assembly == engine) list.Add(fi);
                }
            return fieldCache[type] = list.ToArray();
        }

        public static Type ElementType(Type t)
            => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        public static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface || t == typeof(object)) return false;
            var e = ElementType(t);
            if (e != null) return ElementType(e) == null && IsSerializable(e);
            if (t.IsGenericTypeDefinition || t.Namespace?.StartsWith("System") == true) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == engine;
        }
    }

    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null)
            {
                var copy = original.ShallowCopy();
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Lifecycle.Suspend();
            GameObject root;
            try
            {
                root = CloneTree(srcGo, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
                root.name = srcGo.name + "(Clone)";
                var st = srcGo.transform;
                if (parent != null)
                {
                    root.transform.SetParent(parent, false);
                    if (worldStays && pos == null) root.transform.SetPositionAndRotation(st.position, st.rotation);
                }
                else root.transform.SetPositionAndRotation(st.position, st.rotation);
                if (pos != null) root.transform.SetPositionAndRotation(pos.Value, rot.Value);
            }
            finally { Lifecycle.Resume(Array.Empty<GameObject>()); }
            Lifecycle.Refresh(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name) { tag = src.tag, layer = src.layer, isStatic = src.isStatic };
            dst.SetActiveSilently(src.activeSelf);
            map[src] = dst;
            var st = src.transform;
            var dt = st is RectTransform srt ? CopyRect(srt, dst.AddComponent<RectTransform>()) : dst.transform;
            dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            map[st] = dt;
            foreach (var c in src.components.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                var copy = dst.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
            }
            foreach (var child in st.Children())
                CloneTree(child.gameObject, map).transform.SetParent(dt, false);
            return dst;
        }

        static RectTransform CopyRect(RectTransform s, RectTransform d)
        {
            d.anchorMin = s.anchorMin; d.anchorMax = s.anchorMax; d.pivot = s.pivot; d.sizeDelta = s.sizeDelta;
            return d;
        }

        public static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Serial.Fields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in l) list.Add(CopyValue(item, map, depth));
                    return list;
            }
            var t = v.GetType();
            // A struct comes back as it is, so a list or class object inside a serializable struct
            // stays shared by original and clone, whereas Unity's copy gives the clone its own.
            if (t.IsValueType) return v;
            if (depth > 10) return null;
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
