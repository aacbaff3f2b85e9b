using SimpleSQL;
using System;

public class DgClearData
{
	[PrimaryKey]
	public int ID { get; set; }
	/// <summary>
	/// Dungeon type (E_DUNGEONTYPE), one row each.
	/// </summary>
	[NotNull, Default(0)]
	public int Type { get; set; }
	/// <summary>
	/// Highest difficulty cleared.
	/// </summary>
	[NotNull, Default(0)]
	public int DgDiff { get; set; }
	/// <summary>
	/// Time of the last clear; DateTime.MinValue when never cleared.
	/// </summary>
	public DateTime UpdatedAt { get; set; }
}
