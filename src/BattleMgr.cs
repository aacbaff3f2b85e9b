/*
 * Runs the battle scene. Awake builds fixed pools of characters, HP bars, bullets, floating labels
 * and gold drops under the scene's visible parent transforms, and Start finishes setup by finding
 * cameras and setting bInit. Once bInit and bBattle are both true, Update counts down a spawn
 * timer and calls SpawnChar each time it runs out. LateUpdate keeps the camera on v3MidPos, the
 * front-most point fed in by SetFrontPos and SetFrontEnemyPos, unless MoveCam has taken over for a
 * set time. The public Update* methods let UI code push changed stats into a pooled friendly
 * character by slot index.
 */
using UnityEngine;
using System.Collections.Generic;
using ScottGarland;

public partial class BattleMgr : MonoBehaviour
{
	/// <summary>
	/// Team ids passed to CharFSM.SetTeam: friendly slots get 0 and enemy slots get 1.
	/// </summary>
	public const int TEAM_FRIENDLY = 0;
	public const int TEAM_ENEMY = 1;
	/// <summary>
	/// Pool sizes are 9 friendly slots and 20 enemy slots. The +1 makes room for the slot at
	/// I_SpawnFriendly (8) or I_SpawnEnemy (19), which is the last slot of each pool.
	/// </summary>
	protected const int I_CHAR_CREATE = 8 + 1;
	protected const int I_MON_CREATE = 19 + 1;
	/// <summary>
	/// Each floating-label pool (damage, miss and heal per team, plus skill) holds 32 entries.
	/// </summary>
	protected const int I_LBL_CREATE = 32;
	/// <summary>
	/// The slot at this index is set up unable to move or attack, with SetTop(true) and
	/// SetSubInc(false), unlike every other slot of its pool.
	/// </summary>
	protected const int I_SpawnFriendly = 8;
	protected const int I_SpawnEnemy = 19;
	protected const int I_YieldCnt = 1;
	/// <summary>
	/// Starting value of fKanoTick in seconds. Update counts it down to zero or just below and then
	/// leaves it.
	/// </summary>
	protected const float F_KANO_TIME = 5f;
	/// <summary>
	/// Left and right x values that Start uses to place the friendly and enemy special-death
	/// particles.
	/// </summary>
	public const float FPOS_LEFT_X = -0.65f;
	public const float FPOS_RIGHT_X = 0.65f;
	/// <summary>
	/// Start uses this value for both y and z of the death particle positions.
	/// </summary>
	protected const float FPOS_SPAWN_Y = 0.061f;
	protected const float FPOS_YMin = -0.09f;
	protected const float FPOS_YMax = 0.06f;
	protected int iBefSpawnFriendly = -1;
	protected int iBefSpawnEnemy = -1;

	// ------------------------------------------------------------------------
	[Header("Manager Component")]
	[SerializeField] protected GameMgr gameMgr;
	[SerializeField] protected DungeonMgr dungeonMgr;
	[SerializeField] protected PvpMgr pvpMgr;
	[SerializeField] protected IVCameraController camController;

	// ------------------------------------------------------------------------
	[Space(5f)]
	[Header("Battle Scene")]
	public GameObject prfChar;
	public GameObject prfBullet;
	public GameObject prfFriendlyHpBar;
	public GameObject prfEnemyHpBar;
	public GameObject prfFriendlyDamage;
	public GameObject prfFriendlyMiss;
	public GameObject prfFriendlyHeal;
	public GameObject prfEnemyDamage;
	public GameObject prfEnemyMiss;
	public GameObject prfEnemyHeal;
	public GameObject prfSkill;
	public GameObject prfDropGold;
	public Transform trfCharVisible;
	public Transform trfBulletVisible;
	public Transform trfHpBarVisible;
	public Transform trfDamageVisible;
	public Transform trfDropItemVisible;
	public Camera gameCamera;
	public Camera uiCamera;

