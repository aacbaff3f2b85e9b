/// <summary>
/// Rebirth steps of a character; MAX is above any ReinStep and fits the six-digit sort key.
/// </summary>
public enum CHARREIN
{
	MAX = 999999,
}
