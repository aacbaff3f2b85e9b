/// <summary>
/// Server reply codes (errors.code).
/// </summary>
public enum E_RESULT_CODE
{
	ERROR_3RD_PARTY_SIGN_IN = 4,
	ERROR_DATA_REQUEST = 6,
	ERROR_NOT_ENOUGH_DIA = 7,
	ERROR_USER_DATA = 9,
}
