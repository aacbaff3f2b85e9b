using UnityEngine;

/// <summary>
/// One party slot on the dungeon screen: icon, name, type, stars, rebirth step and an HP bar that
/// DungeonMgr updates during the fight.
/// </summary>
public class DgCharItem : MonoBehaviour {

	[SerializeField]	protected UISprite sprCharIcon;
	[SerializeField]	protected UISprite sprCharType;
	[SerializeField]	protected UISprite sprCharBg;
	[SerializeField]	protected UILabel lblName;
	[SerializeField]	protected UILabel lblReinStep;
	[SerializeField]	protected GameObject[] arGoStar;
	[SerializeField]	protected UITable tblStar;
	[SerializeField]	protected UIProgressBar prgHp;
	[SerializeField]	protected UILabel lblHp;
	[SerializeField]	protected GameObject goRetire;

	public void Localization()
	{
		lblHp.text = LocalizationText.GetText("all_hp");
	}

	/// <summary>
	/// Empty slot: hides name, step, type, stars and HP, and uses background 0.
	/// </summary>
	public void SetCharOff()
	{
		lblName.gameObject.SetActive(false);
		lblReinStep.gameObject.SetActive(false);
		sprCharIcon.spriteName = null;
		sprCharType.spriteName = null;
		sprCharType.gameObject.SetActive(false);
		sprCharBg.spriteName = Global.arStr_IconBg[0];
		tblStar.gameObject.SetActive(false);
		prgHp.gameObject.SetActive(false);
		goRetire.SetActive(false);
	}

	public void SetInfo(string charname, int iwtype, int ictype, int iptype, int istar, long ireinstep)
	{
		lblName.gameObject.SetActive(true);
		lblName.text = charname;
		lblReinStep.gameObject.SetActive(true);
		lblReinStep.text = string.Format("+{0:#,0}", ireinstep);
		sprCharType.gameObject.SetActive(true);
		sprCharType.spriteName = Global.arStr_IconPType[iptype];
		tblStar.gameObject.SetActive(true);
		for (int k = 0; k < arGoStar.Length; k++)
		{
			arGoStar[k].SetActive(k < istar);
		}
		tblStar.repositionNow = true;
		sprCharBg.spriteName = Global.arStr_IconBg[istar];
		prgHp.gameObject.SetActive(true);
	}

	public void SetInfo(UIAtlas atlas, string charicon)
	{
		sprCharIcon.atlas = atlas;
		sprCharIcon.spriteName = charicon;
	}

	public void SetInfo(string charicon)
	{
		sprCharIcon.spriteName = charicon;
	}

	/// <summary>
	/// HP ratio 0 to 1; at 0 the slot shows the retired mark.
	/// </summary>
	public void SetHp(float fhp)
	{
		prgHp.value = fhp;
		goRetire.SetActive(fhp <= 0);
	}
}
