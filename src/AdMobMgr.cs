/*
 * Loads and shows rewarded video ads through the Google Mobile Ads SDK across seven slots, each
 * tied to its own reward unit id, and reports the outcome to an AdsMgr. One persistent component,
 * reached through Instance, initializes the SDK in Start and requests all seven slots; callers
 * check GetAdsAvailable and then call ShowRewardVideo. The opening, rewarded and closed events
 * share the static B_REWARD and I_REWARD: opening clears them, rewarded sets them, and closed
 * turns them into a success or failure call on the AdsMgr before reloading any slot that is not
 * ready. InitAdsMgr must be called for results to be forwarded.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

public class AdMobMgr : MonoBehaviour {
	/// <summary>
	/// Cached component returned by Instance; null until the first lookup.
	/// </summary>
	private static AdMobMgr _instance = null;
	/// <summary>
	/// Receiver of finish callbacks, set only through InitAdsMgr; while it is null, closed ads
	/// report nothing.
	/// </summary>
	protected AdsMgr adsMgr;

	/// <summary>
	/// Static, so every component and the static GetAdsAvailable share them; a slot stays null
	/// until one of its init methods first runs.
	/// </summary>
	protected static RewardBasedVideoAd rewardBasedVideo1, rewardBasedVideo2, rewardBasedVideo3, rewardBasedVideo4, rewardBasedVideo5, rewardBasedVideo6, rewardBasedVideo7;
	/// <summary>
	/// Set by whichever registration block runs first, so the handlers are attached once, through
	/// the slot initialized first (slot 1 when Start gets there first).
	/// </summary>
	protected static bool rewardBasedEventHandlersSet;

	/// <summary>
	/// True once the ad being shown has granted its reward; read and cleared by
	/// OnRewardVideoClosed.
	/// </summary>
	protected static bool B_REWARD;
	/// <summary>
	/// Rounded reward amount from OnRewardVideoRewarded; zero from an ad's opening until its reward
	/// arrives.
	/// </summary>
	protected static int I_REWARD;

	public const string AppId = "YOUR_ADMOB_APP_ID";
	public const string AdBannerUnitId = "unused";
	public const string AdInterstitialUnitId = "unused";
	/// <summary>
	/// Slot N loads with AdRewardUnitIdN, for N from 1 to 7.
	/// </summary>
	public const string AdRewardUnitId1 = "YOUR_ADMOB_REWARD_UNIT_ID_1";
	public const string AdRewardUnitId2 = "YOUR_ADMOB_REWARD_UNIT_ID_2";
	public const string AdRewardUnitId3 = "YOUR_ADMOB_REWARD_UNIT_ID_3";
	public const string AdRewardUnitId4 = "YOUR_ADMOB_REWARD_UNIT_ID_4";
	public const string AdRewardUnitId5 = "YOUR_ADMOB_REWARD_UNIT_ID_5";
	public const string AdRewardUnitId6 = "YOUR_ADMOB_REWARD_UNIT_ID_6";
	public const string AdRewardUnitId7 = "YOUR_ADMOB_REWARD_UNIT_ID_7";
	
	/// <summary>
	/// Finds an existing AdMobMgr in the scene or creates one on a new GameObject, then caches it;
	/// static callers such as GetAdsAvailable go through here, so calling them can create the
	/// component.
	/// </summary>
	public static AdMobMgr Instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<AdMobMgr>();
				if (_instance == null) {
					_instance = (new GameObject("AdMobMgr")).AddComponent<AdMobMgr>();
				}
			}
			
			return _instance;
		}
	}

	/// <summary>
	/// Amount of the latest granted reward, at least 1 after a reward, or 0 before any ad or while
	/// the current ad has opened without one.
	/// </summary>
	public static int GetRewardCnt() {
		return I_REWARD;
	}

	
	private void Awake() {
		// Keeps the component, and so its event handlers, alive across scene loads.
		DontDestroyOnLoad(gameObject);
	}
	
	private void Start() {
		// Initialize the Mobile Ads SDK.
		MobileAds.Initialize(AppId);
		
		// The SDK is initialized on the line above before any load is requested here.
		InitRewardVideo();
		
	}
	
	/// <summary>
	/// Must be called before an ad closes for its result to reach the AdsMgr; a later call replaces
	/// the receiver.
	/// </summary>
	public void InitAdsMgr(AdsMgr adsmgr) {
		adsMgr = adsmgr;
	}
	
	/// <summary>
	/// Builds one empty request and reuses it for all seven loads; each block fetches the slot
	/// reference if missing, registers handlers if not yet done, and loads with that slot's own
	/// unit id.
	/// </summary>
	protected void InitRewardVideo() {
		AdRequest request = new AdRequest.Builder().Build();
		// Get singleton reward based video ad reference.
		if (rewardBasedVideo1 == null) {
			rewardBasedVideo1 = RewardBasedVideoAd.Instance;
		}
		// Once this block sets the flag, the same check in the six blocks below is false, so they
		// only fetch and load.
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo1.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo1.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo1.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo1.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo1.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo1.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo1.LoadAd(request, AdRewardUnitId1);
		if (rewardBasedVideo2 == null) {
			rewardBasedVideo2 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo2.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo2.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo2.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo2.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo2.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo2.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo2.LoadAd(request, AdRewardUnitId2);
		if (rewardBasedVideo3 == null) {
			rewardBasedVideo3 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo3.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo3.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo3.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo3.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo3.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo3.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo3.LoadAd(request, AdRewardUnitId3);
		if (rewardBasedVideo4 == null) {
			rewardBasedVideo4 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo4.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo4.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo4.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo4.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo4.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo4.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo4.LoadAd(request, AdRewardUnitId4);
		if (rewardBasedVideo5 == null) {
			rewardBasedVideo5 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo5.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo5.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo5.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo5.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo5.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo5.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo5.LoadAd(request, AdRewardUnitId5);
		if (rewardBasedVideo6 == null) {
			rewardBasedVideo6 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo6.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo6.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo6.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo6.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo6.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo6.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo6.LoadAd(request, AdRewardUnitId6);
		if (rewardBasedVideo7 == null) {
			rewardBasedVideo7 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo7.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo7.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo7.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo7.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo7.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo7.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo7.LoadAd(request, AdRewardUnitId7);
	}

	/// <summary>
	/// Reloads slot 1 alone; GetAdsAvailable and OnRewardVideoClosed call it when that slot has
	/// nothing loaded.
	/// </summary>
	protected void InitRewardVideo1() {
		AdRequest request = new AdRequest.Builder().Build();
		// Get singleton reward based video ad reference.
		if (rewardBasedVideo1 == null) {
			rewardBasedVideo1 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo1.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo1.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo1.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo1.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo1.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo1.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo1.LoadAd(request, AdRewardUnitId1);
	}

	/// <summary>
	/// Same steps as InitRewardVideo1, for slot 2 and its unit id.
	/// </summary>
	protected void InitRewardVideo2() {
		AdRequest request = new AdRequest.Builder().Build();
		// Get singleton reward based video ad reference.
		if (rewardBasedVideo2 == null) {
			rewardBasedVideo2 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo2.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo2.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo2.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo2.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo2.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo2.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo2.LoadAd(request, AdRewardUnitId2);
	}

	/// <summary>
	/// Same steps for slot 3.
	/// </summary>
	protected void InitRewardVideo3() {
		AdRequest request = new AdRequest.Builder().Build();
		// Get singleton reward based video ad reference.
		if (rewardBasedVideo3 == null) {
			rewardBasedVideo3 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo3.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo3.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo3.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo3.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo3.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo3.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo3.LoadAd(request, AdRewardUnitId3);
	}

	/// <summary>
	/// Same steps for slot 4.
	/// </summary>
	protected void InitRewardVideo4() {
		AdRequest request = new AdRequest.Builder().Build();
		// Get singleton reward based video ad reference.
		if (rewardBasedVideo4 == null) {
			rewardBasedVideo4 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo4.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo4.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo4.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo4.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo4.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo4.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo4.LoadAd(request, AdRewardUnitId4);
	}

	/// <summary>
	/// Same steps for slot 5.
	/// </summary>
	protected void InitRewardVideo5() {
		AdRequest request = new AdRequest.Builder().Build();
		// Get singleton reward based video ad reference.
		if (rewardBasedVideo5 == null) {
			rewardBasedVideo5 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo5.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo5.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo5.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo5.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo5.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo5.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo5.LoadAd(request, AdRewardUnitId5);
	}

	/// <summary>
	/// Same steps for slot 6, which also serves itype values outside 1 to 7.
	/// </summary>
	protected void InitRewardVideo6() {
		AdRequest request = new AdRequest.Builder().Build();
		// Get singleton reward based video ad reference.
		if (rewardBasedVideo6 == null) {
			rewardBasedVideo6 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo6.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo6.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo6.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo6.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo6.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo6.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo6.LoadAd(request, AdRewardUnitId6);
	}

	/// <summary>
	/// Same steps for slot 7.
	/// </summary>
	protected void InitRewardVideo7() {
		AdRequest request = new AdRequest.Builder().Build();
		// Get singleton reward based video ad reference.
		if (rewardBasedVideo7 == null) {
			rewardBasedVideo7 = RewardBasedVideoAd.Instance;
		}
		if (!rewardBasedEventHandlersSet) {
			// RewardBasedVideoAd is a singleton, so handlers should only be registered once.
			rewardBasedVideo7.OnAdLoaded += OnRewardVideoLoad;
			rewardBasedVideo7.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			rewardBasedVideo7.OnAdOpening += OnRewardVideoOpening;
			rewardBasedVideo7.OnAdRewarded += OnRewardVideoRewarded;
			rewardBasedVideo7.OnAdClosed += OnRewardVideoClosed;
			rewardBasedVideo7.OnAdLeavingApplication += RewardVideoLeavingApplication;
			rewardBasedEventHandlersSet = true;
		}
		rewardBasedVideo7.LoadAd(request, AdRewardUnitId7);
	}
	
	// Video
	public void ShowRewardVideo(int itype) {
		// When the slot is not ready nothing is shown, but GetAdsAvailable starts a load, so a
		// later call can succeed.
		if (GetAdsAvailable(itype)) {
			switch (itype) {
				case 1:
					rewardBasedVideo1.Show();
				break;
				case 2:
					rewardBasedVideo2.Show();
				break;
				case 3:
					rewardBasedVideo3.Show();
				break;
				case 4:
					rewardBasedVideo4.Show();
				break;
				case 5:
					rewardBasedVideo5.Show();
				break;
				case 6:
					rewardBasedVideo6.Show();
				break;
				case 7:
					rewardBasedVideo7.Show();
				break;
				// Any itype outside 1 to 7, such as 0 or 8, uses slot 6, matching the default case
				// in GetAdsAvailable.
				default:
					rewardBasedVideo6.Show();
				break;
			}
		}
	}
	
	public void OnRewardVideoLoad(object sender, EventArgs e) {
		Debug.Log("Admob OnAdLoaded");
	}

	public void OnRewardVideoFailedToLoad(object sender, AdFailedToLoadEventArgs e) {
		Debug.Log("Admob OnAdFailedToLoad : " + e.Message);
	}

	/// <summary>
	/// Clears the reward state as each ad opens, so a close with no rewarded event in between is
	/// reported as a failure.
	/// </summary>
	void OnRewardVideoOpening(object sender, EventArgs e) {
		B_REWARD = false;
		I_REWARD = 0;
		Debug.Log("Admob OnAdOpening");
	}

	// rewarded normally
	public void OnRewardVideoRewarded(object sender, Reward e) {
		B_REWARD = true;
		// Rounds up fractions above 0.1 and drops smaller ones: 2.5 gives 3.4 and so 3, while 2.05
		// gives 2.95 and so 2.
		I_REWARD = (int)(e.Amount + 0.9);
		// An amount of 0, or one below 0.1 such as 0.05 (0.95 truncates to 0), still counts as
		// one.
		if (I_REWARD < 1) {
			I_REWARD = 1;
		}
		Debug.Log("Admob OnAdRewarded");
	}

	// after ad finish
	public void OnRewardVideoClosed(object sender, System.EventArgs e) {
		Debug.Log("Admob OnAdClosed");
		// Without a receiver the result is dropped and B_REWARD is left set; the next opening
		// clears it anyway.
		if (adsMgr != null) {
			if (B_REWARD) {
				adsMgr.InvokeAdsFinishSucc();
			}
			else {
				adsMgr.InvokeAdsFinishFail();
			}
			// Cleared after reporting so a later close is not counted as another success.
			B_REWARD = false;
		}
		
		// Requests a new ad for every slot that is null or not loaded, so the next GetAdsAvailable
		// check for that slot can pass.
		if (rewardBasedVideo1 == null || !rewardBasedVideo1.IsLoaded()) {
			Instance.InitRewardVideo1();
		}
		if (rewardBasedVideo2 == null || !rewardBasedVideo2.IsLoaded()) {
			Instance.InitRewardVideo2();
		}
		if (rewardBasedVideo3 == null || !rewardBasedVideo3.IsLoaded()) {
			Instance.InitRewardVideo3();
		}
		if (rewardBasedVideo4 == null || !rewardBasedVideo4.IsLoaded()) {
			Instance.InitRewardVideo4();
		}
		if (rewardBasedVideo5 == null || !rewardBasedVideo5.IsLoaded()) {
			Instance.InitRewardVideo5();
		}
		if (rewardBasedVideo6 == null || !rewardBasedVideo6.IsLoaded()) {
			Instance.InitRewardVideo6();
		}
		if (rewardBasedVideo7 == null || !rewardBasedVideo7.IsLoaded()) {
			Instance.InitRewardVideo7();
		}
	}
	
	public void RewardVideoLeavingApplication(object sender, EventArgs e) {
		Debug.Log("Admob OnAdLeavingApplication");
	}
	
	/// <summary>
	/// Returns true only when the slot for itype exists and reports a loaded ad; otherwise it
	/// starts a load for that slot and returns false, so it can be polled until true. Being static,
	/// it reaches the load methods through Instance.
	/// </summary>
	public static bool GetAdsAvailable(int itype) {
		switch (itype) {
			case 1:
				if (rewardBasedVideo1 == null) {
					Debug.Log("VIDEO NULL");
					Instance.InitRewardVideo1();
					return false;
				}
				
				if (!rewardBasedVideo1.IsLoaded()) {
					Debug.Log("VIDEO NOT LOADED");
					Instance.InitRewardVideo1();
					return false;
				}
			break;
			case 2:
				if (rewardBasedVideo2 == null) {
					Debug.Log("VIDEO NULL");
					Instance.InitRewardVideo2();
					return false;
				}
				
				if (!rewardBasedVideo2.IsLoaded()) {
					Debug.Log("VIDEO NOT LOADED");
					Instance.InitRewardVideo2();
					return false;
				}
			break;
			case 3:
				if (rewardBasedVideo3 == null) {
					Debug.Log("VIDEO NULL");
					Instance.InitRewardVideo3();
					return false;
				}
				
				if (!rewardBasedVideo3.IsLoaded()) {
					Debug.Log("VIDEO NOT LOADED");
					Instance.InitRewardVideo3();
					return false;
				}
			break;
			case 4:
				if (rewardBasedVideo4 == null) {
					Debug.Log("VIDEO NULL");
					Instance.InitRewardVideo4();
					return false;
				}
				
				if (!rewardBasedVideo4.IsLoaded()) {
					Debug.Log("VIDEO NOT LOADED");
					Instance.InitRewardVideo4();
					return false;
				}
			break;
			case 5:
				if (rewardBasedVideo5 == null) {
					Debug.Log("VIDEO NULL");
					Instance.InitRewardVideo5();
					return false;
				}
				
				if (!rewardBasedVideo5.IsLoaded()) {
					Debug.Log("VIDEO NOT LOADED");
					Instance.InitRewardVideo5();
					return false;
				}
			break;
			case 6:
				if (rewardBasedVideo6 == null) {
					Debug.Log("VIDEO NULL");
					Instance.InitRewardVideo6();
					return false;
				}
				
				if (!rewardBasedVideo6.IsLoaded()) {
					Debug.Log("VIDEO NOT LOADED");
					Instance.InitRewardVideo6();
					return false;
				}
			break;
			case 7:
				if (rewardBasedVideo7 == null) {
					Debug.Log("VIDEO NULL");
					Instance.InitRewardVideo7();
					return false;
				}
				
				if (!rewardBasedVideo7.IsLoaded()) {
					Debug.Log("VIDEO NOT LOADED");
					Instance.InitRewardVideo7();
					return false;
				}
			break;
			// Unknown itype values check slot 6, the same slot ShowRewardVideo uses for them.
			default:
				if (rewardBasedVideo6 == null) {
					Debug.Log("VIDEO NULL");
					Instance.InitRewardVideo6();
					return false;
				}
				
				if (!rewardBasedVideo6.IsLoaded()) {
					Debug.Log("VIDEO NOT LOADED");
					Instance.InitRewardVideo6();
					return false;
				}
			break;
		}
		
		return true;
	}
}
