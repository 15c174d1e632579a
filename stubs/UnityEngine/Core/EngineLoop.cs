// Stand-in for UnityEngine (engine core): the frame driver that the start (player/) and the tests step.
//
//   EngineLoop.Step()                 runs one frame: objects Destroy()ed between frames go, Time advances by FrameStep (x Time.timeScale), pending scene loads,
//                                     FixedUpdate (+ WaitForFixedUpdate) as many times as fit, Start of new behaviours,
//                                     Update, Invoke timers, coroutines (null, WaitForSeconds, async operations...),
//                                     animators, particle systems and legacy animations (IAnimated) by Time.deltaTime,
//                                     LateUpdate, WaitForEndOfFrame coroutines, Destroy()ed objects, PlayerPrefs save.
//   EngineLoop.Run(int frames)        Step() that many times (stops early once quit).
//   EngineLoop.RunUntil(Func<bool> condition, int maxFrames)  steps until condition() is true; returns it.
//   EngineLoop.FrameStep              seconds per frame (default 1/30).
//   EngineLoop.PaceToRealTime         when true, Step() sleeps so that a frame lasts at least FrameStep of wall time.
//   EngineLoop.RethrowExceptions      when true, an exception thrown by a script message or coroutine is rethrown by
//                                     Step() instead of being logged with Debug.LogException (the engine's way).
//   EngineLoop.FrameCount             frames run (Time.frameCount).
//   EngineLoop.QuitRequested          Application.Quit() was called (the quit itself happens at the end of that frame).
//   EngineLoop.HasQuit                Quit() has run; Step() does nothing any more.
//   EngineLoop.Quit()                 OnApplicationQuit to every behaviour, Application.quitting, destroys every object,
//                                     saves PlayerPrefs.
//   EngineLoop.SetFocus(bool) / SetPause(bool)   sends OnApplicationFocus / OnApplicationPause to every behaviour.
//                                     Application.OpenURL loses the focus, and the next frame regains it (back from the site).
//   EngineLoop.Reset()                fresh engine for a test: drops every object without messages, clears coroutines,
//                                     timers, Time, loaded scenes and the SceneManager events (registered scene builders
//                                     stay), and reloads PlayerPrefs from Application.persistentDataPath (which follows
//                                     the GAME_DATA_DIR environment variable). FrameStep and RethrowExceptions stay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static float FrameStep { get; set; } = 1f / 30f;
        public static bool PaceToRealTime { get; set; }
        public static bool RethrowExceptions { get; set; }
        public static int FrameCount => Time.frameCount;
        public static bool QuitRequested { get; internal set; }
        public static bool HasQuit { get; private set; }

        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
        internal static readonly List<Invocation> s_invokes = new List<Invocation>();
        internal static readonly List<(Object obj, float due)> s_destroyQueue = new List<(Object, float)>();
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static bool s_endPhase;

        internal interface IAnimated { void Advance(float deltaTime); }

        internal sealed class Invocation { public MonoBehaviour owner; public string name; public float due, rate; public bool repeat; }

        public static void Step()
        {
            if (HasQuit) return;
            long start = s_clock.ElapsedMilliseconds;
            ProcessDestroyQueue();
            if (s_awayAtSite) { s_awayAtSite = false; SetFocus(true); }
            Time.BeginFrame(FrameStep);
            SceneManager.ProcessPending();
            // At most 10 fixed steps run in one frame, and any remaining fixed time carries over
            // to later frames. Unity limits this catch-up with Time.maximumDeltaTime instead of a
            // count.
            for (int n = 0; n < 10 && Time.fixedTime + Time.fixedDeltaTime <= Time.time; n++)
            {
                Time.BeginFixed();
                Each("FixedUpdate");
                RunCoroutines(Coroutine.Wait.Fixed);
                Time.EndFixed();
            }
            // Start runs after this frame's FixedUpdate steps, and Each only reaches behaviours
            // that have started, so a behaviour added between frames gets no FixedUpdate in its
            // first frame. In Unity, Start comes before the first FixedUpdate. Up to 4 passes let
            // behaviours created inside another Start also start in the same frame.
            for (int pass = 0; pass < 4; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (mb.m_started || !mb.isActiveAndEnabled || !mb.m_awoken) continue;
                    mb.m_started = any = true;
                    if (Call(mb, "Start") is IEnumerator e && mb.isActiveAndEnabled) mb.StartCoroutine(e);
                }
                if (!any) break;
            }
            Each("Update");
            RunInvokes();
            RunCoroutines(Coroutine.Wait.Frame);
            foreach (AsyncOperation op in s_operations.ToArray()) op.Poll();
            Animate();
            Each("LateUpdate");
            s_endPhase = true;
            RunCoroutines(Coroutine.Wait.EndOfFrame);
            s_endPhase = false;
            ProcessDestroyQueue();
            s_coroutines.RemoveAll(c => c.m_done);
            PlayerPrefs.SaveIfDirty();
            if (QuitRequested) Quit();
            if (PaceToRealTime)
            {
                long wait = (long)(FrameStep * 1000) - (s_clock.ElapsedMilliseconds - start);
                if (wait > 0) System.Threading.Thread.Sleep((int)wait);
            }
        }

        public static void Run(int frames) { for (int i = 0; i < frames && !HasQuit; i++) Step(); }
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !HasQuit; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        public static void Quit()
        {
            if (HasQuit) return;
            QuitRequested = true;
            foreach (MonoBehaviour mb in s_behaviours.ToArray()) if (!mb.m_destroyed) Call(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
            foreach (GameObject go in s_gameObjects.ToArray()) if (go.m_transform.m_parent == null) DestroyNow(go);
            foreach (ScriptableObject so in s_scriptables.ToArray()) DestroyNow(so);
            PlayerPrefs.Save();
            HasQuit = true;
        }

        // A behaviour's OnApplicationFocus that returns IEnumerator runs as a coroutine, as the engine runs it.
        public static void SetFocus(bool focused) { Application.RaiseFocus(focused); foreach (MonoBehaviour mb in s_behaviours.ToArray()) if (!mb.m_destroyed && Call(mb, "OnApplicationFocus", focused) is IEnumerator routine && mb.isActiveAndEnabled) mb.StartCoroutine(routine); }
        // Application.OpenURL leaves the game for the site; the player comes back on the next frame.
        static bool s_awayAtSite;
        internal static void LeaveForSite() { SetFocus(false); s_awayAtSite = true; }
        public static void SetPause(bool paused) { foreach (MonoBehaviour mb in s_behaviours.ToArray()) if (!mb.m_destroyed) Call(mb, "OnApplicationPause", paused); }

        public static void Reset()
        {
            foreach (GameObject go in s_gameObjects) { go.m_destroyed = true; foreach (Component c in go.m_components) c.m_destroyed = true; }
            foreach (ScriptableObject so in s_scriptables) so.m_destroyed = true;
            s_gameObjects.Clear(); s_behaviours.Clear(); s_scriptables.Clear(); s_coroutines.Clear();
            s_operations.Clear(); s_invokes.Clear(); s_destroyQueue.Clear();
            QuitRequested = HasQuit = s_awayAtSite = false;
            Time.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reload();
        }

        // The engine's animation and particle update, after the scripts' Update: each such component of an active object advances.
        static void Animate()
        {
            foreach (GameObject go in s_gameObjects.ToArray())
                if (go.activeInHierarchy) foreach (Component c in go.m_components.ToArray()) if (c is IAnimated a && !c.m_destroyed) a.Advance(Time.deltaTime);
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (mb.m_started && mb.isActiveAndEnabled) Call(mb, message);
        }

        // ---- messages by reflection ----
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (s_methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == paramCount && !mi.ContainsGenericParameters) { m = mi; break; }
            return s_methods[key] = m;
        }

        internal static object Call(Object target, string name) => Invoke(target, FindMethod(target.GetType(), name, 0), null);
        internal static object Call(Object target, string name, object arg) => Invoke(target, FindMethod(target.GetType(), name, 1), new[] { arg });

        static object Invoke(Object target, MethodInfo m, object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e, target); }
            catch (ArgumentException e) { Report(e, target); }
            return null;
        }

        internal static void Report(Exception e, Object context)
        {
            if (RethrowExceptions) ExceptionDispatchInfo.Capture(e).Throw();
            Debug.LogException(e, context);
        }

        // SendMessage (direction 0), BroadcastMessage (1, self and children), SendMessageUpwards (-1, self and parents)
        internal static void Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options, int direction)
        {
            var targets = new List<GameObject>();
            if (direction > 0) Descend(go, targets);
            else for (Transform t = go.transform; t != null && (direction < 0 || t == go.transform); t = t.m_parent) if (t.gameObject.activeInHierarchy) targets.Add(t.gameObject);
            bool received = false;
            foreach (GameObject g in targets)
                foreach (Component c in g.m_components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                    MethodInfo m0 = FindMethod(c.GetType(), name, 0), m1 = FindMethod(c.GetType(), name, 1);
                    Type p = m1?.GetParameters()[0].ParameterType;
                    bool fits = m1 != null && (value == null ? !p.IsValueType : p.IsInstanceOfType(value));
                    if (fits && (hasValue || m0 == null)) { received = true; Invoke(mb, m1, new[] { value }); }
                    else if (m0 != null) { received = true; Invoke(mb, m0, null); }
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        static void Descend(GameObject go, List<GameObject> list)
        {
            if (!go.activeInHierarchy) return;
            list.Add(go);
            foreach (Transform c in go.m_transform.m_children) Descend(c.gameObject, list);
        }

        // ---- coroutines ----
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_gameObject != null && !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = owner, m_root = routine, m_methodName = methodName };
            c.m_stack.Push(routine);
            s_coroutines.Add(c);
            Resume(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_coroutines)
                if (c.m_owner == (object)owner && !c.m_done && match(c)) c.m_done = true;
        }

        static void RunCoroutines(Coroutine.Wait phase)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
                if (!c.m_done && c.Ready(phase)) Resume(c);
        }

        // As with the engine, a coroutine that yields a nested routine or coroutine that ends at
        // once goes on at the next frame, not within the same call.
        static void Resume(Coroutine c)
        {
            IEnumerator startedNow = null;
            while (!c.m_done)
            {
                if (c.m_stack.Count == 0) { Finish(c); return; }
                IEnumerator top = c.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { c.m_done = true; Report(e, c.m_owner); return; }
                if (c.m_done) return;
                if (!more)
                {
                    c.m_stack.Pop();
                    if (top != startedNow || c.m_stack.Count == 0) continue;
                    c.m_readyFrame = Time.frameCount + 1; c.m_wait = Coroutine.Wait.Frame; return;
                }
                object y = top.Current;
                c.m_readyFrame = Time.frameCount + 1;
                switch (y)
                {
                    case WaitForSeconds w: c.m_wait = Coroutine.Wait.Seconds; c.m_readyTime = Time.time + w.m_seconds; return;
                    case WaitForEndOfFrame _: c.m_wait = Coroutine.Wait.EndOfFrame; c.m_readyFrame = s_endPhase ? Time.frameCount + 1 : Time.frameCount; return;
                    case WaitForFixedUpdate _: c.m_wait = Coroutine.Wait.Fixed; return;
                    case Coroutine other:
                        if (other.m_done) { c.m_wait = Coroutine.Wait.Frame; return; }
                        c.m_wait = Coroutine.Wait.Other; other.m_waiters.Add(c); return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        c.m_wait = Coroutine.Wait.Operation; c.m_on = op; return;
                    case IEnumerator nested: c.m_stack.Push(nested); startedNow = nested; continue;
                    default: c.m_wait = Coroutine.Wait.Frame; return;
                }
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_done = true;
            foreach (Coroutine w in c.m_waiters.ToArray())
                if (!w.m_done && w.m_wait == Coroutine.Wait.Other) Resume(w);
        }

        static void RunInvokes()
        {
            foreach (Invocation i in s_invokes.ToArray())
            {
                if (i.owner.m_destroyed) { s_invokes.Remove(i); continue; }
                if (Time.time < i.due || !s_invokes.Contains(i)) continue;
                if (i.repeat && i.rate > 0) i.due += i.rate; else s_invokes.Remove(i);
                MethodInfo m = FindMethod(i.owner.GetType(), i.name, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
                else Invoke(i.owner, m, null);
            }
        }

        // ---- destruction ----
        static void ProcessDestroyQueue()
        {
            var due = s_destroyQueue.FindAll(d => d.due <= Time.time);
            s_destroyQueue.RemoveAll(d => d.due <= Time.time);
            foreach (var d in due) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) { go.m_activeSelf = false; go.PropagateActive(false); }
                    DestroyTree(go);
                    if (go.m_transform.m_parent != null) go.m_transform.m_parent.m_children.Remove(go.m_transform);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) mb.Deactivate(true);
                    DestroyComponent(c);
                    c.m_gameObject.m_components.Remove(c);
                    break;
                case ScriptableObject so:
                    Call(so, "OnDisable");
                    Call(so, "OnDestroy");
                    so.m_destroyed = true;
                    s_scriptables.Remove(so);
                    break;
                default:
                    obj.m_destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray()) DestroyComponent(c);
            foreach (Transform child in go.m_transform.m_children.ToArray()) DestroyTree(child.gameObject);
            go.m_destroyed = true;
            s_gameObjects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                s_invokes.RemoveAll(i => i.owner == (object)mb);
                if (mb.m_awoken) Call(mb, "OnDestroy");
                s_behaviours.Remove(mb);
            }
            c.m_destroyed = true;
        }
    }
}
