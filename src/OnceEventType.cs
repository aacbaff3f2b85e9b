/// <summary>
/// Achievement condition types (AchieveMgr.GetCurCond); same numbers as ACHIEVECLEAR.
/// </summary>
public enum OnceEventType
{
	Stat_HighestCharLv = 7,
	Stat_HighestCharReinforce = 8,
}
