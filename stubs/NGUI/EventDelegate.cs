// Stands in for NGUI's EventDelegate: an inspector-wired callback (target component + method name, with
// optional arguments) or a code callback. Execute really calls the method, by reflection, public or not.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    /// <summary>Arguments passed to the target method (NGUI's delegate parameters); null for none.</summary>
    public object[] arguments;
    /// <summary>Removed from its list after the first Execute.</summary>
    public bool oneShot;

    [NonSerialized] Callback mCachedCallback;

    /// <summary>The delegate list being executed by Execute(List), or null.</summary>
    public static EventDelegate current;

    public EventDelegate() { }
    public EventDelegate(Callback call) { Set(call); }
    public EventDelegate(MonoBehaviour target, string methodName, params object[] args)
    {
        mTarget = target; mMethodName = methodName; arguments = args != null && args.Length > 0 ? args : null;
    }

    public MonoBehaviour target
    {
        get { return mTarget; }
        set { mTarget = value; mCachedCallback = null; }
    }
    public string methodName
    {
        get { return mMethodName; }
        set { mMethodName = value; mCachedCallback = null; }
    }

    public bool isValid
    {
        get { return mCachedCallback != null || ((object)mTarget != null && mTarget != null && !string.IsNullOrEmpty(mMethodName)); }
    }

    void Set(Callback call)
    {
        mCachedCallback = call;
        if (call != null && call.Target is MonoBehaviour mb) { mTarget = mb; mMethodName = call.Method.Name; }
        else { mTarget = null; mMethodName = call?.Method.Name; }
    }

    /// <summary>Calls the target method. Returns false when there is nothing (left) to call.</summary>
    public bool Execute()
    {
        if (mCachedCallback != null)
        {
            // A code callback bound to a destroyed component is dead.
            if ((object)mTarget != null && mTarget == null) return false;
            mCachedCallback();
            return true;
        }
        if ((object)mTarget == null || mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;

        object[] args = arguments ?? Array.Empty<object>();
        MethodInfo m = FindMethod(mTarget.GetType(), mMethodName, args.Length);
        if (m == null)
        {
            Debug.LogError("EventDelegate: " + mTarget.GetType().Name + "." + mMethodName + " not found");
            return false;
        }
        ParameterInfo[] ps = m.GetParameters();
        var call = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
            call[i] = i < args.Length ? Convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
        object result;
        try { result = m.Invoke(mTarget, call); }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
        if (result is IEnumerator routine) mTarget.StartCoroutine(routine);
        return true;
    }

    static MethodInfo FindMethod(Type t, string name, int argCount)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        MethodInfo optionalFit = null;
        for (; t != null; t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(flags))
            {
                if (m.Name != name || m.IsGenericMethodDefinition) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == argCount) return m;
                if (optionalFit == null && ps.Length > argCount && ps[argCount].IsOptional) optionalFit = m;
            }
        }
        return optionalFit;
    }

    static object Convert(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value)) return value;
        if (type.IsEnum) return Enum.ToObject(type, value);
        if (value is IConvertible) return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        return value;
    }

    public override string ToString()
    {
        if (mTarget != null) return mTarget.GetType().Name + "/" + mMethodName;
        return mMethodName ?? "[delegate]";
    }

    // ---- list helpers ----

    /// <summary>Executes every delegate in the list in order (a copy is walked, so handlers may edit it).</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate del in list.ToArray())
        {
            if (del == null) continue;
            EventDelegate prev = current;
            current = del;
            try { del.Execute(); }
            finally { current = prev; }
            if (del.oneShot) list.Remove(del);
        }
    }

    public static bool IsValid(List<EventDelegate> list)
    {
        if (list != null) foreach (EventDelegate d in list) if (d != null && d.isValid) return true;
        return false;
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        list.Clear();
        var del = new EventDelegate(callback);
        list.Add(del);
        return del;
    }

    public static void Set(List<EventDelegate> list, EventDelegate del)
    {
        if (list == null) return;
        list.Clear();
        list.Add(del);
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (EventDelegate d in list) if (d != null && d.mCachedCallback == callback) return d;
        var del = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(del);
        return del;
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev != null && ev.oneShot); }

    public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
    {
        if (list == null || ev == null) return;
        var copy = new EventDelegate(ev.mTarget, ev.mMethodName, ev.arguments) { mCachedCallback = ev.mCachedCallback, oneShot = oneShot };
        list.Add(copy);
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; i++)
            if (list[i] != null && list[i].mCachedCallback == callback) { list.RemoveAt(i); return true; }
        return false;
    }

    public static bool Remove(List<EventDelegate> list, EventDelegate ev)
    {
        return list != null && list.Remove(ev);
    }
}
