/// <summary>
/// sCharData.CType (Global.CTYPE_PHYSIC / CTYPE_MAGIC).
/// </summary>
public enum CHARCTYPE
{
	MOON = 1,
}
