/*
 * Routes rewarded-ad requests to one of two ad providers, then turns the outcome into in-game
 * rewards or failure handling and reports it to a game server. ShowRewardAds stores the request
 * context in static fields and checks the network and provider availability. It then shows a cover
 * object and hands off to AdMobMgr or UnityAdsMgr, which receive this instance in Start.
 * OnAdsFinished, called directly or through the delayed Invoke* methods, reads that stored context
 * and dispatches by reward type to the shop, reinforcement or UI manager. It then starts
 * SvPostAdsShow, which posts the result with retries.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Text;

public class AdsMgr : MonoBehaviour
{
    /// <summary>
    /// The post loop runs i from 0 to I_RETRY inclusive, so a failing log is sent at most four
    /// times: one attempt plus three retries.
    /// </summary>
    const int I_RETRY = 3;

	/// <summary>
	/// Outcome passed to OnAdsFinished; each value picks its own reward or failure branch and the
	/// result code logged to the server.
	/// </summary>
	public enum eAdsFinish
	{
		Fail,
		Skip,
		Success
    }

    // ADS TYPE
    public const int    AD_AdMob                    = 0;
    public const int    AD_UnityAds                 = 1;

    // ADS ZONE TYPE
    public const int    ADS_TYPE_ETC                = 0;
    public const int    ADS_TYPE_SHOP_ACCEL         = 1;
    public const int    ADS_TYPE_BATTLE_ACCEL       = 2;
    public const int    ADS_TYPE_SHOP_GOLD          = 3;
    public const int    ADS_TYPE_BATTLE_GOLD        = 4;
    public const int    ADS_TYPE_SHOP_DIA           = 5;
    public const int    ADS_TYPE_FLY                = 6;
    public const int    ADS_TYPE_REIN               = 7;

    // name string
    public const string ZN_ETC                      = "etc";
    public const string ZN_SHOP_ACCEL               = "shop_accel";
    public const string ZN_BATTLE_ACCEL             = "battle_accel";
    public const string ZN_SHOP_GOLD                = "shop_gold";
    public const string ZN_BATTLE_GOLD              = "battle_gold";
    public const string ZN_SHOP_DIA                 = "shop_dia";
    public const string ZN_FLY_ADS                  = "fly_ads";
    public const string ZN_REIN                     = "rein";

    /// <summary>
    /// Set true when a rewarded or interstitial ad starts, and cleared by OnAdsFinished or
    /// OnInterstitialFinished.
    /// </summary>
    public static bool B_ADS_PLAY;               // BackButton 사용금지용

    [SerializeField]
    protected GameObject goCoverAds;

    [Header("Manager Component")]
    [SerializeField] protected ShopMgr shopMgr;
    [SerializeField] protected ReinMgr reinMgr;
    [SerializeField] protected AchieveMgr achieveMgr;
    [SerializeField] protected DailyQuestMgr dailyQuestMgr;
    [SerializeField] protected GameUIMgr gameUIMgr;
    [SerializeField] protected ConnectDBMgr connectDBMgr;

    /// <summary>
    /// Written by ShowRewardAds and read by OnAdsFinished, so only one request is tracked at a
    /// time; calling ShowRewardAds again before the outcome arrives overwrites the context of the
    /// first.
    /// </summary>
    protected static int iAdsType = -1;
    protected static string strZoneName = string.Empty;
    protected static int iRewardType = 0;
    protected static int iGetRewType = -1;
    /// <summary>
    /// Sent unchanged to the server as the reward count on success; Skip and Fail send null
    /// instead.
    /// </summary>
    protected static string strGetRewCnt = "0";
    protected static int iRewardIndex1 = 0;
    protected static int iRewardIndex2 = 0;

    // Use this for initialization
    void Start()
    {
        // Each provider manager is handed this instance; the AppLovin and Vungle init methods have
        // empty bodies.
        InitAdmob();
        InitUnityAds();
        InitAppLovin();
        InitVungle();

        if (goCoverAds != null)
            goCoverAds.SetActive(false);
    }

    /// <summary>
    /// True once today's ad count reaches 30.
    /// </summary>
    protected bool CheckAdsCnt()
    {
        return DataMgr.dailyData.AdsCnt >= 30;
    }

    protected void AddAdsCnt()
    {
        DataMgr.playData.AdsCount++;
        DataMgr.dailyData.AdsCnt++;

        achieveMgr.ReInitItem(11);
        dailyQuestMgr.ReInitItem(14);
    }

    // show ads

    public void ShowRewardAds(int adstype, int itype, string zonename, int igetrewtype, string strgetrewcnt, int irewindex1 = 0, int irewindex2 = 0)
	{
        // The context is stored before any early return because the failure paths below call
        // OnAdsFinished, which reads these fields.
        B_ADS_PLAY = true;
        iAdsType = adstype;
        strZoneName = zonename;
        iRewardType = itype;
        iGetRewType = igetrewtype;
        strGetRewCnt = strgetrewcnt;
        iRewardIndex1 = irewindex1;
        iRewardIndex2 = irewindex2;

        // Internet Chk
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // With no network the Fail branch runs first: shop or rein failure handling, the fail
            // popup, and a server post that exits at once. The network message popup is then
            // opened as well.
            OnAdsFinished(eAdsFinish.Fail);

            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
            return;
        }

        if (!GetAdsAvailable(adstype, itype))
        {
            // When no ad can be shown but today's count is already 30 or more, the request
            // completes as Success. The reward is granted and both ad counters still increase.
            if (CheckAdsCnt())
            {
                OnAdsFinished(eAdsFinish.Success);
            }
            else
            {
                OnAdsFinished(eAdsFinish.Fail);
            }
            return;
        }

        connectDBMgr.UpdateDataAndTime();

        if (goCoverAds != null)
            goCoverAds.SetActive(true);

        switch (adstype)
		{
			case AD_AdMob:
                B_ADS_PLAY = true;
                AdMobMgr.Instance.ShowRewardVideo(itype);
                break;
			case AD_UnityAds:
                B_ADS_PLAY = true;
                UnityAdsMgr.Instance.ShowAds(itype);
                break;
			// An unknown provider only hides the cover and clears the flag; OnAdsFinished is not
			// called, so no reward or failure handler runs.
			default:
                if (goCoverAds != null)
                    goCoverAds.SetActive(false);
                B_ADS_PLAY = false;
                break;
		}
	}

    // 보상 표시 딜레이 (코루틴 정상 종료 후)
    public void InvokeAdsFinishSucc()   { Invoke("OnAdsFinishedSucc",   0.3f); }
    public void InvokeAdsFinishSkip()   { Invoke("OnAdsFinishedSkip",   0.3f); }
    public void InvokeAdsFinishFail()   { Invoke("OnAdsFinishedFail",   0.3f); }

    protected void OnAdsFinishedSucc()  { OnAdsFinished(eAdsFinish.Success); }
    protected void OnAdsFinishedSkip()  { OnAdsFinished(eAdsFinish.Skip); }
    protected void OnAdsFinishedFail()  { OnAdsFinished(eAdsFinish.Fail); }

    /// <summary>
    /// Success counts the ad, grants the reward and logs the stored reward type and count. Skip
    /// runs the failure handlers, or closes the fly popup for type 6. Fail runs the failure
    /// handlers except for type 6 and shows a failure popup. Every path ends with the flag cleared
    /// and the cover hidden.
    /// </summary>
    public void OnAdsFinished(eAdsFinish eads)
	{
        B_ADS_PLAY = true;

        // The analytics event fires for every outcome, including failures where no ad was shown.
        AnalyticsMgr.EventShowAds(strZoneName); // 광고 표시 로그

        switch (eads)
        {
            case eAdsFinish.Success:
                AddAdsCnt();
                switch (iRewardType)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        shopMgr.ShopAdsComplete(iRewardIndex1, iRewardIndex2);
                        break;
                    case 6:
                        gameUIMgr.ClosePopupFlyRewAds();
                        break;
                    case 7:
                        reinMgr.ReinAdsComplete();
                        break;
                }

                // The coroutine runs on this component, so disabling or destroying it stops the
                // post in progress.
                StartCoroutine(SvPostAdsShow(iAdsType, strZoneName, iGetRewType, strGetRewCnt));

                break;
            case eAdsFinish.Skip:
                switch (iRewardType)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        shopMgr.ShopBuyFail(iRewardIndex1, iRewardIndex2);
                        break;
                    case 6:
                        gameUIMgr.ClosePopupFlyRew();
                        break;
                    case 7:
                        reinMgr.ReinAdsFail();
                        break;
                }

                // -2 marks a skipped ad and -1 a failed one in the server log.
                StartCoroutine(SvPostAdsShow(iAdsType, strZoneName, -2, null));
                break;
            case eAdsFinish.Fail:
                switch (iRewardType)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        shopMgr.ShopBuyFail(iRewardIndex1, iRewardIndex2);
                        break;
                    case 7:
                        reinMgr.ReinAdsFail();
                        break;
                }

                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_failads"), -1, LocalizationText.GetText("all_ok"), null);
                StartCoroutine(SvPostAdsShow(iAdsType, strZoneName, -1, null));
                break;
        }

        B_ADS_PLAY = false;

        if (goCoverAds != null)
            goCoverAds.SetActive(false);
    }

    /// <summary>
    /// False without a network connection or for any provider type other than the two handled here;
    /// otherwise the provider decides.
    /// </summary>
    public static bool GetAdsAvailable(int adstype, int izonetype)
	{
        if (Application.internetReachability.Equals(NetworkReachability.NotReachable))
            return false;

        switch (adstype)
		{
			case AD_AdMob:
				return AdMobMgr.GetAdsAvailable(izonetype);
			case AD_UnityAds:
				return UnityAdsMgr.GetAdsAvailable(izonetype);
		}
		return false;
	}

    /// <summary>
    /// The token refresh must finish first: iRefreshUserToken stays -1 while it is pending, 0 means
    /// success, and any other value or an empty access token ends the post without sending.
    /// </summary>
    IEnumerator SvPostAdsShow(int adstype, string zonename, int igetrewtype, string strgetrewcnt)
    {
        Debug.Log("SvPostAdsShow Begin");

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.Log("Internet Not Rechable");
            yield break;
        }

        DataMgr.Instance.RefreshUserToken();
        // Polls every 0.1 seconds with no timeout, so a refresh that never leaves -1 keeps the
        // coroutine waiting.
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        for (int i = 0; i <= I_RETRY; ++i)
        {
            string accesstoken = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(accesstoken))
            {
                // 오류
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                yield break;
            }

            // A new request is built on each attempt because the previous one has already been
            // disposed.
            UnityWebRequest request = new UnityWebRequest("https://game.example/api/v1/data2/log/adsshow", "POST");
            string jdata = JsonUtility.ToJson(new SelroLin.jLogAdsBody(adstype, zonename, igetrewtype, strgetrewcnt));
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jdata));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", accesstoken);
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.Send();

            // A response with an empty body is treated the same as a transport error and retried.
            if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");

                request.Dispose();

                // 오류 발생시 3회 더 시도
                if (i < I_RETRY) { continue; }

                // 3회 재시도후 오류 : 종료
                yield break;
            }

            string strresult = request.downloadHandler.text.Trim();
            request.Dispose();

            SelroLin.ReqError error = null;
            // Parse exceptions are ignored here, so a body that is not in the error shape falls
            // through to the success check below.
            try { error = JsonUtility.FromJson<SelroLin.ReqError>(strresult); }
            catch { }

            if (error != null && error.errors != null && error.errors.code != 0)
            {
                switch (error.errors.code)
                {
                    // Code 4 signs the user out and opens a popup whose button calls GameFinish;
                    // it is never retried. Any other nonzero code is retried.
                    case 4:
                        SignOut();
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                        yield break;
                }

                // 오류 발생시 3회 더 시도
                if (i < I_RETRY) { continue; }

                // 3회 재시도후 오류 : 종료
                Debug.Log(strresult);
                yield break;
            }

            SelroLin.ErrorCodeMsg data = null;
            try
            {
                data = JsonUtility.FromJson<SelroLin.ErrorCodeMsg>(strresult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);

                // 오류 발생시 3회 더 시도
                if (i < I_RETRY) { continue; }

                // 3회 재시도후 오류 : 종료
                Debug.Log(strresult);
                yield break;
            }

            // An attempt only counts as successful when the body parses and its code is 0.
            if (data == null || data.code != 0)
            {
                // 오류 발생시 3회 더 시도
                if (i < I_RETRY) { continue; }

                // 3회 재시도후 오류 : 종료
                Debug.Log(strresult);
                yield break;
            }

            break;
        }

        Debug.Log("SvPostAdsShow Finished");
    }

    // 전면광고
    public void ShowInterstitial(int adstype)
	{
        B_ADS_PLAY = true;
    }

    // 보상 표시 딜레이 (코루틴 정상 종료 후)
    public void InvokeInterstitialFinish() { Invoke("OnInterstitialFinished", 0.3f); }

    public void OnInterstitialFinished()
	{
        B_ADS_PLAY = false;

        if (goCoverAds != null)
            goCoverAds.SetActive(false);
    }

    public static bool GetInterstitialAvailable(int adstype)
	{
		return false;
	}

	protected void InitAdmob()
	{
		AdMobMgr.Instance.InitAdsMgr(this);
	}

	protected void InitUnityAds()
	{
		UnityAdsMgr.Instance.InitAdsMgr(this);
    }

    protected void InitAppLovin()
    {
    }

    protected void InitVungle()
    {
    }

    /// <summary>
    /// Signs out of the default Firebase auth instance when one exists, then resets stored
    /// preferences through Global.ResetPrefs.
    /// </summary>
    private void SignOut()
    {
        var instance = Firebase.Auth.FirebaseAuth.DefaultInstance;
        if (instance != null) { instance.SignOut(); }
        Global.ResetPrefs();
    }
}
