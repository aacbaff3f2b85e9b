using System;
using Object = System.Object;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SimpleSQL;
using System.Security.Cryptography;
using ScottGarland;
#if UNITY_PURCHASING
using UnityEngine.Purchasing;
#endif

public partial class DataMgr : MonoBehaviour
{
    public static int               LogLevel = 0;


    public static string            diubf = null;
    public static string            didaafdi = null;

    public static bool              SignInGoogle = false;
    public static bool              SignInFacebook = false;
    public static bool              SignInTwitter = false;
    public static bool              SignInGameCenter = false;

    public static DateTime                          SignInTime = DateTime.MinValue;

    public void CalcScenarioIndex()
    {
        iScenarioIndex = -1;
        if (playData == null || scenarioDataWList == null)
            return;

        if (playData.CurWorldmap < playData.MaxWorldmap)
            return;

        int i = playData.CurWorldmap - 1;
        if(i >= scenarioDataWList.Count)
            return;

        if (i >= DataMgr.stageDatas.Count)
            return;

        for(int j = 0; j < scenarioDataWList[i].Count; j++)
        {
            if(scenarioDataWList[i][j].PostStage >= DataMgr.stageDatas[i].StageBest)
            {
                iScenarioIndex = j;
                Debug.Log("CalcScenarioIndex: " + i + " - " + iScenarioIndex);
                break;
            }
        }
    }
    public void CalcScenarioIndexNext()
    {
        int iCur = iScenarioIndex + 1;
        iScenarioIndex = -1;
        if (playData == null || scenarioDataWList == null)
            return;

        if (playData.CurWorldmap < playData.MaxWorldmap)
            return;

        int i = playData.CurWorldmap - 1;
        if (i >= scenarioDataWList.Count)
            return;

        if (iCur >= scenarioDataWList[i].Count)
            return;


        if (i >= DataMgr.stageDatas.Count)
            return;

        iScenarioIndex = iCur;
        Debug.Log("CalcScenarioIndexNext: " + i + " - " + iScenarioIndex);
    }

    public long CalcLimitOffStage( int iworldmap)
    {
        iworldmap--;
        return stageDatas[iworldmap].StageBest;
    }

    public BigInteger CalcQuestPrice(BigInteger basevalue, long level)
    {
        if (level < 1)
            return basevalue;

        BigInteger biPrice = BigInteger.MultiplyFloat(basevalue, constData.QUEST_PriceConst * ((float)level));

        if (biPrice.IsZero || biPrice.IsNegative)
            biPrice = 1;

        return biPrice;
    }
    public BigInteger CalcQuestPriceAccum(BigInteger basevalue, long curlevel, long addlevel)
    {
        if (curlevel < 1 || addlevel < 1)
            return 0;

        float f1 = ((float)(curlevel + addlevel) - 1);
        f1 = (1 + f1) * (f1 / 2f);

        float f2 = (float)curlevel - 1;
        f2 = (1 + f2) * (f2 / 2f);

        f1 = f1 - f2;
        BigInteger bires = BigInteger.MultiplyFloat(basevalue, (float)(constData.QUEST_PriceConst * f1));
        if (bires.IsZero || bires.IsNegative)
            bires = 1;

        return bires;
    }
    public BigInteger CalcQuestAutoPrice(int index)
    {
        return constData.PRICE_QuestAutoGold * questDataList[index].BaseReward;
    }

