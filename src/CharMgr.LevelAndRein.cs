/*
 * Spends gold on character levels and rein points on rein steps, and applies star promotions
 * returned by the server, all on the shared records in DataMgr.Instance.charDataList. Each path
 * changes the record and recomputes CurAtk, CurDef and CurHp from base stats, level, rein step and
 * stars. It then raises the player's highest-value records, writes the change through
 * connectDBMgr, and refreshes the list items, cached prices, the all-level-up button and battle
 * stats. The bLoading flag stops the guarded button handlers from re-entering while one runs.
 * Rein-ups are applied locally at once while SvPostReinUp reports them in the background; star-ups
 * are applied only after SvPostStarUp gets the server's answer.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ScottGarland;
using SelroLin;

public partial class CharMgr : MonoBehaviour
{
	/// <summary>
	/// Raises one character by iaddlv levels (1, 10 or 100) after charging the matching cached
	/// price, then recomputes its stats and every display that depends on them. The entry check
	/// compares gold only against the single-level price; the 10- and 100-level handlers compare
	/// gold with their own larger prices before calling.
	/// </summary>
	protected void LvUpChar(int index, long iaddlv)
	{
		if (index < 0 || DataMgr.playData.GameGold < biPriceList[index]) {
			return;
		}
		
		if (iaddlv == 100) {
			gameMgr.SubGold(biPrice100List[index]);
		} else if (iaddlv == 10) {
			gameMgr.SubGold(biPrice10List[index]);
		} else {
			gameMgr.SubGold(biPriceList[index]);
		}
		
		//Add Char Lv
		if (DataMgr.Instance.charDataList[index].Level + iaddlv > DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[index].CurStar]) {
			// Clamp the gain so Level lands exactly on the cap for CurStar: with Level 95, a cap
			// of 100 and a request of 10, iaddlv becomes 5 and Level ends at 100.
			iaddlv = DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[index].CurStar] - DataMgr.Instance.charDataList[index].Level;
		}
		DataMgr.Instance.charDataList[index].Level += iaddlv;
		
		// Stats are rebuilt from the base values each time rather than incremented, so they always
		// match the current level, rein step and stars; CurPrice becomes the cost of the next
		// single level.
		DataMgr.Instance.charDataList[index].CurAtk = DataMgr.Instance.CalcCharAtk(DataMgr.Instance.charDataList[index].BaseAtk, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
		DataMgr.Instance.charDataList[index].CurDef = DataMgr.Instance.CalcCharDef(DataMgr.Instance.charDataList[index].BaseDef, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
		DataMgr.Instance.charDataList[index].CurHp = DataMgr.Instance.CalcCharHp(DataMgr.Instance.charDataList[index].BaseHp, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
		DataMgr.Instance.charDataList[index].CurPrice = DataMgr.Instance.CalcCharLvUpPrice(DataMgr.Instance.charDataList[index].CurStar, DataMgr.Instance.charDataList[index].Level);
		
		// Only a new record raises HighestCharLv and refreshes that achievement entry.
		if (DataMgr.Instance.charDataList[index].Level > DataMgr.playData.HighestCharLv) {
			DataMgr.playData.HighestCharLv = DataMgr.Instance.charDataList[index].Level;
			achieveMgr.ReInitItem((int)ACHIEVECLEAR.HIGHESTCHARLV);
		}

		connectDBMgr.UpdateCharDataLevel(DataMgr.Instance.charDataList[index].ID, DataMgr.Instance.charDataList[index].Level, false);
		
		// Displayed stats are the stored ones scaled by the per-character percentages from the
		// three stat managers; these products are only formatted for the item, not stored in the
		// record.
		BigInteger biatk = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(index));
		BigInteger bidef = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(index));
		BigInteger bihp = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(index));
		charNoneItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].Level);
		charItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].Level, biatk.ToStringFormat(), bidef.ToStringFormat(), bihp.ToStringFormat());
		
		// The cached prices are what the level-up handlers compare gold against, so they are
		// refreshed after every level change. The 10- and 100-level prices are recomputed only
		// while the item's multi buttons are open; otherwise the older cached values stay.
		biPriceList[index] = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurPrice, Singleton<CPriceMgr>.Instance.GetDecPercent());
		if (charItemList[index].GetMultiOpen()) {
			biPrice10List[index] = GetMultiLvUpPrice(index, 10);
			biPrice100List[index] = GetMultiLvUpPrice(index, 100);
			charItemList[index].SetPrice(biPriceList[index].ToStringFormat(), biPrice10List[index].ToStringFormat(), biPrice100List[index].ToStringFormat());
		} else {
			charItemList[index].SetPrice(biPriceList[index].ToStringFormat());
		}
		
		charItemList[index].ShowLvUpEfc();
		
		//Char All Lv Up Update
		SetAllLvUp();
		ReInitChar();

		//Char Battle Update
		if (DataMgr.Instance.charDataList[index].CharState == 1) {
			// Battle stats are pushed only when CharState is 1, addressed by IndexAtState rather
			// than by the list index.
			battleMgr.UpdateCharStat(DataMgr.Instance.charDataList[index].IndexAtState);
		}
	}

	/// <summary>
	/// Scrolls the character list back to its start and credits gold equal to the cached
	/// single-level price of character 0, which covers one level of that character at that price.
	/// </summary>
	public void OnLvUpTutorial()
	{
		svCharItem.ResetPosition();
		gameMgr.AddGold(biPriceList[0]);
	}

	/// <summary>
	/// Levels a character by one, chosen by its position among the battle table's children rather
	/// than by charDataList index. A position past the end falls back to the first child, and
	/// CharItem.GetIndex maps the child to its data index. It does not check bLoading, but holds it
	/// around the call.
	/// </summary>
	public void LvUpForce(int index)
	{
		if (index < 0) {
			return;
		}
		
		bLoading = true;
		
		List<Transform> ltrsCharBattle = tblCharBattle.GetChildList();
		
		if (index >= ltrsCharBattle.Count) {
			index = 0;
		}
		
		LvUpChar(ltrsCharBattle[index].GetComponent<CharItem>().GetIndex(), 1);
		
		bLoading = false;
	}
	
	/// <summary>
	/// Single-level button handler: at the star's level cap, or when gold is short, it switches the
	/// item's level-up buttons off instead of leveling.
	/// </summary>
	public void LvUpGold(int index)
	{
		if (bLoading) {
			return;
		}
		
		bLoading = true;
		
		if (DataMgr.Instance.charDataList[index].Level >= DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[index].CurStar]) {
			charItemList[index].SetBtnLvUp(false, false, false, false);
		} else {
			if (DataMgr.playData.GameGold >= biPriceList[index]) {
				LvUpChar(index, 1);
			} else {
				charItemList[index].SetBtnLvUp(false, false, false, false);
			}
		}
		
		bLoading = false;
	}
	
	/// <summary>
	/// Like LvUpGold but checks the 10-level price. If that is unaffordable, the buttons are reset,
	/// with the single-level flag set only when gold still covers one level.
	/// </summary>
	public void LvUpGold10(int index)
	{
		if (bLoading) {
			return;
		}
		
		bLoading = true;
		
		if (DataMgr.Instance.charDataList[index].Level >= DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[index].CurStar]) {
			charItemList[index].SetBtnLvUp(false, false, false, false);
		} else {
			if (DataMgr.playData.GameGold >= biPrice10List[index]) {
				LvUpChar(index, 10);
			} else {
				charItemList[index].SetBtnLvUp((DataMgr.playData.GameGold >= biPriceList[index]), false, false, true);
			}
		}
		
		bLoading = false;
	}
	
	/// <summary>
	/// Same pattern for 100 levels. On a shortage, the single- and 10-level flags are set according
	/// to which of those cached prices gold still covers.
	/// </summary>
	public void LvUpGold100(int index)
	{
		if (bLoading) {
			return;
		}
		
		bLoading = true;
		
		if (DataMgr.Instance.charDataList[index].Level >= DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[index].CurStar]) {
			charItemList[index].SetBtnLvUp(false, false, false, false);
		} else {
			if (DataMgr.playData.GameGold >= biPrice100List[index]) {
				LvUpChar(index, 100);
			} else {
				charItemList[index].SetBtnLvUp((DataMgr.playData.GameGold >= biPriceList[index]), (DataMgr.playData.GameGold >= biPrice10List[index]), false, true);
			}
		}
		
		bLoading = false;
	}
	
	/// <summary>
	/// Reports whether gold covers one level of the character at iFirstBattleChar. A negative
	/// index, a null price array or an index past its end yields false rather than an exception.
	/// </summary>
	public bool IsAvailLvUp()
	{
		if (iFirstBattleChar < 0 || biPriceList == null || iFirstBattleChar >= biPriceList.Length) {
			return false;
		}
		
		return DataMgr.playData.GameGold >= biPriceList[iFirstBattleChar];
	}

	/// <summary>
	/// Caches the total in biPriceAll1 so LvUpAllChar charges exactly the amount shown on the
	/// label, and enables the button only when gold covers it.
	/// </summary>
	void SetAllLvUp()
	{
		biPriceAll1 = GetAllLvUpPrice();
		
		btnAllLvUp.IsEnabled = DataMgr.playData.GameGold >= biPriceAll1;
		lblAllLvUpPrice.text = biPriceAll1.ToStringFormat();
	}
	
	/// <summary>
	/// Charges biPriceAll1 once, then raises each character in iCharBattleList by one level,
	/// skipping those already at their star's cap. Each raised character goes through the same
	/// recompute, record, save and display steps as LvUpChar.
	/// </summary>
	public void LvUpAllChar()
	{
		// If gold has dropped below the cached total since SetAllLvUp ran, only the button is
		// disabled.
		if (DataMgr.playData.GameGold < biPriceAll1) {
			btnAllLvUp.IsEnabled = false;
			return;
		}
		
		gameMgr.SubGold(biPriceAll1);
		
		for (int i = 0; i < DataMgr.Instance.iCharBattleList.Count; i++) {
			int j = DataMgr.Instance.iCharBattleList[i];
			
			if (DataMgr.Instance.charDataList[j].Level >= DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[j].CurStar]) {
				continue;
			}
			
			DataMgr.Instance.charDataList[j].Level++;
			
			DataMgr.Instance.charDataList[j].CurAtk = DataMgr.Instance.CalcCharAtk(DataMgr.Instance.charDataList[j].BaseAtk, DataMgr.Instance.charDataList[j].Level, DataMgr.Instance.charDataList[j].ReinStep, DataMgr.Instance.charDataList[j].BaseStar, DataMgr.Instance.charDataList[j].CurStar);
			DataMgr.Instance.charDataList[j].CurDef = DataMgr.Instance.CalcCharDef(DataMgr.Instance.charDataList[j].BaseDef, DataMgr.Instance.charDataList[j].Level, DataMgr.Instance.charDataList[j].ReinStep, DataMgr.Instance.charDataList[j].BaseStar, DataMgr.Instance.charDataList[j].CurStar);
			DataMgr.Instance.charDataList[j].CurHp = DataMgr.Instance.CalcCharHp(DataMgr.Instance.charDataList[j].BaseHp, DataMgr.Instance.charDataList[j].Level, DataMgr.Instance.charDataList[j].ReinStep, DataMgr.Instance.charDataList[j].BaseStar, DataMgr.Instance.charDataList[j].CurStar);
			DataMgr.Instance.charDataList[j].CurPrice = DataMgr.Instance.CalcCharLvUpPrice(DataMgr.Instance.charDataList[j].CurStar, DataMgr.Instance.charDataList[j].Level);
			
			if (DataMgr.Instance.charDataList[j].Level > DataMgr.playData.HighestCharLv) {
				DataMgr.playData.HighestCharLv = DataMgr.Instance.charDataList[j].Level;
				achieveMgr.ReInitItem((int)ACHIEVECLEAR.HIGHESTCHARLV);
			}
			
			connectDBMgr.UpdateCharDataLevel(DataMgr.Instance.charDataList[j].ID, DataMgr.Instance.charDataList[j].Level, false);
			
			BigInteger biatk = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[j].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(j));
			BigInteger bidef = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[j].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(j));
			BigInteger bihp = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[j].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(j));
			charNoneItemList[j].SetStat(DataMgr.Instance.charDataList[j].ReinStep, DataMgr.Instance.charDataList[j].Level);
			charItemList[j].SetStat(DataMgr.Instance.charDataList[j].ReinStep, DataMgr.Instance.charDataList[j].Level, biatk.ToStringFormat(), bidef.ToStringFormat(), bihp.ToStringFormat());
			
			biPriceList[j] = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[j].CurPrice, Singleton<CPriceMgr>.Instance.GetDecPercent());
			if (charItemList[j].GetMultiOpen()) {
				biPrice10List[j] = GetMultiLvUpPrice(j, 10);
				biPrice100List[j] = GetMultiLvUpPrice(j, 100);
				charItemList[j].SetPrice(biPriceList[j].ToStringFormat(), biPrice10List[j].ToStringFormat(), biPrice100List[j].ToStringFormat());
			} else {
				charItemList[j].SetPrice(biPriceList[j].ToStringFormat());
			}
			
			// Battle stats are pushed for every raised character without the CharState check used
			// in LvUpChar.
			battleMgr.UpdateCharStat(DataMgr.Instance.charDataList[j].IndexAtState);
			charItemList[j].ShowLvUpEfc();
		}
		
		//Char All Lv Up Update
		SetAllLvUp();
		ReInitChar();
	}

	/// <summary>
	/// Raises one character's rein step by iaddrein, paid in rein points. Without a network
	/// connection it only shows a message, unless bforce is set. The price comes from
	/// CalcCharReinPrice on a rein step and the step count; when points fall short, the info panel
	/// is redrawn and nothing changes.
	/// </summary>
	protected void ReinUpChar(int index, long iaddrein, bool bforce = false)
	{
		if (index < 0) {
			return;
		}
		
		if (Application.internetReachability == NetworkReachability.NotReachable && !bforce) {
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
			return;
		}
		
		BigInteger bi = DataMgr.Instance.CalcCharReinPrice(DataMgr.Instance.charDataList[iCurChar].ReinStep, iaddrein);
		if (DataMgr.playData.GameReinPoint < bi) {
			SetCharInfo(false, false, true);
			return;
		}
		
		// The server report starts before the local deduction, so it receives the point balance
		// and rein step as they were before this upgrade. StartCoroutine runs it up to its first
		// yield at once; the local change below is applied without waiting for the server.
		StartCoroutine(SvPostReinUp(index, DataMgr.playData.GameReinPoint, bi, DataMgr.Instance.charDataList[index].ReinStep, iaddrein));
		
		gameMgr.SubReinPoint(bi);
		
		DataMgr.Instance.charDataList[index].ReinStep += iaddrein;
		
		DataMgr.Instance.charDataList[index].CurAtk = DataMgr.Instance.CalcCharAtk(DataMgr.Instance.charDataList[index].BaseAtk, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
		DataMgr.Instance.charDataList[index].CurDef = DataMgr.Instance.CalcCharDef(DataMgr.Instance.charDataList[index].BaseDef, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
		DataMgr.Instance.charDataList[index].CurHp = DataMgr.Instance.CalcCharHp(DataMgr.Instance.charDataList[index].BaseHp, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
		
		// Only a new record raises HighestCharRein and refreshes that achievement entry.
		if (DataMgr.Instance.charDataList[index].ReinStep > DataMgr.playData.HighestCharRein) {
			DataMgr.playData.HighestCharRein = DataMgr.Instance.charDataList[index].ReinStep;
			achieveMgr.ReInitItem((int)ACHIEVECLEAR.HIGHESTCHARREIN);
		}
		
		connectDBMgr.UpdateCharDataReinStep(DataMgr.Instance.charDataList[index].ID, DataMgr.Instance.charDataList[index].ReinStep, false);
		
		kanoMgr.ReInitKanoChar(index);
		
		// Item names encode sort keys. Current star, base star and rein step are each subtracted
		// from their MAX constant and zero-padded, so a higher value gives a smaller name, and the
		// ID breaks ties. For example, a CurStar one below CHARSTAR.MAX gives 001 in the first
		// field. Both tables are then flagged to reposition.
		charNoneItemList[index].gameObject.name = string.Format("{0:000}{1:000}_{2:000000}_{3:000}",
			((int)CHARSTAR.MAX - DataMgr.Instance.charDataList[index].CurStar),
			((int)CHARSTAR.MAX - DataMgr.Instance.charDataList[index].BaseStar),
			((long)CHARREIN.MAX - DataMgr.Instance.charDataList[index].ReinStep),
			DataMgr.Instance.charDataList[index].ID);
		// Both item copies share the name, so they sort the same way in their tables.
		charItemList[index].gameObject.name = charNoneItemList[index].gameObject.name;
		
		tblCharNone.repositionNow = true;
		tblCharBattle.repositionNow = true;
		
		CheckBattleOrder(index);
		
		BigInteger biatk = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(index));
		BigInteger bidef = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(index));
		BigInteger bihp = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(index));
		charNoneItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].Level);
		charItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].Level, biatk.ToStringFormat(), bidef.ToStringFormat(), bihp.ToStringFormat());
		
		// Redraws the open info panel and stats, then the all-level-up price and the character
		// list.
		SetCharInfo(false, false, true);
		SetCharStat();
		
		SetAllLvUp();
		
		ReInitChar();
		
		if (DataMgr.Instance.charDataList[index].CharState == 1) {
			battleMgr.UpdateCharStat(DataMgr.Instance.charDataList[index].IndexAtState);
		}
		
		//Effect
		asCharRein.Play();
		if (DataMgr.Instance.charDataList[index].CType == (int)CHARCTYPE.MOON) {
			ptcCharReinUpM.gameObject.SetActive(true);
			ptcCharReinUpM.Play();
		} else {
			ptcCharReinUpP.gameObject.SetActive(true);
			ptcCharReinUpP.Play();
		}

		ShowCharInfoUp();
		// The step count is passed truncated to int.
		ShowCharInfoReinUp((int)iaddrein);
	}
	
	/// <summary>
	/// Forced single rein step: it skips the bLoading guard and, through bforce, the network check
	/// in ReinUpChar.
	/// </summary>
	public void ReinUpForce()
	{
		if (iCurChar < 0) {
			return;
		}
		
		bLoading = true;
		
		InputMultiRein();
		
		ReinUpChar(iCurChar, 1, true);
		
		bLoading = false;
	}

	/// <summary>
	/// Rein-up handler for the character open in the info panel (iCurChar). ReinUp10 and ReinUp100
	/// differ only in the step count. Each does nothing while bLoading is held or no character is
	/// selected.
	/// </summary>
	public void ReinUp1()
	{
		if (bLoading || iCurChar < 0) {
			return;
		}
		
		bLoading = true;
		
		InputMultiRein();
		
		ReinUpChar(iCurChar, 1);
		
		bLoading = false;
	}
	
	public void ReinUp10()
	{
		if (bLoading || iCurChar < 0) {
			return;
		}
		
		bLoading = true;
		
		InputMultiRein();
		
		ReinUpChar(iCurChar, 10);
		
		bLoading = false;
	}
	
	public void ReinUp100()
	{
		if (bLoading || iCurChar < 0) {
			return;
		}

		bLoading = true;
		
		InputMultiRein();
		
		ReinUpChar(iCurChar, 100);
		
		bLoading = false;
	}
	
	/// <summary>
	/// True when rein points cover one step for the selected character; the 10- and 100-step prices
	/// are not checked here.
	/// </summary>
	public bool IsAvailReinUp()
	{
		if (iCurChar < 0) {
			return false;
		}

		BigInteger bi = DataMgr.Instance.CalcCharReinPrice(DataMgr.Instance.charDataList[iCurChar].ReinStep, 1);
		return DataMgr.playData.GameReinPoint >= bi;
	}
	
	/// <summary>
	/// Reports a rein-up to the server in the background. The body carries the balance before the
	/// upgrade, the negated cost, the character ID, the previous rein step and the steps added. No
	/// outcome changes local state; failures end with log lines, except NOUSERID, which signs the
	/// player out.
	/// </summary>
	IEnumerator SvPostReinUp(int index, BigInteger prevrein, BigInteger userein, long prevlv, long addlv)
	{
		Debug.Log("SvPostReinUp Begin");
		
		// The cost is negated so the body states the change in points: a cost of 500 is sent as
		// -500.
		userein *= -1;
		
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			Debug.Log("Internet Not Rechable");
			yield break;
		}
		
		//Refresh User Token
		DataMgr.Instance.RefreshUserToken();
		// Polls every 0.1 s while the refresh result is still -1. Inside the loop, any result
		// other than 0, or an empty access token, ends the report.
		while(DataMgr.Instance.iRefreshUserToken == -1) {
			yield return YieldInstructionCache.WaitForSeconds(0.1f);
		}
		
		// Up to four attempts, with i running from 0 to 3. Each failure moves on to the next
		// attempt, a failure on i == 3 ends the coroutine, and a reply that passes every check
		// breaks out.
		for (int i = 0; i <= 3; i++) {
			string strtoken = DataMgr.Instance.GetAccessToken();
			if(DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(strtoken)) {
				Debug.Log(DataMgr.Instance.iRefreshUserToken);
				yield break;
			}
			
			UnityEngine.Networking.UnityWebRequest request = new UnityEngine.Networking.UnityWebRequest("https://app-server.example/api/v1/data/char/reinup", "POST");
			request.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new jLogReinBody(prevrein.ToStringFormat(), userein.ToStringFormat(), DataMgr.Instance.charDataList[index].ID, prevlv, addlv, 0))));
			request.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", strtoken);
			request.SetRequestHeader("Content-Type", "application/json");
			yield return request.Send();
			
			//Error Check
			if(!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text)) {
				// An unfinished, failed or empty response counts as a failed attempt.
				Debug.Log("Error: RecvDataFromServer");
				request.Dispose();
				
				if(i < 3) {
					continue;
				} else {
					yield break;
				}
			}
			
			//Data Check
			string strresult = request.downloadHandler.text.Trim();
			request.Dispose();
			
			// The reply is first read as a ReqError; a parse exception is swallowed and treated as
			// no error block. A non-zero errors.code other than NOUSERID is retried.
			ReqError reqerror = null;
			try {
				reqerror = JsonUtility.FromJson<ReqError>(strresult);
			} catch {}
			if (reqerror != null && reqerror.errors != null && reqerror.errors.code != 0) {
				switch (reqerror.errors.code) {
				case (int)UserErrorCode.NOUSERID:
					// NOUSERID signs the user out and shows a popup whose OK ends the game, with
					// no retry.
					SignOut();
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
					yield break;
				default:
					if(i < 3) {
						continue;
					} else {
						Debug.Log(strresult);
						yield break;
					}						
				}
			}
			
			// A reply without an error block must still parse as an ErrorCodeMsg with code 0 to
			// count as success.
			ErrorCodeMsg jresult = null;
			try {
				jresult = JsonUtility.FromJson<ErrorCodeMsg>(strresult);
			} catch (System.Exception exception) {
				Debug.Log("ERROR JSON PARSE: " + exception.StackTrace);
				if(i < 3) {
					continue;
				} else {
					Debug.Log(strresult);
					yield break;
				}
			}
			if (jresult == null || jresult.code != 0) {
				if(i < 3) {
					continue;
				} else {
					Debug.Log(strresult);
					yield break;
				}
			}
			break;
		}
		
		Debug.Log("SvPostReinUp Finished");
	}
	
	/// <summary>
	/// Asks the server to promote a character by one star and applies the result. Unlike the rein
	/// report, local state changes only after the server answers, and CurStar and CharCount are
	/// taken from the reply. Every exit path calls CoverMgr.CoverRelease, and all but the NOUSERID
	/// sign-out clear bLoading.
	/// </summary>
	IEnumerator SvPostStarUp(int index)
	{
		gameUIMgr.CheckNetwork();
		// Unlike SvPostReinUp, a missing connection means waiting here, polled every 0.5 s with no
		// time limit.
		while(Application.internetReachability == NetworkReachability.NotReachable) {
			yield return YieldInstructionCache.WaitForSeconds(0.5f);
		}
		
		//Refresh User Token
		DataMgr.Instance.RefreshUserToken();
		while (DataMgr.Instance.iRefreshUserToken == -1) {
			yield return YieldInstructionCache.WaitForSeconds(0.1f);
		}
		
		JsonCharGoodsData jresult = null;
		
		// Same four-attempt loop as SvPostReinUp, but on a final failure it shows a restart
		// message instead of only logging.
		for (int i = 0; i <= 3; i++) {
			string strToken = DataMgr.Instance.GetAccessToken();
			
			if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(strToken)) {
				Debug.Log(DataMgr.Instance.iRefreshUserToken);
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null, null);
				CoverMgr.CoverRelease();
				bLoading = false;
				yield break;
			}
			
			UnityEngine.Networking.UnityWebRequest request = new UnityEngine.Networking.UnityWebRequest("https://app-server.example/api/v1/data/char/star", "POST");
			
			request.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new jIdLvBody(DataMgr.Instance.charDataList[index].ID))));
			request.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", strToken);
			request.SetRequestHeader("Content-Type", "application/json");
			yield return request.Send();
			
			//Error Check
			if(!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text)) {
				Debug.Log("Error: RecvDataFromServer");
				request.Dispose();
				
				if(i < 3) {
					continue;
				} else {
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"), -1, null, null);
					CoverMgr.CoverRelease();
					bLoading = false;
					yield break;
				}
			}
			
			//Data Check
			string strresult = request.downloadHandler.text.Trim();
			
			Debug.Log("================RESULT_START================");
			Debug.Log(strresult);
			Debug.Log("================RESULT_END================");
			
			request.Dispose();
			
			ReqError reqerror = null;
			try {
				reqerror = JsonUtility.FromJson<ReqError>(strresult);
			} catch {}
			// The known CHARGOODS codes end at once with a matching message and no retry; only
			// unknown codes are retried.
			if (reqerror != null && reqerror.errors != null && reqerror.errors.code != 0) {
				switch (reqerror.errors.code) {
				case (int)UserErrorCode.NOUSERID:
					SignOut();
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
					CoverMgr.CoverRelease();
					yield break;
				case (int)CHARGOODS.CHARNOLACK:
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_noprom"), (int)ERRORPOPUPTYPE.CHARPROM_FAIL, LocalizationText.GetText("all_ok"), null);
					CoverMgr.CoverRelease();
					bLoading = false;
					yield break;
				case (int)CHARGOODS.STARNOLACK:
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null, null);
					CoverMgr.CoverRelease();
					bLoading = false;
					yield break;
				case (int)CHARGOODS.CHARNOEXIST:
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_nochar"), -1, null, null);
					CoverMgr.CoverRelease();
					bLoading = false;
					yield break;
				default:
					if (i < 3) {
						continue;
					} else {
						gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
						CoverMgr.CoverRelease();
						bLoading = false;
						yield break;
					}
				}
			}

			try {
				jresult = JsonUtility.FromJson<JsonCharGoodsData>(strresult);
			} catch (System.Exception exception) {
				Debug.Log("ERROR JSON PARSE: " + exception.StackTrace);
				if(i < 3) {
					continue;
				} else {
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
					CoverMgr.CoverRelease();
					bLoading = false;
					yield break;
				}
			}
			
			// An accepted reply must carry charData. jresult is declared outside the loop so the
			// code after it can read that reply.
			if (jresult == null || jresult.charData == null) {
				if(i < 3) {
					continue;
				} else {
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
					CoverMgr.CoverRelease();
					bLoading = false;
					yield break;
				}
			}
			break;
		}
		
		// The new star and the duplicate count come from the server reply; the stats below are
		// rebuilt from them.
		DataMgr.Instance.charDataList[index].CurStar = jresult.charData.CurStar;
		gameUIMgr.ShowCover();
		
		int iprice = DataMgr.constData.arW_DupProm[DataMgr.Instance.charDataList[index].BaseStar][DataMgr.Instance.charDataList[index].CurStar - 1];
		DataMgr.Instance.charDataList[index].CharCount = jresult.charData.CharCount;
		
		DataMgr.Instance.charDataList[index].CurAtk = DataMgr.Instance.CalcCharAtk(DataMgr.Instance.charDataList[index].BaseAtk, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
		DataMgr.Instance.charDataList[index].CurDef = DataMgr.Instance.CalcCharDef(DataMgr.Instance.charDataList[index].BaseDef, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
		DataMgr.Instance.charDataList[index].CurHp = DataMgr.Instance.CalcCharHp(DataMgr.Instance.charDataList[index].BaseHp, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
		
		if (DataMgr.Instance.charDataList[index].CurStar > DataMgr.playData.HighestCharStar) {
			DataMgr.playData.HighestCharStar = DataMgr.Instance.charDataList[index].CurStar;
		}
		
		// PasvLevel and ActvLevel reset to 1 with the new star, and star, count and both levels
		// are written through connectDBMgr in one call.
		DataMgr.Instance.charDataList[index].PasvLevel = 1;
		DataMgr.Instance.charDataList[index].ActvLevel = 1;
		
		connectDBMgr.UpdateCharDataStar(DataMgr.Instance.charDataList[index].ID, DataMgr.Instance.charDataList[index].CurStar, DataMgr.Instance.charDataList[index].CharCount, DataMgr.Instance.charDataList[index].PasvLevel, DataMgr.Instance.charDataList[index].ActvLevel, false);
		
		kanoMgr.SetReInitKano();
		kanoMgr.ReInitKanoChar(index);
		
		AnalyticsMgr.EventCharPromote(DataMgr.Instance.charDataList[index].Path, DataMgr.Instance.charDataList[index].CurStar);
		
		// Same sort-key naming as in ReinUpChar; the new CurStar changes the first field, so both
		// tables reposition.
		charNoneItemList[index].gameObject.name = string.Format("{0:000}{1:000}_{2:000000}_{3:000}",
			((int)CHARSTAR.MAX - DataMgr.Instance.charDataList[index].CurStar),
			((int)CHARSTAR.MAX - DataMgr.Instance.charDataList[index].BaseStar),
			((long)CHARREIN.MAX - DataMgr.Instance.charDataList[index].ReinStep),
			DataMgr.Instance.charDataList[index].ID);
		charItemList[index].gameObject.name = charNoneItemList[index].gameObject.name;
		tblCharNone.repositionNow = true;
		tblCharBattle.repositionNow = true;
		
		CheckBattleOrder(index);
		
		BigInteger biatk = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(index));
		BigInteger bidef = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(index));
		BigInteger bihp = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(index));
		charNoneItemList[index].SetStar(DataMgr.Instance.charDataList[index].CurStar);
		// iprice now holds the duplicate count for the next star, read from arW_DupProm by base
		// star and the new CurStar. The promotion marker shows only while CurStar is below 6 and
		// CharCount reaches that count.
		iprice = DataMgr.constData.arW_DupProm[DataMgr.Instance.charDataList[index].BaseStar][DataMgr.Instance.charDataList[index].CurStar];
		bool bprom = DataMgr.Instance.charDataList[index].CurStar < 6 && DataMgr.Instance.charDataList[index].CharCount >= iprice;
		charNoneItemList[index].SetProm(bprom);
		charItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].Level, biatk.ToStringFormat(), bidef.ToStringFormat(), bihp.ToStringFormat());
		charItemList[index].SetStar(DataMgr.Instance.charDataList[index].CurStar);
		charItemList[index].SetProm(bprom);
		
		SetCharInfo(false, true, false);
		SetCharStat();
		SetCharSkill();
		
		//Char All Lv Up Update
		SetAllLvUp();
		ReInitChar();

		//Char Battle Update
		if (DataMgr.Instance.charDataList[index].CharState == 1) {
			battleMgr.UpdateCharStat(DataMgr.Instance.charDataList[index].IndexAtState);
		}
		
		// The star-up presentation runs as its own coroutine; the cover is released and bLoading
		// cleared without waiting for it.
		StartCoroutine(ShowStarUp(index));
		
		CoverMgr.CoverRelease();
		bLoading = false;
	}
}
