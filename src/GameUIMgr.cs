using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ScottGarland;

// 게임 UI 매니저 : popups, toast, cover, currency labels, panels and the bottom menu
public class GameUIMgr : MonoBehaviour
{
	/// <summary>
	/// Seconds between two ticks of a count-up (SetGoldInc, SetReinPointInc, SetArtfPointInc).
	/// </summary>
	protected const float F_INC_TICK = 0.05f;
	/// <summary>
	/// Icon index of the diamond (msg_nodia popups pass 1 under several enum names).
	/// </summary>
	protected const int I_ICON_DIA = 1;
	protected const string STR_PREFS_AUTOREIN = "autorein";

	// Unity Func -------------------------------------------------

	void Awake()
	{
		// Every panel and popup starts hidden, as the scene saves them; the battle view shows.
		GameObject[] arhide = GetAllPanels();
		for (int i = 0; i < arhide.Length; i++)
		{
			if (arhide[i] != null)
				arhide[i].SetActive(false);
		}
		for (int i = 0; i < arGoBotMenu.Length; i++)
		{
			arGoBotMenu[i].SetActive(false);
		}
		goPanelIndex.SetActive(false);
		goPopup2Button.SetActive(false);
		goPopupUseDia.SetActive(false);
	}

	void Start()
	{
		// BGMMgr reads IsIndex/IsNotIndex to pick the index or battle BGM.
		BGMMgr.Instance.SetGameUIMgr(this);

		bAutoRein = PlayerPrefs.GetInt(STR_PREFS_AUTOREIN, 0) == 1;
		goAutoReinCheck.SetActive(bAutoRein);
	}