    public BigInteger CalcQuestRewardAdd(BigInteger basevalue)
    {
        return BigInteger.MultiplyFloat(basevalue, constData.QUEST_RewConst);
    }
    public BigInteger CalcQuestReward(BigInteger basevalue, long level)
    {
        if (level < 1)
            return new BigInteger(0);

        if (level == 1)
            return basevalue;

        return basevalue + (CalcQuestRewardAdd(basevalue) * (BigInteger)(level - 1));
    }
    public float CalcAtkRange(float fatkrange)
    {
        return 0.07f + ((fatkrange) * 0.07f);
    }
    public int CharIDToIndex(int id)
    {
        if(id < 0)
            return -1;

        if (id >= charDataList.Length)
        {
            for(int i = (charDataList.Length - 1); i >= 0; i--)
            {
                if (charDataList[i].ID == id)
                    return i;
            }
            return -1;
        }
        if (charDataList[id].ID == id)
            return id;
        if (charDataList[id].ID > id)
        {
            for (int i = id - 1; i >= 0; i--)
            {
                if (charDataList[i].ID == id)
                    return i;
            }
        }
        if (charDataList[id].ID < id)
        {
            for (int i = id + 1; i < charDataList.Length; i++)
            {
                if (charDataList[i].ID == id)
                    return i;
            }
        }
        return -1;
    }
    public BigInteger CalcCharAtk(BigInteger basevalue, long level, long reinstep, int basestar, int curstar)
    {
        double dLv = Math.Pow(constData.F_CharLvConst1, (double)(level-1));
        double dRein = Math.Pow(constData.F_CharReinConst1, (double)(reinstep));

        int iCalStar = (curstar - basestar);
        if (iCalStar < 0)
            iCalStar = 0;

        BigInteger atkres = BigInteger.MultiplyDouble(BigInteger.MultiplyFloat(basevalue, (constData.ar_FGradeConst[basestar] * iCalStar)) + basevalue, (dLv * dRein));
        
        return atkres;
    }
    public BigInteger CalcCharDef(BigInteger basevalue, long level, long reinstep, int basestar, int curstar)
    {
        double dLv = Math.Pow(constData.F_CharLvConst1, (double)(level-1));
        double dRein = Math.Pow(constData.F_CharReinConst1, (double)(reinstep));

        int iCalStar = (curstar - basestar);
        if (iCalStar < 0)
            iCalStar = 0;

        BigInteger defres = BigInteger.MultiplyDouble(BigInteger.MultiplyFloat(basevalue, (constData.ar_FGradeConst[basestar] * iCalStar)) + basevalue, (dLv * dRein));

        return defres;
    }
    public BigInteger CalcCharHp(BigInteger basevalue, long level, long reinstep, int basestar, int curstar)
    {
        double dLv = Math.Pow(constData.F_CharLvConst1, (double)(level-1));
        double dRein = Math.Pow(constData.F_CharReinConst1, (double)(reinstep));

        int iCalStar = (curstar - basestar);
        if (iCalStar < 0)
            iCalStar = 0;

        BigInteger hpres = BigInteger.MultiplyDouble(BigInteger.MultiplyFloat(basevalue, (constData.ar_FGradeConst[basestar] * iCalStar)) + basevalue, (dLv * dRein));

        return hpres;
    }
    public BigInteger CalcCharSlotPrice(int islot)
    {
        return new BigInteger(constData.PRICE_BattleSlotBase + ((islot - 3) * constData.PRICE_BattleSlotAdd));
    }
    public BigInteger CalcCharLvUpPrice(int icurstar, long level)
    {
        if (level <= 1)
            return constData.arPRICE_CharLvBase[icurstar];

        double f2 = (double)(level-1);
        f2 = Math.Pow(constData.F_CharLvPriceConst1, f2);
        return BigInteger.MultiplyDouble(constData.arPRICE_CharLvBase[icurstar], f2);
    }
    public BigInteger CalcCharLvUpPriceAccum(int icurstar, long curlevel, long addlevel)
    {
        if (curlevel < 1 || addlevel < 1)
            return 0;

        double f2 = (double)(curlevel + addlevel - 2);
        f2 = Math.Pow(constData.F_CharLvPriceConst1, f2) - 1;

        double f3 = (double)(curlevel - 2);
        f3 = Math.Pow(constData.F_CharLvPriceConst1, f3) - 1;

        f2 = f2 - f3;
        f2 *= (constData.F_CharLvPriceConst1);
        f2 /= (constData.F_CharLvPriceConst1 - 1);


        return BigInteger.MultiplyDouble(constData.arPRICE_CharLvBase[icurstar], f2) + constData.arPRICE_CharLvBase[icurstar];
    }
    public BigInteger CalcCharReinPrice(long reinstep, long addrein)
    {
        double f2 = (double)(reinstep - 1);
        double f3 = (double)(reinstep + (addrein) - 1);

        f2 = Math.Pow(constData.F_CharReinPriceConst1, f2) - 1;
        f3 = Math.Pow(constData.F_CharReinPriceConst1, f3) - 1;


        f3 = f3 - f2;

        BigInteger res = BigInteger.MultiplyDouble(constData.PRICE_CharReinBase, (constData.F_CharReinPriceConst1) * (f3 / (constData.F_CharReinPriceConst1 - 1)));

        return res;
    }
    public BigInteger CalcCharReinPriceAccum(long reinstep, double fgetper = 1.0)
    {
        if (reinstep <= 0)
            return 0;

        if (reinstep == 1)
            return BigInteger.MultiplyDouble(constData.PRICE_CharReinBase, fgetper);

        double f2 = (double)(reinstep - 2);

        BigInteger res = constData.PRICE_CharReinBase + BigInteger.MultiplyDouble(constData.PRICE_CharReinBase, (constData.F_CharReinPriceConst1) * ((Math.Pow(constData.F_CharReinPriceConst1, f2) - 1) / (constData.F_CharReinPriceConst1 - 1)) * fgetper);
        return res;
    }
    public float CalcCharAbilValue(int iabilindex, int iabillevel, int iabiltype, int ibasestar)
    {
        float fres = 0f;

        if (iabilindex == 4)
        {
            fres = constData.arF_AbilBaseValue[iabiltype] * ibasestar * iabillevel;
        }
        else
        {
            fres = ((float)(iabillevel + 1) * ((float)iabillevel / 2)) * constData.arF_AbilBaseValue[iabiltype];
        }

        fres = Mathf.Floor(fres);
        fres = fres * 0.01f;

        return fres;
    }

