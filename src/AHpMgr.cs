/*
 * Keeps the HP multipliers for a party with the same layout as the defense manager. Global and
 * per-character bonuses live in handle-indexed slots. Booty makes a base factor; ability,
 * equipment, op and kano make a second factor. Their product, plus the character's own bonuses and
 * an optional ×2 boost, gives each character's total, and charMgr is asked to re-read HP. The Dg
 * list is summed separately and applied only by GetTotalDgPercent.
 */
using UnityEngine;
using System.Collections.Generic;

public class AHpMgr : Singleton<AHpMgr>
{
    /// <summary>
    /// One past the largest character index used so far. Growing it pads the totals with 1.0 and
    /// the two bonus lists with empty lists.
    /// </summary>
    protected int iMaxChar;

    protected const float F_BoostMul = 2.0f; //人物都有boost時, 作用倍數

    protected bool bBoost;

    protected float fAddOpAll; //全技能所帶來的生命值
    protected float fAddKanoAll; //全印所帶來的生命值

    /// <summary>
    /// Per-character cached totals, rebuilt by CalcAllCharPercent or, for one entry, by
    /// CalcCharPercent.
    /// </summary>
    protected List<float> fTotalCharPerList;

    /// <summary>
    /// Party-wide bonus slots addressed by the handle each Insert call returns. Only ResetAll
    /// removes entries.
    /// </summary>
    protected List<float> fAddAbilList;
    protected List<float> fAddEquipList;
    protected List<float> fAddBootyList;
    protected List<float> fAddDgList;

    /// <summary>
    /// Bonus slots per character: character index first, then the handle from the per-character
    /// Insert call.
    /// </summary>
    protected List<List<float>> fAddAbilCharList;
    protected List<List<float>> fAddEquipCharList;

    protected float fTotalPercentAbil;
    protected float fTotalPercentEquip;
    protected float fTotalPercentBooty;

    /// <summary>
    /// Starts at 1.0 and holds 1 plus the Dg sum. It is not part of any cached total.
    /// </summary>
    protected float fTotalDgPer = 1.0f;

    /// <summary>
    /// Multiplier built from booty alone.
    /// </summary>
    protected float fBasePercent = 1.0f;

    /// <summary>
    /// Multiplier built from ability, equipment, op and kano. Each character's own bonuses are
    /// added to it.
    /// </summary>
    protected float fSubPercent = 1.0f;

    /// <summary>
    /// Overwritten with fBasePercent on recompute; the 0.00001 in the initial value is not kept.
    /// </summary>
    protected float fTotalPercent = 1.00001f;

    protected float fTotalNonePercent = 1.00001f;

    /// <summary>
    /// If left null, the totals are still recomputed but no HP refresh is requested.
    /// </summary>
    public CharMgr charMgr;

    public AHpMgr()
    {
        fAddAbilList = new List<float>();
        fAddEquipList = new List<float>();
        fAddBootyList = new List<float>();
        fAddDgList = new List<float>();

        fAddAbilCharList = new List<List<float>>();
        fAddEquipCharList = new List<List<float>>();
        fTotalCharPerList = new List<float>();
    }

    public void ResetAll()
    {
        fAddOpAll = 0.0f;
        fAddKanoAll = 0.0f;

        fAddAbilList.Clear();
        fAddEquipList.Clear();
        fAddBootyList.Clear();
        fAddDgList.Clear();

        for (int i = 0; i < fAddAbilCharList.Count; ++i)
        {
            fAddAbilCharList[i].Clear();
        }
        for (int i = 0; i < fAddEquipCharList.Count; ++i)
        {
            fAddEquipCharList[i].Clear();
        }

        // Clearing boost before the recompute removes the doubling from the new totals.
        bBoost = false;

        CalcTotalDgPercent();

        CalcBasePercent();

        CalcSubPercent();
    }