	// ------------------------------------------------------------------------
	[Space(5f)]
	[Header("Skill")]
	public AudioSource asSkillAtkInc;
	public AudioSource asSkillDefInc;
	[SerializeField] protected SkillController[] skillLightning = null;
	[SerializeField] protected SkillController[] skillTripleLaser = null;
	[SerializeField] protected SkillController[] skillCarrotBomb = null;
	[SerializeField] protected SkillController[] skillUncleanProtect = null;
	[SerializeField] protected SkillController[] skillDeathScythe = null;
	[SerializeField] protected SkillController[] skillWrathOfGod = null;
	[SerializeField] protected SkillController[] skillHeadShot = null;
	[SerializeField] protected SkillController[] skillVitalSong = null;
	[SerializeField] protected SkillController[] skillVitalSea = null;
	[SerializeField] protected SkillController[] skillCallAngel = null;
	[SerializeField] protected SkillController[] skillSurpriseAttack = null;
	[SerializeField] protected SkillController[] skillSwordWave = null;
	[SerializeField] protected SkillController[] skillDivineJudge = null;
	[SerializeField] protected SkillController[] skillFlameExplos = null;
	[SerializeField] protected SkillController[] skillBoundShot = null;
	[SerializeField] protected SkillController[] skillFreezShot = null;
	[SerializeField] protected SkillController[] skillPhotonShot = null;
	[SerializeField] protected SkillController[] skillPenetBeam = null;
	[SerializeField] protected SkillController[] skillSpearRetribute = null;
	[SerializeField] protected SkillController[] skillElecStorm = null;
	[SerializeField] protected SkillController[] skillDeclareDeath = null;
	[SerializeField] protected SkillController[] skillLavaErupt = null;
	[SerializeField] protected SkillController[] skillThrowing = null;
	[SerializeField] protected SkillController[] skillCutting = null;
	[SerializeField] protected SkillController[] skillNoise = null;
	[SerializeField] protected SkillController[] skillContFiring = null;
	[SerializeField] protected SkillController[] skillChargeLaser = null;
	[SerializeField] protected SkillController[] skillWield = null;
	[SerializeField] protected SkillController[] skillDeepPoke = null;
	[SerializeField] protected SkillController[] skillDeathGrip = null;
	[SerializeField] protected SkillController[] skillSawWave = null;
	[SerializeField] protected SkillController[] skillDamSwing = null;
	[SerializeField] protected SkillController[] skillIceBomb = null;
	[SerializeField] protected SkillController[] skillFlashExplos = null;
	[SerializeField] protected SkillController[] skillTerror = null;
	[SerializeField] protected SkillController[] skillSwing = null;
	[SerializeField] protected SkillController[] skillFlameAmulet = null;
	[SerializeField] protected SkillController[] skillCruelWield = null;
	[SerializeField] protected SkillController[] skillSummDagger = null;
	[SerializeField] protected SkillController[] skillFireShot = null;
	[SerializeField] protected SkillController[] skillMagicExplos = null;
	[SerializeField] protected SkillController[] skillPlayer = null;
	protected bool bInit;

	/// <summary>
	/// Point the camera follows in LateUpdate. SetFrontPos only pushes it right and
	/// SetFrontEnemyPos only pushes it left, and nothing here moves it back toward Vector3.zero.
	/// </summary>
	protected Vector3 v3MidPos = Vector3.zero;
	protected float fKanoTick = F_KANO_TIME;

	protected System.Collections.Generic.List<BigInteger> biGoldList;
	protected GameObject[] arFriendlyGo;
	protected CharFSM[] arFriendlyChar;
	protected GameObject[] arFriendlyGoHpBar;
	protected HpBar[] arFriendlyHpBar;
	protected GameObject[] arFriendlyDamageGo;
	protected Transform[] arFriendlyDamageTrf;
	protected LblEffect[] arFriendlyDamage;
	protected GameObject[] arFriendlySubGo;
	protected Transform[] arFriendlySubTrf;
	protected LblEffect[] arFriendlySub;
	protected GameObject[] arFriendlyHealGo;
	protected Transform[] arFriendlyHealTrf;
	protected LblEffect[] arFriendlyHeal;
	
