/// <summary>
/// Icon of a popup: 1 is the dia icon of the "not enough dia" popup.
/// </summary>
public enum PopupText
{
	DIA = 1,
}
