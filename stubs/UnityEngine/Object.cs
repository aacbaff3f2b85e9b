// Stand-in for Unity's UnityEngine.Object: names, identity, Unity's "destroyed equals null" rule,
// Instantiate (deep copy, see Clone.cs), Destroy, DontDestroyOnLoad and FindObjectOfType.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;

        internal readonly int _instanceId;
        internal bool _destroyed;   // really gone: compares equal to null from now on
        internal bool _destroyQueued;
        string _name;

        public Object()
        {
            _instanceId = Interlocked.Increment(ref s_nextId);
        }

        /// <summary>A Component's name is its GameObject's name, as in Unity.</summary>
        public string name
        {
            get => GetNameInternal();
            set => SetNameInternal(value);
        }

        internal virtual string GetNameInternal() => _name ?? "";
        internal virtual void SetNameInternal(string value) => _name = value;

        public int GetInstanceID() => _instanceId;

        internal static bool IsAlive(Object o) => !(o is null) && !o._destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !IsAlive(x), yNull = !IsAlive(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() => _instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // ---- Instantiate: a deep copy (Clone.cs) --------------------------------------------------

        public static T Instantiate<T>(T original) where T : Object
            => (T)ObjectCloner.Clone(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)ObjectCloner.Clone(original, parent, false);

        // ---- Destroy ------------------------------------------------------------------------------

        /// <summary>Destroys at the end of the current frame (or after <paramref name="t"/> seconds of game time).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsAlive(obj)) return;
            EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (!IsAlive(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        /// <summary>There are no scene loads here, so this only records the wish.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (target is Component c) target = c.gameObject;
            if (target is GameObject go) go._dontDestroyOnLoad = true;
        }

        // ---- Find ---------------------------------------------------------------------------------

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        /// <summary>The first live object of the type on an active GameObject, in creation order.</summary>
        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in FindAll(type, false)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in FindAll(typeof(T), false)) list.Add((T)o);
            return list.ToArray();
        }

        static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in EngineLoop.SnapshotObjects())
            {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go._components.ToArray())
                    if (!c._destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
    }
}
