using UnityEngine;

/// <summary>
/// The start of the game scene. ConnectDBMgr.Awake hands DataMgr its ConnectDBMgr first; this then
/// loads the data before the other managers wake, as GameMgr.Awake already reads
/// DataMgr.constData.
/// </summary>
public class MainMgr : MonoBehaviour
{
	// Set when the game comes back from the main scene; ConnectDBMgr.CalcApplicationTime reads it
	// and clears it.
	public static bool B_MainTime = false;

	protected void Awake()
	{
		DataMgr.Instance.LoadDBData();
	}
}
