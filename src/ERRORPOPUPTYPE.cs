/// <summary>
/// Icon of a popup: 5 is the promotion point of "msg_noprom".
/// </summary>
public enum ERRORPOPUPTYPE
{
	CHARPROM_FAIL = 5,
}
