/// <summary>
/// Server error code: the token belongs to another user or login (handled as code 4 everywhere).
/// </summary>
public enum UserErrorCode
{
	NOUSERID = 4,
}
