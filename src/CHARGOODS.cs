/// <summary>
/// Server reply codes of the star-up request: 6 invalid request, 7 not enough material, 9 no such
/// character.
/// </summary>
public enum CHARGOODS
{
	STARNOLACK = 6,
	CHARNOLACK = 7,
	CHARNOEXIST = 9,
}