    public BigInteger CalcCharAbilPrice(int iabilindex, int iabillevel)
    {
        if (iabilindex >= 4)
        {
            return constData.arBI_AbilPrice[iabilindex];
        }
        else
        {
            iabillevel++;
            double dpow = Math.Pow((double)iabillevel, 2);

            dpow = Math.Pow(constData.arF_AbilConst[iabilindex], dpow);

            return BigInteger.MultiplyDouble(constData.arBI_AbilPrice[iabilindex], dpow);
        }
    }
    public BigInteger CalcCharAbilPriceAccum(int iabilindex, int iabillevel)
    {
        BigInteger priceAccum = 0;
        for (int i = 0; i < iabillevel; i++)
        {
            priceAccum = priceAccum + CalcCharAbilPrice(iabilindex, i);
        }
        return priceAccum;
    }

    public int GetHighestMon(long istage)
    {
        if ((istage % constData.STAGE_UnitMiddle)== 0)
        {
            if (istage % constData.STAGE_UnitBoss == 0)
                return 2;

            return 1;
        }
        return 0;
    }
    public BigInteger CalcMonAtk(long istage, BigInteger basevalue, int imontype, int ipostype)
    {
        double expreinf = ((double)istage - 1);
        double dc1 = (ipostype == 0) ? constData.F_MonAtkNear1 : constData.F_MonAtkFar1;
        double dc2 = Math.Pow(constData.F_MonAtkConst2, Convert.ToDouble(istage / 50));
        double dc3 = Math.Pow(constData.F_MonAtkConst3, Convert.ToDouble(istage / 350));

        switch (imontype)
        {
            case 2:
                return BigInteger.MultiplyDouble(basevalue, Math.Pow(constData.F_MonAtkFar1, expreinf) * dc2 * dc3 * constData.F_MonAtkBoss1);
            case 1:
                if (istage % 50 == 0 && istage % 100 != 0)
                    return BigInteger.MultiplyDouble(basevalue, Math.Pow(constData.F_MonAtkFar1, expreinf) * dc2 * dc3 * constData.F_MonAtkMiddle2);
                else
                    return BigInteger.MultiplyDouble(basevalue, Math.Pow(constData.F_MonAtkFar1, expreinf) * dc2 * dc3 * constData.F_MonAtkMiddle1);
            default:
                return BigInteger.MultiplyDouble(basevalue, Math.Pow(dc1, expreinf) * dc2 * dc3);
        }
    }
    public BigInteger CalcMonDef(long istage, BigInteger basevalue, int imontype, int ipostype)
    {
        double expreinf = ((double)istage - 1);
        double dc1 = (ipostype == 0) ? constData.F_MonDefNear1 : constData.F_MonDefFar1;
        double dc2 = Math.Pow(constData.F_MonDefConst2, Convert.ToDouble(istage / 50));
        double dc3 = Math.Pow(constData.F_MonDefConst3, Convert.ToDouble(istage / 350));

        switch (imontype)
        {
            case 2:
                return BigInteger.MultiplyDouble(basevalue, Math.Pow(constData.F_MonDefNear1, expreinf) * dc2 * dc3 * constData.F_MonDefBoss1);
            case 1:
                if (istage % 50 == 0 && istage % 100 != 0)
                    return BigInteger.MultiplyDouble(basevalue, Math.Pow(constData.F_MonDefNear1, expreinf) * dc2 * dc3 * constData.F_MonDefMiddle2);
                else
                    return BigInteger.MultiplyDouble(basevalue, Math.Pow(constData.F_MonDefNear1, expreinf) * dc2 * dc3 * constData.F_MonDefMiddle1);
            default:
                return BigInteger.MultiplyDouble(basevalue, Math.Pow(dc1, expreinf) * dc2 * dc3);
        }
    }
    public BigInteger CalcMonHp(long istage, BigInteger basevalue, int imontype, int ipostype)
    {
        double expreinf = ((double)istage - 1);
        double dc1 = (ipostype == 0) ? constData.F_MonHpNear1 : constData.F_MonHpFar1;
        double dc2 = Math.Pow(constData.F_MonHpConst2, Convert.ToDouble(istage / 50));
        double dc3 = Math.Pow(constData.F_MonHpConst3, Convert.ToDouble(istage / 350));

        switch (imontype)
        {
            case 2:
                return BigInteger.MultiplyDouble(basevalue, Math.Pow(constData.F_MonHpNear1, expreinf) * dc2 * dc3 * constData.F_MonHpBoss1 * MHpMgr.Instance.GetDecPercent());
            case 1:
                if (istage % 50 == 0 && istage % 100 != 0)
                    return BigInteger.MultiplyDouble(basevalue, Math.Pow(constData.F_MonHpNear1, expreinf) * dc2 * dc3 * constData.F_MonHpMiddle2 * MHpMgr.Instance.GetDecPercent());
                else
                    return BigInteger.MultiplyDouble(basevalue, Math.Pow(constData.F_MonHpNear1, expreinf) * dc2 * dc3 * constData.F_MonHpMiddle1 * MHpMgr.Instance.GetDecPercent());
            default:
                return BigInteger.MultiplyDouble(basevalue, Math.Pow(dc1, expreinf) * dc2 * dc3 * MHpMgr.Instance.GetDecPercent());
        }
    }

