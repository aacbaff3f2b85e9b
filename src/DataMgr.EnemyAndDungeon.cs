/*
 * Builds and refreshes the character, enemy and dungeon tables held by DataMgr. Character entries
 * in charDataList are merged with saved records from connectDBMgr. Their current stats are then
 * recomputed and they are sorted into per-state index lists. Each ability and equipment bonus is
 * registered with, or updated in, the stat-manager singleton picked by its add type, and the
 * returned handles are kept in arAbilEfcIndex and arEquipEfcIndex so later calls alter an entry
 * instead of inserting a new one. Enemy and dungeon tables come either from arrays a caller passes
 * in or from XML text assets under Resources; both paths group rows the same way and turn CrtPow
 * and DamDec from percentages into fractions. Dungeon clear records are read from the database,
 * optionally overwritten with supplied values, and reduced to the highest difficulty cleared.
 */
using UnityEngine;
using SelroLin;
using System.Collections.Generic;
using System.Xml;
using BigIntClass;
using ScottGarland;

public partial class DataMgr : MonoBehaviour
{
    /// <summary>
    /// Rebuilds every character's saved progress, derived stats and state lists from the database,
    /// then moves owned characters into the battle list until it holds three or none are left, and
    /// finally rebuilds kanoCharDic. The XML table is loaded only when charDataList is still null,
    /// so an existing table is updated in place. A character with no matching database record keeps
    /// the values it already had.
    /// </summary>
    public void ReloadCharData()
    {
        Debug.Log("ReloadCharData");

        if( charDataList == null )
            LoadXmlCharData();

        // All four lists are rebuilt from scratch on each call. iCharQuestIndexList is refilled
        // below with one entry per character, so it stays aligned with charDataList indices.
        iCharNoneList.Clear();
        iCharBattleList.Clear();
        iCharQuestList.Clear();
        iCharQuestIndexList.Clear();

        List<CharData> resList = connectDBMgr.GetCharData();

        iHaveCharCnt = 0;

        // iNowIndex points at the last consumed record of resList, and -1 means none has been
        // consumed yet. The merge walks both lists once and matches a record only when its ID
        // equals the current character's ID, so records must arrive in the same order as
        // charDataList.
        int iNowIndex = -1;

        for ( int i=0; i<charDataList.Length; i++ )
        {
            // 디비에 저장된 케릭터 정보를 불러와 넣어준다.
            if ( iNowIndex < resList.Count-1 )
            {
                // Example: charDataList IDs are 10, 11, 12 and resList IDs are 10, 12. At i=0
                // record 0 matches and iNowIndex becomes 0. At i=1 record 1 (ID 12) is compared
                // with 11 and not taken. At i=2 it matches 12 and iNowIndex becomes 1, so
                // character 11 gets no database values.
                if ( resList[iNowIndex+1].ID.Equals(charDataList[i].ID) )
                {
                    iNowIndex++;

                    charDataList[i].Level = resList[iNowIndex].Level;
                    charDataList[i].ReinStep = resList[iNowIndex].ReinStep;
                    charDataList[i].CurStar = resList[iNowIndex].CurStar;
                    charDataList[i].CharCount = resList[iNowIndex].CharCount;
                    charDataList[i].CharState = resList[iNowIndex].CharState;
                    charDataList[i].PasvLevel = resList[iNowIndex].PasvLevel;
                    charDataList[i].ActvLevel = resList[iNowIndex].ActvLevel;
                    charDataList[i].KanoLevel = resList[iNowIndex].KanoLevel;

                    // Slot k of the five-element ability and equipment arrays takes AbilLevel(k+1)
                    // and EquipLevel(k+1), so both arrays must already hold at least five
                    // elements.
                    charDataList[i].arAbilLevel[0] = resList[iNowIndex].AbilLevel1;
                    charDataList[i].arAbilLevel[1] = resList[iNowIndex].AbilLevel2;
                    charDataList[i].arAbilLevel[2] = resList[iNowIndex].AbilLevel3;
                    charDataList[i].arAbilLevel[3] = resList[iNowIndex].AbilLevel4;
                    charDataList[i].arAbilLevel[4] = resList[iNowIndex].AbilLevel5;

                    // Despite the field name, SetEfcCharEquip treats these values as gear IDs and
                    // maps them through arIGearIDToIndex.
                    charDataList[i].arEquipLevel[0] = resList[iNowIndex].EquipLevel1;
                    charDataList[i].arEquipLevel[1] = resList[iNowIndex].EquipLevel2;
                    charDataList[i].arEquipLevel[2] = resList[iNowIndex].EquipLevel3;
                    charDataList[i].arEquipLevel[3] = resList[iNowIndex].EquipLevel4;
                    charDataList[i].arEquipLevel[4] = resList[iNowIndex].EquipLevel5;

                    charDataList[i].KanoPlay = resList[iNowIndex].KanoPlay;
                    charDataList[i].SayoPlay = resList[iNowIndex].SayoPlay;
                    charDataList[i].SummonGet = resList[iNowIndex].SummonGet;

                    // Effects are refreshed only for characters that had a database record, and
                    // only after their levels were copied, because SetEfcCharAbil reads Level and
                    // arAbilLevel and skips characters below level 1.
                    for ( int j=0; j<5; j++ )
                        SetEfcCharAbil(i, j);

                    for ( int j=0; j<5; j++ )
                        SetEfcCharEquip(i, j);
                }
            }

            // 저장된 데이타에 의해 계산하여 cur 값에 넣어준다
            charDataList[i].CurAtk = CalcCharAtk(charDataList[i].BaseAtk, charDataList[i].Level
                , charDataList[i].ReinStep, charDataList[i].BaseStar, charDataList[i].CurStar);
            // Attack, defence and HP are recomputed from base value, Level, ReinStep, BaseStar and
            // CurStar for every character, owned or not, including those without a database
            // record.
            charDataList[i].CurDef = CalcCharDef(charDataList[i].BaseDef, charDataList[i].Level
                , charDataList[i].ReinStep, charDataList[i].BaseStar, charDataList[i].CurStar);
            charDataList[i].CurHp = CalcCharHp(charDataList[i].BaseHp, charDataList[i].Level
                , charDataList[i].ReinStep, charDataList[i].BaseStar, charDataList[i].CurStar);

            // The level-up price depends only on the current star count and level.
            charDataList[i].CurPrice = CalcCharLvUpPrice(charDataList[i].CurStar, charDataList[i].Level);

            // A -1 is appended for every character before the ownership test, so
            // iCharQuestIndexList[i] always exists and stays -1 unless the character is in quest
            // state.
            iCharQuestIndexList.Add(-1);

            // 보유 케릭터를 리스트에 넣어준다
            if ( charDataList[i].Level > 0 )
            {
                // A Level above 0 marks a character as owned; only owned characters are counted
                // and sorted by CharState.
                iHaveCharCnt++;

				// IndexAtState is the character's position inside the list for its state; for
				// example, the third character put in state 1 gets 2. A state other than 0, 1 or 2
				// is still counted in iHaveCharCnt but joins no list.
				switch( charDataList[i].CharState )
				{
				case 0:
					iCharNoneList.Add(i);
					charDataList[i].IndexAtState = iCharNoneList.Count-1;
					break;
				case 1:
					iCharBattleList.Add(i);
					charDataList[i].IndexAtState = iCharBattleList.Count-1;
					break;
				case 2:
					iCharQuestList.Add(i);
					// Quest characters also store GetQuestIndexChar's result at their own
					// charDataList index.
					iCharQuestIndexList[i] = GetQuestIndexChar(i);
					charDataList[i].IndexAtState = iCharQuestList.Count-1;
					break;
				default:
					break;
				}
            }
        }

        // 공격 케릭터 리스트가 부족할 경우 보유 케릭터에서 가져와서 채운다
        while ( iCharBattleList.Count < 3 )
        {
            // Idle characters are taken from the front of iCharNoneList, in charDataList order,
            // until three are in battle or no idle ones remain. With two battle and four idle
            // characters, one move happens, and each move is also written to the database.
            if ( iCharNoneList.Count <= 0 )
                break;

            int index = iCharNoneList[0];

            iCharNoneList.RemoveAt(0);
            iCharBattleList.Add(index);

            charDataList[index].CharState = 1;
            connectDBMgr.UpdateCharDataState(charDataList[index].ID, 1, false);
        }

        // kanoCharDic maps a character ID to its KanoLevel for each filled slot of
        // kanoData.arSlot.
        kanoCharDic.Clear();

        for ( int i=0; i<kanoData.arSlot.Length; i++ )
        {
            // The first negative slot ends the scan, so any filled slot after an empty one is
            // ignored.
            if ( kanoData.arSlot[i] < 0 )
                break;

            // Slots hold character IDs, which CharIDToIndex turns into table indices.
            // Dictionary.Add throws if the same ID sits in two slots before the first empty one.
            kanoCharDic.Add(kanoData.arSlot[i], charDataList[CharIDToIndex(kanoData.arSlot[i])].KanoLevel);
        }
    }

