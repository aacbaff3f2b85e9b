using SimpleSQL;

public class KanoData
{
	[PrimaryKey]
	public int ID { get; set; }
	/// <summary>
	/// Character index in each kano slot: -1 is an open, empty slot and -2 a locked one. A new
	/// player has slots 0 to 2 open.
	/// </summary>
	[NotNull, Default(-1)]
	public int Slot0 { get; set; }
	[NotNull, Default(-1)]
	public int Slot1 { get; set; }
	[NotNull, Default(-1)]
	public int Slot2 { get; set; }
	[NotNull, Default(-2)]
	public int Slot3 { get; set; }
	[NotNull, Default(-2)]
	public int Slot4 { get; set; }
	[NotNull, Default(-2)]
	public int Slot5 { get; set; }
	[NotNull, Default(-2)]
	public int Slot6 { get; set; }
	[NotNull, Default(-2)]
	public int Slot7 { get; set; }
	[NotNull, Default(-2)]
	public int Slot8 { get; set; }
	[NotNull, Default(-2)]
	public int Slot9 { get; set; }
}
