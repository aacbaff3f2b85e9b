using UnityEngine;

/// <summary>
/// One quest row: level, reward, cycle time, level-up x1 and a x10/x100/max panel, and the collect
/// button. Its QuestItemgr runs the timer and fills the gauge and collect state here. Presses go to
/// QuestMgr by quest index.
/// </summary>
public class QuestItem : MonoBehaviour {

	protected int iIndex = -1;
	protected QuestMgr questMgr;
	protected bool bMultiOpen = false;
	protected bool bBtnLvUp1 = false;
	protected bool bBtnReward = false;

	/*	UI Contents	*/
	[SerializeField]	protected UISprite sprIcon;
	[SerializeField]	protected UILabel lblName;
	[SerializeField]	protected UILabel lblLevel;
	[SerializeField]	protected UILabel lblReward;
	[SerializeField]	protected UILabel lblAddReward;
	[SerializeField]	protected UILabel lblTime;
	[SerializeField]	protected UIProgressBar prgTime;

	[SerializeField]	protected UIButtonIV btnLvUp;
	[SerializeField]	protected UIButtonIV btnLvUp10;
	[SerializeField]	protected UIButtonIV btnLvUp100;
	[SerializeField]	protected UIButtonIV btnLvUpMax;
	[SerializeField]	protected UIButtonIV btnMulti;
	[SerializeField]	protected UIButtonIV btnReward;
	[SerializeField]	protected UILabel lblPrice;
	[SerializeField]	protected UILabel lblPrice10;
	[SerializeField]	protected UILabel lblPrice100;
	[SerializeField]	protected UILabel lblPriceMax;
	[SerializeField]	protected UILabel lblLvUpBtn;
	[SerializeField]	protected UILabel lblLvUp10Btn;
	[SerializeField]	protected UILabel lblLvUp100Btn;
	[SerializeField]	protected UILabel lblLvUpMaxBtn;
	[SerializeField]	protected UILabel lblRewardBtn;
	[SerializeField]	protected GameObject goMulti;
	[SerializeField]	protected GameObject goMaxLevel;
	[SerializeField]	protected GameObject goLock;
	[SerializeField]	protected GameObject goAuto;
	[SerializeField]	protected UISpriteAnimation spanimLvUp;


	public void OnDisable()
	{
		if(spanimLvUp != null)
			spanimLvUp.gameObject.SetActive(false);
	}

	public void SetIndex(int idx)
	{
		iIndex = idx;
	}

	public void SetQuestMgr(QuestMgr mgr)
	{
		questMgr = mgr;
	}

	public void Localization()
	{
		lblLvUpBtn.text = LocalizationText.GetText("all_lvup");
		lblLvUp10Btn.text = string.Format("{0} x10", LocalizationText.GetText("all_lvup"));
		lblLvUp100Btn.text = string.Format("{0} x100", LocalizationText.GetText("all_lvup"));
		lblLvUpMaxBtn.text = string.Format("{0} MAX", LocalizationText.GetText("all_lvup"));
		lblRewardBtn.text = LocalizationText.GetText("all_get");
	}

	/// <summary>
	/// Set Sound
	/// </summary>
	/// <param name="aslvup">Level up Sound</param>
	/// <param name="asreward">Reward Sound</param>
	public void SetSound(AudioSource aslvup, AudioSource asreward)
	{
		btnLvUp.asBtnPressed = aslvup;
		btnLvUp10.asBtnPressed = aslvup;
		btnLvUp100.asBtnPressed = aslvup;
		btnLvUpMax.asBtnPressed = aslvup;
		btnReward.asBtnPressed = asreward;
	}

	public void SetIcon(UIAtlas atlas, string strpath)
	{
		sprIcon.atlas = atlas;
		sprIcon.spriteName = strpath;
	}

	public void SetIcon(string strpath)
	{
		sprIcon.spriteName = strpath;
	}

	public void SetName(string strname)
	{
		lblName.text = strname;
	}

	public void SetLevel(long ilevel)
	{
		lblLevel.text = string.Format("Lv.{0:#,0}", ilevel);
	}

