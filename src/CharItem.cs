using UnityEngine;

/// <summary>
/// One character row, used in both of CharMgr's lists: the battle list (stats, level-up x1 and a
/// x10/x100 panel) and the owned list (state mark and a menu to put the character in or out of
/// battle). Presses go to CharMgr by character index.
/// </summary>
public class CharItem : MonoBehaviour {

	protected int iIndex = -1;
	protected CharMgr charMgr;
	protected bool bMultiOpen = false;

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprCharIcon;
	[SerializeField]	protected UISprite sprCharBg;
	[SerializeField]	protected UISprite sprCharType;
	[SerializeField]	protected UILabel lblName;
	[SerializeField]	protected UILabel lblType;
	[SerializeField]	protected UILabel lblLevel;
	[SerializeField]	protected UILabel lblReinStep;
	[SerializeField]	protected GameObject[] arGoStar;
	[SerializeField]	protected UITable tblStar;

	[SerializeField]	protected UILabel lblAtk;
	[SerializeField]	protected UILabel lblDef;
	[SerializeField]	protected UILabel lblHp;

	[SerializeField]	protected UIButtonIV btnLvUp;
	[SerializeField]	protected UIButtonIV btnLvUp10;
	[SerializeField]	protected UIButtonIV btnLvUp100;
	[SerializeField]	protected UIButtonIV btnMulti;
	[SerializeField]	protected UIButtonIV btnInfo;
	[SerializeField]	protected UILabel lblPrice;
	[SerializeField]	protected UILabel lblPrice10;
	[SerializeField]	protected UILabel lblPrice100;
	[SerializeField]	protected UILabel lblLvUpBtn;
	[SerializeField]	protected UILabel lblLvUp10Btn;
	[SerializeField]	protected UILabel lblLvUp100Btn;
	[SerializeField]	protected GameObject goMulti;
	[SerializeField]	protected GameObject goMaxLevel;
	[SerializeField]	protected UISpriteAnimation spanimLvUp;

	[SerializeField]	protected GameObject goNew;
	[SerializeField]	protected GameObject goProm;
	[SerializeField]	protected GameObject goStateBattle;
	[SerializeField]	protected GameObject goStateQuest;
	[SerializeField]	protected GameObject goMenu;
	[SerializeField]	protected UIButtonIV btnSetBattle;
	[SerializeField]	protected UIButtonIV btnSetNone;
	[SerializeField]	protected UILabel lblSetBattle;
	[SerializeField]	protected UILabel lblSetNone;


	public void OnDisable()
	{
		if(spanimLvUp != null)
			spanimLvUp.gameObject.SetActive(false);
	}

	public void SetIndex(int idx)
	{
		iIndex = idx;
	}

	public int GetIndex()
	{
		return iIndex;
	}

	public void SetCharMgr(CharMgr mgr)
	{
		charMgr = mgr;
	}

	public void Localization()
	{
		lblLvUpBtn.text = LocalizationText.GetText("all_lvup");
		lblLvUp10Btn.text = string.Format("{0} x10", LocalizationText.GetText("all_lvup"));
		lblLvUp100Btn.text = string.Format("{0} x100", LocalizationText.GetText("all_lvup"));
		lblSetBattle.text = LocalizationText.GetText("all_battle");
		lblSetNone.text = LocalizationText.GetText("all_wait");
	}

