/*
 * Runs the screen where characters are placed into numbered slots, shown in detail, and later
 * removed from them, and keeps the resulting stat bonuses up to date. Slot state lives in
 * DataMgr.kanoData.arSlot: a value of 0 or more is a character ID, -1 is an open empty slot, and
 * anything lower is a locked slot. ReInitKano and ReInitKanoIndex rebuild the slot widgets and the
 * open and filled counters from that array. Buying a slot, placing a character and removing one
 * each run a server coroutine that refreshes the token, retries, replaces kanoData with the reply,
 * and then updates widgets, bonuses, the local DB and the battle roster. Placing and removing then
 * play a scripted scene that waits for a pen press and can be skipped through bStopKanoSayo.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using System.Text;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Spine.Unity;
using LitJson;
using DarkTonic.MasterAudio;
using Firebase.Auth;
using ScottGarland;

public class KanoMgr : MonoBehaviour
{
	/// <summary>
	/// Each request loop runs i from 0 to I_RETRY inclusive, so a request gets up to four attempts.
	/// Once the last attempt fails, the coroutine shows an error popup.
	/// </summary>
	protected const int I_RETRY = 3;
	
	[Header("Manager Component")]
	[SerializeField] protected ConnectDBMgr connectDBMgr  = null;
	[SerializeField] protected GameMgr gameMgr  = null;
	[SerializeField] protected BattleMgr battleMgr  = null;
	[SerializeField] protected GameUIMgr gameUIMgr  = null;

	[Space(5)][Header("Kano")]
	[SerializeField] protected KanoItem[] arKanoItem = null;
	/// <summary>
	/// Holds the small slot icons. They are refreshed immediately by ReInitKanoIndex, while
	/// arKanoItem waits for CheckKano.
	/// </summary>
	[SerializeField] protected KanoIndexItem[] arKanoIndexItem = null;
	/// <summary>
	/// Labels 1 to 5 follow a fixed effect order: QGold, ReinPoint, AtkDefHp, ReinStage, SRate. The
	/// same order is used for the Title, Cur and Set label groups.
	/// </summary>
	[SerializeField] protected UILabel lblKanoBonus1 = null;
	[SerializeField] protected UILabel lblKanoBonus2 = null;
	[SerializeField] protected UILabel lblKanoBonus3 = null;
	[SerializeField] protected UILabel lblKanoBonus4 = null;
	[SerializeField] protected UILabel lblKanoBonus5 = null;
	[SerializeField] protected UILabel lblKanoBonus1Title = null;
	[SerializeField] protected UILabel lblKanoBonus2Title = null;
	[SerializeField] protected UILabel lblKanoBonus3Title = null;
	[SerializeField] protected UILabel lblKanoBonus4Title = null;
	[SerializeField] protected UILabel lblKanoBonus5Title = null;

	[Space(5)][Header("Kano Cur")]
	[SerializeField] protected GameObject[] arGoKanoStar = null;
	[SerializeField] protected UILabel kanoName = null;
	[SerializeField] protected UISprite kanoSkIcon = null;
	[SerializeField] protected UILabel kanoSkName = null;
	[SerializeField] protected UILabel kanoSkLevel = null;
	[SerializeField] protected UILabel KanoSkType = null;
	[SerializeField] protected UILabel kanoSkCon = null;
	[SerializeField] protected Animator animKano = null;
	[SerializeField] protected SkeletonAnimator skAnimKano = null;
	[SerializeField] protected UILabel lblKanoCurBonus1 = null;
	[SerializeField] protected UILabel lblKanoCurBonus2 = null;
	[SerializeField] protected UILabel lblKanoCurBonus3 = null;
	[SerializeField] protected UILabel lblKanoCurBonus4 = null;
	[SerializeField] protected UILabel lblKanoCurBonus5 = null;
	[SerializeField] protected UILabel lblKanoCurBonus1Title = null;
	[SerializeField] protected UILabel lblKanoCurBonus2Title = null;
	[SerializeField] protected UILabel lblKanoCurBonus3Title = null;
	[SerializeField] protected UILabel lblKanoCurBonus4Title = null;
	[SerializeField] protected UILabel lblKanoCurBonus5Title = null;
	/// <summary>
	/// Only one of these two buttons is active at a time. OpenKanoCur chooses between them with its
	/// bkano flag.
	/// </summary>
	[SerializeField] protected GameObject goBtnKanoCurKano = null;
	[SerializeField] protected GameObject goBtnKanoCurSayo = null;
	
	[Space(5)][Header("Kano Char")]
	[SerializeField] protected UIReuseScrollView svKanoChar = null;
	[SerializeField] protected UIReuseGrid rgridKanoChar = null;
	[SerializeField] protected AudioSource asCommon = null;
	[SerializeField] protected UILabel lblKanoCnt = null;
	[SerializeField] protected UILabel lblKanoSetBonus1 = null;
	[SerializeField] protected UILabel lblKanoSetBonus2 = null;
	[SerializeField] protected UILabel lblKanoSetBonus3 = null;
	[SerializeField] protected UILabel lblKanoSetBonus4 = null;
	[SerializeField] protected UILabel lblKanoSetBonus5 = null;
	[SerializeField] protected UILabel lblKanoCntTitle = null;
	[SerializeField] protected UILabel lblKanoSetBonus1Title = null;
	[SerializeField] protected UILabel lblKanoSetBonus2Title = null;
	[SerializeField] protected UILabel lblKanoSetBonus3Title = null;
	[SerializeField] protected UILabel lblKanoSetBonus4Title = null;
	[SerializeField] protected UILabel lblKanoSetBonus5Title = null;
	[SerializeField] protected UILabel lblKanoNoChar = null;
	/// <summary>
	/// Set on the first OpenKanoSet, once the grid cells exist and hold data. RemoveKanoChar,
	/// ReInitKanoChar(int) and AddKanoChar return early until then, because there are no rows to
	/// change yet.
	/// </summary>
	bool bInit = false;
	/// <summary>
	/// Set by SetReInitChar. The next OpenKanoSet then refreshes the existing rows through
	/// ReInitKanoChar instead of rebuilding them.
	/// </summary>
	bool bReInit = false;
	
	[Space(5)][Header("Kano Sayo")]
	[SerializeField] UI2DSprite sprKanoBG = null;
	[SerializeField] UI2DSprite sprKanoChar = null;
	[SerializeField] TweenAlpha twaKanoChar = null;
	[SerializeField] GameObject goBtnKanoSkip = null;
	[SerializeField] GameObject goKanoMsg = null;
	[SerializeField] UILabel lblKanoName = null;
	[SerializeField] UILabel lblKanoText = null;
	[SerializeField] UIPanel pnKanoPen = null;
	[SerializeField] TweenAlpha twaKanoPen = null;
	[SerializeField] UILabel lblKanoPen = null;
	[SerializeField] DraggablePen draggablePen = null;
	[SerializeField] TweenScale twsKanoPenLine = null;
	[SerializeField] ParticleSystem ptcKanoRose = null;
	[SerializeField] UIPanel pnSayoPen = null;
	[SerializeField] TweenAlpha twaSayoPen = null;
	[SerializeField] UILabel lblSayoPen = null;
	[SerializeField] UILabel lblKanoEnd = null;
	[SerializeField] UILabel lblSayoEnd = null;
	[SerializeField] UILabel lblSayoEnd2 = null;
	[SerializeField] UIPanel pnKanoEnd = null;
	[SerializeField] TweenAlpha twaKanoEnd = null;
	[SerializeField] GameObject goKanoEnd = null;
	[SerializeField] GameObject goSayoEnd = null;
	[SerializeField] UISprite sprSayoCov = null;
	[SerializeField] TweenAlpha twaSayoCov = null;
	[SerializeField] AudioSource asKanoSayo = null;
	/// <summary>
	/// True while a scene waits for the pen press. KanoPenPressed clears it, and both scenes spin
	/// on it in 0.1 second steps.
	/// </summary>
	bool bKanoPenWait = false;
	/// <summary>
	/// Skip request. Scene loops poll it every 0.1 seconds and hand over to StopShowKanoSayo when
	/// they see it.
	/// </summary>
	bool bStopKanoSayo = false;
	/// <summary>
	/// True from the start of ShowKano or ShowSayo until the scene or PostStopShowKanoSayo
	/// finishes. IsKanoShowing reports it.
	/// </summary>
	bool bShowing = false;

	[Space(5)][Header("Help")]
	[SerializeField] protected UILabel lblKanoHelpTitle = null;
	[SerializeField] protected UISprite sprKanoHelp = null;

	/// <summary>
	/// Starts true and is cleared at the end of Start, so the handlers that check it ignore presses
	/// until setup is done. Later it marks a purchase, placement or removal in progress.
	/// </summary>
	protected bool bLoading = true;
	/// <summary>
	/// Starts true, so the first CheckKano builds the large slot widgets.
	/// </summary>
	bool bReInitKano = true;
	/// <summary>
	/// Slot index last pressed while it held a character. BtnSayoPressed and ActionSayoDia act on
	/// this slot.
	/// </summary>
	int iSelectedKano = -1;
	/// <summary>
	/// Grid row chosen in CharSelected. BtnKanoPressed places the character on this row.
	/// </summary>
	int iSelectedItem = -1;
	/// <summary>
	/// charDataList index last shown by OpenKanoCur. Voice playback and voice unloading use it.
	/// </summary>
	int iCurKanoChar = -1;
	
	UIAtlas atlasCharIcon;
	UIAtlas atlasCharHexIcon;
	UIAtlas atlasSkillIcon;
	
// 	Start: 시작 부분
	void Awake()
	{
		// Set here, before any Start runs, so input that arrives before setup finishes is ignored.
		bLoading = true;
	}
	
	void Start()
	{
		// Atlases must be loaded first, because InitKano passes atlasCharIcon and atlasCharHexIcon
		// to every slot item. Start then fills only the small slot icons and the counters. The
		// large slot items are filled later, when CheckKano runs.
		LoadAssetCharIcon();
		
		InitKano();
		ReInitKanoIndex();
		// Pushes the totals of the current slots into the stat managers, so the bonuses apply even
		// before the screen is opened.
		SetKanoBonus();

		Localization();

		//help
		sprKanoHelp.atlas = DataMgr.Instance.GetAtlasPopupInfo();
		sprKanoHelp.spriteName = "img_pkano";

		bLoading = false;
	}
	
	/// <summary>
	/// Sets every static label on the screen. The Set and Cur bonus titles copy the main titles, so
	/// all three panels show the same effect names.
	/// </summary>
	public void Localization()
	{
		lblKanoPen.text = LocalizationText.GetText("kano_pen");
		lblSayoPen.text = LocalizationText.GetText("sayo_pen");
		lblKanoCntTitle.text = LocalizationText.GetText("kano_cur");
		lblKanoNoChar.text = LocalizationText.GetText("kano_nochar");
		// Each title key is looked up in Global.arEFC_TextColon, using the EFC value as the array
		// index.
		lblKanoBonus1Title.text = LocalizationText.GetText(Global.arEFC_TextColon[(int)EFC.QGold]);
		lblKanoBonus2Title.text = LocalizationText.GetText(Global.arEFC_TextColon[(int)EFC.ReinPoint]);
		lblKanoBonus3Title.text = LocalizationText.GetText(Global.arEFC_TextColon[(int)EFC.AtkDefHp]);
		lblKanoBonus4Title.text = LocalizationText.GetText(Global.arEFC_TextColon[(int)EFC.ReinStage]);
		lblKanoBonus5Title.text = LocalizationText.GetText(Global.arEFC_TextColon[(int)EFC.SRate]);
		lblKanoSetBonus1Title.text = lblKanoBonus1Title.text;
		lblKanoSetBonus2Title.text = lblKanoBonus2Title.text;
		lblKanoSetBonus3Title.text = lblKanoBonus3Title.text;
		lblKanoSetBonus4Title.text = lblKanoBonus4Title.text;
		lblKanoSetBonus5Title.text = lblKanoBonus5Title.text;
		lblKanoCurBonus1Title.text = lblKanoBonus1Title.text;
		lblKanoCurBonus2Title.text = lblKanoBonus2Title.text;
		lblKanoCurBonus3Title.text = lblKanoBonus3Title.text;
		lblKanoCurBonus4Title.text = lblKanoBonus4Title.text;
		lblKanoCurBonus5Title.text = lblKanoBonus5Title.text;

		lblKanoHelpTitle.text = LocalizationText.GetText("help_kanotitle");
	}

	
// 	Load: 로딩
	public void LoadAssetCharIcon()
	{
		atlasCharIcon = DataMgr.Instance.GetAtlasCharIcon();
		atlasCharHexIcon = DataMgr.Instance.GetAtlasCharHexIcon();
		atlasSkillIcon = DataMgr.Instance.GetAtlasSkillIcon();
		kanoSkIcon.atlas = atlasSkillIcon;
	}

	/// <summary>
	/// Frees the scene background and the scene assets. It is called when a scene finishes or is
	/// stopped.
	/// </summary>
	public void UnloadAssetKano()
	{
		DataMgr.Instance.UnloadKanoSayoBG();
		DataMgr.Instance.UnloadKano();
	}
	
// 	Kano: 씨아만
	public void CheckKano()
	{
		if(bReInitKano)
			ReInitKano();
	}
	
	/// <summary>
	/// The slot value picks the action. For example, with arSlot {1203, -1, -2}, index 0 opens the
	/// detail popup for ID 1203 in removal mode, index 1 opens the character grid, and index 2
	/// offers to buy the slot.
	/// </summary>
	public void KanoItemPressed(int index)
	{
		if(DataMgr.kanoData.arSlot[index] >= 0)
		{
			// Remembers the slot so that a later BtnSayoPressed knows which character to remove.
			iSelectedKano = index;
			OpenKanoCur(DataMgr.Instance.CharIDToIndex(DataMgr.kanoData.arSlot[index]), false);
		}
		else if(DataMgr.kanoData.arSlot[index] == -1)
		{
			OpenKanoSet();
		}
		else
		{
			OpenKanoLock();
		}
	}

	/// <summary>
	/// Checks the diamond balance against PRICE_KanoSlot on the device before asking for
	/// confirmation. The server checks again and answers with code 7 in SvGetBuySlot. Confirming
	/// runs ActionAddKanoSlotDia.
	/// </summary>
	public void OpenKanoLock()
	{
		if(bLoading)
			return;

		bLoading = true;

		BigInteger price = (BigInteger)(DataMgr.constData.PRICE_KanoSlot);
		if(DataMgr.playData.GameDia < price)
		{
			gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1,
				LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"),
				gameUIMgr.GoToShopDia, null);
		}
		else
		{
			gameUIMgr.OpenPopupUseDia(price, ActionAddKanoSlotDia, null, null);
		}

		bLoading = false;
	}
	
	/// <summary>
	/// On the first call, InitData(null) creates the reusable cells, each cell is wired to this
	/// manager, and CreateKanoCharDatas fills the rows. Later calls refresh the rows only if
	/// SetReInitChar was called in between. Each call resets the bonus preview with -1.
	/// </summary>
	public void OpenKanoSet()
	{
		gameUIMgr.OpenPopupKanoSet();
		
		if(!bInit)
		{
			bInit = true;
			
			rgridKanoChar.InitData(null);
			
			// Every cell must be a KanoCharItem. A cell of any other type gives null from the as
			// cast.
			for(int i = 0; i < rgridKanoChar.CellListData.Length; i ++)
			{
				KanoCharItem kanoCharItem = rgridKanoChar.CellListData[i] as KanoCharItem;
				kanoCharItem.SetKanoMgr(this);
				kanoCharItem.SetSound(asCommon);
				kanoCharItem.SetAtlas(atlasCharIcon);
			}
			
			CreateKanoCharDatas();
		}
		else if(bReInit)
		{
			ReInitKanoChar();
		}

		SetKanoBonusCur(-1);
	}

	/// <summary>
	/// charindex is a position in charDataList, not a character ID. When bkano is true the popup
	/// comes from the grid and offers placing; when false it comes from a slot and offers removal.
	/// </summary>
	public void OpenKanoCur(int charindex, bool bkano)
	{
		gameUIMgr.OpenPopupKanoCur();
		
		goBtnKanoCurKano.SetActive(bkano);
		goBtnKanoCurSayo.SetActive(!bkano);
		
		iCurKanoChar = charindex;
		int skillindex = DataMgr.Instance.charDataList[charindex].KanoSkill;
		
		kanoName.text = DataMgr.Instance.charDataList[charindex].Name;
		
		if(skillindex >= 0)
		{
			kanoSkIcon.spriteName = DataMgr.Instance.skillDataList[skillindex].Path;
			kanoSkName.text = DataMgr.Instance.skillDataList[skillindex].Name;
			// The skill is always shown at level 1, and the skill description text uses that same
			// level.
			int iLevel = 1;
			kanoSkLevel.text = $"Lv.{iLevel:#,0}";
			// A skill Type of 0 is shown as passive; any other value is shown as active.
			KanoSkType.text = LocalizationText.GetText(DataMgr.Instance.skillDataList[skillindex].Type == 0 ? "all_passive" : "all_active");
			kanoSkCon.text = Singleton<StringMgr>.Instance.GetSkillText(skillindex, iLevel);
		}
		else
		{
			kanoSkIcon.spriteName = "trans";
			kanoSkName.text = "-";
			kanoSkLevel.text = string.Empty;
			KanoSkType.text = string.Empty;
			kanoSkCon.text ="-";
		}
		
		// For example, with CurStar 6 and seven star objects, the first six are shown and the
		// seventh is hidden.
		int iStar = DataMgr.Instance.charDataList[charindex].CurStar;
		for(int i = 0; i < arGoKanoStar.Length; i ++)
		{
			arGoKanoStar[i].SetActive(i < iStar);
		}
		
		// Preloads the voices, so BtnKanoVoicePressed can pick a clip. CloseKanoCur unloads them
		// again.
		DataMgr.Instance.PreloadAssetVoice(DataMgr.Instance.charDataList[charindex].Path);
		
		SkeletonDataAsset skdata = DataMgr.Instance.GetSkDataCharLargeAnim(DataMgr.Instance.charDataList[charindex].Path);
		RuntimeAnimatorController animCont = DataMgr.Instance.GetControllerCharLargeAnim(DataMgr.Instance.charDataList[charindex].Path);
		
		animKano.runtimeAnimatorController = animCont;
		
		// Releases the skeleton asset of the previously shown character before assigning the new
		// one. The asset name, with "_SkeletonData" removed, is the path that
		// UnloadAssetCharLargeAnim expects.
		if(skAnimKano.SkeletonDataAsset != null)
		{
			string strpath = skAnimKano.skeletonDataAsset.name.Replace("_SkeletonData",string.Empty);
			
			// The asset is cleared and detached from the component before it is unloaded.
			skAnimKano.skeletonDataAsset.Clear();
			skAnimKano.skeletonDataAsset = null;
			
			DataMgr.Instance.UnloadAssetCharLargeAnim(strpath, true);
		}
			
		skAnimKano.skeletonDataAsset = skdata;
		// Initialize(true) rebuilds the skeleton from the new asset. Rebind resets the Animator so
		// that it uses the controller assigned above.
		skAnimKano.Initialize(true);
		
		animKano.Rebind();

		// P0 turns a fraction into a whole percent. For example, 0.15 is shown as +15%; the exact
		// spacing and sign depend on the current culture.
		lblKanoCurBonus1.text = string.Format("+{0:P0}", DataMgr.Instance.CalcKanoEfcCur(EFC.QGold, charindex));
		lblKanoCurBonus2.text = string.Format("+{0:P0}", DataMgr.Instance.CalcKanoEfcCur(EFC.ReinPoint, charindex));
		lblKanoCurBonus3.text = string.Format("+{0:P0}", DataMgr.Instance.CalcKanoEfcCur(EFC.AtkDefHp, charindex));
		lblKanoCurBonus4.text = string.Format("+{0:P0}", DataMgr.Instance.CalcKanoEfcCur(EFC.ReinStage, charindex));
		lblKanoCurBonus5.text = string.Format("+{0:P0}", DataMgr.Instance.CalcKanoEfcCur(EFC.SRate, charindex));
	}
	
	/// <summary>
	/// Undoes what OpenKanoCur loaded: it stops the voice, unloads the voices of iCurKanoChar and
	/// releases the large skeleton. iCurKanoChar itself is kept.
	/// </summary>
	public void CloseKanoCur()
	{
		if(asKanoSayo.isPlaying)
			asKanoSayo.Stop();

		if(iCurKanoChar >= 0)
		{
			DataMgr.Instance.UnloadAssetVoice(DataMgr.Instance.charDataList[iCurKanoChar].Path);
		}

		if(skAnimKano.SkeletonDataAsset != null)
		{
			string strpath = skAnimKano.skeletonDataAsset.name.Replace("_SkeletonData",string.Empty);
			
			skAnimKano.skeletonDataAsset.Clear();
			skAnimKano.skeletonDataAsset = null;
			
			DataMgr.Instance.UnloadAssetCharLargeAnim(strpath, true);
		}
	}

	/// <summary>
	/// Picks a random clip from the preloaded voices. If no character has been opened, the clip
	/// already on the AudioSource is replayed.
	/// </summary>
	public void BtnKanoVoicePressed()
	{
		if(asKanoSayo.isPlaying)
			asKanoSayo.Stop();

		if(iCurKanoChar >= 0)
			asKanoSayo.clip = DataMgr.Instance.GetRandVoiceKano(DataMgr.Instance.charDataList[iCurKanoChar].Path);
		
		if(asKanoSayo.clip != null)
			asKanoSayo.Play();
	}


	/// <summary>
	/// Shows placed slots over open slots; for example, 3 placed of 5 open reads "3 / 5".
	/// </summary>
	void SetKanoCharCnt()
	{
		lblKanoCnt.text = string.Format("{0} / {1}", DataMgr.Instance.iKanoSetChar, DataMgr.Instance.iKanoSlotOpen);
	}

	/// <summary>
	/// Sends the total of each effect from CalcKanoEfc to its stat manager. The AtkDefHp total goes
	/// to the attack, defense and HP managers alike.
	/// </summary>
	void SetKanoBonus()
	{
		Singleton<QGoldMgr>.Instance.AlterKanoAdd(DataMgr.Instance.CalcKanoEfc(EFC.QGold));
		Singleton<ReinPointMgr>.Instance.AlterKanoAdd(DataMgr.Instance.CalcKanoEfc(EFC.ReinPoint));
		float flAtkDefHp = DataMgr.Instance.CalcKanoEfc(EFC.AtkDefHp);
		Singleton<AAtkMgr>.Instance.AlterKanoAdd(flAtkDefHp);
		Singleton<ADefMgr>.Instance.AlterKanoAdd(flAtkDefHp);
		Singleton<AHpMgr>.Instance.AlterKanoAdd(flAtkDefHp);
		Singleton<ReinStageMgr>.Instance.AlterKanoAdd(DataMgr.Instance.CalcKanoEfc(EFC.ReinStage));
		Singleton<SRateMgr>.Instance.AlterKanoAdd(DataMgr.Instance.CalcKanoEfc(EFC.SRate));
		
		// Labels 1, 2 and 4 read the totals back from the managers. Label 3 shows the computed
		// value directly.
		lblKanoBonus1.text = string.Format("+{0:P0}", Singleton<QGoldMgr>.Instance.GetAddKanoAll());
		lblKanoBonus2.text = string.Format("+{0:P0}", Singleton<ReinPointMgr>.Instance.GetAddKanoAll());
		lblKanoBonus3.text = string.Format("+{0:P0}", flAtkDefHp);
		lblKanoBonus4.text = string.Format("+{0:P0}", Singleton<ReinStageMgr>.Instance.GetAddKanoAll());
		// Label 5 is formatted as a plain number followed by a percent sign, so 12 is shown as
		// "+12 %". The other labels use P0, which multiplies by 100.
		lblKanoBonus5.text = string.Format("+{0:#,0} %",Singleton<SRateMgr>.Instance.GetAddKanoAll());
	}
				

	/// <summary>
	/// Preview of the bonuses in the character grid. OpenKanoSet passes -1 for charindex.
	/// </summary>
	void SetKanoBonusCur(int charindex)
	{
		lblKanoSetBonus1.text = string.Format("+{0:P0}", DataMgr.Instance.CalcKanoEfcSet(EFC.QGold, charindex));
		lblKanoSetBonus2.text = string.Format("+{0:P0}", DataMgr.Instance.CalcKanoEfcSet(EFC.ReinPoint, charindex));
		lblKanoSetBonus3.text = string.Format("+{0:P0}", DataMgr.Instance.CalcKanoEfcSet(EFC.AtkDefHp, charindex));
		lblKanoSetBonus4.text = string.Format("+{0:P0}", DataMgr.Instance.CalcKanoEfcSet(EFC.ReinStage, charindex));
		lblKanoSetBonus5.text = string.Format("+{0:P0}", DataMgr.Instance.CalcKanoEfcSet(EFC.SRate, charindex));
	}
	
// 	Kano List: 씨아만 리스트(간돳 리스트 아님)
	public void InitKano()
	{
		for(int i = 0; i < arKanoItem.Length; i ++)
		{
			arKanoItem[i].SetIndex(i);
			arKanoItem[i].SetKanoMgr(this);
			arKanoItem[i].SetSound(asCommon);
			arKanoItem[i].SetAtlas(atlasCharIcon);

			arKanoIndexItem[i].SetAtlas(atlasCharHexIcon);
		}
		
		kanoSkIcon.atlas = atlasSkillIcon;
	}
	
	/// <summary>
	/// The small icons are refreshed right away. The large slot widgets are only flagged, and
	/// CheckKano rebuilds them later.
	/// </summary>
	public void SetReInitKano()
	{
		bReInitKano = true;
		ReInitKanoIndex();
	}
	
	/// <summary>
	/// Walks the slots in order. iKanoSlotOpen ends as 1 plus the last open or filled index, and
	/// iKanoSetChar as 1 plus the last filled index. For example, {5, 9, -1, -2} gives 3 open slots
	/// and 2 placed characters. Neither counter is reset first, so a slot list with nothing open or
	/// filled leaves the earlier values in place.
	/// </summary>
	void ReInitKano()
	{
		bReInitKano = false;
		
		for(int i = 0; i < DataMgr.kanoData.arSlot.Length; i ++)
		{
			if(DataMgr.kanoData.arSlot[i] >= 0)
			{
				DataMgr.Instance.iKanoSlotOpen = i + 1;
				DataMgr.Instance.iKanoSetChar = i + 1;
				
				int charindex = DataMgr.Instance.CharIDToIndex(DataMgr.kanoData.arSlot[i]);
				arKanoItem[i].SetInfo(DataMgr.Instance.charDataList[charindex].CurStar, DataMgr.Instance.charDataList[charindex].Path);
			}
			else if(DataMgr.kanoData.arSlot[i] == -1)
			{
				DataMgr.Instance.iKanoSlotOpen = i + 1;
				
				arKanoItem[i].SetNoChar();
			}
			else
			{
				arKanoItem[i].SetLockSlot();
			}
		}
		
		SetKanoCharCnt();
		// Recomputes the bonuses, because the slot contents may have changed since the last push.
		SetKanoBonus();
	}
	
	/// <summary>
	/// Uses the same counter rules as ReInitKano, but updates only the small index icons and leaves
	/// the bonuses alone.
	/// </summary>
	void ReInitKanoIndex()
	{
		for(int i = 0; i < DataMgr.kanoData.arSlot.Length; i ++)
		{
			if(DataMgr.kanoData.arSlot[i] >= 0)
			{
				DataMgr.Instance.iKanoSlotOpen = i + 1;
				DataMgr.Instance.iKanoSetChar = i + 1;
				
				int charindex = DataMgr.Instance.CharIDToIndex(DataMgr.kanoData.arSlot[i]);
				arKanoIndexItem[i].SetInfo(DataMgr.Instance.charDataList[charindex].Path);
			}
			else if(DataMgr.kanoData.arSlot[i] == -1)
			{
				DataMgr.Instance.iKanoSlotOpen = i + 1;
				
				arKanoIndexItem[i].SetNoChar();
			}
			else
			{
				arKanoIndexItem[i].SetLockSlot();
			}
		}
	}

	/// <summary>
	/// Refreshes both widgets of a single slot and leaves the counters unchanged.
	/// </summary>
	void ReInitKano(int index)
	{
		if(DataMgr.kanoData.arSlot[index] >= 0)
		{
			int charindex = DataMgr.Instance.CharIDToIndex(DataMgr.kanoData.arSlot[index]);
			arKanoItem[index].SetInfo(DataMgr.Instance.charDataList[charindex].CurStar, DataMgr.Instance.charDataList[charindex].Path);
			arKanoIndexItem[index].SetInfo(DataMgr.Instance.charDataList[charindex].Path);
		}
		else if(DataMgr.kanoData.arSlot[index] == -1)
		{
			arKanoItem[index].SetNoChar();
			arKanoIndexItem[index].SetNoChar();
		}
		else
		{
			arKanoItem[index].SetLockSlot();
			arKanoIndexItem[index].SetLockSlot();
		}
	}
	
// 	Kano Char List: 간돳할 수 있는 놈들(간돳한 놈들 말고)
	public void SetReInitChar()
	{
		bReInit = true;
	}
	
	/// <summary>
	/// Each grid entry takes at most one match out of a copy of the slot list, so one assigned ID
	/// marks only one entry as assigned. The match compares each entry's character ID against the
	/// slot values, which are character IDs.
	/// </summary>
	void ReInitKanoChar()
	{
		bReInit = false;
		
		Dictionary<int, int> dicplus = new Dictionary<int, int>();
		List<int> listidx = DataMgr.kanoData.arSlot.ToList();
		
		for(int i = 0; i < rgridKanoChar.DataList.Count; i ++)
		{
			int iself = (rgridKanoChar.DataList[i] as SelroLin.rKanoCharData).CharIndex;
			
			bool bkano = false;
			
			if(listidx.Count > 0)
			{
				if(listidx.Remove(DataMgr.Instance.charDataList[iself].ID))
					bkano = true;
			}
			
			(rgridKanoChar.DataList[i] as SelroLin.rKanoCharData).ChangeInfo(DataMgr.Instance.charDataList[iself].CurStar, DataMgr.Instance.charDataList[iself].ReinStep, bkano, false);
		}
		
		// ChangeInfo changes only the row data. The cells redraw when this call is made, and rows
		// are not re-sorted here.
		rgridKanoChar.UpdateAllCellData();
	}
		
	/// <summary>
	/// A character qualifies with CurStar of at least 6, ReinStep of at least 1000 and Level above
	/// 0. Rows are kept sorted by ReinStep from high to low, and ties stay in charDataList order.
	/// For example, [5000, 3000, 2000] plus a new 3000 goes in before the 2000, giving [5000, 3000,
	/// 3000(new), 2000].
	/// </summary>
	void CreateKanoCharDatas()
	{
		bReInit = false;
		
		List<SelroLin.rKanoCharData> listdata = new List<SelroLin.rKanoCharData>();
		
		listdata.Clear();
		
		List<int> listidx = DataMgr.kanoData.arSlot.ToList();
		
		for(int i = 0; i < DataMgr.Instance.charDataList.Length; i ++)
		{
			if(DataMgr.Instance.charDataList[i].CurStar < 6 || DataMgr.Instance.charDataList[i].ReinStep < 1000L || DataMgr.Instance.charDataList[i].Level <= 0)
				continue;
			
			int isort = DataMgr.Instance.charDataList[i].CurStar;
			long reinstep = DataMgr.Instance.charDataList[i].ReinStep;
			
			if(listdata.Count == 0 || listdata[listdata.Count - 1].ReinStep >= reinstep)
			{
				// Removing the ID from the copied slot list marks only one row per placed ID as
				// already placed.
				bool bJumsu = listidx.Remove(DataMgr.Instance.charDataList[i].ID);
				
				listdata.Add(new SelroLin.rKanoCharData(i, isort, DataMgr.Instance.charDataList[i].Path, reinstep, bJumsu, false));
			}
			else
			{
				bool badd = false;
				
				for(int k = 0; k < listdata.Count; k ++)
				{
					if(listdata[k].ReinStep < reinstep)
					{
						bool bJumsu = listidx.Remove(DataMgr.Instance.charDataList[i].ID);
						
						listdata.Insert(k, new SelroLin.rKanoCharData(i, isort, DataMgr.Instance.charDataList[i].Path, reinstep, bJumsu, false));
						badd = true;
						
						break;
					}
				}
				
				if(!badd)
				{
					bool bJumsu = listidx.Remove(DataMgr.Instance.charDataList[i].ID);
					
					listdata.Add(new SelroLin.rKanoCharData(i, isort, DataMgr.Instance.charDataList[i].Path, reinstep, bJumsu, false));
				}
			}
		}
		
		rgridKanoChar.ClearItem(false);

		rgridKanoChar.AddItem(listdata.ToArray(), true);
		
		lblKanoNoChar.gameObject.SetActive(listdata.Count < 1);
		// Scrolling is switched on only when there are more than 20 rows.
		svKanoChar.enabled = listdata.Count > 20;
	}
	
	/// <summary>
	/// Drops the first row that holds charindex. Characters below 6 stars or at level 0 are
	/// skipped, because they never become rows.
	/// </summary>
	public void RemoveKanoChar(int charindex)
	{
		if(!bInit)
			return;

		if(DataMgr.Instance.charDataList[charindex].CurStar < 6 || DataMgr.Instance.charDataList[charindex].Level <= 0)
			return;
		
		for(int i = 0; i < rgridKanoChar.DataList.Count; i ++)
		{
			if((rgridKanoChar.DataList[i] as SelroLin.rKanoCharData).CharIndex == charindex)
			{
				rgridKanoChar.RemoveItem(i, true);
				break;
			}
		}
		
		lblKanoNoChar.gameObject.SetActive(rgridKanoChar.DataList.Count < 1);
		svKanoChar.enabled = rgridKanoChar.DataList.Count > 20;
	}
	
	/// <summary>
	/// Keeps the row of a character in sorted order after its ReinStep changes. The loop updates
	/// the stored ReinStep of the first matching row (iself) and finds the first row (inext) whose
	/// current charDataList ReinStep is below the new value. If the character has no row, a new
	/// unplaced row is appended or inserted at inext.
	/// </summary>
	public void ReInitKanoChar(int charindex)
	{
		if(!bInit)
			return;

		if(DataMgr.Instance.charDataList[charindex].CurStar < 6 || DataMgr.Instance.charDataList[charindex].ReinStep < 1000L || DataMgr.Instance.charDataList[charindex].Level <= 0)
			return;

		int isort = DataMgr.Instance.charDataList[charindex].CurStar;
		long reinstep = DataMgr.Instance.charDataList[charindex].ReinStep;
		
		if(rgridKanoChar.DataList.Count == 0)
		{
			rgridKanoChar.AddItem(new SelroLin.rKanoCharData(charindex, isort, DataMgr.Instance.charDataList[charindex].Path, reinstep, false, false), true);
		}
		else
		{
			int iself = -1;
			int inext = -1;
			
			for(int i = 0; i < rgridKanoChar.DataList.Count; i ++)
			{
				int charjj = (rgridKanoChar.DataList[i] as SelroLin.rKanoCharData).CharIndex;
				
				if(charjj == charindex)
				{
					(rgridKanoChar.DataList[i] as SelroLin.rKanoCharData).ReinStep = reinstep;
					
					if(iself < 0)
						iself = i;
				}
				
				// The comparison reads the live charDataList value of every row, including the
				// changed character, which already holds the new value.
				if(inext < 0 && DataMgr.Instance.charDataList[charjj].ReinStep < reinstep)
					inext = i;
				
				if(iself >= 0 && inext >= 0)
					break;
			}
			
			if(iself < 0 && inext < 0)
			{
				rgridKanoChar.AddItem(new SelroLin.rKanoCharData(charindex, isort, DataMgr.Instance.charDataList[charindex].Path, reinstep, false, false), true);
			}
			else if(iself < 0)
			{
				rgridKanoChar.InsertItem(inext, new SelroLin.rKanoCharData(charindex, isort, DataMgr.Instance.charDataList[charindex].Path, reinstep, false, false), true);
			}
			else
			{
				if(iself == inext)
				{
					rgridKanoChar.UpdateAllCellData();
				}
				else if(inext < 0)
				{
					rgridKanoChar.AddItem(rgridKanoChar.DataList[iself], false);
					rgridKanoChar.RemoveItem(iself, true);
				}
				else if(iself < inext)
				{
					rgridKanoChar.InsertItem(inext, rgridKanoChar.DataList[iself], false);
					rgridKanoChar.RemoveItem(iself, true);
				}
				else
				{
					rgridKanoChar.InsertItem(inext, rgridKanoChar.DataList[iself], false);
					rgridKanoChar.RemoveItem(iself + 1, true);
				}
			}
		}
		
		lblKanoNoChar.gameObject.SetActive(rgridKanoChar.DataList.Count < 1);
		svKanoChar.enabled = rgridKanoChar.DataList.Count > 20;
	}

	/// <summary>
	/// Inserts a newly qualifying character using the same descending ReinStep rule as
	/// CreateKanoCharDatas. The new row is marked as not placed.
	/// </summary>
	public void AddKanoChar(int charindex)
	{
		if(!bInit)
			return;
		
		if(DataMgr.Instance.charDataList[charindex].CurStar < 6 || DataMgr.Instance.charDataList[charindex].ReinStep < 1000L || DataMgr.Instance.charDataList[charindex].Level <= 0)
			return;

		int isort = DataMgr.Instance.charDataList[charindex].CurStar;
		long reinstep = DataMgr.Instance.charDataList[charindex].ReinStep;
		
		
		if(rgridKanoChar.DataList.Count == 0 || DataMgr.Instance.charDataList[(rgridKanoChar.DataList[rgridKanoChar.DataList.Count - 1] as SelroLin.rKanoCharData).CharIndex].ReinStep >= reinstep)
		{
			rgridKanoChar.AddItem(new SelroLin.rKanoCharData(charindex, isort, DataMgr.Instance.charDataList[charindex].Path, reinstep, false, false), true);
		}
		else
		{
			bool badd = false;
			
			for(int i = 0; i < rgridKanoChar.DataList.Count; i ++)
			{
				if(DataMgr.Instance.charDataList[(rgridKanoChar.DataList[i] as SelroLin.rKanoCharData).CharIndex].ReinStep < reinstep)
				{
					rgridKanoChar.InsertItem(i, new SelroLin.rKanoCharData(charindex, isort, DataMgr.Instance.charDataList[charindex].Path, reinstep, false, false), true);
					badd = true;
					break;
				}
			}
			
			if(!badd)
				rgridKanoChar.AddItem(new SelroLin.rKanoCharData(charindex, isort, DataMgr.Instance.charDataList[charindex].Path, reinstep, false, false), true);
		}
		
		// At least one row exists after the insert, so the empty-list label is hidden without a
		// count check.
		lblKanoNoChar.gameObject.SetActive(false);
		svKanoChar.enabled = rgridKanoChar.DataList.Count > 20;
	}

	/// <summary>
	/// Runs when the diamond confirmation popup is accepted. It needs a network connection to
	/// start, then holds the cover and hands over to SvGetBuySlot.
	/// </summary>
	public void ActionAddKanoSlotDia()
	{
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1);
			return;
		}
		
		bLoading = true;
		
		CoverMgr.CoverHold();
		
		StartCoroutine(SvGetBuySlot());
	}
	
	/// <summary>
	/// Buys one more slot from the server. On success, the slot list returned by the server
	/// replaces the local one, and the goods, the local DB and the counters are updated from it.
	/// </summary>
	IEnumerator SvGetBuySlot()
	{
		gameUIMgr.CheckNetwork();

		// Waits with no time limit while the device is offline, polling every half second.
		while(Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.5f);
		}

		DataMgr.Instance.RefreshUserToken();
		// The token refresh counts as pending while the value is -1. Only 0 counts as success in
		// the loop below.
		while(DataMgr.Instance.iRefreshUserToken == -1)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.1f);
		}
		
		SelroLin.JsonKanoGoodsData resultJson = null;

		for(int i = 0; i <= I_RETRY; i ++)
		{
			string strAccesstoken = DataMgr.Instance.GetAccessToken();

			// The token is refreshed only once, before the loop. Every attempt rechecks that
			// result and stops without retrying if it is bad.
			if(DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(strAccesstoken))
			{
				Debug.Log(DataMgr.Instance.iRefreshUserToken);

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1);
				
				CoverMgr.CoverRelease();
				bLoading = false;
				yield break;
			}

			string strurl = "https://game-api.example/api/v1/data/kano/buyslot";

			UnityWebRequest request = UnityWebRequest.Get(strurl);

			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", strAccesstoken);
			request.SetRequestHeader("Content-Type","application/json");

			yield return request.Send();

			// A transport error or an empty body uses up an attempt. Only after the last attempt
			// does the user see the restart message.
			if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text)) 
			{
				Debug.Log("Error: RecvDataFromServer");

				request.Dispose();

				if(i < I_RETRY)
				{
					continue;
				}

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"), -1);
				
				CoverMgr.CoverRelease();
				bLoading = false;
				yield break;
			}
			
			string strResult = request.downloadHandler.text.Trim();

			request.Dispose();
			
			// The reply is first read as an error envelope. A parse failure here is ignored and
			// treated as no error.
			SelroLin.ReqError err = null;    
			try 
			{
				err = JsonUtility.FromJson<SelroLin.ReqError>(strResult);
			}
			catch
			{
			}
							   
			// Codes 4, 7 and 9 end the request at once without retrying. Any other non-zero code
			// is retried. Code 4 signs the user out and offers to end the game.
			if(err != null && err.errors != null && err.errors.code != 0)
			{
				switch (err.errors.code)
				{
					case 4: //다중 로그인
						SignOut();
				
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1,
							LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
						
						CoverMgr.CoverRelease();
						yield break;
						
					case 7: //not enough dia
						gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1,
							LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"),
							gameUIMgr.GoToShopDia, null);
						
						CoverMgr.CoverRelease();
						bLoading = false;
						yield break;
						
					case 9: //validation error
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1);
						
						CoverMgr.CoverRelease();
						bLoading = false;
						yield break;

					default:
						if(i < I_RETRY)
						{
							continue;
						}

						Debug.Log(strResult);

						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1);
						
						CoverMgr.CoverRelease();
						bLoading = false;
						yield break; 
				}
			}

			try
			{
				resultJson = JsonUtility.FromJson<SelroLin.JsonKanoGoodsData>(strResult);
			}
			catch(System.Exception e)
			{
				Debug.Log("ERROR JSON PARSE: " + e.StackTrace);

				if(i < I_RETRY)
				{
					continue;
				}

				Debug.Log(strResult);

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1);
				
				CoverMgr.CoverRelease();
				bLoading = false;
				yield break;
			}
			
			// A reply counts as complete only if it includes the goods with a non-empty diamond
			// value; otherwise the attempt is retried.
			if(resultJson == null || resultJson.goods == null || resultJson.goods.GameDia == null || resultJson.goods._GameDia.Length <= 0)
			{
				if(i < I_RETRY)
				{
					continue;
				}

				Debug.Log(strResult);

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1);
				
				CoverMgr.CoverRelease();
				bLoading = false;
				yield break;
			}

			// Every failure path above either continues or stops the coroutine, so resultJson is
			// complete whenever the loop exits here.
			break;
		}
		
		// The server's slot list replaces the local one. ReInitKano then recomputes the counters,
		// widgets and bonuses from it.
		DataMgr.kanoData = resultJson.kanoData;

		ReInitKano();
		
		BigInteger biprice = (BigInteger)(DataMgr.constData.PRICE_KanoSlot);
		// The analytics event reports the slot price held on the device.
		AnalyticsMgr.EventUseDia("CharSlot", biprice);

		gameMgr.SetGoods(resultJson.goods);
		connectDBMgr.UpdateKanoData(DataMgr.kanoData, false);

		SetKanoCharCnt();

		CoverMgr.CoverRelease();
		bLoading = false;
	}

	/// <summary>
	/// Out-of-range rows are ignored. A valid row opens the detail popup in placing mode.
	/// </summary>
	public void CharSelected(int index)
	{
		if(index < 0 || index >= rgridKanoChar.DataList.Count)
			return;
		
		iSelectedItem = index;
		OpenKanoCur((rgridKanoChar.DataList[index] as SelroLin.rKanoCharData).CharIndex, true);
	}
	
	/// <summary>
	/// Ignores the press when no row is chosen, 10 characters are already placed, a request is
	/// running, or the device is offline. ReinStep is checked again against the current
	/// charDataList value, not the value stored in the row.
	/// </summary>
	public void BtnKanoPressed()
	{
		if(iSelectedItem < 0)
			return;
		
		if(DataMgr.Instance.iKanoSetChar >= 10)
		{
			return;
		}

		if(bLoading)
			return;
		
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1);
			return;
		}
		
		bLoading = true;

		if(DataMgr.Instance.charDataList[(rgridKanoChar.DataList[iSelectedItem] as SelroLin.rKanoCharData).CharIndex].ReinStep < 1000L)
		{
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_noreinlv"), -1);
		}
		else
		{
			CoverMgr.CoverHold();
			
			StartCoroutine(SvPostKano(iSelectedItem));
		}
		
		// bLoading is false again before the request runs. From here until SvPostKano finishes,
		// the cover is held instead.
		bLoading = false;
	}
	
	/// <summary>
	/// Places the chosen row's character. The POST body carries its character ID through jIdLvBody,
	/// and the reply must hold a non-empty arSlot. The retry and error handling match SvGetBuySlot,
	/// except that code 6 replaces code 7.
	/// </summary>
	IEnumerator SvPostKano(int index)
	{
		// The character is resolved before the first yield, so the grid cannot change which
		// character is sent.
		int charindex = (rgridKanoChar.DataList[index] as SelroLin.rKanoCharData).CharIndex;

		gameUIMgr.CheckNetwork();

		while(Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.5f);
		}

		DataMgr.Instance.RefreshUserToken();
		while(DataMgr.Instance.iRefreshUserToken == -1)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.1f);
		}
		
		SelroLin.sKanoData resultJson = null;

		for(int i = 0; i <= I_RETRY; i ++)
		{
			string strAccesstoken = DataMgr.Instance.GetAccessToken();

			if(DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(strAccesstoken))
			{
				Debug.Log(DataMgr.Instance.iRefreshUserToken);

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1);
				
				CoverMgr.CoverRelease();
				bLoading = false;
				yield break;
			}

			string strurl = "https://game-api.example/api/v1/data/kano/kano";

			UnityWebRequest request = new UnityWebRequest(strurl, "POST");
			
			request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson
				(new SelroLin.jIdLvBody(DataMgr.Instance.charDataList[charindex].ID))));
			request.downloadHandler = new DownloadHandlerBuffer();
			
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", strAccesstoken);
			request.SetRequestHeader("Content-Type","application/json");
			
			yield return request.Send();
			
			if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text)) 
			{
				Debug.Log("Error: RecvDataFromServer");

				request.Dispose();

				if(i < I_RETRY)
				{
					continue;
				}

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"), -1);

				CoverMgr.CoverRelease();
				bLoading = false;
				yield break;
			}
			
			string strResult = request.downloadHandler.text.Trim();

			request.Dispose();
			
			SelroLin.ReqError err = null;    
			try 
			{
				err = JsonUtility.FromJson<SelroLin.ReqError>(strResult);
			}
			catch
			{
			}
			
			if(err != null && err.errors != null && err.errors.code != 0)
			{
				switch (err.errors.code)
				{
				case 4: //다중 로그인
					
					SignOut();
					
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1,
						LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
					
					CoverMgr.CoverRelease();
					yield break;
					
				case 6: //체인지 카노 가능 상태가 아님
					
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1);
					
					CoverMgr.CoverRelease();
					bLoading = false;
					yield break;
					
				case 9: //validation error
					
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1);
					
					CoverMgr.CoverRelease();
					bLoading = false;
					yield break;
					
				default:
						if(i < I_RETRY)
						{
							continue;
						}
						
						Debug.Log(strResult);
						
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1);
						
						CoverMgr.CoverRelease();
						bLoading = false;
						yield break;
				}
			}
			
			try
			{
				resultJson = JsonUtility.FromJson<SelroLin.sKanoData>(strResult);
			}
			catch(System.Exception e)
			{
				Debug.Log("ERROR JSON PARSE: " + e.StackTrace);

				if(i < I_RETRY)
				{
					continue;
				}

				Debug.Log(strResult);

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1);
				
				CoverMgr.CoverRelease();
				bLoading = false;
				yield break;
			}
			
			if(resultJson == null || resultJson.arSlot == null || resultJson.arSlot.Length <= 0)
			{
				if(i < I_RETRY)
				{
					continue;
				}

				Debug.Log(strResult);
										
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1);
				
				CoverMgr.CoverRelease();
				bLoading = false;

				yield break;
			}

			break;
		}

		// The returned slot data is stored as it is; unlike a slot purchase, no goods are
		// returned.
		DataMgr.kanoData = resultJson;
		
		(rgridKanoChar.DataList[index] as SelroLin.rKanoCharData).bKano = true;
		rgridKanoChar.UpdateCellData(index);
		
		// The new character is drawn into the slot at position iKanoSetChar before the counter is
		// increased. This assumes placed characters fill slots from 0 in order; for example, with
		// 2 placed the new one goes into slot 2 and the count becomes 3.
		arKanoItem[DataMgr.Instance.iKanoSetChar].SetInfo(DataMgr.Instance.charDataList[charindex].CurStar, DataMgr.Instance.charDataList[charindex].Path);
		arKanoIndexItem[DataMgr.Instance.iKanoSetChar].SetInfo(DataMgr.Instance.charDataList[charindex].Path);
		
		DataMgr.Instance.charDataList[charindex].KanoPlay = true;
		DataMgr.Instance.iKanoSetChar ++;
		
		SetKanoCharCnt();
		SetKanoBonus();

		connectDBMgr.UpdateKanoData(DataMgr.kanoData, false);
		
		connectDBMgr.UpdateCharDataKanoP(DataMgr.Instance.charDataList[charindex].ID, true, false);
		// Dictionary.Add throws if the ID is already a key, so each character may be added only
		// once.
		DataMgr.Instance.kanoCharDic.Add(DataMgr.Instance.charDataList[charindex].ID, DataMgr.Instance.charDataList[charindex].KanoLevel);
		battleMgr.AddKano(DataMgr.Instance.charDataList[charindex].ID);
		
		CoverMgr.CoverRelease();
		bLoading = false;
		
		// Starts the placing scene after the cover is released.
		StartCoroutine(ShowKano(charindex));
	}
	
	/// <summary>
	/// Plays the placing scene: the character fades in, a message plays with the appear voice, the
	/// user drags and presses the pen, a line and roses play, a second voice plays, and the end
	/// panel fades in. Every wait uses real time, so the game's time scale does not change the
	/// timing. Skip requests are polled except during the pen stage.
	/// </summary>
	IEnumerator ShowKano(int index)
	{
		bShowing = true;
		
		goKanoEnd.SetActive(true);
		goSayoEnd.SetActive(false);
		
		lblKanoEnd.text = string.Format(LocalizationText.GetText("kano_kano"), DataMgr.Instance.charDataList[index].Name);
		
		BGMMgr.Instance.PlayKanoBGM(0.0f);
		
		gameUIMgr.OpenPopupKanoSayo();
		
		twaKanoChar.ResetToBeginning();
		sprKanoChar.alpha = 0.0f;
		
		sprKanoBG.sprite2D = DataMgr.Instance.GetBGKano();
		sprKanoChar.sprite2D = DataMgr.Instance.GetImgKano(DataMgr.Instance.charDataList[index].Path);
		
		DataMgr.Instance.PreloadAssetVoice(DataMgr.Instance.charDataList[index].Path);
		
		asKanoSayo.clip = DataMgr.Instance.GetVoiceAppear(DataMgr.Instance.charDataList[index].Path);
		
		lblKanoName.text = DataMgr.Instance.charDataList[index].Name;
		// The text key uses the charDataList index padded to three digits; for example, index 7
		// gives "char_kn_007".
		lblKanoText.text = LocalizationText.GetText(string.Format("char_kn_{0:000}",index));

		twaKanoPen.ResetToBeginning();
		pnKanoPen.alpha = 0.0f;

		twaKanoEnd.ResetToBeginning();
		pnKanoEnd.alpha = 0.0f;
		
		goBtnKanoSkip.SetActive(true);
		pnKanoPen.gameObject.SetActive(false);
		pnSayoPen.gameObject.SetActive(false);
		goKanoMsg.SetActive(false);
		
		// The fade-in starts on the frame after setup, once the popup is open and the alpha values
		// have been reset.
		yield return null;
		
		twaKanoChar.PlayForward();
		
		bKanoPenWait = true;
		bStopKanoSayo = false;
		
		// For example, a delay of 0.5 and a duration of 1.0 give 1.5 seconds, polled about 15
		// times.
		float ftime = twaKanoChar.delay + twaKanoChar.duration;
		float ftick = 0.0f;
		
		while(ftick < ftime)
		{
			yield return new WaitForSecondsRealtime(0.1f);
			
			if(bStopKanoSayo)
			{
				StopShowKanoSayo();
				yield break;
			}
			
			ftick += 0.1f;
		}

		goKanoMsg.SetActive(true);

		if(asKanoSayo.clip != null)
		{
			asKanoSayo.Play();
			
			ftime = asKanoSayo.clip.length;
		}
		else
		{
			// With no appear clip, the message stays for 3 seconds.
			ftime = 3.0f;
		}
		
		ftick = 0;
		
		while(ftick < ftime)
		{
			yield return new WaitForSecondsRealtime(0.1f);
			
			if(bStopKanoSayo)
			{
				StopShowKanoSayo();
				yield break;
			}
			
			ftick += 0.1f;
		}

		// The skip button is hidden during the pen stage, and the loops here do not poll
		// bStopKanoSayo.
		goBtnKanoSkip.SetActive(false);
		goKanoMsg.SetActive(false);
		pnKanoPen.gameObject.SetActive(true);
		draggablePen.gameObject.SetActive(true);
		draggablePen.ResetDrag();
		twsKanoPenLine.gameObject.SetActive(true);
		twsKanoPenLine.ResetToBeginning();
		twsKanoPenLine.enabled = false;
		
		twaKanoPen.PlayForward();
		
		yield return new WaitForSecondsRealtime(twaKanoPen.delay + twaKanoPen.duration);
		
		// The voice for after the pen press is loaded during the pen wait, so it is ready right
		// after the press.
		asKanoSayo.clip = DataMgr.Instance.GetVoiceKano(DataMgr.Instance.charDataList[index].Path);
		
		while(bKanoPenWait)
		{
			yield return new WaitForSecondsRealtime(0.1f);
		}
		
		twsKanoPenLine.PlayForward();
		
		yield return new WaitForSecondsRealtime(twsKanoPenLine.delay + twsKanoPenLine.duration);
		
		twsKanoPenLine.gameObject.SetActive(false);
		ptcKanoRose.Play();
		
		// Waits the particle system's duration plus 0.3 seconds before closing the pen panel.
		yield return new WaitForSecondsRealtime(ptcKanoRose.main.duration + 0.3f);
		
		// Clears any skip request made during the pen stage, because that stage does not poll the
		// flag.
		bStopKanoSayo = false;
		
		twaKanoPen.PlayReverse();
		
		yield return new WaitForSecondsRealtime(twaKanoPen.delay + twaKanoPen.duration);
		
		pnKanoPen.gameObject.SetActive(false);
		goBtnKanoSkip.SetActive(true);
		
		if(asKanoSayo.clip != null)
		{
			asKanoSayo.Play();
			
			ftime = asKanoSayo.clip.length;
		}
		else
		{
			ftime = 2.0f;
		}
		
		ftick = 0;
		while(ftick < ftime)
		{
			yield return new WaitForSecondsRealtime(0.1f);
			
			if(bStopKanoSayo)
			{
				StopShowKanoSayo();
				yield break;
			}
			
			ftick += 0.1f;
		}
		
		gameUIMgr.OpenPopupKanoEnd();
		
		twaKanoEnd.PlayForward();
		
		ftime = twaKanoEnd.delay + twaKanoEnd.duration;
		
		ftick = 0;
		while(ftick < ftime)
		{
			yield return new WaitForSecondsRealtime(0.1f);
			
			if(bStopKanoSayo)
			{
				StopShowKanoSayo();
				yield break;
			}
			
			ftick += 0.1f;
		}
		
		gameUIMgr.ClosePopupKanoSayo();
		
		DataMgr.Instance.UnloadAssetVoice(DataMgr.Instance.charDataList[index].Path);
		UnloadAssetKano();
		
		//remove draw line
		for(int i = twsKanoPenLine.transform.childCount - 1; i >= 0; i --)
		{
			Destroy(twsKanoPenLine.transform.GetChild(i).gameObject);
		}
		
		bShowing = false;
	}
		
	/// <summary>
	/// Skips to the end of a scene. It stops the voice, hides both pen panels, shows the character
	/// and the end panel at full alpha, and leaves closing and unloading to PostStopShowKanoSayo on
	/// the next frame.
	/// </summary>
	void StopShowKanoSayo()
	{
		if(asKanoSayo.isPlaying)
			asKanoSayo.Stop();

		twaKanoPen.enabled = false;
		pnKanoPen.gameObject.SetActive(false);
		
		twaSayoPen.enabled = false;
		pnSayoPen.gameObject.SetActive(false);
		
		twaKanoChar.enabled = false;
		sprKanoChar.alpha = 1.0f;
		
		gameUIMgr.OpenPopupKanoEnd();
		twaKanoEnd.enabled = false;
		pnKanoEnd.alpha = 1.0f;
		
		StartCoroutine(PostStopShowKanoSayo());
	}

	/// <summary>
	/// Ends a scene without showing the end panel. The popup is closed here, and
	/// PostStopShowKanoSayo runs on the next frame to unload and clean up.
	/// </summary>
	public void StopShowKanoSayoForce()
	{
		if(asKanoSayo.isPlaying)
			asKanoSayo.Stop();

		twaKanoPen.enabled = false;
		pnKanoPen.gameObject.SetActive(false);
		
		twaSayoPen.enabled = false;
		pnSayoPen.gameObject.SetActive(false);
		
		twaKanoChar.enabled = false;
		
		gameUIMgr.ClosePopupKanoSayo();
		
		StartCoroutine(PostStopShowKanoSayo());
	}

	/// <summary>
	/// Unloads voices for iCurKanoChar, the character last opened in the detail popup, not for the
	/// character passed to the scene.
	/// </summary>
	IEnumerator PostStopShowKanoSayo()
	{
		yield return null;
		
		gameUIMgr.ClosePopupKanoSayo();

		if(iCurKanoChar >= 0)
		{
			DataMgr.Instance.UnloadAssetVoice(DataMgr.Instance.charDataList[iCurKanoChar].Path);
		}
		
		UnloadAssetKano();
		
		//remove draw line
		for(int i = twsKanoPenLine.transform.childCount - 1; i >= 0; i --)
		{
			Destroy(twsKanoPenLine.transform.GetChild(i).gameObject);
		}
		
		bShowing = false;
	}
	
	/// <summary>
	/// Releases the pen wait in either scene and hides the pen.
	/// </summary>
	public void KanoPenPressed()
	{
		bKanoPenWait = false;
		draggablePen.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Only sets the flag; the running scene acts on it at its next 0.1 second poll.
	/// </summary>
	public void StopKanoSayo()
	{
		bStopKanoSayo = true;
	}
	
	public bool IsKanoShowing()
	{
		return bShowing;
	}
	
	public void StopKanoEnd()
	{
	}

	
// 	Sayo: 사요나라
	public void BtnSayoPressed()
	{
		if(bLoading || iSelectedKano < 0)
			return;
		
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1);
			return;
		}
		
		bLoading = true;

		BigInteger price = (BigInteger)DataMgr.constData.PRICE_Sayo;
		if(DataMgr.playData.GameDia < price)
		{
			gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1,
				LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"),
				gameUIMgr.GoToShopDia, null);
		}
		else
		{
			gameUIMgr.OpenPopupUseDia(price, ActionSayoDia, null, null);
		}

		bLoading = false;
	}
	
	/// <summary>
	/// Has no reachability check; SvPostSayo waits for the network instead.
	/// </summary>
	public void ActionSayoDia()
	{
		bLoading = true;

		CoverMgr.CoverHold();
		
		StartCoroutine(SvPostSayo(iSelectedKano));
	}
	
	/// <summary>
	/// Removes the character in the selected slot. The POST body carries the slot index through
	/// jIdLvBody, and the retry and error handling cover codes 4, 6, 7 and 9.
	/// </summary>
	IEnumerator SvPostSayo(int index)
	{
		// The character is resolved from the slot before the request, because the slot list in the
		// reply no longer holds it.
		int charindex = DataMgr.Instance.CharIDToIndex(DataMgr.kanoData.arSlot[index]);

		gameUIMgr.CheckNetwork();

		while(Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.5f);
		}

		DataMgr.Instance.RefreshUserToken();
		while(DataMgr.Instance.iRefreshUserToken == -1)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.1f);
		}
		
		SelroLin.JsonKanoGoodsData resultJson = null;

		for(int i = 0; i <= I_RETRY; i ++)
		{
			string strAccesstoken = DataMgr.Instance.GetAccessToken();

			if(DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(strAccesstoken))
			{
				Debug.Log(DataMgr.Instance.iRefreshUserToken);

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1);
				
				CoverMgr.CoverRelease();
				bLoading = false;
				yield break;
			}

			string strurl = "https://game-api.example/api/v1/data/kano/sayo";

			UnityWebRequest request = new UnityWebRequest(strurl, "POST");
			
			request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson
				(new SelroLin.jIdLvBody(index))));
			request.downloadHandler = new DownloadHandlerBuffer();
			
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", strAccesstoken);
			request.SetRequestHeader("Content-Type","application/json");
			
			yield return request.Send();
			
			if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text)) 
			{
				Debug.Log("Error: RecvDataFromServer");

				request.Dispose();

				if(i < I_RETRY)
				{
					continue;
				}

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"), -1);
				
				CoverMgr.CoverRelease();
				bLoading = false;
				yield break;
			}
			
			string strResult = request.downloadHandler.text.Trim();

			request.Dispose();
			
			SelroLin.ReqError err = null;    
			try 
			{
				err = JsonUtility.FromJson<SelroLin.ReqError>(strResult);
			}
			catch
			{
			}
							   
			if(err != null && err.errors != null && err.errors.code != 0)
			{
				switch (err.errors.code)
				{
				case 4: //다중 로그인
					
					SignOut();
					
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1,
						LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
					
					CoverMgr.CoverRelease();
					yield break;
					
				case 7: //not enough dia
					
					gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1,
						LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"),
						gameUIMgr.GoToShopDia, null);
					
					CoverMgr.CoverRelease();
					bLoading = false;
					yield break;

				case 6: //체인지 카노 가능 상태가 아님
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1);
					
					CoverMgr.CoverRelease();
					bLoading = false;
					yield break;

				case 9: //validation error
					
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1);
					
					CoverMgr.CoverRelease();
					bLoading = false;
					yield break;

				default:
						if(i < I_RETRY)
						{
							continue;
						}

						Debug.Log(strResult);

						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1);
						
						CoverMgr.CoverRelease();
						bLoading = false;
						yield break;
				}
			}

			try
			{
				resultJson = JsonUtility.FromJson<SelroLin.JsonKanoGoodsData>(strResult);
			}
			catch(System.Exception e)
			{
				Debug.Log("ERROR JSON PARSE: " + e.StackTrace);

				if(i < I_RETRY)
				{
					continue;
				}

				Debug.Log(strResult);

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1);
				
				CoverMgr.CoverRelease();
				bLoading = false;
				yield break;
			}
			
			if(resultJson == null || resultJson.goods == null || resultJson.goods.GameDia == null || resultJson.goods._GameDia.Length <= 0)
			{
				if(i < I_RETRY)
				{
					continue;
				}

				Debug.Log(strResult);

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1);
				
				CoverMgr.CoverRelease();
				bLoading = false;
				yield break;
			}

			break;
		}
		
		DataMgr.kanoData = resultJson.kanoData;

		gameMgr.SetGoods(resultJson.goods);
		
		DataMgr.Instance.charDataList[charindex].SayoPlay = true;
		// The counter goes down at once. SetReInitKano then recomputes it from the new slot list
		// in ReInitKanoIndex.
		DataMgr.Instance.iKanoSetChar --;

		SetKanoCharCnt();
		SetReInitKano();
		// The grid rows are refreshed at the next OpenKanoSet, so the removed character shows as
		// unplaced again.
		SetReInitChar();

		connectDBMgr.UpdateKanoData(DataMgr.kanoData, false);

		connectDBMgr.UpdateCharDataSayoP(DataMgr.Instance.charDataList[charindex].ID, true, false);
		DataMgr.Instance.kanoCharDic.Remove(DataMgr.Instance.charDataList[charindex].ID);
		battleMgr.RemoveKano(DataMgr.Instance.charDataList[charindex].ID);
		
		CoverMgr.CoverRelease();
		bLoading = false;
		
		// Starts the removal scene after the cover is released.
		StartCoroutine(ShowSayo(charindex));
	}
	
	/// <summary>
	/// Mirrors ShowKano with the removal background, image, texts and voice, and uses pnSayoPen for
	/// the pen step. There is no pen line or rose effect, and no strokes to destroy. The first fade
	/// wait is one real-time wait that does not poll the skip flag.
	/// </summary>
	IEnumerator ShowSayo(int index)
	{
		bShowing = true;
		
		goKanoEnd.SetActive(false);
		goSayoEnd.SetActive(true);
		
		lblSayoEnd.text = string.Format(LocalizationText.GetText("kano_sayo"), DataMgr.Instance.charDataList[index].Name);
		lblSayoEnd2.text = lblSayoEnd.text;
		
		BGMMgr.Instance.PlaySayoBGM(0.0f);
		
		gameUIMgr.OpenPopupKanoSayo();
		
		twaKanoChar.ResetToBeginning();
		sprKanoChar.alpha = 0.0f;
		
		sprKanoBG.sprite2D = DataMgr.Instance.GetBGSayo();
		sprKanoChar.sprite2D = DataMgr.Instance.GetImgSayo(DataMgr.Instance.charDataList[index].Path);
		
		DataMgr.Instance.PreloadAssetVoice(DataMgr.Instance.charDataList[index].Path);
		
		asKanoSayo.clip = DataMgr.Instance.GetVoiceAppear(DataMgr.Instance.charDataList[index].Path);
		
		lblKanoName.text = DataMgr.Instance.charDataList[index].Name;
		// The text key uses the index padded to three digits, such as "char_sy_007".
		lblKanoText.text = LocalizationText.GetText(string.Format("char_sy_{0:000}",index));
		
		twaSayoPen.ResetToBeginning();
		pnKanoPen.alpha = 0.0f;
		
		twaKanoEnd.ResetToBeginning();
		pnKanoEnd.alpha = 0.0f;
		
		goBtnKanoSkip.SetActive(true);
		pnKanoPen.gameObject.SetActive(false);
		pnSayoPen.gameObject.SetActive(false);
		goKanoMsg.SetActive(false);
		
		yield return null;
		
		twaKanoChar.PlayForward();
		bKanoPenWait = true;
		bStopKanoSayo = false;
		
		yield return new WaitForSecondsRealtime(twaKanoChar.delay + twaKanoChar.duration);

		goKanoMsg.SetActive(true);

		// With no appear clip, the message stays for 3 seconds; otherwise it stays for the clip's
		// length.
		float ftime = 3.0f;
		
		if(asKanoSayo.clip != null)
		{
			asKanoSayo.Play();
			ftime = asKanoSayo.clip.length;
		}
		
		float ftick = 0.0f;
		while(ftick < ftime)
		{
			yield return new WaitForSecondsRealtime(0.1f);
			
			if(bStopKanoSayo)
			{
				StopShowKanoSayo();
				yield break;
			}

			ftick += 0.1f;
		}

		goBtnKanoSkip.SetActive(false);
		goKanoMsg.SetActive(false);
		pnSayoPen.gameObject.SetActive(true);
		twaSayoPen.PlayForward();
		
		yield return new WaitForSecondsRealtime(twaSayoPen.delay + twaSayoPen.duration);
		
		asKanoSayo.clip = DataMgr.Instance.GetVoiceSayo(DataMgr.Instance.charDataList[index].Path);
		
		while(bKanoPenWait)
		{
			yield return new WaitForSecondsRealtime(0.1f);
		}

		// Clears skip requests made while the pen stage was not polling.
		bStopKanoSayo = false;
		
		twaSayoPen.PlayReverse();
		
		yield return new WaitForSecondsRealtime(twaSayoPen.delay + twaSayoPen.duration);
		
		goBtnKanoSkip.SetActive(true);
		
		if(asKanoSayo.clip != null)
		{
			asKanoSayo.Play();
			
			ftime = asKanoSayo.clip.length;
		}
		else
		{
			ftime = 2.0f;
		}
		
		ftick = 0;
		while(ftick < ftime)
		{
			yield return new WaitForSecondsRealtime(0.1f);
			
			if(bStopKanoSayo)
			{
				StopShowKanoSayo();
				yield break;
			}

			ftick += 0.1f;
		}
		
		gameUIMgr.OpenPopupKanoEnd();
		
		twaKanoEnd.PlayForward();
		
		ftime = twaKanoEnd.delay + twaKanoEnd.duration;

		ftick = 0;
		while(ftick < ftime)
		{
			yield return new WaitForSecondsRealtime(0.1f);
			
			if(bStopKanoSayo)
			{
				StopShowKanoSayo();
				yield break;
			}

			ftick += 0.1f;
		}

		gameUIMgr.ClosePopupKanoSayo();
		
		DataMgr.Instance.UnloadAssetVoice(DataMgr.Instance.charDataList[index].Path);
		UnloadAssetKano();
		
		bShowing = false;
	}

	/// <summary>
	/// Signs the default Firebase user out and resets the stored preferences. The request
	/// coroutines call it when the server returns code 4, before the popup that ends the game.
	/// </summary>
	void SignOut()
	{
		FirebaseAuth auth = FirebaseAuth.DefaultInstance;
		if (auth != null) auth.SignOut();

		Global.ResetPrefs();
	}
}
