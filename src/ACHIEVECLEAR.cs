/// <summary>
/// Achievement condition types (AchieveMgr.GetCurCond) that CharMgr re-checks.
/// </summary>
public enum ACHIEVECLEAR
{
	HIGHESTCHARLV = 7,
	HIGHESTCHARREIN = 8,
}
