/*
 * Computes attack multipliers from lists of additive percentage bonuses. Booty bonuses build a
 * base multiplier, and ability, equipment, op and kano bonuses build a sub multiplier. Their
 * product, doubled while boost is on, is the shared total. Each character's total also adds that
 * character's own ability and equipment bonuses to the sub sum before the product. Insert methods
 * append a bonus and return an index handle, and the matching Alter methods use that handle to
 * replace the value later. Every change reruns the matching Calc step, which cascades into the
 * totals and tells charMgr, when set, to refresh character attack. Dg bonuses are summed into a
 * separate factor that is applied only by GetTotalDgPercent.
 */
using UnityEngine;
using System.Collections.Generic;

//기본터치 공격력 배율을 계산하는 기능
public class AAtkMgr : Singleton<AAtkMgr>
{
    protected const float F_BoostMul = 2f;

    /// <summary>
    /// Number of character slots known. Every per-character call raises it to one past the highest
    /// index seen, and it never shrinks, so it bounds the loop in CalcAllCharPercent and the range
    /// check in GetTotalPercent(int).
    /// </summary>
    protected int iMaxChar = 0;
    protected bool bBoost = false;
    protected float fAddOpAll = 0f;
    protected float fAddKanoAll = 0f;
    protected float fTotalDgPer = 1f;
    protected float fBasePercent = 1f;
    protected float fSubPercent = 1f;
    /// <summary>
    /// CalcTotalPercent overwrites this with fBasePercent unchanged, so after any recompute it
    /// holds no 0.00001 correction.
    /// </summary>
    protected float fTotalPercent = 1.00001f;
    /// <summary>
    /// The shared final multiplier. It starts at 1.00001 to match the 0.00001 that CalcTotalPercent
    /// adds after every recompute.
    /// </summary>
    protected float fTotalNonePercent = 1.00001f;
    /// <summary>
    /// The final multiplier per character index. New slots are padded with 1 until CalcCharPercent
    /// or CalcAllCharPercent fills them.
    /// </summary>
    protected List<float> fTotalCharPerList;
    protected List<float> fAddAbilList;
    protected List<float> fAddEquipList;
    protected List<float> fAddBootyList;
    protected List<float> fAddDgList;
    /// <summary>
    /// The outer index is the character index. The padding loops grow this list together with
    /// fEquipCharList and fTotalCharPerList, so all three stay the same length.
    /// </summary>
    protected List<List<float>> fAddAbilCharList;
    protected List<List<float>> fAddEquipCharList;
    /// <summary>
    /// These cached sums are written by CalcSubPercent and CalcBasePercent and read back by the
    /// getters below.
    /// </summary>
    protected float fTotalPercentAbil;
    protected float fTotalPercentEquip;
    protected float fTotalPercentBooty;

    public CharMgr charMgr;

    public AAtkMgr()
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
    /// Empties every bonus list and zeroes op, kano and boost, but keeps the character slots and
    /// iMaxChar. Handles returned earlier by Insert calls then fail the range checks in the Alter
    /// methods until new Inserts refill the lists. CalcBasePercent and CalcSubPercent each end in
    /// CalcTotalPercent, so every multiplier is rebuilt from 1.
    /// </summary>
    public void ResetAll()
    {
        fAddOpAll = 0f;
        fAddKanoAll = 0f;

        fAddAbilList.Clear();
        fAddEquipList.Clear();
        fAddBootyList.Clear();
        fAddDgList.Clear();

        for(int i = 0; i < fAddAbilCharList.Count; i++)
        {
            fAddAbilCharList[i].Clear();
        }

        for (int i = 0; i < fAddEquipCharList.Count; i++)
        {
            fAddEquipCharList[i].Clear();
        }

        bBoost = false;

        CalcTotalDgPercent();

        CalcBasePercent();
        CalcSubPercent();
    }

