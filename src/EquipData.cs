using SimpleSQL;

public class EquipData
{
	[PrimaryKey]
	public int ID { get; set; }
	/// <summary>
	/// Equipment pieces owned, by grade row (T, D, H) and slot (weapon, armor, necklace, ring, ear).
	/// </summary>
	[NotNull, Default(0)]
	public int TWeapon { get; set; }
	[NotNull, Default(0)]
	public int TArmor { get; set; }
	[NotNull, Default(0)]
	public int TNecklace { get; set; }
	[NotNull, Default(0)]
	public int TRing { get; set; }
	[NotNull, Default(0)]
	public int TEar { get; set; }
	[NotNull, Default(0)]
	public int DWeapon { get; set; }
	[NotNull, Default(0)]
	public int DArmor { get; set; }
	[NotNull, Default(0)]
	public int DNecklace { get; set; }
	[NotNull, Default(0)]
	public int DRing { get; set; }
	[NotNull, Default(0)]
	public int DEar { get; set; }
	[NotNull, Default(0)]
	public int HWeapon { get; set; }
	[NotNull, Default(0)]
	public int HArmor { get; set; }
	[NotNull, Default(0)]
	public int HNecklace { get; set; }
	[NotNull, Default(0)]
	public int HRing { get; set; }
	[NotNull, Default(0)]
	public int HEar { get; set; }
	/// <summary>
	/// Equipment boxes owned, by box type (Global.arStrEBoxName order).
	/// </summary>
	[NotNull, Default(0)]
	public int ABox { get; set; }
	[NotNull, Default(0)]
	public int TBox { get; set; }
	[NotNull, Default(0)]
	public int DBox { get; set; }
	[NotNull, Default(0)]
	public int HBox { get; set; }
	[NotNull, Default(0)]
	public int WeaponBox { get; set; }
	[NotNull, Default(0)]
	public int ArmorBox { get; set; }
	[NotNull, Default(0)]
	public int NecklaceBox { get; set; }
	[NotNull, Default(0)]
	public int RingBox { get; set; }
	[NotNull, Default(0)]
	public int EarBox { get; set; }
	/// <summary>
	/// Boxes gained in total, a BigInteger kept as decimal text.
	/// </summary>
	[Default("0")]
	public string AccumEBox { get; set; }
}
