/// <summary>
/// Server reply codes (errors.code).
/// </summary>
public enum Svr_ResponseCode
{
	ZERO = 0,
	DUPLICATED_IP = 4,
	INVALID_REQUEST = 6,
	NODIA = 7,
	INVALID_DATA = 9,
}
