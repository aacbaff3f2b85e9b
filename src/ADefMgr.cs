/*
 * Keeps the defense multipliers for a party. Global bonuses go in through Insert*Add calls, each
 * of which returns a slot index, and the matching Alter*Add call later changes that slot;
 * per-character bonuses work the same way, keyed by character index. Each change recomputes the
 * cached totals and, when charMgr is set, asks it to re-read defense for all characters or for
 * one. Booty feeds a base factor, while ability, equipment, op and kano feed a second factor, and
 * the two are multiplied. The Dg list is a separate factor that is applied only when read.
 */
using UnityEngine;
using System.Collections.Generic;

//防御力共用manager
public class ADefMgr : Singleton<ADefMgr>
{
    /// <summary>
    /// One past the highest character index seen so far. It only grows, and the per-character lists
    /// are padded to this length with 1.0 totals and empty bonus lists.
    /// </summary>
    protected int iMaxChar;

    protected const float F_BoostMul = 2.0f; //人物都有boost時, 作用倍數

    protected bool bBoost;

    protected float fAddOpAll; //全技能所帶來的防禦力值
    protected float fAddKanoAll; //全印所帶來的防禦力值

    /// <summary>
    /// Cached per-character result: fBasePercent × (fSubPercent + that character's ability and
    /// equipment bonuses), doubled under boost, plus 0.00001.
    /// </summary>
    protected List<float> fTotalCharPerList;

    /// <summary>
    /// Global bonus slots. A list position is the handle returned by the Insert methods, and
    /// entries are only dropped when ResetAll clears the list.
    /// </summary>
    protected List<float> fAddAbilList;
    protected List<float> fAddEquipList;
    protected List<float> fAddBootyList;
    protected List<float> fAddDgList;

    /// <summary>
    /// Per-character bonus slots. The outer index is the character; the inner index is the handle
    /// returned by InsertAbilCharAdd or InsertEquipCharAdd.
    /// </summary>
    protected List<List<float>> fAddAbilCharList;
    protected List<List<float>> fAddEquipCharList;

    /// <summary>
    /// Sums cached for the getters: ability and equipment are set by CalcSubPercent, booty by
    /// CalcBasePercent.
    /// </summary>
    protected float fTotalPercentAbil;
    protected float fTotalPercentEquip;
    protected float fTotalPercentBooty;

    /// <summary>
    /// 1 plus the sum of fAddDgList. Changing it neither recomputes the character totals nor
    /// notifies charMgr.
    /// </summary>
    protected float fTotalDgPer = 1.0f;

    /// <summary>
    /// 1 plus the booty sum, multiplied by fSubPercent in CalcTotalPercent.
    /// </summary>
    protected float fBasePercent = 1.0f;

    /// <summary>
    /// 1 plus the ability, equipment, op and kano sums. Per-character bonuses are added to this
    /// value before the multiplication.
    /// </summary>
    protected float fSubPercent = 1.0f;

    /// <summary>
    /// Set to fBasePercent by CalcTotalPercent, so once any recompute has run it carries no 0.00001
    /// offset.
    /// </summary>
    protected float fTotalPercent = 1.00001f;

    /// <summary>
    /// Party-wide result returned by GetTotalPercent(): base × sub, doubled under boost, plus
    /// 0.00001.
    /// </summary>
    protected float fTotalNonePercent = 1.00001f;

    /// <summary>
    /// When null, recomputes still update the cached values, but no refresh request is sent.
    /// </summary>
    public CharMgr charMgr;

    public ADefMgr()
    {
        fAddAbilList = new List<float>();
        fAddEquipList = new List<float>();
        fAddBootyList = new List<float>();
        fAddDgList = new List<float>();

        fAddAbilCharList = new List<List<float>>();
        fAddEquipCharList = new List<List<float>>();
        fTotalCharPerList = new List<float>();
    }

    /// <summary>
    /// Per-character lists are emptied rather than removed, so iMaxChar and the slot count stay as
    /// they were. CalcSubPercent runs last and recomputes the totals with the cleared values;
    /// every character is refreshed.
    /// </summary>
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

        // Boost is cleared before the recompute so the fresh totals lose the ×2 factor.
        bBoost = false;

        CalcTotalDgPercent();

        CalcBasePercent();

