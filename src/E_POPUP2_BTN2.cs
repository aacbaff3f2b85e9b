/// <summary>
/// Icon of a two-button popup: 1 is the dia icon of the "not enough dia" popup.
/// </summary>
public enum E_POPUP2_BTN2
{
	GOTO_SHOPDIA = 1,
}
