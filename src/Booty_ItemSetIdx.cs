/// <summary>
/// Items of one booty set (sBootySetData.arHaveItem).
/// </summary>
public enum Booty_ItemSetIdx
{
	MAX = 4,
}
