/// <summary>
/// Character shop offers (CharBuyData rows 0..MAX-1).
/// </summary>
public enum E_ItembuyType
{
	MAX = 2,
}
