/*
 * Runs the dungeon screen. It keeps an entry-ticket count that refills on a timer, lists dungeon
 * types and difficulties, starts and ends runs through GameMgr, and reports cleared runs to the
 * server. Start wires up the type buttons and party slots and launches a once-per-second coroutine
 * that ticks the refill countdown held in ltDgJoinTime, while DecreaseTime credits time spent
 * away. A difficulty press checks the network and the ticket count, then StartDungeon hands
 * control to GameMgr; DgJoinSuccess or DgJoinFail then sets up or abandons the run, and bLoading
 * blocks further presses in between. FinishDungeon turns the clear count gathered by AddClear into
 * a result popup and a retried POST whose reply updates the equipment box data. Event runs follow
 * the same path through the Ev methods, with their own result popup.
 */
using Firebase.Auth;
using ScottGarland;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using SelroLin;

/// <summary>
/// Shared state lives in DataMgr's static playData, dailyData and constData as well as in this
/// component. The ticket count is written straight to DataMgr.playData.DgJoin and is capped at
/// DataMgr.Instance.DGMaxJoin wherever it grows.
/// </summary>
public class DungeonMgr : MonoBehaviour
{
    /// <summary>
    /// Number of retries after the first attempt in the server posts. Their loops run i from 0 to
    /// I_RETRY inclusive, so each post is tried at most four times.
    /// </summary>
    protected const int I_RETRY = 3;

    [Header("Manager Component")]
    [SerializeField]
    protected ConnectDBMgr connectDBMgr;
    [SerializeField]
    protected GameUIMgr gameUIMgr;
    [SerializeField]
    protected GameMgr gameMgr;
    [SerializeField]
    protected AchieveMgr achieveMgr;
    [SerializeField]
    protected DailyQuestMgr dailyQuestMgr;

    public readonly int iIndex0 = 0;
    public readonly int iIndex1 = 1;
    public readonly int iIndex2 = 2;
    public readonly int iIndex3 = 3;
    public readonly int iIndex4 = 4;
    public readonly int iIndex5 = 5;
    public readonly int iIndex6 = 6;
    public readonly int iIndex7 = 7;
    public readonly int iIndex8 = 8;
    public readonly int iIndex9 = 9;
    public readonly int iIndex10 = 10;
    public readonly int iIndex11 = 11;

    [Space(5)]

    [Header("UI")]
    [SerializeField]
    protected UILabel lblJoinCnt;
    [SerializeField]
    protected UILabel lblJoinTime;

    [SerializeField]
    protected UILabel lblDgCon;
    [SerializeField]
    protected GameObject groupDgType;
    [SerializeField]
    protected GameObject groupDgDiff;
    [SerializeField]
    protected GameObject groupDgDiffMenu;
    [SerializeField]
    protected UILabel lblDgDiffName;
    [SerializeField]
    protected UISprite sprDgDiffIcon;
    [SerializeField]
    protected UILabel lblEnterCnt;
    [SerializeField]
    private GameObject goBtnEvDg;
    [SerializeField]
    private UILabel lblEvDgName;
    [SerializeField]
    private UILabel lblEvDgLimit;

    [SerializeField]
    protected UIReuseGrid rgridDgDiff;
    [SerializeField]
    protected Transform trfTblDgDiff;
    /// <summary>
    /// Difficulty row components under trfTblDgDiff. They are gathered the first time the
    /// difficulty list opens and are null until then, which is why Localization checks this array.
    /// </summary>
    private DgDiffItem[] arDgDiffItem;

    [Space(5)]

    [Header("Dg Play")]
    [SerializeField]
    protected UISprite sprDgPlayIcon;
    [SerializeField]
    protected UILabel lblDgPlayName;
    [SerializeField]
    protected UILabel lblDgPlayDiff;
    [SerializeField]
    protected UILabel lblDgPlayTime;
    [SerializeField]
    protected UILabel lblDgPlayRewArtf;
    [SerializeField]
    protected UITable tblDgPlayRewArtf;
    [SerializeField]
    protected UISprite sprDgPlayRewEBox;
    [SerializeField]
    protected UILabel lblDgPlayRewEBox;
    [SerializeField]
    protected UITable tblDgPlayRewEBox;

    [Space(5)]

    [Header("Dg Result")]
    [SerializeField]
    protected UISprite sprDgResultIcon;
    [SerializeField]
    protected UILabel lblDgResultName;
    [SerializeField]
    protected UILabel lblDgResultDiff;
    [SerializeField]
    protected UILabel lblDgResultSubType;
    [SerializeField]
    protected UITable tblDgResultInfo;
    [SerializeField]
    protected UILabel lblDgResultArtf;
    [SerializeField]
    protected UILabel lblDgResultEBox;
    [SerializeField]
    protected UISprite sprDgResultEBox;
    [SerializeField]
    protected UITable tblDgResult;
    [SerializeField]
    protected UILabel lblDgResultSucc;
    [SerializeField]
    protected UILabel lblDgResultFail;
    [SerializeField]
    protected UILabel lblDgResultFailCon;
    [SerializeField]
    protected GameObject groupResultSucc;
    [SerializeField]
    protected GameObject groupResultFail;

    [Space(5)]

    [Header("Ev Dg Result")]
    [SerializeField]
    protected UISprite sprEvDgResultIcon;
    [SerializeField]
    protected UILabel lblEvDgResultTitle;
    [SerializeField]
    protected UITable tblEvDgResultChaos;
    [SerializeField]
    protected UILabel lblEvDgResultChaos;
    [SerializeField]
    protected UILabel lblEvDgResultFailCon;
    [SerializeField]
    protected GameObject groupEvResultSucc;
    [SerializeField]
    protected GameObject groupEvResultFail;

    [Space(5)]

    [Header("Dg Item")]
    [SerializeField]
    protected DungeonItem[] arDgItem;
    [SerializeField]
    protected AudioSource asCommon;

    [Space(5)]

    [Header("Char Item")]
    [SerializeField]
    protected Transform trfDgChar;
    [SerializeField]
    protected UITable tblDgChar;
    [SerializeField]
    protected GameObject prfDgCharItem;
    /// <summary>
    /// Eight party slot views built by CreateItems. Slot i shows dgCharList[i], so the two must
    /// stay index-aligned for UpdateDgChar.
    /// </summary>
    protected DgCharItem[] arDgCharItem;
    /// <summary>
    /// Level-1 snapshot of the battle party, rebuilt by ReCalcDgChar at each run start. Its
    /// CurHpBattle values are overwritten during a run through UpdateDgChar.
    /// </summary>
    protected List<sCharData> dgCharList;