    /// <summary>
    /// Registers or updates one ability bonus of one character with the stat manager selected by
    /// that ability's add type. The first time a non-zero value is computed, it is inserted and the
    /// returned handle is stored in arAbilEfcIndex; later calls send the new value to that handle
    /// through the matching Alter method. The character index must lie within charDataList and the
    /// ability index within 0 to 4, or nothing happens.
    /// </summary>
    public void SetEfcCharAbil(int icharindex, int iabilindex )
    {

        if ( icharindex < 0 || icharindex >= charDataList.Length || iabilindex < 0 || iabilindex >= 5 )
            return;

        // Characters below level 1 are skipped entirely, leaving any existing handle and its value
        // untouched.
        if ( charDataList[icharindex].Level < 1 )
            return;

        // 어빌효과 적용

        int iaddtype = charDataList[icharindex].arAbilType[iabilindex];

        // The bonus depends on the slot position, the slot's level, its add type and the
        // character's BaseStar.
        float fvalue = CalcCharAbilValue(iabilindex, charDataList[icharindex].arAbilLevel[iabilindex]
                                        , iaddtype, charDataList[icharindex].BaseStar );

        // A negative handle means this slot has not been registered yet.
        if ( charDataList[icharindex].arAbilEfcIndex[iabilindex] < 0 )
        {
            // A zero bonus is not inserted, so the slot stays unregistered and the next non-zero
            // value creates the entry. Once a slot is registered, a value that drops to zero still
            // goes through the Alter branch.
            if ( fvalue == 0 )
                return;

            // The cases from ATK through SRTIME, as listed, pass icharindex to InsertAbilCharAdd;
            // the later cases use a character-independent Insert. Some managers serve two types
            // through different methods; for example, AAtkMgr takes both ATK and COMB_AATK.
            switch( iaddtype )
            {
            case (int)Global.eCharAddType.ATK:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<AAtkMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.DEF:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<ADefMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.HP:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<AHpMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.PRIME:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<PrimeMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.CRATE:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<CRateMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.CPOW:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<CPowMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.ATIME:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<ATimeMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.AMOV:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<AMovMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.DDEC:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<DDecMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.ARATE:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<ARateMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.DIGN:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<DIgnMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.ARANGE:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<ARangeMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.SRTIME:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<SRTimeMgr>.Instance.InsertAbilCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.QGOLD:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<QGoldMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.QTIME:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<QTimeMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.QPRICE:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<QPriceMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.DGPRIME:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<PrimeMgr>.Instance.InsertDgAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_MHP:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<MHpMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_AGOLD:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<AGoldMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_REIN:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<ReinPointMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_AATK:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<AAtkMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_ADEF:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<ADefMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_AHP:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<AHpMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_PRIME:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<PrimeMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_ARATE:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<ARateMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_CRATE:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<CRateMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_CPOW:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<CPowMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_AMOV:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<AMovMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_ATIME:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<ATimeMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_SRTIME:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<SRTimeMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_ARTF:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<ArtfPointMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_CPRICE:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<CPriceMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_GTIME:
                // GTimeMgr is reached by two types: COMB_GTIME goes through InsertAbilAddRate and
                // COMB_15FTIME through InsertAbilAdd. SRateMgr also uses the Rate variant, and the
                // Alter branch below mirrors this pairing.
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<GTimeMgr>.Instance.InsertAbilAddRate(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_SRATE:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<SRateMgr>.Instance.InsertAbilAddRate(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_STAGE:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<ReinStageMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_15FTIME:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<GTimeMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_SPD:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<SSpdMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_OSKILL:
                charDataList[icharindex].arAbilEfcIndex[iabilindex] = Singleton<OSkillMgr>.Instance.InsertAbilAdd(fvalue);
                break;
            // An add type with no case leaves the handle at -1, so every later call recomputes the
            // value and again registers nothing.
            default:
                break;
            }
        }
        else
        {
            // The stored handle is passed to the manager chosen by the current add type, so the
            // pairing holds only while this slot's arAbilType stays the type used at insert.
            int iefcindex = charDataList[icharindex].arAbilEfcIndex[iabilindex];

            // Each case calls the Alter counterpart of the Insert used above, passing icharindex
            // in exactly the cases that passed it there.
            switch( iaddtype )
            {
            case (int)Global.eCharAddType.ATK:
                Singleton<AAtkMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.DEF:
                Singleton<ADefMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.HP:
                Singleton<AHpMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.PRIME:
                Singleton<PrimeMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.CRATE:
                Singleton<CRateMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.CPOW:
                Singleton<CPowMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.ATIME:
                Singleton<ATimeMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.AMOV:
                Singleton<AMovMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.DDEC:
                Singleton<DDecMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.ARATE:
                Singleton<ARateMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.DIGN:
                Singleton<DIgnMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.ARANGE:
                Singleton<ARangeMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.SRTIME:
                Singleton<SRTimeMgr>.Instance.AlterAbilCharAdd(icharindex, iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.QGOLD:
                Singleton<QGoldMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.QTIME:
                Singleton<QTimeMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.QPRICE:
                Singleton<QPriceMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.DGPRIME:
                Singleton<PrimeMgr>.Instance.AlterDgAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_MHP:
                Singleton<MHpMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_AGOLD:
                Singleton<AGoldMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_REIN:
                Singleton<ReinPointMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_AATK:
                Singleton<AAtkMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_ADEF:
                Singleton<ADefMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_AHP:
                Singleton<AHpMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_PRIME:
                Singleton<PrimeMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_ARATE:
                Singleton<ARateMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_CRATE:
                Singleton<CRateMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_CPOW:
                Singleton<CPowMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_AMOV:
                Singleton<AMovMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_ATIME:
                Singleton<ATimeMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_SRTIME:
                Singleton<SRTimeMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_ARTF:
                Singleton<ArtfPointMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_CPRICE:
                Singleton<CPriceMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_GTIME:
                Singleton<GTimeMgr>.Instance.AlterAbilAddRate(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_SRATE:
                Singleton<SRateMgr>.Instance.AlterAbilAddRate(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_STAGE:
                Singleton<ReinStageMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_15FTIME:
                Singleton<GTimeMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_SPD:
                Singleton<SSpdMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_OSKILL:
                Singleton<OSkillMgr>.Instance.AlterAbilAdd(iefcindex, fvalue);
                break;
            default:
                break;
            }
        }


    }

    /// <summary>
    /// Registers or updates the bonus of one equipment slot, with the stat type fixed by the slot
    /// position through Global.arI_EquipType rather than by the equipped item. Unlike
    /// SetEfcCharAbil, it has no level check and inserts even a zero value, so a slot with nothing
    /// resolvable equipped still gets a handle that later equipment changes update.
    /// </summary>
    public void SetEfcCharEquip( int icharindex, int iequipindex )
    {
        if ( icharindex < 0 || icharindex >= charDataList.Length || iequipindex < 0 || iequipindex >= 5 )
            return;

        int igeartype = Global.arI_EquipType[iequipindex];

        float fvalue = 0f;

        // The stored value is a gear ID, translated to a gearDataList index through
        // arIGearIDToIndex; if either step is out of range, the bonus stays 0. Example: if
        // arIGearIDToIndex[7] is 3, gear ID 7 yields gearDataList[3].EfcValue1.
        int iid = charDataList[icharindex].arEquipLevel[iequipindex];

        if ( iid >= 0 && iid < arIGearIDToIndex.Length )
        {
            iid = arIGearIDToIndex[iid];

            if ( iid >= 0 && iid < gearDataList.Length )
                fvalue = gearDataList[iid].EfcValue1;
        }

        // Only six types are handled here, and any other slot type leaves the handle at -1. The
        // method returns after an insert, so a fresh handle is not altered in the same call.
        if ( charDataList[icharindex].arEquipEfcIndex[iequipindex] < 0 )
        {
            switch( igeartype )
            {
            case (int)Global.eCharAddType.ATK:
                charDataList[icharindex].arEquipEfcIndex[iequipindex] = Singleton<AAtkMgr>.Instance.InsertEquipCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.DEF:
                charDataList[icharindex].arEquipEfcIndex[iequipindex] = Singleton<ADefMgr>.Instance.InsertEquipCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.HP:
                charDataList[icharindex].arEquipEfcIndex[iequipindex] = Singleton<AHpMgr>.Instance.InsertEquipCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.PRIME:
                charDataList[icharindex].arEquipEfcIndex[iequipindex] = Singleton<PrimeMgr>.Instance.InsertEquipCharAdd(icharindex, fvalue);
                break;
            case (int)Global.eCharAddType.COMB_AATK:
                charDataList[icharindex].arEquipEfcIndex[iequipindex] = Singleton<AAtkMgr>.Instance.InsertEquipAdd(fvalue);
                break;
            case (int)Global.eCharAddType.COMB_ADEF:
                charDataList[icharindex].arEquipEfcIndex[iequipindex] = Singleton<ADefMgr>.Instance.InsertEquipAdd(fvalue);
                break;
            default:
                break;
            }

            return;
        }

        int iefcindex = charDataList[icharindex].arEquipEfcIndex[iequipindex];

        // Later calls push the newly looked-up value into the existing entry, including 0 when the
        // gear ID no longer resolves.
        switch( igeartype )
        {
        case (int)Global.eCharAddType.ATK:
            Singleton<AAtkMgr>.Instance.AlterEquipCharAdd(icharindex, iefcindex, fvalue);
            break;
        case (int)Global.eCharAddType.DEF:
            Singleton<ADefMgr>.Instance.AlterEquipCharAdd(icharindex, iefcindex, fvalue);
            break;
        case (int)Global.eCharAddType.HP:
            Singleton<AHpMgr>.Instance.AlterEquipCharAdd(icharindex, iefcindex, fvalue);
            break;
        case (int)Global.eCharAddType.PRIME:
            Singleton<PrimeMgr>.Instance.AlterEquipCharAdd(icharindex, iefcindex, fvalue);
            break;
        case (int)Global.eCharAddType.COMB_AATK:
            Singleton<AAtkMgr>.Instance.AlterEquipAdd(iefcindex, fvalue);
            break;
        case (int)Global.eCharAddType.COMB_ADEF:
            Singleton<ADefMgr>.Instance.AlterEquipAdd(iefcindex, fvalue);
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// Regroups caller-supplied enemy rows by StageType into sEnemyList, clearing and reusing the
    /// existing list. Each group holds Normals and Middles lists and a single Boss. When a stage
    /// has several boss rows the last one wins, and rows with any other MType are dropped.
    /// </summary>
    public void LoadBaseEnemyData( sEnemyData[] enemyDatas )
    {
        if ( sEnemyList == null )
            sEnemyList = new List<Global.sEnemyGroup>();

        sEnemyList.Clear();

        for ( int i=0; i<enemyDatas.Length; i++ )
        {
            // CrtPow and DamDec arrive as percentages and are divided by 100 inside the caller's
            // array, so 150 becomes 1.5. Passing the same array again would divide them again.
            enemyDatas[i].CrtPow = enemyDatas[i].CrtPow * 0.01f;
            enemyDatas[i].DamDec = enemyDatas[i].DamDec * 0.01f;

            // The list grows to StageType+1 with empty groups so the stage can be indexed
            // directly, and stages with no rows keep empty lists. Example: a first row with
            // StageType 2 creates groups 0, 1 and 2. A negative StageType makes the indexer below
            // throw.
            while ( sEnemyList.Count < enemyDatas[i].StageType+1 )
            {
                sEnemyList.Add(new Global.sEnemyGroup());
                sEnemyList[sEnemyList.Count-1].Normals = new List<sEnemyData>();
                sEnemyList[sEnemyList.Count-1].Middles = new List<sEnemyData>();
            }

            switch( enemyDatas[i].MType )
            {
            case (int)Global.eEnemyType.NORMAL:
                sEnemyList[enemyDatas[i].StageType].Normals.Add(enemyDatas[i]);
                break;
            case (int)Global.eEnemyType.MIDDLE:
                sEnemyList[enemyDatas[i].StageType].Middles.Add(enemyDatas[i]);
                break;
            case (int)Global.eEnemyType.BOSS:
                sEnemyList[enemyDatas[i].StageType].Boss = enemyDatas[i];
                break;
            default:
                break;
            }
        }   
    }

    /// <summary>
    /// Builds the same stage grouping as LoadBaseEnemyData, but from the EnemyData text asset under
    /// Resources and into a new list. Every DATA element must contain all the child elements read
    /// below; a missing one makes SelectSingleNode return null and the InnerText access throw.
    /// </summary>
    public void LoadXmlEnemyData()
    {
        if ( sEnemyList != null )
        {
            sEnemyList.Clear();
            sEnemyList = null;
        }

        sEnemyList = new List<Global.sEnemyGroup>();

        TextAsset asset = Resources.Load<TextAsset>("Xml/EnemyData");
        XmlDocument doc = new XmlDocument();
        
        // LoadXml throws XmlException on malformed text. Resources.Load returns null when the
        // asset is absent, which makes asset.text throw.
        doc.LoadXml(asset.text);

        XmlNodeList templist = doc.SelectNodes("ROOT/DATA");

        for ( int i=0; i<templist.Count; i++ )
        {
            sEnemyData data = new sEnemyData();
            
            data.Path = templist[i].SelectSingleNode("Path").InnerText;
            // Only StageType and MType decide where the row goes; BType, CType and PType are
            // stored without being used here.
            data.StageType = int.Parse(templist[i].SelectSingleNode("StageType").InnerText);
            data.MType = int.Parse(templist[i].SelectSingleNode("MType").InnerText);
            data.BType = int.Parse(templist[i].SelectSingleNode("BType").InnerText);
            data.CType = int.Parse(templist[i].SelectSingleNode("CType").InnerText);
            data.PType = int.Parse(templist[i].SelectSingleNode("PType").InnerText);
            data.BaseAtk = new BigInteger(templist[i].SelectSingleNode("BaseAtk").InnerText);
            data.BaseDef = new BigInteger(templist[i].SelectSingleNode("BaseDef").InnerText);
            data.BaseHp = new BigInteger(templist[i].SelectSingleNode("BaseHp").InnerText);
            data.CrtRate = int.Parse(templist[i].SelectSingleNode("CrtRate").InnerText);
            // Floats are parsed with InvariantCulture so a '.' decimal separator works whatever
            // the device locale. CrtPow and DamDec are divided by 100 here, so rows from this path
            // need no further scaling.
            data.CrtPow = float.Parse(templist[i].SelectSingleNode("CrtPow").InnerText, System.Globalization.CultureInfo.InvariantCulture)*0.01f;
            data.AvoidRate = int.Parse(templist[i].SelectSingleNode("AvoidRate").InnerText);
            data.DamDec = float.Parse(templist[i].SelectSingleNode("DamDec").InnerText, System.Globalization.CultureInfo.InvariantCulture)*0.01f;
            data.AtkTime = float.Parse(templist[i].SelectSingleNode("AtkTime").InnerText, System.Globalization.CultureInfo.InvariantCulture);
            data.AtkRangeMin = float.Parse(templist[i].SelectSingleNode("AtkRangeMin").InnerText, System.Globalization.CultureInfo.InvariantCulture);
            data.AtkRangeMax = float.Parse(templist[i].SelectSingleNode("AtkRangeMax").InnerText, System.Globalization.CultureInfo.InvariantCulture);
            data.MoveSpd = float.Parse(templist[i].SelectSingleNode("MoveSpd").InnerText, System.Globalization.CultureInfo.InvariantCulture);
            data.AtkCnt = int.Parse(templist[i].SelectSingleNode("AtkCnt").InnerText);
            data.PassiveSkill = int.Parse(templist[i].SelectSingleNode("PassiveSkill").InnerText);
            data.ActiveSkill = int.Parse(templist[i].SelectSingleNode("ActiveSkill").InnerText);

            // The same growth and grouping rules as LoadBaseEnemyData apply: missing groups up to
            // StageType are created empty, the last BOSS row per stage wins, and rows with an
            // unknown MType are dropped.
            while ( sEnemyList.Count < data.StageType+1 )
            {
                sEnemyList.Add(new Global.sEnemyGroup());
                sEnemyList[sEnemyList.Count-1].Normals = new List<sEnemyData>();
                sEnemyList[sEnemyList.Count-1].Middles = new List<sEnemyData>();
            }

            switch( data.MType )
            {
            case (int)Global.eEnemyType.NORMAL:
                sEnemyList[data.StageType].Normals.Add(data);
                break;
            case (int)Global.eEnemyType.MIDDLE:
                sEnemyList[data.StageType].Middles.Add(data);
                break;
            case (int)Global.eEnemyType.BOSS:
                sEnemyList[data.StageType].Boss = data;
                break;
            default:
                break;
            }
        }
    }

    /// <summary>
    /// Keeps the caller's array itself as dgEnemyList rather than a copy. The in-place percentage
    /// scaling below therefore also changes the caller's data, and later writes by the caller show
    /// up in dgEnemyList.
    /// </summary>
    public void LoadBaseDgEnemyData( sEnemyData[] dgEnemyDatas )
    {
        if ( dgEnemyList != null )
            dgEnemyList = null;

        dgEnemyList = dgEnemyDatas;

        for ( int i=0; i<dgEnemyList.Length; i++ )
        {
            dgEnemyList[i].CrtPow = dgEnemyList[i].CrtPow * 0.01f;
            dgEnemyList[i].DamDec = dgEnemyList[i].DamDec * 0.01f;
        }
    }

    /// <summary>
    /// Groups dungeon rows into one list per Type, keeping input order within each type. Example:
    /// types 0, 2, 2 give three lists, the middle one empty, with the two type-2 rows at positions
    /// 0 and 1 of list 2.
    /// </summary>
    public void LoadBaseDungeonData( SelroLin.sDungeonData[] dungeonDatas )
    {
        if ( dungeonDataWList == null )
            dungeonDataWList = new List<List<SelroLin.sDungeonData>>();

        dungeonDataWList.Clear();

        for ( int i=0; i<dungeonDatas.Length; i++ )
        {
            while ( dungeonDataWList.Count <= dungeonDatas[i].Type )
            {
                dungeonDataWList.Add(new List<SelroLin.sDungeonData>());
            }

            dungeonDataWList[dungeonDatas[i].Type].Add(dungeonDatas[i]);
        }
    }

    /// <summary>
    /// Replaces dgClearList with the database's clear records and finds the highest DgDiff among
    /// them. Because the maximum starts from 0, an empty table or only negative difficulties give
    /// 0.
    /// </summary>
    public void LoadDgClearData()
    {
        iHighestDgDiff = 0;

        dgClearList = connectDBMgr.GetDgClearData().ToArray();

        for ( int i=0; i<dgClearList.Length; i++ )
        {
            if ( dgClearList[i].DgDiff > iHighestDgDiff )
            {
                iHighestDgDiff = dgClearList[i].DgDiff;
            }
        }
    }

    /// <summary>
    /// Sets bLoadDgClear, then overwrites each stored clear record with the entry at the same
    /// position of dcdata and writes it back through UpdateDgClearData. Records are paired by
    /// position, not by Type, so dcdata must follow the database's order and be at least as long,
    /// or the index throws; extra dcdata entries are ignored.
    /// </summary>
    public void LoadDgClearData( SelroLin.jDgClearData[] dcdata )
    {
        bLoadDgClear = true;

        iHighestDgDiff = 0;

        dgClearList = connectDBMgr.GetDgClearData().ToArray();

        for ( int i=0; i<dgClearList.Length; i++ )
        {
            dgClearList[i].DgDiff = dcdata[i].DgDiff;
            dgClearList[i].UpdatedAt = dcdata[i].UpdatedTime;
            connectDBMgr.UpdateDgClearData(dgClearList[i].Type, dgClearList[i].DgDiff, dgClearList[i].UpdatedAt, true);

            // The maximum is taken over the supplied values, after the overwrite.
            if ( dgClearList[i].DgDiff > iHighestDgDiff )
                iHighestDgDiff = dgClearList[i].DgDiff;
        }
    }

    /// <summary>
    /// Reads DgEnemyData into an array sized to the DATA count, so each entry's index is its
    /// position in the XML. StageType, MType and CType are fixed at 0 instead of being read, and
    /// CrtPow and DamDec are scaled to fractions while parsing.
    /// </summary>
    public void LoadXmlDgEnemyData()
    {
        if ( dgEnemyList != null )
        {
            dgEnemyList = null;
        }

        TextAsset asset = Resources.Load<TextAsset>("Xml/DgEnemyData");
        XmlDocument doc = new XmlDocument();

        doc.LoadXml(asset.text);

        XmlNodeList templist = doc.SelectNodes("ROOT/DATA");

        dgEnemyList = new sEnemyData[templist.Count];

        for ( int i=0; i<templist.Count; i++ )
        {
            sEnemyData data = new sEnemyData();
            
            data.Path = templist[i].SelectSingleNode("Path").InnerText;
            data.StageType = 0;
            data.MType = 0;
            data.BType = int.Parse(templist[i].SelectSingleNode("BType").InnerText);
            data.CType = 0;
            data.PType = int.Parse(templist[i].SelectSingleNode("PType").InnerText);
            data.BaseAtk = new BigInteger(templist[i].SelectSingleNode("BaseAtk").InnerText);
            data.BaseDef = new BigInteger(templist[i].SelectSingleNode("BaseDef").InnerText);
            data.BaseHp = new BigInteger(templist[i].SelectSingleNode("BaseHp").InnerText);
            data.CrtRate = int.Parse(templist[i].SelectSingleNode("CrtRate").InnerText);
            data.CrtPow = float.Parse(templist[i].SelectSingleNode("CrtPow").InnerText, System.Globalization.CultureInfo.InvariantCulture)*0.01f;
            data.AvoidRate = int.Parse(templist[i].SelectSingleNode("AvoidRate").InnerText);
            data.DamDec = float.Parse(templist[i].SelectSingleNode("DamDec").InnerText, System.Globalization.CultureInfo.InvariantCulture)*0.01f;
            data.AtkTime = float.Parse(templist[i].SelectSingleNode("AtkTime").InnerText, System.Globalization.CultureInfo.InvariantCulture);
            data.AtkRangeMin = float.Parse(templist[i].SelectSingleNode("AtkRangeMin").InnerText, System.Globalization.CultureInfo.InvariantCulture);
            data.AtkRangeMax = float.Parse(templist[i].SelectSingleNode("AtkRangeMax").InnerText, System.Globalization.CultureInfo.InvariantCulture);
            data.MoveSpd = float.Parse(templist[i].SelectSingleNode("MoveSpd").InnerText, System.Globalization.CultureInfo.InvariantCulture);
            data.AtkCnt = int.Parse(templist[i].SelectSingleNode("AtkCnt").InnerText);
            data.PassiveSkill = int.Parse(templist[i].SelectSingleNode("PassiveSkill").InnerText);
            data.ActiveSkill = int.Parse(templist[i].SelectSingleNode("ActiveSkill").InnerText);

            dgEnemyList[i] = data;
        }
    }

    /// <summary>
    /// Builds dungeonDataWList from the DungeonData asset with the same per-Type grouping as
    /// LoadBaseDungeonData, but into a new list.
    /// </summary>
    public void LoadXmlDungeonData()
    {
        if ( dungeonDataWList != null )
        {
            dungeonDataWList.Clear();
            dungeonDataWList = null;
        }

        dungeonDataWList = new List<List<SelroLin.sDungeonData>>();

        TextAsset asset = Resources.Load<TextAsset>("Xml/DungeonData");
        XmlDocument doc = new XmlDocument();
        
        doc.LoadXml(asset.text);

        XmlNodeList templist = doc.SelectNodes("ROOT/DATA");

        for ( int i=0; i<templist.Count; i++ )
        {
            SelroLin.sDungeonData data = new SelroLin.sDungeonData();
            data.Type = int.Parse(templist[i].SelectSingleNode("Type").InnerText);
            data.DgDiff = int.Parse(templist[i].SelectSingleNode("DgDiff").InnerText);
            data.SubType = int.Parse(templist[i].SelectSingleNode("SubType").InnerText);
            // Each dungeon row has exactly three enemy index and count pairs, read from
            // EnemyIndex1 to EnemyIndex3 and EnemyCnt1 to EnemyCnt3.
            data.arEnemyIndex = new int[3];
            data.arEnemyCnt = new int[3];
            data.arEnemyIndex[0] = int.Parse(templist[i].SelectSingleNode("EnemyIndex1").InnerText);
            data.arEnemyCnt[0] = int.Parse(templist[i].SelectSingleNode("EnemyCnt1").InnerText);
            data.arEnemyIndex[1] = int.Parse(templist[i].SelectSingleNode("EnemyIndex2").InnerText);
            data.arEnemyCnt[1] = int.Parse(templist[i].SelectSingleNode("EnemyCnt2").InnerText);
            data.arEnemyIndex[2] = int.Parse(templist[i].SelectSingleNode("EnemyIndex3").InnerText);
            data.arEnemyCnt[2] = int.Parse(templist[i].SelectSingleNode("EnemyCnt3").InnerText);

            while ( dungeonDataWList.Count <= data.Type )
            {
                dungeonDataWList.Add(new List<SelroLin.sDungeonData>());
            }

            dungeonDataWList[data.Type].Add(data);
        }
    }

    /// <summary>
    /// A null array is ignored and the previous evDgEnemyList is kept. Otherwise the caller's array
    /// becomes the list and its CrtPow and DamDec are divided by 100 in place, as in
    /// LoadBaseDgEnemyData.
    /// </summary>
    public void LoadBaseEvDgEnemyData( sEnemyData[] evDgEnemyDatas )
    {
        if ( evDgEnemyDatas == null )
            return;

        if ( evDgEnemyList != null )
        {
            evDgEnemyList = null;
        }

        evDgEnemyList = evDgEnemyDatas;

        for ( int i=0; i<evDgEnemyList.Length; i++ )
        {
            evDgEnemyList[i].CrtPow = evDgEnemyList[i].CrtPow * 0.01f;
            evDgEnemyList[i].DamDec = evDgEnemyList[i].DamDec * 0.01f;
        }
    }

    /// <summary>
    /// With no event data, eventDungeon becomes a new placeholder whose ID is -1; with data whose
    /// ID is negative, that object is stored as is. Both cases set the stage and reward lists to
    /// null and return, so a negative eventDungeon.ID always comes with null stage and reward
    /// lists.
    /// </summary>
    public void LoadEvDgData( jEvDgData evDgData, jEvDgStageData[] stageDatas, jEvDgRewData[] rewDatas )
    {
        if ( evDgData == null )
        {
            eventDungeon = new jEvDgData();
            eventDungeon.ID = -1;
            evDgStageList = null;
            evDgRewList = null;
            return;
        }

        if ( evDgData.ID < 0 )
        {
            eventDungeon = evDgData;
            evDgStageList = null;
            evDgRewList = null;
            return;
        }
    }
}
