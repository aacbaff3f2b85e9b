/*
 * Builds the daily quest list from DataMgr's quest data, keeps each entry's claim state in step
 * with the day's counters, and claims rewards from the server. CreateItems runs once in Start;
 * ReInitItems and ReInitItem later refresh every entry or only the one tied to a condition type.
 * IHave is 0 before the target is reached, 1 when claimable and 2 once claimed, and each change is
 * saved through connectDBMgr. iAvailCount counts claimable entries and drives the badge. A claim
 * holds CoverMgr and keeps bLoading set while its coroutine runs.
 */
using UnityEngine;
using System.Collections;

public class DailyQuestMgr : MonoBehaviour
{
	/// <summary>
	/// Retries after the first attempt, so a claim makes at most I_RETRY + 1 = 4 requests.
	/// </summary>
	protected const int I_RETRY = 3;

	[Header("UI")]
	[SerializeField]
	private GameObject goBadge = null;
	[SerializeField]
	private GameObject goBadgeIndex = null;
	[SerializeField]
	protected AudioSource asGetDia = null;

	[Header("DailyQuest Item UI")]
	[SerializeField]
	protected GameObject prfDailyQuestItem = null;
	[SerializeField]
	protected UITable tblDailyQuest = null;
	[SerializeField]
	protected Transform trfTblDailyQuest = null;
	[SerializeField]
	protected UIScrollView svDailyQuest = null;
	[SerializeField]
	protected UILabel lblTabDaily = null;
	[SerializeField]
	protected UILabel lblTabDailyFake = null;
	/// <summary>
	/// One item per entry of DataMgr.Instance.dailyQuestDataList, at the same index.
	/// </summary>
	protected DailyQuestItem[] dailyQuestItemList = null;
	/// <summary>
	/// Number of entries with IHave 1; SetBadge shows the badge while it is above zero.
	/// </summary>
	protected int iAvailCount = 0;

	[Header("Manager Component")]
	[SerializeField]
	protected ConnectDBMgr connectDBMgr = null;
	[SerializeField]
	protected GameMgr gameMgr = null;
	[SerializeField]
	protected GameUIMgr gameUIMgr = null;
	/// <summary>
	/// Set until Start finishes and while a claim runs; BtnGetRewPressed ignores presses while it
	/// is true.
	/// </summary>
	protected bool bLoading = true;

	void Awake() {
		bLoading = true;
		trfTblDailyQuest = tblDailyQuest.GetComponent<Transform> ();
	}

	// Use this for initialization
	void Start ()
	{
		CreateItems();

		// Must follow CreateItems, since Localization(true) writes into dailyQuestItemList.
		Localization (true);
		SetBadge ();

		bLoading = false;
	}

	/// <summary>
	/// With bdetail false only the two tab labels change; with true every item's name and
	/// description are rewritten as well.
	/// </summary>
	public void Localization(bool bdetail) {
		lblTabDaily.text = LocalizationText.GetText("all_dailyquest");
		lblTabDailyFake.text = LocalizationText.GetText("all_dailyquest");

		if(false == bdetail)
			return;

		for(int i=0; i<DataMgr.Instance.dailyQuestDataList.Length; i++) {
			dailyQuestItemList[i].SetName(DataMgr.Instance.dailyQuestDataList[i].Name);
			dailyQuestItemList[i].SetDesc(StringMgr.Instance.GetCondText(DataMgr.Instance.dailyQuestDataList[i].CondType, DataMgr.Instance.dailyQuestDataList[i].TargetCond));
			dailyQuestItemList[i].Localization();
		}
	}

