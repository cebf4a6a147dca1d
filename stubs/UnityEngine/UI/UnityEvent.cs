// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent and UnityEvent<T0> listener lists.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    // A listener that is a method of a UnityEngine.Object is kept as target + method name, so Instantiate points it at
    // the clone's counterpart, as Unity does for calls wired in the inspector; other delegates are runtime-only.
    public abstract class UnityEventBase
    {
        internal class Call { public Object target; public string method; [NonSerialized] public Delegate action; }
        internal List<Call> calls = new List<Call>();

        protected void Add(Delegate d)
        {
            if (d == null) return;
            var owner = d.Target as Object;
            calls.Add(new Call { target = owner, method = owner is null ? null : d.Method.Name, action = d });
        }
        protected void Remove(Delegate d) => calls.RemoveAll(c => Equals(c.action, d) || (c.target is object && c.target == (d.Target as Object) && c.method == d.Method.Name));
        public void RemoveAllListeners() => calls.Clear();

        protected IEnumerable<T> Listeners<T>(params Type[] args) where T : Delegate
        {
            foreach (var c in calls.ToArray())
            {
                if (c.target is object && c.target == null) continue;
                if (c.action == null && c.target is object) c.action = Bind(c, typeof(T), args);
                if (c.action is T d) yield return d;
            }
        }

        static Delegate Bind(Call c, Type type, Type[] args)
        {
            for (var t = c.target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(c.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (m != null) return m.CreateDelegate(type, c.target);
            }
            return null;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (var d in Listeners<UnityAction>()) d(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (var d in Listeners<UnityAction<T0>>(typeof(T0))) d(arg0); }
    }
}