    public void CalcCurGold(long istage)
    {
        double expreinf = ((double)istage - 1);

        biCurGoldNormal = BigInteger.MultiplyDouble(constData.BI_MonGoldBase, Math.Pow(constData.F_MonGold1, expreinf) * AGoldMgr.Instance.GetTotalPercent()) + (biCurQuestGold / (BigInteger)10000);
    }
    public BigInteger GetCurGold(int imtype)
    {
        if(imtype == 0)
        {
            return biCurGoldNormal;
        }
        else if(imtype == 1)
        {
            return BigInteger.MultiplyFloat(biCurGoldNormal, constData.F_MonGoldMiddle1);
        }
        return BigInteger.MultiplyFloat(biCurGoldNormal, constData.F_MonGoldBoss1);
    }

    public BigInteger CalcDgMonStat(int idgdiff, BigInteger basevalue)
    {
        double ddif = constData.arF_DgConstDiff[idgdiff] * constData.arF_DgConstDiff[idgdiff];
        return BigInteger.MultiplyDouble(basevalue, Math.Pow(constData.F_DgMonConst1, ddif));

    }
    public BigInteger GetDgRewArtf(int idgdiff)
    {
        double dbrew = Math.Pow(constData.arF_DgConstRew[idgdiff], constData.F_DgRewConst1);
        string sbrew = string.Format("{0}", Math.Floor(dbrew));
        return BigInteger.MultiplyFloat(constData.DG_BaseArtf + new BigInteger(sbrew), ArtfPointMgr.Instance.GetTotalPercent());
    }
    public int GetDgRewEBox(int idgdiff)
    {
        return idgdiff + constData.I_DgRewConst2;
    }

