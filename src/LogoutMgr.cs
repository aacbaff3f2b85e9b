/*
 * Runs a logout sequence at scene start: signs out of Firebase, resets saved preferences, drops
 * and recreates the local database tables, then after a one-second wait shows a popup whose OK
 * button quits the application. Opening a popup restarts a short back-key cooldown, so Escape
 * cannot press it at once.
 */
using UnityEngine;
using System.Collections;

public class LogoutMgr : MonoBehaviour {

	// Unity Func -------------------------------------------------

	IEnumerator Start() {
		Time.timeScale = 1f;

		// Text
		lblLogout.text = LocalizationText.GetText("msg_logoutnow");

		// LoadingCover reset
		CoverMgr.CoverReset ();

		// Firebase
		yield return null;
		Firebase.Auth.FirebaseAuth auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
		if (auth != null)
			auth.SignOut ();

		// SQLite
		yield return null;
		Global.ResetPrefs ();
		yield return null;
		connectDBMgr.DropAllTable ();
		connectDBMgr.CreateAllTable ();

		yield return YieldInstructionCache.WaitForSeconds (1f);
		OpenPopup1Button (LocalizationText.GetText ("msg_logoutfinish"), -1, LocalizationText.GetText ("all_ok"), FinishGame);
	}

	// UI Back Key
	protected float fBackTick = 0.15f;
	void Update() {
		if (fBackTick > 0) fBackTick -= Time.unscaledDeltaTime;
		if (fBackTick > 0) return;

		// Escape presses Yes on the open popup with the highest index, found by scanning from the
		// end, and -1 means none is open.
		if (Input.GetKeyDown(KeyCode.Escape) && GetOpenPopup1Button () >= 0) {
			arPopup1Button [GetOpenPopup1Button ()].BtnYesPressed ();
		}
	}


	// Popup System ------------------------------------------------
	public void OpenPopup1Button(string strmsg, int icon=-1, string stryes="OK", System.Action actionyes = null) {
		// Takes the first closed popup slot; if every slot is open, the message is silently
		// dropped.
		for (int i = 0; i < arPopup1Button.Length; i++) {
			if (!arPopup1Button [i].IsOpen ()) {
				arPopup1Button [i].Open (strmsg, icon, stryes, actionyes);
				fBackTick = 0.15f;
				break;
			}
		}
	}
	int GetOpenPopup1Button() {
		int res = -1;
		for (int i = arPopup1Button.Length-1; i >= 0; i--) {
			if(arPopup1Button[i].IsOpen())
			{
				res = i;
				break;
			}
		}
		return res;
	}

	void FinishGame() {
		Application.Quit();
	}

	// Unity Inspector ----------------------------------
	[Header("Manager Component")]
	[SerializeField]	protected ConnectDBMgr		connectDBMgr;	
	[Space(5f)]
	[Header("UI")]
	[SerializeField]	private UILabel		lblLogout;
	[SerializeField]	private IVPp1Button[]		arPopup1Button;

}
