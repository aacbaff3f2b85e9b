/*
 * Keeps the gold multiplier. Ability and booty bonuses sit in handle-indexed slots, and every
 * insert, alter or reset sums them into 1 + ability + booty + 0.00001, then asks DataMgr to
 * recompute current gold for the current stage.
 */
using UnityEngine;
using System.Collections.Generic;


public class AGoldMgr : Singleton<AGoldMgr>
{
    protected List<float> fAddAbilList;
    protected List<float> fAddBootyList;

    protected float fTotalPercentAbil;
    protected float fTotalPercentBooty;

    protected float fTotalPercent = 1.00001f;

    public AGoldMgr()
    {
        fAddAbilList = new List<float>();
        fAddBootyList = new List<float>();
    }

    public void ResetAll()
    {
        fAddAbilList.Clear();
        fAddBootyList.Clear();

        CalcTotalPercent();
    }

    public int InsertAbilAdd(float fpercent)
    {
        fAddAbilList.Add(fpercent);

        CalcTotalPercent();

        return fAddAbilList.Count - 1;
    }

    public void AlterAbilAdd(int index, float fpercent)
    {
        // Stale or out-of-range handles are ignored and cause no gold recompute.
        if (index < 0 || index >= fAddAbilList.Count)
            return;
        fAddAbilList[index] = fpercent;

        CalcTotalPercent();
    }

    public int InsertBootyAdd(float fpercent)
    {
        fAddBootyList.Add(fpercent);

        CalcTotalPercent();

        return fAddBootyList.Count - 1;
    }

    public void AlterBootyAdd(int index, float fpercent)
    {
        if (index < 0 || index >= fAddBootyList.Count)
            return;
        fAddBootyList[index] = fpercent;

        CalcTotalPercent();
    }

    /// <summary>
    /// With ability 0.25 and booty 0.5, the total is 1.75001.
    /// </summary>
    public void CalcTotalPercent()
    {
        float fPercent = 1.0f;

        //Abilty
        fTotalPercentAbil = 0.0f;
        for (int i = 0; i < fAddAbilList.Count; ++i)
        {
            fTotalPercentAbil += fAddAbilList[i];
        }
        fPercent += fTotalPercentAbil;

        //Booty
        fTotalPercentBooty = 0.0f;
        for (int i = 0; i < fAddBootyList.Count; ++i)
        {
            fTotalPercentBooty += fAddBootyList[i];
        }
        fPercent += fTotalPercentBooty;

        fPercent += 0.00001f;

        fTotalPercent = fPercent;

        // Runs after fTotalPercent is updated, on every change including ResetAll.
        DataMgr.Instance.CalcCurGold(DataMgr.playData.Stage);
    }

    public float GetTotalPercentAbil()
    {
        return fTotalPercentAbil;
    }

    public float GetTotalPercentBooty()
    {
        return fTotalPercentBooty;
    }

    public float GetTotalPercent()
    {
        return fTotalPercent;
    }
}