    /// <summary>
    /// True while a run is in progress; LoopDgPlayTime stops at its next tick once this turns
    /// false.
    /// </summary>
    protected bool bDungeon;
    /// <summary>
    /// Marks the current run as an event run, which keeps LoopDgPlayTime from counting down at all.
    /// </summary>
    protected bool bEventDungeon;
    /// <summary>
    /// Blocks BtnDgDiffPressed while true. It is set in Awake, cleared at the end of Start, set
    /// again when a difficulty is pressed, and cleared by DgJoinSuccess, DgJoinFail, the no-ticket
    /// branch or OpenDgTypeDiff(true).
    /// </summary>
    protected bool bLoading = true;

    /// <summary>
    /// Selects the dungeon type in the DataMgr lists and the Global arrays for every step of a run.
    /// </summary>
    protected int iDgTypeIndex;
    /// <summary>
    /// Type the difficulty grid was last built for. It starts at -1 so that the first OpenDgDiff
    /// always builds the grid.
    /// </summary>
    protected int iBefDgTypeIndex = -1;
    /// <summary>
    /// Set once the reusable grid and its row components have been initialised.
    /// </summary>
    protected bool bInitDiff;
    /// <summary>
    /// Zero-based difficulty chosen in BtnDgDiffPressed; the player sees it as iDgDiff + 1.
    /// </summary>
    protected int iDgDiff;

    /// <summary>
    /// Number of AddClear calls in the current run, reset by StartDungeon. FinishDungeon treats any
    /// value above zero as a successful run.
    /// </summary>
    protected int iDgClear;

    /// <summary>
    /// Seconds left in a normal run; LoopDgPlayTime resets it to 90 and takes one off per second.
    /// </summary>
    protected int iDgTick = 90;
    /// <summary>
    /// Ticket refill countdown in seconds. A LeftTime below 1 means nothing is counting:
    /// LoopShowEvent skips it, and DgJoinSuccess restarts it.
    /// </summary>
    protected LeftTimeData ltDgJoinTime;
    private UIAtlas atlasDgIcon;

    /// <summary>
    /// Loads the refill countdown before Start so that DecreaseTime and StartDungeon can use it.
    /// DecreaseTime retries the same load if this one leaves it null.
    /// </summary>
    protected void Awake()
    {
        bLoading = true;

        if (ltDgJoinTime == null)
        {
            ltDgJoinTime = connectDBMgr.GetLeftTimeDataOne(3, 1);
        }
    }

    /// <summary>
    /// The icon atlas is fetched first because OpenDgDiff later passes it to every difficulty row.
    /// bLoading stays true until all of these steps have run, so difficulty presses made during
    /// setup are ignored.
    /// </summary>
    protected void Start()
    {
        LoadAssetDgIcon();

        SetDgItem();
        CreateItems();
        SetDgJoin();
        gameUIMgr.CloseDgDiff();

        StartCoroutine(LoopShowEvent());

        Localization();

        bLoading = false;
    }

    /// <summary>
    /// Refreshes the fixed label texts and forwards the call to every child item. Each array is
    /// null-checked because the arrays are filled at different points of setup.
    /// </summary>
    public void Localization()
    {
        lblEnterCnt.text = LocalizationText.GetText("all_entercnt");
        lblDgCon.text = LocalizationText.GetText("msg_dgnotlv");
        lblDgResultSucc.text = LocalizationText.GetText("all_clear");
        lblDgResultFail.text = LocalizationText.GetText("all_fail");
        lblDgResultFailCon.text = LocalizationText.GetText("all_morechar");

        lblEvDgResultFailCon.text = LocalizationText.GetText("all_morechar");

        if (arDgItem != null)
        {
            for (int i = 0; i < arDgItem.Length; i++)
            {
                arDgItem[i].Localization();
            }
        }

        if (arDgDiffItem != null)
        {
            for (int i = 0; i < arDgDiffItem.Length; i++)
            {
                arDgDiffItem[i].Localization();
            }
        }

        if (arDgCharItem != null)
        {
            for (int i = 0; i < arDgCharItem.Length; i++)
            {
                arDgCharItem[i].Localization();
            }
        }
    }

    /// <summary>
    /// Caches the dungeon icon atlas that OpenDgDiff hands to each difficulty row.
    /// </summary>
    public void LoadAssetDgIcon()
    {
        atlasDgIcon = DataMgr.Instance.GetAtlasDgIcon();
    }

    /// <summary>
    /// Credits tickets for itime seconds spent away from the game. When itime is greater than the
    /// time needed to fill every missing ticket, the count is set to full and the countdown stops.
    /// Otherwise one ticket is added per full DG_TimeJoin. For example, with DG_TimeJoin 600 and
    /// itime 1500, two tickets are added and LeftTime goes down by the remaining 300, with one more
    /// ticket if that runs it out.
    /// </summary>
    public void DecreaseTime(int itime)
    {
        if (ltDgJoinTime == null)
        {
            ltDgJoinTime = connectDBMgr.GetLeftTimeDataOne(3, 1);
        }

        if (ltDgJoinTime != null)
        {
            // Number of missing tickets. Zero or less means the count is already full, and only
            // the label is reset.
            int icheckt = DataMgr.Instance.DGMaxJoin - DataMgr.playData.DgJoin;
            Debug.Log("DecreaseTime - Dungeon: " + DataMgr.playData.DgJoin + " / " + DataMgr.Instance.DGMaxJoin + " ::: " + itime);
            if (icheckt > 0)
            {
                // Time needed to refill every missing ticket; for example, 3 missing at 600 each
                // is 1800 seconds.
                int ireducett = DataMgr.constData.DG_TimeJoin * icheckt;

                // Only a strictly longer absence takes this branch. With 3 missing, DG_TimeJoin
                // 600 and itime exactly 1800, the else branch runs instead: iresttime is 3 and
                // nothing is taken off LeftTime, so the same three tickets are added while the
                // countdown keeps its time.
                if (ireducett < itime)
                {
                    DataMgr.playData.DgJoin += icheckt;
                    if (DataMgr.playData.DgJoin > DataMgr.Instance.DGMaxJoin)
                    {
                        DataMgr.playData.DgJoin = DataMgr.Instance.DGMaxJoin;
                    }

                    ltDgJoinTime.LeftTime = 0;
                }
                else
                {
                    // A zero or negative away time leaves both the count and the countdown
                    // unchanged.
                    if (itime > 0)
                    {
                        int iresttime = itime / DataMgr.constData.DG_TimeJoin;
                        ltDgJoinTime.LeftTime -= itime - (DataMgr.constData.DG_TimeJoin * iresttime);
                        // If the remainder runs the countdown out, one more ticket is granted and
                        // the leftover carries into the next interval.
                        if (ltDgJoinTime.LeftTime < 1)
                        {
                            iresttime++;
                            ltDgJoinTime.LeftTime += DataMgr.constData.DG_TimeJoin;
                        }
                        DataMgr.playData.DgJoin += iresttime;
                        if (DataMgr.playData.DgJoin > DataMgr.Instance.DGMaxJoin)
                        {
                            DataMgr.playData.DgJoin = DataMgr.Instance.DGMaxJoin;
                        }
                    }
                }

                // Splits LeftTime into hours, minutes and seconds. For example, 3725 gives 1 hour
                // with 125 seconds left, then 2 minutes 5 seconds, shown as (01:02:05). The #,00
                // pattern pads hours to two digits and adds group separators past 999. The same
                // split is repeated wherever the label is redrawn.
                if (ltDgJoinTime.LeftTime <= 0)
                {
                    lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", 0, 0, 0);
                }
                else
                {
                    int ihour = 0;
                    int ishour = ltDgJoinTime.LeftTime;
                    if (ltDgJoinTime.LeftTime >= 3600)
                    {
                        ihour = ltDgJoinTime.LeftTime / 3600;
                        ishour -= ihour * 3600;
                    }
                    int iminute = ishour / 60;
                    int isecond = ishour % 60;
                    lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", ihour, iminute, isecond);
                }
            }
            else
            {
                lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", 0, 0, 0);
            }

            // Redraws the ticket count after any change above.
            SetDgJoin();
        }
    }

