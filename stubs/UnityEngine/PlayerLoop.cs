// Stand-in for Unity's player loop (the engine itself, not a Unity API): runs frames on one simulated
// clock, calls the MonoBehaviour messages by reflection as Unity does, runs coroutines, destroys objects
// at the end of the frame, pauses and resumes the app and quits it. The host program drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        /// <summary>A frame's step: 1/Application.targetFrameRate where it is set (Unity caps the frame rate there), else 1/60 s.</summary>
        public static float FrameSeconds => Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60f;

        /// <summary>Raised each frame after the MonoBehaviours' Update (UniRx's frame and time streams).</summary>
        public static event Action Updated;
        /// <summary>Raised at the end of each frame.</summary>
        public static event Action EndOfFrame;
        /// <summary>Raised when the app is paused (true) and resumed (false).</summary>
        public static event Action<bool> ApplicationPaused;
        /// <summary>Raised once when the application quits, after OnApplicationQuit.</summary>
        public static event Action Quitting;

        public static bool IsPaused { get; private set; }
        public static bool HasQuit { get; private set; }

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly List<Action> endOfFrameActions = new List<Action>();
        static readonly Stack<List<Component>> deferred = new Stack<List<Component>>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static bool InFrame { get; private set; }

        /// <summary>Runs one frame: Start, Update, coroutines, end of frame, destruction, scene loads.</summary>
        public static void RunFrame()
        {
            if (HasQuit) return;
            InFrame = true;
            try
            {
                Time.Advance(FrameSeconds);
                foreach (var mb in pendingStart.ToList())
                {
                    if (mb.destroyed) { pendingStart.Remove(mb); continue; }
                    if (!mb.isActiveAndEnabled) continue;
                    pendingStart.Remove(mb);
                    mb.started = true;
                    Send(mb, "Start");
                }
                // Each frame sends only Start and Update. Unity also sends FixedUpdate and
                // LateUpdate, which no behaviour receives here.
                foreach (var mb in behaviours.ToList())
                    if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Send(mb, "Update");
                Updated?.Invoke();
                foreach (var r in routines.ToList()) Resume(r);
                routines.RemoveAll(r => r.done);
                EndOfFrame?.Invoke();
                foreach (var d in pendingDestroy.ToList())
                    if (d.at <= Time.time) { pendingDestroy.Remove(d); d.obj.DestroyNow(); }
                var actions = endOfFrameActions.ToList();
                endOfFrameActions.Clear();
                foreach (var a in actions) a();
            }
            finally { InFrame = false; }
        }

        /// <summary>Runs frames for that much simulated (unscaled) time.</summary>
        public static void RunFor(float seconds)
        {
            for (double left = seconds; left > FrameSeconds / 2 && !HasQuit; left -= Time.unscaledDeltaTime) RunFrame();
        }

        public static void Pause(bool pause)
        {
            if (IsPaused == pause) return;
            IsPaused = pause;
            foreach (var mb in behaviours.ToList()) Send(mb, "OnApplicationPause", pause);
            ApplicationPaused?.Invoke(pause);
        }

        /// <summary>The user leaves the game: the app pauses, that much time passes, it resumes.</summary>
        public static void Away(float seconds)
        {
            Pause(true);
            Time.Skip(seconds);
            Pause(false);
        }

        public static void Quit()
        {
            if (HasQuit) return;
            foreach (var mb in behaviours.ToList()) Send(mb, "OnApplicationQuit");
            Quitting?.Invoke();
            // Quitting sends OnApplicationQuit and stops further frames but destroys nothing, so
            // behaviours get none of the OnDisable or OnDestroy calls that follow when Unity shuts
            // down.
            HasQuit = true;
        }

        /// <summary>A fresh start in the same process (tests): every object is destroyed, nothing is pending,
        /// the app runs again. The clock goes on.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.Live.Where(g => g.transform.parent == null).ToList()) go.DestroyNow();
            behaviours.Clear();
            pendingStart.Clear();
            routines.Clear();
            pendingDestroy.Clear();
            endOfFrameActions.Clear();
            HasQuit = false;
            IsPaused = false;
            Time.timeScale = 1f;
            Application.targetFrameRate = -1;
        }

        internal static void AtEndOfFrame(Action action)
        {
            if (InFrame) endOfFrameActions.Add(action);
            else action();
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            // Outside a frame, a zero delay destroys the object at once, so it reads as null right
            // after Destroy returns. Unity always waits until the end of the current frame.
            if (!InFrame && delay <= 0) obj.DestroyNow();
            else pendingDestroy.Add((obj, Time.time + delay));
        }

        /// <summary>While the returned scope is open, new components wait; when it closes they get their
        /// placeholders, then Awake/OnEnable in creation order (a scene being built, a copy being made).</summary>
        public static IDisposable DeferAwake(List<Component> created = null)
        {
            var list = created ?? new List<Component>();
            deferred.Push(list);
            return new Scope(() =>
            {
                for (int i = 0; i < list.Count; i++) Placeholders.Fill(list[i]);
                deferred.Pop();
                foreach (var c in list.Distinct().ToList()) Welcome(c);
            });
        }

        internal static void Created(Component c)
        {
            if (deferred.Count > 0) { deferred.Peek().Add(c); return; }
            Placeholders.Fill(c);
            Welcome(c);
        }

        static void Welcome(Component c)
        {
            if (c.destroyed || c.gameObject.asset) return;
            c.gameObject.FindComponentAddedHook()?.Invoke(c);
            if (c is MonoBehaviour mb && !behaviours.Contains(mb))
            {
                behaviours.Add(mb);
                pendingStart.Add(mb);
                if (c.gameObject.activeInHierarchy) Activate(mb);
            }
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            if (mb.enabledQuiet && !mb.destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (var t in ActiveSubtree(go.transform).ToList())
            {
                foreach (var mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!behaviours.Contains(mb) || mb.destroyed) continue;
                    if (nowActive) Activate(mb);
                    else
                    {
                        StopCoroutines(mb);
                        if (mb.enabledQuiet) Send(mb, "OnDisable");
                    }
                }
            }
        }

        /// <summary>The object and the descendants reached through active children only: those whose
        /// activeInHierarchy follows the object's.</summary>
        static IEnumerable<Transform> ActiveSubtree(Transform root)
        {
            yield return root;
            foreach (Transform child in root)
                if (child.gameObject.activeSelf)
                    foreach (var t in ActiveSubtree(child)) yield return t;
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb) || !behaviours.Contains(mb)) return;
            // Enabling a behaviour on an inactive object runs its Awake here, and disabling one
            // sends OnDisable even then. Unity sends neither while the object is inactive in the
            // hierarchy.
            if (enabled) Activate(mb);
            else Send(mb, "OnDisable");
        }

        internal static void DestroyComponent(Component c, bool wasActive)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb && behaviours.Contains(mb))
            {
                StopCoroutines(mb);
                if (wasActive && mb.enabledQuiet && mb.awoken) Send(mb, "OnDisable");
                if (mb.awoken) Send(mb, "OnDestroy");
                behaviours.Remove(mb);
                pendingStart.Remove(mb);
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            var key = (mb.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[key] = method;
            }
            if (method == null) return;
            try
            {
                var result = method.Invoke(mb, args);
                if (result is IEnumerator routine && message == "Start") StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // ---- coroutines ----

        sealed class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public int readyFrame;
            public Func<bool> waiting;
            public bool done;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator enumerator)
        {
            if (enumerator == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var r = new Routine { owner = owner };
            r.stack.Push(enumerator);
            routines.Add(r);
            Step(r);
            return new Coroutine(() => r.done);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var r in routines) if (r.owner == (object)owner) r.done = true;
        }

        static void Resume(Routine r)
        {
            if (r.done) return;
            if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) { r.done = true; return; }
            if (Time.frameCount < r.readyFrame || (r.waiting != null && r.waiting())) return;
            Step(r);
        }

        static void Step(Routine r)
        {
            while (true)
            {
                if (r.stack.Count == 0) { r.done = true; return; }
                var top = r.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); r.done = true; return; }
                if (!moved) { r.stack.Pop(); continue; }
                r.readyFrame = Time.frameCount + 1;
                r.waiting = null;
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        float until = Time.time + w.seconds;
                        r.readyFrame = 0;
                        r.waiting = () => Time.time < until;
                        return;
                    case Coroutine c:
                        r.readyFrame = 0;
                        r.waiting = () => !c.IsDone;
                        return;
                    case AsyncOperation op:
                        r.waiting = () => !op.isDone;
                        return;
                    case IEnumerator nested:
                        r.stack.Push(nested);
                        continue;
                    // Any other yielded value, a WaitForEndOfFrame included, resumes at the next
                    // frame's coroutine step after Update. Unity resumes WaitForEndOfFrame at the
                    // end of the same frame.
                    default:
                        return;
                }
            }
        }

        sealed class Scope : IDisposable
        {
            Action onDispose;
            public Scope(Action onDispose) { this.onDispose = onDispose; }
            public void Dispose() { var a = onDispose; onDispose = null; a?.Invoke(); }
        }
    }
}
