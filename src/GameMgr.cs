/*
 * Runs the idle battle loop and the dungeon and PvP modes, and keeps the currency and box counters
 * in DataMgr.playData and DataMgr.equipData, refreshing the UI, quest and achievement managers
 * after each change. Every stage change is a coroutine with the same steps: show a cover or door,
 * work out the stage kind with CalcBossStage, wait while a scenario plays, build the enemy list,
 * pass it to a BattleMgr.SetBattle variant, then hide the cover. FriendlyWin, EnemyWin and
 * FriendlyDraw receive battle results and start the next transition. bStageChange blocks these
 * results and RestartBattle while a transition runs. Dungeon entry runs the door animation and the
 * SvPostDgJoin server request side by side, and they exchange the outcome through iDgJoin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CielaSpike;
using Firebase.Auth;
using ScottGarland;
using UnityEngine;
using UnityEngine.Networking;

public class GameMgr : MonoBehaviour
{
	/// <summary>
	/// SvPostDgJoin loops with i from 0 to I_RETRY inclusive, so a dungeon join gets up to four
	/// attempts before it gives up.
	/// </summary>
	protected const int I_RETRY = 3;
	/// <summary>
	/// The enemy-building loops in LoadEnemyData, LoadEnemyDgData and LoadEnemyPvpData yield one
	/// frame after every two enemies they add, which spreads the work over several frames.
	/// </summary>
	private const int I_YieldCnt = 2;

	#region "Manager Component"
	[Header("Manager Component")]
	[SerializeField]
	protected ConnectDBMgr connectDBMgr;
	[SerializeField]
	protected AdvConnectMgr advConnectMgr;
	[SerializeField]
	protected GameUIMgr gameUIMgr;
	[SerializeField]
	protected UseTimeMgr useTimeMgr;
	[SerializeField]
	protected BattleMgr battleMgr;
	[SerializeField]
	protected DungeonMgr dungeonMgr;
	[SerializeField]
	protected PvpMgr pvpMgr;
	[SerializeField]
	protected QuestMgr questMgr;
	[SerializeField]
	protected CharMgr charMgr;
	[SerializeField]
	protected ShopMgr shopMgr;
	[SerializeField]
	protected ReinMgr reinMgr;
	[SerializeField]
	protected AchieveMgr achieveMgr;
	[SerializeField]
	protected GoalMgr goalMgr;
	[SerializeField]
	protected FlyRewMgr flyRewMgr;
	[SerializeField]
	protected IVCameraController camController;
	#endregion

	#region "UI"
	[Space(5), Header("UI")]
	[SerializeField]
	protected GameObject goGroupTopBtn;
	[SerializeField]
	protected UILabel lblEpisode;
	[SerializeField]
	protected UILabel lblStage;
	[SerializeField]
	protected GameObject goNewStage;
	[SerializeField]
	protected GameObject goLblBossStage;
	[SerializeField]
	protected GameObject goNextScenario;
	[SerializeField]
	protected UITable tblNextScenario;
	[SerializeField]
	protected UILabel lblNextScenario;
	[SerializeField]
	protected TweenPosition twpBoss;
	[SerializeField]
	protected UILabel lblDgType;
	[SerializeField]
	protected UILabel lblDgStep;
	[SerializeField]
	protected GameObject goGroupStage;
	[SerializeField]
	protected GameObject goGroupDg;
	[SerializeField]
	protected GameObject goGroupPvp;
	[SerializeField]
	protected GameObject goPvpWin;
	[SerializeField]
	protected GameObject goPvpDraw;
	[SerializeField]
	protected GameObject goPvpLose;
	[SerializeField]
	protected TweenAlpha twaCover;
	[SerializeField]
	protected TweenAlpha twaCoverOneSide;
	[SerializeField]
	protected UISprite sprCoverOneSide;
	[SerializeField]
	protected SpriteRenderer sprBG;
	[SerializeField]
	protected GameObject goGroupDoor;
	[SerializeField]
	protected GameObject goPtcDoorOpen;
	[SerializeField]
	protected ParticleSystem ptcDoorOpen;
	[SerializeField]
	protected UISprite sprDoorBg;
	[SerializeField]
	protected TweenAlpha twaDoorBg;

	/// <summary>
	/// Built once in Awake from the cover tween's delay plus duration. The transition coroutines
	/// yield on it so that background swaps and the reveal happen after the cover fade ends.
	/// Changing the tween timing at runtime does not update this wait.
	/// </summary>
	private WaitForSeconds delayCoverOneSide;
	#endregion
	#region "Game Data"
	[Space(5), Header("Game Data")]
	protected bool bStageChange = true;
	/// <summary>
	/// CheckScenario sets this when a scenario starts and ScenarioPlayEnd clears it. The stage
	/// coroutines poll it every 0.2 s and build no enemies until it is false again.
	/// </summary>
	protected bool bScenarioPlay = false;
	/// <summary>
	/// Guards CheckGCRoutine so it starts only one collection loop. Every path that calls
	/// StopAllCoroutines clears it first, so the next CheckGCRoutine starts a fresh loop.
	/// </summary>
	private bool bGCRoutine = false;
	/// <summary>
	/// FriendlyWin sets this when the new stage beats the stored best for the current worldmap. The
	/// transitions copy it to the goNewStage indicator.
	/// </summary>
	private bool bStageNew = false;
	/// <summary>
	/// CalcBossStage writes both flags, and bStageBoss can only be true when bStageMiddle is true.
	/// They choose the enemy mix, the music and the boss banner.
	/// </summary>
	protected bool bStageMiddle = false;
	protected bool bStageBoss = false;
	/// <summary>
	/// iStageType picks the entry in DataMgr.Instance.sEnemyList. iStageBgType picks an entry of
	/// the current world's BGNames. Both are set by CalcBossStage.
	/// </summary>
	protected int iStageType = 0;
	protected int iStageBgType = 0;
	protected List<SelroLin.sEnemyData> sEnemyCurList = null;
	/// <summary>
	/// LoadEnemyData overwrites this with a random count on every call, so the initial 8 only holds
	/// until the first load.
	/// </summary>
	protected int iEnemyCount = 8;
	/// <summary>
	/// These are two separate spawn instances built in Awake and passed to every SetBattle call.
	/// Each Load method rewrites their CurHp for its mode: a stage-scaled value for normal stages,
	/// the weakest-enemy value for dungeons and the strongest-unit value for PvP.
	/// </summary>
	protected SelroLin.sEnemyData spawnFriendly;
	protected SelroLin.sEnemyData spawnEnemy;
	protected string strBG = string.Empty;
	/// <summary>
	/// FriendlyWin sets this from GTimeMgr.IsWithinBound; EnemyWin and OfflineBattle clear it. When
	/// it is true, AnotherStage calls useTimeMgr.SetBoostTime(-1, 20, false) after the battle is
	/// built.
	/// </summary>
	protected bool bAbil5 = false;
	protected bool bPvp = false;
	protected bool bDungeon = false;
	protected int iDgTypeIndex = 0;
	protected int iDgDiff = 0;
	/// <summary>
	/// Dungeon join result. 0 means the request is pending, 1 means it succeeded, and -1 means it
	/// failed. SvPostDgJoin writes it and FirstDungeonStage polls it every 0.2 s. StartDungeon
	/// resets it to 0 before it starts either coroutine.
	/// </summary>
	protected int iDgJoin = 0;
	protected List<SelroLin.sEnemyData> sEnemyDgList = null;
	protected List<SelroLin.sCharData> sEnemyPvpList = null;
	#endregion

	#region "Game Init"
	protected void Awake()
	{
		// The friendly and enemy spawns get the same template: path "spawn", MType 0, defence and
		// HP from DataMgr.constData, attack interval 9999999, zero ranges and move speed, and no
		// skills. They are separate objects, so the Load methods can give each one its own CurHp
		// later.
		spawnFriendly = new SelroLin.sEnemyData();
		spawnFriendly.Path = "spawn";
		spawnFriendly.MType = 0;
		spawnFriendly.CType = -1;
		spawnFriendly.PType = -1;
		spawnFriendly.BaseAtk = 0;
		spawnFriendly.BaseDef = DataMgr.constData.SpawnDef;
		spawnFriendly.BaseHp = DataMgr.constData.SpawnHp;
		spawnFriendly.CrtRate = 0;
		spawnFriendly.CrtPow = 0f;
		spawnFriendly.AvoidRate = 0;
		spawnFriendly.DamDec = 0f;
		spawnFriendly.AtkTime = 9999999f;
		spawnFriendly.AtkRangeMin = 0f;
		spawnFriendly.AtkRangeMax = 0f;
		spawnFriendly.MoveSpd = 0f;
		spawnFriendly.AtkCnt = 1;
		spawnFriendly.PassiveSkill = -1;
		spawnFriendly.ActiveSkill = -1;
		spawnFriendly.CurAtk = 0;

		spawnEnemy = new SelroLin.sEnemyData();
		spawnEnemy.Path = "spawn";
		spawnEnemy.MType = 0;
		spawnEnemy.CType = -1;
		spawnEnemy.PType = -1;
		spawnEnemy.BaseAtk = 0;
		spawnEnemy.BaseDef = DataMgr.constData.SpawnDef;
		spawnEnemy.BaseHp = DataMgr.constData.SpawnHp;
		spawnEnemy.CrtRate = 0;
		spawnEnemy.CrtPow = 0f;
		spawnEnemy.AvoidRate = 0;
		spawnEnemy.DamDec = 0f;
		spawnEnemy.AtkTime = 9999999f;
		spawnEnemy.AtkRangeMin = 0f;
		spawnEnemy.AtkRangeMax = 0f;
		spawnEnemy.MoveSpd = 0f;
		spawnEnemy.AtkCnt = 1;
		spawnEnemy.PassiveSkill = -1;
		spawnEnemy.ActiveSkill = -1;
		spawnEnemy.CurAtk = 0;

		this.lblStage.text = string.Empty;
		this.goLblBossStage.SetActive(false);
		this.goNewStage.SetActive(false);

		// This reads the tween's delay and duration once, so they must already be set on
		// twaCoverOneSide when Awake runs.
		delayCoverOneSide = YieldInstructionCache.WaitForSeconds(twaCoverOneSide.delay + twaCoverOneSide.duration);
	}

	protected IEnumerator Start()
	{
		// Start runs as a coroutine. It sets the cover fully opaque and shows only the stage
		// group, then waits for the end of the frame and one more frame before it refreshes the
		// currency labels and starts FirstStage.
		bStageChange = true;
		twaCoverOneSide.ResetToBeginning();
		sprCoverOneSide.alpha = 1f;

		this.goGroupTopBtn.SetActive(true);
		this.goPvpWin.SetActive(false);
		this.goPvpDraw.SetActive(false);
		this.goPvpLose.SetActive(false);
		this.goGroupPvp.SetActive(false);
		this.goGroupDg.SetActive(false);
		this.goGroupStage.SetActive(true);

		yield return YieldInstructionCache.WaitForEndOfFrame;
		yield return null;

		this.gameUIMgr.SetGold();
		this.gameUIMgr.SetDia();
		this.gameUIMgr.SetReinPoint();
		this.gameUIMgr.SetPromPoint();
		this.gameUIMgr.SetArtfPoint();

		// The {0:0} format prints the number with no decimals, so worldmap 3 shows as "EP3".
		this.lblEpisode.text = string.Format("EP{0:0}", DataMgr.playData.CurWorldmap);
		this.lblStage.text = string.Format("STAGE {0:0}", DataMgr.playData.Stage);
		this.goLblBossStage.SetActive(false);
		this.goNewStage.SetActive(false);

		SetScenarioInfo();

		// The GC loop starts here, before FirstStage. FirstStage also calls CheckGCRoutine, but
		// the bGCRoutine flag makes that second call do nothing.
		CheckGCRoutine();

		StartCoroutine(FirstStage());
	}

	private void CheckGCRoutine()
	{
		// The flag is set before the loop starts, so a repeated call cannot start a second loop.
		// Only the paths that also call StopAllCoroutines clear it.
		if (!bGCRoutine)
		{
			bGCRoutine = true;
			this.StartCoroutineAsync(GarbageCollectAsync());
		}
	}

	/// <summary>
	/// Started through StartCoroutineAsync, so GC.Collect runs off the main thread every 30 s. On
	/// every tenth pass, about every 300 s, it jumps to the Unity thread for
	/// Resources.UnloadUnusedAssets, which needs the main thread, and then jumps back. The loop
	/// never exits on its own.
	/// </summary>
	private IEnumerator GarbageCollectAsync()
	{
		int icnt = 0;
		WaitForSeconds delay = YieldInstructionCache.WaitForSeconds(30f);
		while (true)
		{
			yield return delay;
			GC.Collect();
			icnt++;
			if (icnt >= 10)
			{
				icnt = 0;
				yield return Ninja.JumpToUnity;
                Resources.UnloadUnusedAssets();
				yield return Ninja.JumpBack;
			}
		}
	}
	#endregion

	#region "Game Func"
	public void AddStage1()
	{
	}


	public void AddStage10()
	{
	}


	public void AddStage100()
	{
	}


	#region "Money Func"
	public void SetGoods(SelroLin.jGoodsData goods)
	{
		// The server goods object replaces diamonds, promotion points and both summon ticket
		// counts, held and used. Gold, rebirth points and artifact points are left alone.
		DataMgr.playData.GameDia = goods.GameDia;
		DataMgr.playData.UseDia = goods.UseDia;
		DataMgr.playData.GamePromPoint = goods.GamePromPoint;
		DataMgr.playData.UsePromPoint = goods.UsePromPoint;
		DataMgr.playData.NSummons = goods.NSummons;
		DataMgr.playData.UseNSummons = goods.UseNSummons;
		DataMgr.playData.SSummons = goods.SSummons;
		DataMgr.playData.UseSSummons = goods.UseSSummons;

		this.gameUIMgr.SetDia();
		this.charMgr.SetGachaBtn();
		this.gameUIMgr.SetPromPoint();
		// The free and paid diamond parts are passed only to the diamond info display; they are
		// not stored in playData.
		this.gameUIMgr.SetDiaInfo(goods._FreeGameDia, goods._PreGameDia);
	}

	// 골드 획득
	public void AddGold(BigInteger biadd)
	{
		// After the gold is added, the quest, item and character managers re-evaluate their state
		// against the new balance. SubGold and ResetGold skip ReInitChar.
		DataMgr.playData.GameGold += biadd;

		this.gameUIMgr.SetGold();

		this.questMgr.ReInitQuestAuto();
		this.questMgr.ReInitItems();
		this.charMgr.ReInitChar();
	}

	public void AddGoldByEfc(BigInteger biaddtotal, float fdelay)
	{
        // The balance is not changed here; SetGoldInc gets ten steps and the total. Integer
        // division sets the step size: for 1005 the step is 100, and the full 1005 is passed
        // alongside it.
        BigInteger biadd = biaddtotal / 10;
		this.gameUIMgr.SetGold();
		this.gameUIMgr.SetGoldInc(fdelay, 10, biadd, biaddtotal);
	}
	// 골드 사용
	public void SubGold(BigInteger bisub)
	{
		// Spending is clamped at zero, and only gold that was actually held is added to UseGold.
		// For example, with a balance of 50 and a cost of 80, UseGold rises by 50 and GameGold
		// becomes 0.
		if (bisub >= DataMgr.playData.GameGold)
		{
			DataMgr.playData.UseGold += DataMgr.playData.GameGold;
			DataMgr.playData.GameGold = 0;
		}
		else
		{
			DataMgr.playData.UseGold += bisub;
			DataMgr.playData.GameGold -= bisub;
		}

		this.gameUIMgr.SetGold();

		this.questMgr.ReInitQuestAuto();
		this.questMgr.ReInitItems();
	}
	// 골드 리셋
	public void ResetGold()
	{
        // This overwrites the balance with 100 and leaves UseGold unchanged.
        DataMgr.playData.GameGold = 100;

		this.gameUIMgr.SetGold();

		this.questMgr.ReInitQuestAuto();
		this.questMgr.ReInitItems();
	}
	// 다이아 획득
	public void AddDia(BigInteger biadd)
	{
	}
	// 다이아 획득 - 연출
	public void AddDiaByEfc(BigInteger biaddtotal, float fdelay)
	{
	}
	// 다이아 사용
	public void SubDia(BigInteger bisub)
	{
		// Same clamp as SubGold. A cost at or above the balance moves the whole balance into
		// UseDia and sets GameDia to 0.
		if (bisub >= DataMgr.playData.GameDia)
		{
			DataMgr.playData.UseDia += DataMgr.playData.GameDia;
			DataMgr.playData.GameDia = 0;
		}
		else
		{
			DataMgr.playData.UseDia += bisub;
			DataMgr.playData.GameDia -= bisub;
		}

		this.gameUIMgr.SetDia();
	}
	// 다이아 설정
	public void SetDia(BigInteger bihave, BigInteger biuse)
	{
		// Overwrites both the held and used diamond totals, as a server value would, with no
		// clamping.
		DataMgr.playData.GameDia = bihave;
		DataMgr.playData.UseDia = biuse;

		this.gameUIMgr.SetDia();
	}

	// 환생포인트 획득
	public void AddReinPoint(BigInteger biadd)
	{
		// After the points are added, achievement item group 2 is refreshed.
		DataMgr.playData.GameReinPoint += biadd;

		this.gameUIMgr.SetReinPoint();

		this.achieveMgr.ReInitItem(2);
	}
	public void PayBackReinPoint(BigInteger biadd)
	{
		// A refund adds the points back to the balance and removes them from the used total, which
		// is clamped at zero. For example, with UseReinPoint at 30 and a refund of 50,
		// GameReinPoint rises by 50 and UseReinPoint goes to -20, then to 0.
		DataMgr.playData.GameReinPoint += biadd;
		DataMgr.playData.UseReinPoint -= biadd;
		if (DataMgr.playData.UseReinPoint.IsNegative)
		{
			DataMgr.playData.UseReinPoint = 0;
		}

		this.gameUIMgr.SetReinPoint();

		this.achieveMgr.ReInitItem(2);
	}
	// 환생포인트 획득 - 연출
	public void AddReinPointByEfc(BigInteger biaddtotal, float fdelay)
	{
        // Like AddGoldByEfc, this only drives a ten-step counter animation, with step = total /
        // 10.
        BigInteger biadd = biaddtotal / 10;
		this.gameUIMgr.SetReinPoint();
		this.gameUIMgr.SetReinPointInc(fdelay, 10, biadd, biaddtotal);
	}
	// 환생포인트 사용
	public void SubReinPoint(BigInteger bisub)
	{
		// Clamped like SubGold: the used total grows by at most the current balance, and the
		// balance never goes below zero.
		if (bisub >= DataMgr.playData.GameReinPoint)
		{
			DataMgr.playData.UseReinPoint += DataMgr.playData.GameReinPoint;
			DataMgr.playData.GameReinPoint = 0;
		}
		else
		{
			DataMgr.playData.UseReinPoint += bisub;
			DataMgr.playData.GameReinPoint -= bisub;
		}

		this.gameUIMgr.SetReinPoint();
	}

	// 승급포인트 획득
	public void AddPromPoint(BigInteger biadd)
	{
	}
	// 승급포인트 사용
	public void SubPromPoint(BigInteger bisub)
	{
	}
	// 승급포인트 설정
	public void SetPromPoint(BigInteger bihave, BigInteger biuse)
	{
		DataMgr.playData.GamePromPoint = bihave;
		DataMgr.playData.UsePromPoint = biuse;

		this.gameUIMgr.SetPromPoint();
	}

	// 기물포인트 획득
	public void AddArtfPoint(BigInteger biadd)
	{
		// Unlike rebirth points, adding artifact points refreshes no achievement group.
		DataMgr.playData.GameArtfPoint += biadd;

		this.gameUIMgr.SetArtfPoint();
	}
	public void PayBackArtfPoint(BigInteger biadd)
	{
		// Same refund rule as PayBackReinPoint: the balance grows by the full amount, and the used
		// total shrinks but is clamped at zero.
		DataMgr.playData.GameArtfPoint += biadd;
		DataMgr.playData.UseArtfPoint -= biadd;
		if (DataMgr.playData.UseArtfPoint.IsNegative)
		{
			DataMgr.playData.UseArtfPoint = 0;
		}

		this.gameUIMgr.SetArtfPoint();
	}
	// 기물포인트 획득 - 연출
	public void AddArtfPointByEfc(BigInteger biaddtotal, float fdelay)
	{
        // The step size is total / 10, and the balance is not changed here.
        BigInteger biadd = biaddtotal / 10;
		this.gameUIMgr.SetArtfPoint();
		this.gameUIMgr.SetArtfPointInc(fdelay, 10, biadd, biaddtotal);
	}
	// 기물포인트 사용
	public void SubArtfPoint(BigInteger bisub)
	{
		// Clamped spend: the balance ends at zero when the cost is at or above it.
		if (bisub >= DataMgr.playData.GameArtfPoint)
		{
			DataMgr.playData.UseArtfPoint += DataMgr.playData.GameArtfPoint;
			DataMgr.playData.GameArtfPoint = 0;
		}
		else
		{
			DataMgr.playData.UseArtfPoint += bisub;
			DataMgr.playData.GameArtfPoint -= bisub;
		}

		this.gameUIMgr.SetArtfPoint();
	}

	// 장비상자 획득
	public void AddEquipBox(int iboxtype, int iadd)
	{
		// Box types 0 to 8 each map to one held counter, and every valid type also adds to
		// AccumEBox. Any other type returns before anything changes, so there is no recount, UI
		// effect or achievement refresh.
		switch (iboxtype)
		{
			case 0:
				DataMgr.equipData.ABox += iadd;
				DataMgr.equipData.AccumEBox += iadd;
				break;
			case 1:
				DataMgr.equipData.TBox += iadd;
				DataMgr.equipData.AccumEBox += iadd;
				break;
			case 2:
				DataMgr.equipData.DBox += iadd;
				DataMgr.equipData.AccumEBox += iadd;
				break;
			case 3:
				DataMgr.equipData.HBox += iadd;
				DataMgr.equipData.AccumEBox += iadd;
				break;
			case 4:
				DataMgr.equipData.WeaponBox += iadd;
				DataMgr.equipData.AccumEBox += iadd;
				break;
			case 5:
				DataMgr.equipData.ArmorBox += iadd;
				DataMgr.equipData.AccumEBox += iadd;
				break;
			case 6:
				DataMgr.equipData.NecklaceBox += iadd;
				DataMgr.equipData.AccumEBox += iadd;
				break;
			case 7:
				DataMgr.equipData.RingBox += iadd;
				DataMgr.equipData.AccumEBox += iadd;
				break;
			case 8:
				DataMgr.equipData.EarBox += iadd;
				DataMgr.equipData.AccumEBox += iadd;
				break;
			default:
				return;
		}
		// The held total is recounted before the UI effect runs, and the effect is called with
		// true on gain and with false in the other box methods.
		DataMgr.Instance.CalcHaveEBox();
		this.gameUIMgr.EfcEBoxCheck(true);

		this.achieveMgr.ReInitItem(6);
	}
	// 장비상자 사용
	public void SubEquipBox(int iboxtype, int isub)
	{
		// Only the held counter goes down. AccumEBox is never reduced, so it keeps counting every
		// box ever gained.
		switch (iboxtype)
		{
			case 0:
				DataMgr.equipData.ABox -= isub;
				break;
			case 1:
				DataMgr.equipData.TBox -= isub;
				break;
			case 2:
				DataMgr.equipData.DBox -= isub;
				break;
			case 3:
				DataMgr.equipData.HBox -= isub;
				break;
			case 4:
				DataMgr.equipData.WeaponBox -= isub;
				break;
			case 5:
				DataMgr.equipData.ArmorBox -= isub;
				break;
			case 6:
				DataMgr.equipData.NecklaceBox -= isub;
				break;
			case 7:
				DataMgr.equipData.RingBox -= isub;
				break;
			case 8:
				DataMgr.equipData.EarBox -= isub;
				break;
			default:
				return;
		}
		DataMgr.Instance.CalcHaveEBox();
		this.gameUIMgr.EfcEBoxCheck(false);
	}
	public void AddEquipBoxAccum(long iadd)
	{
		// Raises only the accumulated counter; held boxes and the UI effect are untouched.
		DataMgr.equipData.AccumEBox += iadd;
		this.achieveMgr.ReInitItem(6);
	}
	public void AddEquipBoxAccum(int[] ariadd)
	{
		// Every element of the array is added to the accumulated total, so for example {2, 0, 3}
		// adds 5.
		for (int i = 0; i < ariadd.Length; i++)
		{
			DataMgr.equipData.AccumEBox += ariadd[i];
		}
		this.achieveMgr.ReInitItem(6);
	}

	// 장비상자 설정
	public void SetEquipBox(SelroLin.sEquipData data)
	{
		// Overwrites the nine held counts from the given data but keeps AccumEBox.
		DataMgr.equipData.ABox = data.ABox;
		DataMgr.equipData.TBox = data.TBox;
		DataMgr.equipData.DBox = data.DBox;
		DataMgr.equipData.HBox = data.HBox;
		DataMgr.equipData.WeaponBox = data.WeaponBox;
		DataMgr.equipData.ArmorBox = data.ArmorBox;
		DataMgr.equipData.NecklaceBox = data.NecklaceBox;
		DataMgr.equipData.RingBox = data.RingBox;
		DataMgr.equipData.EarBox = data.EarBox;
		DataMgr.Instance.CalcHaveEBox();
		this.gameUIMgr.EfcEBoxCheck(false);
	}
	public void SetEquipBoxZero()
	{
		// Clears every held count, then recounts and refreshes the effect; AccumEBox is untouched.
		DataMgr.equipData.ABox = 0;
		DataMgr.equipData.TBox = 0;
		DataMgr.equipData.DBox = 0;
		DataMgr.equipData.HBox = 0;
		DataMgr.equipData.WeaponBox = 0;
		DataMgr.equipData.ArmorBox = 0;
		DataMgr.equipData.NecklaceBox = 0;
		DataMgr.equipData.RingBox = 0;
		DataMgr.equipData.EarBox = 0;
		DataMgr.Instance.CalcHaveEBox();
		this.gameUIMgr.EfcEBoxCheck(false);
	}

	public void AddNSummons(int iadd)
	{

	}
	public void SubNSummons(int isub)
	{

	}
	public void SetNSummons(int ihave, long iuse)
	{
		// Overwrites the held and used counts, then refreshes the summon buttons, which read these
		// values.
		DataMgr.playData.NSummons = ihave;
		DataMgr.playData.UseNSummons = iuse;

		this.charMgr.SetGachaBtn();
	}

	public void AddSSummons(int iadd)
	{

	}
	public void SubSSummons(int isub)
	{

	}
	public void SetSSummons(int ihave, long iuse)
	{
		// Overwrites the held and used counts, then refreshes the summon buttons, just as
		// SetNSummons does.
		DataMgr.playData.SSummons = ihave;
		DataMgr.playData.UseSSummons = iuse;

		this.charMgr.SetGachaBtn();
	}

	#endregion

	#region "Battle"
	// 스테이지 첫 시작
	protected IEnumerator FirstStage()
	{
		// Full stage setup, used at startup, by RestartBattle and when leaving a dungeon or PvP.
		// Ninja.JumpToUnity puts the coroutine on the main thread whether it was started with
		// StartCoroutine or StartCoroutineAsync. The cover stays opaque until the battle is built.
		// The stage kind, background, labels, scenario wait, enemy list, music and SetBattle
		// (called with true) follow in that order.
		yield return Ninja.JumpToUnity;

		Debug.Log("FIRST STAGE start");
		bStageChange = true;
		twaCoverOneSide.ResetToBeginning();
		sprCoverOneSide.alpha = 1f;

		CheckGCRoutine();

		// enemy data setting
		yield return YieldInstructionCache.WaitForEndOfFrame;
		yield return null;
		CalcBossStage(DataMgr.playData.CurWorldmap, DataMgr.playData.Stage);
		// CurWorldmap is 1-based, so worldmap 2 reads worldDataList[1]. CalcBossStage has already
		// reduced iStageBgType modulo this world's BGNames length, so the second modulo keeps the
		// same index.
		this.strBG = DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].BGNames[iStageBgType % DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].BGNames.Length];
		sprBG.sprite = DataMgr.Instance.GetSpriteBG(strBG);

		yield return delayCoverOneSide;

		camController.ResetPosition(BattleMgr.V3_BASE);
		yield return null;

		this.goGroupTopBtn.SetActive(true);
		this.goGroupStage.SetActive(true);
		this.goGroupDg.SetActive(false);
		this.goGroupPvp.SetActive(false);
		this.lblEpisode.text = string.Format("EP{0:0}", DataMgr.playData.CurWorldmap);
		this.lblStage.text = string.Format("STAGE {0:0}", DataMgr.playData.Stage);
		this.goNewStage.SetActive(bStageNew);
		this.goLblBossStage.SetActive(bStageBoss);

		// Must run after CalcBossStage and the labels, and before LoadEnemyData, because the wait
		// loop below blocks enemy creation until the scenario ends.
		CheckScenario(DataMgr.playData.CurWorldmap, DataMgr.playData.MaxWorldmap, DataMgr.playData.Stage);

		while (bScenarioPlay)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.2f);
		}

		// Run as a nested coroutine, so sEnemyCurList and the spawns' CurHp are complete before
		// SetBattle reads them.
		yield return StartCoroutine(LoadEnemyData(DataMgr.playData.CurWorldmap, DataMgr.playData.Stage, bStageMiddle, bStageBoss));

		// Boss stages always play "maintheme"; all other stages play the current world's BGMName.
		if (bStageBoss)
		{
			BGMMgr.Instance.SetBattleBGM("maintheme", 0.5f, true);
		}
		else
		{
			BGMMgr.Instance.SetBattleBGM(DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].BGMName, 0.5f, true);
		}

		yield return null;

		yield return this.StartCoroutineAsync(battleMgr.SetBattle(sEnemyCurList, spawnFriendly, spawnEnemy, true));

		// The coroutine jumps to a background thread for GC.Collect, then back to the Unity thread
		// before it touches the tween.
		yield return Ninja.JumpBack;

		GC.Collect();

		yield return Ninja.JumpToUnity;

		yield return null;

		// The cover fades out, and only after that wait does bStageChange clear, so no battle
		// result is accepted while the cover is still visible.
		twaCoverOneSide.PlayForward();
		yield return delayCoverOneSide;

		bStageChange = false;

		// The boss banner tween restarts from its beginning, but only when gameUIMgr.IsNotIndex()
		// is true.
		if (bStageBoss && gameUIMgr.IsNotIndex())
		{
			twpBoss.gameObject.SetActive(true);
			twpBoss.ResetToBeginning();
			twpBoss.PlayForward();
		}

		Debug.Log("FIRST STAGE end");
	}
	// 스테이지 재시작
	protected IEnumerator RestartStage()
	{
		// Replays the stage with the enemy list and spawns from the last load. It does no
		// CalcBossStage, no scenario check and no background change. The cover fades in by setting
		// alpha to 0 and reversing the tween, then SetBattle is called with false.
		yield return Ninja.JumpToUnity;

		Debug.Log("RESTART STAGE start");
		bStageChange = true;
		sprCoverOneSide.alpha = 0f;
		twaCoverOneSide.PlayReverse();

		CheckGCRoutine();


		yield return delayCoverOneSide;

		camController.ResetPosition(BattleMgr.V3_BASE);
		yield return null;

		yield return this.StartCoroutineAsync(battleMgr.SetBattle(sEnemyCurList, spawnFriendly, spawnEnemy, false));

		yield return Ninja.JumpBack;

        GC.Collect();

        yield return Ninja.JumpToUnity;

		yield return null;

		twaCoverOneSide.PlayForward();
		yield return delayCoverOneSide;

		bStageChange = false;

		Debug.Log("RESTART STAGE end");
	}
	// 스테이지 이동
	protected IEnumerator AnotherStage()
	{
		// Stage-to-stage transition, started by FriendlyWin, EnemyWin and OfflineBattle after they
		// change DataMgr.playData.Stage. The cover fades in, the new stage kind is computed, and
		// the labels update while the cover is showing. The rest follows FirstStage, with fly
		// rewards paused around the rebuild and no GC.Collect step.
		yield return Ninja.JumpToUnity;

		bStageChange = true;
		sprCoverOneSide.alpha = 0f;
		twaCoverOneSide.PlayReverse();

		CheckGCRoutine();

		CalcBossStage(DataMgr.playData.CurWorldmap, DataMgr.playData.Stage);
		string strbg = DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].BGNames[iStageBgType % DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].BGNames.Length];
		// The sprite is only replaced when the background name changes, and only after the cover
		// finishes fading in. Both branches wait the same time, so the timing does not depend on
		// the change.
		if (!strbg.Equals(strBG))
		{
			strBG = strbg;
			yield return delayCoverOneSide;
			
			sprBG.sprite = DataMgr.Instance.GetSpriteBG(strBG);
		}
		else
		{
			yield return delayCoverOneSide;
		}
		camController.ResetPosition(BattleMgr.V3_BASE);
		// FlyMoveEnd runs before the rebuild and FlyMove runs after SetBattle returns.
		this.flyRewMgr.FlyMoveEnd();

		this.lblEpisode.text = string.Format("EP{0:0}", DataMgr.playData.CurWorldmap);
		this.lblStage.text = string.Format("STAGE {0:0}", DataMgr.playData.Stage);
		this.goNewStage.SetActive(bStageNew);
		this.goLblBossStage.SetActive(bStageBoss);
		yield return null;

		CheckScenario(DataMgr.playData.CurWorldmap, DataMgr.playData.MaxWorldmap, DataMgr.playData.Stage);

		while (bScenarioPlay)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.2f);
		}

		yield return StartCoroutine(LoadEnemyData(DataMgr.playData.CurWorldmap, DataMgr.playData.Stage, bStageMiddle, bStageBoss));

		if (bStageBoss)
		{
			BGMMgr.Instance.SetBattleBGM("maintheme", 0.5f, true);
		}
		else
		{
			BGMMgr.Instance.SetBattleBGM(DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].BGMName, 0.5f, true);
		}

		yield return null;

		yield return this.StartCoroutineAsync(battleMgr.SetBattle(sEnemyCurList, spawnFriendly, spawnEnemy, false));

		this.flyRewMgr.FlyMove();

		// Set by FriendlyWin for the stage just won, so the boost starts after the new battle is
		// in place.
		if (bAbil5)
		{
			this.useTimeMgr.SetBoostTime(-1, 20, false);
		}

		yield return null;
		this.goalMgr.CheckCurGoal();

		twaCoverOneSide.PlayForward();
		yield return delayCoverOneSide;

		bStageChange = false;

		if (bStageBoss && gameUIMgr.IsNotIndex())
		{
			twpBoss.gameObject.SetActive(true);
			twpBoss.ResetToBeginning();
			twpBoss.PlayForward();
		}

		DataMgr.Instance.CheckAssetBGM();

		// Checked after every AnotherStage while ReinCount is 0 and the stage is 30 or higher, so
		// it runs again on each later stage as well.
		if (DataMgr.playData.ReinCount == 0 && DataMgr.playData.Stage >= 30)
		{
			advConnectMgr.CheckTutorialStage30();
		}
	}

	public IEnumerator AnotherStageOne(long istage)
	{
		// Public jump to a chosen stage. It tears down the running coroutines and battle, clearing
		// bGCRoutine first so the GC loop restarts. Unlike the other transitions it plays no cover
		// tween, and it finishes with a goal check.
		yield return Ninja.JumpToUnity;

		Debug.Log("ANOTHER STAGE ONE start");
		bStageChange = true;

		bGCRoutine = false;
		StopAllCoroutines();
		battleMgr.StopSetBattle();
		battleMgr.StopBattle(true);

		// The target is clamped below the world's MaxStage. For example, with MaxStage 500, a
		// request for 700 or for 500 becomes 499.
		if (istage >= DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].MaxStage)
		{
			istage = DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].MaxStage - 1;
		}
		DataMgr.playData.Stage = istage;
		// Stage kind and background are computed straight after the clamp, and the sprite is set
		// at once without a cover wait.
		CalcBossStage(DataMgr.playData.CurWorldmap, DataMgr.playData.Stage);

		CheckGCRoutine();

		this.camController.ResetPosition(BattleMgr.V3_BASE);

		this.strBG = DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].BGNames[iStageBgType % DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].BGNames.Length];
		sprBG.sprite = DataMgr.Instance.GetSpriteBG(strBG);

		this.lblEpisode.text = string.Format("EP{0:0}", DataMgr.playData.CurWorldmap);
		this.lblStage.text = string.Format("STAGE {0:0}", DataMgr.playData.Stage);
		this.goNewStage.SetActive(bStageNew);
		this.goLblBossStage.SetActive(bStageBoss);
		yield return null;

		CheckScenario(DataMgr.playData.CurWorldmap, DataMgr.playData.MaxWorldmap, DataMgr.playData.Stage);

		while (bScenarioPlay)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.2f);
		}

		yield return StartCoroutine(LoadEnemyData(DataMgr.playData.CurWorldmap, DataMgr.playData.Stage, bStageMiddle, bStageBoss));
		
		if (bStageBoss)
		{
			BGMMgr.Instance.SetBattleBGM("maintheme", 0.5f, true);
		}
		else
		{
			BGMMgr.Instance.SetBattleBGM(DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].BGMName, 0.5f, true);
		}

		yield return null;

		yield return this.StartCoroutineAsync(battleMgr.SetBattle(sEnemyCurList, spawnFriendly, spawnEnemy, false));

		yield return Ninja.JumpBack;

		GC.Collect();

		yield return Ninja.JumpToUnity;

		yield return null;

		goalMgr.CheckCurGoal();

		bStageChange = false;

		if (bStageBoss && gameUIMgr.IsNotIndex())
		{
			twpBoss.gameObject.SetActive(true);
			twpBoss.ResetToBeginning();
			twpBoss.PlayForward();
		}

		DataMgr.Instance.CheckAssetBGM();

		Debug.Log("ANOTHER STAGE ONE end");
	}
	// 던전 첫 시작
	protected IEnumerator FirstDungeonStage()
	{
		// Dungeon entry. The door background fades in on real time, unaffected by timeScale, and
		// then the coroutine waits for SvPostDgJoin to set iDgJoin. A negative result rebuilds the
		// normal stage and clears bDungeon. A positive result builds the dungeon battle from
		// dungeonMgr's character list. Both branches end with the door particle.
		yield return Ninja.JumpToUnity;

		bStageChange = true;
		battleMgr.StopBattle(true);

		this.goGroupTopBtn.SetActive(false);
		this.goGroupDoor.SetActive(true);
		twaDoorBg.ResetToBeginning();
		sprDoorBg.alpha = 0f;
		twaDoorBg.PlayForward();
		yield return new WaitForSecondsRealtime(twaDoorBg.delay + twaDoorBg.duration);
		camController.ResetPosition(BattleMgr.V3_BASE);

		// SvPostDgJoin starts at the same time as this coroutine and always ends by setting
		// iDgJoin to 1 or -1.
		while (iDgJoin == 0)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.2f);
		}

		// The failure path mirrors FirstStage but without the scenario wait, and bDungeon is
		// cleared only after the battle is rebuilt.
		if (iDgJoin < 0)
		{
			dungeonMgr.DgJoinFail();

			CalcBossStage(DataMgr.playData.CurWorldmap, DataMgr.playData.Stage);
			this.strBG = DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].BGNames[iStageBgType % DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].BGNames.Length];
			sprBG.sprite = DataMgr.Instance.GetSpriteBG(strBG);

			yield return delayCoverOneSide;

			yield return null;

			this.goGroupTopBtn.SetActive(true);
			this.goGroupStage.SetActive(true);
			this.goGroupDg.SetActive(false);
			this.goGroupPvp.SetActive(false);
			this.lblEpisode.text = string.Format("EP{0:0}", DataMgr.playData.CurWorldmap);
			this.lblStage.text = string.Format("STAGE {0:0}", DataMgr.playData.Stage);
			this.goNewStage.SetActive(bStageNew);
			this.goLblBossStage.SetActive(bStageBoss);

			yield return StartCoroutine(LoadEnemyData(DataMgr.playData.CurWorldmap, DataMgr.playData.Stage, bStageMiddle, bStageBoss));

			if (bStageBoss)
			{
				BGMMgr.Instance.SetBattleBGM("maintheme", 0.5f, true);
			}
			else
			{
				BGMMgr.Instance.SetBattleBGM(DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].BGMName, 0.5f, true);
			}

			yield return null;

			yield return this.StartCoroutineAsync(battleMgr.SetBattle(sEnemyCurList, spawnFriendly, spawnEnemy, true));

			yield return Ninja.JumpBack;

			GC.Collect();

			yield return Ninja.JumpToUnity;

			yield return null;

			// The cover is faded out only if it is still visible, so this works whether or not an
			// earlier transition already hid it.
			if (sprCoverOneSide.alpha > 0f)
			{
				twaCoverOneSide.PlayForward();
			}
			goPtcDoorOpen.SetActive(true);
			ptcDoorOpen.Play();
			// The door is hidden 0.2 s before the particle's main duration ends, timed on real
			// time.
			yield return new WaitForSecondsRealtime(ptcDoorOpen.main.duration - 0.2f);
			goGroupDoor.SetActive(false);
			goPtcDoorOpen.SetActive(false);

			bStageChange = false;
			bDungeon = false;
			if (bStageBoss && gameUIMgr.IsNotIndex())
			{
				twpBoss.gameObject.SetActive(true);
				twpBoss.ResetToBeginning();
				twpBoss.PlayForward();
			}

			DataMgr.Instance.CheckAssetBGM();
		}
		else
		{
			dungeonMgr.DgJoinSuccess();

			// The dungeon background comes from Global.arStr_DgBg by dungeon type and is loaded
			// only when the name differs from the current one.
			if (!Global.arStr_DgBg[iDgTypeIndex].Equals(strBG))
			{
				strBG = Global.arStr_DgBg[iDgTypeIndex];
				sprBG.sprite = DataMgr.Instance.GetSpriteBG(strBG);
			}

			this.lblDgType.text = LocalizationText.GetText(Global.arStr_DgName[iDgTypeIndex]);
			// iDgDiff is 0-based, so the label shows iDgDiff + 1; difficulty 0 displays as 1.
			this.lblDgStep.text = string.Format(LocalizationText.GetText("all_diff"), iDgDiff + 1);

			this.goGroupStage.SetActive(false);
			this.goGroupDg.SetActive(true);
			this.goGroupPvp.SetActive(false);

			yield return null;

			yield return StartCoroutine(LoadEnemyDgData(iDgTypeIndex, iDgDiff));

			// Dungeons use the same "pvp" music track as PvP battles.
			BGMMgr.Instance.SetBattleBGM("pvp", 0.5f, true);

			yield return null;

			yield return this.StartCoroutineAsync(battleMgr.SetBattleDg(dungeonMgr.GetDgCharList(), sEnemyDgList, spawnFriendly, spawnEnemy, true));

			yield return Ninja.JumpBack;

			GC.Collect();

			yield return Ninja.JumpToUnity;

			yield return null;

			if (sprCoverOneSide.alpha > 0f)
			{
				twaCoverOneSide.PlayForward();
			}
			goPtcDoorOpen.SetActive(true);
			ptcDoorOpen.Play();
			// Called while the door particle is playing, before the door is hidden.
			dungeonMgr.CheckDgPlayTime();
			yield return new WaitForSecondsRealtime(ptcDoorOpen.main.duration - 0.2f);
			goGroupDoor.SetActive(false);
			goPtcDoorOpen.SetActive(false);

			bStageChange = false;
			DataMgr.Instance.CheckAssetBGM();
		}
	}
	// Pvp 첫 시작
	protected IEnumerator FirstPvpStage()
	{
		// PvP entry. It uses the same door transition as dungeons but needs no server wait. The
		// friendly averages are read after ReCalcPvpChar, so the generated opponents scale to the
		// current team. The opponent list and spawns are built before SetBattlePvp.
		yield return Ninja.JumpToUnity;

		bStageChange = true;
		battleMgr.StopBattle(true);

		this.goGroupTopBtn.SetActive(false);
		this.goGroupDoor.SetActive(true);
		twaDoorBg.ResetToBeginning();
		sprDoorBg.alpha = 0f;
		twaDoorBg.PlayForward();
		yield return new WaitForSecondsRealtime(twaDoorBg.delay + twaDoorBg.duration);
		camController.ResetPosition(BattleMgr.V3_BASE);

		if (!Global.STR_BGPvp.Equals(strBG))
		{
			strBG = Global.STR_BGPvp;
			sprBG.sprite = DataMgr.Instance.GetSpriteBG(strBG);
		}

		this.goGroupStage.SetActive(false);
		this.goGroupDg.SetActive(false);
		this.goGroupPvp.SetActive(true);

		pvpMgr.ReCalcPvpChar();
		// The rebirth, added-star and base-star averages set the ranges LoadEnemyPvpData uses for
		// the generated opponents.
		long ipvpreinavr = pvpMgr.GetFriendlyReinAvr();
		int ipvpaddstaravr = pvpMgr.GetFriendlyStarAvr();
		int ipvpbasestaravr = pvpMgr.GetFriendlyBaseStarAvr();

		yield return null;

		yield return StartCoroutine(LoadEnemyPvpData(ipvpreinavr, ipvpaddstaravr, ipvpbasestaravr));
		
		BGMMgr.Instance.SetBattleBGM("pvp", 0.5f, true);

		yield return null;

		yield return this.StartCoroutineAsync(battleMgr.SetBattlePvp(pvpMgr.GetPvpCharList(), sEnemyPvpList, spawnFriendly, spawnEnemy, true));

		yield return Ninja.JumpBack;

		GC.Collect();

		yield return Ninja.JumpToUnity;

		yield return null;

		if (sprCoverOneSide.alpha > 0f)
		{
			twaCoverOneSide.PlayForward();
		}
		goPtcDoorOpen.SetActive(true);
		ptcDoorOpen.Play();
		yield return new WaitForSecondsRealtime(ptcDoorOpen.main.duration - 0.2f);
		goGroupDoor.SetActive(false);
		goPtcDoorOpen.SetActive(false);

		bStageChange = false;
		DataMgr.Instance.CheckAssetBGM();
	}
	// 오프라인 배틀
	public void OfflineBattle(long totalsec)
	{
		// The offline quest result is fetched before the early return, so it is requested even for
		// short absences.
		Debug.Log("OFFLINE BATTLE start: " + totalsec);
		string questres = this.questMgr.GetOfflineQuest();

		// Absences under 300 s, or any absence while an ad is playing, give no offline progress
		// and no popup.
		if (totalsec < 300 || AdsMgr.B_ADS_PLAY)
		{
			return;
		}

		long istarttemp = DataMgr.playData.Stage;
		long ilimittemp = DataMgr.Instance.CalcLimitOffStage(DataMgr.playData.CurWorldmap);
		// Stages only advance while the current stage is below the offline limit. Otherwise the
		// stage is unchanged but the popup is still shown.
		if (istarttemp < ilimittemp)
		{
			long imin = totalsec / 60;
			// Stages gained = (1 + AMov% + SSpd%) × OFFLINE_Speed × whole minutes, truncated. For
			// example, 600 s is 10 min; with 0.25 and 0.25 and speed 2 that is 1.5 × 2 × 10 = 30,
			// so stage 100 becomes 130.
			long iendtemp = DataMgr.playData.Stage + (long)((1f + Singleton<AMovMgr>.Instance.GetTotalPercent() + Singleton<SSpdMgr>.Instance.GetTotalPercent()) * DataMgr.constData.OFFLINE_Speed * imin);
			long imaxworldmap = DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].MaxStage;

			// The end stage is capped first at the offline limit and then at the world's MaxStage.
			// For example, 130 with a limit of 120 becomes 120, and stays 120 when MaxStage is
			// 500.
			long icaltemp = (iendtemp < ilimittemp ? iendtemp : ilimittemp);
			long icaltempreal = icaltemp;
			if (icaltempreal > imaxworldmap)
			{
				icaltempreal = imaxworldmap;
			}

			Debug.Log("OFFLINE BATTLE: start-" + istarttemp + " / max-" + ilimittemp + " / end-" + iendtemp + " / maxworld" + imaxworldmap);

			// Only the normal mode with a real stage change restarts the battle through
			// AnotherStage. In a dungeon or PvP, or when the stage does not change, the stored
			// stage is just overwritten.
			if (!bDungeon && !bPvp && istarttemp != icaltempreal)
			{
				Debug.Log("T: start-" + istarttemp + " / calc-" + icaltemp + " / calcreal-" + icaltempreal + " / before-" + DataMgr.playData.Stage);
				bGCRoutine = false;
				StopAllCoroutines();
				battleMgr.StopSetBattle();
				battleMgr.StopBattle(false);

				bAbil5 = false;
				
				DataMgr.playData.Stage = icaltempreal;

				this.StartCoroutineAsync(AnotherStage());

				// icaltemp is the value before the MaxStage cap, so this branch runs when offline
				// progress went past the world's end. It then starts an auto rebirth and returns
				// without the popup, or flags the worldmap for play.
				if (icaltemp > imaxworldmap)
				{
					Debug.Log("T2");
					this.bAbil5 = false;
					if (this.gameUIMgr.IsAvailAutoRein())
					{
						if (DataMgr.playData.CurWorldmap == DataMgr.playData.MaxWorldmap)
						{
							// Stage + 1 is passed so that a scenario whose PostStage equals the
							// final stage still counts as passed.
							CheckScenario(DataMgr.playData.CurWorldmap, DataMgr.playData.MaxWorldmap, (DataMgr.playData.Stage + 1));
							reinMgr.NextWorldmapPlay();
						}
						else
						{
							reinMgr.CurWorldmapPlay();
						}
						return;
					}
					else
					{
						this.reinMgr.SetWorldmapPlay(true);
					}
				}
			}
			else
			{
				DataMgr.playData.Stage = icaltempreal;
			}
		}

		// The popup gets the absence time, the quest result, and the start, final and limit
		// stages; it is not opened while advConnectMgr is playing.
		if (!advConnectMgr.IsPlaying)
			this.gameUIMgr.OpenPopupMsgTime(totalsec, questres, istarttemp, DataMgr.playData.Stage, ilimittemp);

		Debug.Log("OFFLINE BATTLE end");
	}
	// 배틀 재시작
	public void RestartBattle()
	{
		// Ignored during any transition; otherwise the whole stage is rebuilt through FirstStage.
		if (bStageChange)
		{
			return;
		}

		this.StartCoroutineAsync(FirstStage());
	}
	// 배틀 중지
	public void StopBattle()
	{
		// Stops every coroutine and both battle phases, and leaves bStageChange false, so the next
		// RestartBattle call is accepted.
		bStageChange = false;
		bGCRoutine = false;
		StopAllCoroutines();
		battleMgr.StopSetBattle();
		battleMgr.StopBattle(false);
	}
	// 배틀 중지 대기
	public void StopBattleAndWait()
	{
		// Passes true to BattleMgr.StopBattle, where StopBattle passes false. In PvP it also
		// refreshes the HP of both teams, indexes 0 and 1.
		this.battleMgr.StopBattle(true);

		if (bPvp)
		{
			this.battleMgr.UpdatePvpTeamHp(0);
			this.battleMgr.UpdatePvpTeamHp(1);
		}
	}
	// 아군 승리
	public void FriendlyWin()
	{
		// The gate is checked and set first, so a second win report during the same transition is
		// dropped.
		if (bStageChange)
		{
			return;
		}
		bStageChange = true;

		if (bDungeon)
		{
			// The network popup only informs the player; the clear is still counted and processed.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
			}
			dungeonMgr.AddClear();
			this.battleMgr.StopBattle(true);

			AnalyticsMgr.EventDungeonClear(iDgTypeIndex, iDgDiff);
			// A cleared difficulty is saved only if it is at least the stored one and within
			// arF_DgConstDiff. For example, with 3 stored, clearing 3 rewrites it with a new
			// timestamp, and clearing 2 changes nothing.
			if (iDgDiff >= DataMgr.Instance.dgClearList[iDgTypeIndex].DgDiff && iDgDiff < DataMgr.constData.arF_DgConstDiff.Length)
			{
				DataMgr.Instance.dgClearList[iDgTypeIndex].DgDiff = iDgDiff;
                DataMgr.Instance.dgClearList[iDgTypeIndex].UpdatedAt = TimeUtils.NowInstant();
				// The highest difficulty is tracked across all dungeon types, and achievement
				// group 5 is refreshed only when it rises.
				if (DataMgr.Instance.dgClearList[iDgTypeIndex].DgDiff > DataMgr.Instance.iHighestDgDiff)
				{
					DataMgr.Instance.iHighestDgDiff = DataMgr.Instance.dgClearList[iDgTypeIndex].DgDiff;

					this.achieveMgr.ReInitItem(5);
					AnalyticsMgr.EventDungeonHighest(iDgDiff);
				}

				connectDBMgr.UpdateDgClearData(DataMgr.Instance.dgClearList[iDgTypeIndex].Type, DataMgr.Instance.dgClearList[iDgTypeIndex].DgDiff, DataMgr.Instance.dgClearList[iDgTypeIndex].UpdatedAt, false);

				dungeonMgr.ReInitDgDiff();
			}

			dungeonMgr.StopDungeon();
			// Invoke finds ClearDungeon by its name string, so renaming that method stops this
			// call. ClearDungeon checks bDungeon, so it does nothing if the dungeon ended during
			// the 2 s.
			Invoke("ClearDungeon", 2f);
		}
		else if (bPvp)
		{
			pvpMgr.FriendlyWin();

			this.battleMgr.StopBattle(true);

			this.goPvpWin.SetActive(true);
			this.pvpMgr.StopPvp();
			Invoke("ClearPvp", 3f);
		}
		else
		{
			long imaxworldmap = DataMgr.Instance.worldDataList[DataMgr.playData.CurWorldmap - 1].MaxStage;

			// At or past the world's last stage the battle stops and there is no AnotherStage.
			// Instead, an auto rebirth picks the next or the current worldmap, or the worldmap is
			// flagged for play.
			if (DataMgr.playData.Stage >= imaxworldmap)
			{
				this.battleMgr.StopBattle(true);
				if (this.gameUIMgr.IsAvailAutoRein())
				{
					if (DataMgr.playData.CurWorldmap == DataMgr.playData.MaxWorldmap)
					{
						CheckScenario(DataMgr.playData.CurWorldmap, DataMgr.playData.MaxWorldmap, (DataMgr.playData.Stage + 1));
						reinMgr.NextWorldmapPlay();
					}
					else
					{
						this.reinMgr.CurWorldmapPlay();
					}
				}
				else
				{
					this.reinMgr.SetWorldmapPlay(true);
				}
			}
			else if (DataMgr.playData.Stage >= (imaxworldmap - 2))
			{
				this.battleMgr.StopBattleFlag();

				DataMgr.playData.Stage += 1;
				DataMgr.dailyData.StageCnt += 1;
				// Both the per-world best and the overall best are updated, and the analytics
				// event fires only for a new overall best.
				if (DataMgr.playData.Stage > DataMgr.stageDatas[DataMgr.playData.CurWorldmap - 1].StageBest)
				{
					bStageNew = true;
					DataMgr.stageDatas[DataMgr.playData.CurWorldmap - 1].StageBest = DataMgr.playData.Stage;
					if (DataMgr.playData.Stage > DataMgr.playData.StageBest)
					{
						DataMgr.playData.StageBest = DataMgr.playData.Stage;
						AnalyticsMgr.EventStage();
					}
				}
				else
				{
					bStageNew = false;
				}
				// Rolled on every advancing win and read by AnotherStage.
				bAbil5 = Singleton<GTimeMgr>.Instance.IsWithinBound();
				this.StartCoroutineAsync(AnotherStage());
			}
			else
			{
				this.battleMgr.StopBattleFlag();

				// When SRateMgr's check passes, both the stage and the daily stage count advance
				// by 3 instead of 1.
				if (Singleton<SRateMgr>.Instance.IsWithinBound())
				{
					DataMgr.playData.Stage += 3;
					DataMgr.dailyData.StageCnt += 3;
				}
				else
				{
					DataMgr.playData.Stage += 1;
					DataMgr.dailyData.StageCnt += 1;
				}
				if (DataMgr.playData.Stage > DataMgr.stageDatas[DataMgr.playData.CurWorldmap - 1].StageBest)
				{
					bStageNew = true;
					DataMgr.stageDatas[DataMgr.playData.CurWorldmap - 1].StageBest = DataMgr.playData.Stage;
					if (DataMgr.playData.Stage > DataMgr.playData.StageBest)
					{
						DataMgr.playData.StageBest = DataMgr.playData.Stage;
						AnalyticsMgr.EventStage();
					}
				}
				else
				{
					bStageNew = false;
				}
				bAbil5 = Singleton<GTimeMgr>.Instance.IsWithinBound();
				this.StartCoroutineAsync(AnotherStage());
			}
		}
	}
	// 에너미 승리
	public void EnemyWin()
	{
		if (bStageChange)
		{
			return;
		}
		bStageChange = true;

		// A dungeon loss calls dungeonMgr.FinishDungeon at once, without the delayed ClearDungeon
		// the win path uses.
		if (bDungeon)
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
			}
			dungeonMgr.FinishDungeon();
		}
		else if (bPvp)
		{
			pvpMgr.FriendlyLose();

			this.battleMgr.StopBattle(true);

			this.goPvpLose.SetActive(true);
			this.pvpMgr.StopPvp();
			// The loss panel stays up for 3 s before ClearPvp, the same delay as a win.
			Invoke("ClearPvp", 3f);
		}
		else
		{
			this.battleMgr.StopBattleFlag();
			// A normal loss drops one stage but never below 1: stage 12 becomes 11, and stage 1
			// stays 1. The boost flag is cleared before the transition.
			if (DataMgr.playData.Stage > 1)
            {
                DataMgr.playData.Stage -= 1;
            }
            bAbil5 = false;
			this.StartCoroutineAsync(AnotherStage());
		}
	}
	// 무승부
	public void FriendlyDraw()
	{
		if (bStageChange)
		{
			return;
		}
		bStageChange = true;

		// Only PvP handles a draw: it shows the draw panel and ends after 3 s. In other modes this
		// call only sets the gate.
		if (bPvp)
		{
			this.battleMgr.StopBattle(true);

			this.goPvpDraw.SetActive(true);
			this.pvpMgr.StopPvp();
			Invoke("ClearPvp", 3f);
		}
	}
	#endregion

	#region "Dungeon Func"
	private void ClearDungeon()
	{
		// Reached through Invoke 2 s after a dungeon win. The bDungeon check prevents a second
		// finish if the dungeon already ended.
		if (!bDungeon)
		{
			return;
		}

		dungeonMgr.FinishDungeon();
	}

	// 던전 시작
	public void StartDungeon(int idgtypeindex, int idgdiff, int idgjoin, int ilefttime)
	{
		// Any half-built transition is torn down first. bGCRoutine is cleared so that the GC loop,
		// stopped with the other coroutines, can be restarted.
		if (bStageChange)
		{
			bGCRoutine = false;
			this.StopAllCoroutines();
			battleMgr.StopSetBattle();
			battleMgr.StopBattle(true);
		}
		bStageChange = true;
		this.bDungeon = true;
		this.iDgTypeIndex = idgtypeindex;
		this.iDgDiff = idgdiff;
		// Reset before both coroutines start, so FirstDungeonStage waits for this request's result
		// and not an earlier one.
		this.iDgJoin = 0;

		StartCoroutine(FirstDungeonStage());
		// The join request runs in parallel with the door animation, so the network delay overlaps
		// the visual transition.
		StartCoroutine(SvPostDgJoin(idgjoin, ilefttime));
	}
	// 던전 종료
	public void FinishDungeon()
	{
		// Leaves dungeon mode, stops all coroutines and both battle phases, and rebuilds the
		// normal stage with FirstStage.
		this.bDungeon = false;
		bGCRoutine = false;
		this.StopAllCoroutines();
		this.battleMgr.StopSetBattle();
		this.battleMgr.StopBattle(true);

		StartCoroutine(FirstStage());
	}
	#endregion

	#region "Pvp Func"
	private void ClearPvp()
	{
		// Reached through Invoke 3 s after a PvP result; the check avoids finishing twice if PvP
		// already ended.
		if (!bPvp)
		{
			return;
		}

		pvpMgr.FinishPvp();
	}

	// Pvp 시작
	public void StartPvp()
	{
		// Same teardown as StartDungeon when a transition is running, then PvP mode is set and the
		// door transition starts.
		if (bStageChange)
		{
			bGCRoutine = false;
			this.StopAllCoroutines();
			battleMgr.StopSetBattle();
			battleMgr.StopBattle(true);
		}
		bStageChange = true;
		this.bPvp = true;

		StartCoroutine(FirstPvpStage());
	}
	// Pvp 종료
	public void FinishPvp()
	{
		// All three result panels are hidden before the normal stage is rebuilt through
		// FirstStage.
		this.bPvp = false;
		this.goPvpWin.SetActive(false);
		this.goPvpDraw.SetActive(false);
		this.goPvpLose.SetActive(false);
		bGCRoutine = false;
		this.StopAllCoroutines();
		battleMgr.StopSetBattle();
		this.battleMgr.StopBattle(true);
		StartCoroutine(FirstStage());
	}
	#endregion

	#endregion

	#region "Func"
	private IEnumerator SvPostDgJoin(int dgjoin, int lefttime)
	{
		// Server join for a dungeon. It waits for connectivity and for a token refresh, then posts
		// the join up to four times. Every exit sets iDgJoin: -1 after a popup on failure, or 1
		// after the success break.
		this.iDgJoin = 0;

		gameUIMgr.CheckNetwork();
		// Polls every 0.5 s with no timeout until the device reports reachability.
		while (Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.5f);
		}

		DataMgr.Instance.RefreshUserToken();
		// iRefreshUserToken stays -1 while the refresh is pending; the loop below treats any value
		// other than 0 as an invalid user.
		while (DataMgr.Instance.iRefreshUserToken == -1)
		{
			yield return YieldInstructionCache.WaitForSeconds(0.1f);
		}

		// The token is read again on each attempt, and an invalid token ends at once with no
		// retry.
		for (int i = 0; i <= I_RETRY; i++)
		{
			string strAccessToken = DataMgr.Instance.GetAccessToken();
			if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(strAccessToken))
			{
				Debug.Log(DataMgr.Instance.iRefreshUserToken);
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null, null);
				this.iDgJoin = -1;
				yield break;
			}

			UnityWebRequest request = new UnityWebRequest("https://game.example/api/v1/data/dungeon/join", UnityWebRequest.kHttpVerbPOST);
			// The JSON body is built from jIdLvBody with the join value and the remaining time,
			// and it is sent with the device ID and the access token as headers.
			request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new SelroLin.jIdLvBody(dgjoin, lefttime))));
			request.downloadHandler = new DownloadHandlerBuffer();
			request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
			request.SetRequestHeader("Access-Token", strAccessToken);
			request.SetRequestHeader("Content-Type", "application/json");

			// Wait while done
			yield return request.Send();

			// A transport error or an empty body disposes the request and retries; after the last
			// attempt it shows the network popup.
			if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
			{
				Debug.Log("Error: RecvDataFromServer");
				request.Dispose();

				if (i < I_RETRY)
				{
					continue;
				}
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_network"), -1, null, null);
				this.iDgJoin = -1;
				yield break;
			}

			string strResult = request.downloadHandler.text.Trim();
			request.Dispose();

			// The body is first read as a ReqError, and parse exceptions are ignored so that a
			// normal reply falls through to the next check.
			SelroLin.ReqError error = null;
			try
			{
				error = JsonUtility.FromJson<SelroLin.ReqError>(strResult);
			}
			catch
			{
			}

			if (error != null)
			{
				// Codes 4, 6 and 7 end at once without retry. Code 4 also signs out and opens a
				// popup whose button finishes the game. Any other nonzero code is retried until
				// the last attempt.
				if (error.errors != null && error.errors.code != 0)
				{
					switch (error.errors.code)
					{
						case 4:	// 다른기기 연결
							SignOut();
							gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"),
								new System.Action(gameUIMgr.GameFinish));
							this.iDgJoin = -1;
							yield break;
						case 7:
							gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nojoin"), -1, null, null, null, null);
							this.iDgJoin = -1;
							yield break;
						case 6:	// 파라미터 통신 오류
							gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null, null);
							this.iDgJoin = -1;
							yield break;
						default:
							if (i >= I_RETRY)
							{
								Debug.Log(strResult);
								gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
								this.iDgJoin = -1;
								yield break;
							}
							else
							{
								continue;
							}
					}
				}
			}

			// A reply with no error code must still parse as ErrorCodeMsg with code 0. Otherwise
			// it is retried, and after the last attempt it shows the reload popup.
			SelroLin.ErrorCodeMsg data = null;
			try
			{
				data = JsonUtility.FromJson<SelroLin.ErrorCodeMsg>(strResult);
			}
			catch (Exception e)
			{
				Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
				if (i < I_RETRY)
				{
					continue;
				}
				Debug.Log(strResult);
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
				this.iDgJoin = -1;
				yield break;
			}

			if (data == null || data.code != 0)
			{
				if (i < I_RETRY)
				{
					continue;
				}
				Debug.Log(strResult);
				gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
				this.iDgJoin = -1;
				yield break;
			}

			// success
			break;
		}

		// Reached only through the success break, because every failing path on the last attempt
		// exits with yield break.
		this.iDgJoin = 1;
	}

	protected void CalcBossStage(int iworldmap, long istage)
	{
		// The worldmap becomes 0-based, and the enemy set cycles through sEnemyList. With UnitType
		// 10 and 3 backgrounds, stage 25 gives (24 / 10) % 3 = 2, and stage 31 gives 0.
		iworldmap -= 1;
		iStageType = iworldmap % DataMgr.Instance.sEnemyList.Count;
		iStageBgType = (int)((istage - 1) / DataMgr.constData.STAGE_UnitType) % DataMgr.Instance.worldDataList[iworldmap].BGNames.Length;

		// A boss stage must also be a middle stage. With UnitMiddle 5 and UnitBoss 10, stage 15 is
		// middle only and stage 20 is both. With other values, a stage divisible by UnitBoss but
		// not by UnitMiddle is not a boss stage.
		bStageMiddle = istage % DataMgr.constData.STAGE_UnitMiddle == 0;
		if (bStageMiddle)
		{
			bStageBoss = istage % DataMgr.constData.STAGE_UnitBoss == 0;
		}
		else
		{
			bStageBoss = false;
		}
	}

	public void SetScenarioInfo()
	{
		// The next-scenario label is shown only when a scenario index exists and the player is on
		// their furthest worldmap. That worldmap must have scenario data with an entry at the
		// current index, and no long menu may be open. The table is repositioned after the text
		// changes.
		int iworldmap = DataMgr.playData.CurWorldmap - 1;
		int imaxworldmap = DataMgr.playData.MaxWorldmap - 1;
		if (DataMgr.Instance.iScenarioIndex < 0)
		{
			goNextScenario.SetActive(false);
			return;
		}
		// imaxworldmap > iworldmap means the player is replaying an earlier world, so no scenario
		// hint is shown.
		if (imaxworldmap > iworldmap || imaxworldmap >= DataMgr.Instance.scenarioDataWList.Count)
		{
			goNextScenario.SetActive(false);
			return;
		}
		if (DataMgr.Instance.iScenarioIndex >= DataMgr.Instance.scenarioDataWList[iworldmap].Count || gameUIMgr.IsLongMenu())
		{
			goNextScenario.SetActive(false);
			return;
		}

		goNextScenario.SetActive(true);
		this.lblNextScenario.text = string.Format("STAGE {0:0}", DataMgr.Instance.scenarioDataWList[iworldmap][DataMgr.Instance.iScenarioIndex].PostStage);

		this.tblNextScenario.repositionNow = true;
	}

	public void CheckScenario(int iworldmap, int imaxworldmap, long istage)
	{
		// Uses the same eligibility checks as SetScenarioInfo, then starts the indexed scenario
		// once the stage passes its PostStage. For example, with a PostStage of 50, stage 50 does
		// not trigger it and stage 51 does. Index mode skips any entry whose PostStage is not 0.
		iworldmap -= 1;
		imaxworldmap -= 1;
		if (DataMgr.Instance.iScenarioIndex < 0)
		{
			bScenarioPlay = false;
			return;
		}
		if (imaxworldmap > iworldmap || imaxworldmap >= DataMgr.Instance.scenarioDataWList.Count)
		{
			bScenarioPlay = false;
			return;
		}
		if (DataMgr.Instance.iScenarioIndex >= DataMgr.Instance.scenarioDataWList[iworldmap].Count)
		{
			bScenarioPlay = false;
			return;
		}

		if (gameUIMgr.IsIndex() && DataMgr.Instance.scenarioDataWList[iworldmap][DataMgr.Instance.iScenarioIndex].PostStage != 0)
		{
			bScenarioPlay = false;
			return;
		}

		if (istage > DataMgr.Instance.scenarioDataWList[iworldmap][DataMgr.Instance.iScenarioIndex].PostStage)
		{
			// The scenario index moves on and the stage data is saved only if PlayScenario reports
			// that the scenario started.
			if (advConnectMgr.PlayScenario(DataMgr.Instance.scenarioDataWList[iworldmap][DataMgr.Instance.iScenarioIndex].ScenarioName, false))
			{
				bScenarioPlay = true;

				DataMgr.Instance.CalcScenarioIndexNext();

				// Only the current world's stage data is saved here; ScenarioPlayEnd saves the
				// whole stageDatas collection.
				connectDBMgr.UpdateStageData(DataMgr.stageDatas[iworldmap], false);

				SetScenarioInfo();
			}
		}
	}

	public bool PlayCurScenario()
	{
		// The result is bScenarioPlay after the check, so it also stays true if a scenario started
		// earlier is still playing.
		CheckScenario(DataMgr.playData.CurWorldmap, DataMgr.playData.MaxWorldmap, DataMgr.playData.Stage);
		return bScenarioPlay;
	}

	public void ScenarioPlayEnd()
	{
		bScenarioPlay = false;

		connectDBMgr.UpdateStageData(DataMgr.stageDatas, false);
	}

	protected IEnumerator LoadEnemyData(int iworldmap, long istage, bool bmiddle, bool bboss)
	{
		// The list is reused across stages and cleared on each call. UnityEngine.Random.Range with
		// ints excludes the maximum, so boss stages get 9 to 12 normal enemies, middle stages 9 to
		// 11 and other stages 8 to 10. A boss stage then adds one middle and one boss, for 11 to
		// 14 entries.
		int icntyield = 0;

		if (sEnemyCurList == null)
		{
			sEnemyCurList = new List<SelroLin.sEnemyData>();
		}

		sEnemyCurList.Clear();
		if (bboss)
		{
            iEnemyCount = UnityEngine.Random.Range(9, 13);
		}
		else if (bmiddle)
		{
            iEnemyCount = UnityEngine.Random.Range(9, 12);
		}
		else
		{
            iEnemyCount = UnityEngine.Random.Range(8, 11);
		}

		// The stage gold is computed before the loop, because GetCurGold reads it for each enemy's
		// reward, and the shop's gold items are refreshed after it.
		DataMgr.Instance.CalcCurGold(istage);
		shopMgr.ReInitGoldItem();

		for (int i = 0; i < iEnemyCount; i++)
		{
			// Normal enemies are picked with replacement, so the same template can appear several
			// times.
			int index = UnityEngine.Random.Range(0, DataMgr.Instance.sEnemyList[iStageType].Normals.Count);

			SelroLin.sEnemyData data = new SelroLin.sEnemyData();
			data.Path = DataMgr.Instance.sEnemyList[iStageType].Normals[index].Path;
			data.StageType = iStageType;
			data.MType = 0;
			data.BType = DataMgr.Instance.sEnemyList[iStageType].Normals[index].BType;
			data.CType = DataMgr.Instance.sEnemyList[iStageType].Normals[index].CType;
			data.PType = DataMgr.Instance.sEnemyList[iStageType].Normals[index].PType;
			data.BaseAtk = DataMgr.Instance.sEnemyList[iStageType].Normals[index].BaseAtk;
			data.BaseDef = DataMgr.Instance.sEnemyList[iStageType].Normals[index].BaseDef;
			data.BaseHp = DataMgr.Instance.sEnemyList[iStageType].Normals[index].BaseHp;
			data.CrtRate = DataMgr.Instance.sEnemyList[iStageType].Normals[index].CrtRate;
			data.CrtPow = DataMgr.Instance.sEnemyList[iStageType].Normals[index].CrtPow;
			data.AvoidRate = DataMgr.Instance.sEnemyList[iStageType].Normals[index].AvoidRate;
			data.DamDec = DataMgr.Instance.sEnemyList[iStageType].Normals[index].DamDec;
			data.AtkTime = DataMgr.Instance.sEnemyList[iStageType].Normals[index].AtkTime;
			data.AtkRangeMin = DataMgr.Instance.sEnemyList[iStageType].Normals[index].AtkRangeMin;
			data.AtkRangeMax = DataMgr.Instance.sEnemyList[iStageType].Normals[index].AtkRangeMax;
			data.MoveSpd = DataMgr.Instance.sEnemyList[iStageType].Normals[index].MoveSpd;
			data.AtkCnt = DataMgr.Instance.sEnemyList[iStageType].Normals[index].AtkCnt;
			data.PassiveSkill = DataMgr.Instance.sEnemyList[iStageType].Normals[index].PassiveSkill;
			data.ActiveSkill = DataMgr.Instance.sEnemyList[iStageType].Normals[index].ActiveSkill;
			// Current stats scale from the base value by stage, MType (0 normal, 1 middle, 2 boss
			// as set here) and PType.
			data.CurAtk = DataMgr.Instance.CalcMonAtk(istage, data.BaseAtk, data.MType, data.PType);
			data.CurDef = DataMgr.Instance.CalcMonDef(istage, data.BaseDef, data.MType, data.PType);
			data.CurHp = DataMgr.Instance.CalcMonHp(istage, data.BaseHp, data.MType, data.PType);
			data.CurGold = DataMgr.Instance.GetCurGold(data.MType);
			sEnemyCurList.Add(data);

			icntyield++;
			if (icntyield >= I_YieldCnt)
			{
				icntyield = 0;
				yield return null;
			}
		}
		if (bboss)
		{
			// This loop runs exactly once. The middle and boss entries add no extra frame yields.
			for (int i = 0; i < 1; i++)
			{
				int index = UnityEngine.Random.Range(0, DataMgr.Instance.sEnemyList[iStageType].Middles.Count);

				SelroLin.sEnemyData data = new SelroLin.sEnemyData();
				data.Path = DataMgr.Instance.sEnemyList[iStageType].Middles[index].Path;
				data.StageType = iStageType;
				data.MType = 1;
				data.BType = DataMgr.Instance.sEnemyList[iStageType].Middles[index].BType;
				data.CType = DataMgr.Instance.sEnemyList[iStageType].Middles[index].CType;
				data.PType = DataMgr.Instance.sEnemyList[iStageType].Middles[index].PType;
				data.BaseAtk = DataMgr.Instance.sEnemyList[iStageType].Middles[index].BaseAtk;
				data.BaseDef = DataMgr.Instance.sEnemyList[iStageType].Middles[index].BaseDef;
				data.BaseHp = DataMgr.Instance.sEnemyList[iStageType].Middles[index].BaseHp;
				data.CrtRate = DataMgr.Instance.sEnemyList[iStageType].Middles[index].CrtRate;
				data.CrtPow = DataMgr.Instance.sEnemyList[iStageType].Middles[index].CrtPow;
				data.AvoidRate = DataMgr.Instance.sEnemyList[iStageType].Middles[index].AvoidRate;
				data.DamDec = DataMgr.Instance.sEnemyList[iStageType].Middles[index].DamDec;
				data.AtkTime = DataMgr.Instance.sEnemyList[iStageType].Middles[index].AtkTime;
				data.AtkRangeMin = DataMgr.Instance.sEnemyList[iStageType].Middles[index].AtkRangeMin;
				data.AtkRangeMax = DataMgr.Instance.sEnemyList[iStageType].Middles[index].AtkRangeMax;
				data.MoveSpd = DataMgr.Instance.sEnemyList[iStageType].Middles[index].MoveSpd;
				data.AtkCnt = DataMgr.Instance.sEnemyList[iStageType].Middles[index].AtkCnt;
				// Middle and boss enemies keep their passive skill only from stage ISTageAvailPasv
				// onward; normal enemies always keep theirs.
				if (istage >= DataMgr.constData.ISTageAvailPasv)
				{
					data.PassiveSkill = DataMgr.Instance.sEnemyList[iStageType].Middles[index].PassiveSkill;
				}
				else
				{
					data.PassiveSkill = -1;
				}
				data.ActiveSkill = DataMgr.Instance.sEnemyList[iStageType].Middles[index].ActiveSkill;
				data.CurAtk = DataMgr.Instance.CalcMonAtk(istage, data.BaseAtk, data.MType, data.PType);
				data.CurDef = DataMgr.Instance.CalcMonDef(istage, data.BaseDef, data.MType, data.PType);
				data.CurHp = DataMgr.Instance.CalcMonHp(istage, data.BaseHp, data.MType, data.PType);
				data.CurGold = DataMgr.Instance.GetCurGold(data.MType);
				sEnemyCurList.Add(data);
			}

			{
				SelroLin.sEnemyData data = new SelroLin.sEnemyData();
				data.Path = DataMgr.Instance.sEnemyList[iStageType].Boss.Path;
				data.StageType = iStageType;
				data.MType = 2;
				data.BType = DataMgr.Instance.sEnemyList[iStageType].Boss.BType;
				data.CType = DataMgr.Instance.sEnemyList[iStageType].Boss.CType;
				data.PType = DataMgr.Instance.sEnemyList[iStageType].Boss.PType;
				data.BaseAtk = DataMgr.Instance.sEnemyList[iStageType].Boss.BaseAtk;
				data.BaseDef = DataMgr.Instance.sEnemyList[iStageType].Boss.BaseDef;
				data.BaseHp = DataMgr.Instance.sEnemyList[iStageType].Boss.BaseHp;
				data.CrtRate = DataMgr.Instance.sEnemyList[iStageType].Boss.CrtRate;
				data.CrtPow = DataMgr.Instance.sEnemyList[iStageType].Boss.CrtPow;
				data.AvoidRate = DataMgr.Instance.sEnemyList[iStageType].Boss.AvoidRate;
				data.DamDec = DataMgr.Instance.sEnemyList[iStageType].Boss.DamDec;
				data.AtkTime = DataMgr.Instance.sEnemyList[iStageType].Boss.AtkTime;
				data.AtkRangeMin = DataMgr.Instance.sEnemyList[iStageType].Boss.AtkRangeMin;
				data.AtkRangeMax = DataMgr.Instance.sEnemyList[iStageType].Boss.AtkRangeMax;
				data.MoveSpd = DataMgr.Instance.sEnemyList[iStageType].Boss.MoveSpd;
				data.AtkCnt = DataMgr.Instance.sEnemyList[iStageType].Boss.AtkCnt;
				if (istage >= DataMgr.constData.ISTageAvailPasv)
				{
					data.PassiveSkill = DataMgr.Instance.sEnemyList[iStageType].Boss.PassiveSkill;
				}
				else
				{
					data.PassiveSkill = -1;
				}
				data.ActiveSkill = DataMgr.Instance.sEnemyList[iStageType].Boss.ActiveSkill;
				data.CurAtk = DataMgr.Instance.CalcMonAtk(istage, data.BaseAtk, data.MType, data.PType);
				data.CurDef = DataMgr.Instance.CalcMonDef(istage, data.BaseDef, data.MType, data.PType);
				data.CurHp = DataMgr.Instance.CalcMonHp(istage, data.BaseHp, data.MType, data.PType);
				data.CurGold = DataMgr.Instance.GetCurGold(data.MType);
				sEnemyCurList.Add(data);
			}
		}
		else if (bmiddle)
		{
			int index = UnityEngine.Random.Range(0, DataMgr.Instance.sEnemyList[iStageType].Middles.Count);

			SelroLin.sEnemyData data = new SelroLin.sEnemyData();
			data.Path = DataMgr.Instance.sEnemyList[iStageType].Middles[index].Path;
			data.StageType = iStageType;
			data.MType = 1;
			data.BType = DataMgr.Instance.sEnemyList[iStageType].Middles[index].BType;
			data.CType = DataMgr.Instance.sEnemyList[iStageType].Middles[index].CType;
			data.PType = DataMgr.Instance.sEnemyList[iStageType].Middles[index].PType;
			data.BaseAtk = DataMgr.Instance.sEnemyList[iStageType].Middles[index].BaseAtk;
			data.BaseDef = DataMgr.Instance.sEnemyList[iStageType].Middles[index].BaseDef;
			data.BaseHp = DataMgr.Instance.sEnemyList[iStageType].Middles[index].BaseHp;
			data.CrtRate = DataMgr.Instance.sEnemyList[iStageType].Middles[index].CrtRate;
			data.CrtPow = DataMgr.Instance.sEnemyList[iStageType].Middles[index].CrtPow;
			data.AvoidRate = DataMgr.Instance.sEnemyList[iStageType].Middles[index].AvoidRate;
			data.DamDec = DataMgr.Instance.sEnemyList[iStageType].Middles[index].DamDec;
			data.AtkTime = DataMgr.Instance.sEnemyList[iStageType].Middles[index].AtkTime;
			data.AtkRangeMin = DataMgr.Instance.sEnemyList[iStageType].Middles[index].AtkRangeMin;
			data.AtkRangeMax = DataMgr.Instance.sEnemyList[iStageType].Middles[index].AtkRangeMax;
			data.MoveSpd = DataMgr.Instance.sEnemyList[iStageType].Middles[index].MoveSpd;
			data.AtkCnt = DataMgr.Instance.sEnemyList[iStageType].Middles[index].AtkCnt;
			if (istage >= DataMgr.constData.ISTageAvailPasv)
			{
				data.PassiveSkill = DataMgr.Instance.sEnemyList[iStageType].Middles[index].PassiveSkill;
			}
			else
			{
				data.PassiveSkill = -1;
			}
			data.ActiveSkill = DataMgr.Instance.sEnemyList[iStageType].Middles[index].ActiveSkill;
			data.CurAtk = DataMgr.Instance.CalcMonAtk(istage, data.BaseAtk, data.MType, data.PType);
			data.CurDef = DataMgr.Instance.CalcMonDef(istage, data.BaseDef, data.MType, data.PType);
			data.CurHp = DataMgr.Instance.CalcMonHp(istage, data.BaseHp, data.MType, data.PType);
			data.CurGold = DataMgr.Instance.GetCurGold(data.MType);
			sEnemyCurList.Add(data);
		}
		spawnFriendly.StageType = iStageType;
		// The friendly spawn HP is computed with PType 0, and the enemy spawn copies it, so both
		// spawns have equal HP on normal stages.
		spawnFriendly.CurHp = DataMgr.Instance.CalcMonHp(istage, spawnFriendly.BaseHp, spawnFriendly.MType, 0);
		spawnFriendly.CurGold = 0;

		spawnEnemy.StageType = iStageType;
		spawnEnemy.CurHp = spawnFriendly.CurHp;
		spawnEnemy.CurGold = 0;
	}

	protected IEnumerator LoadEnemyDgData(int idgtype, int idgdiff)
	{
		// Dungeon enemies come in three consecutive groups. For counts [3, 2, 1], entries 0 to 2
		// use arEnemyIndex[0], 3 to 4 use [1] and 5 uses [2]. Indexes outside dgEnemyList are
		// skipped. Both spawns are reset first and then set from the weakest enemy.
		int icntyield = 0;

		if (sEnemyDgList == null)
		{
			sEnemyDgList = new List<SelroLin.sEnemyData>();
		}

		sEnemyDgList.Clear();

		spawnFriendly.StageType = 0;
		spawnFriendly.CurHp = 0;
		spawnFriendly.CurGold = 0;

		spawnEnemy.StageType = 0;
		spawnEnemy.CurDef = 0;
		spawnEnemy.CurHp = 0;
		spawnEnemy.CurGold = 0;

		int itotalcnt = (DataMgr.Instance.dungeonDataWList[idgtype][idgdiff].arEnemyCnt[0] +
			DataMgr.Instance.dungeonDataWList[idgtype][idgdiff].arEnemyCnt[1] +
			DataMgr.Instance.dungeonDataWList[idgtype][idgdiff].arEnemyCnt[2]);
		int ifirstcnt = DataMgr.Instance.dungeonDataWList[idgtype][idgdiff].arEnemyCnt[0];
		int isecondcnt = DataMgr.Instance.dungeonDataWList[idgtype][idgdiff].arEnemyCnt[0] + DataMgr.Instance.dungeonDataWList[idgtype][idgdiff].arEnemyCnt[1];
		for (int i = 0; i < itotalcnt; i++)
		{
			int index = 0;
			if (i < ifirstcnt)
			{
				index = DataMgr.Instance.dungeonDataWList[idgtype][idgdiff].arEnemyIndex[0];
			}
			else if (i < isecondcnt)
			{
				index = DataMgr.Instance.dungeonDataWList[idgtype][idgdiff].arEnemyIndex[1];
			}
			else
			{
				index = DataMgr.Instance.dungeonDataWList[idgtype][idgdiff].arEnemyIndex[2];
			}

			// A skipped index adds no enemy and does not advance the yield counter.
			if (index < 0 || index >= DataMgr.Instance.dgEnemyList.Length)
			{
				continue;
			}

			SelroLin.sEnemyData data = new SelroLin.sEnemyData();
			data.Path = DataMgr.Instance.dgEnemyList[index].Path;
			data.StageType = 0;
			data.MType = DataMgr.Instance.dgEnemyList[index].MType;
			data.BType = DataMgr.Instance.dgEnemyList[index].BType;
			data.CType = DataMgr.Instance.dgEnemyList[index].CType;
			data.PType = DataMgr.Instance.dgEnemyList[index].PType;
			data.BaseAtk = DataMgr.Instance.dgEnemyList[index].BaseAtk;
			data.BaseDef = DataMgr.Instance.dgEnemyList[index].BaseDef;
			data.BaseHp = DataMgr.Instance.dgEnemyList[index].BaseHp;
			data.CrtRate = DataMgr.Instance.dgEnemyList[index].CrtRate;
			data.CrtPow = DataMgr.Instance.dgEnemyList[index].CrtPow;
			data.AvoidRate = DataMgr.Instance.dgEnemyList[index].AvoidRate;
			data.DamDec = DataMgr.Instance.dgEnemyList[index].DamDec;
			data.AtkTime = DataMgr.Instance.dgEnemyList[index].AtkTime;
			data.AtkRangeMin = DataMgr.Instance.dgEnemyList[index].AtkRangeMin;
			data.AtkRangeMax = DataMgr.Instance.dgEnemyList[index].AtkRangeMax;
			data.MoveSpd = DataMgr.Instance.dgEnemyList[index].MoveSpd;
			data.AtkCnt = DataMgr.Instance.dgEnemyList[index].AtkCnt;
			// Every enemy in a dungeon gets the dungeon's SubType as its passive skill, whatever
			// its template holds.
			data.PassiveSkill = DataMgr.Instance.dungeonDataWList[idgtype][idgdiff].SubType;
			data.ActiveSkill = DataMgr.Instance.dgEnemyList[index].ActiveSkill;
			data.CurAtk = DataMgr.Instance.CalcDgMonStat(idgdiff, data.BaseAtk);
			data.CurDef = DataMgr.Instance.CalcDgMonStat(idgdiff, data.BaseDef);
			data.CurHp = DataMgr.Instance.CalcDgMonStat(idgdiff, data.BaseHp);
			data.CurGold = 0;

			sEnemyDgList.Add(data);

			// Tracks the lowest enemy HP; the zero check lets the first enemy set it. For HPs 500,
			// 300 and 800 the result is 300.
			if (spawnEnemy.CurHp.IsZero || spawnEnemy.CurHp > data.CurHp)
			{
				spawnEnemy.CurHp = data.CurHp;
			}

			icntyield++;
			if (icntyield >= I_YieldCnt)
			{
				icntyield = 0;
				yield return null;
			}
		}

		// The lowest enemy HP is scaled by AddHpSpawnDg, and the friendly spawn copies the result
		// so both sides match.
		spawnEnemy.CurHp = BigInteger.MultiplyFloat(spawnEnemy.CurHp, DataMgr.constData.AddHpSpawnDg);
		spawnFriendly.CurHp = spawnEnemy.CurHp;
	}

	protected IEnumerator LoadEnemyPvpData(long ipvpreinavr, int ipvpaddstaravr, int ipvpbasestaravr)
	{
		// Builds eight distinct opponents around the friendly averages. Their rebirth steps and
		// base stars are drawn from clamped ranges, and their summed deviation from the averages
		// goes to pvpMgr.SetEnemyPointRank.
		int icntyield = 0;

		if (sEnemyPvpList == null)
		{
			sEnemyPvpList = new List<SelroLin.sCharData>();
		}

		sEnemyPvpList.Clear();

		spawnFriendly.StageType = 0;
		spawnFriendly.CurHp = 0;
		spawnFriendly.CurGold = 0;

		spawnEnemy.StageType = 0;
		spawnEnemy.CurDef = 0;
		spawnEnemy.CurHp = 0;
		spawnEnemy.CurGold = 0;

		int ireinmin = 0, ireinmax = 0;
		// The comparison is done in long arithmetic, so an average near int.MaxValue gives the
		// range [MaxValue - 10, MaxValue) and does not overflow. Otherwise, an average of 50 gives
		// Random.Range(40, 81), which yields 40 to 80. An average of 5 raises the minimum to 1.
		if (ipvpreinavr + 31 > int.MaxValue)
		{
			ireinmin = int.MaxValue - 10;
			ireinmax = int.MaxValue;
		}
		else
		{
			ireinmin = (int)ipvpreinavr - 10;
			ireinmax = (int)ipvpreinavr + 31;
		}
		if (ireinmin < 1)
		{
			ireinmin = 1;
		}
		int istarmin = ipvpaddstaravr - 1;
		if (istarmin < 0)
		{
			istarmin = 0;
		}
		int istarmax = ipvpaddstaravr + 2;
		// Base stars stay within 2 to 6, because the maximum is capped at 7 and is exclusive. An
		// average of 4 gives 3 to 5, an average of 1 gives only 2, and an average of 6 gives 5 or
		// 6.
		int ibasestarmin = ipvpbasestaravr - 1;
		if (ibasestarmin < 2)
		{
			ibasestarmin = 2;
		}
		int ibasestarmax = ipvpbasestaravr + 2;
		if (ibasestarmax > 7)
		{
			ibasestarmax = 7;
		}

		// Removing each picked index from the list means the eight picks are distinct, so
		// charDataList needs at least eight entries; with fewer, indexing the emptied list throws.
		List<int> indexlist = new List<int>();
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			indexlist.Add(i);
		}
		long addrein = 0;
		int addstar = 0;
		for (int i = 0; i < 8; i++)
		{
			int irand = UnityEngine.Random.Range(0, indexlist.Count);
			int index = indexlist[irand];
			indexlist.RemoveAt(irand);

			SelroLin.sCharData data = new SelroLin.sCharData();
			data.ID = DataMgr.Instance.charDataList[index].ID;
			data.Path = DataMgr.Instance.charDataList[index].Path;
			data.BType = DataMgr.Instance.charDataList[index].BType;
			data.WType = DataMgr.Instance.charDataList[index].WType;
			data.CType = DataMgr.Instance.charDataList[index].CType;
			data.PType = DataMgr.Instance.charDataList[index].PType;
			data.BaseAtk = DataMgr.Instance.charDataList[index].BaseAtk;
			data.BaseDef = DataMgr.Instance.charDataList[index].BaseDef;
			data.BaseHp = DataMgr.Instance.charDataList[index].BaseHp;
			data.CrtRate = DataMgr.Instance.charDataList[index].CrtRate;
			data.CrtPow = DataMgr.Instance.charDataList[index].CrtPow;
			data.AvoidRate = DataMgr.Instance.charDataList[index].AvoidRate;
			data.DamDec = DataMgr.Instance.charDataList[index].DamDec;
			data.AtkTime = DataMgr.Instance.charDataList[index].AtkTime;
			data.AtkRange = DataMgr.Instance.charDataList[index].AtkRange;
			data.MoveSpd = DataMgr.Instance.charDataList[index].MoveSpd;
			data.AtkCnt = DataMgr.Instance.charDataList[index].AtkCnt;
			data.PassiveSkill = DataMgr.Instance.charDataList[index].PassiveSkill;
			data.ActiveSkill = DataMgr.Instance.charDataList[index].ActiveSkill;
			data.KanoSkill = DataMgr.Instance.charDataList[index].KanoSkill;
			data.BaseStar = UnityEngine.Random.Range(ibasestarmin, ibasestarmax);
			data.Level = 1;
			data.ReinStep = UnityEngine.Random.Range(ireinmin, ireinmax);
			// The added-star average is added to the base star and capped at 6. For example, base
			// 5 with an average of 3 gives 8, which becomes 6.
			data.CurStar = data.BaseStar + ipvpaddstaravr;
			if (data.CurStar > 6)
			{
				data.CurStar = 6;
			}
			data.PasvLevel = 1;
			data.ActvLevel = 1;
			data.KanoLevel = 1;

			data.CurAtk = DataMgr.Instance.CalcCharAtk(data.BaseAtk, 1, data.ReinStep, data.BaseStar, data.CurStar);
			data.CurDef = DataMgr.Instance.CalcCharDef(data.BaseDef, 1, data.ReinStep, data.BaseStar, data.CurStar);
			data.CurHp = DataMgr.Instance.CalcCharHp(data.BaseHp, 1, data.ReinStep, data.BaseStar, data.CurStar);

			sEnemyPvpList.Add(data);
			// Sums of the signed deviations from the friendly averages. For example, with an
			// average of 50 and picks of 60 and 45, addrein is 10 + (-5) = 5.
			addrein += data.ReinStep - ipvpreinavr;
			addstar += data.BaseStar - ipvpbasestaravr;

			// The enemy spawn tracks the strongest opponent's HP, starting from the 0 set above.
			if (spawnEnemy.CurHp < data.CurHp)
			{
				spawnEnemy.CurHp = data.CurHp;
			}

			icntyield++;
			if (icntyield >= I_YieldCnt)
			{
				icntyield = 0;
				yield return null;
			}
		}

		// The friendly spawn takes the highest HP on the player's PvP team, without scaling. Only
		// the enemy spawn is multiplied by AddHpSpawn, so the two can differ.
		for (int i = 0; i < pvpMgr.GetPvpCharList().Count; i++)
		{
			if (spawnFriendly.CurHp < pvpMgr.GetPvpCharList()[i].CurHp)
			{
				spawnFriendly.CurHp = pvpMgr.GetPvpCharList()[i].CurHp;
			}
		}
		spawnEnemy.CurHp = BigInteger.MultiplyFloat(spawnEnemy.CurHp, DataMgr.constData.AddHpSpawn);
		this.pvpMgr.SetEnemyPointRank(addrein, addstar);
	}

	private void SignOut()
	{
		// Signs out of the default Firebase auth instance if one exists, then resets the saved
		// preferences through Global.ResetPrefs.
		FirebaseAuth auth = FirebaseAuth.DefaultInstance;
		if (auth != null)
			auth.SignOut();

		Global.ResetPrefs();
	}
	#endregion
}
