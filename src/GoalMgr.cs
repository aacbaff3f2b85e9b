/*
 * Tracks the player's progress through an ordered list of goals held in DataMgr, shows the current
 * goal's stage count, reward icon and completion badge, and claims its reward from a server. Start
 * scans the list once to find the first unclaimed goal and marks it reached if its condition is
 * met, and CheckCurGoal repeats that check later. Pressing the reward button starts a coroutine
 * that posts the goal ID with the user's access token, retries on failure, applies the returned
 * goods, marks the goal claimed and moves to the next one. The bLoading flag ignores presses while
 * the screen is starting up or a claim is running.
 */
using UnityEngine;
using System;
using System.Collections;

using UnityEngine.Networking;

using Firebase.Auth;

using ScottGarland;
using LitJson;

public class GoalMgr : MonoBehaviour {
	/// <summary>
	/// The loop runs from 0 to I_RETRY inclusive, so a claim makes up to four requests before it
	/// gives up.
	/// </summary>
	protected const int I_RETRY = 3;
	
	#region Game Component
	[Header("Goal")]
	[SerializeField] protected GameObject goGroupGoal = null;
	[SerializeField] protected GameObject goGoalBadgeIndex = null;
	[SerializeField] protected UIButtonIV btnCompIndex = null;
	[SerializeField] protected UILabel lblGoalCondIndex = null;
	[SerializeField] protected UILabel lblGoalRewIndex = null;
	[SerializeField] protected UISprite sprGoalRewIndex = null;
	[SerializeField] protected UITable tblGoalRewIndex = null;
	[SerializeField] protected TweenAlpha twaGoalReachIndex = null;
	[SerializeField] protected UILabel lblGoalReachIndex = null;
	[SerializeField] protected TweenAlpha twaGoalGetIndex = null;
	[SerializeField] protected UILabel lblGoalGetIndex = null;
	
	/// <summary>
	/// Index of the goal on screen. It equals the list length once every goal is claimed, and
	/// SetGoal then hides the goal group.
	/// </summary>
	protected int iCurGoal = 0;
	#endregion
	
	#region Manager Component
	[Header("Manager Component")]
	[SerializeField] protected ConnectDBMgr connectDBMgr = null;
	[SerializeField] protected GameMgr gameMgr = null;
	[SerializeField] protected GameUIMgr gameUIMgr = null;
	#endregion
	
	/// <summary>
	/// Set in Awake and cleared only after Start's first check, so a press before the display is
	/// ready does nothing. It is also held true while a claim coroutine runs.
	/// </summary>
	protected bool bLoading = true;


	void Awake() {
		bLoading = true;
	}

	// Use this for initialization
	void Start () {
		CheckGoal();
		Localization();
		bLoading = false;
	}
	
	public void Localization() {
		lblGoalReachIndex.text = LocalizationText.GetText("goal_reach");
	}
	
	#region Goal
	/// <summary>
	/// Steps past claimed goals (IHave 2) from the front, moving iCurGoal past each, then checks
	/// the first unclaimed goal and stops. For example, IHave values 2,2,0 give iCurGoal 2 and a
	/// check of index 2. iCurGoal == i holds on every pass until the break, so only the IHave test
	/// decides.
	/// </summary>
	void CheckGoal() {
		iCurGoal = 0;
		
		Debug.Log("CheckGoal");
		int ilen = DataMgr.Instance.goalDataList.Length;
		for(int i = 0; i < ilen; i++) {
			if(iCurGoal == i && DataMgr.Instance.goalDataList[i].IHave == 2) {
				iCurGoal = i + 1;
				continue;
			}
			CheckGoalAt(i);
			break;
		}
		
		SetGoal();
	}
	
	/// <summary>
	/// IHave works as a state: 0 is not reached, 1 is reached but unclaimed, and 2 is claimed. When
	/// the condition value reaches CondCnt, the goal moves to 1 and the "reached" tween plays only
	/// on that change, so repeated checks don't replay it. Below the count, IHave is set back to 0.
	/// An index past the end changes nothing.
	/// </summary>
	void CheckGoalAt(int index) {
		if(index >= DataMgr.Instance.goalDataList.Length) return;
		
		if(DataMgr.Instance.goalDataList[index].CondCnt <= GetCurCond(DataMgr.Instance.goalDataList[index].CondType)) {
			if(DataMgr.Instance.goalDataList[index].IHave == 1) return;
			
			DataMgr.Instance.goalDataList[index].IHave = 1;
			
			twaGoalReachIndex.gameObject.SetActive(true);
			twaGoalReachIndex.ResetToBeginning();
			twaGoalReachIndex.PlayForward();
		} else {
			DataMgr.Instance.goalDataList[index].IHave = 0;
		}
	}
	
	/// <summary>
	/// Public entry point that rechecks the current goal after progress changes, then refreshes the
	/// display.
	/// </summary>
	public void CheckCurGoal() {
		CheckGoalAt(iCurGoal);
		
		SetGoal();
	}
	