    public BigInteger GetPvpRewDia(bool bwin)
    {
        if(bwin)
            return new BigInteger(100);

        return new BigInteger(0);
    }
    public int GetPvpRewEBox(bool bwin)
    {
        if (bwin)
            return 10;

        return 0;
    }
    public long CalcPvpPoint(long iwin, long ilose)
    {
        long ires = (iwin + 500) * 17 - (ilose + 500) * 15;
        if (ires < 0)
            ires = 0;

        return ires;
    }
    public long CalcPvpPoint(long playerpoint, long addrein, int addstar)
    {
        long ires = playerpoint + 
            (addrein) / 2 +
            (addstar * 4);

        return ires;
    }
    public int CalcPvpRank(long point)
    {
        int rank = 5000 - ((int)(point / 10) + (int)(point % 10) + UnityEngine.Random.Range(0, 10));

        if (rank < 1)
            rank = 1;

        return rank;
    }
    public BigInteger GetShopGold(int isubtype)
    {
        if(isubtype == 1)
        {
            return (GetCurGold(GetHighestMon(playData.Stage)) * 150) + BigInteger.MultiplyFloat(biCurQuestGold, 2.5f);
        }
        return (GetCurGold(GetHighestMon(playData.Stage)) * 50) + biCurQuestGold;
    }
    public BigInteger CalcBootySlotPrice(int islot)
    {
        return new BigInteger(constData.PRICE_BootySlotAdd);
    }

    public float CalcBootySetBaseEfc(int iefctype, int ibasestar, int iproper)
    {
        if (iefctype < 0)
            return 0;

        float fres = Mathf.Floor(constData.arF_BootyBaseValue[iefctype] * ibasestar * iproper) * 0.01f;

        return fres;
    }
    public float CalcBootyBaseEfc(int iefctype, int ibasestar, int iproper)
    {
        if (iefctype < 0)
            return 0;

        float fres = Mathf.Floor(constData.arF_BootyBaseValue[iefctype] * ibasestar * iproper) * 0.01f;

        return fres;

    }
    public float CalcBootyCurEfc(int iefctype,int ibasestar, int iproper, int ibootylevel)
    {
        if (iefctype < 0
            || ibootylevel < 1)
            return 0;

        float fres = Mathf.Floor(constData.arF_BootyBaseValue[iefctype] * ibasestar * iproper);
        fres = Mathf.Floor(fres + (fres * constData.F_BootyEfcConst1 * (ibootylevel - 1)));
        fres = fres * 0.01f;

        return fres;
    }
    public long CalcBootyBuyPrice(int ibasestar)
    {
        float e2 = ((float)ibasestar - 2);
        return Convert.ToInt64((constData.F_BootyPriceBase * constData.F_BootyBuyConst1) * Mathf.Pow(constData.F_BootyBuyConst2, e2));
    }
    public BigInteger CalcBootyPrice(int ibasestar, int ibootylevel, long ibuyprice)
    {
        if (ibootylevel < 1)
            return ibuyprice;

        return new BigInteger( Convert.ToInt64(ibuyprice * constData.F_BootyLvUpConst1) * ibootylevel);
    }
    public BigInteger CalcBootyPriceAccum(int ibasestar, int ibootylevel, long ibuyprice)
    {
        if (ibootylevel < 1)
            return 0;


        return BigInteger.MultiplyFloat( (new BigInteger(Convert.ToInt64(ibootylevel * ((ibootylevel-1)/2f))) * Convert.ToInt64(ibuyprice * constData.F_BootyLvUpConst1)) + ibuyprice, 0.5f);
    }


    //////////////////////////////// Rein /////////////////////////////////////

