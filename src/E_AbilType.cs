/// <summary>
/// Ability slot of a character (AbilLevel1..5); MAX is the fifth slot, not a count.
/// </summary>
public enum E_AbilType
{
	A_ATK = 0,
	A_DEF = 1,
	A_MAXHP = 2,
	A_SPEED = 3,
	MAX = 4,
}
