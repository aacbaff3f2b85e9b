/*
 * Player progress as a SimpleSQL table: each public property is a column, and the Default
 * attributes give the values a new row starts with. Counts that may grow large are long or decimal
 * text, while small counters and slot numbers stay int.
 */
using SimpleSQL;
using System;

/// <summary>
/// The player's single row (ID 1); its runtime form is SelroLin.sPlayData.
/// </summary>
public class PlayData
{
	[PrimaryKey]
	public int ID { get; set; }
	/// <summary>
	/// Current, best and rebirth-best stage.
	/// </summary>
	[NotNull, Default(1)]
	public long Stage { get; set; }
	/// <summary>
	/// Like Stage, these start at 1; all three are long, not int.
	/// </summary>
	[NotNull, Default(1)]
	public long StageBest { get; set; }
	[NotNull, Default(1)]
	public long StageRein { get; set; }
	[NotNull, Default(0)]
	public int OperatorType { get; set; }
	[NotNull, Default(1)]
	public int OperatorLevel { get; set; }
	public string PlayerName { get; set; }
	[NotNull, Default(0)]
	public int PlayerIcon { get; set; }
	/// <summary>
	/// A new player starts with 4 battle slots and 4 booty slots.
	/// </summary>
	[NotNull, Default(4)]
	public int BattleSlot { get; set; }
	[NotNull, Default(4)]
	public int BootySlot { get; set; }
	/// <summary>
	/// Dungeon and PvP tickets.
	/// </summary>
	[NotNull, Default(5)]
	public int DgJoin { get; set; }
	/// <summary>
	/// Like DgJoin, a new player holds 5 of these.
	/// </summary>
	[NotNull, Default(5)]
	public int PvpJoin { get; set; }
	/// <summary>
	/// Summon tickets owned and used.
	/// </summary>
	[NotNull, Default(1)]
	public int NSummons { get; set; }
	/// <summary>
	/// The owned counts are int and the used counts long; a new player holds one N and one S summon
	/// ticket and has used none.
	/// </summary>
	[NotNull, Default(0)]
	public long UseNSummons { get; set; }
	[NotNull, Default(1)]
	public int SSummons { get; set; }
	[NotNull, Default(0)]
	public long UseSSummons { get; set; }
	/// <summary>
	/// Currencies owned and spent: BigIntegers kept as decimal text.
	/// </summary>
	[Default("10")]
	public string GameGold { get; set; }
	/// <summary>
	/// Each Game* column holds the amount owned and each Use* column the total spent; a new player
	/// has 10 gold and 500 dia, nothing spent. Without NotNull, these columns also accept NULL.
	/// </summary>
	[Default("0")]
	public string UseGold { get; set; }
	[Default("500")]
	public string GameDia { get; set; }
	[Default("0")]
	public string UseDia { get; set; }
	[Default("0")]
	public string GameReinPoint { get; set; }
	[Default("0")]
	public string UseReinPoint { get; set; }
	[Default("0")]
	public string GamePromPoint { get; set; }
	[Default("0")]
	public string UsePromPoint { get; set; }
	[Default("0")]
	public string GameArtfPoint { get; set; }
	[Default("0")]
	public string UseArtfPoint { get; set; }
	[NotNull, Default(0)]
	public int ReinCount { get; set; }
	/// <summary>
	/// Kept as text with the default "0", like the currencies.
	/// </summary>
	[Default("0")]
	public string StageCount { get; set; }
	[Default("0")]
	public string AdsCount { get; set; }
	[NotNull, Default(0)]
	public int DgCount { get; set; }
	[NotNull, Default(0)]
	public int DgWinCount { get; set; }
	[NotNull, Default(0)]
	public int PvpCount { get; set; }
	[NotNull, Default(0)]
	public int PvpWinCount { get; set; }
	[NotNull, Default(0)]
	public int PvpLoseCount { get; set; }
	/// <summary>
	/// The current and highest world map both start at 1.
	/// </summary>
	[NotNull, Default(1)]
	public int CurWorldmap { get; set; }
	[NotNull, Default(1)]
	public int MaxWorldmap { get; set; }
	[NotNull, Default(1)]
	public long HighestCharLv { get; set; }
	[NotNull, Default(1)]
	public long HighestCharRein { get; set; }
	[NotNull, Default(1)]
	public int HighestCharStar { get; set; }
	[NotNull, Default(0)]
	public int HighestEquipLv { get; set; }
	[NotNull, Default(0)]
	public int HighestEBoxCnt { get; set; }
	/// <summary>
	/// Seconds played, as decimal text.
	/// </summary>
	[Default("0")]
	public string PlayTime { get; set; }
	[NotNull, Default(0)]
	public int EpisodeTime { get; set; }
	/// <summary>
	/// Last connection, and the last one with network-confirmed time; DateTime.MinValue when none.
	/// </summary>
	public DateTime LatestConnect { get; set; }
	public DateTime LatestConnectN { get; set; }
	[NotNull, Default(0)]
	public int ConnectCount { get; set; }
	/// <summary>
	/// AttendGrade and AttendGet start at 1, and the attendance counts start at 0.
	/// </summary>
	[NotNull, Default(1)]
	public int AttendGrade { get; set; }
	[NotNull, Default(0)]
	public int AttendCount { get; set; }
	[NotNull, Default(0)]
	public int AttendContCount { get; set; }
	[NotNull, Default(1)]
	public int AttendGet { get; set; }
}
