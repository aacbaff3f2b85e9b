using UnityEngine;

/// <summary>
/// One kano slot: a placed character (icon and stars), an open empty slot, or a locked slot. Its
/// button goes to KanoMgr by slot index.
/// </summary>
public class KanoItem : MonoBehaviour {

	/// <summary>
	/// Sent back to KanoMgr on press, so SetIndex must run before the button can be used.
	/// </summary>
	protected int iIndex;
	protected KanoMgr kanoMgr;

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprCharIcon;
	[SerializeField]	protected UISprite sprCharBg;
	[SerializeField]	protected GameObject[] arGoStar;
	[SerializeField]	protected UITable tblStar;
	[SerializeField]	protected GameObject goNoChar;
	[SerializeField]	protected GameObject goLock;
	[SerializeField]	protected UIButtonIV btnSlot;

	public void SetIndex(int idx)
	{
		iIndex = idx;
	}

	public void SetKanoMgr(KanoMgr mgr)
	{
		kanoMgr = mgr;
	}

	public void SetSound(AudioSource ascommon)
	{
		btnSlot.asBtnPressed = ascommon;
	}

	public void SetAtlas(UIAtlas atlas)
	{
		sprCharIcon.atlas = atlas;
	}

	public void SetInfo(int istar, string charicon)
	{
		sprCharIcon.gameObject.SetActive(true);
		sprCharIcon.spriteName = charicon;
		sprCharBg.spriteName = Global.arStr_IconBg[istar];
		tblStar.gameObject.SetActive(true);
		for (int k = 0; k < arGoStar.Length; k++)
		{
			// Shows exactly istar stars. istar also indexes Global.arStr_IconBg, so it must be a
			// valid index there.
			arGoStar[k].SetActive(k < istar);
		}
		// The table is laid out again because the set of active star children has changed.
		tblStar.repositionNow = true;
		goNoChar.SetActive(false);
		goLock.SetActive(false);
	}

	public void SetNoChar()
	{
		sprCharIcon.gameObject.SetActive(false);
		sprCharBg.spriteName = Global.arStr_IconBg[0];
		tblStar.gameObject.SetActive(false);
		goNoChar.SetActive(true);
		goLock.SetActive(false);
	}

	public void SetLockSlot()
	{
		sprCharIcon.gameObject.SetActive(false);
		sprCharBg.spriteName = Global.arStr_IconBg[0];
		tblStar.gameObject.SetActive(false);
		goNoChar.SetActive(false);
		goLock.SetActive(true);
	}

	public void BtnSlotPressed()
	{
		// kanoMgr must already be set through SetKanoMgr.
		kanoMgr.KanoItemPressed(iIndex);
	}
}
