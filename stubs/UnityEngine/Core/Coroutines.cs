// Stand-in for the Unity engine (UnityEngine): coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator root;
        internal MonoBehaviour owner;
        internal string methodName;
        internal bool done;
        internal Exception error;
        internal Coroutines.Wait wait;
        internal int resumeFrame;
        internal float until;
        internal object waitingOn;

        internal Coroutine() { }
        internal void Stop()
        {
            done = true;
            owner?.routines.Remove(this);
            Coroutines.running.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float end = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (end < 0f) end = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < end - 1e-6f) return true;
                end = -1f;
                return false;
            }
        }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public virtual bool isDone => done;
        /// <summary>
        /// Progress has no values in between here: 1 once done, 0.9 while activation is held back,
        /// otherwise 0; Unity reports the load as it goes.
        /// </summary>
        public virtual float progress => isDone ? 1f : allowSceneActivation ? 0f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Only stored and never read here; Unity uses it to order pending asynchronous operations.
        /// </summary>
        public int priority { get; set; }
        /// <summary>
        /// A plain event here, so a handler added after Complete has run is never called, whereas
        /// Unity calls a handler registered on an already finished operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete() { done = true; completed?.Invoke(this); }
    }
}

namespace UnityEngine.StandIn
{
    public static class Coroutines
    {
        public enum Wait { Frame, Seconds, FixedUpdate, EndOfFrame, Coroutine, Async }
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        public static Coroutine Start(IEnumerator routine, MonoBehaviour owner)
        {
            var co = new Coroutine { root = routine, owner = owner };
            co.stack.Push(routine);
            running.Add(co);
            owner?.routines.Add(co);
            Advance(co);
            return co;
        }

        internal static void Clear()
        {
            foreach (var co in running.ToArray()) co.Stop();
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    co.error = ex;
                    if (co.owner != null) Debug.LogException(ex, co.owner);
                    co.Stop();
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.Stop();
                        foreach (var parent in running.ToArray())
                            if (parent.wait == Wait.Coroutine && parent.waitingOn == co && !parent.done) Advance(parent);
                        return;
                    }
                    continue;
                }
                var y = top.Current;
                co.resumeFrame = Time.frameCount + 1;
                co.waitingOn = y;
                switch (y)
                {
                    case WaitForSeconds ws: co.wait = Wait.Seconds; co.until = Time.time + ws.seconds; return;
                    case WaitForFixedUpdate _: co.wait = Wait.FixedUpdate; return;
                    case WaitForEndOfFrame _:
                        co.wait = Wait.EndOfFrame;
                        co.resumeFrame = EngineLoop.beforeEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                        return;
                    case Coroutine _: co.wait = Wait.Coroutine; return;
                    case AsyncOperation _: co.wait = Wait.Async; return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    default: co.wait = Wait.Frame; co.until = Time.time; return;
                }
            }
        }

        static bool Ready(Coroutine co, Wait phase)
        {
            switch (co.wait)
            {
                case Wait.FixedUpdate: return phase == Wait.FixedUpdate;
                case Wait.EndOfFrame: return phase == Wait.EndOfFrame && Time.frameCount >= co.resumeFrame;
                case Wait.Frame: return phase == Wait.Frame && Time.frameCount >= co.resumeFrame;
                case Wait.Seconds: return phase == Wait.Frame && Time.frameCount >= co.resumeFrame && Time.time >= co.until - 1e-5f;
                case Wait.Coroutine: return phase == Wait.Frame && ((Coroutine)co.waitingOn).done;
                case Wait.Async: return phase == Wait.Frame && ((AsyncOperation)co.waitingOn).isDone;
            }
            return false;
        }

        // As in Unity, coroutines due at the same frame resume in the order of their due times
        // (a `yield return null` before a WaitForSeconds that ends in that frame).
        internal static void Resume(Wait phase)
        {
            foreach (var co in running.OrderBy(c => c.wait == Wait.Frame || c.wait == Wait.Seconds ? c.until : float.MinValue).ToArray())
            {
                if (co.done) continue;
                if (co.owner != null && (co.owner.destroyed || !co.owner.go.activeInHierarchy)) { co.Stop(); continue; }
                if (Ready(co, phase)) Advance(co);
            }
        }
    }
}
