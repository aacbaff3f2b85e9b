/// <summary>
/// LeftTimeData.TYPE of the timers made for a new player (ConnectDBMgr.NewLTDataList). TYPE 0 is
/// read as the character shop timer, 3 NUM 1 as the dungeon ticket timer and 6 (six rows) as the
/// boosts.
/// </summary>
public enum E_LTDType
{
	GOLD = 0,
	REINPOINT = 1,
	NSUMMONS = 2,
	SPECIALBOOTY = 3,
	BOOTY = 4,
	OPERATOR = 6,
}
