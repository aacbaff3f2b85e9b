/// <summary>
/// Effects of one booty (sBootyData.arEfcType).
/// </summary>
public enum Booty_EfcType
{
	MAX = 3,
}
