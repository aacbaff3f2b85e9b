using SimpleSQL;

public class GearData
{
	[PrimaryKey]
	public int ID { get; set; }
	/// <summary>
	/// Pieces owned and pieces worn by characters.
	/// </summary>
	[NotNull, Default(0)]
	public int IHave { get; set; }
	[NotNull, Default(0)]
	public int EquipCount { get; set; }
}
