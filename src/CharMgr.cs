/*
 * Builds and drives the character screen: one battle-list row and one owned-list row per entry of
 * DataMgr.Instance.charDataList, filler rows that pad both tables, the shop refresh countdown
 * label, the localized texts, and the purchase of an extra battle slot from the server. Start runs
 * setup in a fixed order: atlases load before CreateItems so rows get atlas icons, and CreateItems
 * allocates the owned-list fillers that ReInitEmptyNoneItems then shows or hides. The rows, the
 * price arrays and goEmptyNoneItemList all share one indexing, the roster index. A slot purchase
 * runs BtnBattleSlotPressed, then the confirm popup, ActionAddBattleSlotDia and the SvGetBuySlot
 * coroutine, which refreshes the fillers, the slot button and the scroll position. bLoading blocks
 * button handlers during setup and for most of the purchase coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SimpleSQL;
using ScottGarland;

public partial class CharMgr : MonoBehaviour
{
	// Summon ticket kinds, as in StorageMgr.
	public const int NSummons = 1;
	public const int SSummons = 2;

	#region "Manager Component"
	[Header("Manager Component")]
	[SerializeField] protected GameMgr gameMgr;
	[SerializeField] protected GameUIMgr gameUIMgr;
	[SerializeField] protected ConnectDBMgr connectDBMgr;
	[SerializeField] protected BattleMgr battleMgr;
	[SerializeField] protected QuestMgr questMgr;
	[SerializeField] protected KanoMgr kanoMgr;
	[SerializeField] protected StorageMgr storageMgr;
	[SerializeField] protected AchieveMgr achieveMgr;
	[SerializeField] protected DailyQuestMgr dailyQuestMgr;
	[SerializeField] protected AdvConnectMgr advConnectMgr;
	[SerializeField] protected IndexMgr indexMgr;
	[SerializeField] protected SettingsMgr settingsMgr;
	#endregion

	#region "Char List"
	[Space(5), Header("Char List")]
	[SerializeField] protected AudioSource asBuy;
	/// <summary>
	/// Shared click sound, handed in Start and CreateItems to the equip items, the filler rows and
	/// every list row.
	/// </summary>
	[SerializeField] protected AudioSource asCommon;
	/// <summary>
	/// Level-up sound, handed to each list row together with asCommon.
	/// </summary>
	[SerializeField] protected AudioSource asLvUp;
	[SerializeField] protected AudioSource asNewChar;
	[SerializeField] protected GameObject goGroupAll;
	[SerializeField] protected GameObject goGroupBattle;
	[SerializeField] protected GameObject goGroupNone;
	/// <summary>
	/// Battle-list row prefab; CreateItems makes one copy per roster character under
	/// trfTblCharBattle.
	/// </summary>
	[SerializeField] protected GameObject prfCharItem;
	/// <summary>
	/// Owned-list row prefab; CreateItems makes one copy per roster character under trfTblCharNone.
	/// </summary>
	[SerializeField] protected GameObject prfCharNoneItem;
	/// <summary>
	/// Battle-list filler prefab; CreateEmptyItems makes exactly five copies.
	/// </summary>
	[SerializeField] protected GameObject prfEmptyItem;
	/// <summary>
	/// Owned-list filler prefab; CreateItems makes one copy per column of tblCharNone.
	/// </summary>
	[SerializeField] protected GameObject prfEmptytNoneItem;
	/// <summary>
	/// SetBtnBattleSlot moves this add-slot button between trfInvisible and trfTblCharBattle, so it
	/// leaves the table once eight slots are owned.
	/// </summary>
	[SerializeField] protected Transform trfBtnBattleSlot;
	/// <summary>
	/// Parent used to park objects outside the visible tables.
	/// </summary>
	[SerializeField] protected Transform trfInvisible;
	[SerializeField] protected Transform trfTblCharBattle;
	[SerializeField] protected Transform trfTblCharNone;
	/// <summary>
	/// One scroll view serves both lists; it is enabled only when the content is taller than three
	/// rows.
	/// </summary>
	[SerializeField] protected UIScrollView svCharItem;
	[SerializeField] protected UITable tblBtnBattleSlot;
	[SerializeField] protected UITable tblCharBattle;
	[SerializeField] protected UITable tblCharNone;
	[SerializeField] protected UIButtonIV btnAllLvUp;
	[SerializeField] protected UILabel lblAddSlot;
	[SerializeField] protected UILabel lblAllLvUpPrice;
	[SerializeField] protected UILabel lblBattleBtn;
	[SerializeField] protected UILabel lblBattleCnt;
	[SerializeField] protected UILabel lblBtlCnt;
	[SerializeField] protected UILabel lblBtnBattleSlot;
	[SerializeField] protected UILabel lblNoneBtn;
	[SerializeField] protected UILabel lblReturnBtn;
	[SerializeField] protected UILabel lblWaitBtn;
	[SerializeField] protected UISprite sprBattleBtn;
	[SerializeField] protected UISprite sprNoneBtn;
	#endregion

	#region "Gacha / Shop"
	[Space(5), Header("Gacha / Shop")]
	[SerializeField] protected UITable tblNSummons;
	[SerializeField] protected UITable tblSSummons;
	/// <summary>
	/// Written as (hh:mm:ss) by DecreaseTime and LoopShowEvent.
	/// </summary>
	[SerializeField] protected UILabel lblCharRefreshTime;
	[SerializeField] protected UILabel lblDiaSumBtn;
	[SerializeField] protected UILabel lblGachaDiaPrice;
	[SerializeField] protected UILabel lblGachaRate;
	[SerializeField] protected UILabel lblNSumBtn;
	[SerializeField] protected UILabel lblNSummons;
	[SerializeField] protected UILabel lblSSumBtn;
	[SerializeField] protected UILabel lblSSummons;
	[SerializeField] protected UILabel lblShopBtn1;
	[SerializeField] protected UILabel lblShopBtn2;
	[SerializeField] protected UILabel lblSumMsg;
	[SerializeField] protected UILabel lblSumNow;
	[SerializeField] protected UILabel lblSumTitle;
	[SerializeField] protected ParticleSystem ptcCharShop;
	[SerializeField] protected CharBuyItem[] arCharBuyItem;		// length one per CharBuyData row (DataMgr.charBuyDataList.Length, at least 2)
	#endregion

	#region "Char Info"
	[Space(5), Header("Char Info")]
	[SerializeField] protected AudioSource asCharRein;
	[SerializeField] protected Color clrInfoName;
	[SerializeField] protected Color clrInfoNameDisable;
	[SerializeField] protected Color clrInfoTitle;
	[SerializeField] protected Color clrInfoTitleDisable;
	[SerializeField] protected Color clrInfoTitleRed;
	[SerializeField] protected Color clrInfoTitleYellow;
	[SerializeField] protected Color clrInfoValue;
	[SerializeField] protected Color clrInfoValueDisable;
	[SerializeField] protected CharInfoSpine charInfoSpine;
	[SerializeField] protected GameObject goBtnCharInfoAbil;
	[SerializeField] protected GameObject goBtnCharInfoAbilFake;
	[SerializeField] protected GameObject goBtnCharInfoAbilReset;
	[SerializeField] protected GameObject goBtnCharInfoEquip;
	[SerializeField] protected GameObject goBtnCharInfoEquipFake;
	[SerializeField] protected GameObject goBtnCharInfoStat;
	[SerializeField] protected GameObject goBtnCharInfoStatFake;
	[SerializeField] protected GameObject goBtnInfoSetBattle;
	[SerializeField] protected GameObject goBtnInfoSetNone;
	[SerializeField] protected GameObject goCharInfoReinUp;
	[SerializeField] protected GameObject groupCharInfoAbil;
	[SerializeField] protected GameObject groupCharInfoEquip;
	[SerializeField] protected GameObject groupCharInfoStat;
	[SerializeField] protected Transform trfCharInfoSpine;
	[SerializeField] protected UITable tblCharInfoAbilResetPrice;
	[SerializeField] protected UITable tblCharInfoReinPrice;
	[SerializeField] protected UITable tblCharInfoReinPrice10;
	[SerializeField] protected UITable tblCharInfoReinPrice100;
	[SerializeField] protected UITable tblCharInfoReinResetPrice;
	[SerializeField] protected UITable tblCharInfoStarPrice;
	[SerializeField] protected UITable tblCharInfoUpBtn;
	[SerializeField] protected UIButtonIV btnCharInfoRein;
	[SerializeField] protected UIButtonIV btnCharInfoRein10;
	[SerializeField] protected UIButtonIV btnCharInfoRein100;
	[SerializeField] protected UIButtonIV btnInfoSetBattle;
	[SerializeField] protected UIButtonIV btnInfoSetNone;
	[SerializeField] protected UILabel lblAbilResetBtn;
	[SerializeField] protected UILabel lblAbilResetCon;
	[SerializeField] protected UILabel lblAbilTitle;
	[SerializeField] protected UILabel lblBtnEquipSetAll;
	[SerializeField] protected UILabel lblBtnEquipUnsetAll;
	[SerializeField] protected UILabel lblCharInfoAbilResetPrice;
	[SerializeField] protected UILabel lblCharInfoArg;
	[SerializeField] protected UILabel lblCharInfoAtk;
	[SerializeField] protected UILabel lblCharInfoAvd;
	[SerializeField] protected UILabel lblCharInfoCV;
	[SerializeField] protected UILabel lblCharInfoCrt;
	[SerializeField] protected UILabel lblCharInfoCrtPow;
	[SerializeField] protected UILabel lblCharInfoDamDec;
	[SerializeField] protected UILabel lblCharInfoDef;
	[SerializeField] protected UILabel lblCharInfoHp;
	[SerializeField] protected UILabel lblCharInfoMov;
	[SerializeField] protected UILabel lblCharInfoName;
	[SerializeField] protected UILabel lblCharInfoNoHave;
	[SerializeField] protected UILabel lblCharInfoRein;
	[SerializeField] protected UILabel lblCharInfoReinPrice;
	[SerializeField] protected UILabel lblCharInfoReinPrice10;
	[SerializeField] protected UILabel lblCharInfoReinPrice100;
	[SerializeField] protected UILabel lblCharInfoReinResetPrice;
	[SerializeField] protected UILabel lblCharInfoReinTitle;
	[SerializeField] protected UILabel lblCharInfoSpd;
	[SerializeField] protected UILabel lblCharInfoStarPrice;
	[SerializeField] protected UILabel lblCharInfoTitleB;
	[SerializeField] protected UILabel lblCharInfoTitleC;
	[SerializeField] protected UILabel lblCharInfoType;
	[SerializeField] protected UILabel lblEquipBoxOpen;
	[SerializeField] protected UILabel lblEquipBoxTitle;
	[SerializeField] protected UILabel lblEquipCon;
	[SerializeField] protected UILabel lblEquipGetTitle;
	[SerializeField] protected UILabel lblInfoArg;
	[SerializeField] protected UILabel lblInfoAtk;
	[SerializeField] protected UILabel lblInfoAvd;
	[SerializeField] protected UILabel lblInfoCrt;
	[SerializeField] protected UILabel lblInfoCrtPow;
	[SerializeField] protected UILabel lblInfoDamDec;
	[SerializeField] protected UILabel lblInfoDef;
	[SerializeField] protected UILabel lblInfoHp;
	[SerializeField] protected UILabel lblInfoMov;
	[SerializeField] protected UILabel lblInfoSpd;
	[SerializeField] protected UILabel lblReinBtn;
	[SerializeField] protected UILabel lblReinResetBtn;
	[SerializeField] protected UILabel lblReinResetCon;
	[SerializeField] protected UILabel lblSkillTitle;
	[SerializeField] protected UISprite sprCharInfoArg;
	[SerializeField] protected UISprite sprCharInfoAtk;
	[SerializeField] protected UISprite sprCharInfoAvd;
	[SerializeField] protected UISprite sprCharInfoCrt;
	[SerializeField] protected UISprite sprCharInfoCrtPow;
	[SerializeField] protected UISprite sprCharInfoDamDec;
	[SerializeField] protected UISprite sprCharInfoDef;
	[SerializeField] protected UISprite sprCharInfoHp;
	[SerializeField] protected UISprite sprCharInfoMov;
	[SerializeField] protected UISprite sprCharInfoReinLine;
	[SerializeField] protected UISprite sprCharInfoSpd;
	[SerializeField] protected UISprite ui2dCharInfoCType;
	[SerializeField] protected UISprite ui2dCharInfoType;
	[SerializeField] protected ParticleSystem ptcCharReinUpM;
	[SerializeField] protected ParticleSystem ptcCharReinUpP;
	[SerializeField] protected CharAbilItem[] arCharAbilItem;		// length 5: one per ability, [4] is priced in diamonds
	[SerializeField] protected CharEquipItem[] arCharEquipItem;		// length 5: one per equipment slot (sCharData.arEquipLevel)
	[SerializeField] protected CharSkillItem[] arCharSkillItem;		// length 2: [0] passive, [1] active
	[SerializeField] protected LblEffect[] arLblEfcReinUp;		// length any >= 1: pool, the first idle label plays
	[SerializeField] protected GameObject[] arCharInfoUp;		// length any: shown together for 2 seconds
	[SerializeField] protected GameObject[] arGoCharInfoStar;		// length 6: one per star, six is the cap
	[SerializeField] protected UILabel[] arLblTab;		// length 3: stat, equip, abil tabs
	[SerializeField] protected UILabel[] arLblTabFake;		// length 3: as arLblTab
	#endregion

	#region "Char Info Popup"
	[Space(5), Header("Char Info Popup")]
	[SerializeField] protected CharInfoSpine charInfoSpinePp;
	[SerializeField] protected UILabel lblAbilTitlePp;
	[SerializeField] protected UILabel lblBattleBtnPp;
	[SerializeField] protected UILabel lblCharInfoArgPp;
	[SerializeField] protected UILabel lblCharInfoAtkPp;
	[SerializeField] protected UILabel lblCharInfoAvdPp;
	[SerializeField] protected UILabel lblCharInfoCVPp;
	[SerializeField] protected UILabel lblCharInfoCrtPowPp;
	[SerializeField] protected UILabel lblCharInfoCrtPp;
	[SerializeField] protected UILabel lblCharInfoDamDecPp;
	[SerializeField] protected UILabel lblCharInfoDefPp;
	[SerializeField] protected UILabel lblCharInfoHpPp;
	[SerializeField] protected UILabel lblCharInfoMovPp;
	[SerializeField] protected UILabel lblCharInfoNamePp;
	[SerializeField] protected UILabel lblCharInfoReinPp;
	[SerializeField] protected UILabel lblCharInfoReinTitlePp;
	[SerializeField] protected UILabel lblCharInfoSpdPp;
	[SerializeField] protected UILabel lblCharInfoTitleBPp;
	[SerializeField] protected UILabel lblCharInfoTitleCPp;
	[SerializeField] protected UILabel lblCharInfoTypePp;
	[SerializeField] protected UILabel lblIllustBtnPp;
	[SerializeField] protected UILabel lblInfoArgPp;
	[SerializeField] protected UILabel lblInfoAtkPp;
	[SerializeField] protected UILabel lblInfoAvdPp;
	[SerializeField] protected UILabel lblInfoCrtPowPp;
	[SerializeField] protected UILabel lblInfoCrtPp;
	[SerializeField] protected UILabel lblInfoDamDecPp;
	[SerializeField] protected UILabel lblInfoDefPp;
	[SerializeField] protected UILabel lblInfoHpPp;
	[SerializeField] protected UILabel lblInfoMovPp;
	[SerializeField] protected UILabel lblInfoSpdPp;
	[SerializeField] protected UILabel lblSkillTitlePp;
	[SerializeField] protected UISprite ui2dCharInfoCTypePp;
	[SerializeField] protected UISprite ui2dCharInfoTypePp;
	[SerializeField] protected CharAbilItem charAbilItemPp;
	[SerializeField] protected CharSkillItem[] arCharSkillItemPp;		// length 2: as arCharSkillItem
	[SerializeField] protected GameObject[] arGoCharInfoStarPp;		// length 6: as arGoCharInfoStar
	#endregion

	#region "Illust / Story"
	[Space(5), Header("Illust / Story")]
	[SerializeField] protected AudioSource asIllustVoice;
	[SerializeField] protected UILabel lblIllustArea;
	[SerializeField] protected UILabel lblIllustBtn;
	[SerializeField] protected UILabel lblIllustName;
	[SerializeField] protected UILabel lblIllustStory;
	[SerializeField] protected UILabel lblIllustStoryTitle;
	[SerializeField] protected UILabel lblStoryBtn;
	[SerializeField] protected UILabel lblStoryCon;
	[SerializeField] protected UILabel lblStoryPopupTitle;
	[SerializeField] protected UILabel lblStoryTitle;
	[SerializeField] protected UISprite sprIllustBtn;
	[SerializeField] protected UISprite sprStoryBtn;
	[SerializeField] protected UI2DSprite sp2dIllust;
	[SerializeField] protected GameObject[] arGoIllustStar;		// length 6: as arGoCharInfoStar
	#endregion

	#region "Star Up"
	[Space(5), Header("Star Up")]
	[SerializeField] protected GameObject goGroupCharProm;
	[SerializeField] protected GameObject goGroupStarUp;
	[SerializeField] protected Transform trfGroupStarUpStat;
	[SerializeField] protected Transform trfStarUpBig;
	[SerializeField] protected Transform trfStarUpEmpty;
	[SerializeField] protected Transform trfStarUpStar;
	[SerializeField] protected UITable tblCharPromCnt;
	[SerializeField] protected UITable tblCharStarUpStar;
	[SerializeField] protected UITable tblCharStarUpStarAft;
	[SerializeField] protected UITable tblStarUpStar;
	[SerializeField] protected UIButtonIV btnCharInfoStarUp;
	[SerializeField] protected UIButtonIV btnCharStarUpOK;
	[SerializeField] protected UILabel lblCharPromCnt;
	[SerializeField] protected UILabel lblCharPromCon;
	[SerializeField] protected UILabel lblCharStarUpCnt;
	[SerializeField] protected UILabel lblCharStarUpCntName;
	[SerializeField] protected UILabel lblCharStarUpCon1;
	[SerializeField] protected UILabel lblCharStarUpCon2;
	[SerializeField] protected UILabel lblCharStarUpCon3;
	[SerializeField] protected UILabel lblCharStarUpOKBtn;
	[SerializeField] protected UILabel lblCharStarUpTitle;
	[SerializeField] protected UILabel lblPromBtn;
	[SerializeField] protected UILabel lblStarUp;
	[SerializeField] protected UILabel lblStarUpAtkAft;
	[SerializeField] protected UILabel lblStarUpAtkBef;
	[SerializeField] protected UILabel lblStarUpBtnOK;
	[SerializeField] protected UILabel lblStarUpCV;
	[SerializeField] protected UILabel lblStarUpDefAft;
	[SerializeField] protected UILabel lblStarUpDefBef;
	[SerializeField] protected UILabel lblStarUpHpAft;
	[SerializeField] protected UILabel lblStarUpHpBef;
	[SerializeField] protected UILabel lblStarUpName;
	[SerializeField] protected UILabel lblStarUpSkill0;
	[SerializeField] protected UILabel lblStarUpSkillGet0;
	[SerializeField] protected UILabel lblStarUpType;
	[SerializeField] protected UISprite sprStarUpStatBg;
	[SerializeField] protected UISprite ui2dCharStarUpIcon;
	[SerializeField] protected UISprite ui2dCharStarUpIconAft;
	[SerializeField] protected UISprite ui2dCharStarUpIconBg;
	[SerializeField] protected UISprite ui2dCharStarUpIconBgAft;
	[SerializeField] protected UISprite ui2dStarUpSkill0;
	[SerializeField] protected UISprite ui2dStarUpType;
	[SerializeField] protected UIProgressBar prgCharStarUpCnt;
	[SerializeField] protected TweenPosition twpStarUpStar;
	[SerializeField] protected TweenScale twsStarUpBig;
	[SerializeField] protected GameObject[] arGoCharStarUpStar;		// length 6: as arGoCharInfoStar
	[SerializeField] protected GameObject[] arGoCharStarUpStarAft;		// length 6: as arGoCharInfoStar
	[SerializeField] protected GameObject[] arGoStarUpStar;		// length 6: as arGoCharInfoStar
	#endregion

	#region "Char New"
	[Space(5), Header("Char New")]
	[SerializeField] protected Animator animator;
	/// <summary>
	/// DataMgr loads a large skeleton animation into this; UnloadAssetNewChar clears it again, and
	/// iAssetBundleNewChar records whether one is held.
	/// </summary>
	[SerializeField] protected Spine.Unity.SkeletonAnimator skAnimator;
	[SerializeField] protected UIPanel pnCharNew;
	[SerializeField] protected GameObject goBtnCharNewRetry;
	[SerializeField] protected GameObject goBtnCharNewShop;
	[SerializeField] protected GameObject goCharNewBadge;
	[SerializeField] protected GameObject goCharNewBubble;
	[SerializeField] protected GameObject goGroupCharNew;
	[SerializeField] protected GameObject goGroupNew;
	[SerializeField] protected GameObject goPtcBlue;
	[SerializeField] protected GameObject goPtcYellow;
	[SerializeField] protected GameObject goSpineCharNew;
	[SerializeField] protected Transform trfBtnCharNewOK;
	[SerializeField] protected UITable tblCharNewRetry;
	[SerializeField] protected UITable tblCharNewStar;
	[SerializeField] protected UILabel lblCharNewBtnNoDia;
	[SerializeField] protected UILabel lblCharNewBtnOK;
	[SerializeField] protected UILabel lblCharNewBtnRetry;
	[SerializeField] protected UILabel lblCharNewBtnShop;
	[SerializeField] protected UILabel lblCharNewCV;
	[SerializeField] protected UILabel lblCharNewCon;
	[SerializeField] protected UILabel lblCharNewName;
	[SerializeField] protected UILabel lblCharNewRetry;
	[SerializeField] protected UILabel lblCharNewType;
	[SerializeField] protected UISprite sprCharNewCircle;
	[SerializeField] protected UISprite sprCharNewLight;
	[SerializeField] protected UISprite sprCharNewRetry;
	[SerializeField] protected UISprite ui2dCharNewType;
	[SerializeField] protected TweenAlpha twaCharNew;
	[SerializeField] protected GameObject[] arGoCharNewStar;		// length 6: as arGoCharInfoStar
	#endregion

	#region "Event Open"
	[Space(5), Header("Event Open")]
	[SerializeField] protected UITable tblEventOpenStar;
	[SerializeField] protected UILabel lblEventOpenCharName;
	[SerializeField] protected UILabel lblEventOpenDate;
	[SerializeField] protected UILabel lblEventOpenDiaCnt;
	[SerializeField] protected UILabel lblEventOpenDiaName;
	[SerializeField] protected UISprite sprEventOpenCharBg;
	[SerializeField] protected UISprite sprEventOpenCharIcon;
	[SerializeField] protected UISprite sprEventOpenCharType;
	[SerializeField] protected UISprite sprEventOpenDiaIcon;
	[SerializeField] protected GameObject[] arGoEventOpenStar;		// length 6: as arGoCharInfoStar
	#endregion

	#region "Variable"
	// List rows: CreateItems makes one per roster character, CreateEmptyItems five empty fillers
	// for the battle list, and the owned list gets one filler per roster character.
	protected CharItem[] charItemList;
	/// <summary>
	/// Same length and roster indexing as charItemList; iCurCharMenu and the entries of iNewList
	/// are indexes into this array.
	/// </summary>
	protected CharItem[] charNoneItemList;
	protected GameObject[] goEmptyItemList;
	/// <summary>
	/// Sized to the roster length, but CreateItems fills only the first tblCharNone.columns
	/// entries; the null tail is where ReInitEmptyNoneItems stops.
	/// </summary>
	protected GameObject[] goEmptyNoneItemList;

	// Level-up prices per character (x1, x10, x100) and of the level-up-all button.
	protected BigInteger[] biPriceList;
	protected BigInteger[] biPrice10List;
	/// <summary>
	/// CreateItems starts the x10 and x100 prices at zero for every character.
	/// </summary>
	protected BigInteger[] biPrice100List;
	protected BigInteger biPriceAll1 = 0;

	// Icon atlases, taken from DataMgr in Start.
	private UIAtlas atlasCharIcon;
	private UIAtlas atlasSkillIcon;
	private UIAtlas atlasGearIcon;

	// Character-shop refresh timer.
	protected LeftTimeData ltCharRefresh;

	// Characters gained since the list was last seen.
	protected List<int> iNewList = new List<int>();

	// Loading: Start clears it last, so presses are ignored until setup is done.
	protected bool bLoading = true;
	/// <summary>
	/// Set by SetMoveToFirst and consumed once by CheckMoveToFirst.
	/// </summary>
	protected bool bMoveToFirst = false;
	protected bool bInfoShowOnly = false;
	protected bool bSkipNewEvent = false;

	// The third rebirth input opens the x10/x100 buttons; they close two seconds after the last.
	protected bool bMultiReinOpen = false;
	protected float fMultiReinTick = 0f;
	protected int iMultiReinCnt = 0;

	// Temporary variables: -1 means none.
	protected int iCurChar = -1;
	/// <summary>
	/// Roster index of the owned-list row whose menu is open; OpenItemMenu sets it, and
	/// CloseItemMenu clears it only for the same index.
	/// </summary>
	protected int iCurCharMenu = -1;
	protected int iCurGear = -1;
	protected int iTempChar = -1;
	/// <summary>
	/// Roster index of the battle character whose row name sorts lowest, kept by CheckBattleOrder.
	/// </summary>
	protected int iFirstBattleChar = -1;
	protected int iBuyIndex = -1;
	protected int iCurCharBuy = -1;
	protected int iBefBuyType = 0;
	protected int iCharNewGet = -1;
	protected int iNewStarChar = -1;
	/// <summary>
	/// Zero or more while a new-character animation is held by skAnimator; UnloadAssetNewChar
	/// returns it to -1.
	/// </summary>
	protected int iAssetBundleNewChar = -1;
	// Start closes the owned list, so the battle tab (1) is the one showing at first.
	protected int iCurTab = 1;
	#endregion


	protected void Start()
	{
		// The reset prices are constants, so they are written once here and their tables
		// reposition around the new text.
		this.lblCharInfoReinResetPrice.text = DataMgr.constData.PRICE_ResetRein.ToString();
		this.tblCharInfoReinResetPrice.repositionNow = true;
		this.lblCharInfoAbilResetPrice.text = DataMgr.constData.PRICE_ResetAbil.ToString();
		this.tblCharInfoAbilResetPrice.repositionNow = true;
		// Atlases must load before CreateItems, which gives rows atlas icons only when
		// atlasCharIcon is not null.
		this.LoadAssetCharIcon();
		this.LoadAssetSkillIcon();
		this.LoadAssetGearIcon();
		// CreateItems has to run before ReInitEmptyNoneItems, which returns at once while
		// goEmptyNoneItemList is still null.
		this.CreateItems();
		this.CreateEmptyItems();
		this.ReInitEmptyNoneItems();
		this.CreateBuyItems();
		this.SetBtnBattleSlot();
		this.lblGachaDiaPrice.text = DataMgr.constData.PRICE_CharGacha.ToString();
		this.SetGachaBtn();
		this.gameUIMgr.CloseCharNone();
		// Each equip item gets its slot index, this manager and the shared click sound.
		for (int ii = 0; ii < this.arCharEquipItem.Length; ii++)
		{
			this.arCharEquipItem[ii].SetIndex(ii);
			this.arCharEquipItem[ii].SetCharMgr(this);
			this.arCharEquipItem[ii].SetSound(this.asCommon);
		}
		this.Localization();
		this.bLoading = false;
	}
	
	/// <summary>
	/// Rewrites every fixed label from LocalizationText; it is public, so it can run again at any
	/// time to refresh the texts, and it also tells the buy and equip items to localize themselves.
	/// </summary>
	public void Localization()
	{
		this.lblShopBtn1.text = LocalizationText.GetText("char_store");
		this.lblShopBtn2.text = LocalizationText.GetText("char_store");
		this.lblReturnBtn.text = LocalizationText.GetText("all_return");
		this.lblWaitBtn.text = LocalizationText.GetText("all_waitroom");
		this.lblBtlCnt.text = LocalizationText.GetText("char_battle");
		this.lblAddSlot.text = LocalizationText.GetText("all_addslot");
		// The slot label's width changes with the language, so its table must lay out again.
		this.tblBtnBattleSlot.repositionNow = true;
		this.lblSumTitle.text = LocalizationText.GetText("char_store");
		this.lblSSumBtn.text = LocalizationText.GetText("char_ssummon");
		this.lblNSumBtn.text = LocalizationText.GetText("char_nsummon");
		this.lblDiaSumBtn.text = LocalizationText.GetText("char_summon");
		this.lblSumNow.text = LocalizationText.GetText("char_summonnow");
		this.lblSumMsg.text = LocalizationText.GetText("all_change51118");
		this.lblGachaRate.text = LocalizationText.GetText("all_rate");
		this.arLblTab[0].text = LocalizationText.GetText("char_stat");
		this.arLblTab[1].text = LocalizationText.GetText("char_equip");
		this.arLblTab[2].text = LocalizationText.GetText("char_abil");
		this.arLblTabFake[0].text = LocalizationText.GetText("char_stat");
		this.arLblTabFake[1].text = LocalizationText.GetText("char_equip");
		this.arLblTabFake[2].text = LocalizationText.GetText("char_abil");
		this.lblCharInfoReinTitle.text = LocalizationText.GetText("char_reinlv");
		this.lblCharInfoTitleB.text = LocalizationText.GetText("char_statbase");
		this.lblCharInfoTitleC.text = LocalizationText.GetText("char_statchar");
		this.lblNoneBtn.text = LocalizationText.GetText("all_release");
		this.lblBattleBtn.text = LocalizationText.GetText("all_arrange");
		this.lblIllustBtn.text = LocalizationText.GetText("all_detail");
		this.lblSkillTitle.text = LocalizationText.GetText("char_skill");
		this.lblReinResetCon.text = LocalizationText.GetText("msg_resetrein");
		this.lblReinResetBtn.text = LocalizationText.GetText("char_rein_reset");
		this.lblReinBtn.text = LocalizationText.GetText("char_rein");
		this.lblAbilTitle.text = LocalizationText.GetText("abil_special");
		this.lblAbilResetCon.text = LocalizationText.GetText("msg_resetabil");
		this.lblAbilResetBtn.text = LocalizationText.GetText("all_reset");
		this.lblEquipCon.text = LocalizationText.GetText("equip_msg1");
		this.lblBtnEquipSetAll.text = LocalizationText.GetText("char_equipsetall");
		this.lblBtnEquipUnsetAll.text = LocalizationText.GetText("char_equipunsetall");
		this.lblInfoAtk.text = LocalizationText.GetText("all_atk");
		this.lblInfoDef.text = LocalizationText.GetText("all_def");
		this.lblInfoHp.text = LocalizationText.GetText("all_hp");
		this.lblInfoSpd.text = LocalizationText.GetText("all_spd");
		this.lblInfoMov.text = LocalizationText.GetText("all_mov");
		this.lblInfoCrt.text = LocalizationText.GetText("all_crtrate");
		this.lblInfoCrtPow.text = LocalizationText.GetText("all_crtpow");
		this.lblInfoArg.text = LocalizationText.GetText("all_range");
		this.lblInfoAvd.text = LocalizationText.GetText("all_avdrate");
		this.lblInfoDamDec.text = LocalizationText.GetText("all_damdec");
		this.lblCharInfoNoHave.text = LocalizationText.GetText("error_nochar");
		this.lblCharInfoReinTitlePp.text = LocalizationText.GetText("char_reinlv");
		this.lblCharInfoTitleBPp.text = LocalizationText.GetText("char_statbase");
		this.lblCharInfoTitleCPp.text = LocalizationText.GetText("char_statchar");
		this.lblBattleBtnPp.text = LocalizationText.GetText("all_arrange");
		this.lblIllustBtnPp.text = LocalizationText.GetText("all_detail");
		this.lblSkillTitlePp.text = LocalizationText.GetText("char_skill");
		this.lblAbilTitlePp.text = LocalizationText.GetText("abil_special");
		this.lblInfoAtkPp.text = LocalizationText.GetText("all_atk");
		this.lblInfoDefPp.text = LocalizationText.GetText("all_def");
		this.lblInfoHpPp.text = LocalizationText.GetText("all_hp");
		this.lblInfoSpdPp.text = LocalizationText.GetText("all_spd");
		this.lblInfoMovPp.text = LocalizationText.GetText("all_mov");
		this.lblInfoCrtPp.text = LocalizationText.GetText("all_crtrate");
		this.lblInfoCrtPowPp.text = LocalizationText.GetText("all_crtpow");
		this.lblInfoArgPp.text = LocalizationText.GetText("all_range");
		this.lblInfoAvdPp.text = LocalizationText.GetText("all_avdrate");
		this.lblInfoDamDecPp.text = LocalizationText.GetText("all_damdec");
		this.lblEquipBoxTitle.text = LocalizationText.GetText("all_haveebox");
		this.lblEquipBoxOpen.text = LocalizationText.GetText("all_open");
		this.lblEquipGetTitle.text = LocalizationText.GetText("all_getequip");
		this.lblCharNewCon.text = LocalizationText.GetText("char_summonnew");
		this.lblCharPromCon.text = LocalizationText.GetText("char_summondup");
		this.lblCharNewBtnOK.text = LocalizationText.GetText("all_ok");
		this.lblCharNewBtnRetry.text = LocalizationText.GetText("char_moresummon");
		this.lblCharNewBtnShop.text = LocalizationText.GetText("all_goshop");
		this.lblCharNewBtnNoDia.text = LocalizationText.GetText("msg_nodia");
		this.lblStarUpBtnOK.text = LocalizationText.GetText("all_ok");
		this.lblCharStarUpTitle.text = LocalizationText.GetText("prom_title");
		this.lblCharStarUpCntName.text = LocalizationText.GetText("prom_need");
		this.lblCharStarUpCon1.text = LocalizationText.GetText("prom_msg1");
		this.lblCharStarUpCon2.text = LocalizationText.GetText("prom_msg2");
		this.lblCharStarUpCon3.text = LocalizationText.GetText("prom_msg3");
		this.lblCharStarUpOKBtn.text = LocalizationText.GetText("prom_title");
		// This label is the fixed text GET and is not looked up in LocalizationText.
		this.lblStarUpSkillGet0.text = "GET";
		this.lblStoryPopupTitle.text = LocalizationText.GetText("story_title");
		// Both item arrays are null-checked before their loops.
		if (this.arCharBuyItem != null)
		{
			for (int ii = 0; ii < this.arCharBuyItem.Length; ii++)
			{
				this.arCharBuyItem[ii].Localization();
			}
		}
		if (this.arCharEquipItem != null)
		{
			// The loop runs a fixed five times, so it relies on arCharEquipItem holding at least
			// five items, one per equipment slot.
			for (int ii = 0; ii < 5; ii++)
			{
				this.arCharEquipItem[ii].Localization();
			}
		}
	}
	
	/// <summary>
	/// Takes itime elapsed seconds off the shop refresh timer and redraws its label; on the first
	/// call it fetches timer 0 from connectDBMgr, and it does nothing while that timer is still
	/// null.
	/// </summary>
	public void DecreaseTime(int itime)
	{
		if (this.ltCharRefresh == null)
		{
			this.ltCharRefresh = this.connectDBMgr.GetLeftTimeDataOne(0);
		}
		if (this.ltCharRefresh != null)
		{
			// An elapsed time larger than what remains clamps to zero instead of going negative;
			// an itime of zero or less leaves the timer unchanged.
			if (this.ltCharRefresh.LeftTime < itime)
			{
				this.ltCharRefresh.LeftTime = 0;
			}
			else if (itime > 0)
			{
				this.ltCharRefresh.LeftTime -= itime;
			}
			if (this.ltCharRefresh.LeftTime <= 0)
			{
				// The hour field uses #,00, so it always has at least two digits and groups
				// thousands: zero prints (00:00:00).
				this.lblCharRefreshTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", 0, 0, 0);
			}
			else
			{
				// Splits the seconds into fields: 3725 gives 1 hour, 125 seconds left, 2 minutes
				// and 5 seconds, shown as (01:02:05).
				int iHour = 0;
				int iTime = this.ltCharRefresh.LeftTime;
				if (this.ltCharRefresh.LeftTime >= 3600)
				{
					iHour = this.ltCharRefresh.LeftTime / 3600;
					iTime -= iHour * 3600;
				}
				int iMin = iTime / 60;
				int iSec = iTime % 60;
				this.lblCharRefreshTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", iHour, iMin, iSec);
			}
		}
	}
	
	/// <summary>
	/// Persists ltCharRefresh through connectDBMgr, passing bnothread on unchanged.
	/// </summary>
	public void SaveLeftTime(bool bnothread = false)
	{
		this.connectDBMgr.UpdateLeftTimeData(this.ltCharRefresh, bnothread);
	}
	
	/// <summary>
	/// Ticks the refresh timer down by one second per real-time second, so it is not slowed by
	/// Time.timeScale. It skips ticks while the timer is not loaded, and once the timer reaches
	/// zero it stops changing the label. The loop runs until the coroutine is stopped.
	/// </summary>
	protected IEnumerator LoopShowEvent()
	{
		while (true)
		{
			yield return new WaitForSecondsRealtime(1f);
			if (this.ltCharRefresh == null)
			{
				continue;
			}
			if (this.ltCharRefresh.LeftTime > 0)
			{
				this.ltCharRefresh.LeftTime--;
				if (this.ltCharRefresh.LeftTime <= 0)
				{
					this.ltCharRefresh.LeftTime = 0;
					this.lblCharRefreshTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", 0, 0, 0);
				}
				else
				{
					int iHour = 0;
					int iTime = this.ltCharRefresh.LeftTime;
					if (this.ltCharRefresh.LeftTime >= 3600)
					{
						iHour = this.ltCharRefresh.LeftTime / 3600;
						iTime -= iHour * 3600;
					}
					int iMin = iTime / 60;
					int iSec = iTime % 60;
					this.lblCharRefreshTime.text = string.Format("({0:#,00}:{1:00}:{2:00})", iHour, iMin, iSec);
				}
			}
		}
	}
	
	/// <summary>
	/// Takes the character icon atlas from DataMgr and gives it to the star-up and event icons;
	/// CreateItems later reads the stored field for the list rows.
	/// </summary>
	public void LoadAssetCharIcon()
	{
		this.atlasCharIcon = DataMgr.Instance.GetAtlasCharIcon();
		this.ui2dCharStarUpIcon.atlas = this.atlasCharIcon;
		this.ui2dCharStarUpIconAft.atlas = this.atlasCharIcon;
		this.sprEventOpenCharIcon.atlas = this.atlasCharIcon;
	}
	
	/// <summary>
	/// Gives the skill atlas to both skill items of the info panel and of the popup, indexes 0 and
	/// 1, and to the star-up skill icon.
	/// </summary>
	public void LoadAssetSkillIcon()
	{
		this.atlasSkillIcon = DataMgr.Instance.GetAtlasSkillIcon();
		this.arCharSkillItem[0].SetInfo(this.atlasSkillIcon);
		this.arCharSkillItem[1].SetInfo(this.atlasSkillIcon);
		this.arCharSkillItemPp[0].SetInfo(this.atlasSkillIcon);
		this.arCharSkillItemPp[1].SetInfo(this.atlasSkillIcon);
		this.ui2dStarUpSkill0.atlas = this.atlasSkillIcon;
	}
	
	/// <summary>
	/// Hands the gear atlas to every equip item.
	/// </summary>
	public void LoadAssetGearIcon()
	{
		this.atlasGearIcon = DataMgr.Instance.GetAtlasGearIcon();
		for (int ii = 0; ii < this.arCharEquipItem.Length; ii++)
		{
			this.arCharEquipItem[ii].SetAtlas(this.atlasGearIcon);
		}
	}
	
	/// <summary>
	/// Frees the new-character animation; it returns early when iAssetBundleNewChar shows nothing
	/// is held.
	/// </summary>
	public void UnloadAssetNewChar(bool bunloadasset = true)
	{
		if (this.iAssetBundleNewChar < 0)
		{
			return;
		}
		if (this.skAnimator.SkeletonDataAsset != null)
		{
			// The asset name with _SkeletonData removed is passed to DataMgr as the animation name
			// to unload: an asset named Abc_SkeletonData unloads Abc.
			string animname = this.skAnimator.skeletonDataAsset.name.Replace("_SkeletonData", string.Empty);
			// The cached skeleton data is cleared and the reference dropped before DataMgr unloads
			// the asset.
			this.skAnimator.skeletonDataAsset.Clear();
			this.skAnimator.skeletonDataAsset = null;
			DataMgr.Instance.UnloadAssetCharLargeAnim(animname, bunloadasset);
		}
		this.iAssetBundleNewChar = -1;
	}
	
	/// <summary>
	/// bLoading is raised only around a synchronous call, so the guard mainly refuses presses while
	/// setup or a slot purchase holds it.
	/// </summary>
	public void BtnTabNonePressed()
	{
		if (this.bLoading == true)
		{
			return;
		}
		this.bLoading = true;
		this.gameUIMgr.OpenCharNone();
		this.bLoading = false;
	}
	
	public void BtnTabBattlePressed()
	{
		if (this.bLoading == true)
		{
			return;
		}
		this.bLoading = true;
		this.gameUIMgr.CloseCharNone();
		this.bLoading = false;
	}
	
	/// <summary>
	/// Switches the list tab: 0 shows the owned list, 1 shows the battle list, and any other value
	/// shows the owned group without resetting the scroll. Pressing the tab already shown does
	/// nothing.
	/// </summary>
	public void BtnTabPressed(int charstate)
	{
		if (this.iCurTab == charstate)
		{
			return;
		}
		switch (charstate)
		{
			case 0:
				this.goGroupBattle.SetActive(false);
				this.goGroupNone.SetActive(true);
				this.trfTblCharBattle.gameObject.SetActive(false);
				this.trfTblCharNone.gameObject.SetActive(true);
				this.svCharItem.ResetPosition();
				// Rows are counted as (owned - 1) / columns + 1. With 3 columns, 7 owned
				// characters make 3 rows and scrolling stays off, while 10 make 4 rows and
				// scrolling turns on. Zero owned gives -1 / 3 = 0, so one row.
				this.svCharItem.enabled = (((DataMgr.Instance.iHaveCharCnt - 1) / this.tblCharNone.columns) + 1 > 3);
				break;
			case 1:
				this.goGroupBattle.SetActive(true);
				this.goGroupNone.SetActive(false);
				this.trfTblCharBattle.gameObject.SetActive(true);
				this.trfTblCharNone.gameObject.SetActive(false);
				// Any open row menu in the owned list closes when the battle list is shown.
				this.CloseOtherItemMenu();
				this.svCharItem.ResetPosition();
				// The battle list scrolls only with more than three slots.
				this.svCharItem.enabled = (DataMgr.playData.BattleSlot > 3);
				// New badges on owned rows are cleared when the view returns to the battle tab.
				this.ResetNew();
				break;
			default:
				this.goGroupBattle.SetActive(false);
				this.goGroupNone.SetActive(true);
				this.trfTblCharBattle.gameObject.SetActive(false);
				this.trfTblCharNone.gameObject.SetActive(true);
				break;
		}
		// Stored after switching, so the early return at the top can catch a repeat press.
		this.iCurTab = charstate;
		this.ReInitCurTab();
	}
	
	/// <summary>
	/// Only the battle table needs a forced layout when its tab returns.
	/// </summary>
	protected void ReInitCurTab()
	{
		switch (this.iCurTab)
		{
			case 0:
				break;
			case 1:
				this.tblCharBattle.repositionNow = true;
				break;
			default:
				break;
		}
	}
	
	public void BtnNewCharPressed()
	{
		if (this.bLoading == true)
		{
			return;
		}
		this.bLoading = true;
		this.gameUIMgr.OpenCharBuy();
		this.bLoading = false;
	}
	
	/// <summary>
	/// The quoted price is for the current slot count. If diamonds fall short, a popup offers the
	/// diamond shop; otherwise a confirm popup runs ActionAddBattleSlotDia. bLoading drops right
	/// away because both popups return at once.
	/// </summary>
	public void BtnBattleSlotPressed()
	{
		if (this.bLoading == true)
		{
			return;
		}
		this.bLoading = true;
		BigInteger biPrice = DataMgr.Instance.CalcCharSlotPrice(DataMgr.playData.BattleSlot);
		if (DataMgr.playData.GameDia < biPrice)
		{
			this.gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), new System.Action(this.gameUIMgr.GoToShopDia));
		}
		else
		{
			this.gameUIMgr.OpenPopupUseDia(biPrice, new System.Action(this.ActionAddBattleSlotDia));
		}
		this.bLoading = false;
	}
	
	/// <summary>
	/// With no network it shows a message and stops. Otherwise it holds the input cover and
	/// bLoading until SvGetBuySlot ends.
	/// </summary>
	public void ActionAddBattleSlotDia()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
			return;
		}
		this.bLoading = true;
		CoverMgr.CoverHold();
		this.StartCoroutine(this.SvGetBuySlot());
	}
	
	/// <summary>
	/// Waits for the network and for a token refresh, where iRefreshUserToken leaves -1, then asks
	/// the server to buy a slot. It makes up to four attempts (ctry 0 to 3), retrying failed
	/// requests, unparsable replies, unknown error codes and replies without diamond goods. On
	/// success it applies the new slot count and goods, then refreshes the list.
	/// </summary>
	IEnumerator SvGetBuySlot()
	{
		this.gameUIMgr.CheckNetwork();
		while (Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.5f);
		}
		DataMgr.Instance.RefreshUserToken();
		while (DataMgr.Instance.iRefreshUserToken == -1)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.1f);
		}
		SelroLin.JsonCharGoodsData jcgData = null;
		for (int ctry = 0; ctry <= 3; ctry++)
		{
			string access_token = DataMgr.Instance.GetAccessToken();
			// A failed token refresh or an empty token ends at once without a retry, because these
			// values come from DataMgr and another attempt would read them unchanged.
			if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(access_token) == true)
			{
				Debug.Log(DataMgr.Instance.iRefreshUserToken);
				this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			UnityWebRequest request = UnityWebRequest.Get("https://game-server.example/api/v1/data/char/buyslot");
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", access_token);
			request.SetRequestHeader("Content-Type", "application/json");
			yield return request.Send();
			// A transport error or an empty body is retried until the last attempt, which shows a
			// restart message.
			if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
			{
				Debug.Log("Error: RecvDataFromServer");
				request.Dispose();
				if (ctry < 3)
				{
					continue;
				}
				else
				{
					this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				}
			}
			string strResult = request.downloadHandler.text.Trim();
			request.Dispose();
			SelroLin.ReqError toErr = null;
			// Every reply is first read as an error object; if parsing throws, it is treated as no
			// error and goods parsing decides.
			try
			{
				toErr = JsonUtility.FromJson<SelroLin.ReqError>(strResult);
			}
			catch
			{
				;
			}
			if (toErr != null && toErr.errors != null && toErr.errors.code != 0)
			{
				// Code 4 signs out and the popup's action finishes the game; this branch releases
				// the cover but leaves bLoading set. Code 7 reports too few diamonds, and code 9
				// reports invalid data. Any other code is retried.
				switch (toErr.errors.code)
				{
					case 4:
						this.SignOut();
						this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), new System.Action(this.gameUIMgr.GameFinish));
						CoverMgr.CoverRelease();
						yield break;
					case 7:
						this.gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), new System.Action(this.gameUIMgr.GoToShopDia));
						CoverMgr.CoverRelease();
						this.bLoading = false;
						yield break;
					case 9:
						this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"));
						CoverMgr.CoverRelease();
						this.bLoading = false;
						yield break;
					default:
						if (ctry < 3)
						{
							continue;
						}
						else
						{
							Debug.Log(strResult);
							this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
							CoverMgr.CoverRelease();
							this.bLoading = false;
							yield break;
						}
				}
			}
			try
			{
				jcgData = JsonUtility.FromJson<SelroLin.JsonCharGoodsData>(strResult);
			}
			catch (System.Exception toError)
			{
				Debug.Log("ERROR JSON PARSE: " + toError.StackTrace);
				if (ctry < 3)
				{
					continue;
				}
				else
				{
					Debug.Log(strResult);
					this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				}
			}
			// The reply is usable only when it carries goods with a non-empty diamond value.
			if (jcgData == null || jcgData.goods == null || jcgData.goods.GameDia == null || jcgData.goods._GameDia.Length <= 0)
			{
				if (ctry < 3)
				{
					continue;
				}
				else
				{
					Debug.Log(strResult);
					this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				}
			}
			// A valid reply leaves the retry loop with jcgData set.
			break;
		}
		// The server's new slot count arrives in charData.ID.
		DataMgr.playData.BattleSlot = jcgData.charData.ID;
		// The price logged is for the slot just bought: with 4 slots before, the server returns 5,
		// and CalcCharSlotPrice(4) is the price BtnBattleSlotPressed quoted.
		BigInteger biPrice = DataMgr.Instance.CalcCharSlotPrice(DataMgr.playData.BattleSlot - 1);
		AnalyticsMgr.EventUseDia("CharSlot", biPrice);
		// Currency balances are replaced with the server's goods, not adjusted locally.
		this.gameMgr.SetGoods(jcgData.goods);
		this.ReInitEmptyItems();
		this.SetBtnBattleSlot();
		// The scroll moves to the bottom only after the table has laid out its new filler.
		this.StartCoroutine(this.UpdateListAfter());
		CoverMgr.CoverRelease();
		this.bLoading = false;
	}
	
	/// <summary>
	/// Shows battle members against slots, for example 3 / 5, and the price of the next slot.
	/// </summary>
	protected void SetBtnBattleSlot()
	{
		this.lblBattleCnt.text = string.Format("{0:#,0} / {1:#,0}", DataMgr.Instance.iCharBattleList.Count, DataMgr.playData.BattleSlot);
		this.lblBtnBattleSlot.text = DataMgr.Instance.CalcCharSlotPrice(DataMgr.playData.BattleSlot).ToStringFormatComma();
		this.tblBtnBattleSlot.repositionNow = true;
		// Detaching and then reattaching appends the button as the table's last child. At eight or
		// more slots it stays under trfInvisible, so no further slot can be bought from the list.
		this.trfBtnBattleSlot.SetParent(this.trfInvisible);
		if (DataMgr.playData.BattleSlot < 8)
		{
			this.trfBtnBattleSlot.SetParent(this.trfTblCharBattle);
		}
		this.tblCharBattle.repositionNow = true;
	}
	
	/// <summary>
	/// Waits for the end of this frame and one more frame so the table's reposition is done before
	/// the scroll view measures and jumps to the bottom.
	/// </summary>
	protected IEnumerator UpdateListAfter()
	{
		yield return YieldInstructionCache.WaitForEndOfFrame;
		yield return null;
		this.svCharItem.enabled = (DataMgr.playData.BattleSlot > 3);
		this.svCharItem.ResetPositionBottom();
	}
	
	public void OpenItemMenu(int index)
	{
		this.iCurCharMenu = index;
	}
	
	public void CloseItemMenu(int index)
	{
		if (this.iCurCharMenu == index)
		{
			this.iCurCharMenu = -1;
		}
	}
	
	/// <summary>
	/// Closes the menu of the row in iCurCharMenu, doing nothing for -1, an out-of-range index or a
	/// missing row.
	/// </summary>
	public void CloseOtherItemMenu()
	{
		if (this.iCurCharMenu < 0 || this.iCurCharMenu >= this.charNoneItemList.Length || this.charNoneItemList[this.iCurCharMenu] == null)
		{
			return;
		}
		this.charNoneItemList[this.iCurCharMenu].CloseMenu();
	}
	
	/// <summary>
	/// True only when iCurCharMenu names an existing owned-list row; the same bounds as
	/// CloseOtherItemMenu apply.
	/// </summary>
	public bool IsOtherItemMenu()
	{
		if (this.iCurCharMenu < 0 || this.iCurCharMenu >= this.charNoneItemList.Length || this.charNoneItemList[this.iCurCharMenu] == null)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// iNewList holds roster indexes into charNoneItemList; each one loses its new badge, then the
	/// list empties.
	/// </summary>
	private void ResetNew()
	{
		if (this.iNewList == null || this.iNewList.Count < 1 || this.charNoneItemList == null)
		{
			return;
		}
		for (int ii = 0; ii < this.iNewList.Count; ii++)
		{
			this.charNoneItemList[this.iNewList[ii]].SetNew(false);
		}
		this.iNewList.Clear();
	}
	
	public void SetMoveToFirst()
	{
		this.bMoveToFirst = true;
	}
	
	/// <summary>
	/// One-shot: the flag is cleared before the scroll reset is started.
	/// </summary>
	public void CheckMoveToFirst()
	{
		if (this.bMoveToFirst)
		{
			this.bMoveToFirst = false;
			this.StartCoroutine(this.MoveToFirst());
		}
	}
	
	/// <summary>
	/// Waits one frame so the list's layout settles before the scroll returns to the top.
	/// </summary>
	private IEnumerator MoveToFirst()
	{
		yield return null;
		this.svCharItem.ResetPosition();
	}
	
	/// <summary>
	/// Makes five battle-list fillers named with 999 prefixes; real rows begin with a star field of
	/// 000 to 006, so in name order the fillers come after every real row.
	/// </summary>
	protected void CreateEmptyItems()
	{
		this.goEmptyItemList = new GameObject[5];
		for (int ii = 0; ii < this.goEmptyItemList.Length; ii++)
		{
			this.goEmptyItemList[ii] = UnityEngine.Object.Instantiate<GameObject>(this.prfEmptyItem);
			this.goEmptyItemList[ii].name = string.Format("{0:000}{1:000}_{2:000000}_{3:000}", new object[]
			{
				999,
				999,
				999999L,
				ii
			});
			this.goEmptyItemList[ii].transform.SetParent(this.trfTblCharBattle);
			this.goEmptyItemList[ii].transform.localScale = Vector3.one;
			// The filler gets this manager, the method name BtnTabNonePressed and the click sound.
			this.goEmptyItemList[ii].GetComponent<EmptyItem>().SetEmptyMethod(this, "BtnTabNonePressed", this.asCommon);
			this.goEmptyItemList[ii].GetComponent<EmptyItem>().Localization();
			// Filler ii stands for battle slot ii + 3 and shows when that slot is unlocked but
			// empty. With 4 characters in battle and 6 slots, slots 4 and 5 (ii 1 and 2) show,
			// while slot 3 is taken and slot 6 is locked.
			int slotNum = ii + 3;
			this.goEmptyItemList[ii].SetActive(slotNum >= DataMgr.Instance.iCharBattleList.Count && slotNum < DataMgr.playData.BattleSlot);
		}
	}
	
	/// <summary>
	/// Recomputes filler visibility with the same slot rule as CreateEmptyItems after the slot
	/// count or battle roster changes.
	/// </summary>
	protected void ReInitEmptyItems()
	{
		for (int ii = 0; ii < this.goEmptyItemList.Length; ii++)
		{
			int slotNum = ii + 3;
			this.goEmptyItemList[ii].SetActive(slotNum >= DataMgr.Instance.iCharBattleList.Count && slotNum < DataMgr.playData.BattleSlot);
		}
	}
	
	/// <summary>
	/// Pads the last row of the owned list with fillers. With 4 columns and 6 owned, iShow is 2, so
	/// fillers 2 and 3 show and 8 cells fill two rows; with 8 owned the remainder is 0, iShow
	/// becomes 4 and no filler shows.
	/// </summary>
	protected void ReInitEmptyNoneItems()
	{
		if (this.goEmptyNoneItemList == null)
		{
			return;
		}
		int iShow = DataMgr.Instance.iHaveCharCnt % this.tblCharNone.columns;
		if (iShow < 1)
		{
			iShow = this.tblCharNone.columns;
		}
		for (int ii = 0; ii < this.goEmptyNoneItemList.Length; ii++)
		{
			// Only the first tblCharNone.columns entries exist, so the first null ends the loop.
			if (this.goEmptyNoneItemList[ii] == null)
			{
				break;
			}
			this.goEmptyNoneItemList[ii].SetActive(ii >= iShow);
		}
		this.tblCharNone.repositionNow = true;
	}
	
	/// <summary>
	/// Tracks the battle character (CharState 1) whose row name sorts lowest, compared without
	/// case. With no index it rescans the whole roster; with an index it only compares that one
	/// candidate against the current best. Since names start with 6 minus CurStar, a 5-star row
	/// (001) beats a 3-star row (003); ties fall to base star, then rein step, then ID.
	/// </summary>
	private void CheckBattleOrder(int index = -1)
	{
		if (index < 0)
		{
			if (this.charItemList == null)
			{
				return;
			}
			this.iFirstBattleChar = -1;
			for (int ii = 0; ii < this.charItemList.Length; ii++)
			{
				if (DataMgr.Instance.charDataList[ii].CharState != 1)
				{
					continue;
				}
				if (this.iFirstBattleChar < 0)
				{
					this.iFirstBattleChar = ii;
				}
				else if (string.Compare(this.charItemList[this.iFirstBattleChar].gameObject.name, this.charItemList[ii].gameObject.name, true) > 0)
				{
					this.iFirstBattleChar = ii;
				}
			}
		}
		else
		{
			if (DataMgr.Instance.charDataList[index].CharState != 1)
			{
				return;
			}
			if (this.iFirstBattleChar < 0)
			{
				this.iFirstBattleChar = index;
			}
			else if (string.Compare(this.charItemList[this.iFirstBattleChar].gameObject.name, this.charItemList[index].gameObject.name, true) > 0)
			{
				this.iFirstBattleChar = index;
			}
		}
	}
	
	/// <summary>
	/// For each roster entry it creates an owned-list row and a battle-list row under the same
	/// name, fills both with name, types, stars, stats and level-up price, and shows only owned
	/// characters. It then makes one owned-list filler per table column, lays out the battle table
	/// and updates the level-up-all button.
	/// </summary>
	protected void CreateItems()
	{
		this.charItemList = new CharItem[DataMgr.Instance.charDataList.Length];	// BATTLE
		this.charNoneItemList = new CharItem[DataMgr.Instance.charDataList.Length];	// NONE
		this.biPriceList = new BigInteger[DataMgr.Instance.charDataList.Length];
		this.biPrice10List = new BigInteger[DataMgr.Instance.charDataList.Length];
		this.biPrice100List = new BigInteger[DataMgr.Instance.charDataList.Length];
		for (int ii = 0; ii < DataMgr.Instance.charDataList.Length; ii++)
		{
			GameObject nInstItem = UnityEngine.Object.Instantiate<GameObject>(this.prfCharNoneItem);
			// The name sorts rows by current star, then base star, then rein step, all descending,
			// then by ID: CurStar 6 gives 000 and ReinStep 5 gives 999994.
			nInstItem.name = string.Format("{0:000}{1:000}_{2:000000}_{3:000}", new object[]
			{
				(6 - DataMgr.Instance.charDataList[ii].CurStar),
				(6 - DataMgr.Instance.charDataList[ii].BaseStar),
				(999999L - DataMgr.Instance.charDataList[ii].ReinStep),
				DataMgr.Instance.charDataList[ii].ID
			});
			this.charNoneItemList[ii] = nInstItem.GetComponent<CharItem>();
			this.charNoneItemList[ii].transform.SetParent(this.trfTblCharNone);
			this.charNoneItemList[ii].transform.localScale = Vector3.one;
			this.charNoneItemList[ii].SetIndex(ii);
			this.charNoneItemList[ii].SetCharMgr(this);
			this.charNoneItemList[ii].Localization();
			this.charNoneItemList[ii].SetSound(this.asLvUp, this.asCommon);
			GameObject instItem = UnityEngine.Object.Instantiate<GameObject>(this.prfCharItem);
			instItem.name = nInstItem.name;
			this.charItemList[ii] = instItem.GetComponent<CharItem>();
			this.charItemList[ii].transform.SetParent(this.trfTblCharBattle);
			this.charItemList[ii].transform.localScale = Vector3.one;
			this.charItemList[ii].SetIndex(ii);
			this.charItemList[ii].SetCharMgr(this);
			this.charItemList[ii].Localization();
			this.charItemList[ii].SetSound(this.asLvUp, this.asCommon);
			int iWType = DataMgr.Instance.charDataList[ii].WType;
			int iCType = DataMgr.Instance.charDataList[ii].CType;
			int iPType = DataMgr.Instance.charDataList[ii].PType;
			this.charNoneItemList[ii].SetInfo(DataMgr.Instance.charDataList[ii].Name, iWType, iCType, iPType, DataMgr.Instance.charDataList[ii].CurStar);
			this.charNoneItemList[ii].SetStat(DataMgr.Instance.charDataList[ii].ReinStep, DataMgr.Instance.charDataList[ii].Level);
			this.charNoneItemList[ii].SetCharState(DataMgr.Instance.charDataList[ii].CharState);
			// Duplicates needed for the next promotion come from arW_DupProm[BaseStar][CurStar].
			// The lookup happens before the CurStar < 6 test, so each row of that table must also
			// cover index 6.
			int tonextprom = DataMgr.constData.arW_DupProm[(int)DataMgr.Instance.charDataList[ii].BaseStar][(int)DataMgr.Instance.charDataList[ii].CurStar];
			bool bprom = DataMgr.Instance.charDataList[ii].CurStar < 6 && DataMgr.Instance.charDataList[ii].CharCount >= tonextprom;
			this.charNoneItemList[ii].SetProm(bprom);
			// Without a loaded atlas the rows are given only the icon path.
			if (this.atlasCharIcon != null)
			{
				this.charNoneItemList[ii].SetInfo(this.atlasCharIcon, DataMgr.Instance.charDataList[ii].Path);
				this.charItemList[ii].SetInfo(this.atlasCharIcon, DataMgr.Instance.charDataList[ii].Path);
			}
			else
			{
				this.charNoneItemList[ii].SetInfo(DataMgr.Instance.charDataList[ii].Path);
				this.charItemList[ii].SetInfo(DataMgr.Instance.charDataList[ii].Path);
			}
			this.charItemList[ii].SetInfo(DataMgr.Instance.charDataList[ii].Name, iWType, iCType, iPType, DataMgr.Instance.charDataList[ii].CurStar);
			// Shown attack, defence and HP are the current values scaled by the character's
			// ability percentages from AAtkMgr, ADefMgr and AHpMgr.
			this.charItemList[ii].SetStat(
				DataMgr.Instance.charDataList[ii].ReinStep,
				DataMgr.Instance.charDataList[ii].Level,
				BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[ii].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(ii)).ToStringFormat(),
				BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[ii].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(ii)).ToStringFormat(),
				BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[ii].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(ii)).ToStringFormat()
			);
			this.charItemList[ii].SetProm(bprom);
			// The x1 level-up price is the current price scaled by the discount percent from
			// CPriceMgr.
			this.biPriceList[ii] = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[ii].CurPrice, Singleton<CPriceMgr>.Instance.GetDecPercent());
			this.biPrice10List[ii] = 0L;
			this.biPrice100List[ii] = 0L;
			this.charItemList[ii].SetPrice(this.biPriceList[ii].ToStringFormat(), "0", "0");
			// The first flag tells whether gold covers the x1 price; the x10 and x100 flags start
			// false, and the last tells whether the level is below the cap for the current star.
			this.charItemList[ii].SetBtnLvUp((DataMgr.playData.GameGold >= this.biPriceList[ii]), false, false, (DataMgr.Instance.charDataList[ii].Level < (long)DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[ii].CurStar]));
			// Level above zero marks an owned character. Its battle row shows only while CharState
			// is 1, and it is offered to CheckBattleOrder; unowned characters have both rows
			// hidden.
			if (DataMgr.Instance.charDataList[ii].Level > 0L)
			{
				this.charNoneItemList[ii].gameObject.SetActive(true);
				this.charItemList[ii].gameObject.SetActive(DataMgr.Instance.charDataList[ii].CharState == 1);
				this.CheckBattleOrder(ii);
			}
			else
			{
				this.charNoneItemList[ii].gameObject.SetActive(false);
				this.charItemList[ii].gameObject.SetActive(false);
			}
		}
		this.goEmptyNoneItemList = new GameObject[DataMgr.Instance.charDataList.Length];
		for (int ii = 0; ii < this.tblCharNone.columns; ii++)
		{
			this.goEmptyNoneItemList[ii] = UnityEngine.Object.Instantiate<GameObject>(this.prfEmptytNoneItem);
			this.goEmptyNoneItemList[ii].name = string.Format("{0:000}{1:000}_{2:000000}_{3:000}", new object[]
			{
				999,
				999,
				999999L,
				ii
			});
			this.goEmptyNoneItemList[ii].transform.SetParent(this.trfTblCharNone);
			this.goEmptyNoneItemList[ii].transform.localScale = Vector3.one;
		}
		this.tblCharBattle.repositionNow = true;
		this.svCharItem.ResetPosition();
		// Runs after every price entry is filled in.
		this.SetAllLvUp();
	}
}
