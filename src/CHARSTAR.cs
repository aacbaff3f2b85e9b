/// <summary>
/// Stars of a character; MAX is the highest (CurStar stops at 6).
/// </summary>
public enum CHARSTAR
{
	MAX = 6,
}
