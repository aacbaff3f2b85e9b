/// <summary>
/// LeftTimeData.TYPE of the PvP ticket timer (NUM 1; made on first use, apart from the E_LTDType
/// rows).
/// </summary>
public enum eLEFTTIME_SORTATION
{
	PVP_JOIN = 7,
}