	/// <summary>
	/// Set Sound
	/// </summary>
	/// <param name="aslvup">Level up Sound</param>
	/// <param name="ascommon">Button Sound</param>
	public void SetSound(AudioSource aslvup, AudioSource ascommon)
	{
		btnLvUp.asBtnPressed = aslvup;
		btnLvUp10.asBtnPressed = aslvup;
		btnLvUp100.asBtnPressed = aslvup;
		btnMulti.asBtnPressed = ascommon;
		btnInfo.asBtnPressed = ascommon;
		btnSetBattle.asBtnPressed = ascommon;
		btnSetNone.asBtnPressed = ascommon;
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

	public void SetInfo(string charname, int iwtype, int ictype, int iptype, int istar)
	{
		lblName.text = charname;
		lblType.text = LocalizationText.GetText(Global.arStr_CPWType[ictype][iptype][iwtype]);
		sprCharType.spriteName = Global.arStr_IconPType[iptype];
		SetStar(istar);
	}

	public void SetStar(int istar)
	{
		for (int i = 0; i < arGoStar.Length; i++)
		{
			arGoStar[i].SetActive(i < istar);
		}
		tblStar.repositionNow = true;
		sprCharBg.spriteName = Global.arStr_IconBg[istar];
	}

	public void SetStat(long ireinstep, long ilevel)
	{
		lblReinStep.text = string.Format("+{0:#,0}", ireinstep);
		lblLevel.text = string.Format("Lv.{0:#,0}", ilevel);
	}

	public void SetStat(long ireinstep, long ilevel, string stratk, string strdef, string strhp)
	{
		SetStat(ireinstep, ilevel);
		SetAtk(stratk);
		SetDef(strdef);
		SetHp(strhp);
	}

	public void SetAtk(string stratk)
	{
		lblAtk.text = stratk;
	}

	public void SetDef(string strdef)
	{
		lblDef.text = strdef;
	}

	public void SetHp(string strhp)
	{
		lblHp.text = strhp;
	}

	public void SetPrice(string strprice)
	{
		lblPrice.text = strprice;
	}

	public void SetPrice(string strprice, string strprice10, string strprice100)
	{
		lblPrice.text = strprice;
		lblPrice10.text = strprice10;
		lblPrice100.text = strprice100;
	}

	/// <summary>
	/// Level-up buttons without the x10/x100 panel. At the level cap every button is off and the
	/// MAX mark shows.
	/// </summary>
	public void SetBtnLvUp(bool bable, bool bnotmax)
	{
		btnLvUp.IsEnabled = bable && bnotmax;
		btnLvUp10.IsEnabled = false;
		btnLvUp100.IsEnabled = false;
		goMaxLevel.SetActive(!bnotmax);
	}

	public void SetBtnLvUp(bool bable, bool bable10, bool bable100, bool bnotmax)
	{
		btnLvUp.IsEnabled = bable && bnotmax;
		btnLvUp10.IsEnabled = bable10 && bnotmax;
		btnLvUp100.IsEnabled = bable100 && bnotmax;
		goMaxLevel.SetActive(!bnotmax);
	}

	public bool GetMultiOpen()
	{
		return bMultiOpen;
	}

	/// <summary>
	/// 0: waiting, 1: in battle, 2: on a quest.
	/// </summary>
	public void SetCharState(int istate)
	{
		goStateBattle.SetActive(istate == 1);
		goStateQuest.SetActive(istate == 2);
		btnSetBattle.gameObject.SetActive(istate != 1);
		btnSetNone.gameObject.SetActive(istate == 1);
	}

	public void SetNew(bool bnew)
	{
		goNew.SetActive(bnew);
	}

	public void SetProm(bool bprom)
	{
		goProm.SetActive(bprom);
	}

	/// <summary>
	/// Show 레벨업 이펙트.
	/// </summary>
	public void ShowLvUpEfc()
	{
		CancelInvoke("EndLvUpEfc");
		spanimLvUp.gameObject.SetActive(true);
		spanimLvUp.ResetToBeginning();
		spanimLvUp.Play();
		Invoke("EndLvUpEfc", 0.4f);
	}

	public void EndLvUpEfc()
	{
		spanimLvUp.gameObject.SetActive(false);
	}

	public void CloseMenu()
	{
		goMenu.SetActive(false);
		charMgr.CloseItemMenu(iIndex);
	}

	/*	Buttons	*/
	public void BtnInfoPressed()
	{
		charMgr.BtnCharInfoPressed(iIndex);
	}

	public void BtnLvUpPressed()
	{
		charMgr.LvUpGold(iIndex);
	}

	public void BtnLvUp10Pressed()
	{
		charMgr.LvUpGold10(iIndex);
	}

	public void BtnLvUp100Pressed()
	{
		charMgr.LvUpGold100(iIndex);
	}

	/// <summary>
	/// Opens or closes the x10/x100 panel; CharMgr works out the multi prices only for open panels,
	/// so the prices are refreshed right after.
	/// </summary>
	public void BtnMultiPressed()
	{
		bMultiOpen = !bMultiOpen;
		goMulti.SetActive(bMultiOpen);
		charMgr.ReInitCharPrice();
	}

	/// <summary>
	/// Opens this row's menu (closing the one open on another row), or closes it when open.
	/// </summary>
	public void BtnMenuPressed()
	{
		if (goMenu.activeSelf)
		{
			CloseMenu();
			return;
		}
		if (charMgr.IsOtherItemMenu())
			charMgr.CloseOtherItemMenu();
		goMenu.SetActive(true);
		charMgr.OpenItemMenu(iIndex);
	}

	public void BtnSetBattlePressed()
	{
		CloseMenu();
		charMgr.BtnSetBattlePressedAt(iIndex);
	}

	public void BtnSetNonePressed()
	{
		CloseMenu();
		charMgr.BtnSetNonePressedAt(iIndex);
	}
}