    /// <summary>
    /// Writes the countdown back through ConnectDBMgr; bnothread is passed on unchanged.
    /// </summary>
    public void SaveLeftTime(bool bnothread = false)
    {
        connectDBMgr.UpdateLeftTimeData(ltDgJoinTime, bnothread);
    }

    /// <summary>
    /// Ticks the refill countdown once per real-time second, so it keeps running when
    /// Time.timeScale changes. The loop never ends; it lives as long as this component's
    /// coroutines.
    /// </summary>
    protected IEnumerator LoopShowEvent()
    {
        while (true)
        {
            yield return new WaitForSecondsRealtime(1f);

            // A stopped countdown (LeftTime below 1) is left alone. It only becomes positive again
            // through DgJoinSuccess, EvDgJoinSuccess or the partial branch of DecreaseTime.
            if (ltDgJoinTime != null && ltDgJoinTime.LeftTime > 0)
            {
                ltDgJoinTime.LeftTime--;
                // When the countdown expires, one ticket is added. If that pushes DgJoin past
                // DGMaxJoin, the count is capped and the countdown stops; otherwise a new interval
                // starts. Reaching the cap exactly still starts another interval: with a cap of 5,
                // going from 4 to 5 restarts the countdown, and its next expiry is clamped back to
                // 5 and stops it.
                if (ltDgJoinTime.LeftTime <= 0)
                {
                    DataMgr.playData.DgJoin++;
                    if (DataMgr.playData.DgJoin > DataMgr.Instance.DGMaxJoin)
                    {
                        DataMgr.playData.DgJoin = DataMgr.Instance.DGMaxJoin;
                        ltDgJoinTime.LeftTime = 0;
                        lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", 0, 0, 0);
                    }
                    else
                    {
                        ltDgJoinTime.LeftTime = DataMgr.constData.DG_TimeJoin;
                        int ihour = 0;
                        int ishour = ltDgJoinTime.LeftTime;
                        if (ltDgJoinTime.LeftTime >= 3600)
                        {
                            ihour = ltDgJoinTime.LeftTime / 3600;
                            ishour -= ihour * 3600;
                        }
                        int iminute = ishour / 60;
                        int isecond = ishour % 60;
                        lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", ihour, iminute, isecond);
                    }

                    SetDgJoin();
                }
                else
                {
                    int ihour = 0;
                    int ishour = ltDgJoinTime.LeftTime;
                    if (ltDgJoinTime.LeftTime >= 3600)
                    {
                        ihour = ltDgJoinTime.LeftTime / 3600;
                        ishour -= ihour * 3600;
                    }
                    int iminute = ishour / 60;
                    int isecond = ishour % 60;
                    lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", ihour, iminute, isecond);
                }
            }
        }
    }

    /// <summary>
    /// Starts the 90-second run timer coroutine.
    /// </summary>
    public void CheckDgPlayTime()
    {
        StartCoroutine(LoopDgPlayTime());
    }

    /// <summary>
    /// Counts iDgTick down once per second while a normal run is active. If bDungeon turns false,
    /// the coroutine exits without a result. For an event run the loop never starts, iDgTick stays
    /// at 90 and EnemyWin is not called.
    /// </summary>
    protected IEnumerator LoopDgPlayTime()
    {
        iDgTick = 90;
        int ilefttime = iDgTick;
        lblDgPlayTime.text = Singleton<StringMgr>.Instance.GetTimeString(ilefttime);

        while (iDgTick > 0 && bDungeon && !bEventDungeon)
        {
            yield return YieldInstructionCache.WaitForSeconds(1f);

            if (!bDungeon)
            {
                yield break;
            }

            iDgTick--;
            ilefttime = iDgTick;
            lblDgPlayTime.text = Singleton<StringMgr>.Instance.GetTimeString(ilefttime);
        }

        // Only a countdown that reached zero hands the loss to GameMgr.EnemyWin.
        if (iDgTick <= 0)
        {
            gameMgr.EnemyWin();
        }
    }

    /// <summary>
    /// Shows tickets as current/max with group separators, for example 3/5.
    /// </summary>
    public void SetDgJoin()
    {
        lblJoinCnt.text = string.Format("{0:#,0}/{1:#,0}", DataMgr.playData.DgJoin, DataMgr.Instance.DGMaxJoin);
    }

    public void BtnDgMenuPressed()
    {
        gameUIMgr.BtnBotMenuPressed(2);
    }

    /// <summary>
    /// Recomputes which difficulty rows are playable for the current type without rebuilding the
    /// grid. Row i is open when i is at most the cleared DgDiff, or when it is the next row and
    /// UpdatedAt holds a real time rather than DateTime.MinValue. With DgDiff 2, rows 0 to 2 are
    /// open, and row 3 as well once UpdatedAt is set.
    /// </summary>
    public void ReInitDgDiff()
    {
        for (int i = 0; i < rgridDgDiff.DataList.Count; i++)
        {
            bool blast = (i <= DataMgr.Instance.dgClearList[iDgTypeIndex].DgDiff);
            if(!blast && i > 0)
            {
                blast = ((i-1) == DataMgr.Instance.dgClearList[iDgTypeIndex].DgDiff 
                    && !DataMgr.Instance.dgClearList[iDgTypeIndex].UpdatedAt.Equals(DateTime.MinValue));
            }
            ((rDgDiffData)rgridDgDiff.DataList[i]).Playable = blast;
        }
        rgridDgDiff.UpdateAllCellData();
        rgridDgDiff.UpdateBounds(rgridDgDiff.DataList.Count, 80f);
    }

