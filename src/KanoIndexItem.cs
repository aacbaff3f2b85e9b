using UnityEngine;

/// <summary>
/// Copy of one kano slot on the index screen: a placed character's icon, an empty slot or a locked
/// slot. Display only.
/// </summary>
public class KanoIndexItem : MonoBehaviour {

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprCharIcon;
	[SerializeField]	protected GameObject goNoChar;
	[SerializeField]	protected GameObject goLock;

	public void SetAtlas(UIAtlas atlas)
	{
		sprCharIcon.atlas = atlas;
	}

	public void SetInfo(string charicon)
	{
		sprCharIcon.gameObject.SetActive(true);
		sprCharIcon.spriteName = charicon;
		goNoChar.SetActive(false);
		goLock.SetActive(false);
	}

	public void SetNoChar()
	{
		sprCharIcon.gameObject.SetActive(false);
		goNoChar.SetActive(true);
		goLock.SetActive(false);
	}

	public void SetLockSlot()
	{
		sprCharIcon.gameObject.SetActive(false);
		goNoChar.SetActive(false);
		goLock.SetActive(true);
	}
}
