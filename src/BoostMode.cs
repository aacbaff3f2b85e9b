/// <summary>
/// UseTimeMgr.SetBoostTime boost number; -1 is the x5 speed boost.
/// </summary>
public enum BoostMode
{
	Mode5 = -1,
}
