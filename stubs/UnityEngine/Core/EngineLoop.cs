// Stand-in for the Unity engine (UnityEngine): the frame loop, Time, message dispatch by reflection and the component lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Time
    {
        internal static bool inFixedStep;
        static float dt;
        internal static double timeD, unscaledD;
        public static float time { get => (float)timeD; internal set => timeD = value; }
        public static float deltaTime { get => inFixedStep ? fixedDeltaTime : dt; internal set => dt = value; }
        public static float unscaledTime { get => (float)unscaledD; internal set => unscaledD = value; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        /// <summary>
        /// Equal to deltaTime here with no smoothing, unlike Unity, which averages recent frame
        /// times.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        /// <summary>
        /// Only stored: Step never caps deltaTime or the number of fixed steps with it, as Unity
        /// does.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Advances by EngineLoop.FrameStep per Step rather than with wall-clock time as in Unity,
        /// so two reads in one frame give the same value and WaitForSecondsRealtime ends only as
        /// frames are stepped.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        internal static float levelLoadTime;
    }
}

namespace UnityEngine.StandIn
{
    // One frame = starts, fixed steps (FixedUpdate, AfterFixedStep hook, WaitForFixedUpdate), Update, Invoke and
    // coroutines, LateUpdate, camera and visibility messages, EndOfFrame hook, WaitForEndOfFrame, deferred Destroy, AfterFrame hook.
    public static class EngineLoop
    {
        public static float FrameStep = 1f / 60f;
        public static event Action BeforeFixedUpdate, AfterFixedStep, BeforeUpdate, EndOfFrame, AfterFrame, OnReset;
        public static bool QuitRequested { get; internal set; }
        public static int LoggedExceptions => Debug.exceptionCount;
        internal static bool beforeEndOfFrame;
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float due)> destroys = new List<(Object, float)>();
        static float fixedAccumulator;

        internal static void ScheduleDestroy(Object obj, float delay) => destroys.Add((obj, Time.time + delay));

