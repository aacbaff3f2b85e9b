using SimpleSQL;

public class QuestData
{
	[PrimaryKey]
	public int ID { get; set; }
	[NotNull, Default(0)]
	public long Level { get; set; }
	[NotNull]
	public bool AutoReward { get; set; }
	/// <summary>
	/// Characters sent on the quest; -1 is an empty place.
	/// </summary>
	[NotNull, Default(-1)]
	public int Char1 { get; set; }
	[NotNull, Default(-1)]
	public int Char2 { get; set; }
	[NotNull, Default(-1)]
	public int Char3 { get; set; }
}
