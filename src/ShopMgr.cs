using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using ScottGarland;
using UnityEngine.Purchasing;

/// <summary>
/// The shop: one ShopItem row per visible entry of DataMgr.shopDataWList (ShopData.xml), bought
/// with diamonds (BuyType 1), by watching an ad (2) or with cash (4). An entry with a ReBuyTime
/// waits that many seconds before it can be bought again; its timer is a LeftTimeData row.
/// The server takes every diamond, ad and cash purchase: it charges the diamonds and keeps what
/// belongs to it (diamonds, promotion points, summon tickets, equipment boxes); the rest is given
/// on the device.
/// </summary>
public class ShopMgr : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Shop types (ShopData.ShopType). DIA is also the diamond icon of the "not enough diamonds"
	/// popups.
	/// </summary>
	public enum ESHOPTYPE
	{
		DIA = 1,
	}

	// BuyType of ShopData.
	protected const int I_BUY_DIA = 1;
	protected const int I_BUY_ADS = 2;
	protected const int I_BUY_CASH = 4;

	// ItemType of ShopData: what a purchase gives.
	protected const int I_ITEM_GOLD = 0;
	protected const int I_ITEM_REINPOINT = 3;
	protected const int I_ITEM_BOOST = 6;
	protected const int I_ITEM_EQUIPBOX = 9;
	protected const int I_ITEM_EFC = 10;
	protected const int I_ITEM_SPECIAL = 11;
	protected const int I_ITEM_DGJOIN = 12;
	protected const int I_ITEM_ARTFPOINT = 13;

	/// <summary>
	/// Reward type AdsMgr reports back for a shop ad (ShopAdsComplete / ShopBuyFail).
	/// </summary>
	protected const int I_ADS_SHOP = 1;
	/// <summary>
	/// LeftTimeData.TYPE of the rebuy timers; NUM is the shop entry's ID.
	/// </summary>
	protected const int I_LTD_SHOP = 100;

	protected const int I_RETRY = 3;

	#region "Manager Component"
	[Header("Manager Component")]
	[SerializeField] protected GameMgr gameMgr;
	[SerializeField] protected GameUIMgr gameUIMgr;
	[SerializeField] protected ConnectDBMgr connectDBMgr;
	[SerializeField] protected UseTimeMgr useTimeMgr;
	[SerializeField] protected AdsMgr adsMgr;
	#endregion

	#region "Shop Item"
	[Space(5), Header("Shop Item")]
	[SerializeField] protected GameObject prfShopItem;
	[SerializeField] protected UITable tblShop;
	[SerializeField] protected Transform trfTblShop;
	[SerializeField] protected AudioSource asBuy;
	[SerializeField] protected AudioSource asCommon;
	#endregion

	// [ShopType][index] as shopDataWList; null where the entry is hidden.
	protected ShopItem[][] arWShopItem;
	// Rebuy timers as arWShopItem; null where the entry has no ReBuyTime.
	protected LeftTimeData[][] arWLeftTime;

	protected bool bLoading = true;

	// The store of the cash items, and the entry whose purchase it is running.
	protected IStoreController storeController;
	protected int iCashShopType = -1;
	protected int iCashShopIndex = -1;

	/// <summary>
	/// The rebuy timers are read here, so that the time away, which ConnectDBMgr.Start hands to
	/// DecreaseTime before this Start, runs them down.
	/// </summary>
	protected void Awake()
	{
		arWLeftTime = new LeftTimeData[DataMgr.Instance.shopDataWList.Count][];
		for (int i = 0; i < DataMgr.Instance.shopDataWList.Count; i++)
		{
			arWLeftTime[i] = new LeftTimeData[DataMgr.Instance.shopDataWList[i].Count];
			for (int j = 0; j < DataMgr.Instance.shopDataWList[i].Count; j++)
			{
				if (DataMgr.Instance.shopDataWList[i][j].ReBuyTime > 0)
				{
					arWLeftTime[i][j] = connectDBMgr.GetLeftTimeDataOne(I_LTD_SHOP, DataMgr.Instance.shopDataWList[i][j].ID);
				}
			}
		}
	}

	protected void Start()
	{
		UnityPurchasing.Initialize(this);
		CreateItems();
		StartCoroutine(LoopShowEvent());
		bLoading = false;
	}

	protected void CreateItems()
	{
		UIAtlas atlas = DataMgr.Instance.GetAtlasShopIcon();
		int iitem = 0;

		arWShopItem = new ShopItem[DataMgr.Instance.shopDataWList.Count][];
		for (int i = 0; i < DataMgr.Instance.shopDataWList.Count; i++)
		{
			arWShopItem[i] = new ShopItem[DataMgr.Instance.shopDataWList[i].Count];
			for (int j = 0; j < DataMgr.Instance.shopDataWList[i].Count; j++)
			{
				SelroLin.sShopData data = DataMgr.Instance.shopDataWList[i][j];
				if (!data.IsVisible)
				{
					continue;
				}

				GameObject instItem = UnityEngine.Object.Instantiate<GameObject>(prfShopItem);
				instItem.transform.SetParent(trfTblShop);
				instItem.transform.localScale = Vector3.one;
				instItem.SetActive(true);

				ShopItem item = instItem.GetComponent<ShopItem>();
				item.SetIndex(iitem, i, j);
				item.SetLeftTimeIndex(arWLeftTime[i][j] != null ? arWLeftTime[i][j].ID : -1);
				item.SetShopMgr(this);
				item.SetSound(asBuy, asCommon);
				item.Localization();
				item.SetAtlas(atlas);
				item.SetIcon(data.Path);
				item.SetName(LocalizationText.GetText(data.Name));
				if (!string.IsNullOrEmpty(data.Desc))
				{
					item.SetDesc(LocalizationText.GetText(data.Desc));
				}
				item.SetPrice(data.BuyPrice);
				arWShopItem[i][j] = item;
				ReInitItem(i, j);
				iitem++;
			}
		}
		tblShop.repositionNow = true;
	}

	/// <summary>
	/// Buttons of one row from its buy type, limit, count and timer.
	/// </summary>
	protected void ReInitItem(int ishoptype, int ishopindex)
	{
		if (arWShopItem == null || arWShopItem[ishoptype][ishopindex] == null)
		{
			return;
		}

		SelroLin.sShopData data = DataMgr.Instance.shopDataWList[ishoptype][ishopindex];
		arWShopItem[ishoptype][ishopindex].SetBtnAvail(data.BuyType, data.BuyMulti, data.BuyCount, data.ReBuyTime, GetLeftTime(ishoptype, ishopindex));
	}

	protected int GetLeftTime(int ishoptype, int ishopindex)
	{
		LeftTimeData lt = arWLeftTime[ishoptype][ishopindex];
		return lt == null ? 0 : lt.LeftTime;
	}

	/// <summary>
	/// Gold packs give a number of normal monsters' gold at the current stage, so their text
	/// follows DataMgr.CalcCurGold.
	/// </summary>
	public void ReInitGoldItem()
	{
		if (arWShopItem == null)
		{
			return;
		}

		for (int i = 0; i < arWShopItem.Length; i++)
		{
			for (int j = 0; j < arWShopItem[i].Length; j++)
			{
				SelroLin.sShopData data = DataMgr.Instance.shopDataWList[i][j];
				if (arWShopItem[i][j] == null || data.ItemType != I_ITEM_GOLD)
				{
					continue;
				}
				arWShopItem[i][j].SetDesc(GetGoldAmount(data).ToStringFormat());
			}
		}
	}

	protected BigInteger GetGoldAmount(SelroLin.sShopData data)
	{
		return DataMgr.Instance.GetCurGold(0) * data.ItemCount1;
	}

	/// <summary>
	/// From ShopItem's buy button. bconfirm asks before diamonds are spent.
	/// </summary>
	public void BtnBuyShopPressed(int ishoptype, int ishopindex, bool bconfirm)
	{
		if (bLoading)
		{
			return;
		}

		SelroLin.sShopData data = DataMgr.Instance.shopDataWList[ishoptype][ishopindex];
		// Sold out, or still waiting for the rebuy time.
		if ((data.BuyMulti > 0 && data.BuyCount >= data.BuyMulti) || GetLeftTime(ishoptype, ishopindex) > 0)
		{
			return;
		}

		switch (data.BuyType)
		{
			case I_BUY_DIA:
				BigInteger biprice = GetDiaPrice(data);
				if (DataMgr.playData.GameDia < biprice)
				{
					gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), (int)ESHOPTYPE.DIA,
						LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_cancel"), gameUIMgr.GoToShopDia);
					return;
				}
				if (bconfirm)
				{
					gameUIMgr.OpenPopupUseDia(biprice, () => ActionBuyDia(ishoptype, ishopindex));
				}
				else
				{
					ActionBuyDia(ishoptype, ishopindex);
				}
				break;
			case I_BUY_ADS:
				bLoading = true;
				adsMgr.ShowRewardAds(AdsMgr.AD_AdMob, I_ADS_SHOP, "shop_ads", data.ItemType, data.ItemCount1.ToString(), ishoptype, ishopindex);
				break;
			case I_BUY_CASH:
				bLoading = true;
				iCashShopType = ishoptype;
				iCashShopIndex = ishopindex;
				storeController.InitiatePurchase(data.ItemSKU);
				break;
			default:
				break;
		}
	}

	protected BigInteger GetDiaPrice(SelroLin.sShopData data)
	{
		return (long)(data.BuyPrice + 0.5f);
	}

	protected void ActionBuyDia(int ishoptype, int ishopindex)
	{
		SelroLin.sShopData data = DataMgr.Instance.shopDataWList[ishoptype][ishopindex];
		BigInteger biprice = GetDiaPrice(data);
		// Checked again: the balance may have changed while the popup was open.
		if (DataMgr.playData.GameDia < biprice)
		{
			return;
		}

		bLoading = true;
		StartCoroutine(SvPostShopBuy(Global.STR_API_V1_SHOP_BUY, new SelroLin.jIdLvBody(data.ID), ishoptype, ishopindex, false));
	}

	/// <summary>
	/// The ad was watched: the server gives the entry.
	/// </summary>
	public void ShopAdsComplete(int ishoptype, int ishopindex)
	{
		SelroLin.sShopData data = DataMgr.Instance.shopDataWList[ishoptype][ishopindex];
		StartCoroutine(SvPostShopBuy(Global.STR_API_V1_SHOP_BUY, new SelroLin.jIdLvBody(data.ID), ishoptype, ishopindex, true));
	}

	/// <summary>
	/// The ad was skipped or failed, or the server did not take the purchase: nothing is given and
	/// the row's buttons are set again.
	/// </summary>
	public void ShopBuyFail(int ishoptype, int ishopindex)
	{
		ReInitItem(ishoptype, ishopindex);
		bLoading = false;
	}

	public void OnInitialized(IStoreController controller)
	{
		storeController = controller;
	}

	/// <summary>
	/// The store was paid for the cash entry being bought: the server confirms it with the store's
	/// product and receipt, and gives it. logId is 0: the server has no log of it before.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		SelroLin.sShopData data = DataMgr.Instance.shopDataWList[iCashShopType][iCashShopIndex];
		AnalyticsMgr.EventUseCash(data.ItemSKU, (decimal)data.BuyPrice, "USD", e.purchasedProduct.receipt, null, e.purchasedProduct.transactionID);
		StartCoroutine(SvPostShopBuy(Global.STR_API_V1_SHOP_CONFIRM,
			new SelroLin.jShopConfirmBody(data.ID, 0, e.purchasedProduct.definition.id, e.purchasedProduct.receipt, null), iCashShopType, iCashShopIndex, false));
		return PurchaseProcessingResult.Complete;
	}

	/// <summary>
	/// The store did not take the payment: nothing is given and the player is told.
	/// </summary>
	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		ShopBuyFail(iCashShopType, iCashShopIndex);
		gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_failbuy"));
	}

	/// <summary>
	/// Sends a purchase to the server: it charges the diamonds or refuses (7: not enough, 9: no
	/// such entry, 10: past the buy limit or before the rebuy time), and answers the wallet and
	/// boxes with what it gave. The device's part is then given by BuyComplete.
	/// </summary>
	protected IEnumerator SvPostShopBuy(string strurl, object body, int ishoptype, int ishopindex, bool bads)
	{
		CoverMgr.CoverHold();
		gameUIMgr.CheckNetwork();
		while (Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.5f);
		}

		// -1 while the token refresh runs; any other value but 0 is a failure.
		DataMgr.Instance.RefreshUserToken();
		while (DataMgr.Instance.iRefreshUserToken == -1)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.1f);
		}

		SelroLin.JsonShopBuyData recvdata = null;
		for (int i = 0; i <= I_RETRY; i++)
		{
			string straccesstoken = DataMgr.Instance.GetAccessToken();
			if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(straccesstoken))
			{
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
				CoverMgr.CoverRelease();
				ShopBuyFail(ishoptype, ishopindex);
				yield break;
			}

			UnityWebRequest request = new UnityWebRequest(strurl, "POST");
			request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(body)));
			request.downloadHandler = new DownloadHandlerBuffer();
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", straccesstoken);
			request.SetRequestHeader("Content-Type", "application/json");

			yield return request.Send();

			// A transport error or an empty body uses one retry.
			if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
			{
				request.Dispose();
				if (i < I_RETRY)
				{
					continue;
				}
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
				CoverMgr.CoverRelease();
				ShopBuyFail(ishoptype, ishopindex);
				yield break;
			}

			string strresult = request.downloadHandler.text.Trim();
			request.Dispose();

			SelroLin.ReqError error = null;
			try
			{
				error = JsonUtility.FromJson<SelroLin.ReqError>(strresult);
			}
			catch { }

			if (error != null && error.errors != null && error.errors.code != (int)ECODE.SUCC)
			{
				switch (error.errors.code)
				{
					// Signed in elsewhere: signed out, and the popup ends the game.
					case (int)ECODE.MULTICON:
						SignOut();
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
						CoverMgr.CoverRelease();
						yield break;
					case (int)ECODE.NODIA:
						gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), (int)ESHOPTYPE.DIA,
							LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_cancel"), gameUIMgr.GoToShopDia);
						break;
					case (int)ECODE.INVALIDDATA:
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_noshop"));
						break;
					case (int)ECODE.DETAILDATA:
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_detaildata"));
						break;
					// Any other code is retried, like a network failure.
					default:
						if (i < I_RETRY)
						{
							continue;
						}
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
						break;
				}
				CoverMgr.CoverRelease();
				ShopBuyFail(ishoptype, ishopindex);
				yield break;
			}

			try
			{
				recvdata = JsonUtility.FromJson<SelroLin.JsonShopBuyData>(strresult);
			}
			catch { }

			// A reply without the wallet or the boxes is retried.
			if (recvdata == null || recvdata.goods == null || string.IsNullOrEmpty(recvdata.goods._GameDia) || recvdata.equipData == null)
			{
				if (i < I_RETRY)
				{
					continue;
				}
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
				CoverMgr.CoverRelease();
				ShopBuyFail(ishoptype, ishopindex);
				yield break;
			}
			break;
		}

		gameMgr.SetGoods(recvdata.goods);
		gameMgr.SetEquipBox(recvdata.equipData);
		BuyComplete(ishoptype, ishopindex, bads);
		CoverMgr.CoverRelease();
		bLoading = false;
	}

	protected void SignOut()
	{
		Firebase.Auth.FirebaseAuth auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
		if (auth != null)
		{
			auth.SignOut();
		}
		Global.ResetPrefs();
	}

	/// <summary>
	/// Gives the device's part of the entry (the server's part came with its reply), counts the
	/// purchase and starts its rebuy timer.
	/// </summary>
	protected void BuyComplete(int ishoptype, int ishopindex, bool bads)
	{
		SelroLin.sShopData data = DataMgr.Instance.shopDataWList[ishoptype][ishopindex];

		data.BuyCount++;
		connectDBMgr.UpdateShopData(data.ID, data.BuyCount);

		switch (data.ItemType)
		{
			case I_ITEM_GOLD:
				gameMgr.AddGold(GetGoldAmount(data));
				break;
			case I_ITEM_REINPOINT:
				gameMgr.AddReinPoint(data.ItemCount1);
				break;
			case I_ITEM_BOOST:
				useTimeMgr.SetBoostTime(data.SubType, (int)data.ItemCount1, bads);
				break;
			// The boxes came with the server's reply; their running total is the device's.
			case I_ITEM_EQUIPBOX:
				gameMgr.AddEquipBoxAccum(data.ItemCount1);
				break;
			case I_ITEM_EFC:
				DataMgr.Instance.SetEfcShop(data.SubType, data.BuyCount, data.ItemCount1);
				break;
			case I_ITEM_SPECIAL:
				DataMgr.Instance.SetSpecialShop(data.SubType, data.BuyCount, data.ItemCount1);
				break;
			case I_ITEM_DGJOIN:
				// As DataMgr.LoadShopData: the base count plus one per purchase.
				DataMgr.Instance.DGMaxJoin = DataMgr.constData.DG_MaxJoin + data.BuyCount;
				break;
			case I_ITEM_ARTFPOINT:
				gameMgr.AddArtfPoint(data.ItemCount1);
				break;
			default:
				break;
		}

		LeftTimeData lt = arWLeftTime[ishoptype][ishopindex];
		if (lt != null)
		{
			lt.LeftTime = data.ReBuyTime;
			connectDBMgr.UpdateLeftTimeData(lt);
		}

		if (data.BuyType == I_BUY_DIA)
		{
			AnalyticsMgr.EventUseDia("Shop", GetDiaPrice(data));
		}
		AnalyticsMgr.EventBuyShop(data.ID);

		ReInitItem(ishoptype, ishopindex);
		if (arWShopItem[ishoptype][ishopindex] != null)
		{
			arWShopItem[ishoptype][ishopindex].ShowBuyEfc();
		}
	}

	/// <summary>
	/// Time spent away (ConnectDBMgr.CalcApplicationTime) runs the rebuy timers down.
	/// </summary>
	public void DecreaseTime(int isec)
	{
		if (arWLeftTime == null)
		{
			return;
		}

		for (int i = 0; i < arWLeftTime.Length; i++)
		{
			for (int j = 0; j < arWLeftTime[i].Length; j++)
			{
				LeftTimeData lt = arWLeftTime[i][j];
				if (lt == null || lt.LeftTime <= 0)
				{
					continue;
				}
				lt.LeftTime = (lt.LeftTime > isec) ? lt.LeftTime - isec : 0;
				ReInitItem(i, j);
			}
		}
	}

	public void SaveLeftTime(bool bnothread = false)
	{
		if (arWLeftTime == null)
		{
			return;
		}

		for (int i = 0; i < arWLeftTime.Length; i++)
		{
			for (int j = 0; j < arWLeftTime[i].Length; j++)
			{
				if (arWLeftTime[i][j] != null)
				{
					connectDBMgr.UpdateLeftTimeData(arWLeftTime[i][j], bnothread);
				}
			}
		}
	}

	/// <summary>
	/// The rebuy timers count down in real time, so they run even when timeScale is 0.
	/// </summary>
	protected IEnumerator LoopShowEvent()
	{
		while (true)
		{
			yield return new WaitForSecondsRealtime(1.0f);

			for (int i = 0; i < arWLeftTime.Length; i++)
			{
				for (int j = 0; j < arWLeftTime[i].Length; j++)
				{
					LeftTimeData lt = arWLeftTime[i][j];
					if (lt == null || lt.LeftTime <= 0)
					{
						continue;
					}
					lt.LeftTime--;
					if (arWShopItem[i][j] != null)
					{
						arWShopItem[i][j].SetBuyTime(DataMgr.Instance.shopDataWList[i][j].ReBuyTime, lt.LeftTime, DataMgr.Instance.shopDataWList[i][j].BuyPrice);
					}
				}
			}
		}
	}
}
