using UnityEngine;

/// <summary>
/// Helper-character row of a quest. QuestMgr only closes its menu when another one opens.
/// </summary>
public class QuestCharItem : MonoBehaviour {

	/*	UI Contents	*/
	[SerializeField]	protected GameObject goMenu;

	public void CloseMenu()
	{
		goMenu.SetActive(false);
	}
}
