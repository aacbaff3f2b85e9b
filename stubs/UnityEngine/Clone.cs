// Stand-in for Unity's Object.Instantiate copy: a deep copy of a GameObject with its children and
// components. Every instance field of each component (private and inherited too, but not the
// engine's own bookkeeping) is copied; references to objects inside the copied hierarchy point to
// their copies; arrays, List<T>, Dictionary/HashSet and [Serializable] plain classes are copied
// (not shared); delegates keep what the new component's constructor made.
#pragma warning disable SYSLIB0050 // the Serializable/NonSerialized marks are what Unity reads
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace,
            Vector3? position = null, Quaternion? rotation = null)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                // a plain asset-like Object (TextAsset, Mesh, ...): a member-wise copy
                var copy = (Object)CreateInstance(original.GetType());
                var plainMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
                CopyFields(original, copy, plainMap);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            var newRoot = CopyHierarchy(sourceRoot, map, pairs);
            newRoot.name = sourceRoot.name + "(Clone)";

            foreach (var (src, dst) in pairs)
            {
                CopyFields(src, dst, map);
                if (src is Behaviour sb) ((Behaviour)dst)._enabled = sb._enabled;
            }

            var t = newRoot._transform;
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
                // Only the world position is kept here. Unity, when instantiating in world space,
                // also keeps the world rotation.
                if (worldSpace) t.position = sourceRoot._transform.position;
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;

            var all = new List<GameObject>();
            Collect(newRoot, all);
            foreach (var go in all) go._constructing = false;
            EngineLoop.RefreshActivation(newRoot);

            return original is GameObject ? newRoot : (Object)map[original];
        }

        static GameObject CopyHierarchy(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name, true);
            map[src] = dst;
            map[src._transform] = dst._transform;
            dst._activeSelf = src._activeSelf;
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst._transform.CopyLocalFrom(src._transform);

            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)CreateInstance(c.GetType());
                map[c] = copy;
                dst.AttachComponent(copy);
                pairs.Add((c, copy));
            }
            foreach (var childT in src._transform._children)
            {
                if (childT._gameObject._destroyed) continue;
                var child = CopyHierarchy(childT._gameObject, map, pairs);
                child._transform._parent = dst._transform;
                dst._transform._children.Add(child._transform);
            }
            return dst;
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var c in go._transform._children) Collect(c._gameObject, into);
        }

        static object CreateInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (Exception)
            {
                var o = RuntimeHelpers.GetUninitializedObject(type);
                if (o is Behaviour b) b._enabled = true;
                return o;
            }
        }

        /// <summary>Instance fields of the type and its bases, less those of the engine's own base classes.</summary>
        static FieldInfo[] FieldsOf(Type type) => s_fields.GetOrAdd(type, t =>
        {
            var list = new List<FieldInfo>();
            for (var cur = t; cur != null && cur != typeof(object); cur = cur.BaseType)
            {
                if (cur == typeof(Object) || cur == typeof(Component) || cur == typeof(Behaviour) ||
                    cur == typeof(MonoBehaviour) || cur == typeof(Transform) || cur == typeof(GameObject)) continue;
                foreach (var f in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    list.Add(f);
            }
            return list.ToArray();
        });

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            // Every instance field is copied here, serialized or not. Unity's Instantiate copies
            // only serialized fields, so a private field without [SerializeField], a
            // [NonSerialized] field or a Dictionary keeps its constructor value there.
            foreach (var f in FieldsOf(src.GetType()))
            {
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                var v = f.GetValue(src);
                if (v is Delegate) continue;
                f.SetValue(dst, CopyValue(v, map));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || v is decimal) return v;
            if (type.IsValueType) return v;
            if (map.TryGetValue(v, out var done)) return done;

            if (v is Array arr)
            {
                var copy = (Array)arr.Clone();
                map[v] = copy;
                var et = type.GetElementType();
                if (arr.Rank == 1 && !(et.IsPrimitive || et.IsEnum || et == typeof(string)))
                    for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType)
            {
                var def = type.GetGenericTypeDefinition();
                if (def == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(type);
                    map[v] = list;
                    foreach (var item in (IList)v) list.Add(CopyValue(item, map));
                    return list;
                }
                if (def == typeof(Dictionary<,>) || def == typeof(HashSet<>))
                {
                    var args = type.GetGenericArguments();
                    var from = def == typeof(HashSet<>)
                        ? typeof(IEnumerable<>).MakeGenericType(args)
                        : typeof(IDictionary<,>).MakeGenericType(args);
                    var copy = type.GetConstructor(new[] { from }).Invoke(new[] { v });
                    map[v] = copy;
                    return copy;
                }
            }
            if ((type.Attributes & TypeAttributes.Serializable) != 0 && !IsSystemType(type) && !(v is Delegate))
            {
                var copy = CreateInstance(type);
                map[v] = copy;
                CopyFields(v, copy, map);
                return copy;
            }
            return v;
        }

        static bool IsSystemType(Type t)
        {
            var ns = t.Namespace;
            return ns != null && (ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal));
        }
    }
}
