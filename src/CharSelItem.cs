using UnityEngine;
using SelroLin;

/// <summary>
/// Reuse-grid cell of the mail character-select popup (rItemSelData): icon, grade background and a
/// selected mark; its button selects the row through MailMgr.
/// </summary>
public class CharSelItem : UIReuseScrollViewCell {

	protected int iIndex = -1;
	protected MailMgr mailMgr;

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprCharIcon;
	[SerializeField]	protected UISprite sprCharBg;
	[SerializeField]	protected GameObject goSelected;
	[SerializeField]	protected UIButtonIV btnSelect;

	public void SetMailMgr(MailMgr mgr)
	{
		mailMgr = mgr;
	}

	public void SetSound(AudioSource ascommon)
	{
		btnSelect.asBtnPressed = ascommon;
	}

	public void SetAtlas(UIAtlas atlas)
	{
		sprCharIcon.atlas = atlas;
	}

	public override void UpdateData(IReuseCellData item)
	{
		base.UpdateData(item);
		rItemSelData data = item as rItemSelData;
		if (data == null)
			return;

		iIndex = data.Index;
		sprCharIcon.spriteName = data.Path;
		sprCharBg.spriteName = Global.arStr_IconBg[data.ItemGrade];
		goSelected.SetActive(data.bSelected);
	}

	public void BtnSelectPressed()
	{
		mailMgr.CharSelected(iIndex);
	}
}