	// UI Back Key
	protected float fBackTick = 0.15f;
	void Update()
	{
		if (fBackTick > 0) fBackTick -= Time.unscaledDeltaTime;
		if (fBackTick > 0) return;

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			BtnBackPressed();
		}
	}

	/// <summary>
	/// Back key, and the close button of any panel: the topmost thing closes. A 1-button popup
	/// presses its Yes, a 2-button or diamond popup its No, then the last opened panel, then the
	/// bottom menu.
	/// </summary>
	public void BtnBackPressed()
	{
		fBackTick = 0.15f;

		int ipopup = GetOpenPopup1Button();
		if (ipopup >= 0)
		{
			arPopup1Button[ipopup].BtnYesPressed();
			return;
		}
		if (goPopup2Button.activeSelf)
		{
			BtnPopup2NoPressed();
			return;
		}
		if (goPopupUseDia.activeSelf)
		{
			BtnUseDiaNoPressed();
			return;
		}
		if (listOpenPanel.Count > 0)
		{
			GameObject gotop = listOpenPanel[listOpenPanel.Count - 1];
			// Panels whose close has more to do than hiding go through their own close.
			if (gotop == goPanelCharInfo) BtnCloseCharInfoPressed();
			else if (gotop == goPopupCharInfo) BtnClosePopupCharInfoPressed();
			else if (gotop == goPopupCharNew) ClosePopupCharNew();
			else if (gotop == goPopupCharSel) ClosePopupCharSel();
			else if (gotop == goPopupGearSelect) CloseGearSelect();
			else if (gotop == goPopupFlyRew) ClosePopupFlyRew();
			else ClosePanel(gotop);
			return;
		}
		if (iCurMenu >= 0)
		{
			CloseBotMenu();
		}
	}


	// Popup System ------------------------------------------------

	/// <summary>
	/// Free one-button popup; Yes closes it, then runs actionyes (null = close only).
	/// </summary>
	public void OpenPopup1Button(string strmsg, int icon = -1, string stryes = null, System.Action actionyes = null)
	{
		if (stryes == null)
			stryes = LocalizationText.GetText("all_ok");

		for (int i = 0; i < arPopup1Button.Length; i++)
		{
			if (!arPopup1Button[i].IsOpen())
			{
				arPopup1Button[i].Open(strmsg, icon, stryes, actionyes);
				// Blocks the back key for 0.15 seconds, so one press can't close a popup the
				// instant it opens.
				fBackTick = 0.15f;
				break;
			}
		}
	}
	int GetOpenPopup1Button()
	{
		int res = -1;
		for (int i = arPopup1Button.Length - 1; i >= 0; i--)
		{
			if (arPopup1Button[i].IsOpen())
			{
				res = i;
				break;
			}
		}
		return res;
	}

	/// <summary>
	/// Yes/No popup. A second call while it is open replaces the message and both callbacks.
	/// </summary>
	public void OpenPopup2Button(string strmsg, int icon, string stryes, string strno, System.Action actionyes, System.Action actionno = null)
	{
		lblPopup2Msg.text = strmsg;
		lblPopup2Yes.text = stryes ?? LocalizationText.GetText("all_yes");
		lblPopup2No.text = strno ?? LocalizationText.GetText("all_no");
		goPopup2Dia.SetActive(icon == I_ICON_DIA);
		actionPopup2Yes = actionyes;
		actionPopup2No = actionno;

		goPopup2Button.SetActive(true);
		fBackTick = 0.15f;
	}
	public void BtnPopup2YesPressed()
	{
		System.Action action = actionPopup2Yes;
		ClosePopup2Button();
		if (action != null) action();
	}
	public void BtnPopup2NoPressed()
	{
		System.Action action = actionPopup2No;
		ClosePopup2Button();
		if (action != null) action();
	}
	void ClosePopup2Button()
	{
		actionPopup2Yes = null;
		actionPopup2No = null;
		goPopup2Button.SetActive(false);
	}

	/// <summary>
	/// "Use diamonds?" confirmation. Only asks: the callers check and spend the diamonds inside
	/// actionyes, as the balance may change while the popup is open.
	/// </summary>
	public void OpenPopupUseDia(BigInteger biprice, System.Action actionyes, System.Action actionno = null, string strsub = null)
	{
		lblUseDiaMsg.text = LocalizationText.GetText("msg_usedia");
		lblUseDiaPrice.text = biprice.ToStringFormatComma();
		lblUseDiaSub.text = strsub ?? string.Empty;
		lblUseDiaSub.gameObject.SetActive(strsub != null);
		lblUseDiaYes.text = LocalizationText.GetText("all_yes");
		lblUseDiaNo.text = LocalizationText.GetText("all_no");
		actionUseDiaYes = actionyes;
		actionUseDiaNo = actionno;

		goPopupUseDia.SetActive(true);
		fBackTick = 0.15f;
	}
	public void BtnUseDiaYesPressed()
	{
		System.Action action = actionUseDiaYes;
		ClosePopupUseDia();
		if (action != null) action();
	}
	public void BtnUseDiaNoPressed()
	{
		System.Action action = actionUseDiaNo;
		ClosePopupUseDia();
		if (action != null) action();
	}
	void ClosePopupUseDia()
	{
		actionUseDiaYes = null;
		actionUseDiaNo = null;
		goPopupUseDia.SetActive(false);
	}

	// Toast
	public void OpenToast(string strmsg, float ftime)
	{
		popupToast.ShowToast(strmsg, ftime);
	}

	// Cover : input blocked while a server purchase runs
	public void ShowCover()		{	CoverMgr.CoverHold();		}
	public void HideCover()		{	CoverMgr.CoverRelease();	}

	/// <summary>
	/// Called first in every server coroutine: tells the player to check the network when offline.
	/// </summary>
	public void CheckNetwork()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			OpenToast(LocalizationText.GetText("msg_checknetwork"), 2f);
		}
	}

	public void GameFinish()
	{
		Application.Quit();
	}

	/// <summary>
	/// Yes-callback of the "not enough diamonds" popups: everything closes and the shop opens.
	/// </summary>
	public void GoToShopDia()
	{
		ClosePopup2Button();
		ClosePopupUseDia();
		// The in-battle HUDs of dungeon and PvP are not on the list; they stay.
		for (int i = listOpenPanel.Count - 1; i >= 0; i--)
		{
			ClosePanel(listOpenPanel[i]);
		}
		CloseBotMenu();
		goPanelIndex.SetActive(false);
		OpenPanel(goPanelShop);
	}


	// Money ------------------------------------------------

	public void SetGold()			{	lblGold.text = DataMgr.playData.GameGold.ToStringFormat();				}
	public void SetDia()			{	lblDia.text = DataMgr.playData.GameDia.ToStringFormatComma();			}
	public void SetReinPoint()		{	lblReinPoint.text = DataMgr.playData.GameReinPoint.ToStringFormat();	}
	public void SetPromPoint()		{	lblPromPoint.text = DataMgr.playData.GamePromPoint.ToStringFormatComma();	}
	public void SetArtfPoint()		{	lblArtfPoint.text = DataMgr.playData.GameArtfPoint.ToStringFormat();	}

	// Free and paid diamonds (server strings)
	public void SetDiaInfo(string strfree, string strpaid)
	{
		lblDiaFree.text = strfree ?? "0";
		lblDiaPaid.text = strpaid ?? "0";
	}

	/// <summary>
	/// Credits bitotal in isteps ticks after fdelay: bistep per tick, the last tick the remainder
	/// (1005 = 9 x 100 + 105). GameMgr.AddGoldByEfc does not add it, so this is where it is added.
	/// </summary>
	public void SetGoldInc(float fdelay, int isteps, BigInteger bistep, BigInteger bitotal)
	{
		StartCoroutine(IncRoutine(fdelay, isteps, bistep, bitotal, gameMgr.AddGold));
	}
	public void SetReinPointInc(float fdelay, int isteps, BigInteger bistep, BigInteger bitotal)
	{
		StartCoroutine(IncRoutine(fdelay, isteps, bistep, bitotal, gameMgr.AddReinPoint));
	}
	public void SetArtfPointInc(float fdelay, int isteps, BigInteger bistep, BigInteger bitotal)
	{
		StartCoroutine(IncRoutine(fdelay, isteps, bistep, bitotal, gameMgr.AddArtfPoint));
	}
	IEnumerator IncRoutine(float fdelay, int isteps, BigInteger bistep, BigInteger bitotal, System.Action<BigInteger> actionadd)
	{
		if (fdelay > 0)
			yield return YieldInstructionCache.WaitForSeconds(fdelay);

		// The add methods credit the balance and refresh the label.
		BigInteger birest = bitotal;
		for (int i = 0; i < isteps - 1; i++)
		{
			actionadd(bistep);
			birest -= bistep;
			yield return YieldInstructionCache.WaitForSeconds(F_INC_TICK);
		}
		actionadd(birest);
	}

	// Equipment box badge : shown while boxes are held
	public void EfcEBoxCheck(bool bget)
	{
		goEBoxBadge.SetActive(DataMgr.Instance.GetHaveEBox() > 0);
	}


	// Menu ------------------------------------------------

	/// <summary>
	/// Bottom bar button: opens that menu over the battle, or closes it when it is the open one.
	/// </summary>
	public void BtnBotMenuPressed(int imenu)
	{
		if (imenu < 0 || imenu >= arGoBotMenu.Length)
			return;

		bool bopen = imenu != iCurMenu;
		CloseBotMenu();
		goPanelIndex.SetActive(false);
		if (bopen)
		{
			arGoBotMenu[imenu].SetActive(true);
			iCurMenu = imenu;
		}
	}
	void CloseBotMenu()
	{
		for (int i = 0; i < arGoBotMenu.Length; i++)
		{
			arGoBotMenu[i].SetActive(false);
		}
		iCurMenu = -1;
	}

	// Index (home) button: shows or hides the index screen
	public void BtnIndexPressed()
	{
		bool bopen = !goPanelIndex.activeSelf;
		CloseBotMenu();
		goPanelIndex.SetActive(bopen);
	}

	public bool IsIndex()			{	return goPanelIndex.activeSelf;		}
	public bool IsNotIndex()		{	return !IsIndex();					}
	// A bottom menu covers the battle
	public bool IsLongMenu()		{	return iCurMenu >= 0;				}

	// Auto rebirth option
	public bool IsAvailAutoRein()	{	return bAutoRein;	}
	public void BtnAutoReinPressed()
	{
		bAutoRein = !bAutoRein;
		goAutoReinCheck.SetActive(bAutoRein);
		PlayerPrefs.SetInt(STR_PREFS_AUTOREIN, bAutoRein ? 1 : 0);
		PlayerPrefs.Save();
	}

	// In-game skill button : the air strike, only while the battle allows it
	public void BtnPlayerSkillPressed()
	{
		if (battleMgr.IsAvailPlayerSkill())
			battleMgr.UseSkillPlayerHeli();
	}

	// Where closing the character info returns to
	public void SetReturnIndex(bool b)		{	bReturnIndex = b;		}
	public void SetReturnCharBuy(bool b)	{	bReturnCharBuy = b;		}
	public void SetReturnCharNew(bool b)	{	bReturnCharNew = b;		}
	public void SetReturnCharSel(bool b)	{	bReturnCharSel = b;		}
	public void SetReturnMail(bool b)		{	bReturnMail = b;		}
	public void SetReturnBook(bool b)		{	bReturnBook = b;		}

	void ReturnFromCharInfo()
	{
		// The character select goes back first; the mail flag waits for its close.
		if (bReturnCharSel)
		{
			bReturnCharSel = false;
			OpenPopupCharSel();
			return;
		}
		if (bReturnMail)
		{
			bReturnMail = false;
			OpenPopupMailOnly();
		}
		if (bReturnBook)
		{
			bReturnBook = false;
			OpenPopupBook();
		}
		if (bReturnCharBuy)
		{
			bReturnCharBuy = false;
			OpenCharBuy();
		}
		if (bReturnCharNew)
		{
			bReturnCharNew = false;
			OpenPopupCharNew();
		}
		if (bReturnIndex)
		{
			bReturnIndex = false;
			CloseBotMenu();
			goPanelIndex.SetActive(true);
		}
	}


	// Panel ------------------------------------------------

	void OpenPanel(GameObject go)
	{
		go.SetActive(true);
		listOpenPanel.Remove(go);
		listOpenPanel.Add(go);
		fBackTick = 0.15f;
	}
	void ClosePanel(GameObject go)
	{
		go.SetActive(false);
		listOpenPanel.Remove(go);
	}

	// Character
	public void OpenCharInfo()					{	OpenPanel(goPanelCharInfo);		}
	public void BtnCloseCharInfoPressed()
	{
		ClosePanel(goPopupGearSelect);
		ClosePanel(goPanelCharInfo);
		charMgr.CloseCharInfo();
		ReturnFromCharInfo();
	}
	public void OpenPopupCharInfo()				{	OpenPanel(goPopupCharInfo);		}
	public void BtnClosePopupCharInfoPressed()
	{
		ClosePanel(goPopupCharInfo);
		charMgr.CloseCharInfoPp();
		ReturnFromCharInfo();
	}
	public void OpenCharBuy()					{	OpenPanel(goPanelCharBuy);		}
	public void CloseCharBuyOnly()				{	ClosePanel(goPanelCharBuy);		}
	public void OpenCharNone()					{	OpenPanel(goPanelCharNone);		}
	public void CloseCharNone()					{	ClosePanel(goPanelCharNone);	}
	public void OpenPopupCharNew()				{	OpenPanel(goPopupCharNew);		}
	public void ClosePopupCharNew()
	{
		ClosePanel(goPopupCharNew);
		charMgr.UnloadAssetNewChar();
	}
	// The character leaves the reveal, its asset bundle stays loaded for the info view
	public void ClosePopupCharNewNoUnload()
	{
		ClosePanel(goPopupCharNew);
		charMgr.UnloadAssetNewChar(false);
	}
	public void ClosePopupCharNewOnly()			{	ClosePanel(goPopupCharNew);		}
	public void OpenPopupCharStarUp()			{	OpenPanel(goPopupCharStarUp);	}
	public void ClosePopupCharStarUp()			{	ClosePanel(goPopupCharStarUp);	}
	public void ClosePopupCharStarUpOnly()		{	ClosePanel(goPopupCharStarUp);	}
	public void OpenPopupEventOpen()			{	OpenPanel(goPopupEventOpen);	}
	public void OpenPopupIllust()				{	OpenPanel(goPopupIllust);		}
	public void OpenPopupStory()				{	OpenPanel(goPopupStory);		}

	// Mail
	public void OpenPopupMailOnly()				{	OpenPanel(goPopupMail);			}
	public void ClosePopupMailOnly()			{	ClosePanel(goPopupMail);		}
	public void OpenPopupMailGet()				{	OpenPanel(goPopupMailGet);		}
	public void OpenPopupCharSel()				{	OpenPanel(goPopupCharSel);		}
	public void ClosePopupCharSel()
	{
		ClosePanel(goPopupCharSel);
		if (bReturnMail)
		{
			bReturnMail = false;
			mailMgr.OnCloseCharSel();
		}
	}
	public void ClosePopupCharSelOnly()			{	ClosePanel(goPopupCharSel);		}

	// Storage, gear
	public void OpenPopupStorage()				{	OpenPanel(goPopupStorage);		}
	public void OpenPopupEquipBox()				{	OpenPanel(goPopupEquipBox);		}
	public void ClosePopupEquipBoxOnly()		{	ClosePanel(goPopupEquipBox);	}
	public void OpenPopupEquipGet()				{	OpenPanel(goPopupEquipGet);		}
	public void OpenPopupGearInfo()				{	OpenPanel(goPopupGearInfo);		}
	public void OpenGearSelect()				{	OpenPanel(goPopupGearSelect);	}
	public void CloseGearSelect()
	{
		ClosePanel(goPopupGearSelect);
		storageMgr.CloseGearSelect();
	}
	public void CloseGearSelectOnly()			{	ClosePanel(goPopupGearSelect);	}

	// Booty
	public void OpenBootyBuy()					{	OpenPanel(goPopupBootyBuy);		}
	public void OpenBootyInfo()					{	OpenPanel(goPopupBootyInfo);	}
	public void CloseBootyInfo()				{	ClosePanel(goPopupBootyInfo);	}

	// Dungeon, PvP
	public void OpenDgDiff()					{	OpenPanel(goPopupDgDiff);		}
	public void CloseDgDiff()					{	ClosePanel(goPopupDgDiff);		}
	public void OpenPanelDgPlay()				{	goPanelDgPlay.SetActive(true);	}
	public void ClosePanelDgPlay()				{	ClosePanel(goPanelDgPlay);		}
	public void OpenPopupDgResult()				{	OpenPanel(goPopupDgResult);		}
	public void OpenPopupEvDgResult()			{	OpenPanel(goPopupEvDgResult);	}
	public void OpenPanelPvpPlay()				{	goPanelPvpPlay.SetActive(true);	}
	public void ClosePanelPvpPlay()				{	ClosePanel(goPanelPvpPlay);		}
	public void OpenPopupPvpResult()			{	OpenPanel(goPopupPvpResult);	}

	// Kano
	public void OpenPopupKanoCur()				{	OpenPanel(goPopupKanoCur);		}
	public void OpenPopupKanoEnd()				{	OpenPanel(goPopupKanoEnd);		}
	public void OpenPopupKanoSayo()				{	OpenPanel(goPopupKanoSayo);		}
	public void ClosePopupKanoSayo()			{	ClosePanel(goPopupKanoSayo);	}
	public void OpenPopupKanoSet()				{	OpenPanel(goPopupKanoSet);		}

	// Etc
	public void OpenPopupAttend()				{	OpenPanel(goPopupAttend);		}
	public void OpenPopupBook()					{	OpenPanel(goPopupBook);			}
	public void ClosePopupBook()				{	ClosePanel(goPopupBook);		}
	public void OpenPopupRanking()				{	OpenPanel(goPopupRanking);		}
	// ReinMgr's worldmap prompt, which the back key closes as the other panels
	public void OpenPanelWorldmap(GameObject go)	{	OpenPanel(go);					}
	public void ClosePanelWorldmap(GameObject go)	{	ClosePanel(go);					}

	/// <summary>
	/// Offline-return summary: time away, quest gold earned, stage from and to, offline limit.
	/// </summary>
	public void OpenPopupMsgTime(long totalsec, string strgold, long istartstage, long icurstage, long ilimitstage)
	{
		lblMsgTimeTime.text = string.Format("{0:00}:{1:00}:{2:00}", totalsec / 3600, totalsec / 60 % 60, totalsec % 60);
		lblMsgTimeGold.text = strgold;
		lblMsgTimeStage.text = string.Format("{0:#,0} → {1:#,0}", istartstage, icurstage);
		lblMsgTimeLimit.text = string.Format("{0:#,0}", ilimitstage);
		OpenPanel(goPopupMsgTime);
	}

	// Fly reward : AdsType < 0 takes the reward at once, otherwise after an ad
	public void OpenPopupFlyRew(int iadstype, int irewtype, string strrew)
	{
		lblFlyRewCnt.text = strrew;
		goBtnFlyRewAds.SetActive(iadstype >= 0);
		goBtnFlyRewGet.SetActive(iadstype < 0);
		OpenPanel(goPopupFlyRew);
	}
	public void BtnFlyRewAdsPressed()			{	flyRewMgr.ShowRewAds();			}
	public void BtnFlyRewGetPressed()
	{
		ClosePanel(goPopupFlyRew);
		flyRewMgr.GetReward();
	}
	// Closed without the reward (declined, ad skipped or failed)
	public void ClosePopupFlyRew()
	{
		ClosePanel(goPopupFlyRew);
		flyRewMgr.NoReward();
	}
	// Ad watched : the reward is claimed
	public void ClosePopupFlyRewAds()
	{
		ClosePanel(goPopupFlyRew);
		flyRewMgr.GetReward();
	}
	public void OpenPopupFlyRewGet(int irewtype, string strcnt)
	{
		lblFlyRewGetCnt.text = strcnt;
		OpenPanel(goPopupFlyRewGet);
	}


	GameObject[] GetAllPanels()
	{
		return new GameObject[] {
			goPanelShop, goPanelCharInfo, goPopupCharInfo, goPanelCharBuy, goPanelCharNone, goPopupCharNew,
			goPopupCharStarUp, goPopupEventOpen, goPopupIllust, goPopupStory, goPopupMail, goPopupMailGet,
			goPopupCharSel, goPopupStorage, goPopupEquipBox, goPopupEquipGet, goPopupGearInfo, goPopupGearSelect,
			goPopupBootyBuy, goPopupBootyInfo, goPopupDgDiff, goPanelDgPlay, goPopupDgResult, goPopupEvDgResult,
			goPanelPvpPlay, goPopupPvpResult, goPopupKanoCur, goPopupKanoEnd, goPopupKanoSayo, goPopupKanoSet,
			goPopupAttend, goPopupBook, goPopupRanking, goPopupMsgTime, goPopupFlyRew, goPopupFlyRewGet,
		};
	}

	// Game Data ----------------------------------
	/// <summary>
	/// Open panels and popups, last opened last; the back key closes the last one.
	/// </summary>
	protected List<GameObject> listOpenPanel = new List<GameObject>();
	protected System.Action actionPopup2Yes = null;
	protected System.Action actionPopup2No = null;
	protected System.Action actionUseDiaYes = null;
	protected System.Action actionUseDiaNo = null;
	protected int iCurMenu = -1;
	protected bool bAutoRein = false;
	protected bool bReturnIndex = false;
	protected bool bReturnCharBuy = false;
	protected bool bReturnCharNew = false;
	protected bool bReturnCharSel = false;
	protected bool bReturnMail = false;
	protected bool bReturnBook = false;

	// Unity Inspector ----------------------------------
	[Header("Manager Component")]
	[SerializeField]	protected GameMgr			gameMgr;
	[SerializeField]	protected BattleMgr			battleMgr;
	[SerializeField]	protected CharMgr			charMgr;
	[SerializeField]	protected StorageMgr		storageMgr;
	[SerializeField]	protected MailMgr			mailMgr;
	[SerializeField]	protected FlyRewMgr			flyRewMgr;
	[Space(5f)]
	[Header("Popup")]
	[SerializeField]	protected IVPp1Button[]		arPopup1Button;
	[SerializeField]	protected PopupToast		popupToast;
	[SerializeField]	protected GameObject		goPopup2Button;
	[SerializeField]	protected UILabel			lblPopup2Msg;
	[SerializeField]	protected UILabel			lblPopup2Yes;
	[SerializeField]	protected UILabel			lblPopup2No;
	[SerializeField]	protected GameObject		goPopup2Dia;
	[SerializeField]	protected GameObject		goPopupUseDia;
	[SerializeField]	protected UILabel			lblUseDiaMsg;
	[SerializeField]	protected UILabel			lblUseDiaPrice;
	[SerializeField]	protected UILabel			lblUseDiaSub;
	[SerializeField]	protected UILabel			lblUseDiaYes;
	[SerializeField]	protected UILabel			lblUseDiaNo;
	[Space(5f)]
	[Header("Money")]
	[SerializeField]	protected UILabel			lblGold;
	[SerializeField]	protected UILabel			lblDia;
	[SerializeField]	protected UILabel			lblDiaFree;
	[SerializeField]	protected UILabel			lblDiaPaid;
	[SerializeField]	protected UILabel			lblReinPoint;
	[SerializeField]	protected UILabel			lblPromPoint;
	[SerializeField]	protected UILabel			lblArtfPoint;
	[SerializeField]	protected GameObject		goEBoxBadge;
	[Space(5f)]
	[Header("Menu")]
	[SerializeField]	protected GameObject[]		arGoBotMenu;
	[SerializeField]	protected GameObject		goPanelIndex;
	[SerializeField]	protected GameObject		goAutoReinCheck;
	[Space(5f)]
	[Header("Panel")]
	[SerializeField]	protected GameObject		goPanelShop;
	[SerializeField]	protected GameObject		goPanelCharInfo;
	[SerializeField]	protected GameObject		goPopupCharInfo;
	[SerializeField]	protected GameObject		goPanelCharBuy;
	[SerializeField]	protected GameObject		goPanelCharNone;
	[SerializeField]	protected GameObject		goPopupCharNew;
	[SerializeField]	protected GameObject		goPopupCharStarUp;
	[SerializeField]	protected GameObject		goPopupEventOpen;
	[SerializeField]	protected GameObject		goPopupIllust;
	[SerializeField]	protected GameObject		goPopupStory;
	[SerializeField]	protected GameObject		goPopupMail;
	[SerializeField]	protected GameObject		goPopupMailGet;
	[SerializeField]	protected GameObject		goPopupCharSel;
	[SerializeField]	protected GameObject		goPopupStorage;
	[SerializeField]	protected GameObject		goPopupEquipBox;
	[SerializeField]	protected GameObject		goPopupEquipGet;
	[SerializeField]	protected GameObject		goPopupGearInfo;
	[SerializeField]	protected GameObject		goPopupGearSelect;
	[SerializeField]	protected GameObject		goPopupBootyBuy;
	[SerializeField]	protected GameObject		goPopupBootyInfo;
	[SerializeField]	protected GameObject		goPopupDgDiff;
	[SerializeField]	protected GameObject		goPanelDgPlay;
	[SerializeField]	protected GameObject		goPopupDgResult;
	[SerializeField]	protected GameObject		goPopupEvDgResult;
	[SerializeField]	protected GameObject		goPanelPvpPlay;
	[SerializeField]	protected GameObject		goPopupPvpResult;
	[SerializeField]	protected GameObject		goPopupKanoCur;
	[SerializeField]	protected GameObject		goPopupKanoEnd;
	[SerializeField]	protected GameObject		goPopupKanoSayo;
	[SerializeField]	protected GameObject		goPopupKanoSet;
	[SerializeField]	protected GameObject		goPopupAttend;
	[SerializeField]	protected GameObject		goPopupBook;
	[SerializeField]	protected GameObject		goPopupRanking;
	[SerializeField]	protected GameObject		goPopupMsgTime;
	[SerializeField]	protected UILabel			lblMsgTimeTime;
	[SerializeField]	protected UILabel			lblMsgTimeGold;
	[SerializeField]	protected UILabel			lblMsgTimeStage;
	[SerializeField]	protected UILabel			lblMsgTimeLimit;
	[SerializeField]	protected GameObject		goPopupFlyRew;
	[SerializeField]	protected UILabel			lblFlyRewCnt;
	[SerializeField]	protected GameObject		goBtnFlyRewAds;
	[SerializeField]	protected GameObject		goBtnFlyRewGet;
	[SerializeField]	protected GameObject		goPopupFlyRewGet;
	[SerializeField]	protected UILabel			lblFlyRewGetCnt;
}
