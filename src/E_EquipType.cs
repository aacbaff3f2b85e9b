/// <summary>
/// Equipment slot of a character (EquipLevel1..5); MAX is the fifth slot, not a count.
/// </summary>
public enum E_EquipType
{
	TEAR = 0,
	DEAR = 1,
	HEAR = 2,
	INORIEAR = 3,
	MAX = 4,
}
