// Stand-in for Unity's player loop. EngineLoop is NOT a Unity API: it is the driver the host and
// the tests call to step frames. It also keeps the object registry, delivers the messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause/Focus/Quit)
// found by reflection on every Component but Transform, runs Invoke and the destroy queue.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();       // creation order
        static readonly List<Component> s_awoken = new List<Component>();          // Awake order = Start/Update order
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly List<(Object obj, double at)> s_timedDestroys = new List<(Object, double)>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static bool s_needCompact;

        /// <summary>Set by Application.Quit(); the host reads it to end. Cleared by Reset().</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>What Application.internetReachability returns (default ReachableViaLocalAreaNetwork).</summary>
        public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The live GameObjects, in creation order (a copy).</summary>
        public static IReadOnlyList<GameObject> AllGameObjects
        {
            get
            {
                var list = new List<GameObject>(s_objects.Count);
                foreach (var go in s_objects) if (!go._destroyed) list.Add(go);
                return list;
            }
        }

        // ---- frames -------------------------------------------------------------------------------

        /// <summary>One frame: advance time, pending Starts, Update, invokes and coroutines, LateUpdate,
        /// end-of-frame coroutines, then the destroy queue.</summary>
        public static void Frame(float deltaTime = 1f / 30f)
        {
            Time.Advance(deltaTime);

            for (int pass = 0; pass < 16; pass++)
                if (!RunStarts()) break;

            foreach (var c in s_awoken.ToArray())
                if (c._started && IsRunning(c)) Send(c, Messages.Of(c).Update);

            RunInvokes();
            CoroutineScheduler.RunFrame();

            foreach (var c in s_awoken.ToArray())
                if (c._started && IsRunning(c)) Send(c, Messages.Of(c).LateUpdate);

            CoroutineScheduler.RunEndOfFrame();

            for (int i = 0; i < s_timedDestroys.Count; i++)
            {
                if (s_timedDestroys[i].at <= Time.s_time + 1e-9)
                {
                    QueueDestroy(s_timedDestroys[i].obj, 0f);
                    s_timedDestroys.RemoveAt(i--);
                }
            }
            ProcessDestroyQueue();
            Compact();
        }

        /// <summary>Runs frames of <paramref name="deltaTime"/> until <paramref name="seconds"/> of unscaled time have passed.</summary>
        public static void RunFor(float seconds, float deltaTime = 1f / 30f)
        {
            if (deltaTime <= 0f) throw new ArgumentOutOfRangeException(nameof(deltaTime));
            double end = Time.s_unscaled + seconds - 1e-6;
            while (Time.s_unscaled < end) Frame(deltaTime);
        }

        /// <summary>The app in the background (after ApplicationPause(true)): no frame runs, but the real-time
        /// clock (realtimeSinceStartup) goes on, as it does on a device.</summary>
        public static void PassBackgroundTime(float seconds)
        {
            if (seconds > 0f) Time.s_realtime += seconds;
        }

        /// <summary>OnApplicationFocus(false)+OnApplicationPause(true), or OnApplicationPause(false)+OnApplicationFocus(true).</summary>
        public static void ApplicationPause(bool paused)
        {
            if (paused)
            {
                Broadcast(m => m.OnApplicationFocus, false);
                Broadcast(m => m.OnApplicationPause, true);
            }
            else
            {
                Broadcast(m => m.OnApplicationPause, false);
                Broadcast(m => m.OnApplicationFocus, true);
            }
        }

        /// <summary>Sends OnApplicationQuit to every component on an active GameObject, then destroys every object.</summary>
        public static void ApplicationQuit()
        {
            Broadcast(m => m.OnApplicationQuit, null);
            // then, as the app closes, every object is disabled and destroyed (OnDisable, OnDestroy)
            foreach (var go in s_objects.ToArray())
                if (!go._destroyed && go._transform._parent == null) DestroyNow(go);
        }

        /// <summary>Forgets every object (no messages are sent), coroutine and invoke, resets Time
        /// (timeScale 1), QuitRequested and InternetReachability, and makes PlayerPrefs and Resources
        /// read their files again.</summary>
        public static void Reset()
        {
            foreach (var go in s_objects)
            {
                foreach (var c in go._components) c._destroyed = true;
                go._destroyed = true;
            }
            s_objects.Clear();
            s_awoken.Clear();
            s_destroyQueue.Clear();
            s_timedDestroys.Clear();
            s_invokes.Clear();
            CoroutineScheduler.Clear();
            Time.Reset();
            PlayerPrefs.Forget();
            Resources.Forget();
            AssetBundle.UnloadAllAssetBundles(false);
            QuitRequested = false;
            InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        // ---- registry -----------------------------------------------------------------------------

        internal static void Register(GameObject go) => s_objects.Add(go);

        internal static GameObject[] SnapshotObjects() => s_objects.ToArray();

        static bool IsRunning(Component c) =>
            !c._destroyed && c.EnabledSelf && c._gameObject != null && c._gameObject.activeInHierarchy;

        static bool RunStarts()
        {
            bool any = false;
            foreach (var c in s_awoken.ToArray())
            {
                if (c._started || !IsRunning(c)) continue;
                c._started = true;
                any = true;
                var m = Messages.Of(c).Start;
                if (m == null) continue;
                var result = Send(c, m);
                if (result is IEnumerator routine && IsRunning(c))
                    CoroutineScheduler.Start(c, routine, false);
            }
            return any;
        }

        // ---- activation ---------------------------------------------------------------------------

        /// <summary>After an active-state or parent change: Awake/OnEnable or OnDisable down the subtree.</summary>
        internal static void RefreshActivation(GameObject go)
        {
            if (go._destroyed || go._constructing) return;
            if (go.activeInHierarchy)
            {
                foreach (var c in go._components.ToArray())
                {
                    if (!go.activeInHierarchy) break;
                    if (!c._destroyed && c._gameObject == go) ActivateComponent(c);
                }
            }
            else
            {
                foreach (var c in go._components.ToArray())
                    if (!c._destroyed) DeactivateComponent(c);
            }
            foreach (var child in go._transform._children.ToArray())
                if (child._parent == go._transform) RefreshActivation(child._gameObject);
        }

        internal static void ActivateComponent(Component c)
        {
            if (c is Transform) return;
            if (!c._awoken)
            {
                c._awoken = true;
                s_awoken.Add(c);
                Send(c, Messages.Of(c).Awake);
            }
            if (!c._enableDelivered && IsRunning(c))
            {
                c._enableDelivered = true;
                Send(c, Messages.Of(c).OnEnable);
            }
        }

        static void DeactivateComponent(Component c)
        {
            if (c is Transform) return;
            if (c._enableDelivered)
            {
                c._enableDelivered = false;
                Send(c, Messages.Of(c).OnDisable);
            }
            CoroutineScheduler.StopAll(c);   // an inactive GameObject runs no coroutines
        }

        /// <summary>After Behaviour.enabled changed.</summary>
        internal static void RefreshEnabled(Behaviour b)
        {
            if (b._destroyed || b._gameObject == null || b._gameObject._constructing || !b._gameObject.activeInHierarchy) return;
            if (!b._awoken) { ActivateComponent(b); return; }
            if (b._enabled && !b._enableDelivered)
            {
                b._enableDelivered = true;
                Send(b, Messages.Of(b).OnEnable);
            }
            else if (!b._enabled && b._enableDelivered)
            {
                b._enableDelivered = false;
                Send(b, Messages.Of(b).OnDisable);
            }
        }

        // ---- destroy ------------------------------------------------------------------------------

        internal static void QueueDestroy(Object obj, float t)
        {
            if (t > 0f) { s_timedDestroys.Add((obj, Time.s_time + t)); return; }
            if (obj._destroyQueued) return;
            obj._destroyQueued = true;
            s_destroyQueue.Add(obj);
        }

        static void ProcessDestroyQueue()
        {
            for (int guard = 0; guard < 8 && s_destroyQueue.Count > 0; guard++)
            {
                var batch = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var all = new List<GameObject>();
                    CollectSubtree(go, all);
                    foreach (var g in all)
                        foreach (var c in g._components.ToArray())
                            if (!c._destroyed && c._enableDelivered) { c._enableDelivered = false; Send(c, Messages.Of(c).OnDisable); }
                    foreach (var g in all)
                        foreach (var c in g._components.ToArray())
                            if (!c._destroyed) FinishComponent(c);
                    foreach (var g in all) g._destroyed = true;
                    go._transform._parent?._children.Remove(go._transform);
                    s_needCompact = true;
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    obj._destroyQueued = false;
                    break;
                case Component comp:
                    if (comp._enableDelivered) { comp._enableDelivered = false; Send(comp, Messages.Of(comp).OnDisable); }
                    FinishComponent(comp);
                    comp._gameObject?._components.Remove(comp);
                    s_needCompact = true;
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        static void FinishComponent(Component c)
        {
            CoroutineScheduler.StopAll(c);
            if (c is MonoBehaviour mb) CancelInvokes(mb, null);
            if (c._awoken) Send(c, Messages.Of(c).OnDestroy);
            c._destroyed = true;
        }

        static void CollectSubtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go._transform._children) CollectSubtree(child._gameObject, into);
        }

        static void Compact()
        {
            if (!s_needCompact) return;
            s_needCompact = false;
            s_objects.RemoveAll(g => g._destroyed);
            s_awoken.RemoveAll(c => c._destroyed);
        }

        // ---- invoke -------------------------------------------------------------------------------

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public MethodInfo method;
            public double due;
            public float repeat;   // < 0: once
            public bool cancelled;
        }

        internal static void AddInvoke(MonoBehaviour mb, string methodName, float time, float repeatRate)
        {
            var m = Messages.FindMethod(mb.GetType(), methodName, 0);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            s_invokes.Add(new InvokeEntry { owner = mb, name = methodName, method = m, due = Time.s_time + Math.Max(0f, time), repeat = repeatRate });
        }

        internal static void CancelInvokes(MonoBehaviour mb, string name)
        {
            foreach (var e in s_invokes)
                if (e.owner == (object)mb && (name == null || e.name == name)) e.cancelled = true;
            s_invokes.RemoveAll(e => e.cancelled);
        }

        static void RunInvokes()
        {
            foreach (var e in s_invokes.ToArray())
            {
                if (e.cancelled) continue;
                if (e.owner._destroyed) { e.cancelled = true; continue; }
                if (Time.s_time + 1e-9 < e.due) continue;
                if (e.repeat <= 0f) e.cancelled = true;   // Invoke, or InvokeRepeating with no rate
                else e.due += e.repeat;
                Send(e.owner, e.method);
            }
            s_invokes.RemoveAll(e => e.cancelled);
        }

        // ---- message delivery ---------------------------------------------------------------------

        static readonly object[] s_true = { true }, s_false = { false };

        static void Broadcast(Func<Messages, MethodInfo> pick, object arg)
        {
            foreach (var go in s_objects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go._components.ToArray())
                {
                    if (c._destroyed || c is Transform) continue;
                    var m = pick(Messages.Of(c));
                    if (m == null) continue;
                    object[] args = m.GetParameters().Length == 0 ? null : (arg is bool b ? (b ? s_true : s_false) : new[] { arg });
                    Send(c, m, args);
                }
            }
        }

        /// <summary>Calls a message; an exception is logged (as Unity does) and swallowed.</summary>
        internal static object Send(Component target, MethodInfo m, object[] args = null)
        {
            if (m == null || target._destroyed) return null;
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
                return null;
            }
        }

        /// <summary>SendMessage: calls methodName on the component with (value) or () if it has such a method.</summary>
        internal static bool SendByName(Component c, string methodName, object value)
        {
            var type = c.GetType();
            MethodInfo m = null;
            if (value != null)
            {
                var m1 = Messages.FindMethod(type, methodName, 1);
                if (m1 != null && m1.GetParameters()[0].ParameterType.IsInstanceOfType(value)) m = m1;
            }
            else
            {
                var m1 = Messages.FindMethod(type, methodName, 1);
                if (m1 != null && !m1.GetParameters()[0].ParameterType.IsValueType) m = m1;
            }
            if (m == null) m = Messages.FindMethod(type, methodName, 0);
            if (m == null) return false;
            Send(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            return true;
        }
    }

    /// <summary>The engine messages a component type implements, found once by reflection.</summary>
    internal sealed class Messages
    {
        /// <summary>
        /// Only these ten messages are looked up, so a FixedUpdate method is never called by this
        /// stub, unlike Unity, which calls it on a fixed timestep.
        /// </summary>
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy,
            OnApplicationPause, OnApplicationFocus, OnApplicationQuit;

        static readonly ConcurrentDictionary<Type, Messages> s_byType = new ConcurrentDictionary<Type, Messages>();
        static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

        public static Messages Of(Component c) => s_byType.GetOrAdd(c.GetType(), t => new Messages
        {
            Awake = FindMethod(t, "Awake", 0),
            OnEnable = FindMethod(t, "OnEnable", 0),
            Start = FindMethod(t, "Start", 0),
            Update = FindMethod(t, "Update", 0),
            LateUpdate = FindMethod(t, "LateUpdate", 0),
            OnDisable = FindMethod(t, "OnDisable", 0),
            OnDestroy = FindMethod(t, "OnDestroy", 0),
            OnApplicationPause = FindMethod(t, "OnApplicationPause", 1, typeof(bool)) ?? FindMethod(t, "OnApplicationPause", 0),
            OnApplicationFocus = FindMethod(t, "OnApplicationFocus", 1, typeof(bool)) ?? FindMethod(t, "OnApplicationFocus", 0),
            OnApplicationQuit = FindMethod(t, "OnApplicationQuit", 0),
        });

        /// <summary>The instance method of this name and parameter count, of any visibility, declared
        /// anywhere in the hierarchy; the most-derived declaration wins (a virtual one dispatches to
        /// the override anyway).</summary>
        public static MethodInfo FindMethod(Type type, string name, int paramCount, Type paramType = null)
        {
            var m = s_methods.GetOrAdd((type, name, paramCount), key =>
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = key.Item1; t != null && t != typeof(Object); t = t.BaseType)
                    foreach (var mi in t.GetMethods(flags))
                        if (mi.Name == key.Item2 && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == key.Item3)
                            return mi;
                return null;
            });
            if (m != null && paramType != null && m.GetParameters()[0].ParameterType != paramType) return null;
            return m;
        }
    }
}
