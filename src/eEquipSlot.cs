/// <summary>
/// Equipment slots of sEquipData.EquipHave, in the order weapon, armor, necklace, ring, ear; ES_MAX
/// is the count.
/// </summary>
public enum eEquipSlot
{
	ES_WEAPON = 0,
	ES_ARMOR = 1,
	ES_NECKLACE = 2,
	ES_RING = 3,
	ES_EAR = 4,
	ES_MAX = 5,
}
