/// <summary>
/// Icon of a popup: -1 none, 1 dia.
/// </summary>
public enum ePopupType
{
	BASIC = -1,
	BUY_DIA = 1,
}
