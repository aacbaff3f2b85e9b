/// <summary>
/// Booty rarities; MAX is the count and also sorts after every rarity.
/// </summary>
public enum RarelityType
{
	BASIC = 0,
	MAX = 6,
}
