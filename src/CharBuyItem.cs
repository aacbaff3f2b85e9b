using UnityEngine;

/// <summary>
/// One character offered in the character shop: portrait, name, voice actor, type, stars, base
/// stats, owned mark and diamond price. Its buttons buy or show the character through CharMgr by
/// shop slot.
/// </summary>
public class CharBuyItem : MonoBehaviour {

	protected int iIndex;
	protected CharMgr charMgr;

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprCharIcon;
	[SerializeField]	protected UISprite sprCharBg;
	[SerializeField]	protected UISprite sprCharType;
	[SerializeField]	protected UILabel lblName;
	[SerializeField]	protected UILabel lblCV;
	[SerializeField]	protected UILabel lblType;
	[SerializeField]	protected GameObject[] arGoStar;
	[SerializeField]	protected UITable tblStar;
	[SerializeField]	protected UILabel lblAtk;
	[SerializeField]	protected UILabel lblDef;
	[SerializeField]	protected UILabel lblHp;
	[SerializeField]	protected GameObject goHave;
	[SerializeField]	protected UILabel lblHaveCnt;
	[SerializeField]	protected UILabel lblPrice;
	[SerializeField]	protected UISprite sprPriceIcon;
	[SerializeField]	protected UITable tblPrice;
	[SerializeField]	protected UIButtonIV btnBuy;
	[SerializeField]	protected UIButtonIV btnInfo;
	[SerializeField]	protected UILabel lblBuyBtn;
	[SerializeField]	protected GameObject goBuyComp;
	[SerializeField]	protected UILabel lblBuyComp;

	public void SetIndex(int idx)
	{
		iIndex = idx;
	}

	public void SetCharMgr(CharMgr mgr)
	{
		charMgr = mgr;
	}

	public void Localization()
	{
		lblBuyBtn.text = LocalizationText.GetText("all_buy");
		lblBuyComp.text = LocalizationText.GetText("all_buycomp");
	}

	/// <summary>
	/// Set Sound
	/// </summary>
	/// <param name="asbuy">Buy Sound</param>
	/// <param name="ascommon">Button Sound</param>
	public void SetSound(AudioSource asbuy, AudioSource ascommon)
	{
		btnBuy.asBtnPressed = asbuy;
		btnInfo.asBtnPressed = ascommon;
	}

	public void SetInfo(string charname, string strcv, string charicon, int iwtype, int ictype, int iptype, int istar)
	{
		lblName.text = charname;
		lblCV.text = strcv;
		sprCharIcon.spriteName = charicon;
		sprCharType.spriteName = Global.arStr_IconPType[iptype];
		lblType.text = LocalizationText.GetText(Global.arStr_CPWType[ictype][iptype][iwtype]);
		for (int k = 0; k < arGoStar.Length; k++)
		{
			arGoStar[k].SetActive(k < istar);
		}
		tblStar.repositionNow = true;
		sprCharBg.spriteName = Global.arStr_IconBg[istar];
	}

	public void SetStat(string stratk, string strdef, string strhp)
	{
		lblAtk.text = stratk;
		lblDef.text = strdef;
		lblHp.text = strhp;
	}

	/// <summary>
	/// Owned mark with the number of copies held.
	/// </summary>
	public void SetHave(bool bhave, int icount)
	{
		goHave.SetActive(bhave);
		lblHaveCnt.text = string.Format("x{0:#,0}", icount);
	}

	/// <summary>
	/// Price and its currency (1: diamonds). A priced slot can be bought again.
	/// </summary>
	public void SetPrice(string strprice, int ipricetype)
	{
		lblPrice.text = strprice;
		sprPriceIcon.gameObject.SetActive(ipricetype == 1);
		tblPrice.repositionNow = true;
		SetBuyable(true);
	}

	/// <summary>
	/// false once bought: the buy button gives way to the bought mark.
	/// </summary>
	public void SetBuyable(bool bable)
	{
		btnBuy.gameObject.SetActive(bable);
		goBuyComp.SetActive(!bable);
	}

	public void BtnBuyPressed()
	{
		charMgr.BuyNewChar(iIndex);
	}

	public void BtnInfoPressed()
	{
		charMgr.BuyNewCharInfo(iIndex);
	}
}