	[SerializeField] protected ParticleSystem ptcFriendlySpDie;
	
	protected GameObject[] arEnemyGo;
	protected CharFSM[] arEnemyChar;
	protected GameObject[] arEnemyGoHpBar;
	protected HpBar[] arEnemyHpBar;
	protected GameObject[] arEnemyDamageGo;
	protected Transform[] arEnemyDamageTrf;
	protected LblEffect[] arEnemyDamage;
	protected GameObject[] arEnemySubGo;
	protected Transform[] arEnemySubTrf;
	protected LblEffect[] arEnemySub;
	protected GameObject[] arEnemyHealGo;
	protected Transform[] arEnemyHealTrf;
	protected LblEffect[] arEnemyHeal;
	
	[SerializeField] protected ParticleSystem ptcEnemySpDie;

	protected GameObject[] arSkillGo;
	protected Transform[] arSkillTrf;
	protected LblEffect[] arSkill;

	protected GameObject[] arDropGoldGo;
	protected DropItem[] arDropGold;

	/// <summary>
	/// Holds the 58 bullets from CreateBullet; unlike the other pools, they are not deactivated
	/// there.
	/// </summary>
	protected BulletController[] arBulletCtrl;
	
	[SerializeField] AudioSource[] arAsBattle = null;
	protected bool bSetData;
	protected int iFriendlyCnt;
	protected int iEnemyCnt;
	protected int iFriendlyCurMax;
	protected int iEnemyCurMax;
	protected int iFriendlySpawn;
	protected int iEnemySpawn;
	protected Dictionary<int, int> charIDIndexDic;
	protected Dictionary<int, int> charIndexIDDic;
	protected List<int> iFriendlyDeath;
	protected List<int> iEnemyDeath;
	
	/// <summary>
	/// Awake gives the friendly side 2 spawn lists and the enemy side 3, each starting empty.
	/// </summary>
	protected List<int>[] arIFriendlySpawnList;
	protected List<int>[] arIEnemySpawnList;

	/// <summary>
	/// Seconds until Update next calls SpawnChar. If nothing sets it before a battle starts, its
	/// default of 0 makes the first battle frame spawn at once.
	/// </summary>
	protected float fSpawnTick;

	/// <summary>
	/// Gates Update together with bInit; while it is false, no spawning and no fKanoTick countdown
	/// happen.
	/// </summary>
	protected bool bBattle;
	protected bool bResetSkill;
	protected bool bDungeon;
	protected bool bPvp;
	protected float fForceImprFriendly;
	protected float fForceImprEnemy;
	protected bool bAllDamZero;
	/// <summary>
	/// While true, LateUpdate stops following v3MidPos. MoveCam sets it and EndMoveCam clears it.
	/// </summary>
	protected bool bMoveCam;

	protected BigInteger[] biFriendlyDealList;
	protected BigInteger biFriendlyDealBest;
	protected BigInteger biFriendlyTeamHpTotal;
	protected BigInteger biEnemyTeamHpTotal;
	protected BigInteger biFriendlyTeamHpCur;
	protected BigInteger biEnemyTeamHpCur;

	protected AudioClip[] arAcVoiceBattle;
	protected AudioClip[] arAcVoiceSkill;

