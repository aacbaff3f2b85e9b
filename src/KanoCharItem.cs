using UnityEngine;
using SelroLin;

/// <summary>
/// Reuse-grid cell of the kano character list (rKanoCharData): icon, stars, rebirth step, a mark on
/// characters already placed and on the selected one; its button picks the row through KanoMgr.
/// </summary>
public class KanoCharItem : UIReuseScrollViewCell {

	protected int iIndex = -1;
	protected KanoMgr kanoMgr;

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprCharIcon;
	[SerializeField]	protected UISprite sprCharBg;
	[SerializeField]	protected UILabel lblReinStep;
	[SerializeField]	protected GameObject[] arGoStar;
	[SerializeField]	protected UITable tblStar;
	[SerializeField]	protected GameObject goKano;
	[SerializeField]	protected GameObject goSelected;
	[SerializeField]	protected UIButtonIV btnSelect;

	public void SetKanoMgr(KanoMgr mgr)
	{
		kanoMgr = mgr;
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
		rKanoCharData data = item as rKanoCharData;
		if (data == null)
			return;

		iIndex = data.Index;
		sprCharIcon.spriteName = data.Path;
		sprCharBg.spriteName = Global.arStr_IconBg[data.CurStar];
		for (int k = 0; k < arGoStar.Length; k++)
		{
			arGoStar[k].SetActive(k < data.CurStar);
		}
		tblStar.repositionNow = true;
		lblReinStep.text = string.Format("+{0:#,0}", data.ReinStep);
		goKano.SetActive(data.bKano);
		goSelected.SetActive(data.bSelected);
	}

	public void BtnSelectPressed()
	{
		kanoMgr.CharSelected(iIndex);
	}
}
