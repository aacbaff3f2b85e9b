using UnityEngine;
using SelroLin;

/// <summary>
/// Reuse-grid cell for one gear compose entry (rComposeData): icon, grade background and material
/// count; its button composes through StorageMgr, and is off while materials are short.
/// </summary>
public class ComposeItem : UIReuseScrollViewCell {

	protected int iComposeIndex = -1;
	protected StorageMgr storageMgr;

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprGearIcon;
	[SerializeField]	protected UISprite sprGearBg;
	[SerializeField]	protected UILabel lblCount;
	[SerializeField]	protected UIButtonIV btnCompose;

	public void SetStorageMgr(StorageMgr mgr)
	{
		storageMgr = mgr;
	}

	public void SetSound(AudioSource ascompose)
	{
		btnCompose.asBtnPressed = ascompose;
	}

	public void SetAtlas(UIAtlas atlas)
	{
		sprGearIcon.atlas = atlas;
	}

	public override void UpdateData(IReuseCellData item)
	{
		base.UpdateData(item);
		rComposeData data = item as rComposeData;
		if (data == null)
			return;

		iComposeIndex = data.ComposeIndex;
		sprGearIcon.spriteName = data.Path;
		sprGearBg.spriteName = Global.arStr_IconBg[data.BaseStar];
		// Materials held against materials needed, e.g. 2 / 3.
		lblCount.text = string.Format("{0:#,0} / {1:#,0}", data.iHave, data.iCompose);
		btnCompose.IsEnabled = (data.iHave >= data.iCompose);
	}

	public void BtnComposePressed()
	{
		storageMgr.BtnComposePressed(iComposeIndex);
	}
}
