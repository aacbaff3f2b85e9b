/*
 * Singleton component with the same surface as AdMobMgr for Unity Ads: it keeps an AdsMgr and a
 * game id, but both availability checks return false and the show methods do nothing.
 */
using UnityEngine;

public class UnityAdsMgr : MonoBehaviour {
	private static UnityAdsMgr _instance;
	protected AdsMgr cmpAdsMgr;
	
	public const string UnityAds_ID = "YOUR_UNITY_ADS_GAME_ID";
    /// <summary>
    /// Every reward slot maps to the same placement id.
    /// </summary>
    public const string PID_Reward1 = "rewardedVideo";
    public const string PID_Reward2 = "rewardedVideo";
    public const string PID_Reward3 = "rewardedVideo";
    public const string PID_Reward4 = "rewardedVideo";
    public const string PID_Reward5 = "rewardedVideo";
    public const string PID_Reward6 = "rewardedVideo";
    public const string PID_Reward7 = "rewardedVideo";
    public const string PID_Interstitial = "video";

    public static UnityAdsMgr Instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType(typeof(UnityAdsMgr)) as UnityAdsMgr;
				if (_instance == null) {
					GameObject container = new GameObject("UnityAdsManager");
					_instance = container.AddComponent<UnityAdsMgr>();
				}
			}
			
			return _instance;
		}
	}
	
	void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	public void InitAdsMgr(AdsMgr adsmgr) { 
		cmpAdsMgr = adsmgr;
	}
	
	public void ShowAds(int itype) {
	}
	
	/// <summary>
	/// False for every itype, so callers that check before ShowAds never reach it.
	/// </summary>
	public static bool GetAdsAvailable(int itype) {
        return false;
	}

    public void ShowInterstitial()
    {
    }

    public static bool GetInterstitialAvailable()
    {
        return false;
    }
}
