// Stands in for NGUI's layout components UITable, UIGrid and UIScrollView: no positioning is done;
// tables/grids keep their settings and list their children, scroll views only keep enabled state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UITable : UIWidgetContainer
{
    /// <summary>Cells per row. NGUI's default is 0 (unlimited); the game divides by it, so 1 here.</summary>
    public int columns = 1;
    /// <summary>Set to lay the children out on the next update.</summary>
    public bool repositionNow;

    /// <summary>The table's active children in display order: the game names its items so that name
    /// order is display order.</summary>
    public List<Transform> GetChildList()
    {
        return NGUIChildren.List(transform, true, true);
    }

    public virtual void Reposition() { repositionNow = false; }

    protected virtual void LateUpdate() { if (repositionNow) Reposition(); }
}

public class UIGrid : UIWidgetContainer
{
    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

    public Sorting sorting = Sorting.None;
    /// <summary>Cells per line. NGUI's default is 0 (unlimited); the game divides by it, so 1 here.</summary>
    public int maxPerLine = 1;
    public bool hideInactive = false;
    public bool repositionNow;

    public List<Transform> GetChildList()
    {
        return NGUIChildren.List(transform, hideInactive, sorting == Sorting.Alphabetic);
    }

    public virtual void Reposition() { repositionNow = false; }

    protected virtual void LateUpdate() { if (repositionNow) Reposition(); }
}

internal static class NGUIChildren
{
    public static List<Transform> List(Transform t, bool activeOnly, bool byName)
    {
        var list = new List<Transform>();
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (!activeOnly || c.gameObject.activeSelf) list.Add(c);
        }
        if (byName) list = list.OrderBy(c => c.name, StringComparer.Ordinal).ToList(); // stable
        return list;
    }
}

public class UIScrollView : MonoBehaviour
{
    /// <summary>Scrolls back to the top/left; nothing to move here.</summary>
    public virtual void ResetPosition() { }
    /// <summary>This game's addition: scrolls to the bottom end.</summary>
    public virtual void ResetPositionBottom() { }
}
