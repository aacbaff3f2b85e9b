/// <summary>
/// Tutorial step passed to AdvConnectMgr.OnTutoCheck.
/// </summary>
public enum E_TUTORIAL
{
	PROMOTION = 3,
}
