/// <summary>
/// Equipment grade rows of sEquipData.EquipHave: T, D and H pieces.
/// </summary>
public enum eItemType
{
	IT_WEAPON = 0,
	IT_ARMOR = 1,
	IT_ACCESSARY = 2,
}