    public BigInteger GetAvailReinPoint(long istage, int ireintype)
    {
        if(istage < constData.ReinResetAbail)
        {
            if (ireintype == 3)
                return 3005;

            return 5;
        }

        double f2 = (double)istage;

        int iHurdle = reinDataList.Length - 1;
        for (int i = 1; i < reinDataList.Length; i++)
        {
            if (f2 < reinDataList[i].F_ReinHurdleStage)
            {
                iHurdle = i - 1;
                break;
            }
        }
        double f1 = reinDataList[iHurdle].F_ReinConst1 - f2 / reinDataList[iHurdle].F_ReinHurdleStage * reinDataList[iHurdle].F_ReinConst1Dec;
        double d1 = Math.Floor(Math.Pow(f1, Math.Floor(reinDataList[iHurdle].F_ReinHurdleStage / 5f)) * Math.Pow(reinDataList[iHurdle].F_ReinConst2, Math.Floor(reinDataList[iHurdle].F_ReinHurdleStage / 100f)) * reinDataList[iHurdle].F_ReinBase);
        double d2 = Math.Floor(Math.Pow(f1, f2 - 1) * Math.Pow(reinDataList[iHurdle].F_ReinConst2, Math.Floor(f2 / 100f)) * reinDataList[iHurdle].F_ReinBase);

        BigInteger dd1 = new BigInteger(string.Format("{0:F0}", d1));
        BigInteger dd2 = new BigInteger(string.Format("{0:F0}", d2));
        BigInteger dd3 = new BigInteger(string.Format("{0:F0}", reinDataList[iHurdle].F_ReinBase));

        BigInteger dd4 = dd1 + dd2 - dd3;

        switch (ireintype)
        {
            case 1:
                dd4 = BigInteger.MultiplyFloat(dd4, ReinPointMgr.Instance.GetTotalPercent() * (1f + constData.F_ReinDia));
                break;
            case 2:
                dd4 = BigInteger.MultiplyFloat(dd4, ReinPointMgr.Instance.GetTotalPercent() * (1f + constData.F_ReinAds));
                break;
            case (-1 * 3):
                dd4 = BigInteger.MultiplyFloat(dd4, ReinPointMgr.Instance.GetTotalPercent() - 1);
                break;
            case (-1 * 1):
                dd4 = BigInteger.MultiplyFloat(dd4, ReinPointMgr.Instance.GetTotalPercent());
                break;
            case 3:
                dd4 = BigInteger.MultiplyFloat(dd4 + 3000, ReinPointMgr.Instance.GetTotalPercent());
                break;
            default:
                break;
        }
        return dd4;
    }

    public void CalcHaveEBox()
    {
        iEBoxCount =    equipData.ABox +
                        equipData.TBox +
                        equipData.DBox +
                        equipData.HBox +
                        equipData.WeaponBox +
                        equipData.ArmorBox +
                        equipData.NecklaceBox +
                        equipData.RingBox +
                        equipData.EarBox;
    }
    public int GetHaveEBox()
    {
        return iEBoxCount;
    }
    public float CalcKanoEfc(int iefctype)
    {
        switch (iefctype)
        {
            case 13:
                return constData.EFC_KanoBonus1 * iKanoSetChar * 0.01f;
            case 19:
                return constData.EFC_KanoBonus2 * iKanoSetChar * 0.01f;
            case 23:
                return constData.EFC_KanoBonus3 * iKanoSetChar * 0.01f;
            case 33:
                return constData.EFC_KanoBonus4 * (iKanoSetChar / 2)  * 0.01f;
            case 34:
                return constData.EFC_KanoBonus5 * ((iKanoSetChar + 1) / 2) * 0.01f;
            default:
                return 0;
        }

    }

    public float CalcKanoEfcSet(int iefctype, int charindex)
    {
        if(charindex < 0)
            return CalcKanoEfc(iefctype);

        switch (iefctype)
        {
            case 13:
                return constData.EFC_KanoBonus1 * (iKanoSetChar + 1) * 0.01f;
            case 19:
                return constData.EFC_KanoBonus2 * (iKanoSetChar + 1) * 0.01f;
            case 23:
                return constData.EFC_KanoBonus3 * (iKanoSetChar + 1) * 0.01f;
            case 33:
                return constData.EFC_KanoBonus4 * ((iKanoSetChar + 1) / 2) * 0.01f;
            case 34:
                return constData.EFC_KanoBonus5 * ((iKanoSetChar + 2) / 2) * 0.01f;
            default:
                return 0;
        }
    }
    public float CalcKanoEfcCur(int iefctype, int charindex)
    {
        if (charindex < 0)
            return 0;

        switch (iefctype)
        {
            case 13:
                return constData.EFC_KanoBonus1 * 0.01f;
            case 19:
                return constData.EFC_KanoBonus2 * 0.01f;
            case 23:
                return constData.EFC_KanoBonus3 * 0.01f;
            case 33:
                return constData.EFC_KanoBonus4 * 0.01f;
            case 34:
                return constData.EFC_KanoBonus5 * 0.01f;
            default:
                return 0;
        }

    }
}