	[SerializeField] private UILabel lblLog = null;
	[SerializeField] private UILabel lblLogSub = null;
	
	
	/// <summary>
	/// Builds every pool before any Start runs. The Create calls read the prefab and parent fields,
	/// so those must be assigned in the Inspector. bInit stays false until Start, so Update does
	/// nothing in between.
	/// </summary>
	protected void Awake()
	{
		bInit = false;

		biGoldList = new List<BigInteger>();
		charIDIndexDic = new Dictionary<int, int>();
		charIndexIDDic = new Dictionary<int, int>();
		iFriendlyDeath = new List<int>();
		iEnemyDeath = new List<int>();

		// Eight BigInteger deal totals, each starting at zero, alongside the best-deal and team HP
		// totals below.
		biFriendlyDealList = new BigInteger[8];
		for(int i=0; i<8; ++i)
		{
			biFriendlyDealList[i] = new BigInteger(0l);
		}
		biFriendlyDealBest = new BigInteger(0l);
		biFriendlyTeamHpTotal = new BigInteger(0l);
		biEnemyTeamHpTotal = new BigInteger(0l);
		biFriendlyTeamHpCur = new BigInteger(0l);
		biEnemyTeamHpCur = new BigInteger(0l);

		CreateFriendly();
		CreateEnemy();
		CreateBullet();
		CreateDamage();
		CreateMiss();
		CreateHeal();
		CreateSkill();
		CreateDropGold();

		// Eight voice clip slots each for battle and skill voices, left empty here.
		arAcVoiceBattle = new AudioClip[8];
		arAcVoiceSkill = new AudioClip[8];

		arIFriendlySpawnList = new List<int>[2];
		for(int i=0; i<arIFriendlySpawnList.Length; ++i)	arIFriendlySpawnList[i] = new List<int>();

		arIEnemySpawnList = new List<int>[3];
		for(int i=0; i<arIEnemySpawnList.Length; ++i)	arIEnemySpawnList[i] = new List<int>();
	}

	/// <summary>
	/// Falls back to finding cameras by layer: the game camera by the layer of trfCharVisible and
	/// the UI camera by that of trfDamageVisible. Both parents must therefore sit on layers some
	/// camera renders.
	/// </summary>
	protected void Start()
	{
		if(gameCamera == null)	gameCamera = NGUITools.FindCameraForLayer(trfCharVisible.gameObject.layer);

		if(uiCamera == null)	uiCamera = NGUITools.FindCameraForLayer(trfDamageVisible.gameObject.layer);

		// Only after this does Update start running its timers.
		bInit = true;

		// Places the friendly particle at x -0.65 and the enemy one at x 0.65, both at 0.061 for y
		// and z.
		ptcFriendlySpDie.transform.localPosition = new Vector3(FPOS_LEFT_X, FPOS_SPAWN_Y, FPOS_SPAWN_Y);
		ptcEnemySpDie.transform.localPosition = new Vector3(FPOS_RIGHT_X, FPOS_SPAWN_Y, FPOS_SPAWN_Y);
	}

	/// <summary>
	/// Per-frame timers, active only after Start and while a battle runs.
	/// </summary>
	void Update()
	{
		if(!bInit || !bBattle)	return;

		fSpawnTick -= Time.deltaTime;
		if(fSpawnTick <= 0f)
		{
			// The reset discards any overshoot. With 0.01 s left and a 0.016 s frame, the next
			// wait is the full BTL_Spawn, not BTL_Spawn minus 0.006.
			fSpawnTick = DataMgr.constData.BTL_Spawn;

			SpawnChar();
		}

		// Counts down only while positive, so it stops on the first frame that takes it to zero or
		// below; for example, 0.01 minus 0.016 leaves -0.006.
		if(fKanoTick > 0f)
		{
			fKanoTick -= Time.deltaTime;
		}
	}

	/// <summary>
	/// Runs after all Update calls, so the camera uses the front position set during this frame. It
	/// passes false to UpdatePosition, whereas MoveCam passes true.
	/// </summary>
	void LateUpdate()
	{
		if(bMoveCam)	return;

		camController.UpdatePosition(v3MidPos, false);
	}

	/// <summary>
	/// Keeps the rightmost point reported. With v3MidPos.x at 0.2, a position at x 0.3 replaces the
	/// whole vector, while x 0.1 is ignored.
	/// </summary>
	public void SetFrontPos(Vector3 v3worldpos)
	{
		if(v3MidPos.x < v3worldpos.x)	v3MidPos = v3worldpos;
	}