    public void SetBoost(bool boost)
    {
        bBoost = boost;
        // Only the totals need rebuilding, since the bonus sums do not depend on boost.
        CalcTotalPercent();
    }

    public bool GetBoost()
    {
        return bBoost;
    }

    public void AlterOpAdd(int ioplevel)
    {
        // Levels above 50 are capped, so 70 yields EFC_OpBonus3 × 0.5. Lower values are used as
        // given, and the result overwrites the prior op bonus.
        if (ioplevel > 50)
            ioplevel = 50;

        fAddOpAll = DataMgr.constData.EFC_OpBonus3 * 0.01f * ioplevel;
        CalcSubPercent();
    }

    public float GetAddOpAll()
    {
        return fAddOpAll;
    }

    public void AlterKanoAdd(float fvalue)
    {
        // Overwrites the kano bonus instead of adding a slot.
        fAddKanoAll = fvalue;
        CalcSubPercent();
    }

    public float GetAddKanoAll()
    {
        return fAddKanoAll;
    }

    public int InsertAbilAdd(float fpercent)
    {
        fAddAbilList.Add(fpercent);
        CalcSubPercent();
        // Returns the new slot's index for a later AlterAbilAdd; the first call returns 0.
        return fAddAbilList.Count - 1;
    }

    public void AlterAbilAdd(int index, float fpercent)
    {
        // Handles out of range, such as those from before a ResetAll, are dropped with no
        // recompute.
        if (index < 0 || index >= fAddAbilList.Count)
            return;
        fAddAbilList[index] = fpercent;
        CalcSubPercent();
    }

    public int InsertEquipAdd(float fpercent)
    {
        fAddEquipList.Add(fpercent);
        CalcSubPercent();
        return fAddEquipList.Count - 1;
    }

    public void AlterEquipAdd(int index, float fpercent)
    {
        if (index < 0 || index >= fAddEquipList.Count)
            return;
        fAddEquipList[index] = fpercent;
        CalcSubPercent();
    }

    public int InsertBootyAdd(float fpercent)
    {
        fAddBootyList.Add(fpercent);
        // Booty belongs to the base factor, which is why CalcBasePercent is called.
        CalcBasePercent();
        return fAddBootyList.Count - 1;
    }

    public void AlterBootyAdd(int index, float fpercent)
    {
        if (index < 0 || index >= fAddBootyList.Count)
            return;
        fAddBootyList[index] = fpercent;
        CalcBasePercent();
    }

    public int InsertDgAdd(float fpercent)
    {
        fAddDgList.Add(fpercent);

        // Only the Dg sum changes. Nothing else is recomputed and charMgr is not told, since the
        // factor is applied at read time.
        CalcTotalDgPercent();

        return fAddDgList.Count - 1;
    }

    public void AlterDgAdd(int index, float fpercent)
    {
        if (index < 0 || index >= fAddDgList.Count)
            return;
        fAddDgList[index] = fpercent;

        CalcTotalDgPercent();
    }

