using SimpleSQL;

public class StageData
{
	/// <summary>
	/// The same number as WorldMap.
	/// </summary>
	[PrimaryKey]
	public int ID { get; set; }
	[NotNull, Default(1)]
	public int WorldMap { get; set; }
	/// <summary>
	/// Best stage reached in this world map.
	/// </summary>
	[NotNull, Default(0)]
	public long StageBest { get; set; }
}