	public void SetReward(string strreward)
	{
		lblReward.text = strreward;
	}

	public void SetAddReward(string straddreward)
	{
		lblAddReward.text = string.Format("+{0}", straddreward);
	}

	/// <summary>
	/// Cycle length in seconds, shown as hh:mm:ss.
	/// </summary>
	public void SetTimeLabel(int isec)
	{
		lblTime.text = Singleton<StringMgr>.Instance.GetTimeString((long)isec);
	}

	/// <summary>
	/// A quest below level 1 is locked: its timer does not run and it cannot be collected.
	/// </summary>
	public void SetAvail(bool bavail)
	{
		goLock.SetActive(!bavail);
	}

	public void SetAuto(bool bauto)
	{
		goAuto.SetActive(bauto);
		// An auto quest collects by itself, so its collect button is never offered.
		if (bauto)
			SetRewardReady(false);
	}

	public void SetPrice(string strprice)
	{
		lblPrice.text = strprice;
	}

	public void SetPrice(string strprice, string strprice10, string strprice100, string strpricemax)
	{
		lblPrice.text = strprice;
		lblPrice10.text = strprice10;
		lblPrice100.text = strprice100;
		lblPriceMax.text = strpricemax;
	}

	public void SetPriceMax()
	{
		lblPrice.text = "MAX";
		lblPrice10.text = "MAX";
		lblPrice100.text = "MAX";
		lblPriceMax.text = "MAX";
	}

	public void SetBtnLvUp(bool bable, bool bable10, bool bable100, bool bablemax, bool bmaxlevel)
	{
		bBtnLvUp1 = bable && !bmaxlevel;
		btnLvUp.IsEnabled = bBtnLvUp1;
		btnLvUp10.IsEnabled = bable10 && !bmaxlevel;
		btnLvUp100.IsEnabled = bable100 && !bmaxlevel;
		btnLvUpMax.IsEnabled = bablemax && !bmaxlevel;
		goMaxLevel.SetActive(bmaxlevel);
	}

	public bool GetBtnLvUp1()
	{
		return bBtnLvUp1;
	}

	public bool GetMultiOpen()
	{
		return bMultiOpen;
	}

	public bool GetBtnReward()
	{
		return bBtnReward;
	}

	/// <summary>
	/// Called by QuestItemgr: a finished cycle of a manual quest waits here until collected.
	/// </summary>
	public void SetRewardReady(bool bready)
	{
		bBtnReward = bready;
		btnReward.IsEnabled = bready;
	}

	/// <summary>
	/// Called by QuestItemgr every frame with the part of the cycle done, 0 to 1.
	/// </summary>
	public void SetGauge(float fvalue)
	{
		prgTime.value = fvalue;
	}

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

	/*	Buttons	*/
	public void BtnLvUpPressed()
	{
		questMgr.LvUpGold(iIndex);
	}

	public void BtnLvUp10Pressed()
	{
		questMgr.LvUpGold10(iIndex);
	}

	public void BtnLvUp100Pressed()
	{
		questMgr.LvUpGold100(iIndex);
	}

	public void BtnLvUpMaxPressed()
	{
		questMgr.LvUpGoldMax(iIndex);
	}

	/// <summary>
	/// Opens or closes the x10/x100/max panel; QuestMgr works out those prices only for open
	/// panels, so this row's prices are refreshed right after.
	/// </summary>
	public void BtnMultiPressed()
	{
		bMultiOpen = !bMultiOpen;
		goMulti.SetActive(bMultiOpen);
		questMgr.ReInitPrice(iIndex);
	}

	/// <summary>
	/// Collects a finished cycle: the timer restarts first, then the reward is paid, the same order
	/// as QuestMgr's random auto-complete.
	/// </summary>
	public void BtnRewardPressed()
	{
		if (!bBtnReward)
			return;
		SetRewardReady(false);
		questMgr.QuestIconPressed(iIndex);
		questMgr.GetTimeReward(iIndex);
	}
}