    public int InsertAbilCharAdd(int icharindex, float fpercent)
    {
        // Raising iMaxChar pads the three per-character lists in step. Going from 0 to index 1
        // adds two slots with total 1.0 and empty lists.
        if (icharindex >= iMaxChar)
            iMaxChar = icharindex + 1;

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1.0f);
            fAddAbilCharList.Add(new List<float>());
            fAddEquipCharList.Add(new List<float>());
        }

        fAddAbilCharList[icharindex].Add(fpercent);
        CalcCharPercent(icharindex);
        return fAddAbilCharList[icharindex].Count - 1;
    }

    public void AlterAbilCharAdd(int icharindex, int index, float fpercent)
    {
        // A negative handle exits before any growth. A handle beyond the end still creates the
        // character slots before exiting below.
        if (index < 0)
            return;

        if (icharindex >= iMaxChar)
            iMaxChar = icharindex + 1;

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1.0f);
            fAddAbilCharList.Add(new List<float>());
            fAddEquipCharList.Add(new List<float>());
        }

        if (index >= fAddAbilCharList[icharindex].Count)
            return;
        fAddAbilCharList[icharindex][index] = fpercent;
        CalcCharPercent(icharindex);
    }


    public int InsertEquipCharAdd(int icharindex, float fpercent)
    {
        if (icharindex >= iMaxChar)
            iMaxChar = icharindex + 1;

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1.0f);
            fAddAbilCharList.Add(new List<float>());
            fAddEquipCharList.Add(new List<float>());
        }

        fAddEquipCharList[icharindex].Add(fpercent);
        CalcCharPercent(icharindex);
        return fAddEquipCharList[icharindex].Count - 1;
    }

    public void AlterEquipCharAdd(int icharindex, int index, float fpercent)
    {
        if (index < 0)
            return;

        if (icharindex >= iMaxChar)
            iMaxChar = icharindex + 1;

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1.0f);
            fAddAbilCharList.Add(new List<float>());
            fAddEquipCharList.Add(new List<float>());
        }

        if (index >= fAddEquipCharList[icharindex].Count)
            return;
        fAddEquipCharList[icharindex][index] = fpercent;
        CalcCharPercent(icharindex);
    }

    void CalcTotalDgPercent()
    {
        // Rebuilt from 1.0 each time, so entries 0.2 and 0.3 give 1.5.
        fTotalDgPer = 1.0f;

        for (int i = 0; i < fAddDgList.Count; ++i)
        {
            fTotalDgPer += fAddDgList[i];
        }
    }

    void CalcBasePercent()
    {
        float fPercent = 1.0f;

        //Booty
        fTotalPercentBooty = 0.0f;
        for (int i = 0; i < fAddBootyList.Count; ++i)
        {
            fTotalPercentBooty += fAddBootyList[i];
        }
        fPercent += fTotalPercentBooty;

        fBasePercent = fPercent;
        // The total is rebuilt here with whatever fSubPercent currently holds.
        CalcTotalPercent();
    }

    void CalcSubPercent()
    {
        float fPercent = 1.0f;

        //Abilty
        fTotalPercentAbil = 0.0f;
        for (int i = 0; i < fAddAbilList.Count; ++i)
        {
            fTotalPercentAbil += fAddAbilList[i];
        }
        //Equip
        fTotalPercentEquip = 0.0f;
        for (int i = 0; i < fAddEquipList.Count; ++i)
        {
            fTotalPercentEquip += fAddEquipList[i];
        }

        fPercent += fTotalPercentAbil;
        fPercent += fTotalPercentEquip;
        fPercent += fAddOpAll;
        fPercent += fAddKanoAll;

        fSubPercent = fPercent;
        // The total is rebuilt here with whatever fBasePercent currently holds.
        CalcTotalPercent();
    }

    void CalcTotalPercent()
    {
        // Example: booty 0.5 gives base 1.5, and ability 0.2 gives sub 1.2, so the party total is
        // 1.8, or 3.6 under boost, before the offset.
        fTotalPercent = fBasePercent;

        fTotalNonePercent = fTotalPercent * fSubPercent;

        if (bBoost)
        {
            fTotalNonePercent *= F_BoostMul;
        }

        // Added after doubling, so the offset stays 0.00001 under boost.
        fTotalNonePercent += 0.00001f;

        // Each character's total uses both factors, so all of them are rebuilt on any factor
        // change.
        CalcAllCharPercent();

        if (charMgr != null)
        {
            charMgr.ReInitCharHp();
        }
    }

    void CalcAllCharPercent()
    {
        // Only the totals list is padded here; the Count guards below handle shorter bonus lists.
        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1.0f);
        }

        float fTempPer;
        for (int i = 0; i < iMaxChar; ++i)
        {
            fTempPer = fSubPercent;

            if (fAddAbilCharList.Count > i)
            {
                for (int j = 0; j < fAddAbilCharList[i].Count; ++j)
                {
                    fTempPer += fAddAbilCharList[i][j];
                }
            }

            if (fAddEquipCharList.Count > i)
            {
                for (int j = 0; j < fAddEquipCharList[i].Count; ++j)
                {
                    fTempPer += fAddEquipCharList[i][j];
                }
            }

            // With the figures above and a character ability bonus of 0.3, this gives 1.5 × 1.5 =
            // 2.25 before boost and offset.
            fTotalCharPerList[i] = fTotalPercent * fTempPer;

            if (bBoost)
            {
                fTotalCharPerList[i] *= F_BoostMul;
            }

            fTotalCharPerList[i] += 0.00001f;
        }

        if (charMgr != null)
        {
            charMgr.ReInitCharHp();
        }
    }

    /// <summary>
    /// Applies the all-character formula to a single index and asks charMgr to refresh only that
    /// character.
    /// </summary>
    void CalcCharPercent(int icharindex)
    {
        if (icharindex >= iMaxChar)
            iMaxChar = icharindex + 1;

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1.0f);
            fAddAbilCharList.Add(new List<float>());
            fAddEquipCharList.Add(new List<float>());
        }

        float fTempPer = fSubPercent;

        if (fAddAbilCharList.Count > icharindex)
        {
            for (int j = 0; j < fAddAbilCharList[icharindex].Count; ++j)
            {
                fTempPer += fAddAbilCharList[icharindex][j];
            }
        }

        if (fAddEquipCharList.Count > icharindex)
        {
            for (int j = 0; j < fAddEquipCharList[icharindex].Count; ++j)
            {
                fTempPer += fAddEquipCharList[icharindex][j];
            }
        }

        fTotalCharPerList[icharindex] = fTotalPercent * fTempPer;

        if (bBoost)
        {
            fTotalCharPerList[icharindex] *= F_BoostMul;
        }

        fTotalCharPerList[icharindex] += 0.00001f;

        if (charMgr != null)
        {
            charMgr.ReInitCharHp(icharindex);
        }
    }

    public float GetTotalPercentAbil()
    {
        // Ability sum minus what PrimeMgr returns for its own ability total. The stored sum itself
        // is unaffected.
        return fTotalPercentAbil - PrimeMgr.Instance.GetTotalPercentAbil();
    }

    public float GetTotalPercentEquip()
    {
        return fTotalPercentEquip;
    }

    public float GetTotalPercentEquip(int icharindex)
    {
        // Character equipment slots plus the party equipment sum; abilities and booty are
        // excluded. The index must already have a slot.
        float fper = 0.0f;

        for (int j = 0; j < fAddEquipCharList[icharindex].Count; ++j)
        {
            fper += fAddEquipCharList[icharindex][j];
        }

        fper += fTotalPercentEquip;

        return fper;
    }

    public float GetTotalPercentBooty()
    {
        return fTotalPercentBooty - PrimeMgr.Instance.GetTotalPercentBooty();
    }

    //DarkGod
    public float GetTotalDgPercent()
    {
        return fTotalDgPer;
    }

    public float GetTotalPercent()
    {
        return fTotalNonePercent;
    }

    public float GetTotalPercent(int icharindex)
    {
        // Indexes that are negative or not yet seen fall back to the party total.
        if (icharindex < 0 || icharindex >= iMaxChar)
            return GetTotalPercent();
        return fTotalCharPerList[icharindex];
    }

    public float GetTotalDgPercent(int icharindex)
    {
        // Scales the chosen total by 1 plus the Dg sum; a total of 2.0 with Dg 0.25 gives 2.5.
        if (icharindex < 0 || icharindex >= iMaxChar)
            return GetTotalPercent() * GetTotalDgPercent();

        return fTotalCharPerList[icharindex] * GetTotalDgPercent();
    }
}
