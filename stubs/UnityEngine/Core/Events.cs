// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent (wired and runtime listeners).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // A listener that is a method of a UnityEngine.Object is kept as target + method name, so Instantiate points it at
    // the clone's counterpart, as Unity does for calls wired in the inspector (scene builders wire with AddListener);
    // other delegates (lambdas, static methods) are runtime listeners, not copied by Instantiate, as in Unity.
    [Serializable]
    public abstract class UnityEventBase
    {
        internal class Call { public Object target; public string method; public bool fixedCall, fixedArgument; public string argument; public Object objectArgument; [NonSerialized] public Delegate action; }
        internal List<Call> calls = new List<Call>();

        // As the inspector wires them: a method without parameters on any event (its arguments are dropped), and a method
        // with one fixed int, float, bool, string or Object argument (an Object inside the copied tree is remapped too).
        public void AddVoidListener(UnityAction call) => AddFixed(call, call, false, null);
        public void AddListener<T>(UnityAction<T> call, T argument) => AddFixed(call, () => call(argument), true, argument);

        void AddFixed(Delegate call, UnityAction action, bool hasArgument, object argument)
        {
            Add(call);
            if (calls.Count == 0 || calls[calls.Count - 1].action != (object)call) return;
            var c = calls[calls.Count - 1];
            c.action = action;
            c.fixedCall = true;
            c.fixedArgument = hasArgument;
            c.objectArgument = argument as Object;
            c.argument = argument is Object ? null : Convert.ToString(argument, CultureInfo.InvariantCulture);
        }

        protected void Add(Delegate d)
        {
            if (d == null) return;
            var owner = d.Target as Object;
            (calls ??= new List<Call>()).Add(new Call { target = owner, method = owner is null ? null : d.Method.Name, action = d });
        }
        protected void Remove(Delegate d) => calls?.RemoveAll(c => Equals(c.action, d) || (c.target is object && c.target == (d.Target as Object) && c.method == d.Method.Name));
        public void RemoveAllListeners() => calls?.Clear();
        public int GetListenerCount() => calls?.Count ?? 0;

        // Live listeners in order; a copied call is bound to its (new) target on first use; calls on destroyed targets are skipped.
        protected IEnumerable<T> Listeners<T>(params Type[] args) where T : Delegate
        {
            if (calls == null) yield break;
            foreach (var c in calls.ToArray())
            {
                if (c.target is object && c.target == null) continue;
                if (c.action == null && c.target is object) c.action = Bind(c, typeof(T), args);
                if (c.action is T d) yield return d;
                else if (c.action is UnityAction fixedCall) fixedCall();
            }
        }

        static Delegate Bind(Call c, Type type, Type[] args)
        {
            if (c.fixedCall) return BindFixed(c);
            for (var t = c.target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(c.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (m != null) return m.CreateDelegate(type, c.target);
            }
            return null;
        }

        static Delegate BindFixed(Call c)
        {
            for (var t = c.target.GetType(); t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ps = m.GetParameters();
                    if (m.Name != c.method || ps.Length != (c.fixedArgument ? 1 : 0)) continue;
                    var target = c.target;
                    var value = !c.fixedArgument ? null : c.objectArgument is object ? c.objectArgument : Convert.ChangeType(c.argument, ps[0].ParameterType, CultureInfo.InvariantCulture);
                    return (UnityAction)(() => m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, c.fixedArgument ? new[] { value } : null, null));
                }
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (var d in Listeners<UnityAction>()) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (var d in Listeners<UnityAction<T0>>(typeof(T0))) d(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (var d in Listeners<UnityAction<T0, T1>>(typeof(T0), typeof(T1))) d(arg0, arg1); }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
