using SimpleSQL;

/// <summary>
/// One row per character keyed by ID. Each Default attribute gives the column's value for a new
/// row.
/// </summary>
public class CharData
{
	[PrimaryKey]
	public int ID { get; set; }
	[NotNull, Default(0)]
	public long Level { get; set; }
	[NotNull, Default(0)]
	public long ReinStep { get; set; }
	/// <summary>
	/// Stars start at 1, not 0.
	/// </summary>
	[NotNull, Default(1)]
	public int CurStar { get; set; }
	[NotNull, Default(0)]
	public int CharCount { get; set; }
	/// <summary>
	/// 0 waiting, 1 in the party, 2 elsewhere.
	/// </summary>
	[NotNull, Default(0)]
	public int CharState { get; set; }
	[NotNull, Default(0)]
	public int PasvLevel { get; set; }
	/// <summary>
	/// ActvLevel, KanoLevel and AbilLevel5 start at 1, while PasvLevel and AbilLevel1 to AbilLevel4
	/// start at 0.
	/// </summary>
	[NotNull, Default(1)]
	public int ActvLevel { get; set; }
	[NotNull, Default(1)]
	public int KanoLevel { get; set; }
	[NotNull, Default(0)]
	public int AbilLevel1 { get; set; }
	[NotNull, Default(0)]
	public int AbilLevel2 { get; set; }
	[NotNull, Default(0)]
	public int AbilLevel3 { get; set; }
	[NotNull, Default(0)]
	public int AbilLevel4 { get; set; }
	[NotNull, Default(1)]
	public int AbilLevel5 { get; set; }
	/// <summary>
	/// Gear ID worn in each slot; -1 is an empty slot.
	/// </summary>
	[NotNull, Default(-1)]
	public int EquipLevel1 { get; set; }
	[NotNull, Default(-1)]
	public int EquipLevel2 { get; set; }
	[NotNull, Default(-1)]
	public int EquipLevel3 { get; set; }
	[NotNull, Default(-1)]
	public int EquipLevel4 { get; set; }
	[NotNull, Default(-1)]
	public int EquipLevel5 { get; set; }
	[NotNull, Default(0)]
	public bool KanoPlay { get; set; }
	[NotNull, Default(0)]
	public bool SayoPlay { get; set; }
	[NotNull, Default(0)]
	public bool SummonGet { get; set; }
}
