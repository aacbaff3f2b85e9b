/// <summary>
/// Character draw kind of CharMgr.SvPostGachaChar: ONCE is the dia draw (the default), MULTI the S
/// summon ticket (CharMgr.SSummons); the N summon ticket (1) is neither.
/// </summary>
public enum E_GACHA_TYPE
{
	ONCE = 0,
	MULTI = 2,
}
