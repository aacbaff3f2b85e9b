/// <summary>
/// Booty timers (LeftTimeData TYPE E_LTDType.BOOTY, NUM 0..MAX-1).
/// </summary>
public enum E_BootyType
{
	MAX = 10,
}