        CalcSubPercent();
    }

    public void SetBoost(bool boost)
    {
        bBoost = boost ;
        // Boost only changes the final ×2, so the bonus sums are not rebuilt; only the totals are
        // recomputed.
        CalcTotalPercent();
    }

    public bool GetBoost()
    {
        return bBoost;
    }

    public void AlterOpAdd(int ioplevel)
    {
        // Only the upper end is clamped: level 80 is treated as 50 and yields EFC_OpBonus3 × 0.5.
        // The result replaces the previous op bonus rather than adding to it.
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
        // Replaces the kano bonus outright instead of adding a new slot.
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
        // The returned position is the handle the caller passes to AlterAbilAdd; the first insert
        // returns 0.
        return fAddAbilList.Count - 1;
    }

    public void AlterAbilAdd(int index , float fpercent)
    {
        // Out-of-range handles, including ones issued before ResetAll, are ignored and nothing is
        // recomputed.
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
        // Booty feeds the base factor, so CalcBasePercent runs here, not CalcSubPercent.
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

        // Only the Dg sum is refreshed. Character totals and charMgr are left alone, because the
        // Dg factor is applied when GetTotalDgPercent is read.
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
        // A new character index grows the three per-character lists together. With iMaxChar 0 and
        // icharindex 2, three slots are added, each with total 1.0 and empty lists, before the
        // bonus goes into slot 2.
        if (icharindex >= iMaxChar)
            iMaxChar = icharindex + 1;

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1.0f);
            fAddAbilCharList.Add(new List<float>());
            fAddEquipCharList.Add(new List<float>());
        }

        fAddAbilCharList[icharindex].Add(fpercent);
        // Only this character is recomputed and refreshed through charMgr.
        CalcCharPercent(icharindex);
        return fAddAbilCharList[icharindex].Count - 1;
    }

    public void AlterAbilCharAdd(int icharindex, int index, float fpercent)
    {
        // A negative handle returns before any growth. A handle past the end still grows the
        // character slots and then returns at the later check.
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
        // Starts again from 1.0 on each call, so entries 0.1 and 0.2 give 1.3.
        fTotalDgPer = 1.0f;

        for (int i = 0; i < fAddDgList.Count; ++i)
        {
            fTotalDgPer += fAddDgList[i];
        }
    }

    void CalcTotalPercent()
    {
        // Example: booty 0.2 gives base 1.2, and ability 0.1 plus equipment 0.3 give sub 1.4. The
        // party total is then 1.68, or 3.36 with boost, before the offset.
        fTotalPercent = fBasePercent;

        fTotalNonePercent = fTotalPercent * fSubPercent;

        if (bBoost)
        {
            fTotalNonePercent *= F_BoostMul;
        }

        // The offset is added after the boost doubling, so it is not itself doubled.
        fTotalNonePercent += 0.00001f;

        // Every character total depends on fSubPercent and fBasePercent, so all of them are
        // rebuilt whenever either factor changes.
        CalcAllCharPercent();

        if (charMgr != null)
        {
            charMgr.ReInitCharDef();
        }
    }

    void CalcAllCharPercent()
    {
        // Pads only the totals list; the Count checks below cover bonus lists shorter than
        // iMaxChar.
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

            // Using the figures above with a character equipment bonus of 0.1, this gives 1.2 ×
            // 1.5 = 1.8 before boost and offset.
            fTotalCharPerList[i] = fTotalPercent * fTempPer;

            if (bBoost)
            {
                fTotalCharPerList[i] *= F_BoostMul;
            }

            fTotalCharPerList[i] += 0.00001f;
        }

        if (charMgr != null)
        {
            charMgr.ReInitCharDef();
        }
    }

    /// <summary>
    /// Same formula as CalcAllCharPercent but for one character, and charMgr is given only that
    /// index.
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
            charMgr.ReInitCharDef(icharindex);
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

        // fTotalPercentBooty is kept for GetTotalPercentBooty; only fBasePercent enters the
        // totals.
        fBasePercent = fPercent;
        CalcTotalPercent();
    }

    void CalcSubPercent()
    {
        // Builds the party-wide factor only. Per-character bonuses are left out here and added per
        // character afterwards.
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
        CalcTotalPercent();
    }

    public float GetTotalPercentAbil()
    {
        // Reports the ability sum minus the value PrimeMgr returns for its ability total. The
        // stored sum used in the formula is not changed.
        return fTotalPercentAbil - PrimeMgr.Instance.GetTotalPercentAbil();
    }

    public float GetTotalPercentEquip()
    {
        return fTotalPercentEquip;
    }

    public float GetTotalPercentEquip(int icharindex)
    {
        // Adds this character's equipment slots to the party equipment sum; for example, 0.1 and
        // 0.3 give 0.4. The character index must already have a slot.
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
        // An index outside 0..iMaxChar-1, such as -1, falls back to the party total.
        if (icharindex < 0 || icharindex >= iMaxChar)
            return GetTotalPercent();
        return fTotalCharPerList[icharindex];
    }

    public float GetTotalDgPercent(int icharindex)
    {
        // Multiplies a total by 1 plus the Dg sum; a total of 1.68001 with Dg 0.5 gives about
        // 2.52.
        if (icharindex < 0 || icharindex >= iMaxChar)
            return GetTotalPercent() * GetTotalDgPercent();

        return fTotalCharPerList[icharindex] * GetTotalDgPercent();
    }
}
