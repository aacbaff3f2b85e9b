/*
 * Loads the static catalogs for gear, shop items, achievements, daily quests, goals and
 * attendance, either from XML under Resources or from arrays passed in. It then merges most of
 * those catalogs with per-player rows read through connectDBMgr. The overloads that take j* arrays
 * add a third source that wins over the DB. Each merge walks the catalog with cursors into the
 * other lists, copies state for matching IDs, gives unmatched IDs default values, and inserts
 * those defaults into the DB in one batch at the end. The merge methods load the XML catalog
 * themselves while its field is null, so a Base loader only has to run first when a different
 * catalog should be used. Shop loading also pushes purchase counts into bonus managers and
 * DGMaxJoin, achievement loading recomputes each target with CalcAchieveCond, and mail is either
 * copied in or generated at random.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using ScottGarland;

using SelroLin;

public partial class DataMgr : MonoBehaviour 
{
    #region 기어 관련

    /// <summary>
    /// Merges the gear catalog with the owned and equipped counts stored in the DB, then reorders
    /// the catalog for display and rebuilds the ID-to-position map.
    /// </summary>
    public void LoadGearData()
    {
        if (null == gearDataList)
        {
            LoadXmlGearData();
        }

        // An earlier call leaves the array in display order, so ID order is restored for the merge.
        Array.Sort(gearDataList, (a, b) => a.ID.CompareTo(b.ID));

        List<GearData> lgdata = connectDBMgr.GetGearData();
        List<GearData> linsertlist = new List<GearData>();
        // idbindex is the last DB row consumed, and a row is consumed only when the next one has
        // the current catalog ID. lgdata must therefore be in ascending ID order like the sorted
        // catalog. Example: catalog 1,2,3 and DB 1,3 give 1 matched (idbindex 0), 2 defaulted and
        // queued for insert, and 3 matched (idbindex 1).
        int idbindex = -1;

        for (int i = 0; i < gearDataList.Length; i++)
        {
            // The bounds test runs first so that lgdata[idbindex + 1] is never read past the end;
            // once every DB row is consumed, all remaining catalog entries fall to the default
            // branch.
            if (idbindex < lgdata.Count - 1
                && lgdata[idbindex + 1].ID == gearDataList[i].ID)
            {
                idbindex++;

                gearDataList[i].IHave = lgdata[idbindex].IHave;
                gearDataList[i].EquipCount = lgdata[idbindex].EquipCount;
            }
            else
            {   // db에 기어 데이타 없음
                // 기본 데이터 만들어서 담아 두기
                gearDataList[i].IHave = 0;
                gearDataList[i].EquipCount = 0;

                // Only IDs missing from the DB are queued, carrying the zero defaults just
                // written, so existing DB rows are never rewritten here.
                GearData gdata = new GearData();
                gdata.ID = gearDataList[i].ID;
                gdata.IHave = gearDataList[i].IHave;
                gdata.EquipCount = gearDataList[i].EquipCount;

                linsertlist.Add(gdata);
            }

            // HighestEquipLv can only rise: it becomes the largest BaseStar among owned gear, but
            // it starts from the current playData value, so losing gear never lowers it.
            if (gearDataList[i].IHave > 0
                && gearDataList[i].BaseStar > playData.HighestEquipLv)
            {
                playData.HighestEquipLv = gearDataList[i].BaseStar;
            }
        }

        List<sGearData> wList = new List<sGearData>();
        wList.AddRange(gearDataList);

        // List.Sort is not stable, so gear sharing a SortOrder value has no guaranteed relative
        // order after this.
        wList.Sort((a, b) => { return a.SortOrder.CompareTo(b.SortOrder); });
        gearDataList = wList.ToArray();
        // The map has to be rebuilt after the sort because every position just changed; each ID is
        // used directly as an index into arIGearIDToIndex and gets its display position.
        for (int i = 0; i < gearDataList.Length; i++)
        {
            arIGearIDToIndex[gearDataList[i].ID] = i;
        }

        // The missing rows go to the DB in one call after the loop instead of one insert per gear.
        if (0 < linsertlist.Count)
        {
            connectDBMgr.InsertGearData(linsertlist);
        }
    }

    /// <summary>
    /// Same merge as the parameterless overload, but with bdata as a third source that takes
    /// priority over the DB. bdata is read through its own cursor and so must also be in ascending
    /// ID order.
    /// </summary>
    public void LoadGearData(jGearData[] bdata)
    {
        // The flag is set at entry, before any lookup, so it records that this overload ran even
        // if a later step throws.
        bLoadGear = true;

        if (null == gearDataList)
        {
            LoadXmlGearData();
        }

        // An earlier call leaves the array in display order, so ID order is restored for the merge.
        Array.Sort(gearDataList, (a, b) => a.ID.CompareTo(b.ID));

        List<GearData> lgdata = connectDBMgr.GetGearData();
        List<GearData> linsertlist = new List<GearData>();
        int idbindex = -1;
        int bdataindex = -1;

        for (int i = 0; i < gearDataList.Length; i++)
        {
            bool bnewData = false;

            // Example: catalog 1,2,3, bdata [2] and DB [1]. Gear 1 takes its DB counts, gear 2
            // takes its bdata counts and is inserted into the DB with them, and gear 3 gets zero
            // counts and is also inserted.
            if (bdataindex < bdata.Length - 1
                && bdata[bdataindex + 1].ID == gearDataList[i].ID)
            {
                // When bdata supplies the values, the DB cursor still has to step past the
                // matching DB row, or that row would block every later DB match. If the DB has no
                // such row, bnewData seeds the DB with the bdata counts.
                if (idbindex < lgdata.Count - 1
                    && lgdata[idbindex + 1].ID == gearDataList[i].ID)
                {
                    idbindex++;   
                }
                else
                {
                    bnewData = true;                
                }

                bdataindex++;

                gearDataList[i].IHave = bdata[bdataindex].IHave;
                gearDataList[i].EquipCount = bdata[bdataindex].EquipCount;
            }
            else if (idbindex < lgdata.Count - 1
                && lgdata[idbindex + 1].ID == gearDataList[i].ID)
            {
                idbindex++;

                gearDataList[i].IHave = lgdata[idbindex].IHave;
                gearDataList[i].EquipCount = lgdata[idbindex].EquipCount;
            }
            else
            {   // db에 기어 데이타 없음
                // 기본 데이터 만들어서 담아 두기
                bnewData = true;

                gearDataList[i].IHave = 0;
                gearDataList[i].EquipCount = 0;
            }

            // The insert row is built after the counts are assigned, so it holds either the bdata
            // values or the zero defaults, depending on the branch taken.
            if (bnewData)
            {
                GearData gdata = new GearData();
                gdata.ID = gearDataList[i].ID;
                gdata.IHave = gearDataList[i].IHave;
                gdata.EquipCount = gearDataList[i].EquipCount;

                linsertlist.Add(gdata);
            }

            if (gearDataList[i].IHave > 0
                && gearDataList[i].BaseStar > playData.HighestEquipLv)
            {
                playData.HighestEquipLv = gearDataList[i].BaseStar;
            }
        }

        List<sGearData> wList = new List<sGearData>();
        wList.AddRange(gearDataList);

        wList.Sort((a, b) => { return a.SortOrder.CompareTo(b.SortOrder); });
        gearDataList = wList.ToArray();
        for (int i = 0; i < gearDataList.Length; i++)
        {
            arIGearIDToIndex[gearDataList[i].ID] = i;
        }

        if (0 < linsertlist.Count)
        {
            connectDBMgr.InsertGearData(linsertlist);
        }
    }

    #endregion

    #region 상점 관련

    /// <summary>
    /// Groups the given shop items into shopDataWList so that the outer index equals ShopType.
    /// Example: items of types 0,0,2 produce [[a,b],[],[c]]. The input does not need to be sorted,
    /// because lists are only ever appended up to the largest type seen.
    /// </summary>
    public void LoadBaseShopData(sShopData[] shopDatas)
    {
        if (null == shopDataWList)
            shopDataWList = new List<List<sShopData>>();

        // The outer list object is kept and only emptied, so any code already holding it sees the
        // new grouping.
        shopDataWList.Clear();

        int ilasttype = -1;
        // iShopCount is the total number of items across all shop types, not the number of types.
        iShopCount = shopDatas.Length;

        for (int i = 0; i < shopDatas.Length; ++i)
        {
            if (ilasttype != shopDatas[i].ShopType)
            {
                // Starting at ilasttype, which is -1 on the first item, is harmless because j >=
                // Count is false for -1. Each index up to the new type gets a list, so types with
                // no items still get an empty one. ShopType must be zero or more, or the indexing
                // below goes out of range.
                for (int j = ilasttype; j <= shopDatas[i].ShopType; ++j)
                {
                    if (j >= shopDataWList.Count)
                    {
                        shopDataWList.Add(new List<sShopData>());
                    }
                }

                ilasttype = shopDatas[i].ShopType;
            }

            shopDataWList[ilasttype].Add(shopDatas[i]);
        }
    }

    /// <summary>
    /// Rebuilds shopDataWList from the ShopData XML resource, with the same grouping by ShopType as
    /// LoadBaseShopData.
    /// </summary>
    public void LoadXmlShopData()
    {
        if (null != shopDataWList)
        {
            for (int i = 0; i < shopDataWList.Count; ++i)
            {
                // The old inner lists are emptied before they are dropped, so any other holder of
                // one of them sees it empty instead of holding stale items.
                if (null != shopDataWList[i])
                {
                    shopDataWList[i].Clear();
                    shopDataWList[i] = null;
                }
            }

            shopDataWList.Clear();
            shopDataWList = null;
        }

        shopDataWList = new List<List<sShopData>>();

        TextAsset textAsset = (TextAsset)Resources.Load("Xml/ShopData");
        XmlDocument xmlDoc = new XmlDocument();

        xmlDoc.LoadXml(textAsset.text);

        XmlNodeList dataNodeList = xmlDoc.SelectNodes("ROOT/DATA");
        int ilasttype = -1;

        iShopCount = dataNodeList.Count;

        for (int i = 0; i < dataNodeList.Count; i++)
        {
            sShopData data = new sShopData();

            // ID, IsVisible, Path, Name, ShopType, ItemType, SubType, SortOrder, BuyMulti,
            // ReBuyTime, BuyType, BuyPrice and ItemCount1 to ItemCount4 are required:
            // SelectSingleNode returns null for a missing element and reading InnerText then
            // throws. Desc and ItemSKU are optional and fall back to an empty string.
            data.ID = int.Parse(dataNodeList[i].SelectSingleNode("ID").InnerText);
            data.IsVisible = bool.Parse(dataNodeList[i].SelectSingleNode("IsVisible").InnerText);
            data.Path = dataNodeList[i].SelectSingleNode("Path").InnerText;
            data.Name = dataNodeList[i].SelectSingleNode("Name").InnerText;

            if (null != dataNodeList[i].SelectSingleNode("Desc"))
            {
                data.Desc = dataNodeList[i].SelectSingleNode("Desc").InnerText;
            }
            else
            {
                data.Desc = string.Empty;
            }

            data.ShopType = int.Parse(dataNodeList[i].SelectSingleNode("ShopType").InnerText);
            data.ItemType = int.Parse(dataNodeList[i].SelectSingleNode("ItemType").InnerText);
            data.SubType = int.Parse(dataNodeList[i].SelectSingleNode("SubType").InnerText);
            data.SortOrder = int.Parse(dataNodeList[i].SelectSingleNode("SortOrder").InnerText);

            if (null != dataNodeList[i].SelectSingleNode("ItemSKU"))
            {
                data.ItemSKU = dataNodeList[i].SelectSingleNode("ItemSKU").InnerText;
            }
            else
            {
                data.ItemSKU = string.Empty;
            }

            data.BuyMulti = int.Parse(dataNodeList[i].SelectSingleNode("BuyMulti").InnerText);
            data.ReBuyTime = int.Parse(dataNodeList[i].SelectSingleNode("ReBuyTime").InnerText);
            data.BuyType = int.Parse(dataNodeList[i].SelectSingleNode("BuyType").InnerText);
            // Only the price is parsed with the invariant culture, so a decimal point always means
            // '.'. A fixed 0.00001 is added to every price, so 0.99 is stored as about 0.99001.
            data.BuyPrice = float.Parse(dataNodeList[i].SelectSingleNode("BuyPrice").InnerText, System.Globalization.CultureInfo.InvariantCulture) + 0.00001f;
            data.ItemCount1 = long.Parse(dataNodeList[i].SelectSingleNode("ItemCount1").InnerText);
            data.ItemCount2 = long.Parse(dataNodeList[i].SelectSingleNode("ItemCount2").InnerText);
            data.ItemCount3 = long.Parse(dataNodeList[i].SelectSingleNode("ItemCount3").InnerText);
            data.ItemCount4 = long.Parse(dataNodeList[i].SelectSingleNode("ItemCount4").InnerText);

            if (ilasttype != data.ShopType)
            {
                for (int j = ilasttype; j <= data.ShopType; ++j)
                {
                    if (j >= shopDataWList.Count)
                    {
                        shopDataWList.Add(new List<sShopData>());
                    }
                }

                ilasttype = data.ShopType;
            }

            shopDataWList[ilasttype].Add(data);
        }
    }

    /// <summary>
    /// Gives every catalog shop item its BuyCount from the DB, queues zero rows for items the DB
    /// lacks, and reapplies each purchased bonus according to ItemType.
    /// </summary>
    public void LoadShopData()
    {
        if (null == shopDataWList)
        {
            LoadXmlShopData();
        }

        List<ShopData> lsdata = connectDBMgr.GetShopData();
        List<ShopData> linsertlist = new List<ShopData>();

        // The DB rows still unmatched lie in a window from idbindex + 1 up to idbcnt - 1. The
        // window only shrinks when a match sits at one of its ends, so the DB order does not have
        // to follow the catalog's grouping order.
        int idbindex = -1;
        int idbcnt = lsdata.Count;

        for (int i = 0; i < shopDataWList.Count; i++)
        {
            for (int j = 0; j < shopDataWList[i].Count; j++)
            {
                int ishopid = shopDataWList[i][j].ID;
                int ishopdataindsearched = -1;

                // Example: DB IDs 5,7,9 and catalog order 9,5,7. 9 is found at the tail, so idbcnt
                // becomes 2. 5 is found at the head, so idbindex becomes 0. 7 is then found at
                // k=1, which is both head and tail. A match in the middle of the window is used
                // but not removed, and the window stays as it was.
                for (int k = idbindex + 1; k < idbcnt; k++)
                {
                    if (ishopid == lsdata[k].ID)
                    {
                        ishopdataindsearched = k;

                        if (k == idbindex + 1)
                        {
                            idbindex = k;
                        }
                        if (k == idbcnt - 1)
                        {
                            idbcnt = k;
                        }

                        break;
                    }
                }

                if (0 <= ishopdataindsearched)
                {
                    shopDataWList[i][j].BuyCount = lsdata[ishopdataindsearched].BuyCount;
                }
                else
                {   // db에 해당 아이템과 일치하는 상점 데이타 없음
                    // 기본 데이터 만들어서 담아 두기
                    shopDataWList[i][j].BuyCount = 0;

                    ShopData shopData = new ShopData();
                    shopData.ID = ishopid;
                    shopData.BuyCount = shopDataWList[i][j].BuyCount;

                    linsertlist.Add(shopData);
                }

                // This runs for every item, matched or new. ItemType 10 and 11 pass SubType,
                // BuyCount and ItemCount1 on to the bonus setters, and other types are ignored.
                switch (shopDataWList[i][j].ItemType)
                {
                    case 10:
                        SetEfcShop(shopDataWList[i][j].SubType
                            , shopDataWList[i][j].BuyCount
                            , shopDataWList[i][j].ItemCount1);
                        break;
                    case 11:
                        SetSpecialShop(shopDataWList[i][j].SubType
                            , shopDataWList[i][j].BuyCount
                            , shopDataWList[i][j].ItemCount1);
                        break;
                    case 12:
                        // This is an assignment, not a sum, so if several items have ItemType 12,
                        // the last one in iteration order decides DGMaxJoin.
                        DGMaxJoin = constData.DG_MaxJoin + shopDataWList[i][j].BuyCount;
                        break;
                    default:
                        break;
                }
            }
        }

        if (0 < linsertlist.Count)
        {
            connectDBMgr.InsertShopData(linsertlist);
        }
    }

    /// <summary>
    /// Same as LoadShopData, but BuyCount is taken first from sdata, then from the DB, and
    /// otherwise set to 0. Each source is searched with its own shrinking window.
    /// </summary>
    public void LoadShopData(jShopData[] sdata)
    {
        bLoadShop = true;

        if (null == shopDataWList)
        {
            LoadXmlShopData();
        }

        List<ShopData> lsdbdata = connectDBMgr.GetShopData();
        List<ShopData> linsertlist = new List<ShopData>();

        int jsonidx = -1;
        int jsoncnt = sdata.Length;
        int idbindex = -1;
        int dbcnt = lsdbdata.Count;

        for (int i = 0; i < shopDataWList.Count; i++)
        {
            for (int j = 0; j < shopDataWList[i].Count; j++)
            {
                int ishopid = shopDataWList[i][j].ID;
                int ishopdataindsearchedjson = -1;

                // This window over sdata works like the DB window: a match at the head advances
                // jsonidx, a match at the tail lowers jsoncnt, and a middle match leaves both as
                // they are.
                for (int k = jsonidx + 1; k < jsoncnt; k++)
                {
                    if (ishopid == sdata[k].ID)
                    {
                        ishopdataindsearchedjson = k;

                        if (k == jsonidx + 1)
                        {
                            jsonidx = k;
                        }
                        if (k == jsoncnt - 1)
                        {
                            jsoncnt = k;
                        }

                        break;
                    }
                }

                int ishopdataindsearcheddb = -1;

                // The DB window is searched even when sdata already matched, so both windows keep
                // shrinking in step with the catalog.
                for (int k = idbindex + 1; k < dbcnt; k++)
                {
                    if (ishopid == lsdbdata[k].ID)
                    {
                        ishopdataindsearcheddb = k;

                        if (k == idbindex + 1)
                        {
                            idbindex = k;
                        }
                        if (k == dbcnt - 1)
                        {
                            dbcnt = k;
                        }

                        break;
                    }
                }

                // An item found only in sdata takes its BuyCount from there and is not added to
                // linsertlist; only items absent from both sources are inserted.
                if (0 <= ishopdataindsearchedjson)
                {
                    shopDataWList[i][j].BuyCount = sdata[ishopdataindsearchedjson].BuyCount;
                }
                else if (0 <= ishopdataindsearcheddb)
                {
                    shopDataWList[i][j].BuyCount = lsdbdata[ishopdataindsearcheddb].BuyCount;
                }
                else
                {   // db에 해당 아이템과 일치하는 상점 데이타 없음
                    // 기본 데이터 만들어서 담아 두기
                    shopDataWList[i][j].BuyCount = 0;

                    ShopData shopData = new ShopData();
                    shopData.ID = ishopid;
                    shopData.BuyCount = shopDataWList[i][j].BuyCount;
                    
                    linsertlist.Add(shopData);
                }

                switch (shopDataWList[i][j].ItemType)
                {
                    case 10:
                        SetEfcShop(shopDataWList[i][j].SubType
                            , shopDataWList[i][j].BuyCount
                            , shopDataWList[i][j].ItemCount1);
                        break;
                    case 11:
                        SetSpecialShop(shopDataWList[i][j].SubType
                            , shopDataWList[i][j].BuyCount
                            , shopDataWList[i][j].ItemCount1);
                        break;
                    case 12:
                        DGMaxJoin = constData.DG_MaxJoin + shopDataWList[i][j].BuyCount;
                        break;
                    default:
                        break;
                }
            }
        }

        if (0 < linsertlist.Count)
        {
            connectDBMgr.InsertShopData(linsertlist);
        }
    }

    /// <summary>
    /// Routes a purchased stat bonus to the manager chosen by isubtype, passing the purchase count
    /// and the per-item amount from ItemCount1. Subtypes other than 19 and 30 are ignored.
    /// </summary>
    public void SetEfcShop(int isubtype, int ibuycnt, long iaddper)
    {
        // A count below 1 means nothing was bought, so no manager is called at all.
        if (ibuycnt < 1)
            return;

        switch (isubtype)
        {
            case 19:
                Singleton<ReinPointMgr>.Instance.AlterShopAdd(ibuycnt, iaddper);
                break;
            case 30:
                Singleton<ArtfPointMgr>.Instance.AlterShopAdd(ibuycnt, iaddper);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Same routing as SetEfcShop for subtypes 0, 1 and 2. A count below 1 or any other subtype
    /// leaves every manager untouched.
    /// </summary>
    public void SetSpecialShop(int isubtype, int ibuycnt, long iaddper)
    {
        if (ibuycnt < 1) return;

        switch (isubtype)
        {
            case 0:
                Singleton<QCompMgr>.Instance.AlterShopAdd(ibuycnt, iaddper); break;
            case 1:
                Singleton<SRateMgr>.Instance.AlterShopAdd(ibuycnt, iaddper); break;
            case 2:
                Singleton<SSpdMgr>.Instance.AlterShopAdd(ibuycnt, iaddper); break;
            default:
                break;
        }
    }

    #endregion

    #region 업적 관련

    /// <summary>
    /// Adopts the caller's array itself, so the Level, IHave and TargetCond values written later by
    /// the load methods land in that same array.
    /// </summary>
    public void LoadBaseAchieveData(sAchieveData[] achieveDatas)
    {
        if (null != achieveDataList)
        {
            achieveDataList = null;
        }

        achieveDataList = achieveDatas;
    }

    /// <summary>
    /// Rebuilds achieveDataList from the AchieveData XML resource, keeping node order. The later
    /// merges read that order as ascending ID.
    /// </summary>
    public void LoadXmlAchieveData()
    {
        if (null != achieveDataList)
        {
            achieveDataList = null;
        }

        TextAsset textAsset = (TextAsset)Resources.Load("Xml/AchieveData");
        XmlDocument xmlDoc = new XmlDocument();

        xmlDoc.LoadXml(textAsset.text);

        XmlNodeList dataNodeList = xmlDoc.SelectNodes("ROOT/DATA");

        achieveDataList = new sAchieveData[dataNodeList.Count];

        for (int i = 0; i < dataNodeList.Count; i++)
        {
            sAchieveData data = new sAchieveData();

            data.ID = Int32.Parse(dataNodeList[i].SelectSingleNode("ID").InnerText);
            data.Path = dataNodeList[i].SelectSingleNode("Path").InnerText;
            data.Name = dataNodeList[i].SelectSingleNode("Name").InnerText;
            data.CondType = Int32.Parse(dataNodeList[i].SelectSingleNode("CondType").InnerText);
            // A new sAchieveData must already have arBaseCond allocated with room for five
            // entries, since entries 0 to 4 are written here without allocating.
            data.arBaseCond[0] = Int64.Parse(dataNodeList[i].SelectSingleNode("BaseCond1").InnerText);
            data.arBaseCond[1] = Int64.Parse(dataNodeList[i].SelectSingleNode("BaseCond2").InnerText);
            data.arBaseCond[2] = Int64.Parse(dataNodeList[i].SelectSingleNode("BaseCond3").InnerText);
            data.arBaseCond[3] = Int64.Parse(dataNodeList[i].SelectSingleNode("BaseCond4").InnerText);
            data.arBaseCond[4] = Int64.Parse(dataNodeList[i].SelectSingleNode("BaseCond5").InnerText);
            data.AddCond = Int32.Parse(dataNodeList[i].SelectSingleNode("AddCond").InnerText);
            data.MaxLevel = Int32.Parse(dataNodeList[i].SelectSingleNode("MaxLevel").InnerText);
            data.RewType = Int32.Parse(dataNodeList[i].SelectSingleNode("RewType").InnerText);
            data.SubType = Int32.Parse(dataNodeList[i].SelectSingleNode("SubType").InnerText);
            data.RewCnt = Int64.Parse(dataNodeList[i].SelectSingleNode("RewCnt").InnerText);
            
            achieveDataList[i] = data;
        }
    }

    /// <summary>
    /// Merges the achievement catalog with the DB rows in step, using the same single-cursor rule
    /// as the gear merge. The catalog is not sorted here, so both lists must already be in the same
    /// ascending ID order.
    /// </summary>
    public void LoadAchieveData()
    {
        if (null == achieveDataList)
        {
            LoadXmlAchieveData();
        }

        List<AchieveData> ladata = connectDBMgr.GetAchieveData();
        List<AchieveData> linsertlist = new List<AchieveData>();

        int idbindex = -1;

        for (int i = 0; i < achieveDataList.Length; ++i)
        {
            if (idbindex < ladata.Count - 1
                && ladata[idbindex + 1].ID == achieveDataList[i].ID)
            {
                idbindex++;

                achieveDataList[i].Level = ladata[idbindex].Level;
                achieveDataList[i].IHave = ladata[idbindex].IHave;
                // A stored state of 2 only stands while Level has reached MaxLevel. Example: Level
                // 3 with MaxLevel 5 turns IHave 2 into 0. The change is made in memory only and is
                // not written back to the DB here.
                if (achieveDataList[i].IHave == 2 && achieveDataList[i].Level < achieveDataList[i].MaxLevel) { achieveDataList[i].IHave = 0; }
            }
            else
            {   // db에 업적 데이타 없음
                // 기본 데이터 만들어서 담아 두기
                achieveDataList[i].Level = 1;   // 기본 1 레벨부터
                achieveDataList[i].IHave = 0;

                AchieveData adata = new AchieveData();
                adata.ID = achieveDataList[i].ID;
                adata.Level = achieveDataList[i].Level;
                adata.IHave = achieveDataList[i].IHave;

                linsertlist.Add(adata);
            }

            // The target is recomputed for each entry after its Level is final, including new
            // entries at level 1.
            CalcAchieveCond(i);
        }

        if (0 < linsertlist.Count)
        {
            connectDBMgr.InsertAchieveData(linsertlist);
        }
    }

    /// <summary>
    /// Three-source achievement merge: adata first, then the DB, then the defaults Level 1 and
    /// IHave 0. Any ID the DB lacks is inserted with whichever values were chosen.
    /// </summary>
    public void LoadAchieveData(jAchieveData[] adata)
    {
        bLoadAchieve = true;

        if (null == achieveDataList)
        {
            LoadXmlAchieveData();
        }

        List<AchieveData> ladata = connectDBMgr.GetAchieveData();
        List<AchieveData> linsertlist = new List<AchieveData>();
        int idbindex = -1;
        int ajsonidx = -1;

        for (int i = 0; i < achieveDataList.Length; ++i)
        {
            bool bnewData = false;

            if (ajsonidx < adata.Length - 1 && achieveDataList[i].ID.Equals(adata[ajsonidx + 1].ID))
            {   // json 데이타 있음

                if (idbindex < ladata.Count - 1
                    && ladata[idbindex + 1].ID == achieveDataList[i].ID)
                {
                    idbindex++;  
                }
                else
                {
                    bnewData = true;
                }

                ajsonidx++;

                achieveDataList[i].Level = adata[ajsonidx].Level;

                // The clamp matters because CalcAchieveCond's table branch reads arBaseCond[Level
                // - 1]; a Level of 0 would index -1.
                if (achieveDataList[i].Level < 1)
                {   // 만약을 대비해서
                    achieveDataList[i].Level = 1;
                }

                achieveDataList[i].IHave = adata[ajsonidx].IHave;
            }
            else if (idbindex < ladata.Count - 1
                && ladata[idbindex + 1].ID == achieveDataList[i].ID)
            {   // json 데이타 없고 db에데이타 있음
                idbindex++;

                achieveDataList[i].Level = ladata[idbindex].Level;

                if (achieveDataList[i].Level < 1)
                {   // 만약을 대비해서
                    achieveDataList[i].Level = 1;
                }

                achieveDataList[i].IHave = ladata[idbindex].IHave;
            }
            else
            {   // json 데이타 없고, db에도 데이타 없음
                // 기본 데이터 만들어서 담아 두기
                bnewData = true;

                achieveDataList[i].Level = 1;   // 기본 1 레벨부터
                achieveDataList[i].IHave = 0;
            }

            // The state-2 reset here applies to every branch, including values that came from
            // adata. It runs before the insert row is built, so new DB rows get the reset value.
            if (achieveDataList[i].IHave == 2 && achieveDataList[i].Level < achieveDataList[i].MaxLevel) { achieveDataList[i].IHave = 0; }

            if (bnewData)
            {
                AchieveData ddata = new AchieveData();
                ddata.ID = achieveDataList[i].ID;
                ddata.Level = achieveDataList[i].Level;
                ddata.IHave = achieveDataList[i].IHave;

                linsertlist.Add(ddata);
            }

            CalcAchieveCond(i);
        }

        if (0 < linsertlist.Count)
        {
            connectDBMgr.InsertAchieveData(linsertlist);
        }
    }

    /// <summary>
    /// Computes TargetCond from Level, choosing the formula by CondType. Indexes outside
    /// achieveDataList are ignored.
    /// </summary>
    public void CalcAchieveCond(int index)
    {
        if (null == achieveDataList) return;
        if (0 > index || achieveDataList.Length <= index) return;

        if (2 == achieveDataList[index].CondType)
        {
            // With CondType 2 the factor handed to MultiplyDouble is 2^(Level-1): Level 1 gives 1
            // and Level 4 gives 8, so a base of 100 is scaled by 8.
            double dpow = achieveDataList[index].Level - 1.0f;
            achieveDataList[index].TargetCond = BigInteger.MultiplyDouble(achieveDataList[index].arBaseCond[0], Math.Pow(2.0f, dpow));
        }
        else if (6 == achieveDataList[index].CondType) // 획득 산술업적
        {
            // With CondType 6 the factor is Level squared: Level 3 gives 9, so a base of 50 is
            // scaled by 9.
            double dpow = achieveDataList[index].Level;
            achieveDataList[index].TargetCond = BigInteger.MultiplyDouble(achieveDataList[index].arBaseCond[0], Math.Pow(dpow, 2.0f));
        }
        else
        {
            // Any other CondType reads the table: levels up to arBaseCond.Length use their own
            // entry, and each level beyond adds AddCond to the last entry. Example: table
            // 10,20,40,80,160 with AddCond 50 gives 260 at Level 7. The values are cast to ulong,
            // so they are treated as non-negative, and Level must be at least 1.
            if (achieveDataList[index].Level > achieveDataList[index].arBaseCond.Length)
            {
                achieveDataList[index].TargetCond = (BigInteger)(
                    (ulong)achieveDataList[index].arBaseCond[achieveDataList[index].arBaseCond.Length - 1]
                    + (ulong)(achieveDataList[index].Level - achieveDataList[index].arBaseCond.Length) * (ulong)achieveDataList[index].AddCond);
            }
            else
            {
                achieveDataList[index].TargetCond = (BigInteger)(ulong)achieveDataList[index].arBaseCond[achieveDataList[index].Level - 1];
            }
        }        
    }
    #endregion

    #region 일일 퀘스트 관련

    /// <summary>
    /// Adopts the caller's daily quest array as the catalog. The IHave changes made by later calls
    /// are written into that same array.
    /// </summary>
    public void LoadBaseDailyQuestData(sDailyQuestData[] dailyQuestDatas)
    {
        if (null != dailyQuestDataList)
        {
            dailyQuestDataList = null;
        }

        dailyQuestDataList = dailyQuestDatas;
    }

    /// <summary>
    /// Rebuilds dailyQuestDataList from the DailyQuestData XML resource. TargetCond and RewCnt are
    /// parsed as Int32 here, unlike the Int64 fields of achievements.
    /// </summary>
    public void LoadXmlDailyQuestData()
    {
        if (null != dailyQuestDataList)
        {
            dailyQuestDataList = null;
        }

        TextAsset textAsset = (TextAsset)Resources.Load("Xml/DailyQuestData");
        XmlDocument xmlDoc = new XmlDocument();

        xmlDoc.LoadXml(textAsset.text);

        XmlNodeList dataNodeList = xmlDoc.SelectNodes("ROOT/DATA");

        dailyQuestDataList = new sDailyQuestData[dataNodeList.Count];

        for (int i = 0; i < dataNodeList.Count; i++)
        {
            sDailyQuestData data = new sDailyQuestData();

            data.ID = Int32.Parse(dataNodeList[i].SelectSingleNode("ID").InnerText);
            data.Path = dataNodeList[i].SelectSingleNode("Path").InnerText;
            data.Name = dataNodeList[i].SelectSingleNode("Name").InnerText;
            data.CondType = Int32.Parse(dataNodeList[i].SelectSingleNode("CondType").InnerText);
            data.TargetCond = Int32.Parse(dataNodeList[i].SelectSingleNode("TargetCond").InnerText);
            data.RewType = Int32.Parse(dataNodeList[i].SelectSingleNode("RewType").InnerText);
            data.SubType = Int32.Parse(dataNodeList[i].SelectSingleNode("SubType").InnerText);
            data.RewCnt = Int32.Parse(dataNodeList[i].SelectSingleNode("RewCnt").InnerText);

            dailyQuestDataList[i] = data;
        }
    }

    /// <summary>
    /// Copies IHave from the DB rows, matched in step with the ascending-ID catalog, and inserts
    /// IHave 0 rows for quests the DB lacks.
    /// </summary>
    public void LoadDailyQuestData()
    {
        if (null == dailyQuestDataList)
        {
            LoadXmlDailyQuestData();
        }

        List<DailyQuestData> ldqdata = connectDBMgr.GetDailyQuestData();
        List<DailyQuestData> linsertlist = new List<DailyQuestData>();

        int idbindex = -1;

        for (int i = 0; i < dailyQuestDataList.Length; ++i)
        {
            if (idbindex < ldqdata.Count - 1
                && ldqdata[idbindex + 1].ID == dailyQuestDataList[i].ID)
            {
                idbindex++;

                dailyQuestDataList[i].IHave = ldqdata[idbindex].IHave;
            }
            else
            {   // db에 일일 퀘스트 데이타 없음
                // 기본 데이터 만들어서 담아 두기
                dailyQuestDataList[i].IHave = 0;

                DailyQuestData dqdata = new DailyQuestData();
                dqdata.ID = dailyQuestDataList[i].ID;
                dqdata.IHave = dailyQuestDataList[i].IHave;

                linsertlist.Add(dqdata);
            }
        }

        if (0 < linsertlist.Count)
        {
            connectDBMgr.InsertDailyQuestData(linsertlist);
        }
    }

    /// <summary>
    /// Three-source daily quest merge: dqdata, then the DB, then 0. A row the DB lacks is inserted
    /// with whichever IHave was chosen, including one from dqdata.
    /// </summary>
    public void LoadDailyQuestData(jDailyQuestData[] dqdata)
    {
        bLoadDailyQuest = true;

        if (null == dailyQuestDataList)
        {
            LoadXmlDailyQuestData();
        }

        List<DailyQuestData> ldqdata = connectDBMgr.GetDailyQuestData();
        List<DailyQuestData> linsertlist = new List<DailyQuestData>();

        int idbindex = -1;
        int dqjsonidx = -1;

        for (int i = 0; i < dailyQuestDataList.Length; ++i)
        {
            bool bnewData = false;

            if (dqjsonidx < dqdata.Length - 1 && dailyQuestDataList[i].ID.Equals(dqdata[dqjsonidx + 1].ID))
            {   // json 데이타 있음

                if (idbindex < ldqdata.Count - 1
                    && ldqdata[idbindex + 1].ID == dailyQuestDataList[i].ID)
                {
                    idbindex++;  
                }
                else
                {
                    bnewData = true;
                }

                dqjsonidx++;

                dailyQuestDataList[i].IHave = dqdata[dqjsonidx].IHave;
            }
            else if (idbindex < ldqdata.Count - 1
                && ldqdata[idbindex + 1].ID == dailyQuestDataList[i].ID)
            {   // json 데이타 없고 db에데이타 있음
                idbindex++;

                dailyQuestDataList[i].IHave = ldqdata[idbindex].IHave;
            }
            else
            {   // json 데이타 없고, db에도 데이타 없음
                // 기본 데이터 만들어서 담아 두기
                bnewData = true;

                dailyQuestDataList[i].IHave = 0;
            }

            if (bnewData)
            {
                DailyQuestData qdata = new DailyQuestData();
                qdata.ID = dailyQuestDataList[i].ID;
                qdata.IHave = dailyQuestDataList[i].IHave;

                linsertlist.Add(qdata);
            }
        }

        if (0 < linsertlist.Count)
        {
            connectDBMgr.InsertDailyQuestData(linsertlist);
        }
    }

    /// <summary>
    /// Clears quest progress in both stores: the DB through connectDBMgr first, then IHave on every
    /// catalog entry. The catalog is loaded from XML first if no catalog is present yet.
    /// </summary>
    public void ResetDailyQuest()
    {
        connectDBMgr.ResetDailyQuestData();

        if (null == dailyQuestDataList)
        {
            LoadXmlDailyQuestData();
        }

        for (int i = 0; i < dailyQuestDataList.Length; ++i)
        {
            dailyQuestDataList[i].IHave = 0;
        }
    }

    #endregion

    #region 목표 관련

    /// <summary>
    /// Adopts the caller's goal array as the catalog, with no copy.
    /// </summary>
    public void LoadBaseGoalData(sGoalData[] goalDatas)
    {
        if (null != goalDataList)
        {
            goalDataList = null;
        }

        goalDataList = goalDatas;
    }

    public void LoadXmlGoalData()
    {
        if (null != goalDataList)
        {
            goalDataList = null;
        }

        TextAsset textAsset = (TextAsset)Resources.Load("Xml/GoalData");
        XmlDocument xmlDoc = new XmlDocument();

        xmlDoc.LoadXml(textAsset.text);

        XmlNodeList dataNodeList = xmlDoc.SelectNodes("ROOT/DATA");

        goalDataList = new sGoalData[dataNodeList.Count];

        for (int i = 0; i < dataNodeList.Count; i++)
        {
            sGoalData data = new sGoalData();

            data.ID = Int32.Parse(dataNodeList[i].SelectSingleNode("ID").InnerText);
            data.CondType = Int32.Parse(dataNodeList[i].SelectSingleNode("CondType").InnerText);
            data.CondCnt = Int64.Parse(dataNodeList[i].SelectSingleNode("CondCnt").InnerText);
            data.RewType = Int32.Parse(dataNodeList[i].SelectSingleNode("RewType").InnerText);
            data.SubType = Int32.Parse(dataNodeList[i].SelectSingleNode("SubType").InnerText);
            data.RewCnt = Int64.Parse(dataNodeList[i].SelectSingleNode("RewCnt").InnerText);

            goalDataList[i] = data;
        }
    }

    /// <summary>
    /// Copies IHave from the DB rows, matched in step with the ascending-ID catalog, and inserts
    /// IHave 0 rows for goals the DB lacks.
    /// </summary>
    public void LoadGoalData()
    {
        if (null == goalDataList)
        {
            LoadXmlGoalData();
        }

        List<GoalData> lgdata = connectDBMgr.GetGoalData();
        List<GoalData> linsertlist = new List<GoalData>();

        int idbindex = -1;

        for (int i = 0; i < goalDataList.Length; ++i)
        {
            if (idbindex < lgdata.Count - 1
                && lgdata[idbindex + 1].ID == goalDataList[i].ID)
            {
                idbindex++;

                goalDataList[i].IHave = lgdata[idbindex].IHave;
            }
            else
            {   // db에 목표 데이타 없음
                // 기본 데이터 만들어서 담아 두기
                goalDataList[i].IHave = 0;

                GoalData gdata = new GoalData();
                gdata.ID = goalDataList[i].ID;
                gdata.IHave = goalDataList[i].IHave;

                linsertlist.Add(gdata);
            }
        }

        if (0 < linsertlist.Count)
        {
            connectDBMgr.InsertGoalData(linsertlist);
        }
    }

    /// <summary>
    /// Three-source goal merge with the same cursors as the daily quest version: gdata wins, then
    /// the DB, and otherwise 0. Any ID the DB lacks is inserted.
    /// </summary>
    public void LoadGoalData(jGoalData[] gdata)
    {
        bLoadGoal = true;

        if (null == goalDataList)
        {
            LoadXmlGoalData();
        }

        List<GoalData> lgdata = connectDBMgr.GetGoalData();
        List<GoalData> linsertlist = new List<GoalData>();

        int idbindex = -1;
        int gjsonidx = -1;

        for (int i = 0; i < goalDataList.Length; ++i)
        {
            bool bnewData = false;

            if (gjsonidx < gdata.Length - 1 && goalDataList[i].ID.Equals(gdata[gjsonidx + 1].ID))
            {   // json 데이타 있음

                if (idbindex < lgdata.Count - 1
                    && lgdata[idbindex + 1].ID == goalDataList[i].ID)
                {
                    idbindex++;  
                }
                else
                {
                    bnewData = true;
                }

                gjsonidx++;

                goalDataList[i].IHave = gdata[gjsonidx].IHave;
            }
            else if (idbindex < lgdata.Count - 1
                && lgdata[idbindex + 1].ID == goalDataList[i].ID)
            {   // json 데이타 없고 db에데이타 있음
                idbindex++;

                goalDataList[i].IHave = lgdata[idbindex].IHave;
            }
            else
            {   // json 데이타 없고, db에도 데이타 없음
                // 기본 데이터 만들어서 담아 두기
                bnewData = true;

                goalDataList[i].IHave = 0;
            }

            if (bnewData)
            {
                GoalData ddata = new GoalData();
                ddata.ID = goalDataList[i].ID;
                ddata.IHave = goalDataList[i].IHave;

                linsertlist.Add(ddata);
            }
        }

        if (0 < linsertlist.Count)
        {
            connectDBMgr.InsertGoalData(linsertlist);
        }
    }

    #endregion

    #region 출석체크
    /// <summary>
    /// Adopts the caller's attendance array. Unlike the other catalogs, attendance has no DB merge
    /// in these methods.
    /// </summary>
    public void LoadBaseAttendData(sAttendData[] attendDatas)
    {
        if (null != attendDataList)
        {
            attendDataList = null;
        }

        attendDataList = attendDatas;
    }

    /// <summary>
    /// Rebuilds attendDataList from the AttendData XML resource, keeping node order. Each entry
    /// carries only the reward type, subtype and count.
    /// </summary>
    public void LoadXmlAttendData()
    {
        if (null != attendDataList)
        {
            attendDataList = null;
        }

        TextAsset textAsset = (TextAsset)Resources.Load("Xml/AttendData");
        XmlDocument xmlDoc = new XmlDocument();

        xmlDoc.LoadXml(textAsset.text);

        XmlNodeList dataNodeList = xmlDoc.SelectNodes("ROOT/DATA");

        attendDataList = new sAttendData[dataNodeList.Count];

        for (int i = 0; i < dataNodeList.Count; i++)
        {
            sAttendData data = new sAttendData();

            data.ID = Int32.Parse(dataNodeList[i].SelectSingleNode("ID").InnerText);
            data.RewType = Int32.Parse(dataNodeList[i].SelectSingleNode("RewType").InnerText);
            data.SubType = Int32.Parse(dataNodeList[i].SelectSingleNode("SubType").InnerText);
            data.RewCnt = Int32.Parse(dataNodeList[i].SelectSingleNode("RewCnt").InnerText);

            attendDataList[i] = data;
        }
    }
    #endregion

    #region 우편

    /// <summary>
    /// Replaces the mail list contents with the given entries; a null array leaves the list empty
    /// instead of throwing.
    /// </summary>
    public void LoadMailData(sMailData[] mailDatas)
    {
        if (null == mailDataList) { mailDataList = new List<sMailData>(); }

        mailDataList.Clear();

        if (null == mailDatas) { return; }

        mailDataList.AddRange(mailDatas);
    }

    /// <summary>
    /// Fills the mail list with random entries. Unity's integer Random.Range excludes its upper
    /// bound, so this produces 1 to 14 mails with IDs 0 upward, and repeated calls reuse the same
    /// IDs.
    /// </summary>
    public void LoadRandMailData()
    {
        if (null == mailDataList) { mailDataList = new List<sMailData>(); }

        mailDataList.Clear();

        int randcnt = UnityEngine.Random.Range(1, 15);

        for (int i = 0; i < randcnt; ++i)
        {
            sMailData smd = new sMailData();

            smd.ID = i;
            smd.Title = "Test Mail " + i;

            // Six outcomes of equal chance: five pick a fixed item type, and the sixth gives -1, a
            // mail with no item type from this list.
            switch (UnityEngine.Random.Range(0, 6))
            {
                case 0: smd.ItemType1 = 1; break;
                case 1: smd.ItemType1 = 9; break;
                case 2: smd.ItemType1 = 14; break;
                case 3: smd.ItemType1 = 15; break;
                case 4: smd.ItemType1 = 16; break;
                default: smd.ItemType1 = -1; break;
            }

            // Type 1 gets 10 to 100 items, type 9 gets 5 to 10 items with a subtype below the
            // length of Global.arStrEBoxImg, and type 16 gets a subtype of 1 to 5. Types 14 and 15
            // and the -1 case fall to subtype 0 with a count of 1.
            switch (smd.ItemType1)
            {
                case 1:
                    smd.SubType1 = 0;
                    smd.ItemCount1 = UnityEngine.Random.Range(10, 101);
                    break;
                case 9:
                    smd.SubType1 = UnityEngine.Random.Range(0, Global.arStrEBoxImg.Length);
                    smd.ItemCount1 = UnityEngine.Random.Range(5, 11);
                    break;
                case 16:
                    smd.SubType1 = UnityEngine.Random.Range(1, 6);
                    smd.ItemCount1 = 1;
                    break;
                default:
                    smd.SubType1 = 0;
                    smd.ItemCount1 = 1;                    
                    break;
            }

            smd.MailAt = DateTime.Now;
            // Each mail expires one day after the moment it is generated.
            smd.MailExpired = DateTime.Now.AddDays(1.0);

            mailDataList.Add(smd);
        }
    }

    #endregion
}