    /// <summary>
    /// Toggling boost only needs CalcTotalPercent, because boost doubles the final products and
    /// leaves the base and sub sums unchanged.
    /// </summary>
    public void SetBoost(bool boost)
    {
        bBoost = boost;

        CalcTotalPercent();
    }

    public bool GetBoost()
    {
        return bBoost;
    }

    /// <summary>
    /// Op 스킬의 공격 보너스 설정
    /// 최대 15% 사용가능
    /// </summary>
    /// <param name="ioplevel"></param>
    public void AlterOpAdd(int ioplevel)
    {
        // Levels above 50 are capped, so the bonus never exceeds EFC_OpBonus3 × 0.5. For example,
        // level 80 is treated as 50.
        if (ioplevel > 50)
            ioplevel = 50;

        //op스킬 bonus 3 값과 내가 가진 op 스킬창이 빽스가 반응할수 있는 값이다.
        //15가 50이면 15%
        //100이면 30%
        fAddOpAll = DataMgr.constData.EFC_OpBonus3 * 0.01f * ioplevel;

        CalcSubPercent();
    }

    public float GetAddOpAll()
    {
        return fAddOpAll;
    }

    public void AlterKanoAdd(float fvalue)
    {
        fAddKanoAll = fvalue;

        CalcSubPercent();
    }

    public float GetAddKanoAll()
    {
        return fAddKanoAll;
    }

    /// <summary>
    /// The returned position is the caller's handle for AlterAbilAdd. Equip, booty, dg and the
    /// per-character lists use the same Insert and Alter pairing. An out-of-range handle makes
    /// Alter return without any change.
    /// </summary>
    public int InsertAbilAdd(float fpercent)
    {
        fAddAbilList.Add(fpercent);

        CalcSubPercent();

        return fAddAbilList.Count - 1;
    }

