using SimpleSQL;

public class DailyQuestData
{
	[PrimaryKey]
	public int ID { get; set; }
	/// <summary>
	/// Stored as NOT NULL, with 0 for a new row.
	/// </summary>
	[NotNull, Default(0)]
	public int IHave { get; set; }
}