    /// <summary>
    /// Shows the difficulty panel for iDgTypeIndex. The grid and its row components are set up only
    /// on the first call. The rows are rebuilt only when the type differs from the last one built,
    /// so reopening the same type keeps the existing rows and playable flags.
    /// </summary>
    public void OpenDgDiff()
    {
        lblDgDiffName.text = LocalizationText.GetText(Global.arStr_DgName[iDgTypeIndex]);
        sprDgDiffIcon.spriteName = Global.arStr_DgIcon[iDgTypeIndex];

        gameUIMgr.OpenDgDiff();

        if (!bInitDiff)
        {
            bInitDiff = true;
            // Initialised with no data; the rows are added below once a type is chosen.
            rgridDgDiff.InitData(null);
            // Includes inactive children, so the rows are found even when they are hidden.
            arDgDiffItem = trfTblDgDiff.GetComponentsInChildren<DgDiffItem>(true);
            for (int i = 0; i < arDgDiffItem.Length; i++)
            {
                arDgDiffItem[i].SetDungeonMgr(this);
                arDgDiffItem[i].SetSound(asCommon);
                arDgDiffItem[i].SetAtlas(atlasDgIcon);
                arDgDiffItem[i].Localization();
            }
            rgridDgDiff.UpdateBounds(rgridDgDiff.DataList.Count, 80f);
        }


        if (iDgTypeIndex != iBefDgTypeIndex)
        {
            iBefDgTypeIndex = iDgTypeIndex;
            rgridDgDiff.ClearItem(false);
            // Adds one row per entry in the type's dungeon data, numbered i + 1. Rewards are
            // looked up by the difficulty index i alone, while the box kind comes from the type.
            // The playable flag uses the same unlock rule as ReInitDgDiff.
            for (int i = 0; i < DataMgr.Instance.dungeonDataWList[iDgTypeIndex].Count; i++)
            {
                bool blast = (i <= DataMgr.Instance.dgClearList[iDgTypeIndex].DgDiff);
                if (!blast && i > 0)
                {
                    blast = ((i - 1) == DataMgr.Instance.dgClearList[iDgTypeIndex].DgDiff
                        && !DataMgr.Instance.dgClearList[iDgTypeIndex].UpdatedAt.Equals(DateTime.MinValue));
                }

                rDgDiffData data = new rDgDiffData(
                                            i + 1
                                            , DataMgr.Instance.dungeonDataWList[iDgTypeIndex][i].SubType
                                            , DataMgr.Instance.GetDgRewArtf(i).ToStringFormat()
                                            , DataMgr.Instance.GetDgRewEBox(i)
                                            , Global.arI_DgRewEBox[iDgTypeIndex]
                                            , blast
                                            );
                rgridDgDiff.AddItem(data, false);
            }
            rgridDgDiff.UpdateAllCellData();
            rgridDgDiff.UpdateBounds(rgridDgDiff.DataList.Count, 80f);
        }
    }

    public void CloseDgDiff()
    {
        gameUIMgr.CloseDgDiff();
    }

