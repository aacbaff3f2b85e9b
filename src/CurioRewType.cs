/// <summary>
/// JsonCurioData.RewType of the fly (curio) rewards: GOLD percent of gold, JADE dia, FAST seconds
/// of x5 speed, EQUIPBOX boxes.
/// </summary>
public enum CurioRewType
{
	GOLD = 0,
	JADE = 1,
	MEDAL = 2,
	SOUL = 3,
	ARTIFACT = 4,
	FAST = 6,
	EQUIPBOX = 9,
}
