// Stands in for NGUI's EventDelegate: an inspector-wired callback (target component + method name, with
// optional arguments). Execute really calls the method, by reflection, public or not.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    /// <summary>Arguments passed to the target method (NGUI's delegate parameters); null for none.</summary>
    public object[] arguments;

    public EventDelegate() { }
    public EventDelegate(MonoBehaviour target, string methodName, params object[] args)
    {
        mTarget = target; mMethodName = methodName; arguments = args != null && args.Length > 0 ? args : null;
    }

    /// <summary>Calls the target method. Returns false when there is nothing (left) to call.</summary>
    public bool Execute()
    {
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
            del.Execute();
        }
    }
}