	protected void CreateItems() {
		// Sized to the data list, so item i always shows data entry i.
		dailyQuestItemList = new DailyQuestItem[DataMgr.Instance.dailyQuestDataList.Length];

		for(int i=0; i<DataMgr.Instance.dailyQuestDataList.Length; i++) {
			GameObject newObject = Instantiate(prfDailyQuestItem);
			newObject.transform.SetParent(trfTblDailyQuest);
			newObject.transform.localScale = Vector3.one;
			newObject.transform.localPosition = Vector3.zero;

			dailyQuestItemList[i] = newObject.GetComponent<DailyQuestItem>();
			dailyQuestItemList[i].index = i;
			dailyQuestItemList[i].cmpDailyQuestMgr = this;
			dailyQuestItemList[i].SetSound(asGetDia);
			dailyQuestItemList[i].Localization();

			dailyQuestItemList[i].SetIcon(DataMgr.Instance.dailyQuestDataList[i].Path);
			dailyQuestItemList[i].SetName(DataMgr.Instance.dailyQuestDataList[i].Name);
			dailyQuestItemList[i].SetDesc(StringMgr.Instance.GetCondText(DataMgr.Instance.dailyQuestDataList[i].CondType, DataMgr.Instance.dailyQuestDataList[i].TargetCond));
			dailyQuestItemList[i].SetRew(DataMgr.Instance.dailyQuestDataList[i].RewType, DataMgr.Instance.dailyQuestDataList[i].SubType, DataMgr.Instance.dailyQuestDataList[i].RewCnt);

			// Example: with target 5, a counter of 5 turns IHave 0 into 1 and saves it, while a
			// counter of 3 turns IHave 1 back to 0; IHave 2 is left as it is.
			int icurcond = GetCurCond(DataMgr.Instance.dailyQuestDataList[i].CondType);
			if(0 == DataMgr.Instance.dailyQuestDataList[i].IHave) {
				if(icurcond >= DataMgr.Instance.dailyQuestDataList[i].TargetCond) {
					DataMgr.Instance.dailyQuestDataList[i].IHave = 1;
					connectDBMgr.UpdateDailyQuestData(DataMgr.Instance.dailyQuestDataList[i], false);
				}
			}
			else if(1 == DataMgr.Instance.dailyQuestDataList[i].IHave) {
				if(icurcond < DataMgr.Instance.dailyQuestDataList[i].TargetCond) {
					DataMgr.Instance.dailyQuestDataList[i].IHave = 0;
					connectDBMgr.UpdateDailyQuestData(DataMgr.Instance.dailyQuestDataList[i], false);
				}
			}

			dailyQuestItemList[i].SetBtnAvailable(DataMgr.Instance.dailyQuestDataList[i].IHave);
			dailyQuestItemList[i].SetProgress(icurcond, DataMgr.Instance.dailyQuestDataList[i].TargetCond);

			if(1 == DataMgr.Instance.dailyQuestDataList[i].IHave)
				iAvailCount++;
		}

		// Asks the table to lay out the new children on its next update.
		tblDailyQuest.repositionNow = true;
	}

	public void ReInitItems() {
		// Skips when items are not built yet or the data list is longer than the items, which
		// would index past dailyQuestItemList.
		if(null == dailyQuestItemList || null == DataMgr.Instance.dailyQuestDataList || DataMgr.Instance.dailyQuestDataList.Length > dailyQuestItemList.Length) {
			return;
		}

		for(int i=0; i<DataMgr.Instance.dailyQuestDataList.Length; i++) {
			int icurcond = GetCurCond(DataMgr.Instance.dailyQuestDataList[i].CondType);
			dailyQuestItemList[i].SetProgress(icurcond, DataMgr.Instance.dailyQuestDataList[i].TargetCond);

			if(0 == DataMgr.Instance.dailyQuestDataList[i].IHave) {
				if(icurcond >= DataMgr.Instance.dailyQuestDataList[i].TargetCond) {
					DataMgr.Instance.dailyQuestDataList[i].IHave = 1;
					connectDBMgr.UpdateDailyQuestData(DataMgr.Instance.dailyQuestDataList[i], false);

					dailyQuestItemList[i].SetBtnAvailable(1);
					iAvailCount++;
				}
			}
			else if(1 == DataMgr.Instance.dailyQuestDataList[i].IHave) {
				if(icurcond < DataMgr.Instance.dailyQuestDataList[i].TargetCond) {
					DataMgr.Instance.dailyQuestDataList[i].IHave = 0;
					connectDBMgr.UpdateDailyQuestData(DataMgr.Instance.dailyQuestDataList[i], false);
				}
			}
			// A quest reset for the new day shows its button again.
			dailyQuestItemList[i].SetBtnAvailable(DataMgr.Instance.dailyQuestDataList[i].IHave);
		}

		SetBadge ();
	}

	/// <summary>
	/// Refreshes only the entry for icondtype; entries already claimable or claimed are left alone,
	/// so only a rise to the target is handled here.
	/// </summary>
	public void ReInitItem(int icondtype) {
		if(null == dailyQuestItemList) {
			return;
		}

		// Condition types 12 to 16 map to indices 0 to 4, so the data list order must match that
		// mapping; any other type gives -1 and returns.
		int iindex = GetCurCondIndex (icondtype);
		if(0 > iindex || iindex >= dailyQuestItemList.Length) {
			return;
		}
		else if(0 != DataMgr.Instance.dailyQuestDataList[iindex].IHave) {
			return;
		}

		int icurcond = GetCurCond(icondtype);
		dailyQuestItemList [iindex].SetProgress(icurcond, DataMgr.Instance.dailyQuestDataList[iindex].TargetCond);
		if(icurcond >= DataMgr.Instance.dailyQuestDataList[iindex].TargetCond) {
			DataMgr.Instance.dailyQuestDataList[iindex].IHave = 1;
			connectDBMgr.UpdateDailyQuestData(DataMgr.Instance.dailyQuestDataList[iindex], false);

			dailyQuestItemList[iindex].SetBtnAvailable(1);
			iAvailCount++;

			SetBadge ();
		}
	}