        static MonoBehaviour[] Live()
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.ToArray();
        }
        static void Call(string message, Func<MonoBehaviour, bool> when)
        {
            foreach (var b in Live())
                if (!b.destroyed && b.onEnabled && when(b) && b.go.activeInHierarchy) Messages.Send(b, message);
        }

        public static void Step()
        {
            Time.frameCount++;
            Input.NextFrame();
            // Frame times are fixed at FrameStep rather than measured as in Unity, so the same
            // sequence of steps always gives the same times.
            Time.unscaledDeltaTime = FrameStep;
            Time.unscaledD += FrameStep;
            Time.deltaTime = FrameStep * Time.timeScale;
            Time.timeD += Time.deltaTime;
            beforeEndOfFrame = true;
            SceneManager.ProcessPending();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    BeforeFixedUpdate?.Invoke();
                    Call("FixedUpdate", b => b.started);
                    AfterFixedStep?.Invoke();
                    Coroutines.Resume(Coroutines.Wait.FixedUpdate);
                }
                finally { Time.inFixedStep = false; }
            }
            BeforeUpdate?.Invoke();
            Call("Update", b => b.started);
            Invokes.Run();
            Coroutines.Resume(Coroutines.Wait.Frame);
            Call("LateUpdate", b => b.started);
            Camera.RenderFrame();
            EndOfFrame?.Invoke();
            beforeEndOfFrame = false;
            Coroutines.Resume(Coroutines.Wait.EndOfFrame);
            ProcessDestroys();
            AfterFrame?.Invoke();
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = Live().Where(b => !b.started && b.onEnabled && b.go.activeInHierarchy).ToArray();
                if (pending.Length == 0) return;
                foreach (var b in pending)
                    if (!b.started && b.onEnabled && !b.destroyed) { b.started = true; Messages.Send(b, "Start"); }
            }
        }

        static void ProcessDestroys()
        {
            var due = destroys.Where(d => d.due <= Time.time + 1e-6f).ToArray();
            destroys.RemoveAll(d => d.due <= Time.time + 1e-6f);
            foreach (var d in due) Object.DestroyImmediate(d.obj);
        }

        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameStep));
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition()) { if (Time.unscaledTime >= end) return false; Step(); }
            return true;
        }

        // Runs an IEnumerator as an engine coroutine (no owner), stepping frames until it ends; rethrows its exception.
        public static void RunCoroutine(IEnumerator routine, float maxSeconds = 600f)
        {
            var co = Coroutines.Start(routine, null);
            if (!RunUntil(() => co.done, maxSeconds)) { co.Stop(); throw new TimeoutException($"Coroutine still running after {maxSeconds} s of game time"); }
            if (co.error != null) ExceptionDispatchInfo.Capture(co.error).Throw();
        }

        // As Unity quits: OnApplicationQuit to all, then every object is disabled before any is destroyed (so OnDisable
        // still finds the managers); saves PlayerPrefs, then resets.
        public static void Quit()
        {
            foreach (var b in Live()) if (b.go.activeInHierarchy) Messages.Send(b, "OnApplicationQuit");
            foreach (var b in Live()) if (b.go.activeInHierarchy) Lifecycle.Deactivate(b);
            PlayerPrefs.Save();
            Reset();
        }

        // Destroys every object and clears time, scenes, input and pending work: a clean start.
        public static void Reset()
        {
            // Objects made while others are destroyed (a singleton found again from OnDisable) go too.
            for (int pass = 0; pass < 5 && GameObject.Live().Any(g => g.transform.parent == null); pass++)
                foreach (var g in GameObject.Live().Where(g => g.transform.parent == null).ToArray()) g.DestroyNow();
            behaviours.Clear(); destroys.Clear();
            Coroutines.Clear(); Invokes.Clear();
            Time.time = Time.unscaledTime = Time.fixedTime = Time.levelLoadTime = 0f;
            Time.frameCount = 0; Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f;
            fixedAccumulator = 0f; QuitRequested = false;
            SceneManager.ResetScenes();
            Input.ResetState();
            Resources.ClearCache();
            OnReset?.Invoke();
        }
    }

    // Calls engine messages (Awake, Update, OnTriggerEnter ...) by name on any Object, private methods included.
    public static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        public static MethodInfo Find(Type type, string name, int argCount)
        {
            if (cache.TryGetValue((type, name, argCount), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && !mi.IsGenericMethodDefinition)
                    {
                        int n = mi.GetParameters().Length;
                        if (n == argCount) { m = mi; break; }
                        if (n == 0 && argCount == 1) m = mi;
                    }
            return cache[(type, name, argCount)] = m;
        }

        // Returns whether the target has the method. A returned IEnumerator runs as a coroutine. Exceptions are logged.
        public static bool Send(Object target, string name, params object[] args)
        {
            var m = Find(target.GetType(), name, args.Length);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
                if (r is IEnumerator e && target is MonoBehaviour mb && mb.go.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (Exception ex) { Debug.LogException(ex, target); }
            return true;
        }

        internal static object Invoke(Object target, string name, params object[] args)
        {
            var m = Find(target.GetType(), name, args.Length);
            if (m == null) { Debug.LogError($"Trying to Invoke method: {target.GetType().Name}.{name} couldn't be called."); return null; }
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null); }
            catch (Exception ex) { Debug.LogException(ex, target); return null; }
        }
    }

    // Awake / OnEnable / OnDisable as objects and components become active or inactive.
    // While suspended (scene and prefab building, Instantiate), messages wait until Refresh.
    public static class Lifecycle
    {
        internal static int suspended;

        public static void Suspend() => suspended++;
        public static void Resume(IEnumerable<GameObject> roots)
        {
            suspended--;
            foreach (var r in roots.ToArray()) Refresh(r);
        }

        internal static void Added(Component c)
        {
            if (suspended == 0 && c.go.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            if (c.destroyed || c is Transform) return;
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
                Messages.Send(c, "Awake");
                if (c.destroyed || !c.go.activeInHierarchy) return;
            }
            if (!c.onEnabled && c.isEnabled) { c.onEnabled = true; Messages.Send(c, "OnEnable"); }
        }

        internal static void Deactivate(Component c)
        {
            if (c.onEnabled) { c.onEnabled = false; Messages.Send(c, "OnDisable"); }
            (c as MonoBehaviour)?.StopAllCoroutines();
        }

        public static void Refresh(GameObject root)
        {
            if (suspended > 0 || root == null) return;
            foreach (var g in root.Subtree(true).ToArray())
            {
                bool now = g.activeInHierarchy;
                if (!now && !g.notifiedActive) continue;
                g.notifiedActive = now;
                foreach (var c in g.components.ToArray())
                {
                    if (now != g.activeInHierarchy) break;
                    if (now) Activate(c); else Deactivate(c);
                }
            }
        }

        internal static void EnabledChanged(Component c)
        {
            if (suspended > 0 || c.go == null || !c.go.activeInHierarchy) return;
            if (c.isEnabled) Activate(c);
            else if (c.onEnabled) { c.onEnabled = false; Messages.Send(c, "OnDisable"); }
        }
    }

    internal static class Invokes
    {
        class Entry { public MonoBehaviour mb; public string method; public float due, repeat; }
        static readonly List<Entry> entries = new List<Entry>();

        public static void Add(MonoBehaviour mb, string method, float delay, float repeat)
            => entries.Add(new Entry { mb = mb, method = method, due = Time.time + delay, repeat = repeat });
        public static void Cancel(MonoBehaviour mb, string method) => entries.RemoveAll(e => e.mb == mb && (method == null || e.method == method));
        public static bool Pending(MonoBehaviour mb, string method) => entries.Any(e => e.mb == mb && (method == null || e.method == method));
        public static void Clear() => entries.Clear();

        public static void Run()
        {
            entries.RemoveAll(e => e.mb.destroyed);
            foreach (var e in entries.Where(e => e.due <= Time.time + 1e-6f).ToArray())
            {
                if (e.mb.destroyed || !e.mb.go.activeInHierarchy) continue;
                if (e.repeat > 0f) e.due += e.repeat; else entries.Remove(e);
                Messages.Invoke(e.mb, e.method);
            }
        }
    }
}