	/// <summary>
	/// Past the end of the list, the group is hidden. Otherwise it fills the text and picks the
	/// icon name and pixel size by reward type. A reward type missing from the switch keeps the
	/// previous sprite.
	/// </summary>
	void SetGoal() {
		if(iCurGoal >= DataMgr.Instance.goalDataList.Length) {
			goGroupGoal.SetActive(false);
		} else {
			goGroupGoal.SetActive(true);
			lblGoalCondIndex.text = string.Format("STAGE {0:0}", DataMgr.Instance.goalDataList[iCurGoal].CondCnt);
			lblGoalRewIndex.text = string.Format("x{0}", DataMgr.Instance.goalDataList[iCurGoal].RewCnt);
			switch(DataMgr.Instance.goalDataList[iCurGoal].RewType) {
				case GoalData.RTYPE.EquipBox:
				sprGoalRewIndex.spriteName = Global.arStrEBox[DataMgr.Instance.goalDataList[iCurGoal].SubType];
				sprGoalRewIndex.width = 32;
				sprGoalRewIndex.height = 28;
				break;
				case GoalData.RTYPE.Gem:
				sprGoalRewIndex.spriteName = "icon_dia";
				sprGoalRewIndex.width = 32;
				sprGoalRewIndex.height = 30;
				break;
				case GoalData.RTYPE.CommandGrade:
				sprGoalRewIndex.spriteName = "icon_cgrade";
				sprGoalRewIndex.width = 28;
				sprGoalRewIndex.height = 30;
				break;
				case GoalData.RTYPE.Hero:
				sprGoalRewIndex.spriteName = "icon_charn";
				sprGoalRewIndex.width = 36;
				sprGoalRewIndex.height = 28;
				break;
				case GoalData.RTYPE.HeroSkin:
				sprGoalRewIndex.spriteName = "icon_chars";
				sprGoalRewIndex.width = 36;
				sprGoalRewIndex.height = 28;
				break;
			}
			// Asks the table to lay itself out again, because the icon size may have changed.
			tblGoalRewIndex.repositionNow = true;
			// Only IHave 1 enables the claim button and shows the badge.
			bool bComplete = (DataMgr.Instance.goalDataList[iCurGoal].IHave == 1)?true:false;
			btnCompIndex.IsEnabled = bComplete;
			goGoalBadgeIndex.SetActive(bComplete);
		}
	}
	
	/// <summary>
	/// The coroutine gets the index by value, so later changes to iCurGoal don't change which goal
	/// it claims.
	/// </summary>
	public void BtnGetRewPressed() {
		if(bLoading) return;
		if(iCurGoal >= DataMgr.Instance.goalDataList.Length) {
			SetGoal();
			return;
		}
		
		if(Application.internetReachability == NetworkReachability.NotReachable) {
			gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
			return;
		}
		
		bool bComplete = (DataMgr.Instance.goalDataList[iCurGoal].IHave == 1)?true:false;
		if(bComplete) {
			bLoading = true;
			
			CoverMgr.CoverHold();
			StartCoroutine(SvGetRew(iCurGoal));
		}
	}

	/// <summary>
	/// First waits for connectivity, then for the token refresh, which keeps iRefreshUserToken at
	/// -1 while pending. Any nonzero result after that ends the claim with the invalid-user popup.
	/// </summary>
	IEnumerator SvGetRew(int index) {
		Debug.Log("SvGetRew");
		gameUIMgr.CheckNetwork();
		while(Application.internetReachability == NetworkReachability.NotReachable) {
			yield return YieldInstructionCache.WaitForSeconds(0.5f);
		}

		DataMgr.Instance.RefreshUserToken();
		while(DataMgr.Instance.iRefreshUserToken == -1) {
			yield return YieldInstructionCache.WaitForSeconds(0.1f);
		}
		SelroLin.JsonEBoxGoodsData JsonRecvData = null;
		// Each attempt builds a new request, because the previous one is disposed. Transport
		// errors, parse failures, missing goods or gem data, and unlisted server error codes retry
		// until attempt I_RETRY, then show a restart message. Codes 4, 9 and 10 end the claim at
		// once.
		for(int i = 0; i <= I_RETRY; i++) {
			string strAT = DataMgr.Instance.GetAccessToken();
			if(DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(strAT)) {
				Debug.Log(DataMgr.Instance.iRefreshUserToken);
				
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
				CoverMgr.CoverRelease();
				
				bLoading = false;
				yield break;
			}
			var request = new UnityWebRequest("https://game.example/api/v1/data2/achievedaily/goal", "POST");

			SelroLin.jIdLvBody jggBody = new SelroLin.jIdLvBody(DataMgr.Instance.goalDataList[index].ID);
			string jsonToSend = JsonUtility.ToJson(jggBody);
			request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(jsonToSend));
			request.downloadHandler = new DownloadHandlerBuffer();

			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", strAT);
			request.SetRequestHeader("Content-Type", "application/json");

			yield return request.Send();
			
			if(!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text)) {
				Debug.Log("Error: RecvDataFromServer");
				request.Dispose();
				if(i >= I_RETRY) {
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
					CoverMgr.CoverRelease();
					
					bLoading = false;
					yield break;
				}
				continue;
			}
			
