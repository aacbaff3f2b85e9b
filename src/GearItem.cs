using UnityEngine;

/// <summary>
/// One gear kind in the storage grid: icon, grade background and owned count; its button opens the
/// gear info through StorageMgr. Index -1 is an empty filler cell.
/// </summary>
public class GearItem : MonoBehaviour {

	protected int iIndex = -1;
	protected StorageMgr storageMgr;

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprGearIcon;
	[SerializeField]	protected UISprite sprGearBg;
	[SerializeField]	protected UILabel lblHave;
	[SerializeField]	protected UIButtonIV btnInfo;

	public void SetIndex(int idx)
	{
		iIndex = idx;
	}

	public void SetStorageMgr(StorageMgr mgr)
	{
		storageMgr = mgr;
	}

	public void SetSound(AudioSource ascommon)
	{
		btnInfo.asBtnPressed = ascommon;
	}

	public void SetAtlas(UIAtlas atlas)
	{
		sprGearIcon.atlas = atlas;
	}

	public void SetInfo(string strpath, int istar)
	{
		sprGearIcon.spriteName = strpath;
		sprGearBg.spriteName = Global.arStr_IconBg[istar];
	}

	/// <summary>
	/// Owned count; nothing is shown for 0 (empty filler cells).
	/// </summary>
	public void SetHave(int ihave)
	{
		lblHave.text = (ihave > 0) ? string.Format("x{0:#,0}", ihave) : string.Empty;
	}

	public void BtnInfoPressed()
	{
		if (iIndex < 0)
			return;
		storageMgr.BtnGearInfoPressed(iIndex);
	}
}