    /// <summary>
    /// Passing true switches from the type list to the difficulty list and also clears bLoading;
    /// passing false switches back without touching it.
    /// </summary>
    public void OpenDgTypeDiff(bool bdgdiff)
    {
        if (bdgdiff)
        {
            groupDgType.SetActive(false);
            groupDgDiff.SetActive(true);
            groupDgDiffMenu.SetActive(true);
            lblDgCon.gameObject.SetActive(false);

            bLoading = false;
        }
        else
        {
            groupDgType.SetActive(true);
            groupDgDiff.SetActive(false);
            groupDgDiffMenu.SetActive(false);
            lblDgCon.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Ignored while bLoading is set. Otherwise it checks reachability first, then claims bLoading
    /// and either reports that there are no tickets or records the difficulty and starts the run.
    /// The ticket itself is only taken in DgJoinSuccess.
    /// </summary>
    public void BtnDgDiffPressed(int idgdiff)
    {
        if (bLoading)
        {
            return;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
            return;
        }

        bLoading = true;
        Debug.Log("BtnDgDiffPressed: " + idgdiff);

        // Neither DgJoinSuccess nor DgJoinFail follows the no-ticket popup, so bLoading is cleared
        // here.
        if (DataMgr.playData.DgJoin < 1)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_nojoin"));
            bLoading = false;
        }
        else
        {
            iDgDiff = idgdiff;
            StartDungeon();
        }
    }

    /// <summary>
    /// Sets up each dungeon type button with its index, the shared sound, its name and open days,
    /// and its reward box. A button is enabled only when (open &amp; today) == today, meaning every
    /// flag in today's value is also set in that button's mask. The enable state is left as it is
    /// while DataMgr.attendData is null.
    /// </summary>
    protected void SetDgItem()
    {
        Global.Days iday = TimeUtils.GetCurDays();
        for (int i = 0; i < arDgItem.Length; i++)
        {
            arDgItem[i].SetIndex(i);
            arDgItem[i].SetDungeonMgr(this);
            arDgItem[i].SetSound(asCommon);
            arDgItem[i].SetInfo(LocalizationText.GetText(Global.arStr_DgName[i]), Singleton<StringMgr>.Instance.GetDays(Global.arDayDgOpen[i]));
            arDgItem[i].SetReward(LocalizationText.GetText(Global.arStrEBoxName[Global.arI_DgRewEBox[i]]), Global.arI_DgRewEBox[i]);
            if (DataMgr.attendData != null)
            {
                arDgItem[i].SetEnable((Global.arDayDgOpen[i] & iday) == iday);
            }
        }
    }

    /// <summary>
    /// Re-runs only the day check for every button, and does nothing until attendData exists.
    /// </summary>
    public void ReInitDgItem()
    {
        if (DataMgr.attendData == null)
        {
            return;
        }

        Global.Days iday = TimeUtils.GetCurDays();
        for (int i = 0; i < arDgItem.Length; i++)
        {
            arDgItem[i].SetEnable((Global.arDayDgOpen[i] & iday) == iday);
        }
    }

    /// <summary>
    /// Single-button form of the day check; out-of-range indices are ignored.
    /// </summary>
    protected void SetDgItem(int index)
    {
        if (index < 0 || index >= arDgItem.Length)
        {
            return;
        }

        Global.Days iday = TimeUtils.GetCurDays();
        if (DataMgr.attendData != null)
        {
            arDgItem[index].SetEnable((Global.arDayDgOpen[index] & iday) == iday);
        }
    }

    /// <summary>
    /// Selects a dungeon type and opens its difficulty list; the type stays in iDgTypeIndex for the
    /// rest of the run.
    /// </summary>
    public void BtnJoinPressed(int index)
    {
        iDgTypeIndex = index;
        OpenDgDiff();
    }

    /// <summary>
    /// Clears the win count and asks GameMgr to start, passing the ticket count before any is
    /// taken. The time sent is the countdown, or a full DG_TimeJoin when the countdown is stopped;
    /// for example, LeftTime 0 with DG_TimeJoin 600 sends 600.
    /// </summary>
    protected void StartDungeon()
    {
        iDgClear = 0;
        gameMgr.StartDungeon(iDgTypeIndex, iDgDiff, DataMgr.playData.DgJoin, ltDgJoinTime.LeftTime < 1 ? DataMgr.constData.DG_TimeJoin : ltDgJoinTime.LeftTime);
    }

    /// <summary>
    /// Takes one ticket and counts the run in the play totals, the daily record, the achievements
    /// and the daily quest. It then switches to the play panel and fills both the play panel and
    /// the result panel for the chosen type and difficulty.
    /// </summary>
    public void DgJoinSuccess()
    {
        DataMgr.playData.DgJoin--;
        DataMgr.playData.DgCount++;
        DataMgr.dailyData.DgCnt++;
        achieveMgr.ReInitItem(Global.Achieve.Dungeon);
        dailyQuestMgr.ReInitItem(Global.Daily.Dungeon);
        SetDgJoin();
        
        // A stopped countdown restarts at a full interval; for example, DG_TimeJoin 600 shows
        // (00:10:00). A running countdown keeps its time.
        if (ltDgJoinTime.LeftTime < 1)
        {
            ltDgJoinTime.LeftTime = DataMgr.constData.DG_TimeJoin;
            int ihour = 0;
            int ishour = ltDgJoinTime.LeftTime;
            if (ltDgJoinTime.LeftTime >= 3600)
            {
                ihour = ltDgJoinTime.LeftTime / 3600;
                ishour -= ihour * 3600;
            }
            int iminute = ishour / 60;
            int isecond = ishour % 60;
            lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", ihour, iminute, isecond);
        }

        groupDgType.SetActive(true);
        groupDgDiff.SetActive(false);
        groupDgDiffMenu.SetActive(false);
        lblDgCon.gameObject.SetActive(false);
        gameUIMgr.OpenPanelDgPlay();
        // Rebuilds the level-1 party snapshot and the slot views for this run.
        ReInitItems();

        sprDgPlayIcon.spriteName = Global.arStr_DgIcon[iDgTypeIndex];
        lblDgPlayName.text = LocalizationText.GetText(Global.arStr_DgName[iDgTypeIndex]);
        lblDgPlayDiff.text = string.Format(LocalizationText.GetText("all_diff"), iDgDiff + 1);
        lblDgPlayRewArtf.text = Singleton<StringMgr>.Instance.CombineAllString(new string[] { "+", DataMgr.Instance.GetDgRewArtf(iDgDiff).ToStringFormat() });
        sprDgPlayRewEBox.spriteName = Global.arStrEBox[Global.arI_DgRewEBox[iDgTypeIndex]];
        lblDgPlayRewEBox.text = Singleton<StringMgr>.Instance.CombineAll(new object[]
            {
                LocalizationText.GetText(Global.arStrEBoxName[Global.arI_DgRewEBox[iDgTypeIndex]]),
                string.Format(LocalizationText.GetText("all_cnteablank"), DataMgr.Instance.GetDgRewEBox(iDgDiff))
            });
        tblDgPlayRewArtf.repositionNow = true;
        tblDgPlayRewEBox.repositionNow = true;

        // The result popup is filled now from the play panel texts, so FinishDungeon only has to
        // choose between success and failure.
        sprDgResultIcon.spriteName = sprDgPlayIcon.spriteName;
        lblDgResultName.text = lblDgPlayName.text;
        lblDgResultDiff.text = lblDgPlayDiff.text;
        // SubType 0 and 1 each get a bracketed, coloured immunity label from localized keys; any
        // other value hides the label.
        switch (DataMgr.Instance.dungeonDataWList[iDgTypeIndex][iDgDiff].SubType)
        {
            case 0:
                lblDgResultSubType.gameObject.SetActive(true);
                lblDgResultSubType.color = Global.CLR_DUNGEON[0];
                lblDgResultSubType.text = Singleton<StringMgr>.Instance.CombineAllString(new string[] { "[", LocalizationText.GetText("skill_physicimm"), "]" });
                break;
            case 1:
                lblDgResultSubType.gameObject.SetActive(true);
                lblDgResultSubType.color = Global.CLR_DUNGEON[1];
                lblDgResultSubType.text = Singleton<StringMgr>.Instance.CombineAllString(new string[] { "[", LocalizationText.GetText("skill_magicimm"), "]" });
                break;
            default:
                lblDgResultSubType.gameObject.SetActive(false);
                break;
        }
        lblDgResultArtf.text = lblDgPlayRewArtf.text;
        lblDgResultEBox.text = lblDgPlayRewEBox.text;
        sprDgResultEBox.spriteName = Global.arStrEBox[Global.arI_DgRewEBox[iDgTypeIndex]];
        tblDgResultInfo.repositionNow = true;
        tblDgResult.repositionNow = true;

        // LoopDgPlayTime counts only while bDungeon is true and bEventDungeon is false, and
        // releasing bLoading lets new presses through.
        bDungeon = true;
        bEventDungeon = false;
        bLoading = false;
    }

    /// <summary>
    /// The start was refused. This clears the run flags and releases bLoading so another difficulty
    /// can be pressed; no ticket is taken.
    /// </summary>
    public void DgJoinFail()
    {
        bDungeon = false;
        bEventDungeon = false;
        bLoading = false;
    }

    /// <summary>
    /// Checks the network first, then asks for confirmation and passes FinishDungeon as the popup's
    /// callback.
    /// </summary>
    public void BtnDgFinishPressed()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
            return;
        }

        gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_battleexit"), -1, LocalizationText.GetText("all_yes"), LocalizationText.GetText("all_no"), FinishDungeon);
    }

    /// <summary>
    /// Ends the run. It clears the flags so the run timer stops, tells GameMgr, closes the play
    /// panel and shows the result popup chosen by iDgClear.
    /// </summary>
    public void FinishDungeon()
    {
        bLoading = true;
        bDungeon = false;
        bEventDungeon = false;
        gameMgr.FinishDungeon();


        gameUIMgr.ClosePanelDgPlay();

        if (iDgClear > 0)
        {
            groupResultSucc.SetActive(true);
            groupResultFail.SetActive(false);

            // Rewards depend on the difficulty alone. The post is started before AddArtfPoint, so
            // its prevartf argument is read from GameArtfPoint before this run's points are added.
            // The box count reaches local data only when the post succeeds.
            BigInteger biartf = DataMgr.Instance.GetDgRewArtf(iDgDiff);
            int ieboxcnt = DataMgr.Instance.GetDgRewEBox(iDgDiff);
            StartCoroutine(SvPostDgClear(iDgTypeIndex, iDgDiff, biartf, Global.arI_DgRewEBox[iDgTypeIndex], ieboxcnt
                                            , DataMgr.equipData.AccumEBox, DataMgr.playData.GameArtfPoint, biartf));

            gameMgr.AddArtfPoint(biartf);
        }
        else
        {
            groupResultSucc.SetActive(false);
            groupResultFail.SetActive(true);
        }

        gameUIMgr.OpenPopupDgResult();
        bLoading = false;
    }

    /// <summary>
    /// Clears the run flags without a result or a server post; LoopDgPlayTime exits at its next
    /// tick.
    /// </summary>
    public void StopDungeon()
    {
        bDungeon = false;
        bEventDungeon = false;
    }

    /// <summary>
    /// Reports a cleared run and applies the server's equipment box reply. A transport error, an
    /// empty body, a non-zero error code, an unparsable reply or a null result moves on to the next
    /// attempt. After the last attempt it gives up without changing local data. Error code 4
    /// instead signs the user out and shows a popup whose callback is gameUIMgr.GameFinish.
    /// </summary>
    IEnumerator SvPostDgClear(int idgtype, int idgdiff, BigInteger biartf, int ieboxtype, int ieboxcnt
        , BigInteger biaccumebox, BigInteger prevartf, BigInteger addartf)
    {
        Debug.Log("SvPostDgClear Begin");

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.Log("Internet Not Rechable");
            yield break;
        }

        DataMgr.Instance.RefreshUserToken();
        // Polls every 0.1 seconds until the refresh leaves -1. Any other non-zero value then ends
        // the post at the check inside the loop.
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        sEquipData data = null;

        for (int i = 0; i <= I_RETRY; i++)
        {
            // The token state and the token are checked on every attempt, and a missing token ends
            // the post.
            string accesstoken = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(accesstoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                yield break;
            }

            // Sends a UTF-8 JSON body with device id and access token headers. The previous and
            // added artifact amounts go as formatted strings.
            UnityWebRequest request = new UnityWebRequest(Global.STR_API_V1_DUNGEON_CLEAR, "POST");
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(
                JsonUtility.ToJson(new jDgClearBody(idgtype, idgdiff, biartf, ieboxtype, ieboxcnt, biaccumebox
                    , prevartf.ToStringFormat(), addartf.ToStringFormat()))));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", accesstoken);
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.Send();

            if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                // Each request is disposed before a retry, and the next attempt builds a fresh
                // one.
                request.Dispose();
                if (i < I_RETRY) continue;
                else yield break;
            }
            string strresult = request.downloadHandler.text.Trim();
            request.Dispose();

            ReqError error = null;
            try
            {
                // The reply is first read as an error envelope. A parse failure there is
                // swallowed, and the text is then tried as equipment data.
                error = JsonUtility.FromJson<ReqError>(strresult);
            }
            catch { }
            if (error != null && error.errors != null && error.errors.code != 0)
            {
                switch (error.errors.code)
                {
                    case 4:
                        SignOut();
                        gameUIMgr.OpenPopup1Button(
                            LocalizationText.GetText("error_multicon"),
                            -1,
                            LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                        yield break;

                    default:
                        break;
                }

                if (i < I_RETRY) continue;
                else
                {
                    Debug.Log(strresult);
                    yield break;
                }
            }

            try
            {
                data = JsonUtility.FromJson<sEquipData>(strresult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i < I_RETRY) continue;
                else
                {
                    Debug.Log(strresult);
                    yield break;
                }
            }

            if (data == null)
            {
                if (i < I_RETRY) continue;
                else
                {
                    Debug.Log(strresult);
                    yield break;
                }
            }
            else
            {
                break;
            }
        }

        // Reached only with non-null data. It also adds ieboxcnt to the accumulated box count.
        gameMgr.SetEquipBox(data);
        gameMgr.AddEquipBoxAccum(ieboxcnt);

        Debug.Log("SvPostDgClear Finished");
    }

    public void SetEventDungeon()
    {
    }

    /// <summary>
    /// Opens the difficulty list for whatever type iDgTypeIndex already holds.
    /// </summary>
    public void BtnEvJoinPressed()
    {
        OpenDgDiff();
    }

    /// <summary>
    /// Makes the same start call as StartDungeon, including the current ticket count.
    /// </summary>
    protected void StartEvDungeon()
    {
        iDgClear = 0;
        gameMgr.StartDungeon(iDgTypeIndex, iDgDiff, DataMgr.playData.DgJoin, ltDgJoinTime.LeftTime < 1 ? DataMgr.constData.DG_TimeJoin : ltDgJoinTime.LeftTime);
    }

    /// <summary>
    /// Does the same setup as DgJoinSuccess, including the ticket, the counters and both panels.
    /// The difference is that bEventDungeon ends up true, so LoopDgPlayTime does not count down.
    /// </summary>
    public void EvDgJoinSuccess()
    {
        DataMgr.playData.DgJoin--;
        DataMgr.playData.DgCount++;
        DataMgr.dailyData.DgCnt++;
        achieveMgr.ReInitItem(Global.Achieve.Dungeon);
        dailyQuestMgr.ReInitItem(Global.Daily.Dungeon);
        SetDgJoin();

        if (ltDgJoinTime.LeftTime < 1)
        {
            ltDgJoinTime.LeftTime = DataMgr.constData.DG_TimeJoin;
            int ihour = 0;
            int ishour = ltDgJoinTime.LeftTime;
            if (ltDgJoinTime.LeftTime >= 3600)
            {
                ihour = ltDgJoinTime.LeftTime / 3600;
                ishour -= ihour * 3600;
            }
            int iminute = ishour / 60;
            int isecond = ishour % 60;
            lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", ihour, iminute, isecond);
        }

        groupDgType.SetActive(true);
        groupDgDiff.SetActive(false);
        groupDgDiffMenu.SetActive(false);
        lblDgCon.gameObject.SetActive(false);
        gameUIMgr.OpenPanelDgPlay();
        ReInitItems();

        sprDgPlayIcon.spriteName = Global.arStr_DgIcon[iDgTypeIndex];
        lblDgPlayName.text = LocalizationText.GetText(Global.arStr_DgName[iDgTypeIndex]);
        lblDgPlayDiff.text = string.Format(LocalizationText.GetText("all_diff"), iDgDiff + 1);
        lblDgPlayRewArtf.text = Singleton<StringMgr>.Instance.CombineAllString(new string[] { "+", DataMgr.Instance.GetDgRewArtf(iDgDiff).ToStringFormat() });
        sprDgPlayRewEBox.spriteName = Global.arStrEBox[Global.arI_DgRewEBox[iDgTypeIndex]];
        lblDgPlayRewEBox.text = Singleton<StringMgr>.Instance.CombineAll(new object[]
            {
                LocalizationText.GetText(Global.arStrEBoxName[Global.arI_DgRewEBox[iDgTypeIndex]]),
                string.Format(LocalizationText.GetText("all_cnteablank"), DataMgr.Instance.GetDgRewEBox(iDgDiff))
            });
        tblDgPlayRewArtf.repositionNow = true;
        tblDgPlayRewEBox.repositionNow = true;

        sprDgResultIcon.spriteName = sprDgPlayIcon.spriteName;
        lblDgResultName.text = lblDgPlayName.text;
        lblDgResultDiff.text = lblDgPlayDiff.text;
        switch (DataMgr.Instance.dungeonDataWList[iDgTypeIndex][iDgDiff].SubType)
        {
            case 0:
                lblDgResultSubType.gameObject.SetActive(true);
                lblDgResultSubType.color = Global.CLR_DUNGEON[0];
                lblDgResultSubType.text = Singleton<StringMgr>.Instance.CombineAllString(new string[] { "[", LocalizationText.GetText("skill_physicimm"), "]" });
                break;
            case 1:
                lblDgResultSubType.gameObject.SetActive(true);
                lblDgResultSubType.color = Global.CLR_DUNGEON[1];
                lblDgResultSubType.text = Singleton<StringMgr>.Instance.CombineAllString(new string[] { "[", LocalizationText.GetText("skill_magicimm"), "]" });
                break;
            default:
                lblDgResultSubType.gameObject.SetActive(false);
                break;
        }
        lblDgResultArtf.text = lblDgPlayRewArtf.text;
        lblDgResultEBox.text = lblDgPlayRewEBox.text;
        sprDgResultEBox.spriteName = Global.arStrEBox[Global.arI_DgRewEBox[iDgTypeIndex]];
        tblDgResultInfo.repositionNow = true;
        tblDgResult.repositionNow = true;

        bDungeon = true;
        bEventDungeon = true;
        bLoading = false;
    }

    /// <summary>
    /// Same as DgJoinFail, for event runs.
    /// </summary>
    public void EvDgJoinFail()
    {
        bDungeon = false;
        bEventDungeon = false;
        bLoading = false;
    }

    /// <summary>
    /// Same as BtnDgFinishPressed, but confirms into FinishEvDungeon.
    /// </summary>
    public void BtnEvDgFinishPressed()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
            return;
        }

        gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_battleexit"), -1, LocalizationText.GetText("all_yes"), LocalizationText.GetText("all_no"), FinishEvDungeon);
    }

    /// <summary>
    /// Ends an event run and fills the event result popup. On a clear, a screen cover is held and
    /// the popup opened before the post starts. SvPostEvDgClear releases the cover when it succeeds
    /// or gives up after a failure. No reward is added locally here.
    /// </summary>
    public void FinishEvDungeon()
    {
        bLoading = true;
        bDungeon = false;
        bEventDungeon = false;
        gameMgr.FinishDungeon();

        gameUIMgr.ClosePanelDgPlay();

        if (iDgClear > 0)
        {
            groupEvResultSucc.SetActive(true);
            groupEvResultFail.SetActive(false);
            lblEvDgResultTitle.text = LocalizationText.GetText("all_clear");
            tblEvDgResultChaos.repositionNow = true;
            CoverMgr.CoverHold();

            gameUIMgr.OpenPopupEvDgResult();
            StartCoroutine(SvPostEvDgClear(iDgTypeIndex, iDgDiff));
        }
        else
        {
            groupEvResultSucc.SetActive(false);
            groupEvResultFail.SetActive(true);
            lblEvDgResultTitle.text = LocalizationText.GetText("all_fail");
            gameUIMgr.OpenPopupEvDgResult();
        }

        bLoading = false;
    }

    public void StopEvDungeon()
    {
        bDungeon = false;
        bEventDungeon = false;
    }

    /// <summary>
    /// Follows the same retry flow as SvPostDgClear with three differences: the body carries only
    /// the type and difficulty, the full reply is logged, and success applies the box data without
    /// adding to the accumulated count. CoverRelease runs after the network, token and
    /// exhausted-attempt failures and after success.
    /// </summary>
    IEnumerator SvPostEvDgClear(int idgtype, int idgdiff)
    {
        Debug.Log("SvPostEvDgClear Begin");

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.Log("Internet Not Rechable");
            CoverMgr.CoverRelease();
            yield break;
        }

        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        sEquipData data = null;

        for (int i = 0; i <= I_RETRY; i++)
        {
            string accesstoken = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(accesstoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                CoverMgr.CoverRelease();
                yield break;
            }

            UnityWebRequest request = new UnityWebRequest(Global.STR_API_V1_DUNGEON_CLEAR, "POST");
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(
                JsonUtility.ToJson(new jDgClearBody(idgtype, idgdiff))));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", accesstoken);
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.Send();

            if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                request.Dispose();
                if (i < I_RETRY) continue;
                else
                {
                    CoverMgr.CoverRelease();
                    yield break;
                }
            }
            string strresult = request.downloadHandler.text.Trim();
            Debug.Log("================RESULT_START================");
            Debug.Log(strresult);
            Debug.Log("================RESULT_END================");

            request.Dispose();

            ReqError error = null;
            try
            {
                error = JsonUtility.FromJson<ReqError>(strresult);
            }
            catch { }
            if (error != null && error.errors != null && error.errors.code != 0)
            {
                switch (error.errors.code)
                {
                    case 4:

                        SignOut();
                        gameUIMgr.OpenPopup1Button(
                            LocalizationText.GetText("error_multicon"),
                            -1,
                            LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                        yield break;

                    default:
                        break;
                }

                if (i < I_RETRY) continue;
                else
                {
                    CoverMgr.CoverRelease();
                    yield break;
                }
            }

            try
            {
                data = JsonUtility.FromJson<sEquipData>(strresult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i < I_RETRY) continue;
                else
                {
                    CoverMgr.CoverRelease();
                    yield break;
                }
            }

            if (data == null)
            {
                if (i < I_RETRY) continue;
                else
                {
                    CoverMgr.CoverRelease();
                    yield break;
                }
            }
            else
            {
                break;
            }
        }

        gameMgr.SetEquipBox(data);

        Debug.Log("SvPostEvDgClear Finished");
        CoverMgr.CoverRelease();
    }

    /// <summary>
    /// Instantiates eight party slots under trfDgChar, reusing the array if it already exists.
    /// Start calls it once, and each call adds eight new objects.
    /// </summary>
    protected void CreateItems()
    {
        if (arDgCharItem == null)
        {
            arDgCharItem = new DgCharItem[8];
        }

        for (int i = 0; i < 8; i++)
        {
            GameObject go = Instantiate(prfDgCharItem);
            go.transform.SetParent(trfDgChar);
            // Scale is reset to one after reparenting, since SetParent keeps the world scale by
            // default.
            go.transform.localScale = Vector3.one;
            arDgCharItem[i] = go.GetComponent<DgCharItem>();
        }

        tblDgChar.repositionNow = true;
    }

    /// <summary>
    /// Slot i shows dgCharList[i]. With fewer than eight party members the remaining slots are
    /// switched off; with more, only the first eight are shown. The icon comes from the character
    /// atlas when DataMgr has one, otherwise from the path alone. Every slot starts at full HP.
    /// </summary>
    protected void ReInitItems()
    {
        ReCalcDgChar();
        UIAtlas atlas = DataMgr.Instance.GetAtlasCharIcon();
        for (int i = 0; i < arDgCharItem.Length; i++)
        {
            if (i < dgCharList.Count)
            {
                arDgCharItem[i].SetInfo(dgCharList[i].Name, dgCharList[i].WType, dgCharList[i].CType, dgCharList[i].PType, dgCharList[i].CurStar, dgCharList[i].ReinStep);
                if (atlas != null)
                {
                    arDgCharItem[i].SetInfo(atlas, dgCharList[i].Path);
                }
                else
                {
                    arDgCharItem[i].SetInfo(dgCharList[i].Path);
                }
                arDgCharItem[i].SetHp(1f);
            }
            else
            {
                arDgCharItem[i].SetCharOff();
            }

        }
    }

    /// <summary>
    /// Builds a fresh level-1 copy of each battle party member from DataMgr.Instance.charDataList,
    /// keeping stars, reinforcement step and skill levels. Attack, defence and HP are recalculated
    /// for level 1, and CurHpBattle starts equal to CurHp. The list is cleared first, so its order
    /// follows iCharBattleList.
    /// </summary>
    protected void ReCalcDgChar()
    {
        if (dgCharList == null)
        {
            dgCharList = new List<sCharData>();
        }
        dgCharList.Clear();

        for (int i = 0; i < DataMgr.Instance.iCharBattleList.Count; i++)
        {
            int icharid = DataMgr.Instance.iCharBattleList[i];
            sCharData data = new sCharData();
            data.ID = icharid;
            data.Path = DataMgr.Instance.charDataList[icharid].Path;
            data.Name = DataMgr.Instance.charDataList[icharid].Name;
            data.BType = DataMgr.Instance.charDataList[icharid].BType;
            data.WType = DataMgr.Instance.charDataList[icharid].WType;
            data.CType = DataMgr.Instance.charDataList[icharid].CType;
            data.PType = DataMgr.Instance.charDataList[icharid].PType;
            data.BaseStar = DataMgr.Instance.charDataList[icharid].BaseStar;
            data.BaseAtk = DataMgr.Instance.charDataList[icharid].BaseAtk;
            data.BaseDef = DataMgr.Instance.charDataList[icharid].BaseDef;
            data.BaseHp = DataMgr.Instance.charDataList[icharid].BaseHp;
            data.CrtRate = DataMgr.Instance.charDataList[icharid].CrtRate;
            data.CrtPow = DataMgr.Instance.charDataList[icharid].CrtPow;
            data.AvoidRate = DataMgr.Instance.charDataList[icharid].AvoidRate;
            data.AtkTime = DataMgr.Instance.charDataList[icharid].AtkTime;
            data.AtkRange = DataMgr.Instance.charDataList[icharid].AtkRange;
            data.MoveSpd = DataMgr.Instance.charDataList[icharid].MoveSpd;
            data.AtkCnt = DataMgr.Instance.charDataList[icharid].AtkCnt;
            data.PassiveSkill = DataMgr.Instance.charDataList[icharid].PassiveSkill;
            data.ActiveSkill = DataMgr.Instance.charDataList[icharid].ActiveSkill;
            data.KanoSkill = DataMgr.Instance.charDataList[icharid].KanoSkill;
            data.Level = 1;
            data.ReinStep = DataMgr.Instance.charDataList[icharid].ReinStep;
            data.CurStar = DataMgr.Instance.charDataList[icharid].CurStar;
            data.PasvLevel = DataMgr.Instance.charDataList[icharid].PasvLevel;
            data.ActvLevel = DataMgr.Instance.charDataList[icharid].ActvLevel;
            data.KanoLevel = DataMgr.Instance.charDataList[icharid].KanoLevel;
            data.CurAtk = DataMgr.Instance.CalcCharAtk(data.BaseAtk, 1, data.ReinStep, data.BaseStar, data.CurStar);
            data.CurDef = DataMgr.Instance.CalcCharDef(data.BaseDef, 1, data.ReinStep, data.BaseStar, data.CurStar);
            data.CurHp = DataMgr.Instance.CalcCharHp(data.BaseHp, 1, data.ReinStep, data.BaseStar, data.CurStar);
            data.CurHpBattle = data.CurHp;

            dgCharList.Add(data);
        }
    }

    /// <summary>
    /// Builds the list on first use. After that it returns the same list object, which ReCalcDgChar
    /// clears and refills in place.
    /// </summary>
    public List<sCharData> GetDgCharList()
    {
        if (dgCharList == null)
        {
            ReCalcDgChar();
        }
        return dgCharList;
    }

    /// <summary>
    /// Records the battle HP of party member index and moves that slot's HP bar to fhp. Indices
    /// outside dgCharList are ignored.
    /// </summary>
    public void UpdateDgChar(int index, BigInteger bihpbattle, float fhp)
    {
        if (index < 0 || index >= dgCharList.Count)
        {
            return;
        }

        dgCharList[index].CurHpBattle = bihpbattle;

        arDgCharItem[index].SetHp(fhp);
    }

    /// <summary>
    /// Each call adds one to the run's clear count and to the lifetime and daily win counters;
    /// FinishDungeon reads the run count to decide the result.
    /// </summary>
    public void AddClear()
    {
        iDgClear++;
        DataMgr.playData.DgWinCount++;
        DataMgr.dailyData.DgWinCnt++;
    }

    /// <summary>
    /// Called on error code 4. It signs out of Firebase when an instance exists and resets stored
    /// preferences.
    /// </summary>
    private void SignOut()
    {
        FirebaseAuth auth = FirebaseAuth.DefaultInstance;
        if (auth != null)
        {
            auth.SignOut();
        }
        Global.ResetPrefs();
    }
}