	/// <summary>
	/// Mirror of SetFrontPos that accepts only positions further left. With v3MidPos.x at 0.2, x
	/// 0.1 replaces it and x 0.3 does not.
	/// </summary>
	public void SetFrontEnemyPos(Vector3 v3worldpos)
	{
		if(v3MidPos.x > v3worldpos.x)	v3MidPos = v3worldpos;
	}

	/// <summary>
	/// Sends the camera to a fixed point and pauses the follow in LateUpdate for fendtime seconds.
	/// After that, Invoke calls EndMoveCam by its string name, so renaming that method would stop
	/// the flag from clearing.
	/// </summary>
	public void MoveCam(Vector3 v3worldpos, float fendtime)
	{
		bMoveCam = true;

		camController.UpdatePosition(v3worldpos, true);

		Invoke("EndMoveCam", fendtime);
	}

	public void EndMoveCam()
	{
		bMoveCam = false;
	}

	/// <summary>
	/// 1 focuses the friendly slot at index 8 and 2 the enemy slot at index 19, the two spawn
	/// slots. Any other value calls UnmoveCam.
	/// </summary>
	public void MoveCamForce(int imove)
	{
		if(imove == 1)	camController.MoveCam(arFriendlyChar[I_SpawnFriendly].GetPosition());
		else if(imove == 2)	camController.MoveCam(arEnemyChar[I_MON_CREATE-1].GetPosition());
		else	camController.UnmoveCam();
	}

	//인게임 UI상에 표시되는 스킬 사용 버튼 가능여부 리턴 함수
	public bool IsAvailPlayerSkill()
	{
		// The UI button is enabled only during a battle with at least two friendly characters
		// counted.
		return bBattle && iFriendlyCnt > 1;
	}

