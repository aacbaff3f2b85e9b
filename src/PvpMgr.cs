/*
 * Runs the PvP mode. It keeps a join count that refills over time, runs an entry flow that spends
 * a count or diamonds, plays a timed match, and shows a result screen with point, rank and
 * per-character damage rankings. Start builds eight character slots and starts LoopShowEvent. That
 * once-per-real-second coroutine drives both the match clock and the regeneration timer held in
 * ltPvpJoinTime. A match opens through BtnJoinPressed or ActionDiaPvp and then StartPvp, and HP
 * and damage arrive through SetFriendlyHp, SetEnemyHp and UpdatePvpChar. TimeOverPvp settles the
 * outcome into iPvpClear, and FinishPvp compares the new points and rank against the baseline
 * saved by SetPvpRank.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelroLin;
using ScottGarland;

public class PvpMgr : MonoBehaviour
{
    [Header("Manager Component")]
    [SerializeField] protected ConnectDBMgr connectDBMgr;
    [SerializeField] protected GameUIMgr gameUIMgr;
    [SerializeField] protected GameMgr gameMgr;

    [Space(5)]
    [Header("UI")]
    [SerializeField] protected UILabel lblJoinCnt;
    [SerializeField] protected UILabel lblJoinTime;
    [SerializeField] protected UILabel lblPvpRank;

    [Space(5)]
    [Header("Pvp Play")]
    [SerializeField] protected UILabel lblPvpPlayPlayer;
    [SerializeField] protected UILabel lblPvpPlayEnemy;
    [SerializeField] protected UILabel lblPvpPlayPlayerRank;
    [SerializeField] protected UILabel lblPvpPlayEnemyRank;
    [SerializeField] protected UILabel lblPvpPlayFriendlyHp;
    [SerializeField] protected UILabel lblPvpPlayEnemyHp;
    [SerializeField] protected UIProgressBar prgPvpPlayFriendlyHp;
    [SerializeField] protected UIProgressBar prgPvpPlayEnemyHp;
    [SerializeField] protected UILabel lblPvpPlayTime;

    [Space(5)]
    [Header("Pvp Result")]
    [SerializeField] protected GameObject groupResultWin;
    [SerializeField] protected GameObject groupResultDraw;
    [SerializeField] protected GameObject groupResultLose;
    [SerializeField] protected UILabel lblResultRank;
    [SerializeField] protected GameObject goResultRankUp;
    [SerializeField] protected GameObject goResultRankDown;
    [SerializeField] protected UILabel lblResultRankUp;
    [SerializeField] protected UILabel lblResultRankDown;
    [SerializeField] protected UITable tblResultRank;
    [SerializeField] protected UILabel lblResultPoint;
    [SerializeField] protected GameObject goResultPointUp;
    [SerializeField] protected GameObject goResultPointDown;
    [SerializeField] protected UILabel lblResultPointUp;
    [SerializeField] protected UILabel lblResultPointDown;
    [SerializeField] protected UITable tblResultPoint;
    /// <summary>
    /// Result slots ordered by damage; their count sets how many entries the ranking in FinishPvp
    /// keeps.
    /// </summary>
    [SerializeField] protected PvpCharItem[] arPvpCharResultDeal;

    [Space(5)]
    [Header("Char Item")]
    [SerializeField] protected Transform trfPvpChar;
    [SerializeField] protected UITable tblPvpChar;
    [SerializeField] protected GameObject prfPvpCharItem;
    
    /// <summary>
    /// Slot components made by CreateItems, indexed in the same order as pvpCharList.
    /// </summary>
    protected PvpCharItem[] arPvpCharItem;
    /// <summary>
    /// PvP copies of the battle characters, cleared and refilled by ReCalcPvpChar.
    /// </summary>
    protected List<sCharData> pvpCharList;

    /// <summary>
    /// Re-entry guard for the join flow. It is true from Awake until Start finishes, and
    /// BtnJoinPressed sets it again. It is cleared when StartPvp runs or a popup path returns, so
    /// presses during the random loading delay are ignored.
    /// </summary>
    protected bool bLoading = true;

    /// <summary>
    /// Gates the match clock in LoopShowEvent; it is raised at the end of StartPvp and cleared by
    /// FinishPvp or StopPvp.
    /// </summary>
    protected bool bPvp;
    /// <summary>
    /// Seconds left in the current match; StartPvp sets 180 and LoopShowEvent counts it down.
    /// </summary>
    protected int iPvpTime;

    /// <summary>
    /// Pre-match rank, paired with iPvpPointBef; both are captured by SetPvpRank and subtracted in
    /// FinishPvp to show the change.
    /// </summary>
    protected int iPvpRankBef = 1;
    protected float fPvpFriendlyHp = 1.0f;
    protected float fPvpEnemyHp = 1.0f;
    /// <summary>
    /// Outcome code read by FinishPvp: 0 is a loss, 1 a draw, 2 or more a win.
    /// </summary>
    protected int iPvpClear;
    protected string strPvpEnemyName = string.Empty;

    protected long iPvpPointBef;
    /// <summary>
    /// Averages filled by ReCalcPvpChar over the battle list with integer division and exposed by
    /// the getters below.
    /// </summary>
    protected long iPvpFriendlyReinAvr = 1;
    protected int iPvpFriendlyStarAvr;
    protected int iPvpFriendlyBaseStarAvr;
    /// <summary>
    /// Seconds until the next join count regenerates; 0 or less means the timer is idle.
    /// </summary>
    protected LeftTimeData ltPvpJoinTime;

    protected void Awake()
    {
        // Blocks BtnJoinPressed until Start has built the slots; the timer record is looked up
        // once here, and DecreaseTime repeats the lookup if it is still null.
        bLoading = true;
        if(ltPvpJoinTime == null)
        {
            ltPvpJoinTime = connectDBMgr.GetLeftTimeDataOne((int)eLEFTTIME_SORTATION.PVP_JOIN, 1);
        }
    }

    // Use this for initialization
    protected void Start()
    {
        // CreateItems must fill arPvpCharItem before any match, and SetPvpRank stores the baseline
        // points that FinishPvp compares against.
        CreateItems();
        SetPvpJoin();
        SetPvpRank();
        
        // The loop runs for the component's lifetime; bLoading is lowered only after all setup is
        // done.
        StartCoroutine(LoopShowEvent());

        bLoading = false;
    }

    /// <summary>
    /// Applies elapsed seconds (itime) to ticket regeneration, one ticket per 600 seconds, never
    /// beyond PVPMaxJoin. Example: max 5, current 2 gives itmp 3 and ifullsec 1800. With itime 2000
    /// the tickets are filled to 5 and the timer stops at 0. With itime 1300 two tickets are added
    /// and LeftTime drops by the remaining 100, with one more ticket if that runs it out.
    /// </summary>
    public void DecreaseTime(int itime)
    {
        if(ltPvpJoinTime == null)
        {
            ltPvpJoinTime = connectDBMgr.GetLeftTimeDataOne((int)eLEFTTIME_SORTATION.PVP_JOIN, 1);
        }
        if (ltPvpJoinTime != null)
        {
            int itmp = DataMgr.Instance.PVPMaxJoin - DataMgr.playData.PvpJoin;
            // Nothing regenerates when the count is already at or above PVPMaxJoin; the else
            // branch then only zeroes the label.
            if (itmp > 0)
            {
                int ifullsec = 600 * itmp;
                // An exact match falls to the next branch: with 3 missing and itime 1800, icnt is
                // 3, LeftTime is unchanged, and the clamp keeps the count at the maximum.
                if (ifullsec < itime)
                {
                    DataMgr.playData.PvpJoin += itmp;
                    if(DataMgr.playData.PvpJoin > DataMgr.Instance.PVPMaxJoin)
                    {
                        DataMgr.playData.PvpJoin = DataMgr.Instance.PVPMaxJoin;
                    }
                    ltPvpJoinTime.LeftTime = 0;
                }
                else if(itime > 0)
                {
                    // Whole 600-second periods each grant one count, and only the leftover seconds
                    // come off the running timer. If the timer was idle at 0, itime 1300 takes it
                    // to -100, then to 500 with a third count.
                    int icnt = itime / 600;
                    ltPvpJoinTime.LeftTime -= itime - (600 * icnt);
                    // If the countdown went to zero or below while tickets are still missing, one
                    // more ticket is granted and the leftover carries into the next period.
                    if (ltPvpJoinTime.LeftTime < 1)
                    {
                        icnt++;
                        ltPvpJoinTime.LeftTime += 600;
                    }
                    DataMgr.playData.PvpJoin += icnt;
                    if (DataMgr.playData.PvpJoin > DataMgr.Instance.PVPMaxJoin)
                    {
                        DataMgr.playData.PvpJoin = DataMgr.Instance.PVPMaxJoin;
                    }
                }

                // Splits LeftTime into hours, minutes and seconds for the label; 3725 gives 1, 2
                // and 5, shown as (01:02:05).
                if(ltPvpJoinTime.LeftTime <= 0)
                {
                    lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", 0, 0, 0);
                }
                else
                {
                    int ihour = 0;
                    int itmpsec = ltPvpJoinTime.LeftTime;
                    if (ltPvpJoinTime.LeftTime >= 3600)
                    {
                        ihour = ltPvpJoinTime.LeftTime / 3600;
                        itmpsec -= ihour * 3600;
                    }
                    int imin = itmpsec / 60;
                    int isec = itmpsec % 60;

                    lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", ihour, imin, isec);
                }
            }
            else
            {
                lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", 0, 0, 0);
            }
            // Refreshes the count label, since any branch above may have changed the count.
            SetPvpJoin();
        }
    }

    /// <summary>
    /// Persists the current timer record through ConnectDBMgr; it is public and not called within
    /// this class.
    /// </summary>
    public void SaveLeftTime()
    {
        connectDBMgr.UpdateLeftTimeData(ltPvpJoinTime, false);
    }

    /// <summary>
    /// Waits in real time, so a change to Time.timeScale does not slow the match clock or
    /// regeneration. Each tick handles the match countdown first, then the join timer.
    /// </summary>
    protected IEnumerator LoopShowEvent()
    {
        while (true)
        {
            yield return new WaitForSecondsRealtime(1.0f);

            if (bPvp)
            {
                iPvpTime--;
                // Reaching zero shows 0:00 and settles the result by HP. bPvp is not cleared in
                // this branch; FinishPvp and StopPvp are the members that clear it.
                if (iPvpTime <= 0)
                {
                    lblPvpPlayTime.text = string.Format("{0:#,0}:{1:00}", 0, 0);
                    TimeOverPvp();
                }
                else
                {
                    // 180 seconds shows as 3:00, 75 as 1:15.
                    int imin = iPvpTime / 60;
                    int isec = iPvpTime % 60;
                    lblPvpPlayTime.text = string.Format("{0:#,0}:{1:00}", imin, isec);
                }
            }

            // The join timer counts only while positive; at 0 it stays idle until LoadingPvp or
            // DecreaseTime changes it.
            if (ltPvpJoinTime != null && ltPvpJoinTime.LeftTime > 0)
            {
                ltPvpJoinTime.LeftTime--;

                if (ltPvpJoinTime.LeftTime <= 0)
                {
                    // A countdown has finished, so one ticket is granted. If that reaches the
                    // maximum the timer idles; otherwise a new period of 600 seconds starts.
                    DataMgr.playData.PvpJoin++;
                    // The clamp branch is taken only when the increment went past PVPMaxJoin. With
                    // max 5, going from 4 to 5 takes the else branch and starts another 600
                    // seconds. The next expiry reaches 6, which clamps to 5 and idles the timer.
                    if (DataMgr.playData.PvpJoin > DataMgr.Instance.PVPMaxJoin)
                    {
                        DataMgr.playData.PvpJoin = DataMgr.Instance.PVPMaxJoin;
                        ltPvpJoinTime.LeftTime = 0;
                        lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", 0, 0, 0);
                    }
                    else
                    {
                        ltPvpJoinTime.LeftTime = 600;
                        
                        int ihour = 0;
                        int itmpsec = ltPvpJoinTime.LeftTime;
                        if (ltPvpJoinTime.LeftTime >= 3600)
                        {
                            ihour = ltPvpJoinTime.LeftTime / 3600;
                            itmpsec -= ihour * 3600;
                        }
                        int imin = itmpsec / 60;
                        int isec = itmpsec % 60;

                        lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", ihour, imin, isec);
                    }
                    // The count changed, so its label is refreshed; both branches above have
                    // already set the time label.
                    SetPvpJoin();
                }
                else
                {
                    int ihour = 0;
                    int itmpsec = ltPvpJoinTime.LeftTime;
                    if (ltPvpJoinTime.LeftTime >= 3600)
                    {
                        ihour = ltPvpJoinTime.LeftTime / 3600;
                        itmpsec -= ihour * 3600;
                    }
                    int imin = itmpsec / 60;
                    int isec = itmpsec % 60;
                    
                    lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", ihour, imin, isec);
                }
            }
        }
    }

    /// <summary>
    /// Shows the join count over its maximum, such as 3/5; Start, DecreaseTime, LoopShowEvent and
    /// LoadingPvp call it.
    /// </summary>
    public void SetPvpJoin()
    {
        lblJoinCnt.text = string.Format("{0:#,0}/{1:#,0}", DataMgr.playData.PvpJoin, DataMgr.Instance.PVPMaxJoin);
    }

    public void BtnPvpMenuPressed()
    {
        // PvP stays closed until ReinCount is at least 1; below that only a one-button notice
        // opens.
        if(DataMgr.playData.ReinCount < 1)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_needreturn"), (int)ePopupType.BASIC, null, null);
            return;
        }

        gameUIMgr.BtnBotMenuPressed((int)ePOPUP_PANEL.PANEL_PVPTITLE);
    }

    protected void SetPvpRank()
    {
        // Points come from the win and loss totals and the rank from the points. Both are kept as
        // the baseline for FinishPvp and SetEnemyPointRank, and the text is mirrored to the lobby
        // rank label.
        iPvpPointBef = DataMgr.Instance.CalcPvpPoint(DataMgr.playData.PvpWinCount, DataMgr.playData.PvpLoseCount);
        iPvpRankBef = DataMgr.Instance.CalcPvpRank(iPvpPointBef);

        lblPvpPlayPlayerRank.text = string.Format("{0:#,0}점 ({1:#,0}위)", iPvpPointBef, iPvpRankBef);
        lblPvpRank.text = lblPvpPlayPlayerRank.text;
    }

    public void BtnJoinPressed()
    {
        // Ignores presses while setup or a previous join is still loading.
        if (bLoading)
            return;

        bLoading = true;

        // Without a join count, diamonds are the fallback. Too few opens the shop offer; enough
        // opens a spend confirmation whose accept runs ActionDiaPvp. bLoading is cleared in both
        // cases because no match has started.
        if(DataMgr.playData.PvpJoin < 1)
        {
            if(DataMgr.playData.GameDia < Global.PRICE_PVPJoin)
            {
                gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), (int)ePopupType.BUY_DIA, LocalizationText.GetText("all_buydia")
                    , LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia, null);
                bLoading = false;
                return;
            }
            else
            {
                gameUIMgr.OpenPopupUseDia(Global.PRICE_PVPJoin, ActionDiaPvp, null, null);
                bLoading = false;
                return;
            }
        }

        // bLoading stays true through the random delay and is cleared by StartPvp.
        StartCoroutine(LoadingPvp());
    }

    public void ActionDiaPvp()
    {
        bLoading = true;

        // Runs from a popup callback after BtnJoinPressed's check, so the balance is checked again
        // at confirmation time.
        if (DataMgr.playData.GameDia < Global.PRICE_PVPJoin)
        {
            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), (int)ePopupType.BUY_DIA, LocalizationText.GetText("all_buydia")
                , LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia, null);
            bLoading = false;
            return;
        }

        // This path skips LoadingPvp: there is no delay, no join count is consumed, and PvpCount
        // and the daily count are not increased.
        gameMgr.SubDia(Global.PRICE_PVPJoin);
        AnalyticsMgr.EventUseDia("PvpJoin", Global.PRICE_PVPJoin);
        StartPvp();
    }

    protected IEnumerator LoadingPvp()
    {
        // A random real-time wait of 1.5 to 3 seconds; the join count is consumed only after it.
        yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(1.5f, 3.0f));

        DataMgr.playData.PvpJoin--;
        DataMgr.playData.PvpCount++;
        DataMgr.dailyData.PvpCnt++;

        SetPvpJoin();
        // If the timer was idle, spending a count restarts regeneration with a full 600-second
        // period, shown as (00:10:00). A timer already running keeps its remaining time.
        if(ltPvpJoinTime.LeftTime < 1)
        {
            ltPvpJoinTime.LeftTime = 600;
            int ihour = 0;
            int itmpsec = ltPvpJoinTime.LeftTime;
            if (ltPvpJoinTime.LeftTime >= 3600)
            {
                ihour = ltPvpJoinTime.LeftTime / 3600;
                itmpsec -= ihour * 3600;
            }
            int imin = itmpsec / 60;
            int isec = itmpsec % 60;

            lblJoinTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", ihour, imin, isec);
        }

        StartPvp();
    }

    protected void StartPvp()
    {
        // Resets the outcome so FriendlyWin's += 2 starts from 0; ReInitItems rebuilds the
        // character list from the current battle list before gameMgr.StartPvp runs.
        iPvpClear = 0;
        gameUIMgr.OpenPanelPvpPlay();
        ReInitItems();
        gameMgr.StartPvp();

        // Random.Range with int arguments excludes the upper bound, so the number runs from 0 to
        // 99999999 and is padded to eight digits: 42 gives player00000042.
        strPvpEnemyName = string.Format("player{0:00000000}", UnityEngine.Random.Range(0, 100000000));
        
        lblPvpPlayPlayer.text = DataMgr.playData.PlayerName;
        lblPvpPlayEnemy.text = strPvpEnemyName;
        
        // 180 seconds of match time, shown as 3:00.
        iPvpTime = 180;
        int imin = iPvpTime / 60;
        int isec = iPvpTime % 60;
        lblPvpPlayTime.text = string.Format("{0:#,0}:{1:00}", imin, isec);

        fPvpFriendlyHp = 1.0f;
        fPvpEnemyHp = 1.0f;

        // P2 shows the fraction as a percentage with two decimals, so 1.0 appears as 100.00 with
        // the culture's percent sign.
        lblPvpPlayFriendlyHp.text = string.Format("{0:P2}", fPvpFriendlyHp);
        lblPvpPlayEnemyHp.text = string.Format("{0:P2}", fPvpEnemyHp);

        prgPvpPlayFriendlyHp.value = fPvpFriendlyHp;
        prgPvpPlayEnemyHp.value = fPvpEnemyHp;

        // bPvp is raised last, so the countdown in LoopShowEvent starts only after every label is
        // set.
        bPvp = true;
        bLoading = false;
    }

    public void SetEnemyPointRank(long addrein, int iaddstar)
    {
        // The enemy's figures come from the player's pre-match point through the three-argument
        // CalcPvpPoint. Only the label is set; nothing is stored.
        long il = DataMgr.Instance.CalcPvpPoint(iPvpPointBef, addrein, iaddstar);
        int irank = DataMgr.Instance.CalcPvpRank(il);

        lblPvpPlayEnemyRank.text = string.Format("{0:#,0}점 ({1:#,0}위)", il, irank);
    }

    public void TimeOverPvp()
    {
        gameMgr.StopBattleAndWait();

        // HP fractions become whole percents before the comparison, so 0.5012 and 0.4988 both
        // round to 50 and make a draw. Mathf.Round sends exact halves to the even number. The
        // fields keep these 0 to 100 values until SetFriendlyHp or SetEnemyHp writes fractions
        // again.
        fPvpFriendlyHp = Mathf.Round(fPvpFriendlyHp * 100f);
        fPvpEnemyHp = Mathf.Round(fPvpEnemyHp * 100f);
        if (fPvpFriendlyHp > fPvpEnemyHp)
        {
            FriendlyWin();
            gameMgr.FriendlyWin();
        }
        else if(fPvpFriendlyHp == fPvpEnemyHp)
        {
            // A draw sets the code directly and changes neither win nor loss totals.
            iPvpClear = 1;
            gameMgr.FriendlyDraw();
        }
        else
        {
            FriendlyLose();
            gameMgr.EnemyWin();
        }
    }

    public void BtnPvpFinishPressed()
    {
        // The match ends only when the confirmation is accepted; declining leaves it running.
        gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_battleexit"), (int)ePopupType.BASIC,
            LocalizationText.GetText("all_yes"), LocalizationText.GetText("all_no"), FinishPvp, null);
    }

    public void FinishPvp()
    {
        bLoading = true;

        // Stops the match clock in LoopShowEvent before the result is computed.
        bPvp = false;

        gameMgr.FinishPvp();
        gameUIMgr.ClosePanelPvpPlay();

        // Points and rank are recomputed from the updated totals and compared with the pre-match
        // baseline.
        long iPointNew = DataMgr.Instance.CalcPvpPoint(DataMgr.playData.PvpWinCount, DataMgr.playData.PvpLoseCount);
        int iRankNew = DataMgr.Instance.CalcPvpRank(iPointNew);

        lblResultRank.text = string.Format("랭킹 {0:#,0}위", iRankNew);
        lblResultPoint.text = string.Format("점수 {0:#,0}점", iPointNew);

        long iPointDiff = iPointNew - iPvpPointBef;
        int iRankDiff = iRankNew - iPvpRankBef;

        // A point drop is shown as a positive number under the down marker, so -30 appears as 30.
        if (iPointDiff > 0)
        {
            goResultPointUp.SetActive(true);
            goResultPointDown.SetActive(false);

            lblResultPointUp.gameObject.SetActive(true);
            lblResultPointDown.gameObject.SetActive(false);

            lblResultPointUp.text = string.Format("{0:#,0}", iPointDiff);
        }
        else if (iPointDiff == 0)
        {
            goResultPointUp.SetActive(false);
            goResultPointDown.SetActive(false);

            lblResultPointUp.gameObject.SetActive(false);
            lblResultPointDown.gameObject.SetActive(false);
        }
        else
        {
            goResultPointUp.SetActive(false);
            goResultPointDown.SetActive(true);

            lblResultPointUp.gameObject.SetActive(false);
            lblResultPointDown.gameObject.SetActive(true);

            lblResultPointDown.text = string.Format("{0:#,0}", iPointDiff * -1);
        }
        // Asks the table to lay out its children again now that markers were switched on or off.
        tblResultPoint.repositionNow = true;

        // Lower rank numbers are better, so a negative difference means moving up: rank 120 to 115
        // gives -5, shown as 5 under the up marker.
        if (iRankDiff < 0)
        {
            goResultRankUp.SetActive(true);
            goResultRankDown.SetActive(false);

            lblResultRankUp.gameObject.SetActive(true);
            lblResultRankDown.gameObject.SetActive(false);

            lblResultRankUp.text = string.Format("{0:#,0}", iRankDiff * -1);
        }
        else if (iRankDiff == 0)
        {
            goResultRankUp.SetActive(false);
            goResultRankDown.SetActive(false);

            lblResultRankUp.gameObject.SetActive(false);
            lblResultRankDown.gameObject.SetActive(false);
        }
        else
        {
            goResultRankUp.SetActive(false);
            goResultRankDown.SetActive(true);

            lblResultRankUp.gameObject.SetActive(false);
            lblResultRankDown.gameObject.SetActive(true);

            lblResultRankDown.text = string.Format("{0:#,0}", iRankDiff);
        }
        tblResultRank.repositionNow = true;

        // Builds a descending damage ranking with one entry per result slot. Every entry starts at
        // index 0 and deal -1, so any non-negative damage displaces an empty entry.
        int[] iPvpRank = new int[arPvpCharResultDeal.Length];
        float[] fPvpList = new float[arPvpCharResultDeal.Length];
        for (var i = 0; i < arPvpCharResultDeal.Length; i++)
        {
            iPvpRank[i] = 0;
            fPvpList[i] = -1.0f;
        }
        // Each character is inserted as in an insertion sort. From the first entry it beats, it
        // takes that entry and carries the displaced one downward, and whatever falls off the end
        // is dropped. With three slots and deals 5, 9 and 7, the entries end as 9, 7, 5 with
        // indexes 1, 2, 0. The strict > keeps an earlier character ahead of a later one with equal
        // damage.
        for (var i = 0; i < arPvpCharItem.Length && i < pvpCharList.Count; i++)
        {
            float fDeal = arPvpCharItem[i].GetDealFloat();
            int itmpi = i;
            int itmpi2;
            float ftmpf2;
            bool bHigh = false;
            for(var j = 0; j < arPvpCharResultDeal.Length; j++)
            {
                if (!bHigh && fDeal > fPvpList[j])
                    bHigh = true;
                if (bHigh)
                {
                    itmpi2 = iPvpRank[j];
                    ftmpf2 = fPvpList[j];
                    iPvpRank[j] = itmpi;
                    fPvpList[j] = fDeal;

                    itmpi = itmpi2;
                    fDeal = ftmpf2;
                }
            }
        }

        UIAtlas atlasChar = DataMgr.Instance.GetAtlasCharIcon();
        // When there are fewer characters than result slots, unfilled slots keep index 0 and show
        // the first character with deal -1.
        for(var i = 0; i < arPvpCharResultDeal.Length; i++)
        {
            int icharindex = iPvpRank[i];
            arPvpCharResultDeal[i].SetInfo(pvpCharList[icharindex].Name, pvpCharList[icharindex].WType, pvpCharList[icharindex].CType, pvpCharList[icharindex].PType, pvpCharList[icharindex].CurStar, pvpCharList[icharindex].ReinStep);

            // The atlas overload is used when the icon atlas is available, the path-only overload
            // otherwise.
            if (atlasChar != null)
            {
                arPvpCharResultDeal[i].SetInfo(atlasChar, pvpCharList[icharindex].Path);
            }
            else
            {
                arPvpCharResultDeal[i].SetInfo(pvpCharList[icharindex].Path);
            }

            // The ranked float is paired with the text damage from the same character's battle
            // slot.
            arPvpCharResultDeal[i].SetDeal(fPvpList[i], arPvpCharItem[icharindex].GetDeal());
        }

        // Outcome code set by TimeOverPvp, FriendlyWin or FriendlyLose: above 1 is a win, 1 a
        // draw, anything else a loss.
        if(iPvpClear > 1)
        {
            groupResultWin.SetActive(true);
            groupResultDraw.SetActive(false);
            groupResultLose.SetActive(false);
        }
        else if(iPvpClear == 1)
        {
            groupResultWin.SetActive(false);
            groupResultDraw.SetActive(true);
            groupResultLose.SetActive(false);
        }
        else
        {
            groupResultWin.SetActive(false);
            groupResultDraw.SetActive(false);
            groupResultLose.SetActive(true);
        }
        gameUIMgr.OpenPopupPvpResult();

        // Runs after the result is shown so the new points and rank become the baseline for the
        // next match.
        SetPvpRank();

        bLoading = false;
    }

    /// <summary>
    /// Halts only the match clock; unlike FinishPvp it shows no result and changes no totals.
    /// </summary>
    public void StopPvp()
    {
        bPvp = false;
    }

    protected void CreateItems()
    {
        // Makes eight slots; an existing array is reused, but new instances are created on every
        // call.
        if (arPvpCharItem == null)
            arPvpCharItem = new PvpCharItem[8];

        for (var i = 0; i < 8; i++)
        {
            GameObject goItem = Instantiate(prfPvpCharItem);
            // SetParent keeps the world transform, so the local scale is set back to one under the
            // new parent.
            goItem.transform.SetParent(trfPvpChar);
            goItem.transform.localScale = Vector3.one;
            
            arPvpCharItem[i] = goItem.GetComponent<PvpCharItem>();
        }
        tblPvpChar.repositionNow = true;
    }

    protected void ReInitItems()
    {
        // The list is rebuilt first so the slots show the current battle list. Only as many
        // characters as there are slots are shown, and slots past the list are switched off.
        ReCalcPvpChar();

        UIAtlas atlasChar = DataMgr.Instance.GetAtlasCharIcon();
        for (var i = 0; i < arPvpCharItem.Length; i++)
        {
            if (i < pvpCharList.Count)
            {
                arPvpCharItem[i].SetInfo(pvpCharList[i].Name, pvpCharList[i].WType, pvpCharList[i].CType, pvpCharList[i].PType, pvpCharList[i].CurStar, pvpCharList[i].ReinStep);

                if (atlasChar != null)
                {
                    arPvpCharItem[i].SetInfo(atlasChar, pvpCharList[i].Path);
                }
                else
                {
                    arPvpCharItem[i].SetInfo(pvpCharList[i].Path);
                }
                // Clears the retire state and the damage left from the previous match.
                arPvpCharItem[i].SetRetire(false);
                arPvpCharItem[i].SetDeal(0f, "0");
            }
            else
            {
                arPvpCharItem[i].SetCharOff();
            }
        }
    }

    /// <summary>
    /// Builds a new sCharData per battle list entry, copying fields from charDataList. Attack,
    /// defense and HP are computed at level 1 with the entry's ReinStep and stars.
    /// </summary>
    public void ReCalcPvpChar()
    {
        // The list object is reused and emptied, so earlier results of GetPvpCharList see the
        // rebuilt contents.
        if (pvpCharList == null)
            pvpCharList = new List<sCharData>();
        pvpCharList.Clear();

        iPvpFriendlyReinAvr = 0;
        iPvpFriendlyStarAvr = 0;
        iPvpFriendlyBaseStarAvr = 0;
        for (var i = 0; i < DataMgr.Instance.iCharBattleList.Count; i++)
        {
            // Each battle list value is used as an index into charDataList.
            int itmp = DataMgr.Instance.iCharBattleList[i];

            sCharData chardata = new sCharData();
            
            chardata.ID = itmp;
            chardata.Path = DataMgr.Instance.charDataList[itmp].Path;
            chardata.Name = DataMgr.Instance.charDataList[itmp].Name;
            chardata.BType = DataMgr.Instance.charDataList[itmp].BType;
            chardata.WType = DataMgr.Instance.charDataList[itmp].WType;
            chardata.CType = DataMgr.Instance.charDataList[itmp].CType;
            chardata.PType = DataMgr.Instance.charDataList[itmp].PType;
            chardata.BaseStar = DataMgr.Instance.charDataList[itmp].BaseStar;
            chardata.BaseAtk = DataMgr.Instance.charDataList[itmp].BaseAtk;
            chardata.BaseDef = DataMgr.Instance.charDataList[itmp].BaseDef;
            chardata.BaseHp = DataMgr.Instance.charDataList[itmp].BaseHp;
            chardata.CrtRate = DataMgr.Instance.charDataList[itmp].CrtRate;
            chardata.CrtPow = DataMgr.Instance.charDataList[itmp].CrtPow;
            chardata.AvoidRate = DataMgr.Instance.charDataList[itmp].AvoidRate;
            chardata.AtkTime = DataMgr.Instance.charDataList[itmp].AtkTime;
            chardata.AtkRange = DataMgr.Instance.charDataList[itmp].AtkRange;
            chardata.MoveSpd = DataMgr.Instance.charDataList[itmp].MoveSpd;
            chardata.AtkCnt = DataMgr.Instance.charDataList[itmp].AtkCnt;
            chardata.PassiveSkill = DataMgr.Instance.charDataList[itmp].PassiveSkill;
            chardata.ActiveSkill = DataMgr.Instance.charDataList[itmp].ActiveSkill;
            chardata.KanoSkill = DataMgr.Instance.charDataList[itmp].KanoSkill;
            chardata.Level = 1;
            chardata.ReinStep = DataMgr.Instance.charDataList[itmp].ReinStep;
            chardata.CurStar = DataMgr.Instance.charDataList[itmp].CurStar;
            chardata.PasvLevel = DataMgr.Instance.charDataList[itmp].PasvLevel;
            chardata.ActvLevel = DataMgr.Instance.charDataList[itmp].ActvLevel;
            chardata.KanoLevel = DataMgr.Instance.charDataList[itmp].KanoLevel;

            chardata.CurAtk = DataMgr.Instance.CalcCharAtk(chardata.BaseAtk, 1, chardata.ReinStep, chardata.BaseStar, chardata.CurStar);
            chardata.CurDef = DataMgr.Instance.CalcCharDef(chardata.BaseDef, 1, chardata.ReinStep, chardata.BaseStar, chardata.CurStar);
            chardata.CurHp = DataMgr.Instance.CalcCharHp(chardata.BaseHp, 1, chardata.ReinStep, chardata.BaseStar, chardata.CurStar);
            // Battle HP starts full.
            chardata.CurHpBattle = chardata.CurHp;

            pvpCharList.Add(chardata);

            // Sums for the averages; the star sum counts only stars gained above BaseStar.
            iPvpFriendlyReinAvr += chardata.ReinStep;
            iPvpFriendlyStarAvr += (chardata.CurStar - chardata.BaseStar);
            iPvpFriendlyBaseStarAvr += chardata.BaseStar;
        }
        // Integer division truncates, so ReinSteps 3, 4 and 4 average to 3. An empty battle list
        // makes Count 0, and these divisions throw DivideByZeroException.
        iPvpFriendlyReinAvr /= pvpCharList.Count;
        iPvpFriendlyStarAvr /= pvpCharList.Count;
        iPvpFriendlyBaseStarAvr /= pvpCharList.Count;
    }

    public long GetFriendlyReinAvr()
    {
        return iPvpFriendlyReinAvr;
    }

    public int GetFriendlyStarAvr()
    {
        return iPvpFriendlyStarAvr;
    }

    public int GetFriendlyBaseStarAvr()
    {
        return iPvpFriendlyBaseStarAvr;
    }

    /// <summary>
    /// Builds the list on first use if no match has built it yet; otherwise it returns the list
    /// from the last ReCalcPvpChar.
    /// </summary>
    public List<sCharData> GetPvpCharList()
    {
        if(pvpCharList == null)
        {
            ReCalcPvpChar();
        }
        return pvpCharList;
    }
    
    public void UpdatePvpChar(int index, BigInteger bideal, float fdeal)
    {
        // Indexes outside the character list are ignored.
        if (index < 0 || index >= pvpCharList.Count)
            return;

        // The BigInteger damage is shown as text through ToStringFormat, and the float is passed
        // alongside it.
        arPvpCharItem[index].SetDeal(fdeal, bideal.ToStringFormat());
    }

    /// <summary>
    /// Adds 2 so FinishPvp reads the code as a win, and counts the win in both the overall and the
    /// daily totals.
    /// </summary>
    public void FriendlyWin()
    {
        iPvpClear += 2;
        DataMgr.playData.PvpWinCount++;

        DataMgr.dailyData.PvpWinCnt++;
    }

    public void FriendlyLose()
    {
        // Zero is read as a loss; only the overall loss total is counted.
        iPvpClear = 0;
        DataMgr.playData.PvpLoseCount++;
    }

    /// <summary>
    /// Expects a fraction of full HP for the progress bar and the P2 label: 0.4567 shows 45.67 and
    /// fills the bar a little under half.
    /// </summary>
    public void SetFriendlyHp(float fhp)
    {
        fPvpFriendlyHp = fhp;

        lblPvpPlayFriendlyHp.text = string.Format("{0:P2}", fPvpFriendlyHp);
        prgPvpPlayFriendlyHp.value = fPvpFriendlyHp;
    }

    public void SetEnemyHp(float fhp)
    {
        fPvpEnemyHp = fhp;

        lblPvpPlayEnemyHp.text = string.Format("{0:P2}", fPvpEnemyHp);
        prgPvpPlayEnemyHp.value = fPvpEnemyHp;
    }

    /// <summary>
    /// Returns the name generated in StartPvp; it is empty before the first match.
    /// </summary>
    public string GetPvpEnemyName()
    {
        return strPvpEnemyName;
    }
}
