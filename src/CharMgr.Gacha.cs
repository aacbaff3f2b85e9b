/*
 * Handles getting characters from the server and applying them to the character screens.
 * SvPostFreeChar waits for the network and a token refresh, then posts a free-character request,
 * with up to four attempts. On success it copies the server's levels into the shared DataMgr list.
 * PostCharGet then updates stats, list items, achievements and counters, and shows the
 * new-character popup. The summon entry points check bLoading, the network and the player's
 * balance before starting SvPostGachaChar. SetGachaRetry stores the last purchase type, which
 * GachaRetryPressed uses to repeat the purchase.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using ScottGarland;

public partial class CharMgr : MonoBehaviour
{
	/// <summary>
	/// Coroutine that takes an index into DataMgr.Instance.charDataList, for the character being
	/// granted. Every failure exit shows a popup and releases the cover. Every exit except the
	/// multi-connect one also clears bLoading.
	/// </summary>
	IEnumerator SvPostFreeChar(int index)
	{
		bool bDup = false;
		int iCharCnt = 0;

		// Adds up every wait: 0.5s network polls, 0.1s token polls and the real request time. For
		// example, two network polls plus a 0.8s request give 1.8, which is later passed to
		// ShowCharNew.
		float fDelayed = 0.0f;

		gameUIMgr.CheckNetwork();
		while(Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.5f);
			fDelayed += 0.5f;
		}

		DataMgr.Instance.RefreshUserToken();
		// iRefreshUserToken stays at -1 while the refresh is pending, and this loop polls it until
		// it changes.
		while(DataMgr.Instance.iRefreshUserToken == -1)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.1f);
			fDelayed += 0.1f;
		}

		SelroLin.JsonCharGoodsData recvData = null;
		// Allows four attempts (i = 0 to 3). Recoverable failures continue while i < 3, so only
		// the fourth failure shows the restart popup. A good response reaches the break at the
		// loop's end with recvData set.
		for(int i=0; i<4; i++)
		{
			string sAccessToken = DataMgr.Instance.GetAccessToken();
			// Any non-zero refresh result, or an empty token, ends the attempt at once with no
			// retry.
			if((DataMgr.Instance.iRefreshUserToken != 0) || string.IsNullOrEmpty(sAccessToken))
			{
				Debug.Log(DataMgr.Instance.iRefreshUserToken);
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null);
				gameUIMgr.HideCover();
				CoverMgr.CoverRelease();

				bLoading = false;
				yield break;
			}

			UnityWebRequest request = new UnityWebRequest("https://api.game.example/api/v1/data/char/freechar", "POST");
			// The body is the JSON of jIdLvBody built from the character's ID, UTF-8 encoded.
			request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(new SelroLin.jIdLvBody(DataMgr.Instance.charDataList[index].ID))));
			request.downloadHandler = new DownloadHandlerBuffer();
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", sAccessToken);
			request.SetRequestHeader("Content-Type", "application/json");

			float fBefTime = Time.realtimeSinceStartup;
			// realtimeSinceStartup ignores Time.timeScale, so the measured request time is
			// wall-clock time even if the game is paused or slowed.
			yield return request.Send();
			fDelayed += (Time.realtimeSinceStartup - fBefTime);

			// An empty body counts as a failure just like a transport error. The request is
			// disposed before continuing so each attempt releases its own request.
			if(!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
			{
				Debug.Log("Error: RecvDataFromServer");
				request.Dispose();
				if(i<3) continue;

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"), -1, null);
				gameUIMgr.HideCover();
				CoverMgr.CoverRelease();

				bLoading = false;
				yield break;
			}

			// The text is copied out before Dispose, so the request can be released while the
			// response is still parsed below.
			string sResult = request.downloadHandler.text.Trim();
			Debug.Log("================RESULT_START================");
			Debug.Log(sResult);
			Debug.Log("================RESULT_END================");
			request.Dispose();

			SelroLin.ReqError error = null;
			// The response is first read as an error envelope. A parse failure is ignored and
			// leaves error null, so the text then goes on to be parsed as character data.
			try
			{
				error = JsonUtility.FromJson<SelroLin.ReqError>(sResult);
			}
			catch
			{
			}

			if(error != null)
			{
				// A missing errors object or a code of 0 means no error, and the code falls
				// through to the data parse.
				if(error.errors != null && error.errors.code != 0)
				{
					switch(error.errors.code)
					{
					case 4: // Multi-Connect Error
						SignOut(); // MUST PROCESSED BEFORE POP UP(FOR CLOSE SOCKET)
						// The only button on this popup calls GameFinish, and this branch leaves
						// bLoading unchanged.
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
						gameUIMgr.HideCover();
						CoverMgr.CoverRelease();
						yield break;
					case 6: // Invalid request. It may caused by other client or check network
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null);
						gameUIMgr.HideCover();
						CoverMgr.CoverRelease();
						bLoading = false;
						yield break;
					case 9: // Invalid data. It may caused by other platform
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1, null);
						gameUIMgr.HideCover();
						CoverMgr.CoverRelease();
						bLoading = false;
						yield break;
					// Unknown error codes are retried like network failures until the last
					// attempt.
					default:
						if(i<3) continue;

						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null);
						gameUIMgr.HideCover();
						CoverMgr.CoverRelease();

						bLoading = false;
						yield break;
					}
				}
			}

			// JSON CONVERT
			try
			{
				recvData = JsonUtility.FromJson<SelroLin.JsonCharGoodsData>(sResult);
			}
			catch(Exception e)
			{
				Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
				if(i<3) continue;

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null);
				gameUIMgr.HideCover();
				CoverMgr.CoverRelease();

				bLoading = false;
				yield break;
			}

			// A CurStar of 0 is treated as an invalid payload and retried, the same as a null
			// object.
			if((recvData == null) || (recvData.charData == null) || (recvData.charData.CurStar == 0))
			{
				if(i<3) continue;

				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null);
				gameUIMgr.HideCover();
				CoverMgr.CoverRelease();

				bLoading = false;
				yield break;
			}

			break;
		}

		// isNewChar false means a duplicate. In that case only the count is applied, through
		// PostCharGet.
		bDup = !recvData.isNewChar;
		iCharCnt = recvData.charData.CharCount;

		if(!bDup)
		{
			// Server levels are copied only for a new character. arAbilLevel needs at least five
			// slots and arEquipLevel at least four.
			DataMgr.Instance.charDataList[index].ReinStep = recvData.charData.ReinStep;
			DataMgr.Instance.charDataList[index].CurStar = recvData.charData.CurStar;
			DataMgr.Instance.charDataList[index].CharCount = recvData.charData.CharCount;
			DataMgr.Instance.charDataList[index].PasvLevel = recvData.charData.PasvLevel;
			DataMgr.Instance.charDataList[index].ActvLevel = recvData.charData.ActvLevel;
			DataMgr.Instance.charDataList[index].KanoLevel = recvData.charData.KanoLevel;
			DataMgr.Instance.charDataList[index].arAbilLevel[0] = recvData.charData.AbilLevel1;
			DataMgr.Instance.charDataList[index].arAbilLevel[1] = recvData.charData.AbilLevel2;
			DataMgr.Instance.charDataList[index].arAbilLevel[2] = recvData.charData.AbilLevel3;
			DataMgr.Instance.charDataList[index].arAbilLevel[3] = recvData.charData.AbilLevel4;
			DataMgr.Instance.charDataList[index].arAbilLevel[4] = recvData.charData.AbilLevel5;
			DataMgr.Instance.charDataList[index].arEquipLevel[0] = recvData.charData.EquipLevel1;
			DataMgr.Instance.charDataList[index].arEquipLevel[1] = recvData.charData.EquipLevel2;
			DataMgr.Instance.charDataList[index].arEquipLevel[2] = recvData.charData.EquipLevel3;
			DataMgr.Instance.charDataList[index].arEquipLevel[3] = recvData.charData.EquipLevel4;
		}

		// PostCharGet runs before the cover is released and bLoading is cleared, so the UI is
		// updated while input is still blocked.
		PostCharGet(bDup, index, iCharCnt, fDelayed);
		CoverMgr.CoverRelease();

		bLoading = false;
	}

	// ITEM
	public void PostCharGet(bool bdupchar, int index, int icharcnt, float fdelayed = 0.0f)
	{
		// Clears the stored retry type to -1, which hides the retry and shop buttons and centres
		// the OK button.
		SetGachaRetry(-1);

		// Both branches store the count received from the server.
		DataMgr.Instance.charDataList[index].CharCount = icharcnt;

		if(bdupchar)
		{
			Debug.Log("Dup Character Got: " + DataMgr.Instance.charDataList[index].Name);
			connectDBMgr.UpdateCharDataCount(DataMgr.Instance.charDataList[index].ID, DataMgr.Instance.charDataList[index].CharCount);
		}
		else
		{
			Debug.Log("New Character Got: " + DataMgr.Instance.charDataList[index].Name);
			// A new character starts at level 1. Attack, defence, HP and level-up price are then
			// recomputed from its base values, reinforcement step and stars.
			DataMgr.Instance.charDataList[index].Level = 1;

			charNoneItemList[index].gameObject.SetActive(true);

			int iWType = DataMgr.Instance.charDataList[index].WType;
			int iCType = DataMgr.Instance.charDataList[index].CType;
			int iPType = DataMgr.Instance.charDataList[index].PType;
			charItemList[index].SetInfo(DataMgr.Instance.charDataList[index].Name, iWType, iCType, iPType, DataMgr.Instance.charDataList[index].CurStar);
			charItemList[index].SetInfo(DataMgr.Instance.charDataList[index].Path);

			BigInteger charNewAtk = DataMgr.Instance.CalcCharAtk(DataMgr.Instance.charDataList[index].BaseAtk, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
			BigInteger charNewDef = DataMgr.Instance.CalcCharDef(DataMgr.Instance.charDataList[index].BaseDef, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
			BigInteger charNewHp = DataMgr.Instance.CalcCharHp(DataMgr.Instance.charDataList[index].BaseHp, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
			DataMgr.Instance.charDataList[index].CurAtk = charNewAtk;
			DataMgr.Instance.charDataList[index].CurDef = charNewDef;
			DataMgr.Instance.charDataList[index].CurHp = charNewHp;

			DataMgr.Instance.charDataList[index].CurPrice = DataMgr.Instance.CalcCharLvUpPrice(DataMgr.Instance.charDataList[index].CurStar, DataMgr.Instance.charDataList[index].Level);

			DataMgr.Instance.iCharNoneList.Add(index);
			// IndexAtState records the character's position in iCharNoneList, which is the slot
			// just appended.
			DataMgr.Instance.charDataList[index].IndexAtState = DataMgr.Instance.iCharNoneList.Count - 1;
			DataMgr.Instance.iHaveCharCnt++; // HAVE COUNT UPED
			// Updates the player's highest level and reinforcement records, each refreshing its
			// own achievement item (7 and 8). The star record refreshes none.
			if(DataMgr.Instance.charDataList[index].Level > DataMgr.playData.HighestCharLv)
			{
				DataMgr.playData.HighestCharLv = DataMgr.Instance.charDataList[index].Level;
				achieveMgr.ReInitItem(7); // HIGHEST CHAR LV
			}
			if(DataMgr.Instance.charDataList[index].ReinStep > DataMgr.playData.HighestCharRein)
			{
				DataMgr.playData.HighestCharRein = DataMgr.Instance.charDataList[index].ReinStep;
				achieveMgr.ReInitItem(8); // HIGHEST CHAR REIN
			}
			if(DataMgr.Instance.charDataList[index].CurStar > DataMgr.playData.HighestCharStar)
			{
				DataMgr.playData.HighestCharStar = DataMgr.Instance.charDataList[index].CurStar; // NO ARCH
			}

			connectDBMgr.UpdateCharDataLevel(DataMgr.Instance.charDataList[index].ID, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].CharCount);

			// Displayed stats are the base stats multiplied by each bonus manager's percent for
			// this index. The price is multiplied by the discount percent and cached in
			// biPriceList.
			BigInteger calAtk = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(index));
			BigInteger calDef = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(index));
			BigInteger calHp = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(index));
			charNoneItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].Level);
			charItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].Level, calAtk.ToStringFormat(), calDef.ToStringFormat(), calHp.ToStringFormat());
			biPriceList[index] = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurPrice, Singleton<CPriceMgr>.Instance.GetDecPercent());
			charItemList[index].SetPrice(biPriceList[index].ToStringFormat());
			// The first flag enables level-up when gold covers the cached price. The second is
			// true while Level is below ar_CharMaxLevel for the current star count.
			charItemList[index].SetBtnLvUp(DataMgr.playData.GameGold >= biPriceList[index], DataMgr.Instance.charDataList[index].Level < DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[index].CurStar]);

			iNewList.Add(index);
			charNoneItemList[index].SetNew(true);

			ReInitEmptyNoneItems();
			questMgr.ReInitCharItem(index);

			svCharItem.ResetPosition();
			questMgr.ReInitCharItemState(index);

			kanoMgr.AddKanoChar(index);
		}

		AnalyticsMgr.EventCharGet(DataMgr.Instance.charDataList[index].Path, DataMgr.Instance.charDataList[index].CharCount);

		// arW_DupProm[BaseStar][CurStar] gives the count needed to promote. For example, with
		// iProms 3, CharCount 3 and CurStar 4, bPromCheck is true. With CurStar 6 it is false
		// whatever the count.
		int iProms = DataMgr.constData.arW_DupProm[DataMgr.Instance.charDataList[index].BaseStar][DataMgr.Instance.charDataList[index].CurStar];
		bool bPromCheck = ((DataMgr.Instance.charDataList[index].CurStar <6) && !(DataMgr.Instance.charDataList[index].CharCount < iProms));
		charNoneItemList[index].SetProm(bPromCheck);
		charItemList[index].SetProm(bPromCheck);

		ReInitBuyItemInfo(index);

		// ShowCharNew runs as a coroutine, so the current tab is refreshed on the next line
		// without waiting for the popup.
		StartCoroutine(ShowCharNew(index, bdupchar, false, false, fdelayed));
		ReInitCurTab();
	}

	public void ResetFreeGacha()
	{
		// Adds NSummons tickets through gameMgr.
		gameMgr.AddNSummons(NSummons);
	}

	public void SetGachaBtn()
	{
		// Labels show owned / required. A special summon always requires 1.
		lblNSummons.text = string.Format("{0}/{1}", DataMgr.playData.NSummons, NSummons);
		tblNSummons.repositionNow = true;
		lblSSummons.text = string.Format("{0}/{1}", DataMgr.playData.SSummons, 1);
		tblSSummons.repositionNow = true;
	}

	/// <summary>
	/// Starts a normal summon only when no request is running, the network is reachable and the
	/// player holds at least NSummons tickets. The popup id 14 here matches the retry type 14 in
	/// SetGachaRetry.
	/// </summary>
	public void GachaNSummons()
	{
		if(bLoading) return;

		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null); // NO NETOWRK
			return;
		}

		if(DataMgr.playData.NSummons < NSummons)
		{
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_nonsummon"), 14, LocalizationText.GetText("all_ok"));
			return;
		}

		bLoading = true;
		gameUIMgr.ShowCover();
		ptcCharShop.Play();
		StartCoroutine(SvPostGachaChar(NSummons));
	}

	/// <summary>
	/// Same checks as GachaNSummons but needs a single special ticket; 15 matches that retry type.
	/// </summary>
	public void GachaSSummons()
	{
		if(bLoading) return;

		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null); // NO NETOWRK
			return;
		}

		if(DataMgr.playData.SSummons < 1)
		{
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_nossummon"), 15, LocalizationText.GetText("all_ok"));
			return;
		}

		bLoading = true;
		gameUIMgr.ShowCover();
		ptcCharShop.Play();
		StartCoroutine(SvPostGachaChar(SSummons));
	}

	/// <summary>
	/// Skips the bLoading and network checks and tests only the ticket count. ionlystar is passed
	/// to SvPostGachaChar unchanged, with -1 as its default.
	/// </summary>
	public void GachaSSummonsForce(int ionlystar = -1)
	{
		if(DataMgr.playData.SSummons < 1) return;

		bLoading = true;
		gameUIMgr.ShowCover();
		ptcCharShop.Play();
		StartCoroutine(SvPostGachaChar(SSummons, ionlystar));
	}

	/// <summary>
	/// Checks the diamond price, then asks for confirmation. ActionGachaChar runs only from the
	/// confirm popup.
	/// </summary>
	public void GachaDiaSummons()
	{
		if(bLoading) return;

		if(DataMgr.playData.GameDia < DataMgr.constData.PRICE_CharGacha)
		{
			gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
			return;
		}

		gameUIMgr.OpenPopupUseDia(DataMgr.constData.PRICE_CharGacha, ActionGachaChar);
	}

	public void ActionGachaChar()
	{
		// Checks the network and diamond balance again, because they can change while the confirm
		// popup is open. It does not check bLoading.
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null); // NO NETOWRK
			return;
		}

		if(DataMgr.playData.GameDia < DataMgr.constData.PRICE_CharGacha)
		{
			gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
			return;
		}

		bLoading = true;
		gameUIMgr.ShowCover();
		ptcCharShop.Play();
		StartCoroutine(SvPostGachaChar());
	}

	public void GachaRetryPressed()
	{
		gameUIMgr.ClosePopupCharNewOnly();

		// Types 15 and 14 repeat the ticket summons. Every other value, including 1 and -1, goes
		// to the diamond summon.
		switch(iBefBuyType)
		{
		case 15:
			GachaSSummons();
			break;
		case 14:
			GachaNSummons();
			break;
		default:
			ActionGachaChar();
			break;
		}
	}

	public void CloseCharAndGoShop()
	{
		gameUIMgr.ClosePopupCharNew();
		gameUIMgr.GoToShopDia();
	}

	// -1 NO RETRY
	// 1: DIAGACHA
	// 14: NSummGACHA
	// 15: SSummGACHA
	private void SetGachaRetry(int ibuytype)
	{
		iBefBuyType = ibuytype;

		bool bBtnDiaCheck = (ibuytype == 1);

		if(ibuytype == 15 && DataMgr.playData.SSummons < 1)
		{
			ibuytype = -1;
		}
		else if(ibuytype == 14 && DataMgr.playData.NSummons < NSummons)
		{
			ibuytype = -1;
		}

		// With no retry possible, only the OK button stays, moved to the middle position.
		// Otherwise OK moves left to make room for a second button.
		if(ibuytype == -1)
		{
			goBtnCharNewRetry.SetActive(false);
			goBtnCharNewShop.SetActive(false);
			trfBtnCharNewOK.localPosition = v3PosBtnNewMid;
		}
		else
		{
			trfBtnCharNewOK.localPosition = v3PosBtnNewLeft;

			if(bBtnDiaCheck)
			{
				// When diamonds fall short of the price, the shop button replaces the retry
				// button.
				if(DataMgr.playData.GameDia < DataMgr.constData.PRICE_CharGacha)
				{
					goBtnCharNewRetry.SetActive(false);
					goBtnCharNewShop.SetActive(true);
				}
				else
				{
					goBtnCharNewRetry.SetActive(true);
					goBtnCharNewShop.SetActive(false);
					// The diamond icon gets a fixed 28x24 size and the price as its label. Ticket
					// icons use MakePixelPerfect with a cost label of 1.
					sprCharNewRetry.spriteName = "icon_dia";
					sprCharNewRetry.width = 28;
					sprCharNewRetry.height = 24;
					lblCharNewRetry.text = DataMgr.constData.PRICE_CharGacha.ToString();
					tblCharNewRetry.repositionNow = true;
				}
			}
			else
			{
				goBtnCharNewRetry.SetActive(true);
				goBtnCharNewShop.SetActive(false);
				if(ibuytype == 15)
				{
					sprCharNewRetry.spriteName = "icon_chars";
				}
				else
				{
					sprCharNewRetry.spriteName = "icon_charn";
				}
				sprCharNewRetry.MakePixelPerfect();
				lblCharNewRetry.text = "1";
				tblCharNewRetry.repositionNow = true;
			}
		}
	}
}
