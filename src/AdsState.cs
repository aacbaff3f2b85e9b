/// <summary>
/// AdsMgr.ShowRewardAds ad type (AdsMgr: 0 AdMob, 1 Unity Ads).
/// </summary>
public enum AdsState
{
	REWARD_FLY = 0,
}
