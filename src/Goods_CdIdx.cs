/// <summary>
/// Goods checks: a reply whose _GameDia text is not longer than GameDia carries no goods.
/// </summary>
public enum Goods_CdIdx
{
	GameDia = 0,
}
