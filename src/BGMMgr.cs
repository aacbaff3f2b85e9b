/*
 * Keeps one background-music controller alive and plays looping tracks through the Introloop
 * player. Once a track is no longer heard, it releases that track's asset bundle. The current
 * track is recorded as a type code in iBGMType, and battleBGM names the track used for battle.
 * While a scenario runs, calls marked as in-game only record what the game wants in iGameBGMType
 * and gameBattleBGM, and EndScenarioBGM later replays that record. Every switch calls UnloadBGM
 * before it updates iBGMType, so the unload targets the track being replaced.
 */
using UnityEngine;
using System.Collections;

public class BGMMgr : MonoBehaviour {
	// ゲームインスタンス
	static private BGMMgr _instance;
	/// <summary>
	/// Finds an existing component in the scene on first use, or else creates a GameObject carrying
	/// one, so callers never get null.
	/// </summary>
	static public BGMMgr Instance {
		get {
			if(_instance == null) {
				_instance = FindObjectOfType(typeof(BGMMgr)) as BGMMgr;
				if(_instance == null) {
					GameObject container = new GameObject("BGMMgr");
					_instance = container.AddComponent<BGMMgr>();
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// When a second instance wakes, the older one's whole GameObject is destroyed and the newcomer
	/// becomes the instance. CheckBGM is scheduled once, three seconds later, and is not repeated.
	/// </summary>
	void Awake() {
		// インスタンスが生成済みなら破棄
		if(_instance != null && !_instance.Equals(this)){
			// すでに存在しているなら破棄する
			Destroy(_instance.gameObject);
			_instance = null;
		}
		_instance = this;
		// BGM初期化
		InitBGM();
		Invoke("CheckBGM", 3.0f);
	}

	// mixergroup
	[SerializeField] private UnityEngine.Audio.AudioMixerGroup audioGroupBGM;

	// GameUI
	private GameUIMgr gameUIMgr;
	public void SetGameUIMgr(GameUIMgr mgr) { gameUIMgr = mgr; }

	// bgm type
	private const int TYPE_NONE = -1;
	private const int TYPE_BATTLE = 0;
	private const int TYPE_INDEX = 1;
	private const int TYPE_KANO = 2;
	private const int TYPE_SAYO = 3;
	private const int TYPE_ETC = 4;
	/// <summary>
	/// iBGMType is what is actually playing; iGameBGMType is what the game asked for while a
	/// scenario holds the music.
	/// </summary>
	private int iBGMType = TYPE_NONE;
	private int iGameBGMType = TYPE_NONE;

	// scenario
	private bool bBgmScenario = false;
	/// <summary>
	/// battleBGM is the track name PlayBattleBGM will use; gameBattleBGM holds the game's choice
	/// while a scenario runs.
	/// </summary>
	private string battleBGM = null;
	private string gameBattleBGM = null;

	// 初期化
	private void InitBGM() {
		// mixer
		E7.Introloop.IntroloopPlayer.Instance.SetMixerGroup(audioGroupBGM);
	}

	/// <summary>
	/// Does nothing until SetGameUIMgr has been called. If playback has stopped, it restarts the
	/// music that fits the screen: battle music when index music was recorded but the UI has left
	/// the index, and index music in the reverse case.
	/// </summary>
	private void CheckBGM() {
		if(gameUIMgr == null) {
			return;
		}
		if(!E7.Introloop.IntroloopPlayer.Instance.IsPlaying) {
			// ゲーム中にBGMが止まっていたら
			if(iBGMType == TYPE_INDEX && gameUIMgr.IsNotIndex()) {
				// バトル
				PlayBattleBGM();
			}else if(iBGMType == TYPE_BATTLE && gameUIMgr.IsIndex()) {
				// INDEX
				PlayIndexBGM();
			}
		}
	}

	// いろんなBGM
	public void PlayBGM(E7.Introloop.IntroloopAudio ilaudio, float fadetime=0.0f, bool bingame=true) {
		// 再生
		if(fadetime > 0.0f) {
			// Unlike the named tracks, this plays even in scenario mode and records only TYPE_ETC,
			// so UnloadBGM later has no asset name to free for it.
			E7.Introloop.IntroloopPlayer.Instance.PlayFade(ilaudio, 0.0f);
		}else {
			E7.Introloop.IntroloopPlayer.Instance.Play(ilaudio);
		}
		// いらないassetbundleをアンロード
		UnloadBGM(fadetime);
		// record
		iBGMType = TYPE_ETC;
	}

	// すでに再生されているものは再生しない
	public void PlayIndexBGM(float fadetime=0.0f, bool bingame=true) {
		// The early return keeps the track from restarting when the same music is requested again.
		if(iBGMType == TYPE_INDEX) {
			return;
		}
		// シナリオ稼働中なら記録のみ
		if(bBgmScenario && bingame) {
			// Example: during a scenario, PlayIndexBGM() from game code only stores TYPE_INDEX
			// here; EndScenarioBGM later calls PlayIndexBGM(fadetime, false) to bring it back.
			iGameBGMType = TYPE_INDEX;
			return;
		}
		// 再生
		if(fadetime > 0.0f) {
			E7.Introloop.IntroloopPlayer.Instance.PlayFade(DataMgr.Instance.GetLoopBGM("index"), 0.0f);
		}else {
			E7.Introloop.IntroloopPlayer.Instance.Play(DataMgr.Instance.GetLoopBGM("index"));
		}
		// いらないassetbundleをアンロード
		UnloadBGM(fadetime);
		// record
		iBGMType = TYPE_INDEX;
	}

	// すでに再生されているものは再生しない
	public void PlayKanoBGM(float fadetime=0.0f, bool bingame=true) {
		if(iBGMType == TYPE_KANO) {
			return;
		}
		// シナリオ稼働中なら記録のみ
		if(bBgmScenario && bingame) {
			iGameBGMType = TYPE_KANO;
			return;
		}
		// fadetime is forced to zero, so this track always starts at once and the previous asset
		// is freed immediately.
		fadetime = 0.0f;
		// 再生
		if(fadetime > 0.0f) {
			E7.Introloop.IntroloopPlayer.Instance.PlayFade(DataMgr.Instance.GetLoopBGM("kano"), 0.0f);
		}else {
			E7.Introloop.IntroloopPlayer.Instance.Play(DataMgr.Instance.GetLoopBGM("kano"));
		}
		// いらないassetbundleをアンロード
		UnloadBGM(fadetime);
		// record
		iBGMType = TYPE_KANO;
	}

	// すでに再生されているものは再生しない
	public void PlaySayoBGM(float fadetime=0.0f, bool bingame=true) {
		if(iBGMType == TYPE_SAYO) {
			return;
		}
		// シナリオ稼働中なら記録のみ
		if(bBgmScenario && bingame) {
			iGameBGMType = TYPE_SAYO;
			return;
		}
		// As in PlayKanoBGM, the track always starts without a fade.
		fadetime = 0.0f;
		// 再生
		if(fadetime > 0.0f) {
			E7.Introloop.IntroloopPlayer.Instance.PlayFade(DataMgr.Instance.GetLoopBGM("sayo"), 0.0f);
		}else {
			E7.Introloop.IntroloopPlayer.Instance.Play(DataMgr.Instance.GetLoopBGM("sayo"));
		}
		// いらないassetbundleをアンロード
		UnloadBGM(fadetime);
		// record
		iBGMType = TYPE_SAYO;
	}

	// setting battle bgm
	// 戦闘になったら流れるBGMを設定する
	public void SetBattleBGM(string strname, float fadetime=0.0f, bool bingame=true) {
		// 再生終了
		if(string.IsNullOrEmpty(strname)) {
			// シナリオ稼働中は記録のみ
			if(bBgmScenario && bingame) {
				// An empty name during a scenario clears only the game's recorded battle track.
				gameBattleBGM = null;
				return;
			}
			// まだ再生中なら
			if(iBGMType != TYPE_BATTLE) {
				// When the recorded state is not battle, an empty name stops whatever plays and
				// marks nothing as playing.
				if(fadetime > 0.0f) {
					E7.Introloop.IntroloopPlayer.Instance.StopFade(fadetime);
				}else {
					E7.Introloop.IntroloopPlayer.Instance.Stop();
				}
				// いらないassetbundleをアンロード
				UnloadBGM(fadetime);
				// record
				iBGMType = TYPE_NONE;
			}else {
				// すでに再生されていて、次は無いなら停止
				if(!string.IsNullOrEmpty(battleBGM)) {
					// In battle state, playback stops only if a battle track was set, and iBGMType
					// stays TYPE_BATTLE.
					if(fadetime > 0.0f) {
						E7.Introloop.IntroloopPlayer.Instance.StopFade(fadetime);
					}else {
						E7.Introloop.IntroloopPlayer.Instance.Stop();
					}
					// いらないassetbundleをアンロード
					UnloadBGM(fadetime);
				}
			}
			battleBGM = null;
			return;
		}
		// 設定済みなら特になし
		if(strname.Equals(battleBGM)) {
			return;
		}
		// シナリオ稼働中は記録のみ
		if(bBgmScenario && bingame) {
			gameBattleBGM = strname;
			return;
		}
		// すでに再生されているなら、次再生するBGM予約
		if(iBGMType == TYPE_BATTLE) {
			// Battle music is already active, so the new track starts right away. UnloadBGM then
			// frees the old battleBGM, because the new name is assigned only afterwards.
			E7.Introloop.IntroloopAudio strnext = DataMgr.Instance.GetLoopBGM(strname);
			if(fadetime > 0.0f) {
				E7.Introloop.IntroloopPlayer.Instance.PlayFade(strnext, fadetime);
			}else {
				E7.Introloop.IntroloopPlayer.Instance.Play(strnext);
			}
			// いらないassetbundleをアンロード
			UnloadBGM(fadetime);
		}
		// 設定
		battleBGM = strname;
	}
	// すでに再生されているものは再生しない
	public void PlayBattleBGM(float fadetime=0.0f, bool bingame=true) {
		if(iBGMType == TYPE_BATTLE) {
			return;
		}
		// シナリオ稼働中なら記録のみ
		if(bBgmScenario && bingame) {
			iGameBGMType = TYPE_BATTLE;
			return;
		}
		// なし
		if(string.IsNullOrEmpty(battleBGM)) {
			// With no battle track set, the music stops but the state still becomes TYPE_BATTLE,
			// so a later SetBattleBGM with a name starts that track immediately.
			if(fadetime > 0.0f) {
				E7.Introloop.IntroloopPlayer.Instance.StopFade(fadetime);
			}else {
				E7.Introloop.IntroloopPlayer.Instance.Stop();
			}
			// いらないassetbundleをアンロード
			UnloadBGM(fadetime);
			// record
			iBGMType = TYPE_BATTLE;
			return;
		}
		// 再生
		E7.Introloop.IntroloopAudio data = DataMgr.Instance.GetLoopBGM(battleBGM);
		if(fadetime > 0.0f) {
			E7.Introloop.IntroloopPlayer.Instance.PlayFade(data, fadetime);
		}else {
			E7.Introloop.IntroloopPlayer.Instance.Play(data);
		}
		// いらないassetbundleをアンロード
		UnloadBGM(fadetime);
		// record
		iBGMType = TYPE_BATTLE;
	}

	/// <summary>
	/// fadetime has no default; a value of zero or less stops the music at once.
	/// </summary>
	public void StopBGM(float fadetime, bool bingame=true) {
		// シナリオ稼働中なら記録のみ
		if(bBgmScenario && bingame) {
			iGameBGMType = TYPE_NONE;
			return;
		}
		if(fadetime > 0.0f) {
			E7.Introloop.IntroloopPlayer.Instance.StopFade(fadetime);
		}else {
			E7.Introloop.IntroloopPlayer.Instance.Stop();
		}
		// いらないassetbundleをアンロード
		UnloadBGM(fadetime);
		// record
		iBGMType = TYPE_NONE;
	}

	// scenario系
	public void PlayScenarioBGM(string strname, float fadetime) {
		// Only the first call of a scenario snapshots the game's state; later scenario calls keep
		// that snapshot.
		if(!bBgmScenario) {
			// 記録
			iGameBGMType = iBGMType;
			gameBattleBGM = battleBGM;
			// シナリオ・フラグ
			bBgmScenario = true;
		}
		// いろんなbgm
		switch(strname) {
		case null:
		case "":
			// 停止
			StopBGM(fadetime, false);
			break;
		case "index":
			PlayIndexBGM(fadetime, false);
			break;
		case "kano":
			PlayKanoBGM(fadetime, false);
			break;
		case "sayo":
			PlaySayoBGM(fadetime, false);
			break;
		// Any other name is treated as a battle track: it becomes battleBGM and is played. If
		// battle state is already active, SetBattleBGM does the switch and PlayBattleBGM returns
		// early.
		default:
			// 戦闘
			SetBattleBGM(strname, fadetime, false);
			// 以上の場合は、すべて戦闘
			PlayBattleBGM(fadetime, false);
			break;
		}
	}
	/// <summary>
	/// Stops the music without leaving scenario mode, so game requests keep being recorded.
	/// </summary>
	public void StopScenarioBGM(float fadetime) {
		// 停止
		StopBGM(fadetime, false);
	}
	public void EndScenarioBGM(float fadetime) {
		// Does nothing when no scenario is active.
		if(!bBgmScenario) {
			return;
		}
		// 戻る
		switch(iGameBGMType) {
		case TYPE_INDEX:
			PlayIndexBGM(fadetime, false);
			break;
		case TYPE_KANO:
			PlayKanoBGM(fadetime, false);
			break;
		case TYPE_SAYO:
			PlaySayoBGM(fadetime, false);
			break;
		case TYPE_BATTLE:
			// If battle state is already active, this call switches tracks itself, and the
			// PlayBattleBGM below returns early.
			SetBattleBGM(gameBattleBGM, fadetime, false);
			battleBGM = gameBattleBGM;
			PlayBattleBGM(fadetime, false);
			break;
		default:
			// 停止
			StopBGM(fadetime, false);
			break;
		}
		// Scenario state is cleared only after the restore; the restore calls pass bingame false,
		// so they play regardless of the flag.
		bBgmScenario = false;
		gameBattleBGM = null;
		iGameBGMType = TYPE_NONE;
	}

	/// <summary>
	/// Stops at once and forgets the battle track, but leaves any scenario snapshot untouched.
	/// </summary>
	public void ResetBGM() {
		// 停止
		E7.Introloop.IntroloopPlayer.Instance.Stop();
		// いらないassetbundleをアンロード
		UnloadBGM(0.0f);
		// 情報リセット
		battleBGM = null;
		iBGMType = TYPE_NONE;
	}

	// BGM流れたアセットバンドルを消す
	private void UnloadBGM(float fadetime) {
		// フェード中ならば消す処理はあとで行う
		if(fadetime > 0.0f) {
			// With a fade, the release waits fadetime plus 0.05 seconds of real time, unaffected
			// by timeScale. For example, a 2.0 second fade frees the old asset after 2.05 seconds.
			switch(iBGMType) {
			case TYPE_BATTLE:
				if(!string.IsNullOrEmpty(battleBGM)) {
					StartCoroutine(UnloadBGMOldest(battleBGM, fadetime));
				}
				break;
			case TYPE_INDEX:
				StartCoroutine(UnloadBGMOldest("index", fadetime));
				break;
			case TYPE_KANO:
				StartCoroutine(UnloadBGMOldest("kano", fadetime));
				break;
			case TYPE_SAYO:
				StartCoroutine(UnloadBGMOldest("sayo", fadetime));
				break;
			default:
				// 再生符号なし
				break;
			}
		}else {
			// Index, kano and sayo map to fixed asset names. TYPE_ETC and TYPE_NONE have no name,
			// so nothing is freed for them.
			switch(iBGMType) {
			case TYPE_BATTLE:
				if(!string.IsNullOrEmpty(battleBGM)) {
					DataMgr.Instance.UnloadAssetBGM(battleBGM);
				}
				break;
			case TYPE_INDEX:
				DataMgr.Instance.UnloadAssetBGM("index");
				break;
			case TYPE_KANO:
				DataMgr.Instance.UnloadAssetBGM("kano");
				break;
			case TYPE_SAYO:
				DataMgr.Instance.UnloadAssetBGM("sayo");
				break;
			default:
				// 再生符号なし
				break;
			}
		}
	}
	// 古いやつ
	private IEnumerator UnloadBGMOldest(string strname, float ftime) {
		// 時間待ち
		yield return new WaitForSecondsRealtime(ftime+0.05f);
		// アセットバンドルを解放
		DataMgr.Instance.UnloadAssetBGM(strname);
	}
}
