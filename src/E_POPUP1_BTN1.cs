/// <summary>
/// Icon of a one-button popup: 14 is the summon ticket (15, the S summon ticket, has no name).
/// </summary>
public enum E_POPUP1_BTN1
{
	NEGO_GUIDE = 14,
}
