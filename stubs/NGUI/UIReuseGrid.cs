// Stands in for the UIReuseGrid add-on for NGUI (a recycling list: UIReuseGrid, UIReuseScrollView,
// IReuseCellData and the cell base UIReuseScrollViewCell). The data list is real (Add/Insert/Remove/Clear,
// each data's Index kept equal to its position); cells only display: cell i shows DataList[i].
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A row of data shown by a reuse grid; Index is its position in the grid's DataList.</summary>
public interface IReuseCellData
{
    int Index { get; set; }
}

/// <summary>Base of the game's grid cells (the game casts CellListData elements to its own cell types).</summary>
public class UIReuseScrollViewCell : MonoBehaviour
{
    /// <summary>The data this cell shows, or null.</summary>
    [NonSerialized] public IReuseCellData cellData;

    /// <summary>Shows the given data (the game's cells override this).</summary>
    public virtual void UpdateData(IReuseCellData item) { cellData = item; }
}

public class UIReuseScrollView : UIScrollView
{
}

public class UIReuseGrid : UIWidgetContainer
{
    /// <summary>Template cell cloned by InitData. When null, InitData uses the cells already under the grid.</summary>
    public GameObject goCellPrefab;
    /// <summary>How many cells InitData makes from the template.</summary>
    public int iCellCount = 0;
    public float fCellSize = 100f;

    [NonSerialized] List<IReuseCellData> mDataList = new List<IReuseCellData>();
    [NonSerialized] UIReuseScrollViewCell[] mCells = new UIReuseScrollViewCell[0];
    [NonSerialized] Action<GameObject> mOnClick;
    [NonSerialized] int mBoundsCount;

    public List<IReuseCellData> DataList { get { return mDataList; } }
    /// <summary>The cells made by InitData.</summary>
    public UIReuseScrollViewCell[] CellListData { get { return mCells; } }

    /// <summary>Builds the cells once: iCellCount clones of goCellPrefab under the grid, or, without a
    /// template, the cells already under it. onClick (a cell's GameObject) is kept for the cells.</summary>
    public void InitData(Action<GameObject> onClick)
    {
        mOnClick = onClick;
        if (goCellPrefab != null && iCellCount > 0)
        {
            foreach (UIReuseScrollViewCell old in mCells) if (old != null) Destroy(old.gameObject);
            var cells = new List<UIReuseScrollViewCell>();
            for (int i = 0; i < iCellCount; i++)
            {
                GameObject go = Instantiate(goCellPrefab, transform);
                go.name = goCellPrefab.name + i;
                go.SetActive(true);
                UIReuseScrollViewCell cell = go.GetComponent<UIReuseScrollViewCell>();
                if (cell != null) cells.Add(cell);
            }
            mCells = cells.ToArray();
        }
        else
        {
            mCells = GetComponentsInChildren<UIReuseScrollViewCell>(true);
        }
        UpdateAllCellData();
    }

    public void AddItem(IReuseCellData data, bool update)
    {
        mDataList.Add(data);
        Changed(update);
    }

    public void AddItem(IReuseCellData[] datas, bool update)
    {
        if (datas != null) mDataList.AddRange(datas);
        Changed(update);
    }

    public void InsertItem(int index, IReuseCellData data, bool update)
    {
        mDataList.Insert(index, data);
        Changed(update);
    }

    public void RemoveItem(int index, bool update)
    {
        mDataList.RemoveAt(index);
        Changed(update);
    }

    public void ClearItem() { ClearItem(false); }

    public void ClearItem(bool resetPosition)
    {
        mDataList.Clear();
        Changed(true);
    }

    /// <summary>Sizes the scrollable area for count cells of cellSize; nothing to lay out here.</summary>
    public void UpdateBounds(int count, float cellSize)
    {
        mBoundsCount = count;
        fCellSize = cellSize;
    }

    /// <summary>Refreshes every cell: cell i shows DataList[i]; cells past the end are hidden.</summary>
    public void UpdateAllCellData()
    {
        for (int i = 0; i < mCells.Length; i++) UpdateCell(i);
    }

    /// <summary>Refreshes the cell showing DataList[index], if there is one.</summary>
    public void UpdateCellData(int index)
    {
        if (index >= 0 && index < mCells.Length) UpdateCell(index);
    }

    void UpdateCell(int i)
    {
        UIReuseScrollViewCell cell = mCells[i];
        if (cell == null) return;
        if (i < mDataList.Count)
        {
            if (!cell.gameObject.activeSelf) cell.gameObject.SetActive(true);
            cell.UpdateData(mDataList[i]);
        }
        else if (cell.gameObject.activeSelf) cell.gameObject.SetActive(false);
    }

    void Changed(bool update)
    {
        for (int i = 0; i < mDataList.Count; i++) if (mDataList[i] != null) mDataList[i].Index = i;
        mBoundsCount = mDataList.Count;
        if (update) UpdateAllCellData();
    }
}
