/*
 * Builds the in-memory booty, booty-set and gear tables and feeds booty bonuses into the game's
 * stat managers. Each table comes either from an array passed in or from an XML text asset under
 * Resources, and derived fields are filled in at load time: base prices, set base effects, gear
 * values scaled by 0.01, and effect handles reset to -1. LoadBootyData then merges saved levels
 * from the local database, and optionally from server rows, into bootyDataList in table order. For
 * each booty it computes current effects and price, files its index as owned or as unowned by
 * star, updates set completion through CheckSetItem, and pushes each effect through SetEfcBooty.
 * Both tables must be loaded before the merge, and the -1 handles must be set before the first
 * SetEfcBooty or SetEfcBootySet call, because a negative handle is what triggers registration
 * instead of an update.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

using SimpleSQL;

using System.Xml;
using System.IO;

using SelroLin;

public partial class DataMgr : MonoBehaviour
{
    /// <summary>
    /// Adopts the given array as bootySetList by reference, so the derived fields written below
    /// land in the caller's array too. Each set has exactly four slots, and the arrays inside every
    /// element must hold at least four entries.
    /// </summary>
    public void LoadBaseBootySetData(sBootySetData[] bootySetDatas)
    {
        if(bootySetList != null)
        {
            bootySetList = null;
        }

        bootySetList = bootySetDatas;
        for(int i = 0; i < bootySetList.Length; ++i)
        {
            for(int j = 0; j < 4; ++j)
            {
                // The base effect depends only on the slot's effect type, BaseStar and Proper.
                // CheckSetItem later applies it in full, or applies 0 while the set is incomplete.
                bootySetList[i].arBaseEfc[j] = CalcBootySetBaseEfc(bootySetList[i].arEfcType[j], bootySetList[i].BaseStar, bootySetList[i].Proper);
                
                // -1 means no stat-manager handle is registered yet. SetEfcBootySet tests for a
                // negative value to choose between inserting and altering.
                bootySetList[i].arEfcBootySetIndex[j] = -1;
                // A slot whose item ID is 0 or less counts as already owned, so a set with fewer
                // than four real items can still complete. For example, SetItem4 = 0 makes
                // arHaveItem[3] true from the start.
                bootySetList[i].arHaveItem[j] = (bootySetList[i].arSetItem[j] <= 0);
            }
        }
    }

    /// <summary>
    /// Adopts the given array as bootyDataList by reference. BasePrice is derived from BaseStar
    /// alone, and each booty has three effect slots whose handles are reset here.
    /// </summary>
    public void LoadBaseBootyData(sBootyData[] bootyDatas)
    {
        if(bootyDataList != null)
        {
            bootyDataList = null;
        }

        bootyDataList = bootyDatas;
        for(int i = 0; i < bootyDataList.Length; ++i)
        {
            bootyDataList[i].BasePrice = CalcBootyBuyPrice(bootyDataList[i].BaseStar);

            for(int j = 0; j < 3; ++j)
            {
                // Resets the handle so the first SetEfcBooty call for this slot registers the
                // effect instead of altering it.
                bootyDataList[i].arEfcBootyIndex[j] = -1;
            }
        }
    }

    /// <summary>
    /// Builds bootySetList from the BootySetData XML asset, one element per ROOT/DATA node, keeping
    /// document order. CheckSetItem's fast lookup depends on that order.
    /// </summary>
    public void LoadXmlBootySetData()
    {
        if(bootySetList != null)
        {
            bootySetList = null;
        }

        // Resources.Load returns null when the asset is missing, and reading .text on that null
        // throws before any row is built.
        TextAsset textasset = Resources.Load<TextAsset>("Xml/BootySetData");

        XmlDocument xmldoc = new XmlDocument();
        xmldoc.LoadXml(textasset.text);
        XmlNodeList xmlRoot = xmldoc.SelectNodes("ROOT/DATA");

        // The array is sized to the row count before parsing. If parsing fails partway, the
        // remaining entries stay unset.
        bootySetList = new sBootySetData[xmlRoot.Count];

        for(int i = 0; i < xmlRoot.Count; ++i)
        {
            sBootySetData bootySetData = new sBootySetData();
            // A missing child element makes SelectSingleNode return null, which throws on
            // InnerText. Non-numeric text makes int.Parse throw a FormatException.
            bootySetData.ID                 = int.Parse(xmlRoot[i].SelectSingleNode("ID").InnerText);
            bootySetData.Name               = xmlRoot[i].SelectSingleNode("Name").InnerText;
            bootySetData.BaseStar           = int.Parse(xmlRoot[i].SelectSingleNode("BaseStar").InnerText);
            bootySetData.Proper             = int.Parse(xmlRoot[i].SelectSingleNode("Proper").InnerText);
            // SetItem1..4 are booty IDs. CheckSetItem compares them with each booty's ID to mark
            // which pieces are owned.
            bootySetData.arSetItem[0]       = int.Parse(xmlRoot[i].SelectSingleNode("SetItem1").InnerText);
            bootySetData.arSetItem[1]       = int.Parse(xmlRoot[i].SelectSingleNode("SetItem2").InnerText);
            bootySetData.arSetItem[2]       = int.Parse(xmlRoot[i].SelectSingleNode("SetItem3").InnerText);
            bootySetData.arSetItem[3]       = int.Parse(xmlRoot[i].SelectSingleNode("SetItem4").InnerText);
            bootySetData.arEfcType[0]       = int.Parse(xmlRoot[i].SelectSingleNode("EfcType1").InnerText);
            bootySetData.arEfcType[1]       = int.Parse(xmlRoot[i].SelectSingleNode("EfcType2").InnerText);
            bootySetData.arEfcType[2]       = int.Parse(xmlRoot[i].SelectSingleNode("EfcType3").InnerText);
            bootySetData.arEfcType[3]       = int.Parse(xmlRoot[i].SelectSingleNode("EfcType4").InnerText);

            // Derives the same fields as LoadBaseBootySetData, so sets loaded either way start in
            // the same state.
            for(int j = 0; j < 4; ++j)
            {
                bootySetData.arBaseEfc[j] = CalcBootySetBaseEfc(bootySetData.arEfcType[j], bootySetData.BaseStar, bootySetData.Proper);

                bootySetData.arEfcBootySetIndex[j] = -1;
                bootySetData.arHaveItem[j] = (bootySetData.arSetItem[j] <= 0);
            }

            bootySetList[i] = bootySetData;
        }
    }

    /// <summary>
    /// Builds bootyDataList from the BootyData XML asset, one element per ROOT/DATA node in
    /// document order. The merge in LoadBootyData relies on this order matching the ID order of the
    /// database rows.
    /// </summary>
    public void LoadXmlBootyData()
    {
        if(bootyDataList != null)
        {
            bootyDataList = null;
        }

        TextAsset textasset = Resources.Load<TextAsset>("Xml/BootyData");

        XmlDocument xmldoc = new XmlDocument();
        xmldoc.LoadXml(textasset.text);
        XmlNodeList xmlRoot = xmldoc.SelectNodes("ROOT/DATA");

        bootyDataList = new sBootyData[xmlRoot.Count];

        for(int i = 0; i < xmlRoot.Count; ++i)
        {
            sBootyData bootyData = new sBootyData();
            bootyData.ID        = int.Parse(xmlRoot[i].SelectSingleNode("ID").InnerText);
            bootyData.Path      = xmlRoot[i].SelectSingleNode("Path").InnerText;
            bootyData.Name      = xmlRoot[i].SelectSingleNode("Name").InnerText;
            // SetType holds the ID of the set this booty belongs to. A negative value means no
            // set, and CheckSetItem returns early for it.
            bootyData.SetType   = int.Parse(xmlRoot[i].SelectSingleNode("SetType").InnerText);
            bootyData.BaseStar  = int.Parse(xmlRoot[i].SelectSingleNode("BaseStar").InnerText);
            bootyData.MaxLevel  = int.Parse(xmlRoot[i].SelectSingleNode("MaxLevel").InnerText);
            bootyData.Proper    = int.Parse(xmlRoot[i].SelectSingleNode("Proper").InnerText);
            bootyData.arEfcType[0] = int.Parse(xmlRoot[i].SelectSingleNode("EfcType1").InnerText);
            bootyData.arEfcType[1] = int.Parse(xmlRoot[i].SelectSingleNode("EfcType2").InnerText);
            bootyData.arEfcType[2] = int.Parse(xmlRoot[i].SelectSingleNode("EfcType3").InnerText);
            // BasePrice is not read from the XML. It is computed from BaseStar, and CalcBootyPrice
            // later uses it to derive CurPrice.
            bootyData.BasePrice = CalcBootyBuyPrice(bootyData.BaseStar);


            // Only three effect slots exist per booty, against four per set.
            for(int j = 0; j < 3; ++j)
            {
                bootyData.arEfcBootyIndex[j] = -1;
            }

            bootyDataList[i] = bootyData;
        }
    }

    /// <summary>
    /// Local path: replaces bootyBuyDataList with whatever the local database currently holds.
    /// </summary>
    public void LoadBootyBuyData()
    {
        Debug.Log("LoadBootyBuyData - LOCAL");

        bootyBuyDataList = connectDBMgr.GetBootyBuyData().ToArray();
    }

    /// <summary>
    /// Server path: writes the server rows into the local database first, then re-reads, so the
    /// array reflects the merged database contents rather than only the rows passed in.
    /// </summary>
    public void LoadBootyBuyData(SelroLin.jBootyBuyData[] datas)
    {
        Debug.Log("LoadBootyBuyData - SERVER");

        connectDBMgr.UpsertBootyBuyData(datas, true);
        bootyBuyDataList = connectDBMgr.GetBootyBuyData().ToArray();
    }


    /// <summary>
    /// Local-only merge of saved levels. It loads the static tables on demand, rebuilds the owned
    /// and unowned index lists, and applies every booty's effects and set state. Call it again
    /// after levels change to re-push all effect values.
    /// </summary>
    public void LoadBootyData()
    {
        if(bootySetList == null)
            LoadXmlBootySetData();

        if(bootyDataList == null)
            LoadXmlBootyData();

        // Discards the previous per-star lists so repeated loads don't leave duplicate indices
        // behind.
        if(newBootyIndexWList != null)
        {
            for(int i = 0; i < newBootyIndexWList.Count; ++i)
            {
                if(newBootyIndexWList[i] != null)
                {
                    newBootyIndexWList[i].Clear();
                    newBootyIndexWList[i] = null;
                }
            }
            newBootyIndexWList.Clear();
            newBootyIndexWList = null;
        }
        newBootyIndexWList = new List<List<int>>();

        if(iHaveBootyList != null)
        {
            iHaveBootyList.Clear();
            iHaveBootyList = null;
        }
        iHaveBootyList = new List<int>();


        // Walks the table and the database rows together with two cursors, so both must be in the
        // same ID order and the database rows must be a subsequence of the table. Example: table
        // IDs 1,2,3 and database IDs 1,3 give: ID 1 matches DB[0]; ID 2 does not match DB[1] (ID
        // 3), so it is queued as new; ID 3 matches DB[1].
        List<BootyData> bootyDbList = connectDBMgr.GetBootyData();
        List<BootyData> newBootyDbList = new List<BootyData>();

        // iDbIndex is the last database row consumed, so the candidate row is always iDbIndex + 1.
        int iDbIndex = -1;
        for(int i = 0; i < bootyDataList.Length; ++i)
        {
            // The bound check comes first so the next row is read only when it exists. Once the
            // rows run out, every remaining booty is treated as new.
            if(iDbIndex < bootyDbList.Count - 1 && bootyDbList[iDbIndex + 1].ID == bootyDataList[i].ID)
            {
                iDbIndex++;
                bootyDataList[i].Level = bootyDbList[iDbIndex].Level;
            }
            else
            {
                // A booty with no database row starts at level 0 and is queued, so after the batch
                // insert the database has a row for every table entry seen.
                bootyDataList[i].Level = 0;

                BootyData data = new BootyData();
                data.ID = bootyDataList[i].ID;
                data.Level = bootyDataList[i].Level;
                newBootyDbList.Add(data);
            }

            for(int j = 0; j < 3; ++j)
            {
                // Current effects depend on level as well as type, star and Proper. They are
                // recomputed on every load rather than stored.
                bootyDataList[i].arCurEfc[j] = CalcBootyCurEfc(bootyDataList[i].arEfcType[j], bootyDataList[i].BaseStar, bootyDataList[i].Proper, bootyDataList[i].Level);
            }

            bootyDataList[i].CurPrice = CalcBootyPrice(bootyDataList[i].BaseStar, bootyDataList[i].Level, bootyDataList[i].BasePrice);


            // Grows the outer list until index BaseStar - 1 exists. For example, BaseStar 3 with
            // Count 1 appends two empty lists. A BaseStar of 0 or less would make star -1, and the
            // Add below would throw for an unowned booty.
            while(newBootyIndexWList.Count < bootyDataList[i].BaseStar)
            {
                List<int> newList = new List<int>();
                newBootyIndexWList.Add(newList);
            }


            // Both lists store positions in bootyDataList, not booty IDs. Owned means level above
            // 0; anything else goes to the unowned list for its star.
            int star = bootyDataList[i].BaseStar - 1;
            if(bootyDataList[i].Level > 0)
                iHaveBootyList.Add(i);
            else
                newBootyIndexWList[star].Add(i);

            
            // Needs bootySetList, which is guaranteed loaded above. Each call recomputes the whole
            // set's completion, so the set's final state is settled by the last of its members
            // processed.
            CheckSetItem(bootyDataList[i].ID, bootyDataList[i].Level, bootyDataList[i].SetType);

            for(int j = 0; j < 3; ++j)
            {
                // Registers or updates each of the three effect values with the stat manager
                // chosen by its type.
                SetEfcBooty(i, j, bootyDataList[i].arCurEfc[j]);
            }
        }

        // Only booties without a database row are inserted; levels read from existing rows are not
        // written back.
        if(newBootyDbList.Count > 0)
            connectDBMgr.InsertBootyData(newBootyDbList);

        // Read after the insert so the count includes the rows just added.
        iBootyCount = connectDBMgr.GetBootyHaveCount();
    }

    /// <summary>
    /// Server-aware merge. A third cursor walks bdata, whose rows must also be in table ID order. A
    /// server row supplies the level when its ID matches; otherwise the database row does;
    /// otherwise the level is 0. Example: table 1,2,3, DB [1 lvl2], bdata [2 lvl5] gives ID 1 level
    /// 2, ID 2 level 5 (queued as new since no DB row), ID 3 level 0 (queued).
    /// </summary>
    public void LoadBootyData(SelroLin.jBootyData[] bdata)
    {
        // Flags that booty data has come through the server path.
        bLoadBooty = true;

        if(bootySetList == null)
            LoadXmlBootySetData();

        if(bootyDataList == null)
            LoadXmlBootyData();

        if(newBootyIndexWList != null)
        {
            for(int i = 0; i < newBootyIndexWList.Count; ++i)
            {
                if(newBootyIndexWList[i] != null)
                {
                    newBootyIndexWList[i].Clear();
                    newBootyIndexWList[i] = null;
                }
            }
            newBootyIndexWList.Clear();
            newBootyIndexWList = null;
        }
        newBootyIndexWList = new List<List<int>>();

        if(iHaveBootyList != null)
        {
            iHaveBootyList.Clear();
            iHaveBootyList = null;
        }
        iHaveBootyList = new List<int>();


        List<BootyData> bootyDbList = connectDBMgr.GetBootyData();
        List<BootyData> newBootyDbList = new List<BootyData>();

        int iDbIndex = -1;
        int newBdataIndex = -1;
        for(int i = 0; i < bootyDataList.Length; ++i)
        {
            bool bNewDB = false;
            // The server row takes precedence, but the database cursor still advances on a
            // matching ID so it stays aligned for later booties.
            if(newBdataIndex < bdata.Length - 1 && bdata[newBdataIndex + 1].ID == bootyDataList[i].ID)
            {
                if(iDbIndex < bootyDbList.Count - 1 && bootyDbList[iDbIndex + 1].ID == bootyDataList[i].ID)
                {
                    iDbIndex++;
                }
                else
                {
                    // A server row with no local database row is queued for insert, carrying the
                    // server level.
                    bNewDB = true;
                }

                newBdataIndex++;
                bootyDataList[i].Level = bdata[newBdataIndex].Level;
            }
            else if(iDbIndex < bootyDbList.Count - 1 && bootyDbList[iDbIndex + 1].ID == bootyDataList[i].ID)
            {
                iDbIndex++;
                bootyDataList[i].Level = bootyDbList[iDbIndex].Level;
            }
            else
            {
                // Neither source has this ID, so it starts unowned and is queued like in the local
                // path.
                bNewDB = true;
                bootyDataList[i].Level = 0;
            }

            // Only new rows are inserted. For IDs already in the database, the server level is
            // applied here in memory only.
            if(bNewDB)
            {
                BootyData data = new BootyData();
                data.ID = bootyDataList[i].ID;
                data.Level = bootyDataList[i].Level;
                newBootyDbList.Add(data);
            }

            for(int j = 0; j < 3; ++j)
            {
                bootyDataList[i].arCurEfc[j] = CalcBootyCurEfc(bootyDataList[i].arEfcType[j], bootyDataList[i].BaseStar, bootyDataList[i].Proper, bootyDataList[i].Level);
            }

            bootyDataList[i].CurPrice = CalcBootyPrice(bootyDataList[i].BaseStar, bootyDataList[i].Level, bootyDataList[i].BasePrice);


            while(newBootyIndexWList.Count < bootyDataList[i].BaseStar)
            {
                List<int> newList = new List<int>();
                newBootyIndexWList.Add(newList);
            }


            // Same owned/unowned split as the local path, using the merged level.
            int star = bootyDataList[i].BaseStar - 1;
            if(bootyDataList[i].Level > 0)
                iHaveBootyList.Add(i);
            else
                newBootyIndexWList[star].Add(i);
            
            // Set completion and effect pushes run per booty exactly as in the local path.
            CheckSetItem(bootyDataList[i].ID, bootyDataList[i].Level, bootyDataList[i].SetType);
            for(int j = 0; j < 3; ++j)
            {
                SetEfcBooty(i, j, bootyDataList[i].arCurEfc[j]);
            }
        }


        if(newBootyDbList.Count > 0)
            connectDBMgr.InsertBootyData(newBootyDbList);


        iBootyCount = connectDBMgr.GetBootyHaveCount();
    }

    /// <summary>
    /// Records whether this booty is owned within its set, then re-pushes all four set effects: the
    /// full base value when every slot is owned, otherwise 0. A zero push keeps the registered
    /// handle and only changes its value, so a set that loses completion drops its bonus without
    /// being unregistered.
    /// </summary>
    public void CheckSetItem(int ibootyid, int ibootylevel, int ibootysettype)
    {
        if(ibootysettype < 0)
            return;

        int setindex = ibootysettype;
        // Fast path that assumes a set's ID equals its array index. For example, set ID 5 stored
        // at index 5 is hit directly. If IDs start at 1, index 5 holds ID 6, so the ID check fails
        // and the linear search below runs.
        if(setindex < bootySetList.Length && bootySetList[setindex].ID == ibootysettype)
        {
            bool bSetFull = true;
            for(int i = 0; i < 4; ++i)
            {
                // Only the slot holding this booty's ID changes. Slots with ID 0 or less keep the
                // true set at load.
                if(bootySetList[setindex].arSetItem[i] == ibootyid)
                    bootySetList[setindex].arHaveItem[i] = (ibootylevel > 0);

                // Every slot is checked, including ones not touched in this call, so completion
                // reflects all ownership recorded so far.
                if(!bootySetList[setindex].arHaveItem[i])
                    bSetFull = false;
            }

            for(int i = 0; i < 4; ++i)
            {
                // Pushing even while incomplete makes the first call register a handle with value
                // 0, which later calls then alter.
                SetEfcBootySet(setindex, i, (bSetFull == true ? bootySetList[setindex].arBaseEfc[i] : 0.0f));
            }
        }
        else
        {
            // Fallback linear search by ID. The loop stops at the first set with that ID, and a
            // set type with no matching set does nothing.
            for(int j = 0; j < bootySetList.Length; ++j)
            {
                if(bootySetList[j].ID == ibootysettype)
                {
                    bool bSetFull = true;
                    for(int i = 0; i < 4; ++i)
                    {
                        if(bootySetList[j].arSetItem[i] == ibootyid)
                            bootySetList[j].arHaveItem[i] = (ibootylevel > 0);

                        if(!bootySetList[j].arHaveItem[i])
                            bSetFull = false;
                    }

                    for(int i = 0; i < 4; ++i)
                    {
                        SetEfcBootySet(j, i, (bSetFull == true ? bootySetList[j].arBaseEfc[i] : 0.0f));
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Applies one booty effect slot to a stat manager. The first call for a slot inserts the value
    /// and stores the returned handle; later calls alter the value behind that handle. Out-of-range
    /// indices are ignored silently.
    /// </summary>
    public void SetEfcBooty(int ibootyindex, int isubindex, float fbootyvalue)
    {
        if(ibootyindex < 0 || ibootyindex >= bootyDataList.Length || isubindex < 0 || isubindex >= 3)
            return;

        int efctype = bootyDataList[ibootyindex].arEfcType[isubindex];
        // A negative handle means this slot has never registered. Types without a case leave the
        // handle at -1, so every later call for that slot also does nothing.
        if(bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] < 0)
        {
            switch(efctype)
            {
                case 13:
                    // Each manager issues its own handles. The handle stored here is only
                    // meaningful to the same manager in the alter branch, so the insert and alter
                    // switches must list the same type-to-manager pairs.
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<QGoldMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 14:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<QTimeMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 15:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<QPriceMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 16:
                    // Types 16 and 23 both go to PrimeMgr, but 16 uses the Dg insert method and 23
                    // the plain one. The alter branch keeps the same split.
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<PrimeMgr>.Instance.InsertDgBootyAdd(fbootyvalue);
                    break;
                case 17:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<MHpMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 18:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<AGoldMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 19:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<ReinPointMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 20:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<AAtkMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 21:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<ADefMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 22:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<AHpMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 23:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<PrimeMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 24:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<ARateMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 25:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<CRateMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 26:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<CPowMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 27:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<AMovMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 28:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<ATimeMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 29:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<SRTimeMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 30:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<ArtfPointMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 31:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<CPriceMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 34:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<ReinStageMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 35:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<GTimeMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 36:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<SSpdMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 37:
                    bootyDataList[ibootyindex].arEfcBootyIndex[isubindex] = Singleton<OSkillMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                default:
                    break;
            }
        }
        else
        {
            // Relies on arEfcType being unchanged since the handle was issued, so the alter call
            // reaches the same manager that returned it.
            int efcbootyindex = bootyDataList[ibootyindex].arEfcBootyIndex[isubindex];
            switch(efctype)
            {
                case 13:
                    Singleton<QGoldMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 14:
                    Singleton<QTimeMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 15:
                    Singleton<QPriceMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 16:
                    // Dg variant pairs with InsertDgBootyAdd for type 16, mirroring the insert
                    // branch.
                    Singleton<PrimeMgr>.Instance.AlterDgBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 17:
                    Singleton<MHpMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 18:
                    Singleton<AGoldMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 19:
                    Singleton<ReinPointMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 20:
                    Singleton<AAtkMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 21:
                    Singleton<ADefMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 22:
                    Singleton<AHpMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 23:
                    Singleton<PrimeMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 24:
                    Singleton<ARateMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 25:
                    Singleton<CRateMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 26:
                    Singleton<CPowMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 27:
                    Singleton<AMovMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 28:
                    Singleton<ATimeMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 29:
                    Singleton<SRTimeMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 30:
                    Singleton<ArtfPointMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 31:
                    Singleton<CPriceMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 34:
                    Singleton<ReinStageMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 35:
                    Singleton<GTimeMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 36:
                    Singleton<SSpdMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 37:
                    Singleton<OSkillMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Set-effect counterpart of SetEfcBooty: four slots per set, handles kept in
    /// arEfcBootySetIndex, and the same type-to-manager mapping for both insert and alter.
    /// </summary>
    public void SetEfcBootySet(int isetindex, int isubindex, float fbootyvalue)
    {
        if(isetindex < 0 || isetindex >= bootySetList.Length || isubindex < 0 || isubindex >= 4)
            return;

        int efctype = bootySetList[isetindex].arEfcType[isubindex];
        // Starts negative from load, so the first push for each slot, often the 0 pushed while the
        // set is incomplete, registers the handle.
        if(bootySetList[isetindex].arEfcBootySetIndex[isubindex] < 0)
        {
            switch(efctype)
            {
                case 13:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<QGoldMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 14:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<QTimeMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 15:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<QPriceMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 16:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<PrimeMgr>.Instance.InsertDgBootyAdd(fbootyvalue);
                    break;
                case 17:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<MHpMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 18:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<AGoldMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 19:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<ReinPointMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 20:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<AAtkMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 21:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<ADefMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 22:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<AHpMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 23:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<PrimeMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 24:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<ARateMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 25:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<CRateMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 26:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<CPowMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 27:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<AMovMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 28:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<ATimeMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 29:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<SRTimeMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 30:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<ArtfPointMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 31:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<CPriceMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 34:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<ReinStageMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 35:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<GTimeMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 36:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<SSpdMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                case 37:
                    bootySetList[isetindex].arEfcBootySetIndex[isubindex] = Singleton<OSkillMgr>.Instance.InsertBootyAdd(fbootyvalue);
                    break;
                default:
                    break;
            }
        }
        else
        {
            // Later completion changes only alter the value behind the stored handle, for example
            // from 0 to the base effect when the last piece is owned.
            int efcbootyindex = bootySetList[isetindex].arEfcBootySetIndex[isubindex];
            switch(efctype)
            {
                case 13:
                    Singleton<QGoldMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 14:
                    Singleton<QTimeMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 15:
                    Singleton<QPriceMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 16:
                    Singleton<PrimeMgr>.Instance.AlterDgBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 17:
                    Singleton<MHpMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 18:
                    Singleton<AGoldMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 19:
                    Singleton<ReinPointMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 20:
                    Singleton<AAtkMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 21:
                    Singleton<ADefMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 22:
                    Singleton<AHpMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 23:
                    Singleton<PrimeMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 24:
                    Singleton<ARateMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 25:
                    Singleton<CRateMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 26:
                    Singleton<CPowMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 27:
                    Singleton<AMovMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 28:
                    Singleton<ATimeMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 29:
                    Singleton<SRTimeMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 30:
                    Singleton<ArtfPointMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 31:
                    Singleton<CPriceMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 34:
                    Singleton<ReinStageMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 35:
                    Singleton<GTimeMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 36:
                    Singleton<SSpdMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                case 37:
                    Singleton<OSkillMgr>.Instance.AlterBootyAdd(efcbootyindex, fbootyvalue);
                    break;
                default:
                    break;
            }
        }
    }


    /// <summary>
    /// Adopts the given gear array by reference and scales both effect values by 0.01 in place. For
    /// example, 25 becomes 0.25, matching the scaling applied in LoadXmlGearData.
    /// </summary>
    public void LoadBaseGearData(sGearData[] gearDatas)
    {
        if(gearDataList != null)
        {
            gearDataList = null;
        }

        gearDataList = gearDatas;
        for(int i = 0; i < gearDataList.Length; ++i)
        {
            gearDataList[i].EfcValue1 = gearDataList[i].EfcValue1 * 0.01f;
            gearDataList[i].EfcValue2 = gearDataList[i].EfcValue2 * 0.01f;
        }

        // The ID-to-index map is sized from the last row's ID plus one, so the last row must carry
        // the largest ID. A last ID of 120 gives 121 entries. An empty array makes the index -1
        // and throws.
        arIGearIDToIndex = new int[gearDataList[gearDataList.Length - 1].ID + 1];
        // Every entry starts at -1, meaning no gear mapped. This method fills no real positions.
        for(int i = arIGearIDToIndex.Length - 1; i >= 0; --i)
        {
            arIGearIDToIndex[i] = -1;
        }
    }

    /// <summary>
    /// Builds gearDataList from the GearData XML asset in document order. The same ordering rule as
    /// above applies to the last row's ID.
    /// </summary>
    public void LoadXmlGearData()
    {
        if(gearDataList != null)
        {
            gearDataList = null;
        }

        TextAsset textasset = Resources.Load<TextAsset>("Xml/GearData");

        XmlDocument xmldoc = new XmlDocument();
        xmldoc.LoadXml(textasset.text);
        XmlNodeList xmlRoot = xmldoc.SelectNodes("ROOT/DATA");

        gearDataList = new sGearData[xmlRoot.Count];

        for(int i = 0; i < xmlRoot.Count; ++i)
        {
            sGearData gearData = new sGearData();
            gearData.ID          = int.Parse(xmlRoot[i].SelectSingleNode("ID").InnerText);
            gearData.Name        = xmlRoot[i].SelectSingleNode("Name").InnerText;
            gearData.Path        = xmlRoot[i].SelectSingleNode("Path").InnerText;
            gearData.GType       = int.Parse(xmlRoot[i].SelectSingleNode("GType").InnerText);
            gearData.PType       = int.Parse(xmlRoot[i].SelectSingleNode("PType").InnerText);
            gearData.BaseStar    = int.Parse(xmlRoot[i].SelectSingleNode("BaseStar").InnerText);
            gearData.MaterialID  = int.Parse(xmlRoot[i].SelectSingleNode("MaterialID").InnerText);
            gearData.SortOrder   = int.Parse(xmlRoot[i].SelectSingleNode("SortOrder").InnerText);
            // Parses with the invariant culture so a value like "1.5" reads the same on devices
            // whose locale uses a comma decimal separator, then scales it by 0.01.
            gearData.EfcValue1   = float.Parse(xmlRoot[i].SelectSingleNode("EfcValue1").InnerText, System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
            gearData.EfcType2    = int.Parse(xmlRoot[i].SelectSingleNode("EfcType2").InnerText);
            gearData.EfcValue2   = float.Parse(xmlRoot[i].SelectSingleNode("EfcValue2").InnerText, System.Globalization.CultureInfo.InvariantCulture) * 0.01f;

            gearDataList[i] = gearData;
        }

        // Same ID-to-index sizing and -1 fill as LoadBaseGearData, so both load paths leave the
        // map in the same state.
        arIGearIDToIndex = new int[gearDataList[gearDataList.Length - 1].ID + 1];
        for(int i = arIGearIDToIndex.Length - 1; i >= 0; --i)
        {
            arIGearIDToIndex[i] = -1;
        }
    }
}
