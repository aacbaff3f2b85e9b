/// <summary>
/// AdsMgr.ShowRewardAds reward type; 6 is the fly reward ad.
/// </summary>
public enum TrackingAction
{
	FLY_SCENE = 6,
}