	/// <summary>
	/// Ignores presses during loading or a running claim and indices past the list; an offline
	/// device gets a popup before any cover is held.
	/// </summary>
	public void BtnGetRewPressed(int index) {
		if (bLoading)
			return;
		else if(index >= DataMgr.Instance.dailyQuestDataList.Length)
			return;

		// 재확인
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			gameUIMgr.OpenPopup1Button (LocalizationText.GetText ("msg_checknetwork"), -1, null, null);
			return;
		}

		// bLoading and the cover hold are set before the coroutine so a second press cannot start
		// another claim; each exit of SvGetRew releases the hold once.
		bLoading = true;
		CoverMgr.CoverHold ();

		StartCoroutine(SvGetRew(index));
	}

	// 완전완료화 버튼
	private IEnumerator SvGetRew(int index) {
		// 네트워크 확인
		gameUIMgr.CheckNetwork ();
		// Waits in 0.5 s steps until the device reports any network.
		while(false == (Application.internetReachability != NetworkReachability.NotReachable)) {
			yield return YieldInstructionCache.WaitForSeconds (0.5f);
		}

		//TokenRefresh
		DataMgr.Instance.RefreshUserToken ();
		// iRefreshUserToken stays -1 while the refresh is pending; 0 is needed below, any other
		// value ends the claim with an invalid-user popup.
		while (-1 == DataMgr.Instance.iRefreshUserToken) {
			yield return YieldInstructionCache.WaitForSeconds (0.1f);
		}

		SelroLin.JsonEBoxGoodsData data = null;

		// Attempts i = 0 to 3; a failed attempt continues to the next one, and on the last it
		// shows a restart popup, releases the cover and clears bLoading.
		for(int i=0; i<=I_RETRY; i++) {
			string accesstoken = DataMgr.Instance.GetAccessToken ();
			if(0 != DataMgr.Instance.iRefreshUserToken || string.IsNullOrEmpty(accesstoken)) {
				Debug.Log (DataMgr.Instance.iRefreshUserToken);
				gameUIMgr.OpenPopup1Button (LocalizationText.GetText ("msg_invaliduser"), -1, null, null);
				CoverMgr.CoverRelease ();
				bLoading = false;
				yield break;
			}

			UnityEngine.Networking.UnityWebRequest req = new UnityEngine.Networking.UnityWebRequest ("https://game.example/api/v1/data2/achievedaily/daily", "POST");
			// The body is the quest's ID serialized as jIdLvBody JSON.
			req.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw (System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson (new SelroLin.jIdLvBody(DataMgr.Instance.dailyQuestDataList[index].ID))));
			req.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer ();

			req.SetRequestHeader ("Device-ID", SystemInfo.deviceUniqueIdentifier);
			req.SetRequestHeader ("Access-Token", accesstoken);
			req.SetRequestHeader ("Content-Type", "application/json");

			yield return req.Send ();

			// An attempt fails when the request is not done, reports an error or returns an empty
			// body.
			if (false == req.isDone || true == req.isError || true == string.IsNullOrEmpty(req.downloadHandler.text)) {
				Debug.Log ("Error: RecvDataFromServer");

				req.Dispose ();
				if(i >= I_RETRY) {
					gameUIMgr.OpenPopup1Button (LocalizationText.GetText ("msg_networkrestart"), -1, null, null);
					CoverMgr.CoverRelease ();
					bLoading = false;
					yield break;
				}

				continue;
			}

			string strresult = req.downloadHandler.text.Trim ();
			Debug.Log ("================RESULT_START================");
			Debug.Log (strresult);
			Debug.Log ("================RESULT_END================");

			req.Dispose ();

			SelroLin.ReqError reqerror = null;
			// Parse errors are swallowed; a reply that is not an error object just gives no error
			// code and goes on to the goods parse.
			try {
				reqerror = JsonUtility.FromJson<SelroLin.ReqError>(strresult);
			} catch {
			}

			// Code 4 signs out and finishes the game from the popup's OK button without clearing
			// bLoading; 9 and 10 stop without retrying; any other code is retried.
			if (null != reqerror && null != reqerror.errors && 0 != reqerror.errors.code) {
				switch (reqerror.errors.code) {
				case 4:	// 로그아웃 후 재시작
					SignOut();
					gameUIMgr.OpenPopup1Button (LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText ("all_ok"), gameUIMgr.GameFinish);
					CoverMgr.CoverRelease ();
					yield break;
				case 9:	// 접속자 자료가 없음 -> 오히려 로딩을 중단시킴
					gameUIMgr.OpenPopup1Button (LocalizationText.GetText ("error_invaliddata"), -1, null, null);
					CoverMgr.CoverRelease ();
					bLoading = false;
					yield break;
				case 10:	// 접속자 클라이언트 JSON 객체 없음 -> 오히려 로딩을 중단시킴
					gameUIMgr.OpenPopup1Button (LocalizationText.GetText ("error_detaildata"), -1, null, null);
					CoverMgr.CoverRelease ();
					bLoading = false;
					yield break;
				default:
					if(i >= I_RETRY) {
						gameUIMgr.OpenPopup1Button (LocalizationText.GetText ("msg_loaddatarestart"), -1, null, null);
						CoverMgr.CoverRelease ();
						bLoading = false;
						yield break;
					}
					continue;
				}
			}

			try
			{
				data = JsonUtility.FromJson<SelroLin.JsonEBoxGoodsData>(strresult);
			}
			catch(System.Exception e)
			{
				Debug.Log ("ERROR JSON PARSE: " + e.StackTrace);

				if(i >= I_RETRY) {
					gameUIMgr.OpenPopup1Button (LocalizationText.GetText ("msg_loaddatarestart"), -1, null, null);
					CoverMgr.CoverRelease ();
					bLoading = false;
					yield break;
				}

				continue;
			}

			// Missing goods or GameDia, or an empty _GameDia array, counts as a failed attempt.
			if(null == data || null == data.goods || null == data.goods.GameDia || 0 >= data.goods._GameDia.Length) {
				if(i >= I_RETRY) {
					gameUIMgr.OpenPopup1Button (LocalizationText.GetText ("msg_loaddatarestart"), -1, null, null);
					CoverMgr.CoverRelease ();
					bLoading = false;
					yield break;
				}

				continue;
			}

			// The loop reaches the code below only through this break, with data parsed and
			// checked.
			break;
		}

		// Applies the server's goods, and its equip data when sent; reward type 9 also adds RewCnt
		// to the equip box count.
		gameMgr.SetGoods (data.goods);
		if(null != data.equipData)
			gameMgr.SetEquipBox (data.equipData);

		if(9 == DataMgr.Instance.dailyQuestDataList[index].RewType)
			gameMgr.AddEquipBoxAccum (DataMgr.Instance.dailyQuestDataList[index].RewCnt);

		// IHave 2 marks the quest claimed, so later ReInitItems and ReInitItem calls never change
		// it again; the state is then saved and the reward effect shown.
		iAvailCount--;
		DataMgr.Instance.dailyQuestDataList[index].IHave = 2;
		dailyQuestItemList [index].SetBtnAvailable(DataMgr.Instance.dailyQuestDataList[index].IHave);
		connectDBMgr.UpdateDailyQuestData(DataMgr.Instance.dailyQuestDataList[index], false);

		dailyQuestItemList [index].ShowRewEfc ();

		SetBadge ();
		CoverMgr.CoverRelease ();
		bLoading = false;
	}

	/// <summary>
	/// Reads today's counter for a condition type; any type outside 12 to 16 gives 0, so such a
	/// quest is claimable only with a target of 0 or less.
	/// </summary>
	protected int GetCurCond(int icondtype) {
		switch (icondtype) {
		// Daily
		case 12:
			return DataMgr.dailyData.ReinCnt;
		case 13:
			return DataMgr.dailyData.DgCnt;
		case 14:
			return DataMgr.dailyData.AdsCnt;
		case 15:
			return DataMgr.dailyData.CharGacha;
		case 16:
			return DataMgr.dailyData.EquipUp;
		default:
			return 0;
		}
	}

	protected int GetCurCondIndex(int icondtype) {
		switch (icondtype) {
		// Daily
		case 12:
			return 0;
		case 13:
			return 1;
		case 14:
			return 2;
		case 15:
			return 3;
		case 16:
			return 4;
		default:
			return -1;
		}
	}

	private void SetBadge() {
		// goBadgeIndex follows goBadge's own active state.
		goBadge.SetActive (0 < iAvailCount);
		goBadgeIndex.SetActive (goBadge.activeSelf);
	}

	/// <summary>
	/// Signs out of Firebase Auth when the default instance exists, then resets saved prefs through
	/// Global.ResetPrefs.
	/// </summary>
	private void SignOut() {
		Firebase.Auth.FirebaseAuth auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
		if (null != auth)
			auth.SignOut ();
		Global.ResetPrefs ();
	}
}
