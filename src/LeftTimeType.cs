/// <summary>
/// LeftTimeData.TYPE read by BootyMgr: the booty shop refresh timer is the single row of TYPE 1
/// (E_LTDType.REINPOINT).
/// </summary>
public enum LeftTimeType
{
	NEW_BUY = 1,
}
