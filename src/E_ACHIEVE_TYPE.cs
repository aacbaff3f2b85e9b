/// <summary>
/// Achievement condition types (AchieveMgr.GetCurCond); same numbers as ACHIEVECLEAR.
/// </summary>
public enum E_ACHIEVE_TYPE
{
	HIGHEST_LEVEL = 7,
	HIGHEST_REIN = 8,
}