    public void AlterAbilAdd(int index, float fpercent)
    {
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

    /// <summary>
    /// Booty bonuses feed fBasePercent rather than fSubPercent, so they multiply with the other
    /// bonuses instead of adding to them.
    /// </summary>
    public int InsertBootyAdd(float fpercent)
    {
        fAddBootyList.Add(fpercent);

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

    /// <summary>
    /// Dg bonuses only rebuild fTotalDgPer. They trigger no attack multiplier recompute and no
    /// charMgr refresh.
    /// </summary>
    public int InsertDgAdd(float fpercent)
    {
        fAddDgList.Add(fpercent);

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

    /// <summary>
    /// Grows the character slots until icharindex is valid. Calling with 3 while iMaxChar is 1 sets
    /// iMaxChar to 4 and pads slots 1 to 3 with multiplier 1 and empty lists. Only this one
    /// character is then recomputed.
    /// </summary>
    public int InsertAbilCharAdd(int icharindex, float fpercent)
    {
        if (icharindex >= iMaxChar)
        {
            iMaxChar = icharindex + 1;
        }

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1f);
            fAddAbilCharList.Add(new List<float>());
            fAddEquipCharList.Add(new List<float>());
        }

        fAddAbilCharList[icharindex].Add(fpercent);

        CalcCharPercent(icharindex);
        
        return fAddAbilCharList[icharindex].Count - 1;
    }

    /// <summary>
    /// Slots are grown before the handle is checked. An Alter for a character that never had an
    /// Insert creates empty slots and then returns, because index is past the empty list.
    /// </summary>
    public void AlterAbilCharAdd(int icharindex, int index, float fpercent)
    {
        if (index < 0)
            return;

        if (icharindex >= iMaxChar)
        {
            iMaxChar = icharindex + 1;
        }

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1f);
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
        {
            iMaxChar = icharindex + 1;
        }

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1f);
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
        {
            iMaxChar = icharindex + 1;
        }

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1f);
            fAddAbilCharList.Add(new List<float>());
            fAddEquipCharList.Add(new List<float>());
        }

        if (index >= fAddEquipCharList[icharindex].Count)
            return;

        fAddEquipCharList[icharindex][index] = fpercent;

        CalcCharPercent(icharindex);
    }

    //전체 치명타 데미지 배율 재계산
    void CalcTotalDgPercent()
    {
        // The sum starts at 1, so dg bonuses 0.2 and 0.3 give a factor of 1.5.
        fTotalDgPer = 1f;

        for (int i = 0; i < fAddDgList.Count; i++)
        {
            fTotalDgPer += fAddDgList[i];
        }
    }

    //기본배율 재계산
    void CalcBasePercent()
    {
        // The base multiplier is 1 plus the booty sum. For example, booty 0.5 and 0.25 give 1.75.
        float fper = 1f;

        fTotalPercentBooty = 0f;
        for (int i = 0; i < fAddBootyList.Count; i++)
        {
            fTotalPercentBooty += fAddBootyList[i];
        }
        fper += fTotalPercentBooty;

        fBasePercent = fper;

        CalcTotalPercent();
    }

    //보조수치 재계산
    void CalcSubPercent()
    {
        // All four sources add on top of 1. For example, abil 0.2, equip 0.3, op 0.1 and kano 0
        // give 1.6.
        float fper = 1f;

        fTotalPercentAbil = 0f;
        for (int i = 0; i < fAddAbilList.Count; i++)
        {
            fTotalPercentAbil += fAddAbilList[i];
        }

        fTotalPercentEquip = 0f;
        for (int i = 0; i < fAddEquipList.Count; i++)
        {
            fTotalPercentEquip += fAddEquipList[i];
        }

        fper += fTotalPercentAbil;
        fper += fTotalPercentEquip;
        fper += fAddOpAll;
        fper += fAddKanoAll;

        fSubPercent = fper;

        CalcTotalPercent();
    }

    //먼저 기본 공격력 배율을 계산한다.
    void CalcTotalPercent()
    {
        //기본 배율 재계산
        fTotalPercent = fBasePercent;

        // The two multipliers are multiplied. Base 1.5 and sub 1.6 give 2.4, which boost doubles
        // to 4.8 and which is stored as 4.80001.
        fTotalNonePercent = fTotalPercent * fSubPercent;

        if (bBoost == true)
        {
            fTotalNonePercent *= 2f;
        }

        //부동소수점 오차를 제거하기 위해 0.00001 보정치를 더해준다.
        fTotalNonePercent += 0.00001f;

        // Character multipliers read fTotalPercent and fSubPercent, so they are rebuilt only after
        // both of those are current.
        CalcAllCharPercent();

        //캐릭터 공격력을 재계산한다.
        if (charMgr != null)
            charMgr.ReInitCharAtk();
    }

    /// <summary>
    /// For each character, adds that character's ability and equipment bonuses to fSubPercent,
    /// multiplies by fTotalPercent, doubles under boost, then adds 0.00001. For example, sub 1.6
    /// plus character bonuses 0.1 and 0.2 gives 1.9, and with base 1.5 that yields 2.85.
    /// </summary>
    void CalcAllCharPercent()
    {
        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1f);
        }

        for(int i = 0; i < iMaxChar; i++)
        {
            float fpercent = fSubPercent;

            if (fAddAbilCharList.Count > i)
            {
                for (int j = 0; j < fAddAbilCharList[i].Count; j++)
                {
                    fpercent += fAddAbilCharList[i][j];
                }
            }

            if (fAddEquipCharList.Count > i)
            {
                for (int j = 0; j < fAddEquipCharList[i].Count; j++)
                {
                    fpercent += fAddEquipCharList[i][j];
                }
            }

            fTotalCharPerList[i] = fTotalPercent * fpercent;

            if (bBoost == true)
            {
                fTotalCharPerList[i] *= 2f;
            }

            //부동소수점 오차를 제거하기 위해 0.00001 보정치를 더해준다.
            fTotalCharPerList[i] += 0.00001f;
        }

        //캐릭터 공격력을 재계산한다.
        if (charMgr != null)
            charMgr.ReInitCharAtk();
    }

    /// <summary>
    /// Applies the same formula to a single character, using fTotalPercent and fSubPercent as last
    /// computed. It then refreshes only that character through ReInitCharAtk(icharindex).
    /// </summary>
    void CalcCharPercent(int icharindex)
    {
        if (icharindex >= iMaxChar)
        {
            iMaxChar = icharindex + 1;
        }

        while (fTotalCharPerList.Count < iMaxChar)
        {
            fTotalCharPerList.Add(1f);
            fAddAbilCharList.Add(new List<float>());
            fAddEquipCharList.Add(new List<float>());
        }

        float fpercent = fSubPercent;

        if (fAddAbilCharList.Count > icharindex)
        {
            for (int j = 0; j < fAddAbilCharList[icharindex].Count; j++)
            {
                fpercent += fAddAbilCharList[icharindex][j];
            }
        }

        if (fAddEquipCharList.Count > icharindex)
        {
            for (int j = 0; j < fAddEquipCharList[icharindex].Count; j++)
            {
                fpercent += fAddEquipCharList[icharindex][j];
            }
        }

        fTotalCharPerList[icharindex] = fTotalPercent * fpercent;

        if (bBoost == true)
        {
            fTotalCharPerList[icharindex] *= 2f;
        }

        //부동소수점 오차를 제거하기 위해 0.00001 보정치를 더해준다.
        fTotalCharPerList[icharindex] += 0.00001f;

        //캐릭터 공격력을 재계산한다.
        if (charMgr != null)
            charMgr.ReInitCharAtk(icharindex);
    }

    public float GetTotalPercentAbil()
    {
        // Subtracts the amount PrimeMgr reports from its own GetTotalPercentAbil from the summed
        // ability bonus.
        return fTotalPercentAbil - Singleton<PrimeMgr>.Instance.GetTotalPercentAbil();
    }

    public float GetTotalPercentEquip()
    {
        return fTotalPercentEquip;
    }

    /// <summary>
    /// icharindex must be an existing slot below iMaxChar. The result is that character's equipment
    /// bonuses plus the shared equipment sum.
    /// </summary>
    public float GetTotalPercentEquip(int icharindex)
    {
        float fper = 0f;

        for (int i = 0; i < fAddEquipCharList[icharindex].Count; i++)
        {
            fper += fAddEquipCharList[icharindex][i];
        }

        fper += fTotalPercentEquip;

        return fper;
    }

    public float GetTotalPercentBooty()
    {
        // Uses the same subtraction as GetTotalPercentAbil, but with PrimeMgr's booty total.
        return fTotalPercentBooty - Singleton<PrimeMgr>.Instance.GetTotalPercentBooty();
    }

    public float GetTotalDgPercent()
    {
        return fTotalDgPer;
    }

    //현재까지 계산된 기본 공격력 배율을 리턴
    public float GetTotalPercent()
    {
        return fTotalNonePercent;
    }

    /// <summary>
    /// Indexes outside 0 to iMaxChar-1 fall back to the shared multiplier from GetTotalPercent().
    /// </summary>
    public float GetTotalPercent(int icharindex)
    {
        if (icharindex < 0 || icharindex >= iMaxChar)
            return GetTotalPercent();

        return fTotalCharPerList[icharindex];
    }

    /// <summary>
    /// Multiplies the character multiplier, or the shared one when out of range, by the dg factor.
    /// For example, 2.40001 × 1.5 is about 3.6.
    /// </summary>
    public float GetTotalDgPercent(int icharindex)
    {
        if (icharindex < 0 || icharindex >= iMaxChar)
            return GetTotalPercent() * GetTotalDgPercent();

        return fTotalCharPerList[icharindex] * GetTotalDgPercent();
    }
}
