/*
 * Tracks the remaining seconds of six timed boosts indexed by BOOSTTYPE, plus a separate in-memory
 * x5 speed timer. Each boost switches its effect on or off in GTimeMgr, AAtkMgr, SRateMgr,
 * ReinPointMgr or ArtfPointMgr and drives a countdown icon. Awake loads the timers from
 * connectDBMgr and re-enables any running effects, and Start launches a realtime coroutine that
 * removes one second per tick. DecreaseTime removes a larger elapsed span at once. SetBoostTime
 * starts or extends a timer and mirrors it into PlayerPrefs, and SaveLeftTime writes the list
 * back. The x5, ACCEL2 and ACCEL timers share icon slot 0 and one shop rate, with priority x5,
 * then ACCEL2 at 0.9, then ACCEL at 0.5.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Each value is the index of one timer in boostLeftTimeList and of its icon in arGoBoostIcon, so
/// the order must match the stored timer data.
/// </summary>
public enum BOOSTTYPE
{
    ACCEL,
    ACCEL2,
    PRIMEATK,
    STAGERATE,
    REIN_PT,
    ARTF_PT,
}

public class UseTimeMgr : MonoBehaviour
{
    /// <summary>
    /// These labels for the shared speed icon are chosen by SetBoostIcon according to which timer
    /// is shown.
    /// </summary>
    const string STR_Time2 = "x2";
    const string STR_Time3 = "x3";
    const string STR_Time5 = "x5";
    /// <summary>
    /// This colour is applied to the shared label and the slot 0 countdown while the x5 timer runs.
    /// The other cases use white.
    /// </summary>
    readonly static Color CLR_Time5 = new Color(0.992f, 1f, 0f);

    [Header("Manager Component")]
    [SerializeField]
    protected ConnectDBMgr connectDBMgr;

    [Header("Boost Use Time")]
    [SerializeField]
    protected UITable tblBoost;
    [SerializeField]
    protected Transform trfBoost;
    [SerializeField]
    protected Transform trfBoostInvisible;
    /// <summary>
    /// Icon objects indexed by BOOSTTYPE. Awake hides every slot, and SetBoostIcon folds index 1
    /// into 0, so slot 0 stands for both speed timers.
    /// </summary>
    [SerializeField]
    protected GameObject[] arGoBoostIcon;
    /// <summary>
    /// Countdown labels with the same indexing. Slot 0 shows whichever of x5, ACCEL2 or ACCEL
    /// currently has priority.
    /// </summary>
    [SerializeField]
    protected UILabel[] arLblBoostTime;
    /// <summary>
    /// SetBoostIcon enables this only when the displayed speed time is 0.
    /// </summary>
    [SerializeField]
    protected UIShowAvail saBtime;
    [SerializeField]
    protected UILabel lblBtime;
    [SerializeField]
    protected UISprite sprBtime;
    [SerializeField]
    protected GameObject goBtime3;
    [SerializeField]
    protected GameObject goBtime5;
    /// <summary>
    /// Remaining seconds per BOOSTTYPE. The list is loaded lazily in Awake or DecreaseTime and
    /// written back by SaveLeftTime. SetBoostIcon also writes into it, not only reads it.
    /// </summary>
    [HideInInspector]
    public LeftTimeData[] boostLeftTimeList;

    /// <summary>
    /// Seconds left on the x5 speed effect. It lives only in this field, outside boostLeftTimeList,
    /// and takes display priority over both accel timers.
    /// </summary>
    protected int iAbilTime5Left = 0;

    /// <summary>
    /// Loading and effect activation happen only when the list has not already been assigned.
    /// </summary>
    private void Awake()
    {
        if(boostLeftTimeList == null)
        {
            boostLeftTimeList = connectDBMgr.GetLeftTimeData(6, 6).ToArray();
            if(boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime != 0)
            {
                GTimeMgr.Instance.SetTimeOn(true);

                // ACCEL alone sets the shop rate to 0.5. When ACCEL2 also has time, the next block
                // sets 0.9 afterwards, so the faster rate wins.
                if(boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime <= 0)
                    GTimeMgr.Instance.AlterShopAdd(0.5f);
            }

            if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime != 0)
            {
                GTimeMgr.Instance.SetTimeOn(true);
                GTimeMgr.Instance.AlterShopAdd(0.9f);
            }

            if (boostLeftTimeList[(int)BOOSTTYPE.PRIMEATK].LeftTime != 0)
                AAtkMgr.Instance.SetBoost(true);

            if (boostLeftTimeList[(int)BOOSTTYPE.STAGERATE].LeftTime != 0)
                SRateMgr.Instance.SetBoost(true);

            if (boostLeftTimeList[(int)BOOSTTYPE.REIN_PT].LeftTime != 0)
                ReinPointMgr.Instance.SetBoost(true);

            if (boostLeftTimeList[(int)BOOSTTYPE.ARTF_PT].LeftTime != 0)
                ArtfPointMgr.Instance.SetBoost(true);
        }

        // Every icon starts hidden and is shown again only by later SetBoostIcon calls.
        for (int i = 0; i < arGoBoostIcon.Length; i++)
        {
            if (arGoBoostIcon[i] != null)
                arGoBoostIcon[i].SetActive(false);
        }

        saBtime.SetEnable(true);

        // The x5 timer always starts at 0, because it is not restored from saved data.
        iAbilTime5Left = 0;
    }

    private void Start()
    {
        // The coroutine indexes boostLeftTimeList on every tick, so it relies on Awake having
        // loaded the list.
        StartCoroutine(Update1Sec());
    }

    public void TestAbil5()
    {
        // Logs only the local UTC offset of the current time and changes no timer.
        Debug.Log(System.DateTime.Now.ToString("zzz"));
    }

    /// <summary>
    /// Waits in real seconds, so Time.timeScale does not speed up or slow down the countdowns. Each
    /// tick counts down x5 first, then every timer above 0.
    /// </summary>
    protected IEnumerator Update1Sec()
    {
        while (true)
        {
            yield return new WaitForSecondsRealtime(1.0f);

            ChangeAbil5Time();

            for (int i = 0; i < boostLeftTimeList.Length; i++)
            {
                if (boostLeftTimeList[i].LeftTime > 0)
                {
                    //시간 차이 배율은 합쳐서 빽스 아이콘에 표시
                    if (i == (int)BOOSTTYPE.ACCEL && boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime > 0)
                        continue;

                    ChangeBoostTime(i);
                }
            }
        }
    }

    /// <summary>
    /// Subtracts itime elapsed seconds from every running timer at once, turns each effect on or
    /// off by whether time remains, then redraws every icon. showtime and realindex record what
    /// slot 0 should show. Later blocks override earlier ones, so x5 beats ACCEL2 and ACCEL2 beats
    /// ACCEL.
    /// </summary>
    public void DecreaseTime(int itime)
    {
        if (boostLeftTimeList == null)
        {
            boostLeftTimeList = connectDBMgr.GetLeftTimeData(6, 6).ToArray();
        }

        int showtime = 0;
        int realindex = 0;

        // As in the per-second tick, ACCEL is reduced only when ACCEL2 is exactly 0.
        if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime > 0 &&
            boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime == 0)
        {
            if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime <= itime)
            {
                //아직 완료된 것이 아닌 만큼만 빼준다.
                boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime = 0;

                if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime <= 0)
                    GTimeMgr.Instance.AlterShopAdd(0f);
            }
            else
            {
                //오프라인 동안 걸린 시간만큼 제거해준다.
                boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime -= itime;
                showtime = boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime;
                realindex = (int)BOOSTTYPE.ACCEL;

                GTimeMgr.Instance.AlterShopAdd(0.5f);
            }
        }

        // Elapsed time beyond the end of ACCEL2 is not carried over to ACCEL. With ACCEL2 at 50,
        // ACCEL at 100 and itime 80, ACCEL2 ends at 0, ACCEL stays at 100 and the rate becomes
        // 0.5.
        if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime > 0)
        {
            if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime <= itime)
            {
                //아직 완료된 것이 아닌 만큼만 빼준다.
                boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime = 0;

                if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime <= 0)
                    GTimeMgr.Instance.AlterShopAdd(0f);
                else
                {
                    GTimeMgr.Instance.AlterShopAdd(0.5f);
                    showtime = boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime;
                    realindex = (int)BOOSTTYPE.ACCEL;
                }
            }
            else
            {
                //오프라인 동안 걸린 시간만큼 제거해준다.
                boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime -= itime;
                showtime = boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime;
                realindex = (int)BOOSTTYPE.ACCEL2;

                GTimeMgr.Instance.AlterShopAdd(0.9f);
            }
        }

        if (boostLeftTimeList[(int)BOOSTTYPE.PRIMEATK].LeftTime > 0)
        {
            if (boostLeftTimeList[(int)BOOSTTYPE.PRIMEATK].LeftTime <= itime)
            {
                //아직 완료된 것이 아닌 만큼만 빼준다.
                boostLeftTimeList[(int)BOOSTTYPE.PRIMEATK].LeftTime = 0;

                AAtkMgr.Instance.SetBoost(false);
            }
            else
            {
                AAtkMgr.Instance.SetBoost(true);

                //오프라인 동안 걸린 시간만큼 제거해준다.
                boostLeftTimeList[(int)BOOSTTYPE.PRIMEATK].LeftTime -= itime;
            }
        }

        if (boostLeftTimeList[(int)BOOSTTYPE.STAGERATE].LeftTime > 0)
        {
            if (boostLeftTimeList[(int)BOOSTTYPE.STAGERATE].LeftTime <= itime)
            {
                //아직 완료된 것이 아닌 만큼만 빼준다.
                boostLeftTimeList[(int)BOOSTTYPE.STAGERATE].LeftTime = 0;

                SRateMgr.Instance.SetBoost(false);
            }
            else
            {
                SRateMgr.Instance.SetBoost(true);

                //오프라인 동안 걸린 시간만큼 제거해준다.
                boostLeftTimeList[(int)BOOSTTYPE.STAGERATE].LeftTime -= itime;
            }
        }

        if (boostLeftTimeList[(int)BOOSTTYPE.REIN_PT].LeftTime > 0)
        {
            if (boostLeftTimeList[(int)BOOSTTYPE.REIN_PT].LeftTime <= itime)
            {
                //아직 완료된 것이 아닌 만큼만 빼준다.
                boostLeftTimeList[(int)BOOSTTYPE.REIN_PT].LeftTime = 0;

                ReinPointMgr.Instance.SetBoost(false);
            }
            else
            {
                ReinPointMgr.Instance.SetBoost(true);

                //오프라인 동안 걸린 시간만큼 제거해준다.
                boostLeftTimeList[(int)BOOSTTYPE.REIN_PT].LeftTime -= itime;
            }
        }

        if (boostLeftTimeList[(int)BOOSTTYPE.ARTF_PT].LeftTime > 0)
        {
            if (boostLeftTimeList[(int)BOOSTTYPE.ARTF_PT].LeftTime <= itime)
            {
                //아직 완료된 것이 아닌 만큼만 빼준다.
                boostLeftTimeList[(int)BOOSTTYPE.ARTF_PT].LeftTime = 0;

                ArtfPointMgr.Instance.SetBoost(false);
            }
            else
            {
                ArtfPointMgr.Instance.SetBoost(true);

                //오프라인 동안 걸린 시간만큼 제거해준다.
                boostLeftTimeList[(int)BOOSTTYPE.ARTF_PT].LeftTime -= itime;
            }
        }

        // The x5 block runs last, so when it has time left it claims slot 0 with realindex -1.
        if (iAbilTime5Left > 0)
        {
            if (iAbilTime5Left <= itime)
            {
                //아직 완료된 것이 아닌 만큼만 빼준다.
                iAbilTime5Left = 0;
                GTimeMgr.Instance.SetAbil5(false);
            }
            else
            {
                //오프라인 동안 걸린 시간만큼 제거해준다.
                iAbilTime5Left -= itime;
                showtime = iAbilTime5Left;
                realindex = -1;

                GTimeMgr.Instance.SetAbil5(true);
            }
        }

        // With nothing running, realindex 0 and showtime 0 hide slot 0. Otherwise SetBoostIcon
        // writes the chosen timer's own value back and shows the highest-priority time.
        SetBoostIcon(0, realindex, showtime > 0, showtime);

        // The icons for the other four boosts follow each manager's boost flag, which the blocks
        // above have just set from the timers.
        SetBoostIcon((int)BOOSTTYPE.PRIMEATK, (int)BOOSTTYPE.PRIMEATK, AAtkMgr.Instance.GetBoost(), boostLeftTimeList[(int)BOOSTTYPE.PRIMEATK].LeftTime);
        SetBoostIcon((int)BOOSTTYPE.STAGERATE, (int)BOOSTTYPE.STAGERATE, SRateMgr.Instance.GetBoost(), boostLeftTimeList[(int)BOOSTTYPE.STAGERATE].LeftTime);
        SetBoostIcon((int)BOOSTTYPE.REIN_PT, (int)BOOSTTYPE.REIN_PT, ReinPointMgr.Instance.GetBoost(), boostLeftTimeList[(int)BOOSTTYPE.REIN_PT].LeftTime);
        SetBoostIcon((int)BOOSTTYPE.ARTF_PT, (int)BOOSTTYPE.ARTF_PT, ArtfPointMgr.Instance.GetBoost(), boostLeftTimeList[(int)BOOSTTYPE.ARTF_PT].LeftTime);
    }

    /// <summary>
    /// Only boostLeftTimeList is written, so iAbilTime5Left is lost across sessions. bnothread is
    /// passed unchanged to UpdateLeftTimeData.
    /// </summary>
    public void SaveLeftTime(bool bnothread = false)
    {
        connectDBMgr.UpdateLeftTimeData(boostLeftTimeList, bnothread);
    }

    public int GetLeftTimeSpd()
    {
        if (boostLeftTimeList == null)
            return 0;

        // Returns the combined remaining speed time, or 0 before the list is loaded.
        return boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime + boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime;
    }
    
    /// <summary>
    /// inum -1 means x5, and 0 to 5 are BOOSTTYPE indexes. Each case starts or extends a timer,
    /// copies its value to PlayerPrefs, enables the effect and updates the icon. bads marks an ad
    /// reward, which for the two speed timers replaces the time instead of adding to it.
    /// </summary>
    public void SetBoostTime(int inum, int iaddtime, bool bads = false)
    {
        switch (inum)
        {
            //5배는 2/3배와 같이 있지 않아요..
            case -1:
                // A running x5 is neither extended nor restarted, and the early return also skips
                // PlayerPrefs.Save.
                if (iAbilTime5Left > 0)
                    return;

                iAbilTime5Left = iaddtime;
                GTimeMgr.Instance.SetAbil5(true);

                SetBoostIcon(0, -1, true, iAbilTime5Left);

                break;
            //2배
            case 0:
                //3배 중 중복시간 변경 확인
                if (boostLeftTimeList[1].LeftTime > 0 && bads)
                    return;
                //2배 중 중복시간 변경 확인 (광고보상일경우(bads == true))
                if (bads && boostLeftTimeList[0].LeftTime >= iaddtime)
                    return;

                if (boostLeftTimeList[0].LeftTime <= 0)
                {
                    boostLeftTimeList[0].LeftTime = iaddtime;
                    GTimeMgr.Instance.SetTimeOn(true);
                }
                else if(bads)
                    boostLeftTimeList[0].LeftTime = iaddtime;
                else
                {
                    boostLeftTimeList[0].LeftTime += iaddtime;
                }

                // The PlayerPrefs keys hold a float copy of each timer, and this class never reads
                // them back.
                PlayerPrefs.SetFloat("boostaccel2", (float)boostLeftTimeList[0].LeftTime);
                // x2 under a running x3 keeps x3's rate.
                GTimeMgr.Instance.AlterShopAdd(boostLeftTimeList[1].LeftTime > 0 ? 0.9f : 0.5f);

                // While x5 runs, the shared icon keeps showing x5, so only the timer changes here.
                if (iAbilTime5Left <= 0)
                    SetBoostIcon(0, 0, true, boostLeftTimeList[0].LeftTime);

                break;
            //3배
            case 1:
                //3배 중 중복시간 변경 확인
                if (bads && boostLeftTimeList[1].LeftTime >= iaddtime)
                    return;

                // Follows the same rules as case 0 without the x3 restriction. The rate is always
                // 0.9 here.
                if (boostLeftTimeList[1].LeftTime <= 0)
                {
                    boostLeftTimeList[1].LeftTime = iaddtime;
                    GTimeMgr.Instance.SetTimeOn(true);
                }
                else if (bads)
                    boostLeftTimeList[1].LeftTime = iaddtime;
                else
                {
                    boostLeftTimeList[1].LeftTime += iaddtime;
                }

                PlayerPrefs.SetFloat("boostaccel3", (float)boostLeftTimeList[1].LeftTime);
                GTimeMgr.Instance.AlterShopAdd(0.9f);

                if (iAbilTime5Left <= 0)
                    SetBoostIcon(0, 1, true, boostLeftTimeList[1].LeftTime);

                break;
            //기본 공격력 x10
            case 2:
                // Cases 2 to 5 add to a running timer or start a stopped one, and they ignore
                // bads.
                if (boostLeftTimeList[2].LeftTime > 0)
                    boostLeftTimeList[2].LeftTime += iaddtime;
                else
                    boostLeftTimeList[2].LeftTime = iaddtime;

                PlayerPrefs.SetFloat("boostprime", (float)boostLeftTimeList[2].LeftTime);

                SetBoostIcon(2, 2, true, boostLeftTimeList[2].LeftTime);
                AAtkMgr.Instance.SetBoost(true);
                break;
            //스테이지 보상 x10
            case 3:
                if (boostLeftTimeList[3].LeftTime > 0)
                    boostLeftTimeList[3].LeftTime += iaddtime;
                else
                    boostLeftTimeList[3].LeftTime = iaddtime;

                PlayerPrefs.SetFloat("booststage2", (float)boostLeftTimeList[3].LeftTime);

                SetBoostIcon(3, 3, true, boostLeftTimeList[3].LeftTime);
                SRateMgr.Instance.SetBoost(true);
                break;
            //환생 포인트 x2
            case 4:
                if (boostLeftTimeList[4].LeftTime > 0)
                    boostLeftTimeList[4].LeftTime += iaddtime;
                else
                    boostLeftTimeList[4].LeftTime = iaddtime;

                PlayerPrefs.SetFloat("boostrein", (float)boostLeftTimeList[4].LeftTime);

                SetBoostIcon(4, 4, true, boostLeftTimeList[4].LeftTime);
                ReinPointMgr.Instance.SetBoost(true);
                break;

            //유적 포인트 x2
            case 5:
                if (boostLeftTimeList[5].LeftTime > 0)
                    boostLeftTimeList[5].LeftTime += iaddtime;
                else
                    boostLeftTimeList[5].LeftTime = iaddtime;

                PlayerPrefs.SetFloat("boostartf", (float)boostLeftTimeList[5].LeftTime);

                SetBoostIcon(5, 5, true, boostLeftTimeList[5].LeftTime);
                ArtfPointMgr.Instance.SetBoost(true);
                break;
        }

        // Runs after every case that does not return early, including an inum outside -1 to 5,
        // which changes nothing else.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Shows or hides icon slot index and sets its countdown text. realindex names the timer that
    /// itime belongs to, and that timer is overwritten with itime, so this method also sets time
    /// and not only displays it.
    /// </summary>
    public void SetBoostIcon(int index, int realindex, bool bshow, int itime)
    {
        if (index >= arGoBoostIcon.Length)
            return;

        // The x5 value (-1) and ACCEL2 (1) are both drawn in ACCEL's slot 0.
        if (index == -1 || index == 1)
            index = 0;

        if (arGoBoostIcon[index] != null)
            arGoBoostIcon[index].SetActive(bshow);

        switch (realindex)
        {
            // For -1, 0 and 1, itime is stored first. The label, colour, sprite and displayed time
            // are then chosen by priority, not by realindex. For example, realindex 0 with itime
            // 40 while ACCEL2 has 90 stores 40 in ACCEL but displays 90 as x3.
            case -1:
            case 0:
            case 1:
                //표시될 시간을 넣어준다.
                if (realindex == -1)
                    iAbilTime5Left = itime;
                else
                    boostLeftTimeList[realindex].LeftTime = itime;

                //표시될 시간을 제대로 넣어준다.
                if (iAbilTime5Left > 0)
                {
                    itime = iAbilTime5Left;
                    lblBtime.text = STR_Time5;
                    lblBtime.color = CLR_Time5;

                    if (arLblBoostTime[index] != null)
                        arLblBoostTime[index].color = CLR_Time5;

                    sprBtime.spriteName = "icon_adboost2";
                    goBtime3.SetActive(false);
                    goBtime5.SetActive(true);
                }
                else if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime > 0)
                {
                    itime = boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime;
                    lblBtime.text = STR_Time3;
                    lblBtime.color = Color.white;

                    if (arLblBoostTime[index] != null)
                        arLblBoostTime[index].color = Color.white;

                    sprBtime.spriteName = "icon_adboost2";
                    goBtime3.SetActive(true);
                    goBtime5.SetActive(false);
                }
                else
                {
                    itime = boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime;
                    lblBtime.text = STR_Time2;
                    lblBtime.color = Color.white;

                    if (arLblBoostTime[index] != null)
                        arLblBoostTime[index].color = Color.white;

                    sprBtime.spriteName = "icon_adboost";
                    goBtime3.SetActive(false);
                    goBtime5.SetActive(false);
                }

                //광고보기는 시간이 0일때만 보여준다.
                saBtime.SetEnable(itime == 0);
                break;
            default:
                // The other boosts have no shared slot, so the timer simply takes itime.
                boostLeftTimeList[realindex].LeftTime = itime;
                break;
        }

        // A negative itime blanks the label, while 0 is still formatted through GetTimeString.
        if (itime < 0)
        {
            if (arLblBoostTime[index] != null)
                arLblBoostTime[index].text = string.Empty;
        }
        else if (arLblBoostTime[index] != null)
        {
            arLblBoostTime[index].text = Singleton<StringMgr>.Instance.GetTimeString(itime);
        }

        if (arGoBoostIcon[index] != null)
            arGoBoostIcon[index].transform.localScale = Vector3.one;

        // Asks the table to lay out its children again on its next update after an icon changes.
        tblBoost.repositionNow = true;
    }

    /// <summary>
    /// The one-second tick for x5, which returns at once when x5 is not running.
    /// </summary>
    protected void ChangeAbil5Time()
    {
        //5배 스킬이 사용중이지 않으면 아무 처리도 하지 않는다.
        if (iAbilTime5Left <= 0)
            return;

        iAbilTime5Left--;

        //5배 스킬이 1초 지나고 꺼집니다.
        if (iAbilTime5Left <= 0)
        {
            iAbilTime5Left = 0;
            GTimeMgr.Instance.SetAbil5(false);

            if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime > 0)
            {
                GTimeMgr.Instance.AlterShopAdd(0.9f);
                SetBoostIcon(0, 1, true, boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime);
            }
            else if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime > 0)
            {
                GTimeMgr.Instance.AlterShopAdd(0.5f);
                SetBoostIcon(0, 0, true, boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime);
            }
            else
            {
                GTimeMgr.Instance.AlterShopAdd(0f);
                SetBoostIcon(0, 0, false, 0);
            }

            return;
        }

        int itime;
        if (iAbilTime5Left > 0)
            itime = iAbilTime5Left;
        else if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime > 0)
            itime = boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime;
        else
            itime = boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime;

        // Each tick refreshes only the slot 0 text and leaves the icon state unchanged.
        if (arLblBoostTime[0] != null)
            arLblBoostTime[0].text = Singleton<StringMgr>.Instance.GetTimeString(itime);
    }

    /// <summary>
    /// Update1Sec calls this only for timers above 0. It subtracts one second, then either switches
    /// the boost off at 0 or refreshes its label.
    /// </summary>
    protected void ChangeBoostTime(int index)
    {
        boostLeftTimeList[index].LeftTime--;

        if (boostLeftTimeList[index].LeftTime <= 0)
        {
            boostLeftTimeList[index].LeftTime = 0;

            switch ((BOOSTTYPE)index)
            {
                // The tick cannot reach this case while ACCEL2 runs, because Update1Sec skips
                // ACCEL then. The icon stays while x5 runs.
                case BOOSTTYPE.ACCEL:
                    GTimeMgr.Instance.AlterShopAdd(0f);

                    if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime <= 0 && iAbilTime5Left <= 0)
                        SetBoostIcon(0, 0, false, 0);

                    break;
                case BOOSTTYPE.ACCEL2:
                    // When ACCEL2 expires, any remaining ACCEL takes over at 0.5 and its time
                    // appears in slot 0.
                    if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime <= 0)
                    {
                        GTimeMgr.Instance.AlterShopAdd(0f);

                        if (iAbilTime5Left <= 0)
                            SetBoostIcon(0, 1, false, 0);
                    }
                    else
                    {
                        GTimeMgr.Instance.AlterShopAdd(0.5f);

                        if (iAbilTime5Left <= 0)
                            SetBoostIcon(0, 0, true, boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime);
                    }

                    break;
                case BOOSTTYPE.PRIMEATK:
                    AAtkMgr.Instance.SetBoost(false);
                    SetBoostIcon((int)BOOSTTYPE.PRIMEATK, (int)BOOSTTYPE.PRIMEATK, false, 0);
                    break;
                case BOOSTTYPE.STAGERATE:
                    SRateMgr.Instance.SetBoost(false);
                    SetBoostIcon((int)BOOSTTYPE.STAGERATE, (int)BOOSTTYPE.STAGERATE, false, 0);
                    break;
                case BOOSTTYPE.REIN_PT:
                    ReinPointMgr.Instance.SetBoost(false);
                    SetBoostIcon((int)BOOSTTYPE.REIN_PT, (int)BOOSTTYPE.REIN_PT, false, 0);
                    break;
                case BOOSTTYPE.ARTF_PT:
                    ArtfPointMgr.Instance.SetBoost(false);
                    SetBoostIcon((int)BOOSTTYPE.ARTF_PT, (int)BOOSTTYPE.ARTF_PT, false, 0);
                    break;
            }

            return;
        }

        int itime = boostLeftTimeList[index].LeftTime;
        // Both speed timers share label 0, which shows the highest-priority remaining time rather
        // than the timer just decremented.
        switch ((BOOSTTYPE)index)
        {
            case BOOSTTYPE.ACCEL:
            case BOOSTTYPE.ACCEL2:
                if (iAbilTime5Left > 0)
                    itime = iAbilTime5Left;
                else if (boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime > 0)
                    itime = boostLeftTimeList[(int)BOOSTTYPE.ACCEL2].LeftTime;
                else
                    itime = boostLeftTimeList[(int)BOOSTTYPE.ACCEL].LeftTime;

                if (arLblBoostTime[0] != null)
                    arLblBoostTime[0].text = Singleton<StringMgr>.Instance.GetTimeString(itime);
                break;

            default:
                if (arLblBoostTime[index] != null)
                    arLblBoostTime[index].text = Singleton<StringMgr>.Instance.GetTimeString(itime);
                break;
        }
    }

    /// <summary>
    /// Zeroes x5 and every timer, turns each effect off and hides the icons. The default case
    /// returns, so the loop stops at the first index with no BOOSTTYPE value.
    /// </summary>
    public void ResetBoostTime()
    {
        iAbilTime5Left = 0;
        GTimeMgr.Instance.SetAbil5(false);

        for (int i = 0; i < boostLeftTimeList.Length; i++)
        {
            switch((BOOSTTYPE)i)
            {
                case BOOSTTYPE.ACCEL:
                case BOOSTTYPE.ACCEL2:
                    GTimeMgr.Instance.AlterShopAdd(0f);
                    break;
                case BOOSTTYPE.PRIMEATK:
                    AAtkMgr.Instance.SetBoost(false);
                    break;
                case BOOSTTYPE.STAGERATE:
                    SRateMgr.Instance.SetBoost(false);
                    break;
                case BOOSTTYPE.REIN_PT:
                    ReinPointMgr.Instance.SetBoost(false);
                    break;
                case BOOSTTYPE.ARTF_PT:
                    ArtfPointMgr.Instance.SetBoost(false);
                    break;
                default:
                    return;
            }

            boostLeftTimeList[i].LeftTime = 0;

            // For i = 1, SetBoostIcon folds the index into slot 0, so slot 0 is hidden twice.
            SetBoostIcon(i, i, false, 0);
        }
    }
}
