// Stands in for NGUI's UICamera (the event system: touch state statics and the OnHover/OnPress/OnClick/
// OnDragOver/OnDragOut messages it sends) and NGUITools. There is no input here: a host or test presses
// an object with UICamera.Press/Release/Click (at once).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ControlScheme { Mouse, Touch, Controller }

    /// <summary>State of one touch (or the mouse): what is under it and what it pressed.</summary>
    public class MouseOrTouch
    {
        public GameObject current;
        public GameObject pressed;
    }

    /// <summary>Id of the touch being processed (-1.. -3 mouse buttons, 0+ fingers); -100 when none.</summary>
    public static int currentTouchID = -100;
    /// <summary>The touch being processed, or null outside event delivery.</summary>
    public static MouseOrTouch currentTouch;
    public static GameObject hoveredObject;
    public static ControlScheme currentScheme = ControlScheme.Touch;
    /// <summary>A finger goes down on go: sends OnPress(true) with currentTouch set (pressed = current = go).
    /// The touch stays current until Release, so a held UIButtonIV repeats in its Update.</summary>
    public static void Press(GameObject go, int touchID = 0)
    {
        currentScheme = touchID < 0 ? ControlScheme.Mouse : ControlScheme.Touch;
        currentTouchID = touchID;
        currentTouch = new MouseOrTouch { current = go, pressed = go };
        if (currentScheme == ControlScheme.Mouse) hoveredObject = go;
        Notify(go, "OnPress", true);
    }

    /// <summary>The finger lifts: sends OnPress(false) and, if it is still over the pressed object, OnClick.
    /// Then the touch ends (currentTouch null, currentTouchID -100).</summary>
    public static void Release(GameObject over = null)
    {
        MouseOrTouch touch = currentTouch ?? new MouseOrTouch { current = over, pressed = over };
        if (over != null) touch.current = over;
        currentTouch = touch;
        GameObject pressed = touch.pressed;
        try
        {
            Notify(pressed, "OnPress", false);
            if (pressed != null && touch.current == pressed) Notify(pressed, "OnClick", null);
        }
        finally
        {
            currentTouch = null;
            currentTouchID = -100;
        }
    }

    /// <summary>A complete tap on go: Press then Release over it (OnPress(true), OnPress(false), OnClick).</summary>
    public static void Click(GameObject go, int touchID = 0)
    {
        try { Press(go, touchID); }
        catch { currentTouch = null; currentTouchID = -100; throw; }
        Release(go);
    }

    /// <summary>NGUI's Notify: sends a message to every component on an active object, like
    /// SendMessage (public or not; no receiver required). Exceptions from the receiver propagate.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
        {
            if (mb == null) continue;
            MethodInfo m = FindMessage(mb.GetType(), funcName, obj != null);
            if (m == null) continue;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { obj };
            try { m.Invoke(mb, args); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    static MethodInfo FindMessage(Type t, string name, bool hasArg)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        MethodInfo noArg = null;
        for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(flags))
            {
                if (m.Name != name || m.IsGenericMethodDefinition) continue;
                int n = m.GetParameters().Length;
                if (hasArg && n == 1) return m;
                if (n == 0) { if (!hasArg) return m; noArg ??= m; }
            }
        }
        return noArg;
    }
}

/// <summary>NGUI's static helpers, as far as the game uses them.</summary>
public static class NGUITools
{
    /// <summary>The camera drawing the given layer: any camera in the scene (one is made if there is none).</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        Camera cam = UnityEngine.Object.FindObjectOfType<Camera>();
        if (cam == null) cam = new GameObject("Camera").AddComponent<Camera>();
        return cam;
    }

    /// <summary>Marks an asset dirty for the editor: nothing to do here.</summary>
    public static void SetDirty(UnityEngine.Object obj) { }
}
