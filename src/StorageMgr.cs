/*
 * Drives a storage popup with three tabs: a grid of owned gear, a compose list split into five
 * gear types, and a third group that is only shown or hidden. It also shows gear details, lets a
 * character pick gear of a given part and type, and opens equipment boxes. Every view reads and
 * writes the shared DataMgr.Instance.gearDataList, where IHave is the owned count and IHave minus
 * EquipCount is the count free to use; each UI item sits at the same index as its gear entry.
 * Composing and box opening each run a coroutine that waits for the network and a token refresh,
 * posts JSON with up to four attempts, writes the server's counts back through connectDBMgr and
 * then refreshes the grids. While that runs, bLoading and CoverMgr hold input.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using UnityEngine.Networking;
using Firebase.Analytics;

public class StorageMgr : MonoBehaviour
{
    //CONST INT
    protected const int I_RETRY = 3;
    public const int DiaSummons = 0;
    public const int NSummons = 1;
    public const int SSummons = 2;

    //MANAGER COMPONENT
    [Header("Manager Component")]
    [SerializeField]
    protected ConnectDBMgr connectDBMgr;
    [SerializeField]
    protected GameUIMgr gameUIMgr;
    [SerializeField]
    protected GameMgr gameMgr;
    [SerializeField]
    protected CharMgr charMgr;
    [SerializeField]
    protected AchieveMgr achieveMgr;
    [SerializeField]
    protected DailyQuestMgr dailyQuestMgr;
    protected bool bMoveToFirst;

    //SECTION UI GROUP
    [Space(5)]
    [Header("UI")]
    //STATE TITLE
    [SerializeField]
    protected UILabel lblTitle;
    //STATE TAB
    [SerializeField]
    protected UIButtonIV[] arBtnTab;
    [SerializeField]
    protected UISprite[] arSprBtnTab;
    [SerializeField]
    protected UILabel[] arLblTab;
    [SerializeField]
    protected UIButtonIV[] arBtnCmpsTab;
    [SerializeField]
    protected UILabel[] arLblCmpsTab;
    /// <summary>
    /// One group per main tab, indexed by iCurTab; arBtnTab and arSprBtnTab share that index.
    /// </summary>
    [SerializeField]
    protected GameObject[] arGroupStorage;
    [SerializeField]
    protected AudioSource asCompose;
    [SerializeField]
    protected AudioSource asCommon;

    //SECTION GEAR
    [Space(5)]
    [Header("Gear Item")]
    [SerializeField]
    protected UIScrollView svGear;
    [SerializeField]
    protected UIGrid gridGear;
    [SerializeField]
    protected Transform trfGridGear;
    [SerializeField]
    protected GameObject prfGearItem;
    [SerializeField]
    protected GameObject goGearEmpty;
    [SerializeField]
    protected UILabel lblGearEmpty;

    /// <summary>
    /// One GearItem per gearDataList entry at the same index, so an item's index is also its gear
    /// data index.
    /// </summary>
    protected GearItem[] gearItemList;
    /// <summary>
    /// Filler cells that pad the last grid row. The array is sized maxPerLine, but slot 0 is never
    /// created, so at most maxPerLine - 1 fillers exist, which is the most a partial row can need.
    /// </summary>
    protected GearItem[] gearEmptyItemList;

    //SECTION COMPOSE
    [Space(5)]
    [Header("Compose Item")]
    [SerializeField]
    protected UIReuseScrollView svCompose;
    [SerializeField]
    protected UIReuseGrid rgridCompose;

    /// <summary>
    /// Compose entries split by GType 0..4, one array per compose sub-tab; built once, on the first
    /// visit to the compose tab.
    /// </summary>
    SelroLin.rComposeData[][] arComposeDatas;
    /// <summary>
    /// Maps a gear data index to its position in arComposeDatas[GType], or -1 when that gear has no
    /// compose entry; lets a single entry be refreshed without searching.
    /// </summary>
    int[] arIComposeIndex;
    /// <summary>
    /// Set on the first compose-tab visit so the reuse grid cells are wired and the data is built
    /// only once.
    /// </summary>
    bool bInitCompose;
    /// <summary>
    /// Raised by SetReInitCompose when counts changed outside the compose view; the next
    /// compose-tab visit then recomputes every entry's material count instead of only the shown
    /// tab.
    /// </summary>
    bool bReInitCompose;

    //SECTION GEAR SELECT
    [Space(5)]
    [Header("Gear Select Item")]
    [SerializeField]
    protected UIScrollView svGearSelect;
    [SerializeField]
    protected UIGrid gridGearSelect;
    [SerializeField]
    protected Transform trfGridGearSelect;
    [SerializeField]
    protected GameObject prfGearSelectItem;
    [SerializeField]
    protected GameObject goGearSelectEmpty;
    [SerializeField]
    protected UILabel lblGearSelectEmpty;

    protected GearSelectItem[] gearSelectItemList;

    //SECTION GEAR INFO
    [Header("Gear Info")]
    [SerializeField]
    protected UISprite sprGearInfo;
    [SerializeField]
    protected UISprite sprGearInfoTop;
    [SerializeField]
    protected UISprite sprGearInfoBg;
    [SerializeField]
    protected GameObject[] arGoGearInfoStar;
    [SerializeField]
    protected GameObject goGearInfoStarGray;
    [SerializeField]
    protected UITable tblGearInfoStar;
    [SerializeField]
    protected UILabel lblGearInfoName;
    [SerializeField]
    protected UILabel lblGearInfoEfc;

    //SECTION EQUIP
    [Space(5)]
    [Header("Equip Box & Get Popup")]
    [SerializeField]
    UIButtonIV btnEquipOpen;

    [SerializeField]
    EquipGetItem[] arEquipBoxItem;
    [SerializeField]
    EquipGetItem[] arEquipGetItem;
    [SerializeField]
    UITable tblEquipGetAll;
    [SerializeField]
    GameObject goGroupEGet;
    [SerializeField]
    UITable tblEquipGet;
    [SerializeField]
    UIScrollView svEquipGet;
    [SerializeField]
    ParticleSystem ptcEquipGet;

    //SECTION LOCALIZATION
    [SerializeField]
    UILabel lblEquipBoxTitle;
    [SerializeField]
    UILabel lblEquipBoxOpen;
    [SerializeField]
    UILabel lblEquipGetTitle;

    [Space(5)]
    [Header("Help")]
    [SerializeField]
    UILabel lblCompHelpTitle;
    [SerializeField]
    UISprite sprCompHelp;

    UIAtlas atlasGearIcon;
    UIAtlas atlasOSkillIcon;

    /// <summary>
    /// True from Awake until Start finishes and while a server coroutine runs; BtnOpenEBoxPressed
    /// ignores presses while it is set.
    /// </summary>
    protected bool bLoading = true;
    /// <summary>
    /// Index of the shown main tab, -1 before the first open so BtnTabPressed has nothing to hide.
    /// </summary>
    protected int iCurTab = -1;
    /// <summary>
    /// Shown compose sub-tab, -1 when none; BtnTabCmpsPressed does nothing when asked for this same
    /// tab.
    /// </summary>
    int iBefCompose = -1;
    /// <summary>
    /// Gear ID passed to OpenGearSelect as iequipindex, compared against gear IDs in
    /// BtnGearSelectPressed.
    /// </summary>
    int iBefGearSelect = -1;

    static readonly Vector3 v3PosNewChar = new Vector3(0, -42, 0);
    static readonly Vector3 v3PosStarUp = new Vector3(0, 40, 0);
    static readonly Vector3 v3PosBtnNewLeft = new Vector3(-128, -480, 0);
    static readonly Vector3 v3PosBtnNewMid = new Vector3(0, -480, 0);

    protected void Awake()
    {
        bLoading = true;
    }

    // Use this for initialization
    protected void Start()
    {
        // The atlas must be loaded first: the item builders below pass atlasGearIcon to every item
        // they make and would pass null otherwise.
        LoadAssetGearIcon();
        CreateGearItems();
        CreateGearSelectItems();
        // Reads arIGearIDToIndex for gear IDs 0..14, so DataMgr must already hold those entries.
        InitEquipBoxGet();

        Localization();

        sprCompHelp.atlas = DataMgr.Instance.GetAtlasPopupInfo();
        sprCompHelp.spriteName = "img_pitem";

        // Only from here may box opening proceed, as BtnOpenEBoxPressed checks this flag.
        bLoading = false;
    }

    public void Localization()
    {
        lblTitle.text = LocalizationText.GetText("all_storage");
        arLblTab[0].text = LocalizationText.GetText("char_equip");
        arLblTab[1].text = LocalizationText.GetText("all_compose");
        arLblTab[2].text = LocalizationText.GetText("all_skill");
        arLblCmpsTab[0].text = LocalizationText.GetText("equip_wp");
        arLblCmpsTab[1].text = LocalizationText.GetText("equip_am");
        arLblCmpsTab[2].text = LocalizationText.GetText("equip_nk");
        arLblCmpsTab[3].text = LocalizationText.GetText("equip_rn");
        arLblCmpsTab[4].text = LocalizationText.GetText("equip_er");

        lblEquipBoxTitle.text = LocalizationText.GetText("all_haveebox");
        lblEquipBoxOpen.text = LocalizationText.GetText("all_open");
        lblEquipGetTitle.text = LocalizationText.GetText("all_getequip");

        lblGearEmpty.text = LocalizationText.GetText("msg_emptygears");
        lblGearSelectEmpty.text = LocalizationText.GetText("msg_emptygears");

        lblCompHelpTitle.text = LocalizationText.GetText("help_composetitle");
    }

    /// <summary>
    /// Caches the gear icon atlas for later item creation and assigns it to the info sprite and to
    /// every box-result cell; compose cells get it later, in BtnTabPressed.
    /// </summary>
    public void LoadAssetGearIcon()
    {
        atlasGearIcon = DataMgr.Instance.GetAtlasGearIcon();
        sprGearInfo.atlas = atlasGearIcon;

        for (int i = 0; i < arEquipGetItem.Length; i++)
        {
            arEquipGetItem[i].SetAtlas(atlasGearIcon);
        }
    }
    public void LoadAssetOSkillIcon()
    {

    }

    public void OpenStorage()
    {
        gameUIMgr.OpenPopupStorage();

        // Opening always lands on the gear tab; BtnTabPressed hides whichever tab was left open
        // before.
        BtnTabPressed(0);
    }
    public void BtnTabGearPressed()
    {
        BtnTabPressed(0);
    }
    public void BtnTabComposePressed()
    {
        BtnTabPressed(1);
    }
    public void BtnTabOSkillPressed()
    {
        BtnTabPressed(2);
    }
    /// <summary>
    /// Swaps the shown group and marks the selected tab button disabled and taller (70 against 68).
    /// An out-of-range itab hides the old tab and shows nothing. The compose tab (1) takes one of
    /// three paths, noted below.
    /// </summary>
    void BtnTabPressed(int itab)
    {
        if (iCurTab >= 0 && iCurTab < arGroupStorage.Length)
        {
            arGroupStorage[iCurTab].SetActive(false);

            arBtnTab[iCurTab].IsEnabled = true;
            arSprBtnTab[iCurTab].height = 68;
        }

        iCurTab = itab;

        if (iCurTab >= 0 && iCurTab < arGroupStorage.Length)
        {
            arGroupStorage[iCurTab].SetActive(true);

            arBtnTab[iCurTab].IsEnabled = false;
            arSprBtnTab[iCurTab].height = 70;

            if (iCurTab == 1)
            {
                // First visit: fills the reuse grid with empty cells, gives each cell this
                // manager, its sound and the atlas, then builds the data and shows the weapon
                // sub-tab.
                if (!bInitCompose)
                {
                    bInitCompose = true;
                    rgridCompose.InitData(null);
                    for (int i = 0; i < rgridCompose.CellListData.Length; i++)
                    {
                        ComposeItem cmpIt = rgridCompose.CellListData[i] as ComposeItem;
                        cmpIt.SetStorageMgr(this);
                        cmpIt.SetSound(asCompose);
                        cmpIt.SetAtlas(atlasGearIcon);
                    }

                    CreateComposeDatas();
                    BtnTabCmpsPressed(0);
                }
                else
                {
                    // Counts changed elsewhere, for example after box opening:
                    // ReInitComposeDatas() clears the shown sub-tab and sets iBefCompose to -1, so
                    // the BtnTabCmpsPressed call that follows is not cut short by its same-tab
                    // check.
                    if (bReInitCompose)
                    {
                        ReInitComposeDatas();
                        if (iBefCompose >= 0)
                        {
                            BtnTabCmpsPressed(iBefCompose);
                        }
                        else
                        {
                            BtnTabCmpsPressed(0);
                        }
                    }
                    else
                    {
                        //if exist, refresh reusegridview
                        if (iBefCompose >= 0)
                        {
                            // Refreshes the shown sub-tab's entries and redraws its cells; the
                            // BtnTabCmpsPressed call after it then returns at once, because the
                            // tab did not change.
                            ReInitComposeDatas(iBefCompose);
                            BtnTabCmpsPressed(iBefCompose);
                        }
                        //if not, basic setting as weapon
                        else
                        {
                            BtnTabCmpsPressed(0);
                        }
                    }
                }
            }
        }
    }
    public void BtnTabCmpsWPressed()
    {
        BtnTabCmpsPressed(0);
    }
    public void BtnTabCmpsAPressed()
    {
        BtnTabCmpsPressed(1);
    }
    public void BtnTabCmpsNPressed()
    {
        BtnTabCmpsPressed(2);
    }
    public void BtnTabCmpsRPressed()
    {
        BtnTabCmpsPressed(3);
    }
    public void BtnTabCmpsEPressed()
    {
        BtnTabCmpsPressed(4);
    }
    /// <summary>
    /// Replaces the reuse grid's content with the chosen type's entries. Asking for the current tab
    /// does nothing, so a caller that needs a redraw must refresh the data first. The scroll view
    /// is enabled only for more than 15 entries; with 15 or fewer it stays at its reset position.
    /// </summary>
    void BtnTabCmpsPressed(int itab)
    {
        if (iBefCompose == itab)
            return;

        // Requires arComposeDatas to exist, so CreateComposeDatas must run before any sub-tab
        // press.
        if (iBefCompose >= 0 && iBefCompose < arComposeDatas.Length)
        {
            arBtnCmpsTab[iBefCompose].IsEnabled = true;
            rgridCompose.ClearItem(false);
        }

        iBefCompose = itab;

        if (iBefCompose >= 0 && iBefCompose < arComposeDatas.Length)
        {
            arBtnCmpsTab[iBefCompose].IsEnabled = false;
            rgridCompose.AddItem(arComposeDatas[iBefCompose], true);
            svCompose.ResetPosition();
            svCompose.enabled = arComposeDatas[iBefCompose].Length > 15;
        }
        rgridCompose.UpdateAllCellData();
    }

    /// <summary>
    /// Instantiates one GearItem per gear entry under the grid, plus the row fillers, and shows
    /// only owned gear (IHave &gt; 0). The count of owned entries sizes the filler set and decides
    /// between the empty notice and the grid.
    /// </summary>
    void CreateGearItems()
    {
        gearItemList = new GearItem[DataMgr.Instance.gearDataList.Length];
        gearEmptyItemList = new GearItem[gridGear.maxPerLine];

        int icount = 0;
        for (int i = 0; i < DataMgr.Instance.gearDataList.Length; i++)
        {
            GameObject goItem = Instantiate(prfGearItem);
            // The name is GType, PType, 6 - BaseStar and a 3-digit ID; for example GType 1, PType
            // 2, BaseStar 4 and ID 7 give "122_007". Inverting the stars makes higher stars give
            // smaller digits, so within one type and part, higher-star names compare lower.
            goItem.name = string.Format("{0:0}{1:0}{2:0}_{3:000}",
                                        DataMgr.Instance.gearDataList[i].GType,
                                            DataMgr.Instance.gearDataList[i].PType,
                                                6 - DataMgr.Instance.gearDataList[i].BaseStar,
                                                    DataMgr.Instance.gearDataList[i].ID);
            gearItemList[i] = goItem.GetComponent<GearItem>();
            gearItemList[i].transform.SetParent(trfGridGear);
            gearItemList[i].transform.localScale = Vector3.one;
            gearItemList[i].SetIndex(i);
            gearItemList[i].SetStorageMgr(this);
            gearItemList[i].SetSound(asCommon);
            gearItemList[i].SetAtlas(atlasGearIcon);

            gearItemList[i].SetInfo(DataMgr.Instance.gearDataList[i].Path, DataMgr.Instance.gearDataList[i].BaseStar);
            gearItemList[i].SetHave(DataMgr.Instance.gearDataList[i].IHave);
            gearItemList[i].gameObject.SetActive(DataMgr.Instance.gearDataList[i].IHave > 0);

            if (DataMgr.Instance.gearDataList[i].IHave > 0)
            {
                icount++;
            }
        }

        // Number of owned items in the last row, from 1 to maxPerLine; fillers with an index at or
        // above it are shown. With maxPerLine 5, icount 7 gives 6 % 5 + 1 = 2, so fillers 2, 3 and
        // 4 fill the row to 10 cells, while icount 5 gives 5 and no filler shows. icount 0 gives
        // -1 % 5 + 1 = 0 in C#, which shows all fillers, but the grid itself is hidden then.
        int irepos = (icount - 1) % gridGear.maxPerLine + 1;

        for (int i = 1; i < gridGear.maxPerLine; i++)
        {
            GameObject goItem = Instantiate(prfGearItem);
            // Fillers are named "999_999", which compares after every real name whose first digit
            // is below 9.
            goItem.name = string.Format("{0:0}{1:0}{2:0}_{3:000}",
                                        9,
                                        9,
                                        9,
                                        999);
            gearEmptyItemList[i] = goItem.GetComponent<GearItem>();
            gearEmptyItemList[i].transform.SetParent(trfGridGear);
            gearEmptyItemList[i].transform.localScale = Vector3.one;
            // Index -1 marks a filler with no gear entry behind it.
            gearEmptyItemList[i].SetIndex(-1);
            gearEmptyItemList[i].SetStorageMgr(this);
            gearEmptyItemList[i].SetHave(0);
            gearEmptyItemList[i].gameObject.SetActive(i >= irepos);
        }
        goGearEmpty.SetActive(icount == 0);
        gridGear.gameObject.SetActive(icount > 0);
        // Reposition is requested because items were activated or hidden; the scroll view is
        // enabled only above 25 owned items.
        gridGear.repositionNow = true;
        svGear.ResetPosition();
        svGear.enabled = icount > 25;
    }
    /// <summary>
    /// Same counting and filler rule as CreateGearItems, but reuses the items already made, so
    /// CreateGearItems must have run.
    /// </summary>
    void ReInitGearItems()
    {
        int icount = 0;
        for (int i = 0; i < DataMgr.Instance.gearDataList.Length; i++)
        {
            gearItemList[i].SetHave(DataMgr.Instance.gearDataList[i].IHave);
            gearItemList[i].gameObject.SetActive(DataMgr.Instance.gearDataList[i].IHave > 0);

            if (DataMgr.Instance.gearDataList[i].IHave > 0)
            {
                icount++;
            }
        }

        int irepos = (icount - 1) % gridGear.maxPerLine + 1;

        for (int i = 1; i < gridGear.maxPerLine; i++)
        {
            gearEmptyItemList[i].gameObject.SetActive(i >= irepos);
        }
        goGearEmpty.SetActive(icount == 0);
        gridGear.gameObject.SetActive(icount > 0);
        gridGear.repositionNow = true;
        svGear.ResetPosition();
        svGear.enabled = icount > 25;
    }
    /// <summary>
    /// Updates one item's count and visibility only. Fillers and the empty notice are left alone,
    /// so a caller that may change the owned count must redo those, as SvPostGearCompose does.
    /// </summary>
    void ReInitGearItem(int index)
    {
        gearItemList[index].SetHave(DataMgr.Instance.gearDataList[index].IHave);
        gearItemList[index].gameObject.SetActive(DataMgr.Instance.gearDataList[index].IHave > 0);
    }

    /// <summary>
    /// Buckets every gear entry by GType into five lists, skipping types outside 0..4 and BaseStar
    /// outside 1..5. Each entry keeps its gear index, its star, its icon path, the free count of
    /// its material and the required count I_ComposeCount. Clears bReInitCompose, since the counts
    /// are now fresh.
    /// </summary>
    void CreateComposeDatas()
    {
        bReInitCompose = false;
        System.Collections.Generic.List<SelroLin.rComposeData>[] arTmpDatas = new System.Collections.Generic.List<SelroLin.rComposeData>[5];
        arComposeDatas = new SelroLin.rComposeData[5][];
        arIComposeIndex = new int[DataMgr.Instance.gearDataList.Length];
        for (int i = 0; i < arTmpDatas.Length; i++)
        {
            arTmpDatas[i] = new System.Collections.Generic.List<SelroLin.rComposeData>();
        }
        for (int i = 0; i < DataMgr.Instance.gearDataList.Length; i++)
        {
            arIComposeIndex[i] = -1;
            int gtype = DataMgr.Instance.gearDataList[i].GType;
            if (gtype < 0 || gtype >= arTmpDatas.Length)
                continue;
            int bstar = DataMgr.Instance.gearDataList[i].BaseStar;
            if (bstar <= 0 || bstar >= 6)
                continue;

            // MaterialID is a gear ID, translated through arIGearIDToIndex to a gearDataList
            // index. Free material is IHave - EquipCount, so equipped copies cannot be used up;
            // for example IHave 5 and EquipCount 2 give 3. Any failed lookup leaves the count at
            // -1.
            int imatid = DataMgr.Instance.gearDataList[i].MaterialID;
            int iimathave = -1;
            if (imatid >= 0 && imatid < DataMgr.Instance.arIGearIDToIndex.Length)
            {
                imatid = DataMgr.Instance.arIGearIDToIndex[imatid];
                if (imatid >= 0 && imatid < DataMgr.Instance.arIGearIDToIndex.Length)
                {
                    iimathave = (DataMgr.Instance.gearDataList[imatid].IHave - DataMgr.Instance.gearDataList[imatid].EquipCount);
                }
                else
                {
                    imatid = -1;
                }
            }
            arTmpDatas[gtype].Add(new SelroLin.rComposeData(
                                            i,
                                            bstar,
                                            DataMgr.Instance.gearDataList[i].Path,
                                            iimathave,
                                            DataMgr.constData.I_ComposeCount));
            // Records the entry's position in its type list, used later by ReInitComposeData.
            arIComposeIndex[i] = arTmpDatas[gtype].Count - 1;
        }
        for (int i = 0; i < arComposeDatas.Length; i++)
        {
            arComposeDatas[i] = arTmpDatas[i].ToArray();
        }
    }

    /// <summary>
    /// Clears the shown sub-tab, then recomputes material counts for every entry of every type with
    /// the same lookup as CreateComposeDatas; positions and stars stay as built.
    /// </summary>
    void ReInitComposeDatas()
    {
        bReInitCompose = false;
        if (iBefCompose >= 0 && iBefCompose < arComposeDatas.Length)
        {
            arBtnCmpsTab[iBefCompose].IsEnabled = true;
            rgridCompose.ClearItem(false);

            iBefCompose = -1;
        }

        for (int i = 0; i < arComposeDatas.Length; i++)
        {
            for (int j = 0; j < arComposeDatas[i].Length; j++)
            {
                int iIndex = arComposeDatas[i][j].ComposeIndex;
                int imatid = DataMgr.Instance.gearDataList[iIndex].MaterialID;
                int iimathave = -1;
                if (imatid >= 0 && imatid < DataMgr.Instance.arIGearIDToIndex.Length)
                {
                    imatid = DataMgr.Instance.arIGearIDToIndex[imatid];
                    if (imatid >= 0 && imatid < DataMgr.Instance.arIGearIDToIndex.Length)
                    {
                        iimathave = (DataMgr.Instance.gearDataList[imatid].IHave - DataMgr.Instance.gearDataList[imatid].EquipCount);
                    }
                    else
                    {
                        imatid = -1;
                    }
                }
                arComposeDatas[i][j].ChangeInfo(iimathave, DataMgr.constData.I_ComposeCount);
            }
        }
    }

    /// <summary>
    /// Recomputes material counts for one type; an out-of-range type does nothing. When that type
    /// is on screen, it also updates the grid's own DataList at the same position k, relying on the
    /// list holding the entries in the order AddItem received them, and then redraws all cells.
    /// </summary>
    void ReInitComposeDatas(int itab)
    {
        if (itab < 0 || itab >= arComposeDatas.Length)
            return;
        for (int k = 0; k < arComposeDatas[itab].Length; k++)
        {
            int iIndex = arComposeDatas[itab][k].ComposeIndex;
            int imatid = DataMgr.Instance.gearDataList[iIndex].MaterialID;
            int iimathave = -1;
            if (imatid >= 0 && imatid < DataMgr.Instance.arIGearIDToIndex.Length)
            {
                imatid = DataMgr.Instance.arIGearIDToIndex[imatid];
                if (imatid >= 0 && imatid < DataMgr.Instance.arIGearIDToIndex.Length)
                {
                    iimathave = (DataMgr.Instance.gearDataList[imatid].IHave - DataMgr.Instance.gearDataList[imatid].EquipCount);
                }
                else
                {
                    imatid = -1;
                }
            }
            arComposeDatas[itab][k].ChangeInfo(iimathave, DataMgr.constData.I_ComposeCount);
            if (itab == iBefCompose)
            {
                (rgridCompose.DataList[k] as SelroLin.rComposeData).ChangeInfo(iimathave, DataMgr.constData.I_ComposeCount);
            }
        }
        if (itab == iBefCompose)
        {
            rgridCompose.UpdateAllCellData();
        }
    }

    /// <summary>
    /// Recomputes one gear's compose entry through arIComposeIndex and returns early while compose
    /// data does not exist yet. It expects the gear to have a compose entry, because
    /// arIComposeIndex holds -1 for skipped gear.
    /// </summary>
    void ReInitComposeData(int index)
    {
        if (!bInitCompose)
            return;
        int gtype = DataMgr.Instance.gearDataList[index].GType;
        if (gtype < 0 || gtype >= arComposeDatas.Length)
            return;

        int imatid = DataMgr.Instance.gearDataList[index].MaterialID;
        int iimathave = -1;
        if (imatid >= 0 && imatid < DataMgr.Instance.arIGearIDToIndex.Length)
        {
            imatid = DataMgr.Instance.arIGearIDToIndex[imatid];
            if (imatid >= 0 && imatid < DataMgr.Instance.arIGearIDToIndex.Length)
            {
                iimathave = (DataMgr.Instance.gearDataList[imatid].IHave - DataMgr.Instance.gearDataList[imatid].EquipCount);
            }
            else
            {
                imatid = -1;
            }
        }
        arComposeDatas[gtype][arIComposeIndex[index]].ChangeInfo(iimathave, DataMgr.constData.I_ComposeCount);
        if (gtype == iBefCompose)
        {
            rgridCompose.UpdateCellData(arIComposeIndex[index]);
        }
    }

    /// <summary>
    /// Only sets the flag; the rebuild happens on the next compose-tab visit in BtnTabPressed.
    /// </summary>
    public void SetReInitCompose()
    {
        bReInitCompose = true;
    }

    /// <summary>
    /// One select item per gear entry, with the same naming and index as the gear grid. All of them
    /// are parented to the grid here, and OpenGearSelect decides which are visible each time it
    /// opens.
    /// </summary>
    void CreateGearSelectItems()
    {
        gearSelectItemList = new GearSelectItem[DataMgr.Instance.gearDataList.Length];

        for (int i = 0; i < DataMgr.Instance.gearDataList.Length; i++)
        {
            GameObject goItem = Instantiate(prfGearSelectItem);
            goItem.name = string.Format("{0:0}{1:0}{2:0}_{3:000}",
                                        DataMgr.Instance.gearDataList[i].GType,
                                            DataMgr.Instance.gearDataList[i].PType,
                                                6 - DataMgr.Instance.gearDataList[i].BaseStar,
                                                    DataMgr.Instance.gearDataList[i].ID);
            gearSelectItemList[i] = goItem.GetComponent<GearSelectItem>();
            gearSelectItemList[i].transform.SetParent(trfGridGearSelect);
            gearSelectItemList[i].transform.localScale = Vector3.one;
            gearSelectItemList[i].SetIndex(i);
            gearSelectItemList[i].SetStorageMgr(this);
            gearSelectItemList[i].SetSound(asCommon);
            gearSelectItemList[i].SetAtlas(atlasGearIcon);

            gearSelectItemList[i].SetInfo(DataMgr.Instance.gearDataList[i].Path, DataMgr.Instance.gearDataList[i].BaseStar);
        }
    }

    #region BtnGearInfo
    /// <summary>
    /// Opens the info popup and fills it from the gear at index: frame sprites chosen by BaseStar,
    /// star icons, and effect text.
    /// </summary>
    public void BtnGearInfoPressed(int index)
    {
        gameUIMgr.OpenPopupGearInfo();

        int istar = DataMgr.Instance.gearDataList[index].BaseStar;

        lblGearInfoName.text = DataMgr.Instance.gearDataList[index].Name;
        sprGearInfo.spriteName = DataMgr.Instance.gearDataList[index].Path;
        switch (istar)
        {
            // Star 6 shares the 5-star frame; stars outside 1..6 fall to ib0 with no top sprite.
            case 6:
                sprGearInfoBg.spriteName = "ib5";
                sprGearInfoTop.gameObject.SetActive(true);
                sprGearInfoTop.spriteName = "ib5_2";
                break;
            case 5:
                sprGearInfoBg.spriteName = "ib5";
                sprGearInfoTop.gameObject.SetActive(true);
                sprGearInfoTop.spriteName = "ib5_2";
                break;
            case 4:
                sprGearInfoBg.spriteName = "ib4";
                sprGearInfoTop.gameObject.SetActive(true);
                sprGearInfoTop.spriteName = "ib4_2";
                break;
            case 3:
                sprGearInfoBg.spriteName = "ib3";
                sprGearInfoTop.gameObject.SetActive(false);
                break;
            case 2:
                sprGearInfoBg.spriteName = "ib2";
                sprGearInfoTop.gameObject.SetActive(false);
                break;
            case 1:
                sprGearInfoBg.spriteName = "ib1";
                sprGearInfoTop.gameObject.SetActive(false);
                break;
            default:
                sprGearInfoBg.spriteName = "ib0";
                sprGearInfoTop.gameObject.SetActive(false);
                break;
        }

        // Zero stars shows a gray star group in place of the star table; otherwise the first istar
        // icons are shown, so istar 3 shows icons 0, 1 and 2.
        if (istar == 0)
        {
            goGearInfoStarGray.SetActive(true);
            tblGearInfoStar.gameObject.SetActive(false);
        }
        else
        {
            goGearInfoStarGray.SetActive(false);
            tblGearInfoStar.gameObject.SetActive(true);
            for (int i = 0; i < arGoGearInfoStar.Length; i++)
            {
                arGoGearInfoStar[i].SetActive(i < istar);
            }
        }
        tblGearInfoStar.repositionNow = true;

        string strInfo = null;
        // The first effect's text id comes from GType: 0, 1 and 2 pass straight through, while 3
        // and 4 use ids 20 and 21. Any other type shows "-" and returns before the second effect
        // is read.
        switch (DataMgr.Instance.gearDataList[index].GType)
        {
            case 0: //WP
                strInfo = StringMgr.Instance.GetEfcText(0, DataMgr.Instance.gearDataList[index].EfcValue1);
                break;
            case 1: //AR
                strInfo = StringMgr.Instance.GetEfcText(1, DataMgr.Instance.gearDataList[index].EfcValue1);
                break;
            case 2: //NK
                strInfo = StringMgr.Instance.GetEfcText(2, DataMgr.Instance.gearDataList[index].EfcValue1);
                break;
            case 3: //RN
                strInfo = StringMgr.Instance.GetEfcText(20, DataMgr.Instance.gearDataList[index].EfcValue1);
                break;
            case 4: //ER
                strInfo = StringMgr.Instance.GetEfcText(21, DataMgr.Instance.gearDataList[index].EfcValue1);
                break;
            default:
                lblGearInfoEfc.text = "-";
                return;
        }

        // A negative EfcType2 means there is no second effect; otherwise its text is added on a
        // new line.
        if (DataMgr.Instance.gearDataList[index].EfcType2 >= 0)
        {
            string strInfo2 = StringMgr.Instance.GetEfcText(DataMgr.Instance.gearDataList[index].EfcType2, DataMgr.Instance.gearDataList[index].EfcValue2);
            strInfo = StringMgr.Instance.CombineAllString(new string[] { strInfo, "\n", strInfo2 });
        }

        lblGearInfoEfc.text = strInfo;
    }
    #endregion

    #region BtnCompose
    /// <summary>
    /// Checks the target index, resolves its material gear through arIGearIDToIndex, and requires
    /// at least I_ComposeCount free material copies before contacting the server. An invalid index
    /// or material lookup returns silently.
    /// </summary>
    public void BtnComposePressed(int index)
    {
        if (index < 0 || index >= DataMgr.Instance.gearDataList.Length)
            return;

        int imatindex = DataMgr.Instance.gearDataList[index].MaterialID;
        if (imatindex < 0 || imatindex >= DataMgr.Instance.arIGearIDToIndex.Length)
            return;
        imatindex = DataMgr.Instance.arIGearIDToIndex[imatindex];
        if (imatindex < 0 || imatindex >= DataMgr.Instance.gearDataList.Length)
            return;

        if (DataMgr.Instance.gearDataList[imatindex].IHave
            - DataMgr.Instance.gearDataList[imatindex].EquipCount
            < DataMgr.constData.I_ComposeCount)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_nomaterials"), -1, null, null);
            return;
        }

        // The cover stays up until SvPostGearCompose ends; each exit path of that coroutine
        // releases it.
        bLoading = true;
        CoverMgr.CoverHold();
        StartCoroutine(SvPostGearCompose(index, imatindex));
    }

    IEnumerator SvPostGearCompose(int index, int imatindex)
    {
        //if add item, added in gridgear
        //return compare with before grid count
        bool bchange = DataMgr.Instance.gearDataList[index].IHave == 0 || DataMgr.Instance.gearDataList[imatindex].IHave <= DataMgr.constData.I_ComposeCount;

        // Waits in 0.5 s steps while the device has no network.
        gameUIMgr.CheckNetwork();
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }

        // iRefreshUserToken stays -1 while the refresh runs; the loop below reads 0 as success and
        // ends with an invalid-user popup on any other value.
        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        SelroLin.jIdLvBody data = null;

        // Each failure that allows a retry uses continue; only a parsed, valid response reaches
        // the break at the bottom, leaving data set.
        for (int k = 0; k <= I_RETRY; k++)
        {
            string strAccessToken = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0
                || string.IsNullOrEmpty(strAccessToken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null, null);
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            UnityWebRequest request = new UnityWebRequest("https://game.example/api/v1/data/gear/compose", "POST");
            // The body is a jIdLvBody holding the target gear ID and the material gear ID.
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(new SelroLin.jIdLvBody(DataMgr.Instance.gearDataList[index].ID, DataMgr.Instance.gearDataList[imatindex].ID))));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", strAccessToken);
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.Send();
            // A missing body or a transport error counts as a failed attempt.
            if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                request.Dispose();

                if (k < I_RETRY)
                {
                    continue;
                }
                else
                {
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_network"), -1, null, null);
                    CoverMgr.CoverRelease();
                    bLoading = false;
                    yield break;
                }
            }

            string strresult = request.downloadHandler.text.Trim();
            Debug.Log("================RESULT_START================");
            Debug.Log(strresult);
            Debug.Log("================RESULT_END================");
            request.Dispose();

            // Errors come back as JSON with errors.code. Parse failures are ignored here, so a
            // normal body falls through to the data parse.
            SelroLin.ReqError error = null;
            try
            {
                error = JsonUtility.FromJson<SelroLin.ReqError>(strresult);
            }
            catch
            {
            }
            if (error != null && error.errors != null && error.errors.code != 0)
            {
                // Codes 4, 6, 7 and 9 end at once without a retry; other nonzero codes retry like
                // network failures. Code 4 signs the user out, and the popup's OK runs GameFinish.
                switch (error.errors.code)
                {
                    case 4: // User maybe connect from multiple device or local data maybe deleted
                        SignOut();
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok")
                            , gameUIMgr.GameFinish);
                        CoverMgr.CoverRelease();
                        yield break;
                    case 7:
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_nomaterials"), -1, null, null);
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 6: // invalid json data
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null, null);
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 9:
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1, null, null);
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    default:
                        if (k < I_RETRY)
                        {
                            continue;
                        }
                        else
                        {
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                            CoverMgr.CoverRelease();
                            bLoading = false;
                            yield break;
                        }
                }
            }

            // The success body reuses jIdLvBody: dataId is the target's new owned count and dataLv
            // is the material's, as written back below.
            try
            {
                data = JsonUtility.FromJson<SelroLin.jIdLvBody>(strresult);
            }
            catch (System.Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);

                if (k < I_RETRY)
                {
                    continue;
                }
                else
                {
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null, null);
                    CoverMgr.CoverRelease();
                    bLoading = false;
                    yield break;
                }
            }

            // Negative counts are treated as invalid data and retried.
            if (data == null || data.dataId < 0 || data.dataLv < 0)
            {
                if (k < I_RETRY)
                {
                    continue;
                }
                else
                {
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1, null, null);
                    CoverMgr.CoverRelease();
                    bLoading = false;
                    yield break;
                }
            }

            // succeed case
            break;
        }

        // The server's counts replace the local ones and are stored through connectDBMgr before
        // the views refresh.
        DataMgr.Instance.gearDataList[index].IHave = data.dataId;
        DataMgr.Instance.gearDataList[imatindex].IHave = data.dataLv;
        connectDBMgr.UpdateGearData(DataMgr.Instance.gearDataList[index].ID, DataMgr.Instance.gearDataList[index].IHave, false);
        connectDBMgr.UpdateGearData(DataMgr.Instance.gearDataList[imatindex].ID, DataMgr.Instance.gearDataList[imatindex].IHave, false);

        // Only the target's type tab is recomputed; if that tab is on screen, its cells are
        // redrawn.
        ReInitComposeDatas(DataMgr.Instance.gearDataList[index].GType);
        ReInitGearItem(index);
        ReInitGearItem(imatindex);

        // Same filler and empty-notice rule as ReInitGearItems, run only when bchange said the set
        // of owned gear could change.
        if (bchange)
        {
            int icount = 0;
            for (int i = 0; i < DataMgr.Instance.gearDataList.Length; i++)
            {
                if (DataMgr.Instance.gearDataList[i].IHave > 0)
                {
                    icount++;
                }
            }

            int irepos = (icount - 1) % gridGear.maxPerLine + 1;
            for (int i = 1; i < gridGear.maxPerLine; i++)
            {
                gearEmptyItemList[i].gameObject.SetActive(i >= irepos);
            }
            goGearEmpty.SetActive(icount == 0);
            gridGear.gameObject.SetActive(icount > 0);
            gridGear.repositionNow = true;
            svGear.ResetPosition();
            svGear.enabled = icount > 25;
        }

        // Counts the compose for the daily quest and refreshes that quest item; a new highest
        // BaseStar also refreshes the achievement list.
        DataMgr.dailyData.EquipUp++;
        dailyQuestMgr.ReInitItem(16);

        if (DataMgr.Instance.gearDataList[index].BaseStar > DataMgr.playData.HighestEquipLv)
        {
            DataMgr.playData.HighestEquipLv = DataMgr.Instance.gearDataList[index].BaseStar;

            achieveMgr.ReInitItem(10);
        }

        CoverMgr.CoverRelease();
        bLoading = false;
    }
    #endregion
    #region BtnGearSelect

    /// <summary>
    /// Shows the select items that match ptype and gtype and have at least one free copy (IHave -
    /// EquipCount &gt; 0). The entry whose ID equals iequipindex is shown whatever its counts and
    /// is marked through SetSetNow. Scrolling is enabled above 20 shown items, and the empty notice
    /// appears when none are shown.
    /// </summary>
    public void OpenGearSelect(int ptype, int gtype, int iequipindex)
    {
        iBefGearSelect = iequipindex;

        int icount = 0;
        for (int i = 0; i < DataMgr.Instance.gearDataList.Length; i++)
        {
            if (DataMgr.Instance.gearDataList[i].ID == iequipindex)
            {

            }
            else if (DataMgr.Instance.gearDataList[i].PType != ptype
                || DataMgr.Instance.gearDataList[i].GType != gtype
                || DataMgr.Instance.gearDataList[i].IHave - DataMgr.Instance.gearDataList[i].EquipCount <= 0)
            {
                gearSelectItemList[i].gameObject.SetActive(false);
                continue;
            }

            gearSelectItemList[i].gameObject.SetActive(true);
            gearSelectItemList[i].SetSetNow(DataMgr.Instance.gearDataList[i].ID == iequipindex);
            icount++;
        }
        gridGearSelect.repositionNow = true;
        svGearSelect.ResetPosition();
        svGearSelect.enabled = icount > 20;
        goGearSelectEmpty.SetActive(icount == 0);

        gameUIMgr.OpenGearSelect();
    }

    IEnumerator ResetPositionSvSelect()
    {
        yield return null;
        svGearSelect.ResetPosition();
        yield break;
    }

    public void CloseGearSelect()
    {

    }

    /// <summary>
    /// Choosing the gear already given as iequipindex only closes the list; any other choice passes
    /// its gearDataList index to charMgr.SetGear.
    /// </summary>
    public void BtnGearSelectPressed(int index)
    {
        if (DataMgr.Instance.gearDataList[index].ID != iBefGearSelect)
        {
            charMgr.SetGear(index);
        }

        gameUIMgr.CloseGearSelectOnly();
    }
    #endregion
    #region BtnEquipBax

    /// <summary>
    /// Labels each box row from Global.arStrEBoxName and each of the 15 result cells with a gear
    /// name and icon. The cells form 3 rows of 5: cell j * 5 + i shows gear ID j * 5 + i, so row 2,
    /// column 3 is both cell and ID 13.
    /// </summary>
    void InitEquipBoxGet()
    {
        for (int i = 0; i < arEquipBoxItem.Length; i++)
        {
            arEquipBoxItem[i].SetName(LocalizationText.GetText(Global.arStrEBoxName[i]));
        }

        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                int idataindex = j * 5 + i;
                int igearindex = DataMgr.Instance.arIGearIDToIndex[idataindex];
                arEquipGetItem[idataindex].SetInfoEquip(DataMgr.Instance.gearDataList[igearindex].Name,
                    DataMgr.Instance.gearDataList[igearindex].Path);
            }
        }
    }

    /// <summary>
    /// Shows the current counts of the nine box kinds; the open button is enabled only when their
    /// total is above zero.
    /// </summary>
    public void BtnEBoxPressed()
    {
        arEquipBoxItem[0].SetInfoEBox(0, DataMgr.equipData.ABox);
        arEquipBoxItem[1].SetInfoEBox(1, DataMgr.equipData.TBox);
        arEquipBoxItem[2].SetInfoEBox(2, DataMgr.equipData.DBox);
        arEquipBoxItem[3].SetInfoEBox(3, DataMgr.equipData.HBox);
        arEquipBoxItem[4].SetInfoEBox(4, DataMgr.equipData.WeaponBox);
        arEquipBoxItem[5].SetInfoEBox(5, DataMgr.equipData.ArmorBox);
        arEquipBoxItem[6].SetInfoEBox(6, DataMgr.equipData.NecklaceBox);
        arEquipBoxItem[7].SetInfoEBox(7, DataMgr.equipData.RingBox);
        arEquipBoxItem[8].SetInfoEBox(8, DataMgr.equipData.EarBox);

        bool ismore = (DataMgr.equipData.ABox
            + DataMgr.equipData.TBox
            + DataMgr.equipData.DBox
            + DataMgr.equipData.HBox
            + DataMgr.equipData.WeaponBox
            + DataMgr.equipData.ArmorBox
            + DataMgr.equipData.NecklaceBox
            + DataMgr.equipData.RingBox
            + DataMgr.equipData.EarBox) > 0;

        btnEquipOpen.IsEnabled = ismore;

        gameUIMgr.OpenPopupEquipBox();
    }

    /// <summary>
    /// bLoading blocks presses before Start ends and while a server coroutine runs; with no
    /// network, a popup is shown instead of starting.
    /// </summary>
    public void BtnOpenEBoxPressed()
    {
        if (bLoading)
            return;

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
            return;
        }

        bLoading = true;
        CoverMgr.CoverHold();
        StartCoroutine(EquipGet());
    }

    /// <summary>
    /// Rolls the boxes locally, posts the tally with the box counts, and on success takes the
    /// server's owned totals for gear IDs 0..14. It then zeroes the boxes, stores gear and box
    /// data, and shows the results popup.
    /// </summary>
    IEnumerator EquipGet()
    {
        // All boxes are rolled first into one 15-cell tally shared across kinds. This happens
        // once, before the retry loop, so every attempt posts the same result.
        int[] ariget = OpenEquipBox(0, DataMgr.equipData.ABox, null);
        ariget = OpenEquipBox(1, DataMgr.equipData.TBox, ariget);
        ariget = OpenEquipBox(2, DataMgr.equipData.DBox, ariget);
        ariget = OpenEquipBox(3, DataMgr.equipData.HBox, ariget);
        ariget = OpenEquipBox(4, DataMgr.equipData.WeaponBox, ariget);
        ariget = OpenEquipBox(5, DataMgr.equipData.ArmorBox, ariget);
        ariget = OpenEquipBox(6, DataMgr.equipData.NecklaceBox, ariget);
        ariget = OpenEquipBox(7, DataMgr.equipData.RingBox, ariget);
        ariget = OpenEquipBox(8, DataMgr.equipData.EarBox, ariget);

        Debug.Log("SvPostOpenEBox Begin");

        gameUIMgr.CheckNetwork();
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }

        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        SelroLin.sEquipData data = null;

        for (int k = 0; k <= I_RETRY; k++)
        {
            string strAccessToken = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0
                || string.IsNullOrEmpty(strAccessToken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null, null);
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            UnityWebRequest request = new UnityWebRequest("https://game.example/api/v1/data/gear/openebox", "POST");
            // The body carries the tally and the box counts that were opened.
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(new SelroLin.sEquipData(ariget
                , DataMgr.equipData.ABox
                , DataMgr.equipData.TBox
                , DataMgr.equipData.DBox
                , DataMgr.equipData.HBox
                , DataMgr.equipData.WeaponBox
                , DataMgr.equipData.ArmorBox
                , DataMgr.equipData.NecklaceBox
                , DataMgr.equipData.RingBox
                , DataMgr.equipData.EarBox))));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", strAccessToken);
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.Send();
            if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                request.Dispose();

                if (k < I_RETRY)
                {
                    continue;
                }
                else
                {
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"), -1, null, null);
                    CoverMgr.CoverRelease();
                    bLoading = false;
                    yield break;
                }
            }

            string strresult = request.downloadHandler.text.Trim();
            Debug.Log("================RESULT_START================");
            Debug.Log(strresult);
            Debug.Log("================RESULT_END================");
            request.Dispose();

            SelroLin.ReqError error = null;
            try
            {
                error = JsonUtility.FromJson<SelroLin.ReqError>(strresult);
            }
            catch
            {
            }
            // Same error handling as composing, except that code 7 offers a way to the diamond
            // shop.
            if (error != null && error.errors != null && error.errors.code != 0)
            {
                switch (error.errors.code)
                {
                    case 4: // User maybe connect from multiple device or local data maybe deleted
                        SignOut();
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok")
                            , gameUIMgr.GameFinish);
                        CoverMgr.CoverRelease();
                        yield break;
                    case 7: // no dia in user
                        gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia")
                            , 1
                            , LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok")
                            , gameUIMgr.GoToShopDia, null);
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 6: // invalid json data
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null, null);
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 9:
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1, null, null);
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    default:
                        if (k < I_RETRY)
                        {
                            continue;
                        }
                        else
                        {
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                            CoverMgr.CoverRelease();
                            bLoading = false;
                            yield break;
                        }
                }
            }

            try
            {
                data = JsonUtility.FromJson<SelroLin.sEquipData>(strresult);
            }
            catch (System.Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);

                if (k < I_RETRY)
                {
                    continue;
                }
                else
                {
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                    CoverMgr.CoverRelease();
                    bLoading = false;
                    yield break;
                }
            }

            // A null parse result is retried like other invalid data.
            if (data == null)
            {
                if (k < I_RETRY)
                {
                    continue;
                }
                else
                {
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                    CoverMgr.CoverRelease();
                    bLoading = false;
                    yield break;
                }
            }

            // succeed case
            break;
        }

        Debug.Log("SvPostOpenEBox Finished");

        //set gear
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[0]].IHave = data.TWeapon;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[1]].IHave = data.TArmor;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[2]].IHave = data.TNecklace;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[3]].IHave = data.TRing;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[4]].IHave = data.TEar;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[5]].IHave = data.DWeapon;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[6]].IHave = data.DArmor;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[7]].IHave = data.DNecklace;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[8]].IHave = data.DRing;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[9]].IHave = data.DEar;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[10]].IHave = data.HWeapon;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[11]].IHave = data.HArmor;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[12]].IHave = data.HNecklace;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[13]].IHave = data.HRing;
        DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[14]].IHave = data.HEar;
        // Box counts are zeroed before UpdateEquipData stores them below.
        gameMgr.SetEquipBoxZero(); //set equipbox 0

        // Above 6 such cells, the result list becomes scrollable.
        int itypecnt = 0; //equip box open type cnt (column cnt, 15)
        //set equip get panel
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                int idataindex = j * 5 + i;
                int igearindex = DataMgr.Instance.arIGearIDToIndex[idataindex];

                // Uses the same j * 5 + i order as InitEquipBoxGet, so the cell, tally index and
                // gear ID all match.
                arEquipGetItem[idataindex].SetCount(ariget[idataindex]);
                if (ariget[idataindex] > 0)
                {
                    itypecnt++;
                }
                connectDBMgr.UpdateGearData(DataMgr.Instance.gearDataList[igearindex].ID, DataMgr.Instance.gearDataList[igearindex].IHave, false);
            }
        }
        // Compose material counts are now stale; the compose tab recomputes them on its next
        // visit.
        SetReInitCompose();
        ReInitGearItems();
        connectDBMgr.UpdateEquipData(DataMgr.equipData, false);
        //show equip get panel
        gameUIMgr.ClosePopupEquipBoxOnly();
        // The result group stays hidden while the popup opens and is shown a frame later.
        // Positions are reset again after another frame so the table's reposition has been
        // applied.
        goGroupEGet.SetActive(false);
        gameUIMgr.OpenPopupEquipGet();
        yield return null;
        ptcEquipGet.Play();
        goGroupEGet.SetActive(true);
        svEquipGet.ResetPosition();
        tblEquipGetAll.repositionNow = true; //tblEquipGet is in this gameObject
        yield return null;
        svEquipGet.ResetPosition();
        svEquipGet.enabled = itypecnt > 6;
        // A realtime wait keeps the cover up for half a second even when timeScale is 0.
        yield return new WaitForSecondsRealtime(0.5f);
        // Raised again after the popup settles; the flag is only read when the compose tab is next
        // opened.
        SetReInitCompose();

        CoverMgr.CoverRelease();
        bLoading = false;
    }

    /// <summary>
    /// Adds ieboxcnt rolls of one box kind to the 15-cell tally, creating the tally when it is
    /// null; a count below 1 returns it unchanged. arIEBoxProbPart (columns) and arIEBoxProbPos
    /// (rows) hold weights out of 1000. Each is walked by subtracting every weight in turn from a
    /// 0..999 roll until the roll falls below one.
    /// </summary>
    int[] OpenEquipBox(int ieboxtype, int ieboxcnt, int[] ariget)
    {
        if (ariget == null)
        {
            ariget = new int[15];
        }
        if (ieboxcnt < 1)
        {
            return ariget;
        }

        switch (ieboxtype)
        {
            // Kind 0 picks a column and then a row. For example, with column weights 600 and 400,
            // a roll of 750 fails 600, becomes 150 and picks column 1. If no row is picked, the
            // search goes on to later columns with the reduced column roll, and a box that picks
            // nothing adds nothing.
            case 0: //All
                bool bsucc = false;
                for (int i = 0; i < ieboxcnt; i++)
                {
                    bsucc = false;
                    int iprob = Random.Range(0, 1000);
                    for (int j = 0; j < DataMgr.constData.arIEBoxProbPart.Length; j++)
                    {
                        if (iprob < DataMgr.constData.arIEBoxProbPart[j])
                        {
                            int ipos = Random.Range(0, 1000);
                            for (int k = 0; k < DataMgr.constData.arIEBoxProbPos.Length; k++)
                            {
                                if (ipos < DataMgr.constData.arIEBoxProbPos[k])
                                {
                                    ariget[k * 5 + j]++;
                                    bsucc = true;
                                    break;
                                }
                                ipos -= DataMgr.constData.arIEBoxProbPos[k];
                            }

                            if (bsucc)
                                break;
                        }
                        iprob -= DataMgr.constData.arIEBoxProbPart[j];
                    }
                }
                break;
            case 1: //T
            case 2: //D
            case 3: //H
                // Kinds 1..3 fix the row (T, D and H as 0, 1 and 2) and roll only the column.
                int irow = ieboxtype - 1;
                for (int i = 0; i < ieboxcnt; i++)
                {
                    int iprob = Random.Range(0, 1000);
                    for (int j = 0; j < DataMgr.constData.arIEBoxProbPart.Length; j++)
                    {
                        if (iprob < DataMgr.constData.arIEBoxProbPart[j])
                        {
                            ariget[irow * 5 + j]++;
                            break;
                        }
                        iprob -= DataMgr.constData.arIEBoxProbPart[j];
                    }
                }
                break;
            case 4: //WP
            case 5: //AR
            case 6: //NK
            case 7: //RN
            case 8: //ER
                // Kinds 4..8 fix the column and roll only the row.
                int icol = ieboxtype - 4;
                for (int i = 0; i < ieboxcnt; i++)
                {
                    int iprob = Random.Range(0, 1000);
                    for (int j = 0; j < DataMgr.constData.arIEBoxProbPos.Length; j++)
                    {
                        if (iprob < DataMgr.constData.arIEBoxProbPos[j])
                        {
                            ariget[j * 5 + icol]++;
                            break;
                        }
                        iprob -= DataMgr.constData.arIEBoxProbPos[j];
                    }
                }
                break;
            default:
                // An unknown kind replaces the tally with zeros, dropping earlier rolls.
                ariget = new int[15];
                break;
        }

        return ariget;
    }
    #endregion

    /// <summary>
    /// Ends the Firebase session when a default auth instance exists, then clears local prefs
    /// through Global.ResetPrefs.
    /// </summary>
    private void SignOut()
    {
        Firebase.Auth.FirebaseAuth auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
        if (auth != null)
        {
            auth.SignOut();
        }

        Global.ResetPrefs();
    }
}
