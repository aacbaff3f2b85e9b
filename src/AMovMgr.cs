/*
 * Keeps movement-speed bonuses. Unlike the defense and HP managers, it adds values instead of
 * multiplying them. The party total is 1 + ability + booty, each character holds only its own
 * extra ability bonus, and a character's speed factor is the sum of the two. Each recompute asks
 * charMgr, when set, to re-read movement for all characters or for one.
 */
using UnityEngine;
using System.Collections.Generic;

//移動速度共用manager
public class AMovMgr : Singleton<AMovMgr>
{
    /// <summary>
    /// One past the highest character index seen. Padded totals start at 0.0 here because they hold
    /// only each character's extra bonus.
    /// </summary>
    protected int iMaxChar;

    protected List<float> fTotalCharPerList;

    protected List<float> fAddAbilList;
    protected List<float> fAddBootyList;

    protected List<List<float>> fAddAbilCharList;

    protected float fTotalPercentAbil;
    protected float fTotalPercentBooty;

    /// <summary>
    /// 1 plus the ability and booty sums, with no boost or 0.00001 offset.
    /// </summary>
    protected float fTotalPercent = 1.0f;

    public CharMgr charMgr;

    public AMovMgr()
    {
        fAddAbilList = new List<float>();
        fAddBootyList = new List<float>();

        fAddAbilCharList = new List<List<float>>();
        fTotalCharPerList = new List<float>();
    }

    public void ResetAll()
    {
        fAddAbilList.Clear();
        fAddBootyList.Clear();

        for (int i = 0; i < fAddAbilCharList.Count; ++i)
        {
            fAddAbilCharList[i].Clear();
        }

        // Global and per-character values are stored apart, so both recomputes run, and each one
        // notifies charMgr.
        CalcTotalPercent();
        CalcAllCharPercent();
    }

    public int InsertAbilAdd(float fpercent)
    {
        fAddAbilList.Add(fpercent);
        // Character values hold only their own bonuses and are added at read time, so a global
        // change rebuilds just the party total.
        CalcTotalPercent();
        return fAddAbilList.Count - 1;
    }

    public void AlterAbilAdd(int index, float fpercent)
    {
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

    public int InsertAbilCharAdd(int icharindex, float fpercent)
    {
        if (icharindex >= iMaxChar)
            iMaxChar = icharindex + 1;

        while (fTotalCharPerList.Count < iMaxChar)
        {
            // Padded with 0.0 rather than 1.0, since GetTotalPercent(int) adds this value on top
            // of the party total.
            fTotalCharPerList.Add(0.0f);
            fAddAbilCharList.Add(new List<float>());
        }

        fAddAbilCharList[icharindex].Add(fpercent);
        CalcCharPercent(icharindex);
        return fAddAbilCharList[icharindex].Count - 1;
    }

    public void AlterAbilCharAdd(int icharindex, int index, float fpercent)
    {
        // A negative handle exits early, but a handle past the end still grows the character slots
        // before the later check returns.
        if (index < 0)
            return;

        if (icharindex >= iMaxChar)
            iMaxChar = icharindex + 1;

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(0.0f);
            fAddAbilCharList.Add(new List<float>());
        }

        if (index >= fAddAbilCharList[icharindex].Count)
            return;
        fAddAbilCharList[icharindex][index] = fpercent;
        CalcCharPercent(icharindex);
    }

    void CalcTotalPercent()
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

        fTotalPercent = fPercent;

        if (charMgr != null)
        {
            charMgr.ReInitCharMov();
        }
    }

    void CalcAllCharPercent()
    {
        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(0.0f);
        }

        for (int i = 0; i < iMaxChar; ++i)
        {
            // Reset to 0.0 before summing, so repeated calls rebuild the value instead of
            // accumulating it.
            fTotalCharPerList[i] = 0.0f;
            if (fAddAbilCharList.Count > i)
            {
                for (int j = 0; j < fAddAbilCharList[i].Count; ++j)
                {
                    fTotalCharPerList[i] += fAddAbilCharList[i][j];
                }
            }
        }

        if (charMgr != null)
        {
            charMgr.ReInitCharMov();
        }
    }

    void CalcCharPercent(int icharindex)
    {
        if (icharindex >= iMaxChar)
            iMaxChar = icharindex + 1;

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(0.0f);
            fAddAbilCharList.Add(new List<float>());
        }
        // Same rebuild as in CalcAllCharPercent, limited to one character, and charMgr is given
        // that index.
        fTotalCharPerList[icharindex] = 0.0f;
        if (fAddAbilCharList.Count > icharindex)
        {
            for (int j = 0; j < fAddAbilCharList[icharindex].Count; ++j)
            {
                fTotalCharPerList[icharindex] += fAddAbilCharList[icharindex][j];
            }
        }

        if (charMgr != null)
        {
            charMgr.ReInitCharMov(icharindex);
        }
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

    public float GetTotalPercent(int icharindex)
    {
        if (icharindex < 0 || icharindex >= iMaxChar)
            return GetTotalPercent();
        // Bonuses add rather than multiply: ability 0.1 and booty 0.2 give 1.3, and a character
        // bonus of 0.15 makes it 1.45.
        return GetTotalPercent() + fTotalCharPerList[icharindex];
    }
}