			string strresult = request.downloadHandler.text.Trim();
			request.Dispose();
			
			SelroLin.ReqError error = null;
			// A parse failure is ignored here. A body with no errors object, or with code 0, falls
			// through to be parsed as the reward payload.
			try {
				error = JsonUtility.FromJson<SelroLin.ReqError>(strresult);
			} catch {}
			if(error != null) {
				if(error.errors != null) {
					if(error.errors.code != 0) {
						switch(error.errors.code) {
							case 4:
							// Code 4 signs out of Firebase, clears prefs and shows a popup whose
							// OK calls GameFinish.
							SignOut();
							gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
							CoverMgr.CoverRelease();
							yield break;
							case 9:
							gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"));
							CoverMgr.CoverRelease();
							
							bLoading = false;
							yield break;
							case 10:
							gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_detaildata"));
							CoverMgr.CoverRelease();
							
							bLoading = false;
							yield break;
							default:
							if(i >= I_RETRY) {
								Debug.Log(strresult);
								gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
								CoverMgr.CoverRelease();
								
								bLoading = false;
								yield break;
							}
							continue;
						}
					}
				}
			}
			try {
				JsonRecvData = JsonUtility.FromJson<SelroLin.JsonEBoxGoodsData>(strresult);
			} catch(Exception e) {
				Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
				if(i >= I_RETRY) {
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
					CoverMgr.CoverRelease();
					
					bLoading = false;
					yield break;
				}
				continue;
			}
			
			if(JsonRecvData == null) {
				Debug.Log(strresult);
				if(i >= I_RETRY) {
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
					CoverMgr.CoverRelease();
					
					bLoading = false;
					yield break;
				}
				continue;
			}
			
			if(JsonRecvData.goods == null) {
				Debug.Log(strresult);
				if(i >= I_RETRY) {
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
					CoverMgr.CoverRelease();
					
					bLoading = false;
					yield break;
				}
				continue;
			}
			
			if(JsonRecvData.goods.GameDia == null || JsonRecvData.goods._GameDia.Length <= 0) {
				Debug.Log(strresult);
				if(i >= I_RETRY) {
					gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
					CoverMgr.CoverRelease();
					
					bLoading = false;
					yield break;
				}
				continue;
			}
			
			// Leaving the loop here is the only path to the reward code, so JsonRecvData and its
			// goods are non-null below.
			break;
		}
		
		Debug.Log("GetRew");
		// Goods and equipment come from the server response, while the equip box count added below
		// uses the local RewCnt.
		gameMgr.SetGoods(JsonRecvData.goods);
		if(JsonRecvData.equipData != null) gameMgr.SetEquipBox(JsonRecvData.equipData);
		
		if(DataMgr.Instance.goalDataList[index].RewType == GoalData.RTYPE.EquipBox) gameMgr.AddEquipBoxAccum(DataMgr.Instance.goalDataList[index].RewCnt);
		
		// The goal is marked claimed locally before it is saved through connectDBMgr.
		DataMgr.Instance.goalDataList[index].IHave = 2;
		connectDBMgr.UpdateGoalData(DataMgr.Instance.goalDataList[index], false);
		//Animation
		lblGoalGetIndex.text = Singleton<StringMgr>.Instance.GetItemColorText(DataMgr.Instance.goalDataList[index].RewType, DataMgr.Instance.goalDataList[index].SubType, (int)DataMgr.Instance.goalDataList[index].RewCnt);
		
		twaGoalGetIndex.gameObject.SetActive(true);
		twaGoalGetIndex.ResetToBeginning();
		twaGoalGetIndex.PlayForward();
		
		// Moves to the next goal and checks it at once, so a goal already met shows as ready
		// without another CheckCurGoal call.
		index++;
		iCurGoal = index;
		CheckGoalAt(index);
		
		SetGoal();
		
		CoverMgr.CoverRelease();
		bLoading = false;
	}
	#endregion
	
	/// <summary>
	/// Maps a condition type to the player's current value. Type 17 reads StageBest, and any other
	/// type gives 0, which only meets a CondCnt of 0 or less.
	/// </summary>
	protected long GetCurCond(int icondtype) {
		switch(icondtype) {
			case 17:
			return DataMgr.playData.StageBest;
		}
		return 0;
	}

	/// <summary>
	/// Signs out of Firebase when an instance exists, then resets stored prefs through Global.
	/// </summary>
	void SignOut() {
		FirebaseAuth auth = FirebaseAuth.DefaultInstance;
		if(auth != null) auth.SignOut();
		Global.ResetPrefs();
	}
}