	#region Create & Init
	/// <summary>
	/// Creates the 9 friendly slots, each paired with an HP bar linked both ways: the bar targets
	/// the character's HP transform and the character keeps the bar. Names run from Friendly_00 to
	/// Friendly_08, and every character and bar is left inactive.
	/// </summary>
	protected void CreateFriendly()
	{
		arFriendlyGo = new GameObject[I_CHAR_CREATE];
		arFriendlyChar = new CharFSM[I_CHAR_CREATE];
		arFriendlyGoHpBar = new GameObject[I_CHAR_CREATE];
		arFriendlyHpBar = new HpBar[I_CHAR_CREATE];
		for(int i = 0; i < I_CHAR_CREATE; i++)
		{
			arFriendlyGo[i] = Instantiate(prfChar, trfCharVisible);
			arFriendlyGo[i].name = string.Format("Friendly_{0:00}", i);
			arFriendlyGo[i].tag = "Friendly";
			arFriendlyGo[i].transform.localScale = Vector3.one;
			arFriendlyGo[i].transform.position = Vector3.zero;
			arFriendlyChar[i] = arFriendlyGo[i].GetComponent<CharFSM>();
			arFriendlyChar[i].SetBattleMgr(this);
			arFriendlyChar[i].SetIndex(i);
			arFriendlyChar[i].SetTeam(TEAM_FRIENDLY);
			// Slot 8 gets false for both moving and attacking; every other slot gets true.
			arFriendlyChar[i].SetCanMove(i != I_SpawnFriendly);
			arFriendlyChar[i].SetCanAttack(i != I_SpawnFriendly);

			if(i == I_SpawnFriendly)
			{
				arFriendlyChar[i].SetSubInc(false);
				arFriendlyChar[i].SetTop(true);
			}
			else
			{
				arFriendlyChar[i].SetSubInc(true);
				arFriendlyChar[i].SetTop(false);
			}

			arFriendlyGoHpBar[i] = Instantiate(prfFriendlyHpBar, trfHpBarVisible);
			arFriendlyGoHpBar[i].name = string.Format("FriendlyHp_{0:00}", i);
			arFriendlyGoHpBar[i].transform.localScale = Vector3.one;
			arFriendlyGoHpBar[i].transform.position = Vector3.zero;
			arFriendlyHpBar[i] = arFriendlyGoHpBar[i].GetComponent<HpBar>();
			arFriendlyHpBar[i].target = arFriendlyChar[i].GetHpTrf();
			arFriendlyChar[i].goHpBar = arFriendlyGoHpBar[i];
			arFriendlyChar[i].hpBar = arFriendlyHpBar[i];

			arFriendlyGo[i].SetActive(false);
			arFriendlyGoHpBar[i].SetActive(false);
		}
	}
	/// <summary>
	/// Same setup as CreateFriendly for 20 enemy slots named Enemy_00 to Enemy_19, with slot 19 as
	/// the one that cannot move or attack.
	/// </summary>
	protected void CreateEnemy()
	{
		arEnemyGo = new GameObject[I_MON_CREATE];
		arEnemyChar = new CharFSM[I_MON_CREATE];
		arEnemyGoHpBar = new GameObject[I_MON_CREATE];
		arEnemyHpBar = new HpBar[I_MON_CREATE];
		for(int i = 0; i < I_MON_CREATE; i++)
		{
			arEnemyGo[i] = Instantiate(prfChar, trfCharVisible);
			arEnemyGo[i].name = string.Format("Enemy_{0:00}", i);
			arEnemyGo[i].tag = "Enemy";
			arEnemyGo[i].transform.localScale = Vector3.one;
			arEnemyGo[i].transform.position = Vector3.zero;
			arEnemyChar[i] = arEnemyGo[i].GetComponent<CharFSM>();
			arEnemyChar[i].SetBattleMgr(this);
			arEnemyChar[i].SetIndex(i);
			arEnemyChar[i].SetTeam(TEAM_ENEMY);
			arEnemyChar[i].SetCanMove(i != I_SpawnEnemy);
			arEnemyChar[i].SetCanAttack(i != I_SpawnEnemy);
			if(i == I_SpawnEnemy)
			{
				arEnemyChar[i].SetSubInc(false);
				arEnemyChar[i].SetTop(true);
			}
			else
			{
				arEnemyChar[i].SetSubInc(true);
				arEnemyChar[i].SetTop(false);
			}
			
			arEnemyGoHpBar[i] = Instantiate(prfEnemyHpBar, trfHpBarVisible);
			arEnemyGoHpBar[i].name = string.Format("EnemyHp_{0:00}", i);
			arEnemyGoHpBar[i].transform.localScale = Vector3.one;
			arEnemyGoHpBar[i].transform.position = Vector3.zero;
			arEnemyHpBar[i] = arEnemyGoHpBar[i].GetComponent<HpBar>();
			arEnemyHpBar[i].target = arEnemyChar[i].GetHpTrf();
			arEnemyChar[i].goHpBar = arEnemyGoHpBar[i];
			arEnemyChar[i].hpBar = arEnemyHpBar[i];

			arEnemyGo[i].SetActive(false);
			arEnemyGoHpBar[i].SetActive(false);
		}
	}
	/// <summary>
	/// Bullets are named Bullet_000 to Bullet_057, and each is given this manager. Their active
	/// state is left as the prefab has it.
	/// </summary>
	protected void CreateBullet()
	{
		arBulletCtrl = new BulletController[58];
		for(int i = 0; i < arBulletCtrl.Length; ++i)
		{
			GameObject go = Instantiate(prfBullet, trfBulletVisible);
			go.name = string.Format("Bullet_{0:000}", i);
			go.transform.localScale = Vector3.one;
			arBulletCtrl[i] = go.GetComponent<BulletController>();
			arBulletCtrl[i].SetBattleMgr(this);
		}
	}
	/// <summary>
	/// Two pools of 32 damage labels, one per team, all under trfDamageVisible and inactive. The
	/// Trf arrays cache each label's transform alongside its LblEffect.
	/// </summary>
	protected void CreateDamage()
	{
		arFriendlyDamageGo = new GameObject[I_LBL_CREATE];
		arFriendlyDamageTrf = new Transform[I_LBL_CREATE];
		arFriendlyDamage = new LblEffect[I_LBL_CREATE];
		for(int i = 0; i < I_LBL_CREATE; ++i)
		{
			arFriendlyDamageGo[i] = Instantiate(prfFriendlyDamage, trfDamageVisible);
			arFriendlyDamageTrf[i] = arFriendlyDamageGo[i].GetComponent<Transform>();
			arFriendlyDamageTrf[i].localScale = Vector3.one;
			arFriendlyDamage[i] = arFriendlyDamageGo[i].GetComponent<LblEffect>();
			arFriendlyDamageGo[i].SetActive(false);
		}
		arEnemyDamageGo = new GameObject[I_LBL_CREATE];
		arEnemyDamageTrf = new Transform[I_LBL_CREATE];
		arEnemyDamage = new LblEffect[I_LBL_CREATE];
		for(int i = 0; i < I_LBL_CREATE; ++i)
		{
			arEnemyDamageGo[i] = Instantiate(prfEnemyDamage, trfDamageVisible);
			arEnemyDamageTrf[i] = arEnemyDamageGo[i].GetComponent<Transform>();
			arEnemyDamageTrf[i].localScale = Vector3.one;
			arEnemyDamage[i] = arEnemyDamageGo[i].GetComponent<LblEffect>();
			arEnemyDamageGo[i].SetActive(false);
		}
	}
	/// <summary>
	/// Miss labels go into the Sub arrays, 32 per team, built like the damage pools.
	/// </summary>
	protected void CreateMiss()
	{
		arFriendlySubGo = new GameObject[I_LBL_CREATE];
		arFriendlySubTrf = new Transform[I_LBL_CREATE];
		arFriendlySub = new LblEffect[I_LBL_CREATE];
		for(int i = 0; i < I_LBL_CREATE; ++i)
		{
			arFriendlySubGo[i] = Instantiate(prfFriendlyMiss, trfDamageVisible);
			arFriendlySubTrf[i] = arFriendlySubGo[i].GetComponent<Transform>();
			arFriendlySubTrf[i].localScale = Vector3.one;
			arFriendlySub[i] = arFriendlySubGo[i].GetComponent<LblEffect>();
			arFriendlySubGo[i].SetActive(false);
		}
		arEnemySubGo = new GameObject[I_LBL_CREATE];
		arEnemySubTrf = new Transform[I_LBL_CREATE];
		arEnemySub = new LblEffect[I_LBL_CREATE];
		for(int i = 0; i < I_LBL_CREATE; ++i)
		{
			arEnemySubGo[i] = Instantiate(prfEnemyMiss, trfDamageVisible);
			arEnemySubTrf[i] = arEnemySubGo[i].GetComponent<Transform>();
			arEnemySubTrf[i].localScale = Vector3.one;
			arEnemySub[i] = arEnemySubGo[i].GetComponent<LblEffect>();
			arEnemySubGo[i].SetActive(false);
		}
	}
	/// <summary>
	/// Heal labels, 32 per team, built the same way as the damage pools.
	/// </summary>
	protected void CreateHeal()
	{
		arFriendlyHealGo = new GameObject[I_LBL_CREATE];
		arFriendlyHealTrf = new Transform[I_LBL_CREATE];
		arFriendlyHeal = new LblEffect[I_LBL_CREATE];
		for(int i = 0; i < I_LBL_CREATE; ++i)
		{
			arFriendlyHealGo[i] = Instantiate(prfFriendlyHeal, trfDamageVisible);
			arFriendlyHealTrf[i] = arFriendlyHealGo[i].GetComponent<Transform>();
			arFriendlyHealTrf[i].localScale = Vector3.one;
			arFriendlyHeal[i] = arFriendlyHealGo[i].GetComponent<LblEffect>();
			arFriendlyHealGo[i].SetActive(false);
		}
		arEnemyHealGo = new GameObject[I_LBL_CREATE];
		arEnemyHealTrf = new Transform[I_LBL_CREATE];
		arEnemyHeal = new LblEffect[I_LBL_CREATE];
		for(int i = 0; i < I_LBL_CREATE; ++i)
		{
			arEnemyHealGo[i] = Instantiate(prfEnemyHeal, trfDamageVisible);
			arEnemyHealTrf[i] = arEnemyHealGo[i].GetComponent<Transform>();
			arEnemyHealTrf[i].localScale = Vector3.one;
			arEnemyHeal[i] = arEnemyHealGo[i].GetComponent<LblEffect>();
			arEnemyHealGo[i].SetActive(false);
		}
	}
	/// <summary>
	/// One shared pool of 32 skill labels, not split by team.
	/// </summary>
	protected void CreateSkill()
	{
		arSkillGo = new GameObject[I_LBL_CREATE];
		arSkillTrf = new Transform[I_LBL_CREATE];
		arSkill = new LblEffect[I_LBL_CREATE];
		for(int i = 0; i < I_LBL_CREATE; ++i)
		{
			arSkillGo[i] = Instantiate(prfSkill, trfDamageVisible);
			arSkillTrf[i] = arSkillGo[i].GetComponent<Transform>();
			arSkillTrf[i].localScale = Vector3.one;
			arSkill[i] = arSkillGo[i].GetComponent<LblEffect>();
			arSkillGo[i].SetActive(false);
		}
	}
	/// <summary>
	/// One gold drop per enemy slot, 20 in all, under trfDropItemVisible and inactive.
	/// </summary>
	protected void CreateDropGold()
	{
		arDropGoldGo = new GameObject[I_MON_CREATE];
		arDropGold = new DropItem[I_MON_CREATE];
		for(int i = 0; i < I_MON_CREATE; ++i)
		{
			arDropGoldGo[i] = Instantiate(prfDropGold, trfDropItemVisible);
			arDropGoldGo[i].transform.localScale = Vector3.one;
			arDropGold[i] = arDropGoldGo[i].GetComponent<DropItem>();
			arDropGoldGo[i].SetActive(false);
		}
	}
	#endregion

