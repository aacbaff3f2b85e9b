using System.Collections;
using UnityEngine;

/// <summary>
/// The start of the game scene. ConnectDBMgr.Awake hands DataMgr its ConnectDBMgr first; this then
/// loads the data before the other managers wake, as GameMgr.Awake already reads
/// DataMgr.constData, and has the time from the network, as the title scene had it before it
/// loaded this scene: ConnectDBMgr.Start counts the time away and checks the attendance by it.
/// </summary>
public class MainMgr : MonoBehaviour
{
	// Set when the game comes back from the main scene; ConnectDBMgr.CalcApplicationTime reads it
	// and clears it.
	public static bool B_MainTime = false;

	protected void Awake()
	{
		DataMgr.Instance.LoadDBData();
		// Waits for the answer here: Start comes before the next step of a coroutine.
		IEnumerator recv = TimeUtils.RecvDateTime();
		while (recv.MoveNext())
		{
			while (!((AsyncOperation)recv.Current).isDone) { }
		}
	}
}
