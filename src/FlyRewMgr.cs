/*
 * Runs a flying reward creature that crosses the screen on a Bezier path, can be tapped, and
 * grants a weighted-random reward. FlyAppear is an endless coroutine that waits a random real-time
 * delay and then only raises bMovable. FlyMove is called from elsewhere and starts a trip,
 * FlyPause and FlyResume hold the creature midway, and FlyMoveEnd counts trips down through
 * iMoveCount. OnTouchFly locks the current reward into iSelectedReward and opens a popup, which
 * leads on to ShowRewAds, GetReward or NoReward. GetReward grants gold and boost rewards locally
 * and posts every other type to the server with retries. bMovable, bMoveNow and the two reward
 * indices are the shared state that each path checks and resets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using UnityEngine.Networking;
using BezierSolution;
using ScottGarland;

public class FlyRewMgr : MonoBehaviour
{
    /// <summary>
    /// The request loop runs i from 0 to I_RETRY inclusive, so a reward claim makes at most four
    /// attempts before it shows a failure popup.
    /// </summary>
    protected const int I_RETRY = 3;

    #region component
    [Header("Manager Component")]
    [SerializeField]
    protected GameMgr gameMgr;
    [SerializeField]
    protected UseTimeMgr useTimeMgr;
    [SerializeField]
    protected AdsMgr adsMgr;
    [SerializeField]
    protected GameUIMgr gameUIMgr;
    [SerializeField]
    protected AdvConnectMgr advConnectMgr;

    [Header("UI")]
    [SerializeField]
    protected UILabel lblCurioTitle;
    [SerializeField]
    protected UILabel lblCurioCancelBtn;
    [SerializeField]
    protected UILabel lblCurioAdsBtn;
    [SerializeField]
    protected UILabel lblCurioGetBtn;
    [SerializeField]
    protected UILabel lblCurioRewTitle;
    [SerializeField]
    protected UILabel lblCurioRewCon;

    [SerializeField]
    private Transform trfFly;
    [SerializeField]
    private BezierWalkerWithTime bezierTime;
    protected bool bMovable;    //奥からの移動可能フラグ
    protected bool bMoveNow;    //移動中フラグ

    [Header("Fly Scene")]
    [SerializeField]
    protected Animator animFlyAds;
    [SerializeField]
    protected SkeletonAnimator skAnimFlyAds;
    /// <summary>
    /// Where the creature is parked whenever it is hidden; every stop path moves it back here.
    /// </summary>
    protected readonly Vector3 v3Invisible = new Vector3(-0.8f, 0.85f, -1f);
    /// <summary>
    /// Range in real-time seconds for the first appearance, used only when Global.bFirstConnect is
    /// true; the ranges below apply to all later appearances.
    /// </summary>
    [SerializeField]
    [Range(1f, 1200f)]
    private float fFlyAppearFirstMin = 20f;
    [SerializeField]
    [Range(1f, 1200f)]
    private float fFlyAppearFirstMax = 60f;
    [SerializeField]
    [Range(1f, 1200f)]
    private float fFlyAppearMin = 270f;
    [SerializeField]
    [Range(1f, 1200f)]
    private float fFlyAppearMax = 330f;
    #endregion

    #region property
    /// <summary>
    /// Trips left before the creature is fully stopped; FlyMoveEnd decrements it, and every stop
    /// path resets it to 2.
    /// </summary>
    protected int iMoveCount = 2;
    /// <summary>
    /// Index into DataMgr.Instance.curioDataList rolled for the current trip, or -1 when none.
    /// </summary>
    protected int iCurReward = -1;
    /// <summary>
    /// Index locked in by a tap and kept after the creature hides, so the popup actions know which
    /// reward they handle; -1 means nothing is pending.
    /// </summary>
    protected int iSelectedReward = -1;
    #endregion

    /// <summary>
    /// Hides the creature and starts the appearance timer, then loads the animator controller and
    /// skeleton data from DataMgr before applying the idle state.
    /// </summary>
    IEnumerator Start()
    {
        FlyMoveStop();
        StartCoroutine(FlyAppear());

        this.animFlyAds.runtimeAnimatorController = DataMgr.Instance.GetControllerCurio();
        // Clears the previously assigned skeleton data before the new asset replaces it and
        // Initialize rebuilds the skeleton.
        if (this.skAnimFlyAds.SkeletonDataAsset != null) { this.skAnimFlyAds.skeletonDataAsset.Clear(); }
        this.skAnimFlyAds.skeletonDataAsset = DataMgr.Instance.GetSkDataCurioAnim();
        this.skAnimFlyAds.Initialize(true);
        animFlyAds.Rebind();

        // The object is shown for one frame so the Animator is active when the state parameter is
        // set, then hidden again until a trip starts.
        this.trfFly.gameObject.SetActive(true);
        yield return null;
        if (this.animFlyAds.isActiveAndEnabled)
        {
            this.animFlyAds.SetInteger("iState", (int)AnimCurioID.NORMAL);
        }
        this.trfFly.gameObject.SetActive(false);

        Localization();
    }

    /// <summary>
    /// Fills every popup label from localized text; it can be called again to refresh the labels
    /// after a language change.
    /// </summary>
    public void Localization()
    {
        lblCurioTitle.text = LocalizationText.GetText("curio_title");
        lblCurioAdsBtn.text = LocalizationText.GetText("all_ads");
        lblCurioGetBtn.text = LocalizationText.GetText("all_get");
        lblCurioCancelBtn.text = LocalizationText.GetText("all_cancel");
        lblCurioRewTitle.text = LocalizationText.GetText("curio_title");
        lblCurioRewCon.text = LocalizationText.GetText("curio_msg2");
    }

    /// <summary>
    /// StopAllCoroutines ends both the FlyAppear loop and any running SvPostGetReward, and clears
    /// the selected reward before the timer is restarted from its start.
    /// </summary>
    public void ResetFly()
    {
        StopAllCoroutines();
        FlyMoveStop();
        iSelectedReward = -1;

        StartCoroutine(FlyAppear());
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so the delays still run when the game is
    /// slowed or paused.
    /// </summary>
    protected IEnumerator FlyAppear()
    {
        if (Global.bFirstConnect)
        {
            yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(fFlyAppearFirstMin, fFlyAppearFirstMax));
        }
        else
        {
            yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(fFlyAppearMin, fFlyAppearMax));
        }
        while (true)
        {
            FlyCanMove();

            // Polls every 5 seconds while the creature is ready, moving or holding a reward, so
            // with the defaults the next appearance comes at least 270 seconds after the last one
            // is fully resolved.
            while(bMovable || bMoveNow || iCurReward >= 0 || iSelectedReward >= 0)
            {
                yield return YieldInstructionCache.WaitForSeconds(5f);
            }
            yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(fFlyAppearMin, fFlyAppearMax));
        }
    }

    public void OnTouchFly()
    {
        // Taps are ignored while advConnectMgr reports that it is playing.
        if (advConnectMgr.IsPlaying)
        {
            return;
        }
        // A tap on a creature that is not moving, or that holds an out-of-range index, restarts
        // the whole schedule instead of offering a reward.
        if (!bMoveNow || iCurReward < 0 || iCurReward >= DataMgr.Instance.curioDataList.Length)
        {
            ResetFly();
            return;
        }
        // Hides the creature like FlyMoveStop but leaves iCurReward alone, because it is copied
        // into iSelectedReward below.
        bMovable = false;
        bMoveNow = false;
        bezierTime.enabled = false;
        trfFly.localPosition = v3Invisible;
        trfFly.gameObject.SetActive(false);
        iMoveCount = 2;
        string rewardstr = null;
        switch (DataMgr.Instance.curioDataList[iCurReward].RewType)
        {
            case (int)CurioRewType.GOLD:
                {
                    // Gold is 100 plus RewCnt percent of the current quest gold; for example, 5000
                    // quest gold and a RewCnt of 20 give 100 + 1000 = 1100.
                    rewardstr = ((BigInteger)100L + BigInteger.MultiplyFloat(DataMgr.Instance.biCurQuestGold, DataMgr.Instance.curioDataList[iCurReward].RewCnt / 100f)).ToStringFormat();
                    break;
                }
            case (int)CurioRewType.JADE:
                {
                    // The "#,0" format groups thousands, so 12345 is shown as "12,345".
                    rewardstr = string.Format("{0:#,0}", DataMgr.Instance.curioDataList[iCurReward].RewCnt);
                    break;
                }
            case (int)CurioRewType.FAST:
                {
                    rewardstr = string.Format(LocalizationText.GetText("inc_game5only"), DataMgr.Instance.curioDataList[iCurReward].RewCnt);
                    break;
                }
            default:
                {
                    rewardstr = string.Format(LocalizationText.GetText("all_cntea"), DataMgr.Instance.curioDataList[iCurReward].RewCnt);
                    break;
                }
        }
        iSelectedReward = iCurReward;
        gameUIMgr.OpenPopupFlyRew(DataMgr.Instance.curioDataList[iCurReward].AdsType, DataMgr.Instance.curioDataList[iCurReward].RewType,
                rewardstr);
    }

    /// <summary>
    /// Only marks the creature as ready; movement itself starts when FlyMove is called. It does
    /// nothing during a trip.
    /// </summary>
    private void FlyCanMove()
    {
        if (bMoveNow) { return; }
        bMovable = true;
    }

    /// <summary>
    /// Full reset of movement state that also discards the rolled reward, while any reward already
    /// locked in iSelectedReward is kept.
    /// </summary>
    public void FlyMoveStop()
    {
        bMovable = false;
        bMoveNow = false;
        bezierTime.enabled = false;
        trfFly.localPosition = v3Invisible;
        trfFly.gameObject.SetActive(false);
        iMoveCount = 2;
        iCurReward = -1;
    }

    /// <summary>
    /// Called at the end of a trip and ignored if no trip is running. From 2, the first call drops
    /// the count to 1 and re-arms bMovable for a second trip; the second call reaches 0 and stops
    /// everything.
    /// </summary>
    public void FlyMoveEnd()
    {
        if (!bMoveNow) { return; }
        iMoveCount--;
        if (iMoveCount <= 0)
        {
            FlyMoveStop();
        }
        else
        {
            bMoveNow = false;
            bezierTime.enabled = false;
            trfFly.localPosition = v3Invisible;
            trfFly.gameObject.SetActive(false);
            bMovable = true;
        }
    }

    /// <summary>
    /// Starts a trip only when the creature is armed and idle, and rolls a new reward for each
    /// trip.
    /// </summary>
    public void FlyMove()
    {
        if (!bMovable || bMoveNow) { return; }
        bMovable = false;
        bMoveNow = true;
        iCurReward = GetRewardType();
        // The pause is scheduled for half the path's travel time; for example, a travelTime of 10
        // pauses the creature after 5 seconds.
        Invoke("FlyPause", bezierTime.travelTime / 2f);
        // Rewinds the walker to the start of the path before enabling it.
        bezierTime.NormalizedT = 0;
        bezierTime.enabled = true;
        trfFly.gameObject.SetActive(true);
        if (animFlyAds.isActiveAndEnabled)
        {
            animFlyAds.SetInteger("iState", (int)AnimCurioID.NORMAL);
        }
    }

    /// <summary>
    /// Disabling the walker freezes the creature in place mid-path, and it resumes after 7 seconds.
    /// Invoke uses scaled time, unlike the appearance delays.
    /// </summary>
    private void FlyPause()
    {
        bezierTime.enabled = false;
        Invoke("FlyResume", 7f);
    }

    private void FlyResume()
    {
        bezierTime.enabled = true;
    }

    /// <summary>
    /// Weighted pick: adds up RewRate over the eligible entries, draws an integer in [0, sum), then
    /// walks the list subtracting each rate. With rates 50, 30 and 20 and a draw of 65, the walk
    /// goes 65 ≥ 50, leaving 15, and 15 &lt; 30 gives index 1. FAST entries are left out of both
    /// passes when GetAbil5 returns true.
    /// </summary>
    protected int GetRewardType()
    {
        // Falls back to index 0 when no entry is reached, for example when all eligible rates are
        // zero.
        int ret = 0;
        int iRand = 0;

        bool bResult = Singleton<GTimeMgr>.Instance.GetAbil5();
        for (int i = 0; i < DataMgr.Instance.curioDataList.Length; i++)
        {
            if (bResult && DataMgr.Instance.curioDataList[i].RewType == (int)CurioRewType.FAST)
            {
                continue;
            }
            iRand += DataMgr.Instance.curioDataList[i].RewRate;
        }
        // The integer overload of Random.Range excludes the upper bound, so the draw is always
        // below the total rate.
        iRand = UnityEngine.Random.Range(0, iRand);

        for (int i = 0; i < DataMgr.Instance.curioDataList.Length; i++)
        {
            if (bResult && DataMgr.Instance.curioDataList[i].RewType == (int)CurioRewType.FAST)
            {
                continue;
            }
            if (iRand < DataMgr.Instance.curioDataList[i].RewRate)
            {
                ret = i;
                break;
            }
            iRand -= DataMgr.Instance.curioDataList[i].RewRate;
        }
        return ret;
    }

    /// <summary>
    /// Does nothing without a locked reward, and passes the reward type and a count string to the
    /// ad manager; types not listed send "0".
    /// </summary>
    public void ShowRewAds()
    {
        if (iSelectedReward < 0) { return; }
        string rewardstr = null;
        switch (DataMgr.Instance.curioDataList[iSelectedReward].RewType)
        {
            case (int)CurioRewType.GOLD:
                {
                    rewardstr = ((BigInteger)100L + BigInteger.MultiplyFloat(DataMgr.Instance.biCurQuestGold, DataMgr.Instance.curioDataList[iSelectedReward].RewCnt / 100f)).ToStringFormat();
                    break;
                }
            case (int)CurioRewType.EQUIPBOX:
                {
                    rewardstr = DataMgr.Instance.curioDataList[iSelectedReward].RewCnt.ToString();
                    break;
                }
            case (int)CurioRewType.FAST:
                {
                    rewardstr = DataMgr.Instance.curioDataList[iSelectedReward].RewCnt.ToString();
                    break;
                }
            default:
                {
                    rewardstr = "0";
                    break;
                }
        }
        adsMgr.ShowRewardAds((int)AdsState.REWARD_FLY, (int)TrackingAction.FLY_SCENE, "fly_ads", DataMgr.Instance.curioDataList[iSelectedReward].RewType, rewardstr);
    }

    /// <summary>
    /// When offline, the popup's button calls GetReward again. The screen cover is held here, and
    /// every exit of SvPostGetReward releases it.
    /// </summary>
    public void GetReward()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, LocalizationText.GetText("all_ok"), GetReward);
            return;
        }
        CoverMgr.CoverHold();
        StartCoroutine(SvPostGetReward(iSelectedReward));
    }

    /// <summary>
    /// irewtype is an index into curioDataList, not a reward type. Every exit clears both reward
    /// indices.
    /// </summary>
    IEnumerator SvPostGetReward(int irewtype)
    {
        if(irewtype < 0 || irewtype >= DataMgr.Instance.curioDataList.Length)
        {
            CoverMgr.CoverRelease();
            iSelectedReward = -1;
            iCurReward = -1;
            yield break;
        }

        string rewardcnt = null;
        switch (DataMgr.Instance.curioDataList[irewtype].RewType)
        {
            case (int)CurioRewType.GOLD:
                {
                    // Gold and boost rewards are applied on the device with no server call.
                    BigInteger getgold = ((BigInteger)100L + BigInteger.MultiplyFloat(DataMgr.Instance.biCurQuestGold, DataMgr.Instance.curioDataList[iCurReward].RewCnt/ 100f));
                    gameMgr.AddGold(getgold);
                    rewardcnt = getgold.ToStringFormat();

                    gameUIMgr.OpenPopupFlyRewGet(DataMgr.Instance.curioDataList[irewtype].RewType, rewardcnt);
                    CoverMgr.CoverRelease();
                    iSelectedReward = -1;
                    iCurReward = -1;
                    yield break;
                }
            case (int)CurioRewType.FAST:
                {
                    // FAST starts boost mode 5 for RewCnt, using the same count that appears in
                    // the popup text.
                    useTimeMgr.SetBoostTime((int)BoostMode.Mode5, DataMgr.Instance.curioDataList[iCurReward].RewCnt);
                    rewardcnt = string.Format(LocalizationText.GetText("inc_game5only"), DataMgr.Instance.curioDataList[iCurReward].RewCnt);

                    gameUIMgr.OpenPopupFlyRewGet(DataMgr.Instance.curioDataList[irewtype].RewType, rewardcnt);
                    CoverMgr.CoverRelease();
                    iSelectedReward = -1;
                    iCurReward = -1;
                    yield break;
                }
            default:
                {
                    //サーバーにデータポスト
                    gameUIMgr.CheckNetwork();
                    // Waits with no time limit until the network is reachable again, checking
                    // every half second.
                    while (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        yield return YieldInstructionCache.WaitForSeconds(0.5f);
                    }
                    //リフレッシュトークン
                    DataMgr.Instance.RefreshUserToken();
                    // A value of -1 means the token refresh is still pending; any other nonzero
                    // result is rejected inside the loop.
                    while (DataMgr.Instance.iRefreshUserToken == -1)
                    {
                        yield return YieldInstructionCache.WaitForSeconds(0.1f);
                    }

                    SelroLin.JsonEBoxGoodsData jsonebox = null;
                    for (int i = 0; i <= I_RETRY; i++)
                    {
                        string sAccesskey = DataMgr.Instance.GetAccessToken();
                        // Checked on every attempt, and a failed token or empty access key ends
                        // the claim without retrying.
                        if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(sAccesskey))
                        {
                            Debug.Log((int)DataMgr.Instance.iRefreshUserToken);
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1);
                            CoverMgr.CoverRelease();
                            iSelectedReward = -1;
                            iCurReward = -1;
                            yield break;
                        }
                        string uri = "https://game-server.example/api/v1/data2/curio/rewget";
                        UnityWebRequest request = new UnityWebRequest(uri, "POST");
                        // The request body is the JSON form of a SelroLin.jIdLvBody built from the
                        // reward index.
                        request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new SelroLin.jIdLvBody(irewtype))));
                        request.downloadHandler = new DownloadHandlerBuffer();
                        request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
                        request.SetRequestHeader("Access-Token", sAccesskey);
                        request.SetRequestHeader("Content-Type", "application/json");

                        float fBefTime = Time.realtimeSinceStartup;
                        yield return request.Send();
                        // Transport errors and empty bodies are retried until the last attempt,
                        // and only the last failure shows the restart message.
                        if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
                        {
                            Debug.Log("Error: " + "RecvDataFromServer");
                            // Each request is disposed before the next attempt or exit, so only
                            // one is alive at a time.
                            request.Dispose();
                            if (i < I_RETRY)
                            {
                                continue;
                            }
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"), -1);
                            CoverMgr.CoverRelease();
                            iSelectedReward = -1;
                            iCurReward = -1;
                            yield break;
                        }
                        string strresult = request.downloadHandler.text.Trim();
                        Debug.Log("================RESULT_START================");
                        Debug.Log(strresult);
                        Debug.Log("================RESULT_END================");
                        request.Dispose();
                        SelroLin.ReqError errdata = null;
                        // The body is first read as an error envelope; a parse failure is ignored
                        // and handling goes on to the goods parse.
                        try
                        {
                            errdata = JsonUtility.FromJson<SelroLin.ReqError>(strresult);
                        }
                        catch
                        {
                        }
                        // Multi-connect, invalid-request and missing-shop codes end the claim at
                        // once; any other nonzero code is retried like a network failure.
                        if (errdata != null && errdata.errors != null && errdata.errors.code != 0)
                        {
                            switch (errdata.errors.code)
                            {
                                case SelroLin.ErrorCode.MULTI_CONNECT:
                                    {
                                        //別ユーザーに切り替え
                                        SignOut();
                                        // Signs out first, then shows a popup whose button calls
                                        // GameFinish.
                                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                                        CoverMgr.CoverRelease();
                                        iSelectedReward = -1;
                                        iCurReward = -1;
                                        yield break;
                                    }
                                case SelroLin.ErrorCode.INVALID_REQUEST:
                                    {
                                        //所持数値と矛盾
                                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1);
                                        CoverMgr.CoverRelease();
                                        iSelectedReward = -1;
                                        iCurReward = -1;
                                        yield break;
                                    }
                                case SelroLin.ErrorCode.NOT_FOUND_SHOP:
                                    {
                                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_noshop"), -1);
                                        CoverMgr.CoverRelease();
                                        iSelectedReward = -1;
                                        iCurReward = -1;
                                        yield break;
                                    }
                                default:
                                    {
                                        if (i < I_RETRY)
                                        {
                                            continue;
                                        }
                                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1);
                                        CoverMgr.CoverRelease();
                                        iSelectedReward = -1;
                                        iCurReward = -1;
                                        yield break;
                                    }
                            }
                        }
                        // A body with no error code is then parsed as the goods payload.
                        try
                        {
                            jsonebox = JsonUtility.FromJson<SelroLin.JsonEBoxGoodsData>(strresult);
                        }
                        catch (System.Exception e)
                        {
                            Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                            if (i < I_RETRY)
                            {
                                continue;
                            }
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1);
                            CoverMgr.CoverRelease();
                            iSelectedReward = -1;
                            iCurReward = -1;
                            yield break;
                        }
                        // A success must carry a non-empty GameDia array; anything less counts as
                        // a failed attempt.
                        if (jsonebox == null || jsonebox.goods == null || jsonebox.goods.GameDia == null || jsonebox.goods._GameDia.Length <= 0)
                        {
                            if (i < I_RETRY)
                            {
                                continue;
                            }
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1);
                            CoverMgr.CoverRelease();
                            iSelectedReward = -1;
                            iCurReward = -1;
                            yield break;
                        }
                        //正常時は中止
                        break;
                    }

                    // Applies the goods returned by the server, and the equipment data only when
                    // it is present.
                    gameMgr.SetGoods(jsonebox.goods);
                    if (jsonebox.equipData != null)
                    {
                        gameMgr.SetEquipBox(jsonebox.equipData);
                    }
                    // Equipment box claims also add RewCnt to the accumulated box count.
                    if (DataMgr.Instance.curioDataList[irewtype].RewType == (int)CurioRewType.EQUIPBOX)
                    {
                        gameMgr.AddEquipBoxAccum(DataMgr.Instance.curioDataList[irewtype].RewCnt);
                    }

                    // Builds the popup text; types not listed here leave rewardcnt null.
                    switch (DataMgr.Instance.curioDataList[irewtype].RewType)
                    {
                        case (int)CurioRewType.JADE:
                            {
                                rewardcnt = string.Format("{0:#,0}", DataMgr.Instance.curioDataList[iCurReward].RewCnt);
                                break;
                            }
                        case (int)CurioRewType.MEDAL:
                        case (int)CurioRewType.SOUL:
                        case (int)CurioRewType.ARTIFACT:
                        case (int)CurioRewType.EQUIPBOX:
                            {
                                rewardcnt = string.Format(LocalizationText.GetText("all_cntea"), DataMgr.Instance.curioDataList[iCurReward].RewCnt);
                                break;
                            }
                    }
                    gameUIMgr.OpenPopupFlyRewGet(DataMgr.Instance.curioDataList[irewtype].RewType, rewardcnt);
                    CoverMgr.CoverRelease();
                    iSelectedReward = -1;
                    iCurReward = -1;
                    yield break;
                }
        }
    }

    /// <summary>
    /// Discards the offered reward without claiming it; the creature was already hidden when it was
    /// tapped.
    /// </summary>
    public void NoReward()
    {
        iSelectedReward = -1;
        iCurReward = -1;
    }

    /// <summary>
    /// Signs out of the default Firebase auth instance when there is one, then resets the stored
    /// preferences.
    /// </summary>
    private void SignOut()
    {
        Firebase.Auth.FirebaseAuth auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
        if(auth != null)
        {
            auth.SignOut();
        }
        Global.ResetPrefs();
    }
}
