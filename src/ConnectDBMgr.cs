/*
 * Keeps a game's player state in a local SQLite database through SimpleSQL and keeps it in step
 * with a game server and the device clock. Unity lifecycle events drive it. Awake starts a
 * once-a-second loop that counts play time, saves locally each minute, and re-checks attendance
 * and uploads all data every five minutes. Pause, resume and disable save state and settle offline
 * time across the other managers. The network coroutines share one pattern: refresh the user
 * token, poll until it settles, post JSON with device and token headers, and retry on failure. The
 * remaining methods create, migrate, read and write single tables, and most writers run
 * synchronously on request or otherwise hand the statement to StartCoroutineAsync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CielaSpike;

using UnityEngine;

using UnityEngine.Networking;

using Firebase.Messaging;
using Firebase.Auth;

using SelroLin;
using SimpleSQL;

/// <summary>
/// A MonoBehaviour, so it must sit on a GameObject with every serialized manager field assigned in
/// the Inspector. The methods that use those references expect them to be set; only
/// CheckMessageData tests gameUIMgr for null.
/// </summary>
public class ConnectDBMgr : MonoBehaviour {
    /// <summary>
    /// Resource path of the TextAsset handed to SimpleSQL as the database file in Awake. It is
    /// relative to a Resources folder and has no extension.
    /// </summary>
    protected const string NAME_DATABASE_RES = "SwDatabase";
    /// <summary>
    /// Retry bound for the network loops. They run for i from 0 through I_RETRY inclusive, so a
    /// value of 3 allows four attempts before giving up.
    /// </summary>
    protected const int I_RETRY = 3;

    /// <summary>
    /// Guard for CalcApplicationTime. It is set when the offline-time calculation runs and cleared
    /// only by ProcessAtQuit, so repeated Start or resume calls without a pause in between settle
    /// elapsed time once.
    /// </summary>
    protected bool bCalc = false;
    /// <summary>
    /// True while CheckNTime is running. CalcApplicationTime reads it so that only one network-time
    /// poll loop exists at a time.
    /// </summary>
    protected bool bCheckTime = false;

    /// <summary>
    /// SimpleSQL manager that owns the database connection. Every query, insert and UpdateTable
    /// call in this class goes through it, and its active state is one of the checks that decide
    /// whether writes may run as coroutines.
    /// </summary>
    [SerializeField] protected SimpleSQLManager dbMgr;

    /// <summary>
    /// Manager references set in the Inspector. The timed ones receive elapsed offline seconds from
    /// CalcApplicationTime and persist their timers through SaveLeftTime.
    /// </summary>
    [SerializeField] protected GameUIMgr gameUIMgr;
    [SerializeField] protected GameMgr gameMgr;
    [SerializeField] protected CharMgr charMgr;
    [SerializeField] protected QuestMgr questMgr;
    [SerializeField] protected BootyMgr bootyMgr;
    [SerializeField] protected ShopMgr shopMgr;
    [SerializeField] protected DungeonMgr dungeonMgr;
    [SerializeField] protected PvpMgr pvpMgr;
    [SerializeField] protected DailyQuestMgr dailyQuestMgr;
    [SerializeField] protected AttendMgr attendMgr;
    [SerializeField] protected UseTimeMgr useTimeMgr;
    [SerializeField] protected AdsMgr adsMgr;

    /// <summary>
    /// Reacts to a key/value command. 'msg' shows the value as a toast for 7 seconds. 'exit' stops
    /// every coroutine on this component, including the clock loop, holds the cover, pauses time,
    /// starts a final real-time upload and shows a popup whose OK quits. 'kill' pauses and shows
    /// the quit popup without uploading. Any other key, an empty key or a missing gameUIMgr does
    /// nothing.
    /// </summary>
    public virtual void CheckMessageData(string key, string value) {
        if (gameUIMgr == null) return;
        if (string.IsNullOrEmpty(key)) return;
        switch (key) {
            case "msg":
                {
                    gameUIMgr.OpenToast(value, 7f);
                    break;
                }
            case "exit": {
                // Stopping everything first keeps the clock loop and any running upload or
                // attendance check from saving or posting while the final upload runs.
                StopAllCoroutines();
                CoverMgr.CoverReset();
                CoverMgr.CoverHold();
                Singleton<GTimeMgr>.Instance.PauseTime();
                // Uses the upload variant that waits in unscaled time and releases the cover on
                // every exit path. The popup opens at once and does not wait for the upload, so
                // tapping OK can quit before the upload completes.
                StartCoroutine(SvPostAllPlayDataRealtime());
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_exitforce"), -1, LocalizationText.GetText("all_ok"), FinishGame);
                break;
            }
            case "kill": {
                Singleton<GTimeMgr>.Instance.PauseTime();
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_killforce"), -1, LocalizationText.GetText("all_ok"), FinishGame);
                break;
            }
        }
    }

    /// <summary>
    /// Runs before Start. It points SimpleSQL at the bundled database file, registers this object
    /// with DataMgr so other code can reach the save methods, injects charMgr or questMgr into each
    /// stat singleton, and then starts the endless clock loop.
    /// </summary>
    protected virtual void Awake() {
        dbMgr.databaseFile = Resources.Load<TextAsset>(NAME_DATABASE_RES);		// databaseFile을 데이터베이스파일로 셋팅

        DataMgr.Instance.SetDBMgr(this);

        Singleton<AAtkMgr>.Instance.charMgr = charMgr;
        Singleton<ADefMgr>.Instance.charMgr = charMgr;
        Singleton<AHpMgr>.Instance.charMgr = charMgr;
        Singleton<AMovMgr>.Instance.charMgr = charMgr;
        Singleton<ARangeMgr>.Instance.charMgr = charMgr;
        Singleton<ARateMgr>.Instance.charMgr = charMgr;
        Singleton<ATimeMgr>.Instance.charMgr = charMgr;
        Singleton<CPowMgr>.Instance.charMgr = charMgr;
        Singleton<CPriceMgr>.Instance.charMgr = charMgr;
        Singleton<CRateMgr>.Instance.charMgr = charMgr;
        Singleton<DDecMgr>.Instance.charMgr = charMgr;
        Singleton<DIgnMgr>.Instance.charMgr = charMgr;
        Singleton<QGoldMgr>.Instance.questMgr = questMgr;
        Singleton<QPriceMgr>.Instance.questMgr = questMgr;
        Singleton<QTimeMgr>.Instance.questMgr = questMgr;
        Singleton<SRTimeMgr>.Instance.charMgr = charMgr;

        // Runs for the component's lifetime unless StopAllCoroutines is called, as the 'exit'
        // message does.
        StartCoroutine(CheckConnectContinuous());
    }

    /// <summary>
    /// Settles offline time on launch. bCalc is still false here, so the calculation runs.
    /// </summary>
    protected virtual void Start() {
        CalcApplicationTime();
    }

    /// <summary>
    /// Going to the background saves state synchronously and clears bCalc through ProcessAtQuit.
    /// Coming back runs CalcApplicationTime, which can then apply the time spent away.
    /// </summary>
    protected virtual void OnApplicationPause(bool pauseStatus) {
        UnityEngine.Debug.Log("C_OnApplicationPause: " + pauseStatus);
        if (pauseStatus) {
            ProcessAtQuit();
        }
        else {
            CalcApplicationTime();
        }
    }

    /// <summary>
    /// Passes bnothread true so that the play, equip and daily rows are written before OnDisable
    /// returns rather than by a coroutine. Stage and kano data and the timer managers are not saved
    /// here.
    /// </summary>
    protected virtual void OnDisable() {
        TimeUtils.SetRealTimeLast();
        UpdatePlayData(DataMgr.playData, true);
        UpdateEquipData(DataMgr.equipData, true);
        UpdateDailyData(DataMgr.dailyData, true);
    }

    /// <summary>
    /// Clearing bCalc first lets the next CalcApplicationTime run. The saves are synchronous and
    /// the timers are stored with SaveLeftTime(true), so nothing relies on a coroutine finishing
    /// after the app is paused.
    /// </summary>
    public void ProcessAtQuit() {
        UnityEngine.Debug.Log("C_ProcessAtQuit");
        bCalc = false;
        UpdateDataAndTime();
        UpdateCmpInfo();
    }

    /// <summary>
    /// Stamps the last-connect times and writes play, stage, equip, kano and daily data with the
    /// default bnothread false, so on an active object these writes go through coroutines. It then
    /// has each timer manager save its remaining times. The clock loop calls it each minute, and
    /// both upload coroutines call it first so local state is current before it is serialized.
    /// </summary>
    public void SaveDataRoutine() {
        UnityEngine.Debug.Log("C_SaveDataRoutine");
        TimeUtils.SetDTNowInstant();
        TimeUtils.SetRealTimeLast();
        DataMgr.playData.LatestConnect = TimeUtils.NowInstant();
        // LatestConnectN advances only when the clock is confirmed as network time, whereas
        // LatestConnect always advances. CheckLatestConnect compares against LatestConnectN for
        // the 21:00 reset and the attendance streak.
        if (TimeUtils.IsNetworkTime()) {
            DataMgr.playData.LatestConnectN = TimeUtils.NowInstant();
        }
        UpdatePlayData(DataMgr.playData);
        UpdateStageData(DataMgr.stageDatas);
        UpdateEquipData(DataMgr.equipData);
        UpdateKanoData(DataMgr.kanoData);
        UpdateDailyData(DataMgr.dailyData);
        bootyMgr.SaveLeftTime();
        dungeonMgr.SaveLeftTime();
        useTimeMgr.SaveLeftTime();
        shopMgr.SaveLeftTime();
        charMgr.SaveLeftTime();
    }

    public void ProcessAtLogout() {
    }

    /// <summary>
    /// Uploads the full play state to the server's main/daily endpoint. It saves locally first,
    /// stops quietly with no connectivity, then refreshes the user token and polls every 0.2 scaled
    /// seconds. Transport errors, a server error object or a non-zero ErrorCodeMsg code cause a
    /// retry, up to four attempts in total. Error code 4 signs the user out and opens a popup whose
    /// callback finishes the game.
    /// </summary>
    protected IEnumerator SvPostAllPlayData() {
        UnityEngine.Debug.Log("SvPostAllPlayData Started");
        SaveDataRoutine();

        if (Application.internetReachability == NetworkReachability.NotReachable) {
            UnityEngine.Debug.Log("Internet Not Rechable");
            yield break;
        }

        DataMgr.Instance.RefreshUserToken();

        // iRefreshUserToken stays -1 while the refresh is pending. Any other value ends the wait,
        // and only 0 lets the upload proceed.
        while (DataMgr.Instance.iRefreshUserToken == -1) {
            yield return YieldInstructionCache.WaitForSeconds(0.2f);
        }

        // With I_RETRY at 3, this runs i = 0, 1, 2, 3. A failure with i below 3 goes straight to
        // the next pass, with no delay between attempts.
        for (int i = 0; i <= I_RETRY; i++) {
            string accesstoken = DataMgr.Instance.GetAccessToken();
            // Checked on every pass, so a token that is missing on a retry ends the upload.
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(accesstoken)) {
                UnityEngine.Debug.Log(DataMgr.Instance.iRefreshUserToken);
                yield break;
            }

            string url = "https://game.example/api/v1/data/rein/maindaily";
            UnityWebRequest www = new UnityWebRequest(url, "POST");
            // Built inside the loop, so each retry sends the state as it is at that moment.
            // GetLeftTimeData reads every timer row from the local table.
            JsonMainDailyData objData = new JsonMainDailyData(
                DataMgr.playData,
                DataMgr.stageDatas,
                DataMgr.equipData,
                DataMgr.dailyData,
                DataMgr.Instance.charDataList,
                DataMgr.Instance.bootyBuyDataList,
                DataMgr.Instance.bootyDataList,
                DataMgr.Instance.questDataList,
                GetLeftTimeData()
            );
            byte[] jsonbyte = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(objData));
            UnityEngine.Debug.Log("UPLOAD DATA LENGTH: " + Singleton<StringMgr>.Instance.FileSize(jsonbyte.Length) + " : " + jsonbyte.Length);
            www.uploadHandler = new UploadHandlerRaw(jsonbyte);
            www.downloadHandler = new DownloadHandlerBuffer();
            // Each request carries the device identifier, the access token and a JSON content
            // type. The attendance request sends the same three headers.
            www.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            www.SetRequestHeader("Access-Token", accesstoken);
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.Send();

            // isError covers network and transport failures. An empty body is also treated as a
            // failure because the parse steps below need text.
            if (!www.isDone || www.isError || string.IsNullOrEmpty(www.downloadHandler.text)) {
                UnityEngine.Debug.Log("Error: RecvDataFromServer");
                www.Dispose();
                if (i >= I_RETRY) yield break;
                continue;
            }

            string strresult = www.downloadHandler.text.Trim();
            www.Dispose();

            // The body is first read as a ReqError. A parse exception is swallowed and leaves
            // error null, which counts as no server error and moves on to the ErrorCodeMsg check.
            ReqError error = null;
            try {
                error = JsonUtility.FromJson<ReqError>(strresult);
            }
            catch (Exception e) {}

            if (error != null && error.errors != null && error.errors.code != 0) {
                // Code 4 is handled at once, with no retry: Firebase sign-out and reset
                // preferences, then a popup whose callback finishes the game.
                if (error.errors.code == 4) {
                    SignOut();
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                    yield break;
                }

                if (i >= I_RETRY) {
                    UnityEngine.Debug.Log(strresult);
                    yield break;
                }
                continue;
            }

            ErrorCodeMsg data = null;
            try {
                data = JsonUtility.FromJson<ErrorCodeMsg>(strresult);
            }
            catch (Exception e) {
                UnityEngine.Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i >= I_RETRY) {
                    UnityEngine.Debug.Log(strresult);
                    yield break;
                }
                continue;
            }

            // Success requires an ErrorCodeMsg whose code is 0. Only then does the loop break.
            if (data == null || data.code != 0) {
                if (i >= I_RETRY) {
                    UnityEngine.Debug.Log(strresult);
                    yield break;
                }
                continue;
            }

            break;
        }
        UnityEngine.Debug.Log("SvPostAllPlayData Finished");
    }

    /// <summary>
    /// Same upload as SvPostAllPlayData, with two differences. Its waits use
    /// WaitForSecondsRealtime, which keeps counting when Time.timeScale is zero. Every exit path,
    /// on success or failure, calls CoverMgr.CoverRelease. The 'exit' message holds the cover
    /// before starting this coroutine, so each path releases it.
    /// </summary>
    protected IEnumerator SvPostAllPlayDataRealtime() {
        UnityEngine.Debug.Log("SvPostAllPlayDataRealtime Started");
        SaveDataRoutine();

        if (Application.internetReachability == NetworkReachability.NotReachable) {
            UnityEngine.Debug.Log("Internet Not Rechable");
            CoverMgr.CoverRelease();
            yield break;
        }

        DataMgr.Instance.RefreshUserToken();

        while (DataMgr.Instance.iRefreshUserToken == -1) {
            yield return new WaitForSecondsRealtime(0.2f);
        }

        for (int i = 0; i <= I_RETRY; i++) {
            string accesstoken = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(accesstoken)) {
                UnityEngine.Debug.Log(DataMgr.Instance.iRefreshUserToken);
                CoverMgr.CoverRelease();
                yield break;
            }

            string url = "https://game.example/api/v1/data/rein/maindaily";
            UnityWebRequest www = new UnityWebRequest(url, "POST");
            JsonMainDailyData objData = new JsonMainDailyData(
                DataMgr.playData,
                DataMgr.stageDatas,
                DataMgr.equipData,
                DataMgr.dailyData,
                DataMgr.Instance.charDataList,
                DataMgr.Instance.bootyBuyDataList,
                DataMgr.Instance.bootyDataList,
                DataMgr.Instance.questDataList,
                GetLeftTimeData()
            );
            byte[] jsonbyte = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(objData));
            www.uploadHandler = new UploadHandlerRaw(jsonbyte);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            www.SetRequestHeader("Access-Token", accesstoken);
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.Send();

            if (!www.isDone || www.isError || string.IsNullOrEmpty(www.downloadHandler.text)) {
                UnityEngine.Debug.Log("Error: RecvDataFromServer");
                www.Dispose();
                if (i >= I_RETRY) {
                    CoverMgr.CoverRelease();
                    yield break;
                }
                continue;
            }

            string strresult = www.downloadHandler.text.Trim();
            www.Dispose();

            ReqError error = null;
            try {
                error = JsonUtility.FromJson<ReqError>(strresult);
            }
            catch (Exception e) {}

            if (error != null && error.errors != null && error.errors.code != 0) {

                if (error.errors.code == 4) {
                    SignOut();
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                    CoverMgr.CoverRelease();
                    yield break;
                }

                if (i >= I_RETRY)
                {
                    UnityEngine.Debug.Log(strresult);
                    CoverMgr.CoverRelease();
                    yield break;
                }
                continue;
            }

            ErrorCodeMsg data = null;
            try {
                data = JsonUtility.FromJson<ErrorCodeMsg>(strresult);
            }
            catch (Exception e) {
                UnityEngine.Debug.Log("ERROR JSON PARSE: " + e.StackTrace);

                if (i >= I_RETRY)
                {
                    UnityEngine.Debug.Log(strresult);
                    CoverMgr.CoverRelease();
                    yield break;
                }
                continue;
            }

            if (data == null || data.code != 0)
            {
                if (i >= I_RETRY)
                {
                    UnityEngine.Debug.Log(strresult);
                    CoverMgr.CoverRelease();
                    yield break;
                }
                continue;
            }

            break;
        }
        UnityEngine.Debug.Log("SvPostAllPlayDataRealtime Finished");
        // Releases the cover on success; each early exit above releases it itself.
        CoverMgr.CoverRelease();
    }

    /// <summary>
    /// Stores the remaining time of the booty, dungeon, use-time, shop and char managers with
    /// SaveLeftTime(true). pvpMgr is not included.
    /// </summary>
    public virtual void UpdateCmpInfo() {
        UnityEngine.Debug.Log("C_UpdateCmpInfo");
        bootyMgr.SaveLeftTime(true);
        dungeonMgr.SaveLeftTime(true);
        useTimeMgr.SaveLeftTime(true);
        shopMgr.SaveLeftTime(true);
        charMgr.SaveLeftTime(true);
    }

    /// <summary>
    /// Synchronous counterpart to SaveDataRoutine, used on pause. It stamps the last-connect times
    /// and writes five data sets with bnothread true. Unlike SaveDataRoutine, it neither calls
    /// SetDTNowInstant nor saves timers; ProcessAtQuit saves those next through UpdateCmpInfo.
    /// </summary>
    public void UpdateDataAndTime() {
        UnityEngine.Debug.Log("C_UpdateDataAndTime");

        TimeUtils.SetRealTimeLast();
        DataMgr.playData.LatestConnect = TimeUtils.NowInstant();
        if (TimeUtils.IsNetworkTime()) {
            DataMgr.playData.LatestConnectN = TimeUtils.NowInstant();
        }

        UpdatePlayData(DataMgr.playData, true);
        UpdateStageData(DataMgr.stageDatas, true);
        UpdateEquipData(DataMgr.equipData, true);
        UpdateKanoData(DataMgr.kanoData, true);
        UpdateDailyData(DataMgr.dailyData, true);
    }

    /// <summary>
    /// Applies the time spent away to every timed system, once per pause/resume cycle. Two elapsed
    /// values are read, ilast and illast. illast feeds quests, offline battle and the timers, while
    /// ilast only reaches the log line.
    /// </summary>
    public virtual void CalcApplicationTime() {
        UnityEngine.Debug.Log("C_CalcApplicationTime");
        if(bCalc) return;
        bCalc = true;

        TimeUtils.SetDTNowInstant();

        long ilast = 0;
        long illast = 0;
        if(MainMgr.B_MainTime) {
            ilast = TimeUtils.GetReAccessTime();
            illast = TimeUtils.GetReAccessTimeN();
        } else {
            ilast = TimeUtils.GetReAccessTime();
            illast = TimeUtils.GetReAccessTimeN();
        }

        UnityEngine.Debug.Log("C_CalcApplicationTime: " + Singleton<StringMgr>.Instance.GetTimeString(ilast) + " / " + Singleton<StringMgr>.Instance.GetTimeString(illast));
        // Quests and offline battle receive the full long value. The timer managers below take an
        // int.
        questMgr.DecreaseTime(illast);
        gameMgr.OfflineBattle(illast);

        // Clamps to int range. For example, illast = 3,000,000,000 becomes iTimeN = 2,147,483,647,
        // while illast = 3600 passes through as 3600.
        int iTimeN = Int32.MaxValue;
        if(illast < Int32.MaxValue) iTimeN = (int)illast;

        // While AdsMgr.B_ADS_PLAY is set, the use-time manager's timers are neither decreased nor
        // saved here. Every other manager is still updated.
        if (!AdsMgr.B_ADS_PLAY)
        {
            useTimeMgr.DecreaseTime(iTimeN);
            useTimeMgr.SaveLeftTime(true);
        }
        // Each manager decreases its timers by the elapsed seconds and then saves them. pvpMgr
        // saves with the default argument, while the others pass true.
        bootyMgr.DecreaseTime(iTimeN);
        bootyMgr.SaveLeftTime(true);
        dungeonMgr.DecreaseTime(iTimeN);
        dungeonMgr.SaveLeftTime(true);
        pvpMgr.DecreaseTime(iTimeN);
        pvpMgr.SaveLeftTime();
        shopMgr.DecreaseTime(iTimeN);
        shopMgr.SaveLeftTime(true);
        charMgr.DecreaseTime(iTimeN);
        charMgr.SaveLeftTime(true);

        UpdatePlayData(DataMgr.playData);

        // Starts an attendance check with bconnect true, which waits for connectivity instead of
        // giving up.
        StartCoroutine(CheckLatestConnect(true));

        // Cleared after the calculation; it is read only by the branch above.
        MainMgr.B_MainTime = false;
        // Starts the network-time poll only if none is running and the clock is not yet
        // network-based.
        if (!bCheckTime && !TimeUtils.IsNetworkTime())
        {
            StartCoroutine(CheckNTime());
        }
    }

    /// <summary>
    /// Signs out of Firebase Auth when a default instance exists, then resets stored preferences
    /// through Global.ResetPrefs. The network coroutines call it on server error code 4.
    /// </summary>
    private void SignOut() {
        // Firebase
        var firebaseAuth = Firebase.Auth.FirebaseAuth.DefaultInstance;
        if (firebaseAuth != null) {
            firebaseAuth.SignOut();
        }

        Global.ResetPrefs();
    }
    /// <summary>
    /// Callback for the forced-exit popups. Application.Quit has no effect when running in the
    /// Unity editor.
    /// </summary>
    private void FinishGame() {
        Application.Quit();
    }

    /// <summary>
    /// Waits for TimeUtils.RecvDateTime. Then, while the clock is still not network-based, it calls
    /// SetDTNow and waits 30 real seconds, repeating until network time is available. Afterwards it
    /// runs an attendance check unless attendMgr reports a first attendance, and clears bCheckTime.
    /// </summary>
    protected IEnumerator CheckNTime() {
        UnityEngine.Debug.Log("C_CheckNTime");
        bCheckTime = true;

        yield return StartCoroutine(TimeUtils.RecvDateTime());
        while(!TimeUtils.IsNetworkTime()) {
            TimeUtils.SetDTNow();
            yield return new WaitForSecondsRealtime(30f);
        }

        if(!attendMgr.GetFirstAttend()) {
            StartCoroutine(CheckLatestConnect(true));
        }
        bCheckTime = false;
    }

    /// <summary>
    /// Once-a-second clock for the component's lifetime. Before looping it computes the seconds
    /// until the next local midnight, plus five. Each tick adds a second to PlayTime and
    /// EpisodeTime. Every 60 ticks it saves locally, every 300 ticks it rechecks attendance and
    /// uploads, and at the countdown's end it rechecks attendance and restarts at a full day.
    /// </summary>
    protected virtual IEnumerator CheckConnectContinuous() {
        // Worked example: at 23:58:00 local time the next midnight is 120 seconds away, so iendcnt
        // = 125. At 08:00:00 it is 57,600 + 5 = 57,605. The initial 86,400 is always overwritten
        // by this block.
        int iendcnt = 60 * 60 * 24; {
            System.DateTime dtNow = TimeUtils.NowInstant().ToLocalTime();
            System.DateTime dtCmp = dtNow.AddDays(1);
            dtCmp = new System.DateTime(dtCmp.Year, dtCmp.Month, dtCmp.Day, 0, 0, 0);
            iendcnt = Convert.ToInt32((dtCmp - dtNow).TotalSeconds + 5d);
        }
        UnityEngine.Debug.Log("CheckConnectContinuous: " + iendcnt);

        int iyieldcnt = 0;
        int isubcnt = 0;

        while (true) {
            // Real-time waits keep the counters advancing when Time.timeScale is zero. Each
            // iteration takes about one second, so PlayTime and EpisodeTime count seconds.
            yield return new WaitForSecondsRealtime(1f);
            DataMgr.playData.PlayTime++;
            DataMgr.playData.EpisodeTime++;
            iyieldcnt++;
            isubcnt++;
            iendcnt--;

            // After the first midnight, the countdown restarts at exactly 86,400 seconds instead
            // of being recomputed from the clock.
            if (iendcnt <= 0) {
                iendcnt = 60 * 60 * 24;
                StartCoroutine(CheckLatestConnect(true));
            }

            if(iyieldcnt >= 300) {
                iyieldcnt = 0;
                // Skips the five-minute attendance check on the tick where the midnight branch has
                // just reset iendcnt, because a check was already started on that tick. The upload
                // below still runs.
                if(iendcnt != 60 * 60 * 24)
                    StartCoroutine(CheckLatestConnect(true));
            }

            // Every 60 ticks, about once a minute, state is written locally through
            // SaveDataRoutine.
            if(isubcnt >= 60) {
                isubcnt = 0;
                SaveDataRoutine();
            }

            // iyieldcnt is 0 only right after the 300-tick branch resets it. So this uploads once
            // every five minutes, on the same tick as that branch.
            if(iyieldcnt == 0) {
                StartCoroutine(SvPostAllPlayData());
            }
        }
    }

    /// <summary>
    /// Attendance sync with the server. It applies a local daily reset of the stage counter, waits
    /// for connectivity and a refreshed token, then posts the current time and locale, retrying up
    /// to four times until the reply is complete. With bconnect false, failures end silently, and a
    /// success stops after goods, equipment and LatestConnect are set. With true, failures show a
    /// popup, and a success goes on to attendance counts and purchase data.
    /// </summary>
    public virtual IEnumerator CheckLatestConnect(bool bconnect = false)
    {
        DateTime dtCur = TimeUtils.NowInstant();
        // Daily stage-count reset at 21:00 on the date from TimeUtils.NowInstant. It fires only
        // when the last network-confirmed connect was before today's 21:00 and now is at or after
        // it. A last connect at 20:30 with now at 21:10 resets; 21:05 with now 21:10 does not. At
        // 10:00 nothing resets, whatever the last connect was.
        DateTime dtDailyInit = new DateTime(dtCur.Year, dtCur.Month, dtCur.Day, 21, 0, 0);
        if (dtDailyInit > DataMgr.playData.LatestConnectN && dtCur >= dtDailyInit)
        {
            DataMgr.dailyData.StageCnt = 0;
            UpdateDailyData(DataMgr.dailyData);
        }

        gameUIMgr.CheckNetwork();
        // With bconnect false it returns at once when offline. With true it polls every half
        // second until the device reports reachability.
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (!bconnect) yield break;
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }

        DataMgr.Instance.RefreshUserToken();

        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        JsonAttendData data = null;
        for (int i = 0; i <= I_RETRY; i++)
        {
            string accesstoken = DataMgr.Instance.GetAccessToken();
            // On a failed refresh or an empty token, a silent check simply stops, while a
            // connecting check also shows the invalid-user message.
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(accesstoken))
            {
                if (!bconnect) yield break;
                UnityEngine.Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
                yield break;
            }

            string url = "https://game.example/api/v1/data/attend";
            UnityWebRequest www = new UnityWebRequest(url, "POST");
            // The body carries the client's current time and locale. The reply's ServerDateTime is
            // what later becomes LatestConnect.
            jAttendBody body = new jAttendBody(TimeUtils.Now(), TimeUtils.GetLocale());
            byte[] jsonbyte = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(body));
            www.uploadHandler = new UploadHandlerRaw(jsonbyte);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            www.SetRequestHeader("Access-Token", accesstoken);
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.Send();

            if (!www.isDone || www.isError || string.IsNullOrEmpty(www.downloadHandler.text))
            {
                UnityEngine.Debug.Log("Error: RecvDataFromServer");
                www.Dispose();
                if (i >= I_RETRY)
                {
                    if (!bconnect) yield break;
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
                    yield break;
                }
                continue;
            }

            string strresult = www.downloadHandler.text.Trim();
            UnityEngine.Debug.Log("================RESULT_START================");
            UnityEngine.Debug.Log(strresult);
            UnityEngine.Debug.Log("================RESULT_END================");
            www.Dispose();

            ReqError error = null;
            try
            {
                error = JsonUtility.FromJson<ReqError>(strresult);
            }
            catch (Exception e) { }

            if (error != null && error.errors != null && error.errors.code != 0)
            {
                if (error.errors.code == 4)
                {
                    SignOut();
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                    yield break;
                }

                if (i >= I_RETRY)
                {
                    if (!bconnect) yield break;
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                    yield break;
                }
                continue;
            }

            try
            {
                data = JsonUtility.FromJson<JsonAttendData>(strresult);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i >= I_RETRY)
                {
                    if (!bconnect) yield break;
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                    yield break;
                }
                continue;
            }

            // The reply must contain attendance data with a date and a purchase item list.
            // Anything less is retried like a transport error.
            if (data == null || data.attendData == null || data.attendData.AttendDate == null || data.charBuyDatas == null || data.charBuyDatas.items == null)
            {
                if (i >= I_RETRY)
                {
                    if (!bconnect) yield break;
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                    yield break;
                }
                continue;
            }

            // Goods, and equipment when present, are applied on every valid reply before the
            // bconnect check, so even a silent check updates them.
            gameMgr.SetGoods(data.goods);

            if (data.equipData != null)
            {
                gameMgr.SetEquipBox(data.equipData);
            }

            break;
        }

        // The loop only falls through by break after a valid reply, so data is set here. Every
        // failure on the last attempt has already left the coroutine.
        dtCur = data.ServerDateTime;
        DataMgr.playData.LatestConnect = dtCur;

        if (!bconnect) yield break;

        // LatestConnectN equal to DateTime.MinValue means no network-confirmed connect has been
        // recorded, and attendMgr is told this is a first attendance. Otherwise, without network
        // time the main data is saved and the attendance steps below are skipped.
        if (!DataMgr.playData.LatestConnectN.Equals(DateTime.MinValue))
        {
            if (!TimeUtils.IsNetworkTime())
            {
                UpdatePlayData(DataMgr.playData);
                UpdateStageData(DataMgr.stageDatas);
                UpdateEquipData(DataMgr.equipData);
                UnityEngine.Debug.Log("Not Network Time");
                yield break;
            }

            attendMgr.SetFirstAttend(false);
        }
        else
        {
            attendMgr.SetFirstAttend(true);
        }

        global::Global.bFirstConnect = data.isNewAttend;

        DateTime dtInit = data.attendData.AttendDateTime;

        bool bfirstconnect = data.isNewAttend;
        // Called for its effect: it loads today's AttendData row into DataMgr.attendData,
        // inserting an empty row when none exists.
        bool bgetfirstattend = GetFirstAttend(dtCur);

        // The server's isNewAttend flag, not the local clock, decides whether this is a new
        // attendance day.
        if (bfirstconnect)
        {
            UnityEngine.Debug.Log("Attend - First Connect");
            // AttendCount is the server's attendance ID plus one and wraps after 20. ID 5 gives 6;
            // ID 20 gives 21, which becomes 1 with AttendGrade raised by one. AttendGet = 1 makes
            // the popup open further down.
            DataMgr.playData.AttendCount = data.attendData.ID + 1;
            DataMgr.playData.AttendGet = 1;

            if (DataMgr.playData.AttendCount > 20)
            {
                DataMgr.playData.AttendCount = 1;
                DataMgr.playData.AttendGrade++;
            }

            if (DataMgr.playData.AttendContCount < 1)
            {
                DataMgr.playData.AttendContCount = 1;
            }
            else
            {
                // Reads LatestConnectN before it is overwritten with server time further down, so
                // the comparison is with the previous connect. If the last connect was on the
                // previous calendar day, the streak rises, and 30 + 1 wraps to 1. Any other last
                // date resets it to 1.
                DateTime dtLastDay = DataMgr.playData.LatestConnectN;
                DateTime dtLastDate = dtLastDay.Date;
                if (dtLastDate.Equals(dtCur.AddDays(-1).Date))
                {
                    DataMgr.playData.AttendContCount++;
                    if (DataMgr.playData.AttendContCount > 30)
                    {
                        DataMgr.playData.AttendContCount = 1;
                    }
                }
                else
                {
                    DataMgr.playData.AttendContCount = 1;
                }
            }

            UnityEngine.Debug.Log("Attend - ResetDaily, RefreshChar");
            // A new day also counts a connect, resets the daily counters and daily quests in
            // DataMgr, rebuilds the daily quest items and reports the day to analytics.
            DataMgr.playData.ConnectCount++;
            DataMgr.Instance.ResetDailyData();
            DataMgr.Instance.ResetDailyQuest();
            dailyQuestMgr.ReInitItems();
            AnalyticsMgr.EventNewDay();
        }

        // Purchase data is replaced only when the server flags it as new.
        if (data.charBuyDatas.IsNewBuy)
        {
            DataMgr.Instance.LoadCharBuyData(data.charBuyDatas.items);
            charMgr.SetBuyItemInfo();
        }

        // From here on, LatestConnectN holds the server time. The next 21:00 reset and streak
        // check compare against it.
        DataMgr.playData.LatestConnectN = dtCur;

        UpdatePlayData(DataMgr.playData);
        UpdateStageData(DataMgr.stageDatas);
        UpdateEquipData(DataMgr.equipData);

        if (DataMgr.playData.AttendGet == 1)
        {
            attendMgr.ShowAttendPopup();
        }

        dungeonMgr.ReInitDgItem();
    }

    
    #region DB 관련
    /// <summary>
    /// Drops every table this class creates. Each drop is guarded by IF EXISTS, so a partly created
    /// database does not stop it. Pair it with CreateAllTable to rebuild from scratch.
    /// </summary>
    public void DropAllTable()
    {
        UnityEngine.Debug.Log("DROP ALL TABLE");
        dbMgr.Execute("DROP TABLE IF EXISTS \"DatabaseInfo\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"PlayData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"EquipData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"KanoData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"DailyData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"AttendData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"LeftTimeData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"QuestData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"CharData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"CharBuyData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"BootyData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"BootyBuyData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"ShopData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"AchieveData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"DailyQuestData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"GoalData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"DgClearData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"StageData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"GearData\"");
        dbMgr.Execute("DROP TABLE IF EXISTS \"OSkillData\"");
    }

    /// <summary>
    /// Builds a fresh schema at version 10. It seeds one default row with ID 1 each for PlayData,
    /// EquipData, KanoData and DailyData, plus the dungeon-clear and left-time lists. The other
    /// tables start empty and are filled through the Insert methods.
    /// </summary>
    public void CreateAllTable()
    {
        UnityEngine.Debug.Log("CREATE ALL TABLE");
        dbMgr.CreateTable<DatabaseInfo>();
        DatabaseInfo dbInfo = new DatabaseInfo();
        dbInfo.ID = 1;
        // Same value GetDBVer treats as current when no version is stored.
        dbInfo.DBVer = 10;
        dbMgr.Insert(dbInfo);

        // PlayData
        dbMgr.CreateTable<PlayData>();
        PlayData playData = NewPlayData();
        dbMgr.Insert(playData);

        // EquipData
        dbMgr.CreateTable<EquipData>();
        EquipData equipData = NewEquipData();
        dbMgr.Insert(equipData);

        // KanoData
        dbMgr.CreateTable<KanoData>();
        KanoData kanoData = NewKanoData();
        dbMgr.Insert(kanoData);

        // DailyData
        dbMgr.CreateTable<DailyData>();
        DailyData dailyData = NewDailyData();
        dbMgr.Insert(dailyData);

        // AttendData
        dbMgr.CreateTable<AttendData>();

        // QuestData
        dbMgr.CreateTable<QuestData>();

        // CharData
        dbMgr.CreateTable<CharData>();

        // CharBuyData
        dbMgr.CreateTable<CharBuyData>();

        // BootyData
        dbMgr.CreateTable<BootyData>();

        // BootyBuyData
        dbMgr.CreateTable<BootyBuyData>();

        // ShopData
        dbMgr.CreateTable<ShopData>();

        // AchieveData
        dbMgr.CreateTable<AchieveData>();

        // DailyQuestData
        dbMgr.CreateTable<DailyQuestData>();

        // GoalData
        dbMgr.CreateTable<GoalData>();

        // StageData
        dbMgr.CreateTable<StageData>();

        // GearData
        dbMgr.CreateTable<GearData>();

        // OSkillData
        dbMgr.CreateTable<OSkillData>();

        // DgClearData
        dbMgr.CreateTable<DgClearData>();
        dbMgr.InsertAll(NewDgClearDataList());

        // LeftTimeData
        dbMgr.CreateTable<LeftTimeData>();
        List<LeftTimeData> listLT = NewLTDataList();
        dbMgr.InsertAll(listLT);
    }

    /// <summary>
    /// Rebuilds the PlayData table from its own first row. It reads the row, turns every null or
    /// empty string property into "0", drops and recreates the table from the current PlayData
    /// class, then inserts the row back. The table needs at least one row, since [0] is read.
    /// </summary>
    public void ReinitPlayData() {
        // PlayData
        string sql = "SELECT * FROM PlayData";
        PlayData playData = dbMgr.Query<PlayData>(sql)[0];

        // Null check
        foreach(System.Reflection.PropertyInfo info in playData.GetType().GetProperties()) {
            if(info.PropertyType != typeof(string)) continue;
            if(string.IsNullOrEmpty((string)info.GetValue(playData, null))) {
                info.SetValue(playData, "0", null);
            }
        }

        // Reset
        dbMgr.Execute("DROP TABLE IF EXISTS \"PlayData\"");
        dbMgr.CreateTable<PlayData>();
        dbMgr.Insert(playData);
    }

    /// <summary>
    /// Same rebuild as ReinitPlayData, applied to the EquipData row.
    /// </summary>
    public void ReinitEquipData() {
        // EquipData
        string sql = "SELECT * FROM EquipData";
        EquipData equipData = dbMgr.Query<EquipData>(sql)[0];

        // Null check
        foreach(System.Reflection.PropertyInfo info in equipData.GetType().GetProperties()) {
            if(info.PropertyType != typeof(string)) continue;
            if(string.IsNullOrEmpty((string)info.GetValue(equipData, null))) {
                info.SetValue(equipData, "0", null);
            }
        }

        // Reset
        dbMgr.Execute("DROP TABLE IF EXISTS \"EquipData\"");
        dbMgr.CreateTable<EquipData>();
        dbMgr.Insert(equipData);
    }

    /// <summary>
    /// Same rebuild as ReinitPlayData, applied to the DailyData row.
    /// </summary>
    public void ReinitDailyData() {
        // DailyData
        string sql = "SELECT * FROM DailyData";
        DailyData dailyData = dbMgr.Query<DailyData>(sql)[0];

        // Null check
        foreach(System.Reflection.PropertyInfo info in dailyData.GetType().GetProperties()) {
            if(info.PropertyType != typeof(string)) continue;
            if(string.IsNullOrEmpty((string)info.GetValue(dailyData, null))) {
                info.SetValue(dailyData, "0", null);
            }
        }

        // Reset
        dbMgr.Execute("DROP TABLE IF EXISTS \"DailyData\"");
        dbMgr.CreateTable<DailyData>();
        dbMgr.Insert(dailyData);
    }

    public void ReinitLeftTimeData() {
    }

    /// <summary>
    /// Defaults for a new player, stored under ID 1. Currency and several counters are strings,
    /// starting as "10" gold and "500" dia. LatestConnect starts at DateTime.MinValue.
    /// </summary>
    public static PlayData NewPlayData()
    {
        // PlayerName is "player" plus a random number from 0 to 99,999,999, padded to eight
        // digits; for example, 42 gives "player00000042".
        return new PlayData()
        {
            ID = 1,
            Stage = 1,
            StageBest = 1,
            StageRein = 1,
            OperatorType = 0,
            OperatorLevel = 1,
            PlayerName = string.Format("player{0:00000000}", UnityEngine.Random.Range(0, 100000000)),
            BattleSlot = 4,
            BootySlot = 4,
            DgJoin = 5,
            PvpJoin = 5,
            NSummons = 1,
            UseNSummons = 0,
            SSummons = 1,
            UseSSummons = 0,
            GameGold = "10",
            UseGold = "0",
            GameDia = "500",
            UseDia = "0",
            GameReinPoint = "0",
            UseReinPoint = "0",
            GamePromPoint = "0",
            UsePromPoint = "0",
            GameArtfPoint = "0",
            UseArtfPoint = "0",
            ReinCount = 0,
            StageCount = "0",
            AdsCount = "0",
            DgCount = 0,
            DgWinCount = 0,
            PvpWinCount = 0,
            PvpLoseCount = 0,
            CurWorldmap = 1,
            MaxWorldmap = 1,
            HighestCharLv = 1,
            HighestCharRein = 1,
            HighestCharStar = 1,
            HighestEquipLv = 0,
            HighestEBoxCnt = 0,
            PlayTime = "0",
            EpisodeTime = 0,
            LatestConnect = DateTime.MinValue,
            ConnectCount = 0,
            AttendGrade = 1,
            AttendCount = 0,
            AttendContCount = 0,
            AttendGet = 1,
        };
    }

    /// <summary>
    /// Empty equipment record under ID 1: every count and box count is 0, and AccumEBox is the
    /// string "0".
    /// </summary>
    public static EquipData NewEquipData()
    {
        return new EquipData()
        {
            ID = 1,
            TWeapon = 0,
            TArmor = 0,
            TNecklace = 0,
            TRing = 0,
            TEar = 0,
            DWeapon = 0,
            DArmor = 0,
            DNecklace = 0,
            DRing = 0,
            DEar = 0,
            HWeapon = 0,
            HArmor = 0,
            HNecklace = 0,
            HRing = 0,
            HEar = 0,
            ABox = 0,
            TBox = 0,
            DBox = 0,
            HBox = 0,
            WeaponBox = 0,
            ArmorBox = 0,
            NecklaceBox = 0,
            RingBox = 0,
            EarBox = 0,
            AccumEBox = "0",
        };
    }

    /// <summary>
    /// Ten slots under ID 1. Slot0 to Slot2 start at -1, and Slot3 to Slot9 at -2.
    /// </summary>
    public static KanoData NewKanoData()
    {
        return new KanoData()
        {
            ID = 1,
            Slot0 = -1,
            Slot1 = -1,
            Slot2 = -1,
            Slot3 = -2,
            Slot4 = -2,
            Slot5 = -2,
            Slot6 = -2,
            Slot7 = -2,
            Slot8 = -2,
            Slot9 = -2,
        };
    }

    /// <summary>
    /// Daily counters, all zero, under ID 1. ResetDailyData writes the same zeros through SQL.
    /// </summary>
    public static DailyData NewDailyData()
    {
        return new DailyData()
        {
            ID = 1,
            StageCnt = 0,
            ReinCnt = 0,
            DgCnt = 0,
            DgWinCnt = 0,
            PvpCnt = 0,
            PvpWinCnt = 0,
            AdsCnt = 0,
            CharGacha = 0,
            EquipUp = 0,
            Col1 = 0,
            Col2 = 0,
            Col3 = 0,
            Event1 = 0,
            Event2 = 0,
            Event3 = 0,
        };
    }

    /// <summary>
    /// Builds the initial timer rows with IDs counting up from 0. First come gold, rein point, two
    /// NSUMMONS rows with NUM 0 and 1, and two SPECIALBOOTY rows with NUM 0 and 1. Then one BOOTY
    /// row per booty type, and six OPERATOR rows with NUM 0 to 5. With B booty types the list has
    /// 12 + B rows with IDs 0 to 11 + B, each with LeftTime 0.
    /// </summary>
    public static List<LeftTimeData> NewLTDataList()
    {
        int iid = 0;
        List<LeftTimeData> list = new List<LeftTimeData>();

        LeftTimeData ltGold = new LeftTimeData();
        ltGold.ID = iid;
        ltGold.TYPE = (int)E_LTDType.GOLD;
        ltGold.NUM = 0;
        ltGold.LeftTime = 0;
        list.Add(ltGold);
        iid++;

        LeftTimeData ltReinPoint = new LeftTimeData();
        ltReinPoint.ID = iid;
        ltReinPoint.TYPE = (int)E_LTDType.REINPOINT;
        ltReinPoint.NUM = 0;
        ltReinPoint.LeftTime = 0;
        list.Add(ltReinPoint);
        iid++;

        LeftTimeData ltNSummons = new LeftTimeData();
        ltNSummons.ID = iid;
        ltNSummons.TYPE = (int)E_LTDType.NSUMMONS;
        ltNSummons.NUM = 0;
        ltNSummons.LeftTime = 0;
        list.Add(ltNSummons);
        iid++;

        LeftTimeData ltSSummons = new LeftTimeData();
        ltSSummons.ID = iid;
        ltSSummons.TYPE = (int)E_LTDType.NSUMMONS;
        ltSSummons.NUM = 1;
        ltSSummons.LeftTime = 0;
        list.Add(ltSSummons);
        iid++;

        LeftTimeData ltBootyAdvanced = new LeftTimeData();
        ltBootyAdvanced.ID = iid;
        ltBootyAdvanced.TYPE = (int)E_LTDType.SPECIALBOOTY;
        ltBootyAdvanced.NUM = 0;
        ltBootyAdvanced.LeftTime = 0;
        list.Add(ltBootyAdvanced);
        iid++;

        LeftTimeData ltBootyElite = new LeftTimeData();
        ltBootyElite.ID = iid;
        ltBootyElite.TYPE = (int)E_LTDType.SPECIALBOOTY;
        ltBootyElite.NUM = 1;
        ltBootyElite.LeftTime = 0;
        list.Add(ltBootyElite);

        // iid is incremented before each use here, continuing from the elite row's ID 5, so the
        // first booty row gets ID 6.
        for(int i = 0; i < (int)E_BootyType.MAX; i++) {
            iid++;
            LeftTimeData ltBooty = new LeftTimeData();
            ltBooty.ID = iid;
            ltBooty.TYPE = (int)E_LTDType.BOOTY;
            ltBooty.NUM = i;
            ltBooty.LeftTime = 0;
            list.Add(ltBooty);
        }

        for(int i = 0; i < 6; i++) {
            iid++;
            LeftTimeData ltOper = new LeftTimeData();
            ltOper.ID = iid;
            ltOper.TYPE = (int)E_LTDType.OPERATOR;
            ltOper.NUM = i;
            ltOper.LeftTime = 0;
            list.Add(ltOper);
        }
        return list;
    }

    /// <summary>
    /// One row per dungeon type. Type counts from 0 and ID from 1, because iid is incremented
    /// before use, so ID is always Type + 1. DgDiff starts at 0 and UpdatedAt at DateTime.MinValue.
    /// </summary>
    public static List<DgClearData> NewDgClearDataList()
    {
        int iid = 0;
        List<DgClearData> list = new List<DgClearData>();

        for (int i = 0; i < (int)E_DUNGEONTYPE.MAX; i++) {
            iid++;
            DgClearData dgTower = new DgClearData();
            dgTower.ID = iid;
            dgTower.Type = i;
            dgTower.DgDiff = 0;
            dgTower.UpdatedAt = DateTime.MinValue;
            list.Add(dgTower);
        }
        return list;
    }
    #endregion

    #region DB CONTROL
    /// <summary>
    /// Returns the stored schema version, treating a stored 0 or a missing row as version 10. A
    /// stored 0 is first overwritten with 10, and an empty table gets a new row with ID 1 and
    /// version 10. Only the first row is read.
    /// </summary>
    public int GetDBVer() {
        int ireturn = 10;

        string strsel = "SELECT ID, DBVer FROM DatabaseInfo";
        List<DatabaseInfo> listdata = dbMgr.Query<DatabaseInfo>(strsel);
        if(listdata.Count > 0) {
            if(listdata[0].DBVer == 0) {
                dbMgr.Execute("UPDATE DatabaseInfo SET DBVer = ?", ireturn);
            } else {
                ireturn = listdata[0].DBVer;
            }
        }
        else
        {
            DatabaseInfo dbInfo = new DatabaseInfo();
            dbInfo.ID = 1;
            dbInfo.DBVer = 10;
            dbMgr.Insert(dbInfo);
        }
        return ireturn;
    }

    /// <summary>
    /// Sets DBVer on every DatabaseInfo row. Tables created by this class hold a single row.
    /// </summary>
    public void UpdateDBVer(int idbver) {
        dbMgr.Execute("UPDATE DatabaseInfo SET DBVer = ?", idbver);
    }

    /// <summary>
    /// Runs each raw SQL string synchronously, in the order given, without parameters.
    /// </summary>
    public void UpdateByQuery(params string[] args) {
        for(int i = 0; i < args.Length; i++) {
            dbMgr.Execute(args[i]);
        }
    }

    /// <summary>
    /// Applies the single migration step for one version, then records that version in
    /// DatabaseInfo. Each case carries the schema from the previous version to idbver, so a
    /// database several versions behind needs one call per version, in ascending order. An unknown
    /// number only updates the stored version.
    /// </summary>
    public void UpdateDB(int idbver) {
        UnityEngine.Debug.Log("UpdateDB: " + idbver);

        switch(idbver) {
            case 2: {
                // KanoData
                dbMgr.CreateTable<KanoData>();
                KanoData kanoData = NewKanoData();
                dbMgr.Insert(kanoData);
                break;
            }
            case 3: {
                    // Rebuilds PlayData from its first row, or from a fresh default when the table
                    // is empty. Dropping and recreating gives the table the current PlayData
                    // columns before the row goes back in.
                    List<PlayData> listData = dbMgr.Query<PlayData>("SELECT * FROM PlayData");
                    if (listData == null) listData = new List<PlayData>();
                    if (listData.Count < 1)
                    {
                        listData.Add(NewPlayData());
                    }
                    else
                    {
                        // Both world map fields reset to 1, and Stage is capped at 3000: 4500
                        // becomes 3000, while 1200 stays 1200.
                        listData[0].CurWorldmap = 1;
                        listData[0].MaxWorldmap = 1;
                        if (listData[0].Stage > 3000)
                        {
                            listData[0].Stage = 3000;
                        }
                    }

                    dbMgr.Execute("DROP TABLE IF EXISTS \"PlayData\"");
                    dbMgr.CreateTable<PlayData>();
                    dbMgr.Insert(listData[0]);
                    break;
            }
            case 4: {
                dbMgr.Execute("ALTER TABLE EquipData ADD COLUMN TEar integer NOT NULL DEFAULT 0");
                dbMgr.Execute("ALTER TABLE EquipData ADD COLUMN DEar integer NOT NULL DEFAULT 0");
                dbMgr.Execute("ALTER TABLE EquipData ADD COLUMN HEar integer NOT NULL DEFAULT 0");
                dbMgr.Execute("ALTER TABLE EquipData ADD COLUMN EarBox integer NOT NULL DEFAULT 0");

                // EquipLevel5 is added without a default, so the following UPDATE gives every
                // existing row 0.
                dbMgr.Execute("ALTER TABLE CharData ADD COLUMN EquipLevel5 integer");
                dbMgr.Execute("UPDATE CharData SET EquipLevel5 = 0");
                break;
            }
            case 5: {
                // Moves every shop ID above 27 up by one in two steps, freeing ID 28 for the new
                // row. ID 28 becomes 128 and then 29; ID 30 becomes 130 and then 31.
                dbMgr.Execute("UPDATE ShopData SET ID = ID + 100 WHERE ID > 27");
                dbMgr.Execute("UPDATE ShopData SET ID = ID - 99 WHERE ID > 27");
                dbMgr.Execute("INSERT INTO ShopData (ID, BuyCount) VALUES (28, 0)");
                break;
            }
            case 6: {
                dbMgr.Execute("ALTER TABLE CharData ADD COLUMN CharCount integer NOT NULL DEFAULT 0");
                dbMgr.Execute("ALTER TABLE CharData ADD COLUMN PasvLevel integer NOT NULL DEFAULT 0");
                dbMgr.Execute("ALTER TABLE CharData ADD COLUMN ActvLevel integer NOT NULL DEFAULT 1");
                dbMgr.Execute("ALTER TABLE CharData ADD COLUMN KanoLevel integer NOT NULL DEFAULT 1");

                // Resets the promotion point totals of existing players to the string "0".
                dbMgr.Execute("UPDATE PlayData SET GamePromPoint = \"0\", UsePromPoint = \"0\"");
                break;
            }
            case 7: {
                dbMgr.Execute("ALTER TABLE DailyData ADD COLUMN StageCnt integer NOT NULL DEFAULT 0");
                dbMgr.Execute("ALTER TABLE PlayData ADD COLUMN EpisodeTime integer NOT NULL DEFAULT 0");
                break;
            }
            case 8: {
                // Creates the stage table empty. Rows arrive later through UpsertStageData.
                dbMgr.CreateTable<StageData>();
                break;
            }
            case 9: {
                dbMgr.Execute("ALTER TABLE CharData ADD COLUMN KanoPlay integer NOT NULL DEFAULT 0");
                dbMgr.Execute("ALTER TABLE CharData ADD COLUMN SayoPlay integer NOT NULL DEFAULT 0");
                dbMgr.Execute("ALTER TABLE CharData ADD COLUMN SummonGet integer NOT NULL DEFAULT 0");
                break;
            }
            case 10: {
                dbMgr.Execute("DROP TABLE IF EXISTS \"GearData\"");
                dbMgr.Execute("DROP TABLE IF EXISTS \"OSkillData\"");
                dbMgr.CreateTable<GearData>();
                dbMgr.CreateTable<OSkillData>();
                // After the gear and skill tables are recreated, all five equipment levels of
                // every character are set to -1.
                dbMgr.Execute("UPDATE CharData SET EquipLevel1 = -1, EquipLevel2 = -1, EquipLevel3 = -1, EquipLevel4 = -1, EquipLevel5 = -1");
                break;
            }
            default:
                break;
        }

        // 실제 데이터베이스 버전
        dbMgr.Execute("UPDATE DatabaseInfo SET DBVer = ?", idbver);
    }

    // PlayData
    public sPlayData GetPlayData() {
        // Selects the listed PlayData columns and wraps the first row in sPlayData. An empty table
        // yields a default player from NewPlayData, which is not inserted. UpdatePlayData uses the
        // same column list.
        string sql = Singleton<StringMgr>.Instance.CombineAllString(
            "SELECT ID, Stage, StageBest, StageRein, OperatorType, OperatorLevel, PlayerName, PlayerIcon, BattleSlot, BootySlot, DgJoin, PvpJoin, NSummons, UseNSummons, SSummons, UseSSummons"
            , ", GameGold, UseGold, GameDia, UseDia, GameReinPoint, UseReinPoint, GamePromPoint, UsePromPoint, GameArtfPoint, UseArtfPoint"
            , ", ReinCount, StageCount, AdsCount, DgCount, DgWinCount, PvpCount, PvpWinCount, PvpLoseCount, CurWorldmap, MaxWorldmap"
            , ", HighestCharLv, HighestCharRein, HighestCharStar, HighestEquipLv, HighestEBoxCnt"
            , ", PlayTime, EpisodeTime, LatestConnect, LatestConnectN, ConnectCount, AttendGrade, AttendCount, AttendContCount, AttendGet FROM PlayData"
            );
        List<PlayData> listData = dbMgr.Query<PlayData>(sql);
        if(listData.Count > 0 && listData[0] != null) {
            return new sPlayData(listData[0]);
        } else {
            return new sPlayData(NewPlayData());
        }
    }

    /// <summary>
    /// Persists the in-memory play data. A null argument is ignored, an empty table gets an insert,
    /// and otherwise the row is updated. The update runs synchronously when bnothread is set or
    /// this component, its GameObject or dbMgr is inactive; otherwise it goes to
    /// StartCoroutineAsync. The existence query always runs on the calling thread.
    /// </summary>
    public void UpdatePlayData(sPlayData playData, bool bnothread = false) {
        if (playData == null) return;

        string sql = Singleton<StringMgr>.Instance.CombineAllString(
            "SELECT ID, Stage, StageBest, StageRein, OperatorType, OperatorLevel, PlayerName, PlayerIcon, BattleSlot, BootySlot, DgJoin, PvpJoin, NSummons, UseNSummons, SSummons, UseSSummons"
           , ", GameGold, UseGold, GameDia, UseDia, GameReinPoint, UseReinPoint, GamePromPoint, UsePromPoint, GameArtfPoint, UseArtfPoint"
           , ", ReinCount, StageCount, AdsCount, DgCount, DgWinCount, PvpCount, PvpWinCount, PvpLoseCount, CurWorldmap, MaxWorldmap"
           , ", HighestCharLv, HighestCharRein, HighestCharStar, HighestEquipLv, HighestEBoxCnt"
           , ", PlayTime, EpisodeTime, LatestConnect, LatestConnectN, ConnectCount, AttendGrade, AttendCount, AttendContCount, AttendGet FROM PlayData");
        List<PlayData> listData = dbMgr.Query<PlayData>(sql);
        // A missing or null first row means the table is empty, so the row is inserted rather than
        // updated.
        bool bNull = (listData.Count == 0 || listData[0] == null);

        PlayData toData = playData.ToPlayData();
        if(bNull) {
            dbMgr.Insert(toData);
        } else if (bnothread || !gameObject.activeSelf || !isActiveAndEnabled || !dbMgr.isActiveAndEnabled) {
            dbMgr.UpdateTable(toData);
        } else {
            this.StartCoroutineAsync(InvokeUpdate(toData));
        }
    }
    #endregion

    #region EquipData
    /// <summary>
    /// Same shape as GetPlayData for the single equipment row, defaulting to NewEquipData.
    /// </summary>
    public sEquipData GetEquipData() {
        string sql = Singleton<StringMgr>.Instance.CombineAllString(
            "SELECT ID, TWeapon, TArmor, TNecklace, TRing, TEar, DWeapon, DArmor, DNecklace, DRing, DEar, HWeapon, HArmor, HNecklace, HRing, HEar",
            ", ABox, TBox, DBox, HBox, WeaponBox, ArmorBox, NecklaceBox, RingBox, EarBox, AccumEBox FROM EquipData"
            );
        List<EquipData> listData = dbMgr.Query<EquipData>(sql);
        if(listData.Count > 0 && listData[0] != null) {
            return new sEquipData(listData[0]);
        } else {
            return new sEquipData(NewEquipData());
        }
    }

    /// <summary>
    /// Same insert-or-update rule and threading choice as UpdatePlayData, applied to the equipment
    /// row.
    /// </summary>
    public void UpdateEquipData(sEquipData equipData, bool bnothread = false) {
        if(equipData == null) return;

        string sql = Singleton<StringMgr>.Instance.CombineAllString(
            "SELECT ID, TWeapon, TArmor, TNecklace, TRing, TEar, DWeapon, DArmor, DNecklace, DRing, DEar, HWeapon, HArmor, HNecklace, HRing, HEar",
            ", ABox, TBox, DBox, HBox, WeaponBox, ArmorBox, NecklaceBox, RingBox, EarBox, AccumEBox FROM EquipData");
        List<EquipData> listData = dbMgr.Query<EquipData>(sql);
        bool bNull = listData.Count == 0 || listData[0] == null;

        EquipData toData = equipData.ToEquipData();
        if(bNull) {
            dbMgr.Insert(toData);
        } else if (bnothread || !gameObject.activeSelf || !isActiveAndEnabled || !dbMgr.isActiveAndEnabled) {
            dbMgr.UpdateTable(toData);
        } else {
            this.StartCoroutineAsync(InvokeUpdate(toData));
        }
    }
    #endregion

    #region KanoData
    /// <summary>
    /// Reads the ten kano slots. An empty table yields the NewKanoData defaults.
    /// </summary>
    public sKanoData GetKanoData() {
        string sql = "SELECT ID, Slot0, Slot1, Slot2, Slot3, Slot4, Slot5, Slot6, Slot7, Slot8, Slot9 FROM KanoData";
        List<KanoData> listData = dbMgr.Query<KanoData>(sql);
        if(listData.Count > 0 && listData[0] != null) {
            return new sKanoData(listData[0]);
        } else {
            return new sKanoData(NewKanoData());
        }
    }
    /// <summary>
    /// Same insert-or-update rule and threading choice as UpdatePlayData, applied to the kano row.
    /// </summary>
    public void UpdateKanoData(sKanoData kanoData, bool bnothread = false) {
        if(kanoData == null) return;

        string sql = "SELECT ID, Slot0, Slot1, Slot2, Slot3, Slot4, Slot5, Slot6, Slot7, Slot8, Slot9 FROM KanoData";
        List<KanoData> listData = dbMgr.Query<KanoData>(sql);
        bool bNull = (listData.Count == 0 || listData[0] == null);

        KanoData toData = kanoData.ToKanoData();
        if(bNull) {
            dbMgr.Insert(toData);
        } else if (bnothread || !gameObject.activeSelf || !isActiveAndEnabled || !dbMgr.isActiveAndEnabled) {
            dbMgr.UpdateTable(toData);
        } else {
            this.StartCoroutineAsync(InvokeUpdate(toData));
        }
    }
    #endregion

    #region StageData
    /// <summary>
    /// Rows come back ordered by WorldMap, ascending. An empty table gives an empty list.
    /// </summary>
    public List<StageData> GetStageDatas() {
        string sql = "SELECT ID, WorldMap, StageBest FROM StageData ORDER BY WorldMap ASC";
        List<StageData> listData = dbMgr.Query<StageData>(sql);
        return listData;
    }
    /// <summary>
    /// Sets the best stage of one world map. Unlike the play-data writers, the stage overloads
    /// decide between direct and coroutine writes by bnothread alone, not by whether the object is
    /// active.
    /// </summary>
    public void UpdateStageData(int iworldmap, long stagebest, bool bnothread = false) {
        string sql = "UPDATE StageData SET StageBest = ? WHERE WorldMap = ?";
        if(bnothread) {
            dbMgr.Execute(sql, stagebest, iworldmap);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, stagebest, iworldmap));
        }
    }
    public void UpdateStageData(StageData data, bool bnothread = false) {
        if(data == null) return;
        if(bnothread) {
            dbMgr.UpdateTable(data);
        } else {
            this.StartCoroutineAsync(InvokeUpdate(data));
        }
    }
    /// <summary>
    /// Each row is written on its own. With bnothread false, each row gets its own coroutine.
    /// </summary>
    public void UpdateStageData(List<StageData> datas, bool bnothread = false) {
        if(datas == null || datas.Count < 1) return;

        for(int i = 0; i < datas.Count; i++) {
            if(bnothread) {
                dbMgr.UpdateTable(datas[i]);
            } else {
                this.StartCoroutineAsync(InvokeUpdate(datas[i]));
            }
        }
    }
    /// <summary>
    /// Updates each world map's best stage, inserting a row when none matched. Both statements
    /// share one argument array, (WorldMap, WorldMap, StageBest). The update uses numbered
    /// parameters, ?3 for StageBest and ?2 for WorldMap, while the insert binds the three values in
    /// order. So for WorldMap 2 and StageBest 350, it sets StageBest = 350 where WorldMap = 2, or
    /// inserts (2, 2, 350).
    /// </summary>
    public void UpsertStageData(jStageData[] datas, bool bnothread = false) {
        if(datas == null || datas.Length < 1) return;
        string sqlUpdate = "UPDATE StageData SET StageBest = ?3 WHERE WorldMap = ?2";
        string sqlInsert = "INSERT INTO StageData (ID, WorldMap, StageBest) VALUES (?, ?, ?)";
        for(int i = 0; i < datas.Length; i++) {
            if(bnothread) {
                if(dbMgr.Execute(sqlUpdate, datas[i].WorldMap, datas[i].WorldMap, datas[i].StageBest) < 1) {
                    dbMgr.Execute(sqlInsert, datas[i].WorldMap, datas[i].WorldMap, datas[i].StageBest);
                }
            } else {
                this.StartCoroutineAsync(InvokeSQLUpsert(sqlUpdate, sqlInsert, datas[i].WorldMap, datas[i].WorldMap, datas[i].StageBest));
            }
        }
    }
    #endregion

    #region DailyData
    /// <summary>
    /// Returns the stored DailyData row itself, not a wrapper. An empty table yields NewDailyData,
    /// which is not inserted.
    /// </summary>
    public DailyData GetDailyData() {
        string sql = "SELECT ID, StageCnt, ReinCnt, DgCnt, DgWinCnt, PvpCnt, PvpWinCnt, AdsCnt, CharGacha, EquipUp, Col1, Col2, Col3, Event1, Event2, Event3 FROM DailyData";
        List<DailyData> listData = dbMgr.Query<DailyData>(sql);
        if(listData.Count > 0 && listData[0] != null) {
            return listData[0];
        } else {
            return NewDailyData();
        }
    }

    /// <summary>
    /// Updates only. Unlike UpdatePlayData it never inserts, so the row must already exist.
    /// </summary>
    public void UpdateDailyData(DailyData data, bool bnothread = false) {
        if(data == null) return;
        if (bnothread || !gameObject.activeSelf || !isActiveAndEnabled || !dbMgr.isActiveAndEnabled) {
            dbMgr.UpdateTable(data);
        } else {
            this.StartCoroutineAsync(InvokeUpdate(data));
        }
    }

    /// <summary>
    /// Zeroes only the stage counter. ResetDailyData zeroes every daily counter in one statement.
    /// </summary>
    public void ResetDailyStage(bool bnothread = false) {
        string sql = "UPDATE DailyData SET StageCnt = 0";
        if (bnothread || !gameObject.activeSelf || !isActiveAndEnabled || !dbMgr.isActiveAndEnabled) {
            dbMgr.Execute(sql);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql));
        }
    }

    public void ResetDailyData(bool bnothread = false) {
        string sql = "UPDATE DailyData SET StageCnt = 0, ReinCnt = 0, DgCnt = 0, DgWinCnt = 0, PvpCnt = 0, PvpWinCnt = 0, AdsCnt = 0, CharGacha = 0, EquipUp = 0, Col1 = 0, Col2 = 0, Col3 = 0, Event1 = 0, Event2 = 0, Event3 = 0";
        if (bnothread || !gameObject.activeSelf || !isActiveAndEnabled || !dbMgr.isActiveAndEnabled) {
            dbMgr.Execute(sql);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql));
        }
    }

    /// <summary>
    /// Returns true only when no AttendData row existed for the given date, and in that case
    /// inserts one with both attend flags at 0. The time of day is dropped first. The cached
    /// DataMgr.attendData is reused when it already holds that date; otherwise it is replaced with
    /// the found or new row.
    /// </summary>
    public bool GetFirstAttend(DateTime finddate) {
        bool bReturn = true;
        finddate = finddate.Date;
        if(DataMgr.attendData == null || DataMgr.attendData.AttendDate != finddate) {
            string sql = "SELECT AttendDate, Attend1, Attend2 FROM AttendData WHERE AttendDate = ?";
            List<AttendData> listData = dbMgr.Query<AttendData>(sql, finddate);
            
            if(listData.Count > 0) {
                bReturn = false;
                DataMgr.attendData = listData[0];
            } else {
                AttendData newData = new AttendData();
                newData.AttendDate = finddate;
                newData.Attend1 = 0;
                newData.Attend2 = 0;
                dbMgr.Insert(newData);
                DataMgr.attendData = newData;
            }
        } else {
            bReturn = false;
        }

        return bReturn;
    }

    /// <summary>
    /// Same threading rule as UpdateDailyData, applied to one attendance row.
    /// </summary>
    public void UpdateAttendData(AttendData data, bool bnothread = false)
    {
        if (bnothread || !gameObject.activeSelf || !isActiveAndEnabled || !dbMgr.isActiveAndEnabled)
        {
            dbMgr.UpdateTable(data);
        }
        else
        {
            this.StartCoroutineAsync(InvokeUpdate(data));
        }
    }
    #endregion

    #region 게임 기초 정보
    /// <summary>
    /// Every timer row, ordered by TYPE and then NUM. This is the list the upload coroutines send.
    /// </summary>
    public List<LeftTimeData> GetLeftTimeData() {
        string sql = "SELECT ID, TYPE, NUM, LeftTime FROM LeftTimeData ORDER BY TYPE ASC, NUM ASC";
        List<LeftTimeData> listData = dbMgr.Query<LeftTimeData>(sql);
        return listData;
    }

    /// <summary>
    /// When icount is larger than the stored count, new zero-time rows are appended and saved. IDs
    /// continue after the table's highest ID and NUM continues after the highest NUM for this type.
    /// With no rows of this type NUM starts at 0.
    /// </summary>
    public List<LeftTimeData> GetLeftTimeData(int itype, int icount = -1) {
        string sql = "SELECT ID, TYPE, NUM, LeftTime FROM LeftTimeData WHERE TYPE = ? ORDER BY NUM ASC";
        List<LeftTimeData> listData = dbMgr.Query<LeftTimeData>(sql, itype);

        // Example: three rows of this type exist and icount is 5, the table's highest ID is 20,
        // and the type's highest NUM is 2. Two rows are added, with IDs 21 and 22 and NUM 3 and 4.
        // The default icount of -1 returns the stored rows unchanged.
        if(icount > 0 && icount > listData.Count) {
            int iid = dbMgr.Query<LeftTimeData>("SELECT MAX(ID) AS ID FROM LeftTimeData")[0].ID + 1;
            int inum = 0;
            if(listData.Count > 0) {
                inum = dbMgr.Query<LeftTimeData>("SELECT MAX(NUM) AS NUM FROM LeftTimeData WHERE TYPE = ?", itype)[0].NUM + 1;
            }
            List<LeftTimeData> listget = new List<LeftTimeData>();
            for(int i = listData.Count; i < icount; i++) {
                LeftTimeData ltdNew = new LeftTimeData();
                ltdNew.ID = iid;
                ltdNew.TYPE = itype;
                ltdNew.NUM = inum;
                ltdNew.LeftTime = 0;
                listget.Add(ltdNew);

                iid++;
                inum++;
            }
            listData.AddRange(listget);
            dbMgr.InsertAll(listget);
        }

        return listData;
    }

    /// <summary>
    /// Returns the first row of the type in whatever order SQLite yields, since there is no ORDER
    /// BY, or null when none exists.
    /// </summary>
    public LeftTimeData GetLeftTimeDataOne(int itype) {
        string sql = "SELECT ID, TYPE, NUM, LeftTime FROM LeftTimeData WHERE TYPE = ? LIMIT 1";
        List<LeftTimeData> listData = dbMgr.Query<LeftTimeData>(sql, itype);
        if(listData.Count < 1) return null;
        return listData[0];
    }

    /// <summary>
    /// Unlike the one-argument overload, a missing row is created with LeftTime 0 and an ID one
    /// past the current maximum, then inserted and returned.
    /// </summary>
    public LeftTimeData GetLeftTimeDataOne(int itype, int inum) {
        string sql = "SELECT ID, TYPE, NUM, LeftTime FROM LeftTimeData WHERE TYPE = ? AND NUM = ? LIMIT 1";
        List<LeftTimeData> listData = dbMgr.Query<LeftTimeData>(sql, itype, inum);
        if(listData.Count < 1) {
            int iid = 0;
            listData = dbMgr.Query<LeftTimeData>("SELECT MAX(ID) AS ID FROM LeftTimeData");
            if(listData.Count > 0) {
                iid = listData[0].ID + 1;
            }

            LeftTimeData ltdNew = new LeftTimeData();
            ltdNew.ID = iid;
            ltdNew.TYPE = itype;
            ltdNew.NUM = inum;
            ltdNew.LeftTime = 0;
            dbMgr.Insert(ltdNew);
            return ltdNew;
        }
        return listData[0];
    }

    /// <summary>
    /// Writes each element on its own, directly or through its own coroutine, by the same activity
    /// rule as UpdatePlayData.
    /// </summary>
    public void UpdateLeftTimeData(LeftTimeData[] dataList, bool bnothread = false) {
        if(dataList == null) return;

        for(int i = 0; i < dataList.Length; i++) {
            if(bnothread || !gameObject.activeSelf || !isActiveAndEnabled || !dbMgr.isActiveAndEnabled) {
                dbMgr.UpdateTable(dataList[i]);
            } else {
                this.StartCoroutineAsync(InvokeUpdate(dataList[i]));
            }
        }
    }

    /// <summary>
    /// List form of the array overload, with the same rules.
    /// </summary>
    public void UpdateLeftTimeData(List<LeftTimeData> dataList, bool bnothread = false) {
        if(dataList == null) return;

        for(int i = 0; i < dataList.Count; i++) {
            if(bnothread || !gameObject.activeSelf || !isActiveAndEnabled || !dbMgr.isActiveAndEnabled) {
                dbMgr.UpdateTable(dataList[i]);
            } else {
                this.StartCoroutineAsync(InvokeUpdate(dataList[i]));
            }
        }
    }

    /// <summary>
    /// Single-row form, with the same activity rule.
    /// </summary>
    public void UpdateLeftTimeData(LeftTimeData data, bool bnothread = false) {
        if(bnothread || !gameObject.activeSelf || !isActiveAndEnabled || !dbMgr.isActiveAndEnabled) {
            dbMgr.UpdateTable(data);
        } else {
            this.StartCoroutineAsync(InvokeUpdate(data));
        }
    }
    
    /// <summary>
    /// Updates the LeftTime of each (TYPE, NUM) pair, inserting when nothing matched. The insert
    /// computes its ID in SQL as one past the current maximum. The argument order (LeftTime, TYPE,
    /// NUM) fits both statements, so the same values go to either one.
    /// </summary>
    public void UpsertLeftTimeData(jLeftTimeData[] datas, bool bnothread = false) {
        if(datas == null || datas.Length < 1) return;
        string sqlUpdate = "UPDATE LeftTimeData SET LeftTime = ? WHERE TYPE = ? AND NUM = ?";
        string sqlInsert = "INSERT INTO LeftTimeData (LeftTime, TYPE, NUM, ID) SELECT ?, ?, ?, MAX(ID) + 1 FROM LeftTimeData";
        for(int i = 0; i < datas.Length; i++) {
            if(bnothread) {
                if(dbMgr.Execute(sqlUpdate, datas[i].LeftTime, datas[i].TYPE, datas[i].NUM) < 1) {
                    dbMgr.Execute(sqlInsert, datas[i].LeftTime, datas[i].TYPE, datas[i].NUM);
                }
            } else {
                this.StartCoroutineAsync(InvokeSQLUpsert(sqlUpdate, sqlInsert, datas[i].LeftTime, datas[i].TYPE, datas[i].NUM));
            }
        }
    }
    #endregion

    #region Quest 관련
    /// <summary>
    /// SUM is aliased as Level so that SimpleSQL maps the total into QuestData.Level. Only the
    /// first result row is read.
    /// </summary>
    public long GetQuestLevelSum() {
        string sql;
        long ireturn = 0;

        sql = "SELECT SUM(Level) AS Level FROM QuestData";
        ireturn += dbMgr.Query<QuestData>(sql, (int)E_QuestType.MAINQUEST)[0].Level;

        return ireturn;
    }

    /// <summary>
    /// Bulk insert of quest rows. A null or empty list does nothing.
    /// </summary>
    public void InsertQuestData(List<QuestData> insertList) {
        if(insertList == null || insertList.Count < 1) return;
        dbMgr.InsertAll(insertList);
    }

    public List<QuestData> GetQuestData() {
        string sql = "SELECT ID, Level, AutoReward, Char1, Char2, Char3 FROM QuestData";
        List<QuestData> listData = dbMgr.Query<QuestData>(sql);
        return listData;
    }

    /// <summary>
    /// These overloads differ only in which columns they set; each binds the quest ID last,
    /// matching the WHERE clause.
    /// </summary>
    public void UpdateQuestData(int index, long level, bool bnothread = false) {
        string sql = "UPDATE QuestData SET Level = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, level, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, level, index));
        }
    }

    public void UpdateQuestData(int index, bool autoreward, bool bnothread = false) {
        string sql = "UPDATE QuestData SET AutoReward = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, autoreward, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, autoreward, index));
        }
    }

    public void UpdateQuestData(int index, int char1, int char2, int char3, bool bnothread = false) {
        string sql = "UPDATE QuestData SET Char1 = ?, Char2 = ?, Char3 = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, char1, char2, char3, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, char1, char2, char3, index));
        }
    }

    /// <summary>
    /// Writes level and auto-reward for each server quest entry by ID. An ID with no row is not
    /// inserted.
    /// </summary>
    public void UpdateQuestData(jQuestData[] datas, bool bnothread = false) {
        string sql = "UPDATE QuestData SET Level = ?, AutoReward = ? WHERE ID = ?";
        for(int i = 0; i < datas.Length; i++) {
            if(bnothread) {
                dbMgr.Execute(sql, datas[i].Level, datas[i].AutoReward, datas[i].ID);
            } else {
                this.StartCoroutineAsync(InvokeSQL(sql, datas[i].Level, datas[i].AutoReward, datas[i].ID));
            }
        }
    }

    public void UpdateQuestData(sQuestData[] datas, bool bnothread = false) {
        string sql = "UPDATE QuestData SET Level = ?, AutoReward = ? WHERE ID = ?";
        for(int i = 0; i < datas.Length; i++) {
            if(bnothread) {
                dbMgr.Execute(sql, datas[i].Level, datas[i].AutoReward, datas[i].ID);
            } else {
                this.StartCoroutineAsync(InvokeSQL(sql, datas[i].Level, datas[i].AutoReward, datas[i].ID));
            }
        }
    }

    /// <summary>
    /// Resets every quest row to level 0 with auto reward off and all three character slots at -1.
    /// Always synchronous.
    /// </summary>
    public void ResetQuestData() {
        string sql = "UPDATE QuestData SET Level = ?, AutoReward = ?, Char1 = ?, Char2 = ?, Char3 = ?";
        dbMgr.Execute(sql, 0, false, -1, -1, -1);
    }
    #endregion

    #region 캐릭터 관련
    /// <summary>
    /// Inserts a character row whose ID is one past the table's highest ID, and returns that ID.
    /// CurStar is taken from the source's BaseStar; columns not set here keep whatever a new
    /// CharData holds.
    /// </summary>
    public int InsertCharData(sCharData charData) {
        CharData newData = new CharData();
        newData.ID = dbMgr.Query<CharData>("SELECT MAX(ID) AS ID FROM CharData")[0].ID + 1;
        newData.Level = charData.Level;
        newData.ReinStep = charData.ReinStep;
        newData.CurStar = charData.BaseStar;
        newData.CharState = charData.CharState;
        dbMgr.Insert(newData);

        return newData.ID;
    }

    public void InsertCharData(List<CharData> insertList) {
        if(insertList == null || insertList.Count < 1) return;
        dbMgr.InsertAll(insertList);
    }

    /// <summary>
    /// Reads every character column used by the update methods below, in one query.
    /// </summary>
    public List<CharData> GetCharData() {
        string sql = "SELECT ID, Level, ReinStep, CurStar, CharCount, PasvLevel, ActvLevel, KanoLevel, AbilLevel1, AbilLevel2, AbilLevel3, AbilLevel4, AbilLevel5, EquipLevel1, EquipLevel2, EquipLevel3, EquipLevel4, EquipLevel5, KanoPlay, SayoPlay, SummonGet, CharState FROM CharData";
        List<CharData> listData = dbMgr.Query<CharData>(sql);
        return listData;
    }

    public void UpdateCharDataCount(int index, int icharcount, bool bnothread = false) {
        string sql = "UPDATE CharData SET CharCount = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, icharcount, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, icharcount, index));
        }
    }

    public void UpdateCharDataLevel(int index, long level, bool bnothread = false) {
        string sql = "UPDATE CharData SET Level = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, level, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, level, index));
        }
    }

    public void UpdateCharDataLevel(int index, long level, int icharcount, bool bnothread = false) {
        string sql = "UPDATE CharData SET Level = ?, CharCount = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, level, icharcount, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, level, icharcount, index));
        }
    }

    public void UpdateCharDataReinStep(int index, long ireinstep, bool bnothread = false) {
        string sql = "UPDATE CharData SET ReinStep = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, ireinstep, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, ireinstep, index));
        }
    }

    public void UpdateCharDataStar(int index, int icurstar, int icharcount, int ipasvlevel, int iactvlevel, bool bnothread = false) {
        string sql = "UPDATE CharData SET CurStar = ?, CharCount = ?, PasvLevel = ?, ActvLevel = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, icurstar, icharcount, ipasvlevel, iactvlevel, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, icurstar, icharcount, ipasvlevel, iactvlevel, index));
        }
    }

    public void UpdateCharDataPasv(int index, int ipasvlevel, bool bnothread = false) {
        string sql = "UPDATE CharData SET PasvLevel = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, ipasvlevel, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, ipasvlevel, index));
        }
    }

    public void UpdateCharDataActv(int index, int iactvlevel, bool bnothread = false) {
        string sql = "UPDATE CharData SET ActvLevel = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, iactvlevel, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, iactvlevel, index));
        }
    }

    public void UpdateCharDataKano(int index, int ikanolevel, bool bnothread = false) {
        string sql = "UPDATE CharData SET KanoLevel = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, ikanolevel, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, ikanolevel, index));
        }
    }

    /// <summary>
    /// Maps the ability enum to a column: A_ATK to AbilLevel1, A_DEF to 2, A_MAXHP to 3, A_SPEED to
    /// 4, and the enum's MAX value to AbilLevel5. Any other value writes AbilLevel1.
    /// </summary>
    public void UpdateCharDataAbil(int index, int iabilindex, int iabillevel, bool bnothread = false) {
        string sql = string.Empty;
        switch((E_AbilType)iabilindex) {
            case E_AbilType.A_ATK: {
                sql = "UPDATE CharData SET AbilLevel1 = ? WHERE ID = ?";
                break;
            }
            case E_AbilType.A_DEF: {
                sql = "UPDATE CharData SET AbilLevel2 = ? WHERE ID = ?";
                break;
            }
            case E_AbilType.A_MAXHP: {
                sql = "UPDATE CharData SET AbilLevel3 = ? WHERE ID = ?";
                break;
            }
            case E_AbilType.A_SPEED: {
                sql = "UPDATE CharData SET AbilLevel4 = ? WHERE ID = ?";
                break;
            }
            case E_AbilType.MAX: {
                sql = "UPDATE CharData SET AbilLevel5 = ? WHERE ID = ?";
                break;
            }
            default: {
                sql = "UPDATE CharData SET AbilLevel1 = ? WHERE ID = ?";
                break;
            }
        }
        if(bnothread) {
            dbMgr.Execute(sql, iabillevel, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, iabillevel, index));
        }
    }

    /// <summary>
    /// Clears AbilLevel1 to AbilLevel4 for one character; AbilLevel5 is not touched.
    /// </summary>
    public void ResetCharDataAbil(int index, bool bnothread = false) {
        string sql = "UPDATE CharData SET AbilLevel1 = 0, AbilLevel2 = 0, AbilLevel3 = 0, AbilLevel4 = 0 WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, index));
        }
    }

    /// <summary>
    /// Same mapping for equipment: TEAR, DEAR, HEAR and INORIEAR go to EquipLevel1 to 4, the enum's
    /// MAX to EquipLevel5, and anything else to EquipLevel1.
    /// </summary>
    public void UpdateCharDataEquip(int index, int iequipindex, int iequiplevel, bool bnothread = false) {
        string sql = string.Empty;
        switch((E_EquipType)iequipindex) {
            case E_EquipType.TEAR: {
                sql = "UPDATE CharData SET EquipLevel1 = ? WHERE ID = ?";
                break;
            }
            case E_EquipType.DEAR: {
                sql = "UPDATE CharData SET EquipLevel2 = ? WHERE ID = ?";
                break;
            }
            case E_EquipType.HEAR: {
                sql = "UPDATE CharData SET EquipLevel3 = ? WHERE ID = ?";
                break;
            }
            case E_EquipType.INORIEAR: {
                sql = "UPDATE CharData SET EquipLevel4 = ? WHERE ID = ?";
                break;
            }
            case E_EquipType.MAX: {
                sql = "UPDATE CharData SET EquipLevel5 = ? WHERE ID = ?";
                break;
            }
            default: {
                sql = "UPDATE CharData SET EquipLevel1 = ? WHERE ID = ?";
                break;
            }
        }
        if(bnothread) {
            dbMgr.Execute(sql, iequiplevel, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, iequiplevel, index));
        }
    }

    /// <summary>
    /// Clears all five equipment levels of one character to 0.
    /// </summary>
    public void ResetCharDataEquip(int index, bool bnothread = false) {
        string sql = "UPDATE CharData SET EquipLevel1 = 0, EquipLevel2 = 0, EquipLevel3 = 0, EquipLevel4 = 0, EquipLevel5 = 0 WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, index));
        }
    }

    public void UpdateCharDataKanoP(int index, bool bvalue, bool bnothread = false) {
        string sql = "UPDATE CharData SET KanoPlay = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, bvalue, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, bvalue, index));
        }
    }

    public void UpdateCharDataSayoP(int index, bool bvalue, bool bnothread = false) {
        string sql = "UPDATE CharData SET SayoPlay = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, bvalue, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, bvalue, index));
        }
    }

    public void UpdateCharDataSummonG(int index, bool bvalue, bool bnothread = false) {
        string sql = "UPDATE CharData SET SummonGet = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, bvalue, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, bvalue, index));
        }
    }

    public void UpdateCharDataState(int index, int icharstate, bool bnothread = false) {
        string sql = "UPDATE CharData SET CharState = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, icharstate, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, icharstate, index));
        }
    }

    /// <summary>
    /// Writes fifteen columns per server character by ID, in a single statement. Values bind in the
    /// order of the SET list, with ID last.
    /// </summary>
    public void UpdateCharData(jCharData[] datas, bool bnothread = false) {
        string sql = "UPDATE CharData SET Level = ?, ReinStep = ?, CurStar = ?, CharCount = ?, AbilLevel1 = ?, AbilLevel2 = ?, AbilLevel3 = ?, AbilLevel4 = ?, AbilLevel5 = ?, EquipLevel1 = ?, EquipLevel2 = ?, EquipLevel3 = ?, EquipLevel4 = ?, EquipLevel5 = ?, CharState = ? WHERE ID = ?";
        for(int i = 0; i < datas.Length; i++) {
            if(bnothread) {
                dbMgr.Execute(sql, datas[i].Level, datas[i].ReinStep, datas[i].CurStar, datas[i].CharCount, datas[i].AbilLevel1, datas[i].AbilLevel2, datas[i].AbilLevel3, datas[i].AbilLevel4, datas[i].AbilLevel5, datas[i].EquipLevel1, datas[i].EquipLevel2, datas[i].EquipLevel3, datas[i].EquipLevel4, datas[i].EquipLevel5, datas[i].CharState, datas[i].ID);
            } else {
                this.StartCoroutineAsync(InvokeSQL(sql, datas[i].Level, datas[i].ReinStep, datas[i].CurStar, datas[i].CharCount, datas[i].AbilLevel1, datas[i].AbilLevel2, datas[i].AbilLevel3, datas[i].AbilLevel4, datas[i].AbilLevel5, datas[i].EquipLevel1, datas[i].EquipLevel2, datas[i].EquipLevel3, datas[i].EquipLevel4, datas[i].EquipLevel5, datas[i].CharState, datas[i].ID));
            }
        }
    }

    /// <summary>
    /// Same statement for in-memory characters, reading ability and equipment levels from
    /// five-element arrays at indexes 0 to 4.
    /// </summary>
    public void UpdateCharData(sCharData[] datas, bool bnothread = false) {
        string sql = "UPDATE CharData SET Level = ?, ReinStep = ?, CurStar = ?, CharCount = ?, AbilLevel1 = ?, AbilLevel2 = ?, AbilLevel3 = ?, AbilLevel4 = ?, AbilLevel5 = ?, EquipLevel1 = ?, EquipLevel2 = ?, EquipLevel3 = ?, EquipLevel4 = ?, EquipLevel5 = ?, CharState = ? WHERE ID = ?";
        for(int i = 0; i < datas.Length; i++) {
            if(bnothread) {
                dbMgr.Execute(sql, datas[i].Level, datas[i].ReinStep, datas[i].CurStar, datas[i].CharCount, datas[i].arAbilLevel[0], datas[i].arAbilLevel[1], datas[i].arAbilLevel[2], datas[i].arAbilLevel[3], datas[i].arAbilLevel[4], datas[i].arEquipLevel[0], datas[i].arEquipLevel[1], datas[i].arEquipLevel[2], datas[i].arEquipLevel[3], datas[i].arEquipLevel[4], datas[i].CharState, datas[i].ID);
            } else {
                this.StartCoroutineAsync(InvokeSQL(sql, datas[i].Level, datas[i].ReinStep, datas[i].CurStar, datas[i].CharCount, datas[i].arAbilLevel[0], datas[i].arAbilLevel[1], datas[i].arAbilLevel[2], datas[i].arAbilLevel[3], datas[i].arAbilLevel[4], datas[i].arEquipLevel[0], datas[i].arEquipLevel[1], datas[i].arEquipLevel[2], datas[i].arEquipLevel[3], datas[i].arEquipLevel[4], datas[i].CharState, datas[i].ID));
            }
        }
    }

    /// <summary>
    /// Puts every character whose level is above 0 back to level 1. Rows at level 0 stay at 0.
    /// </summary>
    public void ResetCharData() {
        string sql = "UPDATE CharData SET Level = ? WHERE Level > 0";
        dbMgr.Execute(sql, 1);
    }

    public List<CharBuyData> GetCharBuyData() {
        string sql = "SELECT ID, CharIndex, CharBuy FROM CharBuyData";
        List<CharBuyData> listData = dbMgr.Query<CharBuyData>(sql);
        return listData;
    }

    public void UpdateCharBuyData(int index, int icharindex, bool bcharbuy, bool bnothread = false) {
        string sql = "UPDATE CharBuyData SET CharIndex = ?, CharBuy = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, icharindex, bcharbuy, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, icharindex, bcharbuy, index));
        }
    }

    public void UpdateCharBuyData(int index, bool bcharbuy, bool bnothread = false) {
        string sql = "UPDATE CharBuyData SET CharBuy = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, bcharbuy, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, bcharbuy, index));
        }
    }

    public void UpdateCharBuyData(jCharBuyData[] datas, bool bnothread = false) {
        string sql = "UPDATE CharBuyData SET CharIndex = ?, CharBuy = ? WHERE ID = ?";
        for(int i = 0; i < datas.Length; i++) {
            if(bnothread) {
                dbMgr.Execute(sql, datas[i].CharIndex, datas[i].CharBuy, datas[i].ID);
            } else {
                this.StartCoroutineAsync(InvokeSQL(sql, datas[i].CharIndex, datas[i].CharBuy, datas[i].ID));
            }
        }
    }

    /// <summary>
    /// Updates by ID, or inserts the same three values when nothing matched. The argument order
    /// (CharIndex, CharBuy, ID) fits both statements.
    /// </summary>
    public void UpsertCharBuyData(jCharBuyData[] datas, bool bnothread = false) {
        if(datas == null || datas.Length < 1) return;
        string sqlUpdate = "UPDATE CharBuyData SET CharIndex = ?, CharBuy = ? WHERE ID = ?";
        string sqlInsert = "INSERT INTO CharBuyData (CharIndex, CharBuy, ID) VALUES (?, ?, ?)";
        for(int i = 0; i < datas.Length; i++) {
            if(bnothread) {
                if(dbMgr.Execute(sqlUpdate, datas[i].CharIndex, datas[i].CharBuy, datas[i].ID) < 1) {
                    dbMgr.Execute(sqlInsert, datas[i].CharIndex, datas[i].CharBuy, datas[i].ID);
                }
            } else {
                this.StartCoroutineAsync(InvokeSQLUpsert(sqlUpdate, sqlInsert, datas[i].CharIndex, datas[i].CharBuy, datas[i].ID));
            }
        }
    }

    /// <summary>
    /// Empties the table, then inserts one row per purchase slot, IDs 0 to E_ItembuyType.MAX - 1,
    /// each with CharIndex 0 and CharBuy false. Synchronous.
    /// </summary>
    public void ResetCharBuyData() {
        string sql = "DELETE FROM CharBuyData";
        dbMgr.Execute(sql);

        for (int i = 0; i < (int)E_ItembuyType.MAX; i++) {
            CharBuyData data = new CharBuyData();
            data.ID = i;
            data.CharIndex = 0;
            data.CharBuy = false;
            dbMgr.Insert(data);
        }
    }
    #endregion

    #region 보상 관련
    /// <summary>
    /// COUNT is aliased as ID so that the number maps into BootyData.ID. Only rows with a level
    /// above 0 are counted.
    /// </summary>
    public int GetBootyHaveCount() {
        string sql;
        int iret = 0;
        sql = "SELECT COUNT(ID) AS ID FROM BootyData WHERE Level > 0";
        iret = dbMgr.Query<BootyData>(sql)[0].ID;

        return iret;
    }

    public void InsertBootyData(List<BootyData> insertList) {
        if(insertList == null || insertList.Count < 1) return;
        dbMgr.InsertAll(insertList);
    }

    public List<BootyData> GetBootyData() {
        string sql = "SELECT ID, Level FROM BootyData";
        List<BootyData> listData = dbMgr.Query<BootyData>(sql);
        return listData;
    }

    public void UpdateBootyData(int index, int level, bool bnothread = false) {
        string sql = "UPDATE BootyData SET Level = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, level, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, level, index));
        }
    }

    public void UpdateBootyData(jBootyData[] datas, bool bnothread = false) {
        string sql = "UPDATE BootyData SET Level = ? WHERE ID = ?";
        for(int i = 0; i < datas.Length; i++) {
            if(bnothread) {
                dbMgr.Execute(sql, datas[i].Level, datas[i].ID);
            } else {
                this.StartCoroutineAsync(InvokeSQL(sql, datas[i].Level, datas[i].ID));
            }
        }
    }

    /// <summary>
    /// Keeps the rows but sets every level to 0. DeleteBootyData removes the rows instead.
    /// </summary>
    public void ResetBootyData(bool bnothread = false) {
        string sql = "UPDATE BootyData SET Level = 0";
        if(bnothread) {
            dbMgr.Execute(sql);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql));
        }
    }

    public void DeleteBootyData(bool bnothread = false) {
        string sql = "DELETE FROM BootyData";
        if(bnothread) {
            dbMgr.Execute(sql);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql));
        }
    }

    public List<BootyBuyData> GetBootyBuyData() {
        string sql = "SELECT ID, BootyIndex FROM BootyBuyData";
        List<BootyBuyData> listData = dbMgr.Query<BootyBuyData>(sql);
        return listData;
    }

    public void UpdateBootyBuyData(int index, int ibootyindex, bool bnothread = false) {
        string sql = "UPDATE BootyBuyData SET BootyIndex = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, ibootyindex, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, ibootyindex, index));
        }
    }

    public void UpdateBootyBuyData(jBootyBuyData[] datas, bool bnothread = false) {
        string sql = "UPDATE BootyBuyData SET BootyIndex = ? WHERE ID = ?";
        for(int i = 0; i < datas.Length; i++) {
            if(bnothread) {
                dbMgr.Execute(sql, datas[i].BootyIndex, datas[i].ID);
            } else {
                this.StartCoroutineAsync(InvokeSQL(sql, datas[i].BootyIndex, datas[i].ID));
            }
        }
    }

    /// <summary>
    /// Same upsert pattern as UpsertCharBuyData, with the shared argument order (BootyIndex, ID).
    /// </summary>
    public void UpsertBootyBuyData(jBootyBuyData[] datas, bool bnothread = false) {
        if(datas == null || datas.Length < 1) return;
        string sqlUpdate = "UPDATE BootyBuyData SET BootyIndex = ? WHERE ID = ?";
        string sqlInsert = "INSERT INTO BootyBuyData (BootyIndex, ID) VALUES (?, ?)";
        for(int i = 0; i < datas.Length; i++) {
            if(bnothread) {
                if(dbMgr.Execute(sqlUpdate, datas[i].BootyIndex, datas[i].ID) < 1) {
                    dbMgr.Execute(sqlInsert, datas[i].BootyIndex, datas[i].ID);
                }
            } else {
                this.StartCoroutineAsync(InvokeSQLUpsert(sqlUpdate, sqlInsert, datas[i].BootyIndex, datas[i].ID));
            }
        }
    }

    /// <summary>
    /// Recreates four slots with IDs 0 to 3, each with BootyIndex -1. Synchronous.
    /// </summary>
    public void ResetBootyBuyData() {
        string sql = "DELETE FROM BootyBuyData";
        dbMgr.Execute(sql);

        for (int i = 0; i < 4; i++) {
            BootyBuyData data = new BootyBuyData();
            data.ID = i;
            data.BootyIndex = -1;
            dbMgr.Insert(data);
        }
    }
    #endregion

    #region GearData
    public void InsertGearData(List<GearData> insertList) {
        if(insertList == null || insertList.Count < 1) return;
        dbMgr.InsertAll(insertList);
    }

    public List<GearData> GetGearData() {
        string sql = "SELECT ID, IHave, EquipCount FROM GearData";
        List<GearData> listData = dbMgr.Query<GearData>(sql);
        return listData;
    }

    /// <summary>
    /// Sets both ownership and equip count of one gear row. The overloads below set one column
    /// each.
    /// </summary>
    public void UpdateGearData(int index, int ihave, int equipcnt, bool bnothread = false) {
        string sql = "UPDATE GearData SET IHave = ?, EquipCount = ? WHERE ID = ?";
        if (bnothread) {
            dbMgr.Execute(sql, ihave, equipcnt, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, ihave, equipcnt, index));
        }
    }

    public void UpdateGearData(int index, int ihave, bool bnothread = false) {
        string sql = "UPDATE GearData SET IHave = ? WHERE ID = ?";
        if (bnothread) {
            dbMgr.Execute(sql, ihave, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, ihave, index));
        }
    }

    public void UpdateGearDataEquip(int index, int equipcnt, bool bnothread = false) {
        string sql = "UPDATE GearData SET EquipCount = ? WHERE ID = ?";
        if (bnothread) {
            dbMgr.Execute(sql, equipcnt, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, equipcnt, index));
        }
    }

    public void UpdateGearData(jGearData[] datas, bool bnothread = false) {
        string sql = "UPDATE GearData SET IHave = ?, EquipCount = ? WHERE ID = ?";
        for (int i = 0; i < datas.Length; i++) {
            if (bnothread) {
                dbMgr.Execute(sql, datas[i].IHave, datas[i].EquipCount, datas[i].ID);
            } else {
                this.StartCoroutineAsync(InvokeSQL(sql, datas[i].IHave, datas[i].EquipCount, datas[i].ID));
            }
        }
    }

    /// <summary>
    /// Zeroes ownership and equip counts but keeps the rows. DeleteGearData removes them.
    /// </summary>
    public void ResetGearData(bool bnothread = false) {
        string sql = "UPDATE GearData SET IHave = 0, EquipCount = 0";
        if (bnothread) {
            dbMgr.Execute(sql);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql));
        }
    }

    public void DeleteGearData(bool bnothread = false) {
        string sql = "DELETE FROM GearData";
        if (bnothread) {
            dbMgr.Execute(sql);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql));
        }
    }
    #endregion

    #region 상점, 연차, 던전 관련
    public void InsertShopData(List<ShopData> insertList) {
        if(insertList == null || insertList.Count < 1) return;
        dbMgr.InsertAll(insertList);
    }

    public List<ShopData> GetShopData() {
        string sql = "SELECT ID, BuyCount FROM ShopData";
        List<ShopData> listData = dbMgr.Query<ShopData>(sql);
        return listData;
    }

    /// <summary>
    /// Sets the purchase count of one shop item by ID.
    /// </summary>
    public void UpdateShopData(int index, int buycount, bool bnothread = false) {
        string sql = "UPDATE ShopData SET BuyCount = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, buycount, index);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, buycount, index));
        }
    }

    public void InsertDgClearData(List<DgClearData> insertList) {
        if(insertList == null || insertList.Count < 1) return;
        dbMgr.InsertAll(insertList);
    }

    public List<DgClearData> GetDgClearData() {
        string sql = "SELECT ID, Type, DgDiff, UpdatedAt FROM DgClearData";
        List<DgClearData> listData = dbMgr.Query<DgClearData>(sql);
        return listData;
    }

    /// <summary>
    /// Keyed by dungeon Type, not ID. In a table seeded from NewDgClearDataList, each type has one
    /// row.
    /// </summary>
    public void UpdateDgClearData(int itype, int idgdiff, DateTime updatedat, bool bnothread = false) {
        string sql = "UPDATE DgClearData SET DgDiff = ?, UpdatedAt = ? WHERE Type = ?";
        if(bnothread) {
            dbMgr.Execute(sql, idgdiff, updatedat, itype);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, idgdiff, updatedat, itype));
        }
    }
    #endregion

    #region 성과, 일일퀘스트, 목표 관련
    public void InsertAchieveData(List<AchieveData> insertList) {
        if(insertList == null || insertList.Count < 1) return;
        dbMgr.InsertAll(insertList);
    }

    public List<AchieveData> GetAchieveData() {
        string sql = "SELECT ID, Level, IHave FROM AchieveData";
        List<AchieveData> listData = dbMgr.Query<AchieveData>(sql);
        return listData;
    }

    /// <summary>
    /// Writes level and progress of one achievement by ID.
    /// </summary>
    public void UpdateAchieveData(sAchieveData data, bool bnothread = false) {
        string sql = "UPDATE AchieveData SET Level = ?, IHave = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, data.Level, data.IHave, data.ID);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, data.Level, data.IHave, data.ID));
        }
    }

    /// <summary>
    /// Each element goes through the single-row overload with bnothread false, so each starts its
    /// own coroutine. The daily quest and goal list overloads below do the same.
    /// </summary>
    public void UpdateAchieveData(List<sAchieveData> dataList) {
        for(int i = 0; i < dataList.Count; i++) {
            UpdateAchieveData(dataList[i]);
        }
    }

    public void InsertDailyQuestData(List<DailyQuestData> insertList) {
        if(insertList == null || insertList.Count < 1) return;
        dbMgr.InsertAll(insertList);
    }

    public List<DailyQuestData> GetDailyQuestData() {
        string sql = "SELECT ID, IHave FROM DailyQuestData";
        List<DailyQuestData> listData = dbMgr.Query<DailyQuestData>(sql);
        return listData;
    }

    public void UpdateDailyQuestData(sDailyQuestData data, bool bnothread = false) {
        string sql = "UPDATE DailyQuestData SET IHave = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, data.IHave, data.ID);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, data.IHave, data.ID));
        }
    }

    public void UpdateDailyQuestData(List<sDailyQuestData> dataList) {
        for(int i = 0; i < dataList.Count; i++) {
            UpdateDailyQuestData(dataList[i]);
        }
    }

    /// <summary>
    /// Sets IHave to 0 on every daily quest row, synchronously.
    /// </summary>
    public void ResetDailyQuestData() {
        string sql = "UPDATE DailyQuestData SET IHave = ?";
        dbMgr.Execute(sql, 0);
    }

    public void InsertGoalData(List<GoalData> insertList) {
        if(insertList == null || insertList.Count < 1) return;
        dbMgr.InsertAll(insertList);
    }

    public List<GoalData> GetGoalData() {
        string sql = "SELECT ID, IHave FROM GoalData";
        List<GoalData> listData = dbMgr.Query<GoalData>(sql);
        return listData;
    }

    public void UpdateGoalData(sGoalData data, bool bnothread = false) {
        string sql = "UPDATE GoalData SET IHave = ? WHERE ID = ?";
        if(bnothread) {
            dbMgr.Execute(sql, data.IHave, data.ID);
        } else {
            this.StartCoroutineAsync(InvokeSQL(sql, data.IHave, data.ID));
        }
    }

    public void UpdateGoalData(List<sGoalData> dataList) {
        for(int i = 0; i < dataList.Count; i++) {
            UpdateGoalData(dataList[i]);
        }
    }
    #endregion

    #region 코루틴
    /// <summary>
    /// Body handed to StartCoroutineAsync. There is no yield before Execute, so the statement runs
    /// in the coroutine's first step. An empty SQL string does nothing.
    /// </summary>
    private IEnumerator InvokeSQL(string sql, params object[] args) {
        if(string.IsNullOrEmpty(sql)) yield break;
        dbMgr.Execute(sql, args);
    }

    /// <summary>
    /// Runs the update and, only when it changed no rows, the insert, with the same argument array.
    /// This is why every upsert caller orders its values to fit both statements.
    /// </summary>
    private IEnumerator InvokeSQLUpsert(string sqlupdate, string sqlinsert, params object[] args) {
        if(string.IsNullOrEmpty(sqlupdate)) yield break;
        if(dbMgr.Execute(sqlupdate, args) < 1) {
            if(string.IsNullOrEmpty(sqlinsert)) yield break;
            dbMgr.Execute(sqlinsert, args);
        }
    }

    /// <summary>
    /// Writes the object through SimpleSQL's UpdateTable in the coroutine's first step.
    /// </summary>
    private IEnumerator InvokeUpdate(object obj) {
        dbMgr.UpdateTable(obj);
        yield break;
    }
    #endregion
}
