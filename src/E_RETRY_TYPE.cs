/// <summary>
/// CharMgr.SetGachaRetry kinds: -1 none, 1 dia draw, 14 N summon draw, 15 S summon draw.
/// </summary>
public enum E_RETRY_TYPE
{
	USER_CHAR_GACHA_ONCE = 1,
	USER_CHAR_GACHA_NONPROB = 14,
	USER_CHAR_GACHA_MULTI = 15,
}
