/// <summary>
/// Server reply codes (errors.code).
/// </summary>
public enum ECODE
{
	SUCC = 0,
	MULTICON = 4,
	NODIA = 7,
	INVALIDDATA = 9,
	DETAILDATA = 10,
}
