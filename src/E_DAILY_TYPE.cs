/// <summary>
/// Daily quest condition types (DailyQuestMgr.GetCurCond: 12 rebirths, 13 dungeons, 14 ads, 15
/// character draws, 16 equipment upgrades).
/// </summary>
public enum E_DAILY_TYPE
{
	CHAR_GACHA = 15,
}