	#region UICharPI_Init용    
	/// <summary>
	/// Pushes attack, defence and HP from the character data into a friendly slot. The index is
	/// checked only against the 9 pooled slots, so iCharBattleList must also have an entry at that
	/// index, and that entry must be a valid key for charDataList.
	/// </summary>
	public void UpdateCharStat(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		int id = DataMgr.Instance.iCharBattleList[index];
		arFriendlyChar[index].UpdateCharInfo(DataMgr.Instance.charDataList[id].CurAtk, 
			DataMgr.Instance.charDataList[id].CurDef, 
			DataMgr.Instance.charDataList[id].CurHp);

		return;
	}
	/// <summary>
	/// This and the stat setters below share one guard: an index outside 0..8, or a call made
	/// before Awake has built the pool, returns without doing anything. Index 8, the spawn slot, is
	/// accepted like the rest.
	/// </summary>
	public void UpdateChar(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharInfo();
	}
	public void UpdateCharAtk(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharAtk();
	}
	public void UpdateCharDef(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharDef();
	}
	public void UpdateCharHp(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharHp();
	}
	public void UpdateCharCrtRate(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharCrtRate();
	}
	public void UpdateCharCrtPow(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharCrtPow();
	}
	public void UpdateCharDamDec(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharDamDec();
	}
	public void UpdateCharAvoidRate(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharAvoidRate();
	}
	public void UpdateCharSpd(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharSpd();
	}
	public void UpdateCharRange(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharRange();
	}
	public void UpdateCharMov(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharMov();
	}
	public void UpdateCharDefIgn(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharDefIgn();
	}
	public void UpdateCharSRTime(int index)
	{
		if(arFriendlyChar == null || index < 0 || index >= arFriendlyChar.Length)	return;

		arFriendlyChar[index].UpdateCharSRTime();
	}
	#endregion
}
