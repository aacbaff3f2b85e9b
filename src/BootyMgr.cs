/*
 * Runs the relic screen: a pooled list of up to 15 owned relics with empty-slot placeholders and a
 * slot-expansion button, a shop of four offers with a countdown that allows a free reroll, and a
 * detail panel. All views read shared state in DataMgr. There, iHaveBootyList holds owned indices
 * into bootyDataList, newBootyIndexWList holds unowned indices grouped by BaseStar, and
 * bootyBuyDataList holds the offers; connectDBMgr writes changes to the local database. Level-up
 * and purchase change local state at once and report to the server in a background coroutine whose
 * answer is never applied. Slot expansion, selling and paid rerolls hold a screen cover and change
 * local state only after the server answers. The bLoading flag is raised during handlers and
 * server work, so several handlers return early while it is set.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using System.Collections.Generic;
using ScottGarland;
using SelroLin;

using UnityEngine.Networking;

/// <summary>
/// Owns two pools under one table, 15 relic item views and 15 empty placeholders, plus 4 offer
/// views under another table. The pool size of 15 matches the slot cap checked in
/// BtnBootySlotPressed and SetBtnBootySlot, so list positions from 0 to 14 always have a view.
/// </summary>
public class BootyMgr : MonoBehaviour
{
	// Const
	protected const int I_RETRY = 3;

	// Manager Component
	[Header("Manager Component")]
	[SerializeField] protected ConnectDBMgr connectDBMgr;
	[SerializeField] protected GameUIMgr gameUIMgr;
	[SerializeField] protected GameMgr gameMgr;

	// UI
	[Space(5)]
	[Header("UI")]
	[SerializeField] protected Transform trfBtnBootySlot;
	[SerializeField] protected GameObject goBtnBootySlot;
	/// <summary>
	/// Shows "owned / slots", written by SetBootyCnt.
	/// </summary>
	[SerializeField] protected UILabel lblBootyCnt;
	/// <summary>
	/// Shows the price of the next slot, written by SetBtnBootySlot.
	/// </summary>
	[SerializeField] protected UILabel lblBtnBootySlot;
	[SerializeField] protected UITable tblBtnBootySlot;
	[SerializeField] protected UILabel lblBuyBtn;
	[SerializeField] protected UILabel lblChangeBtn;
	[SerializeField] protected UILabel lblSlotBooty;
	[SerializeField] protected UILabel lblAddSlot;

	// Booty Info
	[Space(5)]
	[Header("Booty Info")]
	[SerializeField] protected UISprite sprInfoIcon;
	[SerializeField] protected UISprite sprInfoBg;
	[SerializeField] protected UILabel lblInfoName;
	[SerializeField] protected UILabel lblInfoLevel;
	/// <summary>
	/// Star objects in the detail panel; ShowBootyInfo activates the first BaseStar of them.
	/// </summary>
	[SerializeField] protected GameObject[] arGoInfoStar;
	[SerializeField] protected UITable tblInfoStar;
	[SerializeField] protected UITable tblInfoInfo;
	/// <summary>
	/// One label per effect position up to Booty_EfcType.MAX; positions whose arEfcType is negative
	/// are hidden.
	/// </summary>
	[SerializeField] protected UILabel[] arLblInfoEfc;
	[SerializeField] protected GameObject goGroupSet;
	[SerializeField] protected UILabel lblInfoSetName;
	[SerializeField] protected UILabel[] arLblInfoEfcSet;
	[SerializeField] protected UISprite[] arSprInfoSetIcon;
	[SerializeField] protected UILabel[] arLblInfoSetName;
	[SerializeField] protected GameObject[] arGoInfoSetStar1;
	[SerializeField] protected GameObject[] arGoInfoSetStar2;
	[SerializeField] protected GameObject[] arGoInfoSetStar3;
	[SerializeField] protected GameObject[] arGoInfoSetStar4;
	/// <summary>
	/// Built in Awake from the four serialized star arrays, so row i holds the star objects of set
	/// member i and can be indexed inside the set loop of ShowBootyInfo.
	/// </summary>
	protected GameObject[][] arWGoInfoSetStar;
	[SerializeField] protected UITable[] arTblInfoSetStar;
	[SerializeField] protected UISprite[] arSprInfoSetBg;
	/// <summary>
	/// Cover drawn over a set member that the player does not own.
	/// </summary>
	[SerializeField] protected GameObject[] arGoInfoSetCover;
	[SerializeField] protected UITable tblInfoSetImg;
	[SerializeField] protected GameObject goBtnInfoSell;
	[SerializeField] protected UILabel lblInfoSellPrice;
	[SerializeField] protected UITable tblInfoSellPrice;
	/// <summary>
	/// Set effect labels use clrSetEfcEnable only when every arHaveItem entry of the set is true;
	/// otherwise they use clrSetEfcDisable.
	/// </summary>
	[SerializeField] protected Color clrSetEfcEnable;
	[SerializeField] protected Color clrSetEfcDisable;
	[SerializeField] protected UILabel lblInfoSet;
	[SerializeField] protected UILabel lblInfoBtnSell;

	// Booty Item
	[Space(5)]
	[Header("Booty Item")]
	[SerializeField] protected UIScrollView svBootyItem;
	[SerializeField] protected UITable tblBootyItem;
	[SerializeField] protected Transform trfTblBootyItem;
	/// <summary>
	/// Parking parent for the slot-expansion button once 15 slots are owned; this takes the button
	/// out of the item table's layout without destroying it.
	/// </summary>
	[SerializeField] protected Transform trfTblBootyInvisible;
	[SerializeField] protected GameObject prfBootyItem;
	[SerializeField] protected AudioSource asCommon;				// 공통 효과음
	[SerializeField] protected AudioSource asLvUp;					// 레벨업 사운드
	/// <summary>
	/// View i shows the relic at iHaveBootyList[i]; views at or past the owned count are hidden.
	/// </summary>
	protected BootyItem[] bootyItemList;
	[SerializeField] protected Transform trfEmptyBooty;

	// Booty Buy Item
	[Space(5)]
	[Header("Booty Buy Item")]
	[SerializeField] protected UILabel lblBootyRefreshTime;
	[SerializeField] protected UIScrollView svBootyBuy;
	[SerializeField] protected UITable tblBootyBuy;
	[SerializeField] protected Transform trfTblBootyBuy;
	[SerializeField] protected GameObject prfBootyBuyItem;
	[SerializeField] protected GameObject prfEmptyItem;
	[SerializeField] protected AudioSource asBuy;					// 유물구매 사운드
	/// <summary>
	/// Offer view i shows bootyBuyDataList[i]; the views are created hidden and filled by
	/// SetBuyItemInfo.
	/// </summary>
	protected BootyBuyItem[] bootyBuyItemList;
	/// <summary>
	/// Placeholder i is active only when i is at least the owned count and below BootySlot. For
	/// example, 3 owned and 5 slots activates placeholders 3 and 4.
	/// </summary>
	protected GameObject[] goEmptyItemList;
	[SerializeField] protected Transform trfEmptyBootyBuy;
	/// <summary>
	/// Number of offers currently shown; the offer scroll view is enabled only when this is at
	/// least 4.
	/// </summary>
	protected int iBootyBuyCnt;

	// Booty Refresh
	protected LeftTimeData ltBootyRefresh;

	// Booty Icon atlas
	private UIAtlas atlasBootyIcon;

	// 로딩
	protected bool bLoading = true;

	// 임시 변수
	protected int iCurBooty = -1;
	/// <summary>
	/// Position of the relic shown in the detail panel (or the offer index when opened through
	/// ShowBootyInfoLv1). SvPostSellBooty redraws the owned list from this position.
	/// </summary>
	protected int iCurBootyItem = -1;
	/// <summary>
	/// Offer index chosen in BuyNewBooty and read again in GetNewBooty after the confirmation
	/// popup.
	/// </summary>
	protected int iCurBootyBuy = -1;
	/// <summary>
	/// bootyDataList index of the offer being bought. It is kept in a field because ActionBuyBooty
	/// is a popup callback with no arguments.
	/// </summary>
	protected int iBuyIndex = -1;

	// Localization
	public void Localization()
	{
		// Every label is read again from LocalizationText, so calling this after a language change
		// updates the screen.
		this.lblBuyBtn.text = LocalizationText.GetText("all_buyrelic");
		this.lblChangeBtn.text = LocalizationText.GetText("all_changerelic");
		this.lblSlotBooty.text = LocalizationText.GetText("all_slotrelic");
		this.lblInfoSet.text = LocalizationText.GetText("all_set");
		this.lblInfoBtnSell.text = LocalizationText.GetText("all_sellbooty");
		this.lblAddSlot.text = LocalizationText.GetText("all_addslot");
		// Label widths change with the text, so the slot-button table is laid out again.
		this.tblBtnBootySlot.repositionNow = true;

		// bootyItemList stays null until CreateBootyItem runs in Start; a call before then only
		// sets the fixed labels.
		if (this.bootyItemList != null)
		{
			for (int i=0; i<this.bootyItemList.Length; i++)
			{
				this.bootyItemList[i].Localization();
			}
		}
	}

	// 시간 감소
	public void DecreaseTime(int itime)
	{
		// Fetches the NEW_BUY timer row if none is held yet; if it is still null, nothing below
		// runs.
		if (this.ltBootyRefresh == null)
		{
			this.ltBootyRefresh = this.connectDBMgr.GetLeftTimeDataOne((int)LeftTimeType.NEW_BUY);
		}

		if (this.ltBootyRefresh != null)
		{
			// Subtracts itime seconds without going below zero. With LeftTime 30 and itime 100,
			// the timer becomes 0; an itime of zero or less leaves it unchanged.
			if (this.ltBootyRefresh.LeftTime < itime)
			{
				this.ltBootyRefresh.LeftTime = 0;
			}
			else if (itime > 0)
			{
				this.ltBootyRefresh.LeftTime -= itime;
			}

			if (this.ltBootyRefresh.LeftTime <= 0)
			{
				this.lblBootyRefreshTime.text = string.Format("({0:#,00}:{1:00}:{2:00})",0,0,0);
			}
			else
			{
				// Splits seconds into h:m:s. For 3725: hour 1, beforehour 125, minute 2, second 5,
				// giving "(01:02:05)". The "#,00" hour format pads to two digits and adds group
				// separators past 999 hours.
				int hour = 0;
				int beforehour = this.ltBootyRefresh.LeftTime;
				if (this.ltBootyRefresh.LeftTime >= 3600)
				{
					hour = this.ltBootyRefresh.LeftTime / 3600;
					beforehour -= (hour*3600);
				}
				int minute = beforehour / 60;
				int second = beforehour % 60;
				this.lblBootyRefreshTime.text = string.Format("({0:#,00}:{1:00}:{2:00})",hour,minute,second);
			}
		}
	}

	// DB에 LeftTime Save
	public void SaveLeftTime(bool bnothread = false)
	{
		// Writes the current timer row through connectDBMgr; bnothread is passed through
		// unchanged, and ltBootyRefresh is null here if no timer row was ever found.
		this.connectDBMgr.UpdateLeftTimeData(this.ltBootyRefresh, bnothread);
	}

	protected void Awake ()
	{
		// Raised here and lowered only at the end of Start, so handlers that check it ignore input
		// until the pools exist.
		this.bLoading = true;

		if (this.ltBootyRefresh == null)
		{
			// Same fetch as in DecreaseTime; LoopShowEvent skips its ticks while this stays null.
			this.ltBootyRefresh = this.connectDBMgr.GetLeftTimeDataOne((int)LeftTimeType.NEW_BUY);
		}

		// Array 2차원 Array로 처리
		this.arWGoInfoSetStar = new GameObject[4][];
		// The rows reference the serialized arrays themselves, so activating row i's objects
		// affects the inspector-assigned star objects directly.
		this.arWGoInfoSetStar[0] = this.arGoInfoSetStar1;
		this.arWGoInfoSetStar[1] = this.arGoInfoSetStar2;
		this.arWGoInfoSetStar[2] = this.arGoInfoSetStar3;
		this.arWGoInfoSetStar[3] = this.arGoInfoSetStar4;
	}
	
	// Use this for initialization
	protected void Start ()
	{
		// Load Asset Money
		LoadAssetBootyIcon();

		// Order matters. The atlas is loaded first because CreateBootyItem and SetBuyItemInfo pick
		// the atlas overload of SetInfo only when it is present. Items are created before
		// placeholders so that placeholders follow them under the same table.
		CreateBootyItem();
		CreateEmptyItems();
		// Creates four hidden offer views and fills them; this can reset and reroll the offers if
		// the stored list is unusable.
		CreateBuyItems();

		// Booty Cnt
		SetBootyCnt();

		// Show Event
		StartCoroutine(LoopShowEvent());

		// Localization
		this.Localization();

		// Handlers that check bLoading accept input from here on.
		this.bLoading = false;
	}

	// 이벤트 갱신 Coroutine
	protected IEnumerator LoopShowEvent ()
	{
		// Runs for the life of the component, ticking once per real-time second, so changes to
		// time scale do not slow the countdown.
		while (true)
		{
			yield return new WaitForSecondsRealtime(1.0f);

			// With no timer row there is nothing to count; this loop never fetches the row itself.
			if (this.ltBootyRefresh == null) continue;

			if (this.ltBootyRefresh.LeftTime > 0)
			{
				// Counts down by one and redraws with the same formatting as DecreaseTime. At zero
				// the label reads "(00:00:00)", and later ticks leave the value alone until
				// BtnRefreshPressed sets a new one.
				this.ltBootyRefresh.LeftTime --;
				if (this.ltBootyRefresh.LeftTime <= 0)
				{
					this.ltBootyRefresh.LeftTime = 0;
					this.lblBootyRefreshTime.text = string.Format("({0:#,00}:{1:00}:{2:00})",0,0,0);
				}
				else
				{
					int hour = 0;
					int beforehour = this.ltBootyRefresh.LeftTime;
					if (this.ltBootyRefresh.LeftTime >= 3600)
					{
						hour = this.ltBootyRefresh.LeftTime / 3600;
						beforehour -= (hour*3600);
					}
					int minute = beforehour / 60;
					int second = beforehour % 60;
					this.lblBootyRefreshTime.text = string.Format("({0:#,00}:{1:00}:{2:00})",hour,minute,second);
				}
			}
		}
	}

	// 유물 아이콘 Atlas
	public void LoadAssetBootyIcon()
	{
		// One atlas from DataMgr is shared by the main icon and the set member icons; the loop
		// indexes four set icons, so arSprInfoSetIcon needs at least four entries.
		this.atlasBootyIcon = DataMgr.Instance.GetAtlasBootyIcon();

		this.sprInfoIcon.atlas = this.atlasBootyIcon;

		for (int i=0; i<4; i++)
		{
			this.arSprInfoSetIcon[i].atlas = this.atlasBootyIcon;
		}
	}

	// 유물 구매 버튼 눌렀을 때
	public void BtnNewBootyPressed ()
	{
		// Also invoked by name from every empty placeholder, as wired in CreateEmptyItems.
		if (bLoading)	return;
		bLoading = true;

		gameUIMgr.OpenBootyBuy();

		bLoading = false;
	}

	// 유물 슬롯 확장 버튼 눌렀을 때 : 팝업창 여는 작업
	public void BtnBootySlotPressed()
	{
		if (bLoading)	return;
		bLoading = true;

		// 15 slots is the cap, matching the 15 pooled item and placeholder views.
		if (DataMgr.playData.BootySlot >= 15)
		{
			// 모두 열림
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_nobuy"));
		}
		else
		{
			// Price of expanding from the current count; SetBtnBootySlot shows the same value on
			// the button.
			BigInteger biprice = DataMgr.Instance.CalcBootySlotPrice(DataMgr.playData.BootySlot);
			
			// This is only a check of the local balance; a server answer of NODIA is still handled
			// in SvGetBuySlot.
			if (DataMgr.playData.GameDia < biprice)
			{
				// 재화 부족
				gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 
					(int)PopupText.DIA, LocalizationText.GetText("all_buydia"), 
					LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
			}
			else
			{
				// The GameDia confirmation popup calls ActionAddBootySlotDia when accepted.
				gameUIMgr.OpenPopupUseDia(biprice, ActionAddBootySlotDia);
			}
		}

		bLoading = false;
	}

	// 유물 슬롯 확장 실행 : SV 호출
	public void ActionAddBootySlotDia ()
	{
		// Returns at once while offline; otherwise the coroutine would wait for a connection
		// behind the cover.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
			return;
		}

		// bLoading and the cover stay on until SvGetBuySlot ends; every exit of that coroutine
		// releases the cover.
		bLoading = true;
		CoverMgr.CoverHold();
		StartCoroutine(SvGetBuySlot());
	}

	// 유물 슬롯 확장 : SV 전송
	private IEnumerator SvGetBuySlot()
	{
		// CheckNetwork runs first, then the loop waits in half-second steps until the device
		// reports a network, with no timeout.
		gameUIMgr.CheckNetwork();
		while (Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.5f);
		}

		// Refresh AccessToken : acctk ~ 1hour, reftk ~ 1week
		DataMgr.Instance.RefreshUserToken();
		
		// Refresh AccessToken Loop Wait
		while (DataMgr.Instance.iRefreshUserToken == -1)	{	yield return YieldInstructionCache.WaitForSeconds(.1f);	}
		
		// Requset : Buy Item Slot Data
		JsonCharGoodsData data = null;
		// Runs after the token refresh has left its pending value of -1. A status other than 0 or
		// an empty token ends the flow at once without retrying.
		for (int i=0; i<=BootyMgr.I_RETRY; i++)
		{
			string sztkn = DataMgr.Instance.GetAccessToken();
			if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(sztkn))
			{
				Debug.Log(DataMgr.Instance.iRefreshUserToken);
				// Use My DB Datas
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			
			// A GET with no body; the answer is read as JsonCharGoodsData, whose goods and
			// charData fields are applied after the loop.
			UnityWebRequest request = UnityWebRequest.Get("https://game.example/api/v1/data/dungeon/buyslot");
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", sztkn);
			request.SetRequestHeader ("Content-Type", "application/json");
			yield return request.Send();
		
			// A request that did not finish, a transport error or an empty body counts as a failed
			// attempt; the request is disposed before the next try.
			if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
			{
				Debug.Log ("Error: RecvDataFromServer");
				request.Dispose();
				// Use My DB Datas

				if (i < BootyMgr.I_RETRY)	continue;
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			
			// Server Response : JSON Parse
			string strresult = request.downloadHandler.text.Trim();
			request.Dispose();
			
			// Error Message
			ReqError errordata = null;
			// The body is first tried as an error envelope, and parse exceptions are ignored; only
			// an errors.code other than ZERO takes the error branch, and anything else falls
			// through to the payload parse.
			try	{	errordata = JsonUtility.FromJson<ReqError>(strresult);	}	catch {	}

			if (errordata != null && errordata.errors != null && errordata.errors.code != (int)Svr_ResponseCode.ZERO)
			{
				switch (errordata.errors.code)
				{
				// The server reports another session: Firebase and saved prefs are cleared, and
				// the popup's OK calls GameFinish. This path releases the cover but leaves
				// bLoading raised.
				case (int)Svr_ResponseCode.DUPLICATED_IP:
					SignOut();
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, 
						LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
					CoverMgr.CoverRelease();
					yield break;
				// The server reports a balance shortage; the popup matches the local check in
				// BtnBootySlotPressed.
				case (int)Svr_ResponseCode.NODIA:
					gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 
						(int)PopupText.DIA, LocalizationText.GetText("all_buydia"), 
						LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				case (int)Svr_ResponseCode.INVALID_DATA:	// 유물 슬롯 제한갯수 초과
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"));
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				// Any other code is retried; on the last attempt the raw body is logged and a
				// restart message is shown.
				default:
					if (i < BootyMgr.I_RETRY)	continue;
					Debug.Log(strresult);
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				}
			}
			
			// Second parse into the payload type; an exception here is retried like a network
			// failure.
			try	{	data = JsonUtility.FromJson<JsonCharGoodsData>(strresult);	}
			catch (Exception e)
			{
				Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
				// Use My DB Datas

				if (i < BootyMgr.I_RETRY)	continue;
				Debug.Log(strresult);
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			
			// The payload must carry goods with a _GameDia array long enough to index
			// Goods_CdIdx.GameDia; otherwise the attempt counts as failed.
			if (data == null || data.goods == null || data.goods.GameDia == null || data.goods._GameDia.Length <= (int)Goods_CdIdx.GameDia)
			{
				if (i < BootyMgr.I_RETRY)	continue;
				Debug.Log(strresult);
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			
			// 성공한 Data
			break;
		}

		// 유물 슬롯 개수 Update
		DataMgr.playData.BootySlot = data.charData.ID;
		// Price of the slot just bought, for analytics. If the server now reports 11 slots, the
		// charge is priced from 10, the count the button showed before purchase.
		BigInteger biprice = DataMgr.Instance.CalcBootySlotPrice(DataMgr.playData.BootySlot-1);

		// Analytics
		AnalyticsMgr.EventUseDia("BootySlot", biprice);

		// goods : diamond update
		gameMgr.SetGoods(data.goods);

		// Booty Cnt
		SetBootyCnt();

		// 빈 슬롯 SetActive
		ReInitEmptyItems();

		// 유물 슬롯 Image Set
		SetBtnBootySlot();

		// 슬롯 늘리며 드랍 유물 바뀜
		StartCoroutine(UpdateListAfter());
		// Balances come from the server response through SetGoods, and UpdateListAfter scrolls to
		// the bottom a frame later so the newly opened placeholder can be seen; the cover is
		// released only after all views are updated.
		CoverMgr.CoverRelease();
		
		this.bLoading = false;
	}

	// 유물 슬롯 확장 버튼 UI Set
	protected void SetBtnBootySlot()
	{
		// The button shows the price of the next slot, computed from the current count.
		this.lblBtnBootySlot.text = DataMgr.Instance.CalcBootySlotPrice(DataMgr.playData.BootySlot).ToStringFormatComma();
		this.tblBtnBootySlot.repositionNow = true;

		// 슬롯이 max이상이면 하나만 남겨놓고 모두 child 그대로 놔두고 Move Scroll View Grid
		if (DataMgr.playData.BootySlot < 15)
		{
			// Below the cap, the button is a child of the item table and is laid out with the
			// items; at 15 slots it is moved to the invisible parent.
			this.trfBtnBootySlot.SetParent(this.trfTblBootyItem);
		}
		else
		{
			this.trfBtnBootySlot.SetParent(this.trfTblBootyInvisible);
		}

		// Reparenting away and back puts trfEmptyBooty last among the table's children, because
		// SetParent to a new parent appends the child at the end.
		this.trfEmptyBooty.SetParent(this.svBootyItem.transform);
		this.trfEmptyBooty.SetParent(this.trfTblBootyItem);
		this.tblBootyItem.repositionNow = true;
		this.svBootyItem.ResetPosition();
	}

	// 유물 갯수 UI Set
	protected void SetBootyCnt()
	{
		// For example, 3 owned and 10 slots shows "3 / 10"; counts of 1000 or more get group
		// separators.
		this.lblBootyCnt.text = string.Format("{0:#,0} / {1:#,0}", DataMgr.Instance.iHaveBootyList.Count, DataMgr.playData.BootySlot);
	}
	
	// 슬롯이 늘어났을 때 보유 유물 보이는 곳 업데이트
	protected IEnumerator UpdateListAfter()
	{
		// Waits for the end of this frame and one more frame so that the table has repositioned
		// before the view scrolls to the bottom.
		yield return YieldInstructionCache.WaitForEndOfFrame;
		yield return null;

		this.svBootyItem.ResetPositionBottom();
	}

	// 빈 유물 Slot 만들기
	protected void CreateEmptyItems ()
	{
		// One placeholder per possible slot; which ones show is decided against the owned count
		// and BootySlot.
		this.goEmptyItemList = new GameObject[15];
		for (int i=0; i<15; i++)
		{
			this.goEmptyItemList[i] = Instantiate(this.prfEmptyItem) as GameObject;
			this.goEmptyItemList[i].transform.SetParent(this.trfTblBootyItem);
			this.goEmptyItemList[i].transform.localScale = Vector3.one;
			// The click handler is given by method name, so renaming BtnNewBootyPressed would
			// silently break every placeholder.
			this.goEmptyItemList[i].GetComponent<EmptyItem>().SetEmptyMethod(this, "BtnNewBootyPressed", this.asCommon);
			this.goEmptyItemList[i].GetComponent<EmptyItem>().Localization();
			// Active only between the owned count and the slot count, as in the goEmptyItemList
			// example.
			this.goEmptyItemList[i].SetActive(i >= DataMgr.Instance.iHaveBootyList.Count && i < DataMgr.playData.BootySlot);
		}

		// Moves the slot button and trfEmptyBooty after the new placeholders and lays the table
		// out.
		this.SetBtnBootySlot();
	}

	// 빈 유물 Slot 다시 셋팅하기
	protected void ReInitEmptyItems ()
	{
		for (int i=0; i<this.goEmptyItemList.Length; i++)
		{
			this.goEmptyItemList[i].SetActive (i >= DataMgr.Instance.iHaveBootyList.Count && i < DataMgr.playData.BootySlot);
		}
		
		this.SetBtnBootySlot();
	}

	// 보유한 유물 리스트 만들기
	protected void CreateBootyItem ()
	{
		// Every view is created even when fewer relics are owned, so GetNewBooty can later
		// activate the view at the next position.
		this.bootyItemList = new BootyItem[15];

		for (int i=0; i<15; i++)
		{
			GameObject item = Instantiate(this.prfBootyItem) as GameObject;
			item.transform.SetParent(this.trfTblBootyItem);
			item.transform.localScale = Vector3.one;
			this.bootyItemList[i] = item.GetComponent<BootyItem>();
			this.bootyItemList[i].SetIndex(i);
			this.bootyItemList[i].SetBootyMgr(this);
			this.bootyItemList[i].Localization();
			this.bootyItemList[i].SetSound(asCommon, asLvUp);

			// Positions below the owned count are filled from bootyDataList through
			// iHaveBootyList; later ones are hidden.
			if (i < DataMgr.Instance.iHaveBootyList.Count)
			{
				// 유물 정보 Set
				int idx = DataMgr.Instance.iHaveBootyList[i];

				item.SetActive(true);
				this.bootyItemList[i].SetInfo(DataMgr.Instance.bootyDataList[idx].Name, DataMgr.Instance.bootyDataList[idx].BaseStar);
				// The atlas overload is used when the atlas loaded; otherwise the sprite is set by
				// path alone.
				if (this.atlasBootyIcon != null)
				{
					this.bootyItemList[i].SetInfo(this.atlasBootyIcon, DataMgr.Instance.bootyDataList[idx].Path);
				}
				else
				{
					this.bootyItemList[i].SetInfo(DataMgr.Instance.bootyDataList[idx].Path);
				}
				// At level 1 or above the stored arCurEfc values are shown; at level 0 the base
				// effect is computed from type, BaseStar and Proper.
				bool blv1 = DataMgr.Instance.bootyDataList[idx].Level >= 1;
				string szefc = string.Empty;
				for (int j=0; j<(int)Booty_EfcType.MAX; j++)
				{
					// A negative effect type ends the effect list, so effects must be packed from
					// position 0.
					if (DataMgr.Instance.bootyDataList[idx].arEfcType[j] < 0)	break;
					string sztmp = StringMgr.Instance.GetEfcText(
						DataMgr.Instance.bootyDataList[idx].arEfcType[j],
						blv1 ? DataMgr.Instance.bootyDataList[idx].arCurEfc[j] : DataMgr.Instance.CalcBootyBaseEfc(
							DataMgr.Instance.bootyDataList[idx].arEfcType[j],
							DataMgr.Instance.bootyDataList[idx].BaseStar,
							DataMgr.Instance.bootyDataList[idx].Proper));
					// Effects are joined with newlines, e.g. two effects give "first\nsecond".
					if (j < 1)	szefc = sztmp;
					else	szefc = StringMgr.Instance.CombineAllString(new string[] {szefc, "\n", sztmp});
				}
				this.bootyItemList[i].SetEfc(szefc);
				this.bootyItemList[i].SetLevel(DataMgr.Instance.bootyDataList[idx].Level, DataMgr.Instance.bootyDataList[idx].MaxLevel);
				// CurPrice is the cost of the next level-up, shown on the level-up button.
				this.bootyItemList[i].SetLvUp(DataMgr.Instance.bootyDataList[idx].CurPrice.ToStringFormat());
			}
			else
			{
				// Hidden views still get the atlas with an empty sprite name, so a later fill only
				// needs to set the sprite.
				if (this.atlasBootyIcon != null)
				{
					this.bootyItemList[i].SetInfo(this.atlasBootyIcon, string.Empty);
				}
				item.SetActive(false);
			}
		}

		// Same move-to-end step as in SetBtnBootySlot, so trfEmptyBooty follows the items.
		this.trfEmptyBooty.SetParent(this.svBootyItem.transform);
		this.trfEmptyBooty.SetParent(this.trfTblBootyItem);
		this.tblBootyItem.repositionNow = true;
		this.svBootyItem.ResetPosition();
	}

	// 보유한 유물 리스트 다시 만들기
	protected void ReInitBootyItem (int iitem = 0)
	{
		// Redraws from iitem onward only, since removing an owned entry shifts every later entry
		// left. Selling the relic at position 2 of 5 redraws positions 2 through 14.
		for (int i=iitem; i<15; i++)
		{
			if (i < DataMgr.Instance.iHaveBootyList.Count)
			{
				// 유물 정보 Set
				int idx = DataMgr.Instance.iHaveBootyList[i];

				this.bootyItemList[i].gameObject.SetActive(true);
				this.bootyItemList[i].SetInfo(DataMgr.Instance.bootyDataList[idx].Name, DataMgr.Instance.bootyDataList[idx].BaseStar);
				// Only the path overload of SetInfo is used here, unlike CreateBootyItem.
				this.bootyItemList[i].SetInfo(DataMgr.Instance.bootyDataList[idx].Path);
				bool blv1 = DataMgr.Instance.bootyDataList[idx].Level >= 1;
				string szefc = string.Empty;
				for (int j=0; j<(int)Booty_EfcType.MAX; j++)
				{
					if (DataMgr.Instance.bootyDataList[idx].arEfcType[j] < 0)	break;
					string sztmp = StringMgr.Instance.GetEfcText(
						DataMgr.Instance.bootyDataList[idx].arEfcType[j],
						blv1 ? DataMgr.Instance.bootyDataList[idx].arCurEfc[j] : DataMgr.Instance.CalcBootyBaseEfc(
							DataMgr.Instance.bootyDataList[idx].arEfcType[j],
							DataMgr.Instance.bootyDataList[idx].BaseStar,
							DataMgr.Instance.bootyDataList[idx].Proper));
					if (j < 1)	szefc = sztmp;
					else	szefc = StringMgr.Instance.CombineAllString(new string[] {szefc, "\n", sztmp});
				}
				this.bootyItemList[i].SetEfc(szefc);
				this.bootyItemList[i].SetLevel(DataMgr.Instance.bootyDataList[idx].Level, DataMgr.Instance.bootyDataList[idx].MaxLevel);
				this.bootyItemList[i].SetLvUp(DataMgr.Instance.bootyDataList[idx].CurPrice.ToStringFormat());
			}
			else
			{
				this.bootyItemList[i].gameObject.SetActive(false);
			}
		}

		// Counts, placeholders and the slot button are refreshed because the owned count may have
		// changed.
		this.SetBootyCnt();
		this.ReInitEmptyItems();
		this.svBootyItem.ResetPosition();
	}

	// 유물 업그레이드 버튼 눌렀을 때 : SV 호출
	public void LvUpItem (int i)
	{
		// i is a list position, turned into a bootyDataList index through iHaveBootyList below.
		if (bLoading)	return;

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
			return;
		}

		// Raised for the rest of the handler so a second tap in the same call is ignored.
		bLoading = true;

		int idx = DataMgr.Instance.iHaveBootyList[i];

		// Refuses the level-up at MaxLevel; otherwise the handler compares GameArtfPoint against
		// CurPrice before spending.
		if (DataMgr.Instance.bootyDataList[idx].Level >= DataMgr.Instance.bootyDataList[idx].MaxLevel)
		{
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_maxlv"));
		}
		else if (DataMgr.playData.GameArtfPoint < DataMgr.Instance.bootyDataList[idx].CurPrice)
		{
			// 게임 내 재화 부족
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_noartf"),
				13, LocalizationText.GetText("all_ok"), null);
		}
		else
		{
			// The server post gets the balance and level from before the change, while the local
			// change below is applied whatever the server answers.
			BigInteger useartf = DataMgr.Instance.bootyDataList[idx].CurPrice;
			StartCoroutine(SvPostBootyLvUp(
				idx, DataMgr.playData.GameArtfPoint, useartf, DataMgr.Instance.bootyDataList[idx].Level));

			// SV 호출에 관계없이 결과값에 반영
			{
				// 게임 내 재화 차감
				gameMgr.SubArtfPoint(useartf);

				// Level Up	+ db Update
				DataMgr.Instance.bootyDataList[idx].Level ++;
				// The level is raised and written to the database first, since the price and
				// effects below are computed from the new level.
				int ilv = DataMgr.Instance.bootyDataList[idx].Level;
				connectDBMgr.UpdateBootyData(DataMgr.Instance.bootyDataList[idx].ID, ilv, false);

				// LvUp Price
				DataMgr.Instance.bootyDataList[idx].CurPrice = DataMgr.Instance.CalcBootyPrice(
					DataMgr.Instance.bootyDataList[idx].BaseStar, ilv, DataMgr.Instance.bootyDataList[idx].BasePrice);

				// Check Set Item
				if (ilv == 1)
				{
					// Set membership is checked only when the level has just become 1.
					DataMgr.Instance.CheckSetItem(
						DataMgr.Instance.bootyDataList[idx].ID, 
						DataMgr.Instance.bootyDataList[idx].Level, 
						DataMgr.Instance.bootyDataList[idx].SetType);
				}

				// Efc + db Update
				string szefc = string.Empty;
				for (int j=0; j<(int)Booty_EfcType.MAX; j++)
				{
					if (DataMgr.Instance.bootyDataList[idx].arEfcType[j] < 0)	break;
					// Each effect is recomputed for the new level and pushed through SetEfcBooty;
					// the displayed text uses the same values.
					DataMgr.Instance.bootyDataList[idx].arCurEfc[j] = DataMgr.Instance.CalcBootyCurEfc(
						DataMgr.Instance.bootyDataList[idx].arEfcType[j], DataMgr.Instance.bootyDataList[idx].BaseStar, 
						DataMgr.Instance.bootyDataList[idx].Proper, DataMgr.Instance.bootyDataList[idx].Level);
					DataMgr.Instance.SetEfcBooty(idx, j, DataMgr.Instance.bootyDataList[idx].arCurEfc[j]);
					string sztmp = StringMgr.Instance.GetEfcText(
						DataMgr.Instance.bootyDataList[idx].arEfcType[j], DataMgr.Instance.bootyDataList[idx].arCurEfc[j]);
					if (j < 1)	szefc = sztmp;
					else	szefc = StringMgr.Instance.CombineAllString(new string[] {szefc, "\n", sztmp});
				}

				// UI : Efc
				this.bootyItemList[i].SetEfc(szefc);
				// Updates the same list view i that was tapped, then plays the level-up effect.
				this.bootyItemList[i].SetLevel(ilv, DataMgr.Instance.bootyDataList[idx].MaxLevel);
				this.bootyItemList[i].SetLvUp(DataMgr.Instance.bootyDataList[idx].CurPrice.ToStringFormat());

				// LvUp Effect
				this.bootyItemList[i].ShowLvUpEfc();
			}
		}
		
		this.bLoading = false;
	}

	// 유물 업그레이드 : SV 전송
	private IEnumerator SvPostBootyLvUp (int index, BigInteger prevartf, BigInteger useartf, int iprevlv)
	{
		// Runs in the background with no cover, and its result does not change local state; it
		// only reports the change.
		Debug.Log("SvPostBootyLvUp Begin");

		// For Artf Logging
		useartf *= -1;

		// INTERNET UNREACHABLE
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			// While offline the report is dropped and the local level-up stays.
			Debug.Log("Internet Not Rechable");
			yield break;
		}
		
		// Refresh AccessToken : acctk ~ 1hour, reftk ~ 1week
		DataMgr.Instance.RefreshUserToken();
		
		// Refresh AccessToken Loop Wait
		while (DataMgr.Instance.iRefreshUserToken == -1)	{	yield return YieldInstructionCache.WaitForSeconds(.1f);	}
		
		// Same token and retry scheme as SvGetBuySlot, but failures end silently with no popup and
		// no bLoading change.
		for (int i=0; i<=BootyMgr.I_RETRY; i++)
		{
			string sztkn = DataMgr.Instance.GetAccessToken();
			if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(sztkn))
			{
				Debug.Log(DataMgr.Instance.iRefreshUserToken);
				// Use My DB Datas
				yield break;
			}
			
			// useartf was negated above, so a price of 500 is sent as "-500" together with the
			// prior balance, relic ID and prior level; the final argument is 1 here and 0 in the
			// sell and buy reports.
			jLogArtfBody body = new jLogArtfBody(
				prevartf.ToStringFormat(), useartf.ToStringFormat(), DataMgr.Instance.bootyDataList[index].ID, iprevlv, 1);
			UnityWebRequest request = new UnityWebRequest("https://game.example/api/v1/data/dungeon/lvup", 
			                                              UnityWebRequest.kHttpVerbPOST);
			request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(body)));
			request.downloadHandler = new DownloadHandlerBuffer();
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", sztkn);
			request.SetRequestHeader ("Content-Type", "application/json");
			yield return request.Send();
			
			if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
			{
				Debug.Log ("Error: RecvDataFromServer");
				request.Dispose();
				// Use My DB Datas

				if (i < BootyMgr.I_RETRY)	continue;
				yield break;
			}
			
			// Server Response : JSON Parse
			string strresult = request.downloadHandler.text.Trim();
			request.Dispose();
			
			// Error Message
			ReqError errordata = null;
			try	{	errordata = JsonUtility.FromJson<ReqError>(strresult);	}	catch {	}

			// Only DUPLICATED_IP has its own handling here; every other error code is retried and
			// then dropped.
			if (errordata != null && errordata.errors != null && errordata.errors.code != (int)Svr_ResponseCode.ZERO)
			{
				switch (errordata.errors.code)
				{
					case (int)Svr_ResponseCode.DUPLICATED_IP:
						SignOut();
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, 
						                           LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
						yield break;
				}

				if (i < BootyMgr.I_RETRY)	continue;
				Debug.Log(strresult);
				yield break;
			}
			
			// The success payload is an ErrorCodeMsg, and only a code of 0 counts as success.
			ErrorCodeMsg data = null;
			try	{	data = JsonUtility.FromJson<ErrorCodeMsg>(strresult);	}
			catch (Exception e)
			{
				Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
				// Use My DB Datas

				if (i < BootyMgr.I_RETRY)	continue;
				Debug.Log(strresult);
				yield break;
			}
			
			if (data == null || data.code != 0)
			{
				if (i < BootyMgr.I_RETRY)	continue;
				Debug.Log(strresult);
				yield break;
			}
			
			// 성공한 Data
			break;
		}
		
		Debug.Log("SvPostBootyLvUp Finished");
	}

	// 유물 정보 보기
	public void ShowBootyInfo (int iitem)
	{
		if (bLoading)	return;
		this.bLoading = true;

		// Both indices are kept for BtnSellBootyPressed and SvPostSellBooty: iCurBootyItem is the
		// list position and iCurBooty the bootyDataList index.
		this.iCurBootyItem = iitem;
		this.iCurBooty = DataMgr.Instance.iHaveBootyList[this.iCurBootyItem];

		this.gameUIMgr.OpenBootyInfo();

		// 정보 셋팅
		int ilv = DataMgr.Instance.bootyDataList[this.iCurBooty].Level;

		// Selling is offered only for relics at level 1 or above.
		this.goBtnInfoSell.SetActive(ilv > 0);

		this.sprInfoIcon.spriteName = DataMgr.Instance.bootyDataList[this.iCurBooty].Path;
		this.lblInfoLevel.text = string.Format("Lv.{0:#,0}", ilv);
		this.lblInfoName.text = DataMgr.Instance.bootyDataList[this.iCurBooty].Name;
		int istar = DataMgr.Instance.bootyDataList[this.iCurBooty].BaseStar;
		for (int i=0; i<this.arGoInfoStar.Length; i++)
		{
			this.arGoInfoStar[i].SetActive(i < istar);
		}
		// The background is chosen by BaseStar, used directly as an index into
		// Global.arStr_IconBg.
		this.sprInfoBg.spriteName = Global.arStr_IconBg[istar];
		this.tblInfoStar.repositionNow = true;
		this.tblInfoInfo.repositionNow = true;

		// 판매 가격
		this.lblInfoSellPrice.text = DataMgr.constData.PRICE_BootySell.ToString();
		// The sell price shown is the fixed GameDia charge from constData.
		this.tblInfoSellPrice.repositionNow = true;

		// Effect text uses arCurEfc when owned at level 1 or above, otherwise the computed base
		// effect, as in CreateBootyItem.
		for (int i=0; i<(int)Booty_EfcType.MAX; i++)
		{
			if (DataMgr.Instance.bootyDataList[this.iCurBooty].arEfcType[i] >= 0)
			{
				this.arLblInfoEfc[i].gameObject.SetActive(true);
				this.arLblInfoEfc[i].text = StringMgr.Instance.GetEfcText(
					DataMgr.Instance.bootyDataList[this.iCurBooty].arEfcType[i],
					ilv > 0 ? DataMgr.Instance.bootyDataList[this.iCurBooty].arCurEfc[i] : DataMgr.Instance.CalcBootyBaseEfc(
						DataMgr.Instance.bootyDataList[this.iCurBooty].arEfcType[i],
						DataMgr.Instance.bootyDataList[this.iCurBooty].BaseStar,
						DataMgr.Instance.bootyDataList[this.iCurBooty].Proper));
			}
			else
			{
				this.arLblInfoEfc[i].gameObject.SetActive(false);
			}
		}

		// 세트 아이템 설명
		int iset = DataMgr.Instance.bootyDataList[this.iCurBooty].SetType;
		// A negative SetType means no set, and the whole set group is hidden.
		if (iset >= 0)
		{
			this.goGroupSet.SetActive(true);

			// 혹시 SetType이 Index로 들어갈 경우, SetType값으로 다시 찾기
			if (DataMgr.Instance.bootyDataList[this.iCurBooty].SetType != DataMgr.Instance.bootySetList[iset].ID)
			{
				// If bootySetList[SetType] does not have that ID, the list is searched for the
				// entry whose ID equals SetType; if none matches, iset keeps the original value.
				for (int iSetIdx=0; iSetIdx<DataMgr.Instance.bootySetList.Length; iSetIdx++)
				{
					if (DataMgr.Instance.bootyDataList[this.iCurBooty].SetType == 
					    DataMgr.Instance.bootySetList[iSetIdx].ID)
					{
						// 찾았다면
						iset = iSetIdx;
						break;
					}
				}
			}

			// 소지한 세트 아이템 갯수 / 전체 세트 아이템 갯수 확인
			int isetcnt = 0;
			// ihavecnt and isetcnt count only member positions with arSetItem of 0 or more, while
			// bSetComplete needs arHaveItem true at every position up to Booty_ItemSetIdx.MAX.
			int ihavecnt = 0;
			bool bSetComplete = true;
			for (int i=0; i<(int)Booty_ItemSetIdx.MAX; i++)
			{
				if (!DataMgr.Instance.bootySetList[iset].arHaveItem[i])
				{
					bSetComplete = false;
				}

				if (DataMgr.Instance.bootySetList[iset].arSetItem[i] >= 0)
				{
					isetcnt++;
					if (DataMgr.Instance.bootySetList[iset].arHaveItem[i])	ihavecnt++;
				}
			}
			// The localized pattern receives the set name, owned count and member count, e.g. 2
			// and 3 for a three-member set with two owned.
			this.lblInfoSetName.text = string.Format(LocalizationText.GetText("bootyset_name"),
			                                         DataMgr.Instance.bootySetList[iset].Name, ihavecnt, isetcnt);

			// Set Efc
			for (int i=0; i<(int)Booty_ItemSetIdx.MAX; i++)
			{
				if (DataMgr.Instance.bootySetList[iset].arEfcType[i] >= 0)
				{
					this.arLblInfoEfcSet[i].gameObject.SetActive(true);
					this.arLblInfoEfcSet[i].text = StringMgr.Instance.GetEfcText(
						DataMgr.Instance.bootySetList[iset].arEfcType[i],
						DataMgr.Instance.bootySetList[iset].arBaseEfc[i]);
					// Every set effect line is coloured by completion of the whole set, not by the
					// member in the same position.
					this.arLblInfoEfcSet[i].color = bSetComplete ? this.clrSetEfcEnable : this.clrSetEfcDisable;
				}
				else
				{
					this.arLblInfoEfcSet[i].gameObject.SetActive(false);
				}

				int iiteminfo = DataMgr.Instance.bootySetList[iset].arSetItem[i];
				// Relic references inside a set are relic IDs, starting from 1 in the DB, so 0 and
				// below mean no item. A value of 0 hides the icon.
				if (iiteminfo > 0)	// booty index가 DB에서 ref_booty 값이 index 1부터 시작함
				{
					// The member ID is turned into a bootyDataList array index by searching on ID.
					iiteminfo = Array.FindIndex(DataMgr.Instance.bootyDataList, b => b.ID == DataMgr.Instance.bootySetList[iset].arSetItem[i]);
					this.arSprInfoSetIcon[i].gameObject.SetActive(true);
					this.arSprInfoSetIcon[i].spriteName = DataMgr.Instance.bootyDataList[iiteminfo].Path;
					this.arLblInfoSetName[i].text = DataMgr.Instance.bootyDataList[iiteminfo].Name;
					// The cover is shown over members the player does not own.
					this.arGoInfoSetCover[i].SetActive(!DataMgr.Instance.bootySetList[iset].arHaveItem[i]);
					int istaritem = DataMgr.Instance.bootyDataList[iiteminfo].BaseStar;
					// Row i of arWGoInfoSetStar holds this member's stars; the first BaseStar of
					// them are shown.
					for (int j=0; j<this.arWGoInfoSetStar[i].Length; j++)
					{
						this.arWGoInfoSetStar[i][j].SetActive(j < istaritem);
					}
					this.arTblInfoSetStar[i].repositionNow = true;
					this.arSprInfoSetBg[i].spriteName = Global.arStr_IconBg[istaritem];
				}
				else
				{
					this.arSprInfoSetIcon[i].gameObject.SetActive(false);
				}
			}

			// The member images table is laid out again after icons are shown or hidden.
			this.tblInfoSetImg.repositionNow = true;
		}
		else
		{
			this.goGroupSet.SetActive(false);
		}

		this.bLoading = false;
	}

	// 유물 정보 보기
	public void ShowBootyInfoLv1 (int iitem)
	{
		if (bLoading)	return;
		this.bLoading = true;

		this.iCurBootyItem = iitem;
		// iitem is an offer index here; the relic is read from bootyBuyDataList, which is why the
		// panel shows its level 0 state.
		this.iCurBooty = DataMgr.Instance.bootyBuyDataList[iitem].BootyIndex;

		this.gameUIMgr.OpenBootyInfo();

		// 정보 셋팅
		int ilv = 0;

		// With level fixed at 0 the sell button is hidden and base effects are shown.
		this.goBtnInfoSell.SetActive(ilv > 0);

		this.sprInfoIcon.spriteName = DataMgr.Instance.bootyDataList[this.iCurBooty].Path;
		this.lblInfoLevel.text = string.Format("Lv.{0:#,0}", ilv);
		this.lblInfoName.text = DataMgr.Instance.bootyDataList[this.iCurBooty].Name;
		int istar = DataMgr.Instance.bootyDataList[this.iCurBooty].BaseStar;
		for (int i=0; i<this.arGoInfoStar.Length; i++)
		{
			this.arGoInfoStar[i].SetActive(i < istar);
		}
		this.sprInfoBg.spriteName = Global.arStr_IconBg[istar];
		this.tblInfoStar.repositionNow = true;
		this.tblInfoInfo.repositionNow = true;

		// 판매 가격
		this.lblInfoSellPrice.text = DataMgr.constData.PRICE_BootySell.ToString();
		this.tblInfoSellPrice.repositionNow = true;

		for (int i=0; i<(int)Booty_EfcType.MAX; i++)
		{
			if (DataMgr.Instance.bootyDataList[this.iCurBooty].arEfcType[i] >= 0)
			{
				this.arLblInfoEfc[i].gameObject.SetActive(true);
				this.arLblInfoEfc[i].text = StringMgr.Instance.GetEfcText(
					DataMgr.Instance.bootyDataList[this.iCurBooty].arEfcType[i],
					ilv > 0 ? DataMgr.Instance.bootyDataList[this.iCurBooty].arCurEfc[i] : DataMgr.Instance.CalcBootyBaseEfc(
						DataMgr.Instance.bootyDataList[this.iCurBooty].arEfcType[i],
						DataMgr.Instance.bootyDataList[this.iCurBooty].BaseStar,
						DataMgr.Instance.bootyDataList[this.iCurBooty].Proper));
			}
			else
			{
				this.arLblInfoEfc[i].gameObject.SetActive(false);
			}
		}

		// 세트 아이템 설명
		int iset = DataMgr.Instance.bootyDataList[this.iCurBooty].SetType;
		// The set section works the same way as in ShowBootyInfo: it resolves SetType to an index,
		// counts members and colours effects by set completion.
		if (iset >= 0)
		{
			this.goGroupSet.SetActive(true);

			// 혹시 SetType이 Index로 들어갈 경우, SetType값으로 다시 찾기
			if (DataMgr.Instance.bootyDataList[this.iCurBooty].SetType != DataMgr.Instance.bootySetList[iset].ID)
			{
				for (int iSetIdx=0; iSetIdx<DataMgr.Instance.bootySetList.Length; iSetIdx++)
				{
					if (DataMgr.Instance.bootyDataList[this.iCurBooty].SetType == 
					    DataMgr.Instance.bootySetList[iSetIdx].ID)
					{
						// 찾았다면
						iset = iSetIdx;
						break;
					}
				}
			}

			// 소지한 세트 아이템 갯수 / 전체 세트 아이템 갯수 확인
			int isetcnt = 0;
			int ihavecnt = 0;
			bool bSetComplete = true;
			for (int i=0; i<(int)Booty_ItemSetIdx.MAX; i++)
			{
				if (!DataMgr.Instance.bootySetList[iset].arHaveItem[i])
				{
					bSetComplete = false;
				}

				if (DataMgr.Instance.bootySetList[iset].arSetItem[i] >= 0)
				{
					isetcnt++;
					if (DataMgr.Instance.bootySetList[iset].arHaveItem[i])	ihavecnt++;
				}
			}
			this.lblInfoSetName.text = string.Format(LocalizationText.GetText("bootyset_name"),
			                                         DataMgr.Instance.bootySetList[iset].Name, ihavecnt, isetcnt);

			// Set Efc
			for (int i=0; i<(int)Booty_ItemSetIdx.MAX; i++)
			{
				if (DataMgr.Instance.bootySetList[iset].arEfcType[i] >= 0)
				{
					this.arLblInfoEfcSet[i].gameObject.SetActive(true);
					this.arLblInfoEfcSet[i].text = StringMgr.Instance.GetEfcText(
						DataMgr.Instance.bootySetList[iset].arEfcType[i],
						DataMgr.Instance.bootySetList[iset].arBaseEfc[i]);
					this.arLblInfoEfcSet[i].color = bSetComplete ? this.clrSetEfcEnable : this.clrSetEfcDisable;
				}
				else
				{
					this.arLblInfoEfcSet[i].gameObject.SetActive(false);
				}

				int iiteminfo = DataMgr.Instance.bootySetList[iset].arSetItem[i];
				if (iiteminfo > 0)	// booty index가 DB에서 ref_booty 값이 index 1부터 시작함
				{
					iiteminfo = Array.FindIndex(DataMgr.Instance.bootyDataList, b => b.ID == DataMgr.Instance.bootySetList[iset].arSetItem[i]);
					this.arSprInfoSetIcon[i].gameObject.SetActive(true);
					this.arSprInfoSetIcon[i].spriteName = DataMgr.Instance.bootyDataList[iiteminfo].Path;
					this.arLblInfoSetName[i].text = DataMgr.Instance.bootyDataList[iiteminfo].Name;
					this.arGoInfoSetCover[i].SetActive(!DataMgr.Instance.bootySetList[iset].arHaveItem[i]);
					int istaritem = DataMgr.Instance.bootyDataList[iiteminfo].BaseStar;
					for (int j=0; j<this.arWGoInfoSetStar[i].Length; j++)
					{
						this.arWGoInfoSetStar[i][j].SetActive(j < istaritem);
					}
					this.arTblInfoSetStar[i].repositionNow = true;
					this.arSprInfoSetBg[i].spriteName = Global.arStr_IconBg[istaritem];
				}
				else
				{
					this.arSprInfoSetIcon[i].gameObject.SetActive(false);
				}
			}

			this.tblInfoSetImg.repositionNow = true;
		}
		else
		{
			this.goGroupSet.SetActive(false);
		}

		this.bLoading = false;
	}

	// 유물 판매 버튼 눌렀을 때
	public void BtnSellBootyPressed()
	{
		// Returns at once while offline, before any popup is shown.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
			return;
		}

		this.bLoading = true;

		// Selling charges PRICE_BootySell in GameDia and refunds GameArtfPoint.
		if (DataMgr.playData.GameDia < DataMgr.constData.PRICE_BootySell)
		{
			// 재화 없음
			this.gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"),
				(int)PopupText.DIA, LocalizationText.GetText("all_buydia"),
				LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
		}
		else
		{
			// The refund is the accumulated level-up cost for the current level, shown in the
			// confirmation text through the "payback_artf" pattern.
			BigInteger biartf =
				DataMgr.Instance.CalcBootyPriceAccum(
					DataMgr.Instance.bootyDataList[this.iCurBooty].BaseStar,
					DataMgr.Instance.bootyDataList[this.iCurBooty].Level,
					DataMgr.Instance.bootyDataList[this.iCurBooty].BasePrice);
			// The popup calls ActionSellBooty when accepted.
			this.gameUIMgr.OpenPopupUseDia(DataMgr.constData.PRICE_BootySell, ActionSellBooty,null,
			                               string.Format(LocalizationText.GetText("payback_artf"), biartf.ToStringFormat()));
		}

		this.bLoading = false;
	}

	// 유물 판매 완료
	public void ActionSellBooty()
	{
		// The selected relic, its list position and the current balance are captured now and
		// passed into the coroutine.
		this.bLoading = true;

		CoverMgr.CoverHold();
		// SV에서 정상적으로 판매 처리가 되는지 확인 Transaction
		StartCoroutine(SvPostSellBooty(this.iCurBooty, this.iCurBootyItem, DataMgr.playData.GameArtfPoint));
	}

	// 유물 판매 완료 : SV 전송
	private IEnumerator SvPostSellBooty (int index, int icuritem, BigInteger prevartf)
	{
		// Unlike level-up and buy, local state changes here only after the server confirms.
		// bLoading and the cover stay on until one of the exits below.
		Debug.Log("SvPostSellBooty Begin");

		// Payback
		BigInteger addartf = 
			DataMgr.Instance.CalcBootyPriceAccum(
				DataMgr.Instance.bootyDataList[index].BaseStar,
				DataMgr.Instance.bootyDataList[index].Level,
				DataMgr.Instance.bootyDataList[index].BasePrice);

		// SV 불능
		this.gameUIMgr.CheckNetwork();
		// Waits in half-second steps for a network with no timeout; the refund was already
		// computed from the level at tap time.
		while (Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return YieldInstructionCache.WaitForSeconds(.5f);
		}
		
		// Refresh AccessToken : acctk ~ 1hour, reftk ~ 1week
		DataMgr.Instance.RefreshUserToken();
		
		// Refresh AccessToken Loop Wait
		while (DataMgr.Instance.iRefreshUserToken == -1)	{	yield return YieldInstructionCache.WaitForSeconds(.1f);	}
		
		jGoodsData data = null;
		for (int i=0; i<=BootyMgr.I_RETRY; i++)
		{
			string sztkn = DataMgr.Instance.GetAccessToken();
			if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(sztkn))
			{
				Debug.Log(DataMgr.Instance.iRefreshUserToken);
				// Use My DB Datas
				this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			
			// Reports the prior balance, the positive refund, the relic ID and its current level,
			// with 0 as the final argument.
			jLogArtfBody body = new jLogArtfBody(
				prevartf.ToStringFormat(), addartf.ToStringFormat(), DataMgr.Instance.bootyDataList[index].ID, 
				DataMgr.Instance.bootyDataList[index].Level, 0);
			UnityWebRequest request = new UnityWebRequest("https://game.example/api/v1/data/dungeon/sell", 
			                                              UnityWebRequest.kHttpVerbPOST);
			request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(body)));
			request.downloadHandler = new DownloadHandlerBuffer();
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", sztkn);
			request.SetRequestHeader ("Content-Type", "application/json");
			yield return request.Send();
			
			if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
			{
				Debug.Log ("Error: RecvDataFromServer");
				request.Dispose();
				// Use My DB Datas

				if (i < BootyMgr.I_RETRY)	continue;
				this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			
			// Server Response : JSON Parse
			string strresult = request.downloadHandler.text.Trim();
			request.Dispose();
			
			// Error Message
			ReqError errordata = null;
			try	{	errordata = JsonUtility.FromJson<ReqError>(strresult);	}	catch {	}

			if (errordata != null && errordata.errors != null && errordata.errors.code != (int)Svr_ResponseCode.ZERO)
			{
				switch (errordata.errors.code)
				{
				case (int)Svr_ResponseCode.DUPLICATED_IP:
					this.SignOut();
					this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, 
					                                LocalizationText.GetText("all_ok"), this.gameUIMgr.GameFinish);
					CoverMgr.CoverRelease();
					yield break;
				case (int)Svr_ResponseCode.NODIA:
					this.gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 
						(int)PopupText.DIA, LocalizationText.GetText("all_buydia"), 
						LocalizationText.GetText("all_ok"), this.gameUIMgr.GoToShopDia);
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				// Both invalid-request and invalid-data answers end with a popup and no local
				// change.
				case (int)Svr_ResponseCode.INVALID_REQUEST:	// item이 있는데 판매한 유물은 정보 없음
					this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"));
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				case (int)Svr_ResponseCode.INVALID_DATA:
					this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"));
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				default:
					if (i < BootyMgr.I_RETRY)	continue;
					Debug.Log(strresult);
					this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				}
			}
			
			try	{	data = JsonUtility.FromJson<jGoodsData>(strresult);	}
			catch (Exception e)
			{
				Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
				// Use My DB Datas

				if (i < BootyMgr.I_RETRY)	continue;
				Debug.Log(strresult);
				this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			
			// The response must carry a _GameDia array long enough to index Goods_CdIdx.GameDia;
			// otherwise the attempt counts as failed.
			if (data == null || data.GameDia == null || data._GameDia.Length <= (int)Goods_CdIdx.GameDia)
			{
				if (i < BootyMgr.I_RETRY)	continue;
				Debug.Log(strresult);
				this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			
			// 성공한 Data
			break;
		}

		// Analytics
		AnalyticsMgr.EventUseDia("BootySell", DataMgr.constData.PRICE_BootySell);

		// DB에서 이미 돈 제외
		this.gameMgr.SetGoods(data);
		// The server-returned goods are applied first, then the refund is added locally on top of
		// them.
		this.gameMgr.PayBackArtfPoint(addartf);
		
		// 본인이 회수한 유물이면 유물 제거 아니면 본인 리스트에서 제외하고 버리기
		DataMgr.Instance.iHaveBootyList.Remove(index);
		
		// 보유유물 정보 변경
		DataMgr.Instance.newBootyIndexWList[DataMgr.Instance.bootyDataList[index].BaseStar-1].Add(index);
		// The relic leaves iHaveBootyList (removed by value) and goes back into its
		// newBootyIndexWList row, BaseStar-1, so it can be offered again at level 0 and level 0
		// price.
		DataMgr.Instance.bootyDataList[index].Level = 0;
		DataMgr.Instance.bootyDataList[index].CurPrice = 
			DataMgr.Instance.CalcBootyPrice(DataMgr.Instance.bootyDataList[index].BaseStar, 0, 
			 DataMgr.Instance.bootyDataList[index].BasePrice);
		
		// 보유유물 리스트 새롭게
		ReInitBootyItem(icuritem);
		// 유물 정보 DB 수정
		connectDBMgr.UpdateBootyData(DataMgr.Instance.bootyDataList[index].ID, 0, false);

		// The owned list is redrawn from the sold position before the database and analytics are
		// updated; later code reads Level, now 0.
		AnalyticsMgr.EventBootyHave(DataMgr.Instance.bootyDataList[index].ID, false);

		// The set check runs with level 0, so set state can be updated for the removed member.
		DataMgr.Instance.CheckSetItem(
			DataMgr.Instance.bootyDataList[index].ID, 
			DataMgr.Instance.bootyDataList[index].Level, 
			DataMgr.Instance.bootyDataList[index].SetType);

		// Efc + db Update
		for (int j=0; j<(int)Booty_EfcType.MAX; j++)
		{
			// Each active effect is zeroed and pushed through SetEfcBooty.
			if (DataMgr.Instance.bootyDataList[index].arEfcType[j] < 0)	break;
			DataMgr.Instance.bootyDataList[index].arCurEfc[j] = 0.0f;
			DataMgr.Instance.SetEfcBooty(index, j, DataMgr.Instance.bootyDataList[index].arCurEfc[j]);
		}
		
		// 유물 갯수 SetUI
		this.SetBootyCnt();
		
		// 빈 유물인 표시SetActive
		this.ReInitEmptyItems();
		
		// UI정보 창 닫기
		this.gameUIMgr.CloseBootyInfo();

		// The detail panel is closed before the cover is released, since it showed the relic that
		// no longer exists in the list.
		CoverMgr.CoverRelease();

		this.bLoading = false;
	}

	// 구매 유물 리스트 만들기
	protected void CreateBuyItems ()
	{
		// Four offer views, created hidden and indexed like bootyBuyDataList.
		this.bootyBuyItemList = new BootyBuyItem[4];
		
		for (int i=0; i<4; i++)
		{
			GameObject item = Instantiate(this.prfBootyBuyItem) as GameObject;
			item.transform.SetParent(this.trfTblBootyBuy);
			item.transform.localScale = Vector3.one;
			this.bootyBuyItemList[i] = item.GetComponent<BootyBuyItem>();
			this.bootyBuyItemList[i].SetIndex(i);
			this.bootyBuyItemList[i].SetBootyMgr(this);
			this.bootyBuyItemList[i].Localization();
			this.bootyBuyItemList[i].SetSound(asBuy, asCommon);

			item.SetActive(false);
		}

		this.SetBuyItemInfo();
	}

	// 구매 유물 리스트 Data 입력
	protected void SetBuyItemInfo()
	{
		// The offers are reset from the database and rerolled when the list is missing, has fewer
		// than two entries, or its first two offers share a BootyIndex. For example, once every
		// offer is bought and all are -1, the next call rerolls.
		Debug.Log("SetBuyItemInfo");

		// 구매유물이 없다면 새롭게 만들어서 채우기
		if (DataMgr.Instance.bootyBuyDataList == null || DataMgr.Instance.bootyBuyDataList.Length < 2 ||
		    DataMgr.Instance.bootyBuyDataList[0].BootyIndex == DataMgr.Instance.bootyBuyDataList[1].BootyIndex)
		{
			// DB Reset
			this.connectDBMgr.ResetBootyBuyData();
			// RefreshBuyItem calls back into this method, so the loop below runs on the rerolled
			// offers.
			DataMgr.Instance.bootyBuyDataList = this.connectDBMgr.GetBootyBuyData().ToArray();

			// 새로운 유물 항목에 추가
			RefreshBuyItem();
		}

		// 디테일 정보 확인
		this.iBootyBuyCnt = 0;
		// Offer i is paired with view i, so bootyBuyDataList must not be longer than the four
		// views.
		for (int i=0; i<DataMgr.Instance.bootyBuyDataList.Length; i++)
		{
			int idx = DataMgr.Instance.bootyBuyDataList[i].BootyIndex;
			Debug.Log("SetBuyItemInfo - "+i+" : "+idx);
			// A negative index marks a bought or empty offer, and its view is hidden.
			if (idx < 0)
			{
				Debug.Log("SetBuyItemInfo - "+i+" : "+idx+" None");
				this.bootyBuyItemList[i].gameObject.SetActive(false);
				continue;
			}

			// 나 이미 갖고 있는 유물
			if (DataMgr.Instance.iHaveBootyList.Contains(idx))
			{
				// An offer for a relic already owned is cleared to -1 in memory and in the
				// database.
				Debug.Log("SetBuyItemInfo - "+i+" : "+idx+" Contains");

				// 갖고 있는 녀석이면 index 초기화
				DataMgr.Instance.bootyBuyDataList[i].BootyIndex = -1;
				this.connectDBMgr.UpdateBootyBuyData(DataMgr.Instance.bootyBuyDataList[i].ID, -1, true);
				this.bootyBuyItemList[i].gameObject.SetActive(false);
				continue;
			}

			// 새로운 유물
			this.iBootyBuyCnt ++;

			// Unowned relics always show base effects and CurPrice, which is the level 0 price.
			this.bootyBuyItemList[i].gameObject.SetActive(true);
			this.bootyBuyItemList[i].SetInfo(DataMgr.Instance.bootyDataList[idx].Name, DataMgr.Instance.bootyDataList[idx].BaseStar);
			if (this.atlasBootyIcon != null)
			{
				this.bootyBuyItemList[i].SetInfo(this.atlasBootyIcon, DataMgr.Instance.bootyDataList[idx].Path);
			}
			else
			{
				this.bootyBuyItemList[i].SetInfo(DataMgr.Instance.bootyDataList[idx].Path);
			}

			// Booty Efc
			string szefc = string.Empty;
			for (int j=0; j<(int)Booty_EfcType.MAX; j++)
			{
				if (DataMgr.Instance.bootyDataList[idx].arEfcType[j] < 0)	break;
				string sztmp = StringMgr.Instance.GetEfcText(
					DataMgr.Instance.bootyDataList[idx].arEfcType[j],
					DataMgr.Instance.CalcBootyBaseEfc(
						DataMgr.Instance.bootyDataList[idx].arEfcType[j],
						DataMgr.Instance.bootyDataList[idx].BaseStar,
						DataMgr.Instance.bootyDataList[idx].Proper));
				if (j < 1)	szefc = sztmp;
				else	szefc = StringMgr.Instance.CombineAllString(new string[] {szefc, "\n", sztmp});
			}
			this.bootyBuyItemList[i].SetEfc(szefc);
			this.bootyBuyItemList[i].SetPrice(DataMgr.Instance.bootyDataList[idx].CurPrice.ToStringFormat());
		}
		
		// 빈 유물 Slot 만들기
		this.trfEmptyBootyBuy.SetParent(this.svBootyBuy.transform);
		// trfEmptyBootyBuy is moved to the end of the offer table, as in SetBtnBootySlot.
		this.trfEmptyBootyBuy.SetParent(this.trfTblBootyBuy);
		this.tblBootyBuy.repositionNow = true;
		// Scrolling is only enabled when four offers are shown.
		this.svBootyBuy.enabled = this.iBootyBuyCnt >= 4;
	}


	#region 상단 유물 구매 버튼 눌렀을 때 : 유물 구매 갱신하는 곳

	// 유물 지금 바꾸기
	public void BtnRefreshPressed()
	{
		if (bLoading)	return;
		bLoading = true;

		Debug.Log("BtnRefreshPressed");

		// While the countdown runs, a reroll costs GameDia through BtnRefreshDiaPressed; at zero
		// it is free and resets the timer to 43200 seconds, shown as "(12:00:00)".
		if (this.ltBootyRefresh.LeftTime > 0)
		{
			this.BtnRefreshDiaPressed();
		}
		else
		{
			// 시간 재설정
			this.ltBootyRefresh.LeftTime = 43200;
			
			// 시간 업데이트
			int hour = 0;
			int beforehour = this.ltBootyRefresh.LeftTime;
			if (this.ltBootyRefresh.LeftTime >= 3600)
			{
				hour = this.ltBootyRefresh.LeftTime / 3600;
				beforehour -= (hour*3600);
			}
			int minute = beforehour / 60;
			int second = beforehour % 60;
			this.lblBootyRefreshTime.text = string.Format("({0:#,00}:{1:00}:{2:00})",hour,minute,second);
		
			// 유물 내용 갱신
			this.RefreshBuyItem();
		}

		// Clears the flag after either branch, including the GameDia path, which also raises and
		// clears it.
		this.bLoading = false;
	}

	// 유물 지금 바꾸기 다이아
	public void BtnRefreshDiaPressed()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
			return;
		}

		this.bLoading = true;

		// Local balance check against PRICE_BootyRefresh; the popup calls ActionRefreshBooty when
		// accepted.
		if (DataMgr.playData.GameDia < DataMgr.constData.PRICE_BootyRefresh)
		{
			this.gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 
				(int)PopupText.DIA, LocalizationText.GetText("all_buydia"), 
				LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
		}
		else
		{
			this.gameUIMgr.OpenPopupUseDia(DataMgr.constData.PRICE_BootyRefresh, this.ActionRefreshBooty);
		}

		this.bLoading = false;
	}

	// 유물 지금 바꾸기 실제 구매
	public void ActionRefreshBooty()
	{
		// The cover and bLoading stay on until SvGetRefreshBuy ends.
		this.bLoading = true;
		CoverMgr.CoverHold();
		StartCoroutine(SvGetRefreshBuy());
	}


	/// <summary>
	/// Same shape as SvGetBuySlot with a GET request; on success it applies the returned goods and
	/// rerolls, leaving the countdown as it was.
	/// </summary>
	private IEnumerator SvGetRefreshBuy ()
	{
		Debug.Log("SvGetRefreshBuy");

		// SV 불능
		this.gameUIMgr.CheckNetwork();
		while (Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return YieldInstructionCache.WaitForSeconds(.5f);
		}
		
		// Refresh AccessToken : acctk ~ 1hour, reftk ~ 1week
		DataMgr.Instance.RefreshUserToken();
		
		// Refresh AccessToken Loop Wait
		while (DataMgr.Instance.iRefreshUserToken == -1)	{	yield return YieldInstructionCache.WaitForSeconds(.1f);	}

		jGoodsData data = null;
		for (int i=0; i<=BootyMgr.I_RETRY; i++)
		{
			string sztkn = DataMgr.Instance.GetAccessToken();
			if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(sztkn))
			{
				Debug.Log(DataMgr.Instance.iRefreshUserToken);
				// Use My DB Datas
				this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			
			// A GET with no body; the answer is read as jGoodsData.
			UnityWebRequest request = UnityWebRequest.Get("https://game.example/api/v1/data/dungeon/changebuy");
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", sztkn);
			request.SetRequestHeader ("Content-Type", "application/json");
			yield return request.Send();
		
			if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
			{
				Debug.Log ("Error: RecvDataFromServer");
				request.Dispose();
				// Use My DB Datas

				if (i < BootyMgr.I_RETRY)	continue;
				this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			
			// Server Response : JSON Parse
			string strresult = request.downloadHandler.text.Trim();
			request.Dispose();
			
			// Error Message
			ReqError errordata = null;
			try	{	errordata = JsonUtility.FromJson<ReqError>(strresult);	}	catch {	}

			if (errordata != null && errordata.errors != null && errordata.errors.code != (int)Svr_ResponseCode.ZERO)
			{
				switch (errordata.errors.code)
				{
				case (int)Svr_ResponseCode.DUPLICATED_IP:
					SignOut();
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, 
						LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
					CoverMgr.CoverRelease();
					yield break;
				case (int)Svr_ResponseCode.NODIA:
					gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 
						(int)PopupText.DIA, LocalizationText.GetText("all_buydia"), 
						LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				case (int)Svr_ResponseCode.INVALID_DATA:
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"));
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				default:
					if (i < BootyMgr.I_RETRY)	continue;
					Debug.Log(strresult);
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
					CoverMgr.CoverRelease();
					this.bLoading = false;
					yield break;
				}
			}
			
			try	{	data = JsonUtility.FromJson<jGoodsData>(strresult);	}
			catch (Exception e)
			{
				Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
				// Use My DB Datas

				if (i < BootyMgr.I_RETRY)	continue;
				Debug.Log(strresult);
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			
			if (data == null || data.GameDia == null || data._GameDia.Length <= (int)Goods_CdIdx.GameDia)
			{
				if (i < BootyMgr.I_RETRY)	continue;
				Debug.Log(strresult);
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
				CoverMgr.CoverRelease();
				this.bLoading = false;
				yield break;
			}
			
			// 성공한 Data
			break;
		}

		// Analytics
		AnalyticsMgr.EventUseDia("BootyRefresh", DataMgr.constData.PRICE_BootyRefresh);

		// Balances come from the server; the reroll itself is done locally by RefreshBuyItem.
		this.gameMgr.SetGoods(data);
		this.RefreshBuyItem();
		CoverMgr.CoverRelease();

		this.bLoading = false;
	}
	#endregion

	// 유물 구매 목록 갱신
	public void RefreshBuyItem ()
	{
		Debug.Log("RefreshBuyItem");

		// 새로운 유물 항목에 추가
		int icnt = 0;

		// 선택된 유물 선정
		List<List<int>> listtmp = new List<List<int>>();
		// Copies the unowned indices for each rarity row into a scratch list so picks can be
		// removed without touching DataMgr; rows past newBootyIndexWList stay empty.
		for (int i=0; i<(int)RarelityType.MAX; i++)
		{
			listtmp.Add(new List<int>());
			if (i < DataMgr.Instance.newBootyIndexWList.Count)
			{
				listtmp[i].AddRange(DataMgr.Instance.newBootyIndexWList[i]);
				icnt += DataMgr.Instance.newBootyIndexWList[i].Count;
			}
		}

		// With four or fewer candidates, all of them are placed in rarity order with no
		// randomness; offers past the candidate count keep their previous BootyIndex.
		if (icnt <= 4)
		{
			int iitem = 0;
			for (int i=0; i<listtmp.Count; i++)
			{
				for (int j=0; j<listtmp[i].Count; j++)
				{
					DataMgr.Instance.bootyBuyDataList[iitem].BootyIndex = listtmp[i][j];
					connectDBMgr.UpdateBootyBuyData(DataMgr.Instance.bootyBuyDataList[iitem].ID, 
						DataMgr.Instance.bootyBuyDataList[iitem].BootyIndex, true);

					iitem++;
					if (iitem >= 4)	break;
				}

				if (iitem >= 4)	break;
			}
		}
		else
		{
			int[][] ariresult = new int[4][];
			for (int i=0; i<4; i++)
			{
				// Each pick defaults to rarity MAX and index -1, which is stored if no candidate
				// is found.
				ariresult[i] = new int[2] {(int)RarelityType.MAX, -1};
				if (icnt < 1)	break;
				// Chooses a rarity from a 0–99 roll against arI_BootyBuyRate starting at index 1.
				// With rates {_, 60, 30, 10}, a roll of 75 fails 60, drops to 15, and passes 30,
				// giving rarity 1; if no rate catches the roll, rarity 0 is kept.
				int iseed = UnityEngine.Random.Range (0, 100);
				int ilvl = 0;
				for (int j=0; j<(DataMgr.constData.arI_BootyBuyRate.Length - 1); j++)
				{
					if (iseed < DataMgr.constData.arI_BootyBuyRate[j+1])
					{
						ilvl = j;
						break;
					}
					iseed -= DataMgr.constData.arI_BootyBuyRate[j+1];
				}

				// 현재 리스트 목록에 같은거 없으면 유물 없는 다른 등급에서 가져오기
				if (listtmp[ilvl].Count < 1)
				{
					// If the chosen rarity has no candidates, it falls back. From BASIC it looks
					// upward through index 3; from any other rarity it looks downward first, then
					// upward, and stops picking if none is found.
					if (ilvl == (int)RarelityType.BASIC)
					{
						for (int j=(int)RarelityType.BASIC+1; j<4; j++)
						{
							if (listtmp[j].Count > 0)
							{
								ilvl = j;
								break;
							}
						}
					}
					else
					{
						bool bfind = false;
						for (int j=ilvl-1; j>=(int)RarelityType.BASIC; j--)
						{
							if (listtmp[j].Count > 0)
							{
								ilvl = j;
								bfind = true;
								break;
							}
						}
						if (!bfind)
						{
							for (int j=ilvl+1; j<(int)RarelityType.MAX; j++)
							{
								if (listtmp[j].Count > 0)
								{
									ilvl = j;
									bfind = true;
									break;
								}
							}
							if (!bfind)	break;
						}
					}
				}

				// A random candidate within the chosen rarity.
				iseed = UnityEngine.Random.Range(0, listtmp[ilvl].Count);

				// Keeps picks sorted by rarity ascending. With picks at rarities [0, 2] and a new
				// pick at 1, slot 1 takes the new pick and the rarity 2 entry moves to slot 2,
				// giving [0, 1, 2].
				if (i == 0)
				{
					ariresult[i][0] = ilvl;
					ariresult[i][1] = listtmp[ilvl][iseed];
				}
				else
				{
					int iAfterlvl = ilvl;
					int iAfterVal = listtmp[ilvl][iseed];
					int iBeforelvl = iAfterlvl;
					int iBeforeVal = iAfterVal;

					for (int j=0; j<i; j++)
					{
						if (ariresult[j][0] > iAfterlvl)
						{
							// swap
							iBeforelvl = ariresult[j][0];
							iBeforeVal = ariresult[j][1];

							ariresult[j][0] = iAfterlvl;
							ariresult[j][1] = iAfterVal;

							iAfterlvl = iBeforelvl;
							iAfterVal = iBeforeVal;
						}
					}

					ariresult[i][0] = iAfterlvl;
					ariresult[i][1] = iAfterVal;
				}

				// The chosen candidate is removed so it cannot be offered twice in one reroll.
				listtmp[ilvl].RemoveAt(iseed);
			}

			// result save
			for (int i=0; i<ariresult.Length; i++)
			{
				// All four picks are written to memory and the database, then SetBuyItemInfo
				// redraws the offers.
				DataMgr.Instance.bootyBuyDataList[i].BootyIndex = ariresult[i][1];
				connectDBMgr.UpdateBootyBuyData(DataMgr.Instance.bootyBuyDataList[i].ID, 
					DataMgr.Instance.bootyBuyDataList[i].BootyIndex, true);
			}
		}
		
		// 디테일 정보 확인
		this.SetBuyItemInfo();
	}

	// 구매 유물 리스트에서 유물 구매
	public void BuyNewBooty (int buyindex)
	{
		// Ignores taps while another action runs, then refuses at once while offline.
		if (this.bLoading)	return;

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
			return;
		}

		this.bLoading = true;

		// 유물 갯수 Check
		if (DataMgr.Instance.iHaveBootyList.Count >= DataMgr.playData.BootySlot)
		{
			// No free slot: the popup is shown and the purchase stops before any state changes.
			this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_noartfslot"));
			this.bLoading = false;
			return;
		}

		this.iCurBootyBuy = buyindex;
		this.iBuyIndex = DataMgr.Instance.bootyBuyDataList[this.iCurBootyBuy].BootyIndex;
		// An offer already emptied is hidden and the count lowered, with no purchase.
		if (this.iBuyIndex < 0)
		{
			this.iBootyBuyCnt --;
			this.bootyBuyItemList[this.iCurBootyBuy].gameObject.SetActive(false);
			this.tblBootyBuy.repositionNow = true;
			this.svBootyBuy.enabled = this.iBootyBuyCnt >= 4;
			this.bLoading = false;
			return;
		}

		// 금액 check
		if (DataMgr.playData.GameArtfPoint < DataMgr.Instance.bootyDataList[this.iBuyIndex].CurPrice)
		{
			// 게임 내 재화 부족
			this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_noartf"),
				13, LocalizationText.GetText("all_ok"), null);
			// Not enough GameArtfPoint for CurPrice; nothing changes.
			this.bLoading = false;
		}
		else
		{
			// The confirmation popup calls ActionBuyBooty, which reads iBuyIndex and iCurBootyBuy
			// set above.
			this.gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_confirmbuybooty"),
				13, LocalizationText.GetText("all_yes"), LocalizationText.GetText("all_no"),
				ActionBuyBooty);
			this.bLoading = false;
		}
	}

	// 유물 구매 결정
	public void ActionBuyBooty ()
	{
		if (this.bLoading)	return;

		// As in LvUpItem, the server report gets the prior balance while the charge and purchase
		// are applied locally at once.
		BigInteger useartf = DataMgr.Instance.bootyDataList[this.iBuyIndex].CurPrice;
		this.StartCoroutine(SvPostBootyBuy(
			this.iBuyIndex, DataMgr.playData.GameArtfPoint, useartf));

		// SV 호출에 관계없이 결과값에 반영
		// 게임 내 재화 차감
		this.gameMgr.SubArtfPoint(useartf);

		// 유물 구매
		this.GetNewBooty();
	}

	// 유물 구매 결과 반영
	protected void GetNewBooty ()
	{
		this.bLoading = true;

		// index add
		int idx = DataMgr.Instance.iHaveBootyList.Count;
		// The new relic goes to the end of iHaveBootyList, so its view position idx is the old
		// count; the slot check in BuyNewBooty keeps idx below 15.
		DataMgr.Instance.iHaveBootyList.Add(this.iBuyIndex);
		
		// 신규 유물 제거
		DataMgr.Instance.newBootyIndexWList[DataMgr.Instance.bootyDataList[this.iBuyIndex].BaseStar-1]
			.Remove(this.iBuyIndex);
		
		// 보유유물 정보 변경
		this.bootyItemList[idx].gameObject.SetActive(true);
		// A bought relic starts at level 1, and the database is updated right after.
		DataMgr.Instance.bootyDataList[this.iBuyIndex].Level = 1;
		int ilv = DataMgr.Instance.bootyDataList[this.iBuyIndex].Level;
		// 유물 정보 DB 수정
		connectDBMgr.UpdateBootyData(DataMgr.Instance.bootyDataList[this.iBuyIndex].ID, ilv, true);

		// 새로운 유물 항목 제거
		DataMgr.Instance.bootyBuyDataList[this.iCurBootyBuy].BootyIndex = -1;
		// The offer is marked empty in memory and the database so it is not shown again.
		connectDBMgr.UpdateBootyBuyData(DataMgr.Instance.bootyBuyDataList[this.iCurBootyBuy].ID, -1, true);

		// Then the level-up price for level 1 is set and set membership is checked, before effects
		// are computed.
		AnalyticsMgr.EventBootyHave(DataMgr.Instance.bootyDataList[this.iBuyIndex].ID, true);

		// LvUp Price
		DataMgr.Instance.bootyDataList[this.iBuyIndex].CurPrice = DataMgr.Instance.CalcBootyPrice(
			DataMgr.Instance.bootyDataList[this.iBuyIndex].BaseStar, ilv, DataMgr.Instance.bootyDataList[this.iBuyIndex].BasePrice);
		
		// Check Set Item
		DataMgr.Instance.CheckSetItem(
			DataMgr.Instance.bootyDataList[this.iBuyIndex].ID, 
			ilv,
			DataMgr.Instance.bootyDataList[this.iBuyIndex].SetType);
		
		// Efc + db Update
		string szefc = string.Empty;
		// Effects are computed for level 1, pushed through SetEfcBooty and shown on view idx, as
		// in LvUpItem.
		for (int j=0; j<(int)Booty_EfcType.MAX; j++)
		{
			if (DataMgr.Instance.bootyDataList[this.iBuyIndex].arEfcType[j] < 0)	break;
			DataMgr.Instance.bootyDataList[this.iBuyIndex].arCurEfc[j] = DataMgr.Instance.CalcBootyCurEfc(
				DataMgr.Instance.bootyDataList[this.iBuyIndex].arEfcType[j], DataMgr.Instance.bootyDataList[this.iBuyIndex].BaseStar, 
				DataMgr.Instance.bootyDataList[this.iBuyIndex].Proper, ilv);
			DataMgr.Instance.SetEfcBooty(this.iBuyIndex, j, DataMgr.Instance.bootyDataList[this.iBuyIndex].arCurEfc[j]);
			string sztmp = StringMgr.Instance.GetEfcText(
				DataMgr.Instance.bootyDataList[this.iBuyIndex].arEfcType[j], DataMgr.Instance.bootyDataList[this.iBuyIndex].arCurEfc[j]);
			if (j < 1)	szefc = sztmp;
			else	szefc = StringMgr.Instance.CombineAllString(new string[] {szefc, "\n", sztmp});
		}
		this.bootyItemList[idx].SetInfo(DataMgr.Instance.bootyDataList[this.iBuyIndex].Name, 
		                                DataMgr.Instance.bootyDataList[this.iBuyIndex].BaseStar);
		this.bootyItemList[idx].SetInfo(DataMgr.Instance.bootyDataList[this.iBuyIndex].Path);
		this.bootyItemList[idx].SetEfc(szefc);
		this.bootyItemList[idx].SetLevel(ilv, DataMgr.Instance.bootyDataList[this.iBuyIndex].MaxLevel);
		this.bootyItemList[idx].SetLvUp(DataMgr.Instance.bootyDataList[this.iBuyIndex].CurPrice.ToStringFormat());
		
		// 유물 갯수 SetUI
		this.SetBootyCnt();

		// 구매 리스트 항목 갯수 줄이기
		this.iBootyBuyCnt --;
		// Hides the bought offer and lowers the offer count, which can switch scrolling off.
		if (this.iCurBootyBuy >= 0)
		{
			this.bootyBuyItemList[this.iCurBootyBuy].gameObject.SetActive(false);
		}
		this.tblBootyBuy.repositionNow = true;
		this.svBootyBuy.enabled = this.iBootyBuyCnt >= 4;
		
		// 빈 유물인 표시SetActive
		this.ReInitEmptyItems();

		this.bLoading = false;
	}

	// 유물 구매 : SV 전송
	private IEnumerator SvPostBootyBuy (int index, BigInteger prevartf, BigInteger useartf)
	{
		// Background report for a purchase, with the same scheme as SvPostBootyLvUp; its result
		// does not change local state.
		Debug.Log("SvPostBootyBuy Begin");
		
		// For Artf Logging
		useartf *= -1;

		// INTERNET UNREACHABLE
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.Log("Internet Not Rechable");
			yield break;
		}
		
		// Refresh AccessToken : acctk ~ 1hour, reftk ~ 1week
		DataMgr.Instance.RefreshUserToken();
		
		// Refresh AccessToken Loop Wait
		while (DataMgr.Instance.iRefreshUserToken == -1)	{	yield return YieldInstructionCache.WaitForSeconds(.1f);	}
		
		for (int i=0; i<=BootyMgr.I_RETRY; i++)
		{
			string sztkn = DataMgr.Instance.GetAccessToken();
			if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(sztkn))
			{
				Debug.Log(DataMgr.Instance.iRefreshUserToken);
				// Use My DB Datas
				yield break;
			}
			
			// Sends the prior balance, the negated price, the relic ID and two zero arguments.
			jLogArtfBody body = new jLogArtfBody(
				prevartf.ToStringFormat(), useartf.ToStringFormat(), DataMgr.Instance.bootyDataList[index].ID, 0, 0);
			UnityWebRequest request = new UnityWebRequest("https://game.example/api/v1/data/dungeon/buy", 
			                                              UnityWebRequest.kHttpVerbPOST);
			request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(body)));
			request.downloadHandler = new DownloadHandlerBuffer();
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", sztkn);
			request.SetRequestHeader ("Content-Type", "application/json");
			yield return request.Send();
			
			if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
			{
				Debug.Log ("Error: RecvDataFromServer");
				request.Dispose();
				// Use My DB Datas

				if (i < BootyMgr.I_RETRY)	continue;
				yield break;
			}
			
			// Server Response : JSON Parse
			string strresult = request.downloadHandler.text.Trim();
			request.Dispose();
			
			// Error Message
			ReqError errordata = null;
			try	{	errordata = JsonUtility.FromJson<ReqError>(strresult);	}	catch {	}

			if (errordata != null && errordata.errors != null && errordata.errors.code != (int)Svr_ResponseCode.ZERO)
			{
				switch (errordata.errors.code)
				{
					case (int)Svr_ResponseCode.DUPLICATED_IP:
						SignOut();
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, 
						                           LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
						yield break;
				}

				if (i < BootyMgr.I_RETRY)	continue;
				Debug.Log(strresult);
				yield break;
			}
			
			ErrorCodeMsg data = null;
			try	{	data = JsonUtility.FromJson<ErrorCodeMsg>(strresult);	}
			catch (Exception e)
			{
				Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
				// Use My DB Datas

				if (i < BootyMgr.I_RETRY)	continue;
				Debug.Log(strresult);
				yield break;
			}
			
			if (data == null || data.code != 0)
			{
				if (i < BootyMgr.I_RETRY)	continue;
				Debug.Log(strresult);
				yield break;
			}
			
			// 성공한 Data
			break;
		}
		
		Debug.Log("SvPostBootyBuy Finished");
	}

	// SignOut to FireBase && Player Pref
	private void SignOut()
	{
		// Used when the server reports another session: signs out of Firebase Auth if an instance
		// exists, then clears saved prefs through Global.ResetPrefs.
		Firebase.Auth.FirebaseAuth auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
		if (auth != null)
		{
			auth.SignOut();
		}

		Global.ResetPrefs();
	}
}
