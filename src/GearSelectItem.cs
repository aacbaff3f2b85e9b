using UnityEngine;

/// <summary>
/// One gear kind in the gear-select popup: icon, grade background and a mark on the piece the
/// character wears now; its button equips it through StorageMgr.
/// </summary>
public class GearSelectItem : MonoBehaviour {

	protected int iIndex = -1;
	protected StorageMgr storageMgr;

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprGearIcon;
	[SerializeField]	protected UISprite sprGearBg;
	[SerializeField]	protected GameObject goSetNow;
	[SerializeField]	protected UIButtonIV btnSelect;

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
		btnSelect.asBtnPressed = ascommon;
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

	public void SetSetNow(bool bsetnow)
	{
		goSetNow.SetActive(bsetnow);
	}

	public void BtnSelectPressed()
	{
		storageMgr.BtnGearSelectPressed(iIndex);
	}
}
