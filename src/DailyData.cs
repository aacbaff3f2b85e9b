using SimpleSQL;

/// <summary>
/// Today's counters for the daily quests; all start at 0 and are zeroed at the daily reset.
/// </summary>
public class DailyData
{
	/// <summary>
	/// ID is the primary key, so each ID holds a single set of counters.
	/// </summary>
	[PrimaryKey]
	public int ID { get; set; }
	[NotNull, Default(0)]
	public int StageCnt { get; set; }
	[NotNull, Default(0)]
	public int ReinCnt { get; set; }
	[NotNull, Default(0)]
	public int DgCnt { get; set; }
	[NotNull, Default(0)]
	public int DgWinCnt { get; set; }
	[NotNull, Default(0)]
	public int PvpCnt { get; set; }
	[NotNull, Default(0)]
	public int PvpWinCnt { get; set; }
	[NotNull, Default(0)]
	public int AdsCnt { get; set; }
	[NotNull, Default(0)]
	public int CharGacha { get; set; }
	[NotNull, Default(0)]
	public int EquipUp { get; set; }
	[NotNull, Default(0)]
	public int Col1 { get; set; }
	[NotNull, Default(0)]
	public int Col2 { get; set; }
	[NotNull, Default(0)]
	public int Col3 { get; set; }
	[NotNull, Default(0)]
	public int Event1 { get; set; }
	[NotNull, Default(0)]
	public int Event2 { get; set; }
	[NotNull, Default(0)]
	public int Event3 { get; set; }
}
