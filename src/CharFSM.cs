/*
 * Drives one battle unit on top of FSMBase: it holds the unit's stats, timed buffs and skill
 * timers, picks and chases a target, deals and takes damage, and dies or revives. Setup needs
 * SetBattleMgr, SetTeam and SetCharIndex, then SetSkill or SetKanoSkill, because SetCharInfo reads
 * those slots when it turns base stats into battle values through the percentage managers,
 * passives and buff lists. StartBattle sets the unit fighting. From then on Update gates attack
 * timing, the state overrides (Idle, Move, Attack, Skill, Damage, Die) chase and hit the target in
 * iTargetIndex, and the CheckTime coroutine counts every cooldown, status effect and buff down in
 * 0.5 s steps. Incoming hits go through SetDamage, SetDamageHpRate or SetDamagePure, which lower
 * biBtlHp, refresh hpBar and call SetDead at zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ScottGarland;

/// <summary>
/// Most stats come in pairs: an fInit or biInit value set from data, and a live value that
/// SetCharInfo and the UpdateChar methods rebuild from it. To change a stat safely, edit the init
/// value or a buff list and then call the matching update; writing the live value directly is lost
/// at the next rebuild.
/// </summary>
public class CharFSM : FSMBase
{
	#region Constant

	protected static readonly string[] arSTR_AnimName = { "Idle", "Idle", "Attack", "Damage", "Die", "Idle" };

	/// <summary>
	/// Scales that SetLocalScale applies to the boss and middle monster types. Qt_Reverse turns the
	/// unit 180 degrees about Y and is the only non-identity rotation the facing code writes.
	/// </summary>
	protected static readonly Vector3 V3_MiddleScale = new Vector3(1.4f, 1.4f, 1.4f);
	protected static readonly Vector3 V3_BossScale = new Vector3(2.8f, 2.8f, 2.8f);
	protected static readonly Quaternion Qt_Reverse = Quaternion.Euler(0f, 180f, 0f);

	/// <summary>
	/// Ranges for the random local offset ShowDamageEfc gives the damage particle before playing
	/// it: x between -0.02 and 0.04, y between 0.02 and 0.07.
	/// </summary>
	protected const float F_PtcDamMinX = -0.02f;
	protected const float F_PtcDamMaxX = 0.04f;
	protected const float F_PtcDamMinY = 0.02f;
	protected const float F_PtcDamMaxY = 0.07f;

	#endregion

	#region

	/// <summary>
	/// Together with iTeam these pick where multipliers come from. Team 0 always reads the
	/// per-character managers, using dungeon totals for attack, defence and HP when bDungeon is
	/// set. Other teams read the same managers only when bPvp is set. Everyone else uses raw
	/// values, plus the MHpMgr health factor outside dungeons.
	/// </summary>
	protected bool bDungeon = false;
	protected bool bPvp = false;

	#endregion

	#region

	/// <summary>
	/// Set by SetRevive and cleared 0.2 s later by FinishRevive. While it is set, the damage
	/// methods and SetUnusual ignore the unit and Die() returns early, so a fresh revive cannot be
	/// killed or re-enter its death timer at once.
	/// </summary>
	protected bool bRevive = false;

	#endregion

	#region

	/// <summary>
	/// Makes SetDead lower the team count once per death. IsDead and the animator-sync overrides
	/// can call SetDead many times; StartBattle and SetRevive clear the flag for the next death.
	/// </summary>
	protected bool bDeadFirst = false;

	#endregion

	#region

	/// <summary>
	/// Key passed to every manager lookup (attack, defence, HP, crit, avoid, range, time and
	/// cooldown managers); it stays -1 until SetCharIndex runs.
	/// </summary>
	protected int iCharIndex = -1;

	#endregion

	#region

	/// <summary>
	/// Team 0 takes its stats from the per-character managers and reports its position through
	/// SetFrontPos; any other value reports through SetFrontEnemyPos instead.
	/// </summary>
	protected int iTeam = -1;

	#endregion

	#region

	/// <summary>
	/// Slot of this unit inside its team, passed to battleMgr as the attacker index and for the
	/// team counts.
	/// </summary>
	protected int iIndex = -1;

	#endregion

	#region

	/// <summary>
	/// Size class stored by SetLocalScale; values it does not recognise still get stored but scale
	/// to 1.
	/// </summary>
	protected int iMType = 0;

	#endregion

	#region

	/// <summary>
	/// Sent with every hit; the receiving unit compares it to Global.CTYPE_PHYSIC and CTYPE_MAGIC
	/// for its resistance passives, and battleMgr uses it for the synastry check.
	/// </summary>
	protected int iCType = 0;

	#endregion

	#region Move Inner

	/// <summary>
	/// Forwarded unchanged to MoveUtil.MoveFrame as its axis flag.
	/// </summary>
	protected bool bMoveAllAxis = true;

	#endregion

	#region Move Front

	/// <summary>
	/// Facing convention of the unrotated model. When true, a target at or right of this unit keeps
	/// identity rotation and one to the left gets Qt_Reverse; when false both are swapped.
	/// </summary>
	protected bool bFrontRight = true;

	#endregion

	#region Atk

	/// <summary>
	/// Shots fired since the last proc roll, one counter per skill slot. AttackFire rolls a slot's
	/// on-hit passive when its counter reaches iAtkCnt, then resets it to 0.
	/// </summary>
	protected int iAtkCntCur = 0;
	protected int iAtkCntCurKano = 0;

	#endregion

	#region Skill

	/// <summary>
	/// Passed to FireBullet to choose the projectile; set by SetCharInfo.
	/// </summary>
	protected int iBulletType = -1;

	/// <summary>
	/// Skill indices into DataMgr.Instance.skillDataList, -1 when empty. The Kano pair is a second
	/// slot that SetKanoSkill fills with either a passive or an active, clearing the other.
	/// </summary>
	protected int iPassiveSkill = -1;
	protected int iActiveSkill = -1;

	/// <summary>
	/// Levels are stored one lower than the caller gives: level 1 becomes 0, so the value formula
	/// Base + level * Inc yields the base value, and level 0 becomes -1, which every level &gt;= 0
	/// test treats as not learned.
	/// </summary>
	protected int iPassiveLevel = -1;
	protected int iActiveLevel = 0;

	protected int iPassiveKano = -1;
	protected int iActiveKano = -1;

	protected int iKanoLevel = -1;

	#endregion

	#region ETC

	protected string charPath = string.Empty;

	#endregion

	#region Stat

	#region

	/// <summary>
	/// Base stats from SetCharInfo or UpdateCharInfo; the battle values below are always derived
	/// from these and never written back to them.
	/// </summary>
	protected BigInteger biInitAtk = 100L;
	protected BigInteger biInitDef = 10L;
	protected BigInteger biInitHp = 500L;

	/// <summary>
	/// biAtk is the whole multiplied attack, handed as is to skills. biAtkNormal splits it over
	/// iAtkCnt hits, the Syn variants also scale by BTL_SynAtk and are used when the target reports
	/// synastry, and the Crt variants multiply by fCrtPow. biHp is maximum HP and biBtlHp the
	/// current HP.
	/// </summary>
	protected BigInteger biAtk = 100L;
	protected BigInteger biAtkNormal = 100L;
	protected BigInteger biAtkNormalSyn = 100L;
	protected BigInteger biAtkCrt = 150L;
	protected BigInteger biAtkCrtSyn = 150L;
	protected BigInteger biDef = 10;
	protected BigInteger biHp = 500;
	protected BigInteger biBtlHp = 500;

	#endregion

	#region Def Ignore

	/// <summary>
	/// Sent with each hit as the defence factor. SetDamage subtracts the target's biDef times this
	/// value, so 0.7 counts 70% of defence and 0 ignores it entirely.
	/// </summary>
	protected float fDefIgn = 0f;

	#endregion

	#region Critical

	/// <summary>
	/// Crit chance checked on every shot through CRateMgr.IsWithinBound; fCrtPow turns the normal
	/// per-hit values into the crit values.
	/// </summary>
	protected int iInitCrtRate = 10;
	protected int iCrtRate = 10;
	protected float fInitCrtPow = 1.5f;
	protected float fCrtPow = 1.5f;

	#endregion

	#region Avoid

	/// <summary>
	/// Avoid chance checked through ARateMgr.IsWithinBound at the start of SetDamage and
	/// SetDamageHpRate; a pass makes the hit a miss.
	/// </summary>
	protected int iInitAvoidRate = 10;
	protected int iAvoidRate = 10;

	#endregion

	#region Damage Decrease

	/// <summary>
	/// fDamDec multiplies damage taken after defence. Non-managed units use 1 - fInitDamDec, so 0.1
	/// gives 0.9 of each hit; a value of 0 or below makes hits deal 0.
	/// </summary>
	protected float fInitDamDec = 0.1f;
	protected float fDamDec = 0.1f;

	#endregion

	#region Atk Time

	/// <summary>
	/// Seconds between attack starts: Update reopens attacking once fAttackTick reaches fAtkTime.
	/// </summary>
	protected float fInitAtkTime = 2f;
	protected float fAtkTime = 2f;

	#endregion

	#region Atk Range

	/// <summary>
	/// Distance compared with battleMgr.CalcDistance to choose between walking toward the target
	/// and attacking it.
	/// </summary>
	protected float fInitAtkRange = 0.2f;
	protected float fAtkRange = 0.2f;

	#endregion

	#region Mov Spd

	protected float fInitMoveSpd = 0.2f;
	protected float fMoveSpd = 0.2f;

	#endregion

	#region Normal Atk Cnt

	/// <summary>
	/// Number of hits one attack is split over: biAtkNormal = biAtk / iAtkCnt, and also the proc
	/// interval for the on-hit passives.
	/// </summary>
	protected int iAtkCnt = 1;

	#endregion

	#endregion

	#region Inc Stat

	#region

	/// <summary>
	/// Fraction added to both the attack and defence multipliers; set by SetForceImpr.
	/// </summary>
	protected float fForceImpr = 0f;

	#endregion

	#region Atk

	/// <summary>
	/// Timed attack buffs. CalcIncAtkRate sums their fIncRate into fAtkRate, and CheckTime counts
	/// each fTime down and drops it at 0. Entries are changed in place through the list indexer,
	/// which C# only permits when the element type is a class, so each entry is a shared object.
	/// </summary>
	protected List<Global.sIncStat> incAtkList = new List<Global.sIncStat>();

	protected float fAtkRate = 0f;

	#endregion

	#region Def

	/// <summary>
	/// Timed defence buffs, summed into fDefRate the same way.
	/// </summary>
	protected List<Global.sIncStat> incDefList = new List<Global.sIncStat>();

	protected float fDefRate = 0f;

	#endregion

	#region Avoid

	/// <summary>
	/// Integer avoid buffs, summed into iAvdRate, which is added after the ARateMgr lookup rather
	/// than passed into it.
	/// </summary>
	protected List<Global.sIncRate> incAvdList = new List<Global.sIncRate>();

	protected int iAvdRate = 0;

	#endregion

	#region Over Time

	/// <summary>
	/// Heal-over-time entries: CheckTime heals fValue of max HP on every second tick while fTime
	/// lasts.
	/// </summary>
	protected List<Global.sAutoHeal> autoIncHpList = new List<Global.sAutoHeal>();

	#endregion

	#region Protection

	/// <summary>
	/// Shields that soak damage in list order before defence applies; biHp is the absorb left, and
	/// -1 means the shield blocks every hit until it times out.
	/// </summary>
	protected List<Global.sProtection> protectionList = new List<Global.sProtection>();

	#endregion

	#region Atk Spd

	protected List<Global.sIncStat> incSpdList = new List<Global.sIncStat>();

	protected float fSpdRate = 0f;

	#endregion

	#region Mov Spd

	protected List<Global.sIncStat> incMovList = new List<Global.sIncStat>();

	protected float fMovRate = 0f;

	#endregion

	#region Sub Efc

	/// <summary>
	/// Timed status effects stored by SetUnusual; ResetStateSkill clears them on every call,
	/// whether or not bresetskill is set.
	/// </summary>
	protected List<Global.sSubEfc> subEfcList = new List<Global.sSubEfc>();

	#endregion

	#region Contract Devil

	/// <summary>
	/// Stacking buff for the contract-devil passive, one per slot. Its fIncRate is added to both
	/// the attack sum and the attack-speed sum, outside the timed lists, and CheckTime expires it
	/// as a whole.
	/// </summary>
	protected Global.sIncStat incContractDevil = new Global.sIncStat();

	protected Global.sIncStat incContractDevilKano = new Global.sIncStat();

	#endregion

	#endregion

	#region Serialized

	#region

	[SerializeField]
	protected Spine.Unity.SkeletonAnimator skAnimator;

	#endregion

	#region Sound

	[SerializeField]
	protected AudioSource asAttack;

	#endregion

	#region Particle

	[SerializeField]
	protected ParticleSystem ptcSpawn;
	[SerializeField]
	protected ParticleSystem ptcDamage;
	[SerializeField]
	protected Transform trfPtcDamage;

	#endregion

	#region Skill Controller

	/// <summary>
	/// Effect controllers played and stopped alongside the buffs, shields and heals they belong to;
	/// the stat changes themselves live in the lists and fields above.
	/// </summary>
	[SerializeField]
	protected SkillController skillImPhysic;
	[SerializeField]
	protected SkillController skillImMagic;
	[SerializeField]
	protected SkillController skillProtectBarrier;
	[SerializeField]
	protected SkillController skillHdProtectBarrier;
	[SerializeField]
	protected SkillController skillReflectBarrier;
	[SerializeField]
	protected SkillController skillSwordAura;
	[SerializeField]
	protected SkillController skillGuardBarrier;
	[SerializeField]
	protected SkillController skillFirstAid;
	[SerializeField]
	protected SkillController skillRecoveryLight;
	[SerializeField]
	protected SkillController skillNaturalForce;
	[SerializeField]
	protected SkillController skillUncleanForce;
	[SerializeField]
	protected SkillController skillVitalSeaHeal;
	[SerializeField]
	protected SkillController skillCallAngelRevive;
	[SerializeField]
	protected SkillController skillSustainRecov;
	[SerializeField]
	protected SkillController skillSustainRecovUp;

	#endregion

	#region TRF

	/// <summary>
	/// Anchors for damage numbers and the HP bar; the Top variants are used when bTop is set.
	/// </summary>
	[SerializeField]
	protected Transform trfDamage;
	[SerializeField]
	protected Transform trfDamageTop;
	[SerializeField]
	protected Transform trfHpBar;
	[SerializeField]
	protected Transform trfHpBarTop;

	#endregion

	#region

	/// <summary>
	/// The hpBar value is the ratio biBtlHp / biHp. Several methods read it back to keep that ratio
	/// when maximum HP changes, so it must stay in step with biBtlHp.
	/// </summary>
	public GameObject goHpBar = null;

	public HpBar hpBar = null;

	#endregion

	#endregion

	#region

	protected bool bTop = false;

	#endregion

	#region

	protected BattleMgr battleMgr = null;

	#endregion

	#region

	/// <summary>
	/// Overlapping stuns and silences are counted: each SetUnusual adds one, each expiry in
	/// CheckTime removes one, and CheckSkill refuses skills while either count is above 0.
	/// </summary>
	protected int iStunCnt = 0;
	protected int iSilenceCnt = 0;

	/// <summary>
	/// Counts successful SetAttack calls; once it is past 5, each further attack also re-runs
	/// SearchTarget.
	/// </summary>
	protected int iAttackTimes = 0;

	/// <summary>
	/// Contract-devil stacks per slot, capped at the skill's BaseValueI[0] by PasvContractDevil.
	/// </summary>
	protected int iContractDevilCnt = 0;
	protected int iContractDevilKanoCnt = 0;

	/// <summary>
	/// Own-slot active uses since the last SetCharInfo; CheckSkill stops the call-angel skill once
	/// this reaches its BaseValueI[0].
	/// </summary>
	protected int iActvStageCnt = 0;

	#endregion

	#region

	/// <summary>
	/// Index of the current target in battleMgr, -1 when none. v3TargetPos is its last fetched
	/// position, and the range checks in CheckSkill and Skill() use it as stored.
	/// </summary>
	protected int iTargetIndex = -1;

	protected Vector3 v3TargetPos = Vector3.zero;

	#endregion

	#region Timer

	#region Move Tick

	/// <summary>
	/// Countdown in Move() that re-runs SearchTarget once per second of walking.
	/// </summary>
	protected float fMoveTick = 1f;

	#endregion

	#region Active Skill Reuse

	/// <summary>
	/// Base active cooldown. fActiveReuseTime is that after SRTimeMgr scaling, and fActiveReuseTick
	/// is the seconds left, counted down 0.5 at a time by CheckTime; -1 means it has not been set
	/// yet.
	/// </summary>
	protected float fInitActiveReuseTime = 60f;

	protected float fActiveReuseTime = 60f;
	protected float fActiveReuseTick = -1f;

	#endregion

	#region Passive Skill Reuse

	/// <summary>
	/// Shared cooldown for the proc passives that check fPsvReuseTick &lt;= 0; SetSkill starts it
	/// full, so those passives wait one full period at first.
	/// </summary>
	protected float fPsvReuseTime = 3f;
	protected float fPsvReuseTick = -1f;

	#endregion

	#region Noraml Atk Reuse

	/// <summary>
	/// Seconds since the last attack started; Update stops adding to it once it reaches fAtkTime.
	/// </summary>
	protected float fAttackTick = 0f;

	#endregion

	#region Kano Active Reuse

	/// <summary>
	/// Kano slot cooldowns. Only the timer for the kind the slot holds is live; SetKanoSkill parks
	/// the other at 60 s with tick -1.
	/// </summary>
	protected float fInitKanoAReuseTime = 60f;

	protected float fKanoAReuseTime = 60f;

	protected float fKanoAReuseTick = -1f;

	#endregion

	#region Kano Skill Reuse

	protected float fKanoPReuseTime = 60f;

	protected float fKanoPReuseTick = -1f;

	#endregion

	#endregion

	#region Flag

	#region

	/// <summary>
	/// Tracks the current facing so the rotation is only written when the target changes side.
	/// </summary>
	protected bool bForward = true;

	#endregion

	#region

	/// <summary>
	/// Prevents a second CheckTime coroutine when Start and OnEnable both run on first activation.
	/// </summary>
	protected bool bCheckTime = false;

	#endregion

	#region

	/// <summary>
	/// Ready flags for the two active slots, set when their countdown reaches 0 and cleared by
	/// UseSkill. bProtection mirrors protectionList.Count &gt; 0 so the damage methods can skip the
	/// shield loop.
	/// </summary>
	protected bool bSkillAvail = false;

	protected bool bKanoAvail = false;

	protected bool bProtection = false;

	#endregion

	#region

	/// <summary>
	/// When false, SetCharInfo and the update methods use 1 for the attack, defence and HP
	/// multipliers, ignoring managers, passives and buffs for those three stats only.
	/// </summary>
	protected bool bSubInc = true;

	#endregion

	#endregion

	#region

	/// <summary>
	/// Extra damage fraction for the next shots: 0.2 sends 1.2 times the chosen per-hit value.
	/// </summary>
	protected float fAddDamPsv = 0f;

	#endregion

	#region

	/// <summary>
	/// Seconds Die() waits before hiding the unit; SetCharacter reads it from the death clip.
	/// </summary>
	protected float fDeadTime = 1f;

	#endregion


	#region MonoBehaviour Method

	protected override void Update()
	{
		base.Update();

		// Attack gating: fAttackTick grows to fAtkTime; after that, while not in the Attack state,
		// SetAttackable(true) lets ProcessTargetAlive, Move or Damage start the next attack. With
		// fAtkTime 1.0 s at most one attack starts per second.
		if (fAttackTick < fAtkTime)
		{
			fAttackTick += Time.deltaTime;
		}

		if (!IsAttack())
		{
			if (fAttackTick >= fAtkTime)
			{
				SetAttackable(true);
			}
		}
	}

	protected void Start()
	{
		// Start can run after OnEnable has already started the loop; the flag keeps exactly one
		// CheckTime running.
		if (!bCheckTime)
		{
			bCheckTime = true;
			StartCoroutine(CheckTime());
		}
	}

	protected void OnEnable()
	{
		if (!bCheckTime)
		{
			bCheckTime = true;
			StartCoroutine(CheckTime());
		}

		// A re-enabled unit stays out of battle until StartBattle or SetRevive sets it fighting
		// again.
		SetBattleNow(false);
	}

	protected void OnDisable()
	{
		// StopAllCoroutines ends every coroutine on this behaviour, not only CheckTime; the
		// cleared flag lets the next OnEnable start the loop again.
		if (bCheckTime)
		{
			bCheckTime = false;
			StopAllCoroutines();
		}
	}

	#endregion

	#region Method

	public void SetBattleMgr(BattleMgr mgr)
	{
		battleMgr = mgr;
	}

	public void SetLocalScale(int imtype)
	{
		iMType = imtype;

		// Boss 2.8 and middle 1.4 times normal size; normal and any unknown type get scale 1.
		switch (imtype)
		{
			case Global.MONSTER_TYPE_BOSS:
				trfSelf.localScale = V3_BossScale;
				break;
			case Global.MONSTER_TYPE_MIDDLE:
				trfSelf.localScale = V3_MiddleScale;
				break;
			case Global.MONSTER_TYPE_NORMAL:
			default:
				trfSelf.localScale = Vector3.one;
				break;
		}
	}

	public void SetLocalPosition(Vector3 v3pos)
	{
		trfSelf.localPosition = v3pos;
	}

	public void SetPosition(Vector3 v3pos)
	{
		trfSelf.position = v3pos;
	}

	public Vector3 GetPosition()
	{
		return trfSelf.position;
	}

	public int GetCType()
	{
		return iCType;
	}

	public int GetMType()
	{
		return iMType;
	}

	public BigInteger GetCharAtkBattle()
	{
		return biAtk;
	}

	public BigInteger GetCharHpBattle()
	{
		return biBtlHp;
	}

	/// <summary>
	/// Reads the bar, not the BigInteger values, so it is the current HP ratio between 0 and 1.
	/// </summary>
	public float GetCharHpFloat()
	{
		return hpBar.GetValue();
	}

	public void SetDungeon(bool bdg)
	{
		bDungeon = bdg;
	}

	public void SetPvp(bool bpvp)
	{
		bPvp = bpvp;
	}

	public void SetFrontRight(bool bfrontright)
	{
		bFrontRight = bfrontright;
	}

	public void SetMoveAxis(bool ballaxis)
	{
		bMoveAllAxis = ballaxis;
	}

	public void SetTop(bool btop)
	{
		bTop = btop;
	}

	public Vector3 GetDmgTrfPos()
	{
		if (bTop)
		{
			return trfDamageTop.position;
		}
		else
		{
			return trfDamage.position;
		}
	}

	public Transform GetHpTrf()
	{
		if (bTop)
		{
			return trfHpBarTop;
		}
		else
		{
			return trfHpBar;
		}
	}

	public void SetCharIndex(int icharindex)
	{
		iCharIndex = icharindex;
	}

	public void SetCharPath(string strpath)
	{
		charPath = strpath;
	}

	public string GetCharPath()
	{
		return charPath;
	}

	public void SetIndex(int idx)
	{
		iIndex = idx;
	}

	public bool IsSameTeam(int itm)
	{
		return itm == iTeam;
	}

	public void SetTeam(int itm)
	{
		iTeam = itm;
	}

	public void SetCharacter(Spine.Unity.SkeletonDataAsset da, RuntimeAnimatorController animController, AudioClip acAttack)
	{
		// The controller and skeleton are swapped before Rebind so the animator binds to the new
		// skeleton; the clip scan below reads the new controller's clips.
		animator.runtimeAnimatorController = animController;

		if (skAnimator.SkeletonDataAsset != null)
		{
			skAnimator.skeletonDataAsset.Clear();
		}

		skAnimator.skeletonDataAsset = da;
		skAnimator.Initialize(true);

		animator.Rebind();

		if (acAttack != null)
		{
			asAttack.clip = acAttack;
		}

		// The first clip named Die or Dead sets fDeadTime, floored at 0.2 s so Die() still shows
		// briefly: a 0.1 s clip gives 0.2 s. With no such clip the previous fDeadTime is kept.
		for (int i = 0; i < animController.animationClips.Length; i++)
		{
			switch (animController.animationClips[i].name)
			{
				case "Die":
				case "Dead":
					fDeadTime = animController.animationClips[i].length;
					if (fDeadTime < 0.2f)
					{
						fDeadTime = 0.2f;
					}
					return;
			}
		}
	}

	public void SetCType(int ictype)
	{
		iCType = ictype;
	}

	public void SetSkill(int ipassive, int ipassivelevel, float fpsvreuse, int iactive, int iactivelevel, float factivereuse)
	{
		// Levels arrive one-based and are stored zero-based; the passive cooldown starts full, so
		// an interval passive waits one period before its first use.
		iPassiveSkill = ipassive;
		iPassiveLevel = ipassivelevel - 1;
		fPsvReuseTime = fpsvreuse;
		fPsvReuseTick = fPsvReuseTime;

		iActiveSkill = iactive;
		iActiveLevel = iactivelevel - 1;
		fInitActiveReuseTime = factivereuse;

		// Only team 0 gets SRTimeMgr's cooldown factor here: 60 s with a factor of 0.8 gives 48 s.
		if (iTeam == 0)
		{
			fActiveReuseTime = fInitActiveReuseTime * Singleton<SRTimeMgr>.Instance.GetDecPercent(iCharIndex);
		}
		else
		{
			fActiveReuseTime = fInitActiveReuseTime;
		}

		// The countdown resets to full only when it is unset (-1) or longer than the new cooldown,
		// so a running countdown survives a level change.
		if (fActiveReuseTick < 0f || fActiveReuseTick > fActiveReuseTime)
		{
			fActiveReuseTick = fActiveReuseTime;
			bSkillAvail = false;
		}

		if (iPassiveSkill == Global.SKILLNAME_IMPHYSIC)
		{
			skillImPhysic.PlaySkill();
		}
		else
		{
			skillImPhysic.StopSkill();
		}

		if (iPassiveSkill == Global.SKILLNAME_IMMAGIC)
		{
			skillImMagic.PlaySkill();
		}
		else
		{
			skillImMagic.StopSkill();
		}
	}

	public void SetKanoSkill(int iskilltype, int iskillindex, int iskilllevel, float fskillreuse)
	{
		// iskilltype 0 makes the skill the Kano passive; any other value makes it the Kano active.
		// The timers of the kind not chosen are parked at 60 s with tick -1.
		iKanoLevel = iskilllevel - 1;

		if (iskilltype == 0)
		{
			iPassiveKano = iskillindex;
			iActiveKano = -1;

			fKanoPReuseTime = fskillreuse;
			fKanoPReuseTick = fskillreuse;

			fInitKanoAReuseTime = 60f;
			fKanoAReuseTime = 60f;
			fKanoAReuseTick = -1f;
		}
		else
		{
			iPassiveKano = -1;
			iActiveKano = iskillindex;

			fInitKanoAReuseTime = fskillreuse;
			if (iTeam == 0)
			{
				fKanoAReuseTime = fInitKanoAReuseTime * Singleton<SRTimeMgr>.Instance.GetDecPercent(iCharIndex);
			}
			else
			{
				fKanoAReuseTime = fInitKanoAReuseTime;
			}
			fKanoAReuseTick = fKanoAReuseTime;

			fKanoPReuseTime = 60f;
			fKanoPReuseTick = -1f;
		}

		// For a passive Kano, fKanoAReuseTick is -1 here, so this sets it to 60 and clears
		// bKanoAvail; CheckTime never counts it because iActiveKano is -1.
		if (fKanoAReuseTick < 0f || fKanoAReuseTick > fKanoAReuseTime)
		{
			fKanoAReuseTick = fKanoAReuseTime;
			bKanoAvail = false;
		}
	}

	public void SetKanoSkillLv(int iskilllevel)
	{
		// A level change restarts the Kano cooldown at full for either kind, unlike SetSkill,
		// which keeps a running countdown.
		iKanoLevel = iskilllevel - 1;

		if (iPassiveKano >= 0)
		{
			fKanoPReuseTick = fKanoPReuseTime;
		}
		else
		{
			if (iTeam == 0)
			{
				fKanoAReuseTime = fInitKanoAReuseTime * Singleton<SRTimeMgr>.Instance.GetDecPercent(iCharIndex);
			}
			else
			{
				fKanoAReuseTime = fInitKanoAReuseTime;
			}
			fKanoAReuseTick = fKanoAReuseTime;
		}

		if (fKanoAReuseTick < 0f || fKanoAReuseTick > fKanoAReuseTime)
		{
			fKanoAReuseTick = fKanoAReuseTime;
			bKanoAvail = false;
		}
	}

	public int GetPassiveSkill()
	{
		return iPassiveSkill;
	}

	public int GetActiveSkill()
	{
		return iActiveSkill;
	}

	public int GetKanoSkill()
	{
		// Only one Kano kind is set at a time, so this returns the passive when present, else the
		// active, or -1 if neither.
		return iPassiveKano >= 0 ? iPassiveKano : iActiveKano;
	}

	public void SetSubInc(bool bsubinc = true)
	{
		bSubInc = bsubinc;
	}

	/// <summary>
	/// Full setup of battle stats from data values; it refills HP, resets hit counters and the
	/// own-active use count, and ends in Idle with attacks blocked until the timer allows. SetSkill
	/// and SetKanoSkill must run first, because the passive bonuses below read their slots.
	/// </summary>
	public void SetCharInfo(int ibullet, BigInteger biatkpw, BigInteger bidefpw, BigInteger bihp, int icrtrate, float fcrtpow, int iavdrate, float fdamdec, float fatktime, float fatkrange, float fmovespd, int iatkcnt)
	{
		iActvStageCnt = 0;

		iBulletType = ibullet;

		// The attack and defence rate sums are refreshed before the multipliers below read them;
		// the avoid, speed and move sums keep their last computed values.
		CalcIncAtkRate();
		CalcIncDefRate();

		biInitAtk = biatkpw;
		biInitDef = bidefpw;
		biInitHp = bihp;

		iInitCrtRate = icrtrate;
		fInitCrtPow = fcrtpow;
		iInitAvoidRate = iavdrate;
		fInitDamDec = fdamdec;
		// Converts the data attack-time value as 1.6 - 0.1 * fatktime: 5 gives 1.1 s, before the
		// speed factor divides it.
		fInitAtkTime = fatktime * -0.1f + 1f + 0.6f;

		float faddrange = 0f;
		float fignrate = 0f;
		int iaddcrt = 0;
		int iaddavd = 0;

		// Own-slot passives that add flat range, defence ignore, crit or avoid; the Kano block
		// below adds its values on top.
		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case Global.SKILLNAME_SNIPER:
					faddrange = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0];
					break;
				case 74:
				case 4:
					fignrate = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				case Global.SKILLNAME_UNCRTRATE:
				case Global.SKILLNAME_CRTRATE:
					iaddcrt = (int)(DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0] * 100f);
					break;
				case Global.SKILLNAME_UNAVDRATE:
				case Global.SKILLNAME_AVDRATE:
					iaddavd = (int)(DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0] * 100f);
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case Global.SKILLNAME_SNIPER:
					faddrange += DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[0];
					break;
				case 74:
				case 4:
					fignrate += DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				case Global.SKILLNAME_UNCRTRATE:
				case Global.SKILLNAME_CRTRATE:
					iaddcrt += (int)(DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0] * 100f);
					break;
				case Global.SKILLNAME_UNAVDRATE:
				case Global.SKILLNAME_AVDRATE:
					iaddavd += (int)(DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0] * 100f);
					break;
				default:
					break;
			}
		}

		// The range bonus is added before DataMgr.CalcAtkRange converts the sum into world range.
		fInitAtkRange = DataMgr.Instance.CalcAtkRange(fatkrange + faddrange);
		fInitMoveSpd = fmovespd * F_PtcDamMaxX;
		iAtkCnt = iatkcnt;
		iAtkCntCur = 0;
		iAtkCntCurKano = 0;

		float fatkpercent = 1f;
		float fdefpercent = 1f;
		float fhppercent = 1f;
		float ftimepercent = 1f;
		float fmovpercent = 1f;

		// Team 0 reads each manager with iCharIndex, switching attack, defence and HP to dungeon
		// totals when bDungeon is set. The PvP branch reads the same managers without dungeon
		// totals. Every other unit uses raw values.
		if (iTeam == 0)
		{
			iCrtRate = Singleton<CRateMgr>.Instance.GetTotalPercent(iCharIndex, iInitCrtRate + iaddcrt);
			fCrtPow = Singleton<CPowMgr>.Instance.GetTotalPercent(iCharIndex, fInitCrtPow);
			fDamDec = Singleton<DDecMgr>.Instance.GetDecPercent(iCharIndex, fInitDamDec);
			iAvoidRate = Singleton<ARateMgr>.Instance.GetTotalPercent(iCharIndex, iInitAvoidRate + iaddavd) + iAvdRate;
			fAtkRange = fInitAtkRange * Singleton<ARangeMgr>.Instance.GetTotalPercent(iCharIndex);
			// The defence-ignore passives lower the defence factor, clamped at 0 so defence is
			// never counted negative; for raw units 1 - 0.3 gives 0.7.
			fDefIgn = Singleton<DIgnMgr>.Instance.GetDecPercent(iCharIndex) - fignrate;
			if (fDefIgn < 0f)
			{
				fDefIgn = 0f;
			}

			if (bDungeon)
			{
				fatkpercent = Singleton<AAtkMgr>.Instance.GetTotalDgPercent(iCharIndex);
				fdefpercent = Singleton<ADefMgr>.Instance.GetTotalDgPercent(iCharIndex);
				fhppercent = Singleton<AHpMgr>.Instance.GetTotalDgPercent(iCharIndex);
			}
			else
			{
				fatkpercent = Singleton<AAtkMgr>.Instance.GetTotalPercent(iCharIndex);
				fdefpercent = Singleton<ADefMgr>.Instance.GetTotalPercent(iCharIndex);
				fhppercent = Singleton<AHpMgr>.Instance.GetTotalPercent(iCharIndex);
			}

			ftimepercent = Singleton<ATimeMgr>.Instance.GetTotalPercent(iCharIndex);
			fmovpercent = Singleton<AMovMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else if (bPvp)
		{
			iCrtRate = Singleton<CRateMgr>.Instance.GetTotalPercent(iCharIndex, iInitCrtRate + iaddcrt);
			fCrtPow = Singleton<CPowMgr>.Instance.GetTotalPercent(iCharIndex, fInitCrtPow);
			fDamDec = Singleton<DDecMgr>.Instance.GetDecPercent(iCharIndex, fInitDamDec);
			iAvoidRate = Singleton<ARateMgr>.Instance.GetTotalPercent(iCharIndex, iInitAvoidRate + iaddavd) + iAvdRate;
			fAtkRange = fInitAtkRange * Singleton<ARangeMgr>.Instance.GetTotalPercent(iCharIndex);
			fDefIgn = Singleton<DIgnMgr>.Instance.GetDecPercent(iCharIndex) - fignrate;
			if (fDefIgn < 0f)
			{
				fDefIgn = 0f;
			}

			fatkpercent = Singleton<AAtkMgr>.Instance.GetTotalPercent(iCharIndex);
			fdefpercent = Singleton<ADefMgr>.Instance.GetTotalPercent(iCharIndex);
			fhppercent = Singleton<AHpMgr>.Instance.GetTotalPercent(iCharIndex);

			ftimepercent = Singleton<ATimeMgr>.Instance.GetTotalPercent(iCharIndex);
			fmovpercent = Singleton<AMovMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else
		{
			iCrtRate = iInitCrtRate + iaddcrt;
			fCrtPow = fInitCrtPow;
			fDamDec = 1f - fInitDamDec;
			iAvoidRate = iInitAvoidRate + iaddavd + iAvdRate;
			fAtkRange = fInitAtkRange;
			fDefIgn = 1f - fignrate;
			if (fDefIgn < 0f)
			{
				fDefIgn = 0f;
			}

			fatkpercent = 1f;
			fdefpercent = 1f;
			// This branch is only reached with bPvp false, so the test reduces to !bDungeon: only
			// units outside dungeons get MHpMgr's health factor.
			if (!bDungeon && !bPvp)
			{
				fhppercent = Singleton<MHpMgr>.Instance.GetDecPercent();
			}
			else
			{
				fhppercent = 1f;
			}
			ftimepercent = 1f;
			fmovpercent = 1f;
		}

		float fatkrate = 0f;
		float fdefrate = 0f;
		float fspdrate = 0f;

		// Passive indices whose value feeds the attack, defence or attack-speed rate, read from
		// BaseValueF[0] plus level times IncValueF[0].
		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case 70:
				case 5:
					fatkrate = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				case 72:
				case 12:
				case 57:
					fdefrate = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				case 71:
				case 2:
					fspdrate = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case 70:
				case 5:
					fatkrate = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				case 72:
				case 12:
				case 57:
					fdefrate = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				case 71:
				case 2:
					fspdrate = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				default:
					break;
			}
		}

		// Example: manager 1.2, fAtkRate 0.1, no force rate or passive gives 1.2 * 1.1 = 1.32.
		// Time is additive then divides: 1.1 s / (1 + 0.1) = 1.0 s between attacks.
		fatkpercent *= 1f + fAtkRate + fForceImpr + fatkrate;
		fdefpercent *= 1f + fDefRate + fForceImpr + fdefrate;
		ftimepercent = ftimepercent + fSpdRate + fspdrate;
		fAtkTime = fInitAtkTime / ftimepercent;
		fmovpercent += fMovRate;

		fMoveSpd = fInitMoveSpd * fmovpercent;

		// Only the attack, defence and HP multipliers are dropped; attack time and move speed keep
		// their factors.
		if (!bSubInc)
		{
			fatkpercent = 1f;
			fdefpercent = 1f;
			fhppercent = 1f;
		}

		// Example: biInitAtk 1000 times 1.32 is 1320; with iAtkCnt 2 each hit is 660, and a crit
		// at fCrtPow 1.5 is 990.
		biAtk = BigInteger.MultiplyFloat(biInitAtk, fatkpercent);
		biAtkNormal = biAtk / iAtkCnt;
		biAtkNormalSyn = BigInteger.MultiplyFloat(biAtk, DataMgr.constData.BTL_SynAtk) / iAtkCnt;
		biAtkCrt = BigInteger.MultiplyFloat(biAtkNormal, fCrtPow);
		biAtkCrtSyn = BigInteger.MultiplyFloat(biAtkNormalSyn, fCrtPow);
		biDef = BigInteger.MultiplyFloat(biInitDef, fdefpercent);
		biHp = BigInteger.MultiplyFloat(biInitHp, fhppercent);
		// Maximum HP is floored at 1, so the HP-bar ratio below always divides by at least 1.
		if (biHp <= 0L)
		{
			biHp = new BigInteger(1L);
		}

		// A full setup refills HP; the update methods keep the current bar ratio instead.
		biBtlHp = biHp;
		hpBar.SetValue(1f);

		// Attacks stay blocked until Update sees fAttackTick reach the new fAtkTime.
		SetAttackable(false);

		SetStateForce(eState.Idle);
	}

	/// <summary>
	/// Replaces base HP and rebuilds maximum HP with the same source rules as SetCharInfo while
	/// keeping the current ratio: at 40% and a new maximum of 3000, current HP becomes 1200.
	/// </summary>
	public void SetCharHp(BigInteger bihp, BigInteger bihpbattle)
	{
		biInitHp = bihp;

		float fhppercent = 1f;

		if (iTeam == 0)
		{
			if (bDungeon)
			{
				fhppercent = Singleton<AHpMgr>.Instance.GetTotalDgPercent(iCharIndex);
			}
			else
			{
				fhppercent = Singleton<AHpMgr>.Instance.GetTotalPercent(iCharIndex);
			}
		}
		else if (bPvp)
		{
			fhppercent = Singleton<AHpMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else if (!bDungeon && !bPvp)
		{
			fhppercent = Singleton<MHpMgr>.Instance.GetDecPercent();
		}
		else
		{
			fhppercent = 1f;
		}

		if (!bSubInc)
		{
			fhppercent = 1f;
		}

		biHp = BigInteger.MultiplyFloat(biInitHp, fhppercent);
		if (biHp <= 0L)
		{
			biHp = new BigInteger(1L);
		}

		// Scaling by the bar ratio keeps the visible bar unchanged while maximum HP changes.
		biBtlHp = BigInteger.MultiplyFloat(biHp, hpBar.GetValue());
	}

	public BigInteger GetFullHp()
	{
		return biHp;
	}

	public BigInteger GetCurHp()
	{
		return biBtlHp;
	}

	public float GetHpFloat()
	{
		return hpBar.GetValue();
	}

	/// <summary>
	/// Sums every active attack buff plus each slot's contract-devil stacks. It must run before
	/// UpdateCharAtk for a change to show; duplicates stack, so two +0.1 entries give 0.2.
	/// </summary>
	protected void CalcIncAtkRate()
	{
		fAtkRate = 0f;

		for (int i = 0; i < incAtkList.Count; i++)
		{
			fAtkRate += incAtkList[i].fIncRate;
		}

		if (iPassiveSkill == Global.SKILLNAME_CONTRACTDEVIL)
		{
			fAtkRate += incContractDevil.fIncRate;
		}

		if (iPassiveKano == Global.SKILLNAME_CONTRACTDEVIL)
		{
			fAtkRate += incContractDevilKano.fIncRate;
		}
	}

	protected void CalcIncDefRate()
	{
		fDefRate = 0f;

		for (int i = 0; i < incDefList.Count; i++)
		{
			fDefRate += incDefList[i].fIncRate;
		}
	}

	protected void CalcIncAvdRate()
	{
		iAvdRate = 0;

		for (int i = 0; i < incAvdList.Count; i++)
		{
			iAvdRate += incAvdList[i].iIncRate;
		}
	}

	/// <summary>
	/// Contract devil feeds attack speed with the same fIncRate it adds to attack.
	/// </summary>
	protected void CalcIncSpdRate()
	{
		fSpdRate = 0f;

		for (int i = 0; i < incSpdList.Count; i++)
		{
			fSpdRate += incSpdList[i].fIncRate;
		}

		if (iPassiveSkill == Global.SKILLNAME_CONTRACTDEVIL)
		{
			fSpdRate += incContractDevil.fIncRate;
		}

		if (iPassiveKano == Global.SKILLNAME_CONTRACTDEVIL)
		{
			fSpdRate += incContractDevilKano.fIncRate;
		}
	}

	protected void CalcIncMovRate()
	{
		fMovRate = 0f;

		for (int i = 0; i < incMovList.Count; i++)
		{
			fMovRate += incMovList[i].fIncRate;
		}
	}

	/// <summary>
	/// Replaces base attack, defence and HP and rebuilds them without touching crit, avoid, range
	/// or speed, keeping the HP ratio: at half HP with a new maximum of 2000, biBtlHp becomes 1000.
	/// </summary>
	public void UpdateCharInfo(BigInteger biatkpw, BigInteger bidefpw, BigInteger bihp)
	{
		biInitAtk = biatkpw;
		biInitDef = bidefpw;
		biInitHp = bihp;

		float fatkrate = 0f;
		float fdefrate = 0f;

		float fatkpercent = 1f;
		float fdefpercent = 1f;
		float fhppercent = 1f;

		if (iTeam == 0)
		{
			if (bDungeon)
			{
				fatkpercent = Singleton<AAtkMgr>.Instance.GetTotalDgPercent(iCharIndex);
				fdefpercent = Singleton<ADefMgr>.Instance.GetTotalDgPercent(iCharIndex);
				fhppercent = Singleton<AHpMgr>.Instance.GetTotalDgPercent(iCharIndex);
			}
			else
			{
				fatkpercent = Singleton<AAtkMgr>.Instance.GetTotalPercent(iCharIndex);
				fdefpercent = Singleton<ADefMgr>.Instance.GetTotalPercent(iCharIndex);
				fhppercent = Singleton<AHpMgr>.Instance.GetTotalPercent(iCharIndex);
			}
		}
		else if (bPvp)
		{
			fatkpercent = Singleton<AAtkMgr>.Instance.GetTotalPercent(iCharIndex);
			fdefpercent = Singleton<ADefMgr>.Instance.GetTotalPercent(iCharIndex);
			fhppercent = Singleton<AHpMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else
		{
			fatkpercent = 1f;
			fdefpercent = 1f;
			if (!bDungeon && !bPvp)
			{
				fhppercent = Singleton<MHpMgr>.Instance.GetDecPercent();
			}
			else
			{
				fhppercent = 1f;
			}
		}

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case 70:
				case 5:
					fatkrate = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				case 72:
				case 12:
				case 57:
					fdefrate = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case 70:
				case 5:
					fatkrate = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				case 72:
				case 12:
				case 57:
					fdefrate = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				default:
					break;
			}
		}

		fatkpercent *= 1f + fAtkRate + fForceImpr + fatkrate;
		fdefpercent *= 1f + fDefRate + fForceImpr + fdefrate;

		if (!bSubInc)
		{
			fatkpercent = 1f;
			fdefpercent = 1f;
			fhppercent = 1f;
		}

		biAtk = BigInteger.MultiplyFloat(biInitAtk, fatkpercent);
		biAtkNormal = biAtk / iAtkCnt;
		biAtkNormalSyn = BigInteger.MultiplyFloat(biAtk, DataMgr.constData.BTL_SynAtk) / iAtkCnt;
		biAtkCrt = BigInteger.MultiplyFloat(biAtkNormal, fCrtPow);
		biAtkCrtSyn = BigInteger.MultiplyFloat(biAtkNormalSyn, fCrtPow);
		biDef = BigInteger.MultiplyFloat(biInitDef, fdefpercent);
		biHp = BigInteger.MultiplyFloat(biInitHp, fhppercent);
		if (biHp <= 0L)
		{
			biHp = new BigInteger(1L);
		}

		// The bar still holds the ratio from before the change, so current HP is rescaled to the
		// new maximum.
		float fhpratio = hpBar.GetValue();

		biBtlHp = BigInteger.MultiplyFloat(biHp, fhpratio);
	}

	/// <summary>
	/// Same rebuild from the stored base values, for when managers, buffs or the force rate changed
	/// instead of the base stats.
	/// </summary>
	public void UpdateCharInfo()
	{
		float fatkrate = 0f;
		float fdefrate = 0f;

		float fatkpercent = 1f;
		float fdefpercent = 1f;
		float fhppercent = 1f;

		if (iTeam == 0)
		{
			if (bDungeon)
			{
				fatkpercent = Singleton<AAtkMgr>.Instance.GetTotalDgPercent(iCharIndex);
				fdefpercent = Singleton<ADefMgr>.Instance.GetTotalDgPercent(iCharIndex);
				fhppercent = Singleton<AHpMgr>.Instance.GetTotalDgPercent(iCharIndex);
			}
			else
			{
				fatkpercent = Singleton<AAtkMgr>.Instance.GetTotalPercent(iCharIndex);
				fdefpercent = Singleton<ADefMgr>.Instance.GetTotalPercent(iCharIndex);
				fhppercent = Singleton<AHpMgr>.Instance.GetTotalPercent(iCharIndex);
			}
		}
		else if (bPvp)
		{
			fatkpercent = Singleton<AAtkMgr>.Instance.GetTotalPercent(iCharIndex);
			fdefpercent = Singleton<ADefMgr>.Instance.GetTotalPercent(iCharIndex);
			fhppercent = Singleton<AHpMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else
		{
			fatkpercent = 1f;
			fdefpercent = 1f;
			if (!bDungeon && !bPvp)
			{
				fhppercent = Singleton<MHpMgr>.Instance.GetDecPercent();
			}
			else
			{
				fhppercent = 1f;
			}
		}

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case 70:
				case 5:
					fatkrate = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				case 72:
				case 12:
				case 57:
					fdefrate = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case 70:
				case 5:
					fatkrate = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				case 72:
				case 12:
				case 57:
					fdefrate = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				default:
					break;
			}
		}

		fatkpercent *= 1f + fAtkRate + fForceImpr + fatkrate;
		fdefpercent *= 1f + fDefRate + fForceImpr + fdefrate;

		if (!bSubInc)
		{
			fatkpercent = 1f;
			fdefpercent = 1f;
			fhppercent = 1f;
		}

		biAtk = BigInteger.MultiplyFloat(biInitAtk, fatkpercent);
		biAtkNormal = biAtk / iAtkCnt;
		biAtkNormalSyn = BigInteger.MultiplyFloat(biAtk, DataMgr.constData.BTL_SynAtk) / iAtkCnt;
		biAtkCrt = BigInteger.MultiplyFloat(biAtkNormal, fCrtPow);
		biAtkCrtSyn = BigInteger.MultiplyFloat(biAtkNormalSyn, fCrtPow);
		biDef = BigInteger.MultiplyFloat(biInitDef, fdefpercent);
		biHp = BigInteger.MultiplyFloat(biInitHp, fhppercent);
		if (biHp <= 0L)
		{
			biHp = new BigInteger(1L);
		}

		float fhpratio = hpBar.GetValue();

		biBtlHp = BigInteger.MultiplyFloat(biHp, fhpratio);
	}

	/// <summary>
	/// Rebuilds attack and its four per-hit values only, reusing the stored fCrtPow; it runs after
	/// every attack buff change.
	/// </summary>
	public void UpdateCharAtk()
	{
		float fatkrate = 0f;

		float fatkpercent = 1f;

		if (iTeam == 0)
		{
			if (bDungeon)
			{
				fatkpercent = Singleton<AAtkMgr>.Instance.GetTotalDgPercent(iCharIndex);
			}
			else
			{
				fatkpercent = Singleton<AAtkMgr>.Instance.GetTotalPercent(iCharIndex);
			}
		}
		else if (bPvp)
		{
			fatkpercent = Singleton<AAtkMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else
		{
			fatkpercent = 1f;
		}

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case 5:
				case 70:
					fatkrate += DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case 5:
				case 70:
					fatkrate = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				default:
					break;
			}
		}

		fatkpercent *= 1f + fAtkRate + fForceImpr + fatkrate;

		if (!bSubInc)
		{
			fatkpercent = 1f;
		}

		biAtk = BigInteger.MultiplyFloat(biInitAtk, fatkpercent);
		biAtkNormal = biAtk / iAtkCnt;
		biAtkNormalSyn = BigInteger.MultiplyFloat(biAtk, DataMgr.constData.BTL_SynAtk) / iAtkCnt;
		biAtkCrt = BigInteger.MultiplyFloat(biAtkNormal, fCrtPow);
		biAtkCrtSyn = BigInteger.MultiplyFloat(biAtkNormalSyn, fCrtPow);
	}

	/// <summary>
	/// Rebuilds biDef alone, with the same source rules and bSubInc override as SetCharInfo.
	/// </summary>
	public void UpdateCharDef()
	{
		float fdefrate = 0f;

		float fdefpercent = 1f;

		if (iTeam == 0)
		{
			if (bDungeon)
			{
				fdefpercent = Singleton<ADefMgr>.Instance.GetTotalDgPercent(iCharIndex);
			}
			else
			{
				fdefpercent = Singleton<ADefMgr>.Instance.GetTotalPercent(iCharIndex);
			}
		}
		else if (bPvp)
		{
			fdefpercent = Singleton<ADefMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else
		{
			fdefpercent = 1f;
		}

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case 12:
				case 57:
				case 72:
					fdefrate += DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case 12:
				case 57:
				case 72:
					fdefrate = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				default:
					break;
			}
		}

		fdefpercent *= 1f + fDefRate + fForceImpr + fdefrate;

		if (!bSubInc)
		{
			fdefpercent = 1f;
		}

		biDef = BigInteger.MultiplyFloat(biInitDef, fdefpercent);
	}

	/// <summary>
	/// Rebuilds maximum HP and rescales current HP by the bar ratio, so a higher HP factor raises
	/// both.
	/// </summary>
	public void UpdateCharHp()
	{
		float fhppercent = 1f;

		if (iTeam == 0)
		{
			if (bDungeon)
			{
				fhppercent = Singleton<AHpMgr>.Instance.GetTotalDgPercent(iCharIndex);
			}
			else
			{
				fhppercent = Singleton<AHpMgr>.Instance.GetTotalPercent(iCharIndex);
			}
		}
		else if (bPvp)
		{
			fhppercent = Singleton<AHpMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else if (!bDungeon && !bPvp)
		{
			fhppercent = Singleton<MHpMgr>.Instance.GetDecPercent();
		}
		else
		{
			fhppercent = 1f;
		}

		if (!bSubInc)
		{
			fhppercent = 1f;
		}

		biHp = BigInteger.MultiplyFloat(biInitHp, fhppercent);
		if (biHp <= 0L)
		{
			biHp = new BigInteger(1L);
		}

		biBtlHp = BigInteger.MultiplyFloat(biHp, hpBar.GetValue());
	}

	/// <summary>
	/// Crit chance is the base rate plus the crit passives of both slots; team 0 and PvP units then
	/// pass that through CRateMgr.
	/// </summary>
	public void UpdateCharCrtRate()
	{
		int iadd = 0;

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case Global.SKILLNAME_CRTRATE:
				case Global.SKILLNAME_UNCRTRATE:
					iadd = (int)(DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0] * 100f);
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case Global.SKILLNAME_CRTRATE:
				case Global.SKILLNAME_UNCRTRATE:
					iadd += (int)(DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0] * 100f);
					break;
				default:
					break;
			}
		}

		if (iTeam == 0)
		{
			iCrtRate = Singleton<CRateMgr>.Instance.GetTotalPercent(iCharIndex, iInitCrtRate + iadd);
		}
		else if (bPvp)
		{
			iCrtRate = Singleton<CRateMgr>.Instance.GetTotalPercent(iCharIndex, iInitCrtRate + iadd);
		}
		else
		{
			iCrtRate = iInitCrtRate + iadd;
		}
	}

	public void UpdateCharCrtPow()
	{
		if (iTeam == 0)
		{
			fCrtPow = Singleton<CPowMgr>.Instance.GetTotalPercent(iCharIndex, fInitCrtPow);
			// fCrtPow already includes the manager percent from the line above.
			biAtkCrt = BigInteger.MultiplyFloat(biAtkNormal, fCrtPow);
			biAtkCrtSyn = BigInteger.MultiplyFloat(biAtkNormalSyn, fCrtPow);
		}
		else if (bPvp)
		{
			fCrtPow = Singleton<CPowMgr>.Instance.GetTotalPercent(iCharIndex, fInitCrtPow);
			biAtkCrt = BigInteger.MultiplyFloat(biAtkNormal, fCrtPow);
			biAtkCrtSyn = BigInteger.MultiplyFloat(biAtkNormalSyn, fCrtPow);
		}
		else
		{
			fCrtPow = fInitCrtPow;
			biAtkCrt = BigInteger.MultiplyFloat(biAtkNormal, fCrtPow);
			biAtkCrtSyn = BigInteger.MultiplyFloat(biAtkNormalSyn, fCrtPow);
		}
	}

	/// <summary>
	/// Non-managed units turn the data reduction into a multiplier: 0.1 becomes 0.9 of each hit.
	/// </summary>
	public void UpdateCharDamDec()
	{
		if (iTeam == 0)
		{
			fDamDec = Singleton<DDecMgr>.Instance.GetDecPercent(iCharIndex, fInitDamDec);
		}
		else if (bPvp)
		{
			fDamDec = Singleton<DDecMgr>.Instance.GetDecPercent(iCharIndex, fInitDamDec);
		}
		else
		{
			fDamDec = 1f - fInitDamDec;
		}
	}

	/// <summary>
	/// The buff sum iAvdRate is added after the manager lookup, so buffs are not scaled by the
	/// manager.
	/// </summary>
	public void UpdateCharAvoidRate()
	{
		int iadd = 0;

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case Global.SKILLNAME_AVDRATE:
				case Global.SKILLNAME_UNAVDRATE:
					iadd = (int)(DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0] * 100f);
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case Global.SKILLNAME_AVDRATE:
				case Global.SKILLNAME_UNAVDRATE:
					iadd += (int)(DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0] * 100f);
					break;
				default:
					break;
			}
		}

		if (iTeam == 0)
		{
			iAvoidRate = Singleton<ARateMgr>.Instance.GetTotalPercent(iCharIndex, iInitAvoidRate + iadd) + iAvdRate;
		}
		else if (bPvp)
		{
			iAvoidRate = Singleton<ARateMgr>.Instance.GetTotalPercent(iCharIndex, iInitAvoidRate + iadd) + iAvdRate;
		}
		else
		{
			iAvoidRate = iInitAvoidRate + iadd + iAvdRate;
		}
	}

	/// <summary>
	/// Rebuilds fAtkTime from the time base. Buffs add to the manager factor rather than multiply
	/// it: 1.1 s / (1 + 0.2) is about 0.92 s.
	/// </summary>
	public void UpdateCharSpd()
	{
		float ftimerate = 0f;
		float fspdrate = 0f;

		if (iTeam == 0)
		{
			ftimerate = Singleton<ATimeMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else if (bPvp)
		{
			ftimerate = Singleton<ATimeMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else
		{
			ftimerate = 1f;
		}

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case 2:
				case 71:
					fspdrate = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case 2:
				case 71:
					fspdrate = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				default:
					break;
			}
		}

		ftimerate += fSpdRate + fspdrate;

		// Same as SetCharInfo: the time manager percent (1 for non-managed units) plus the rates.
		fAtkTime = fInitAtkTime / ftimerate;
	}

	/// <summary>
	/// Only team 0 and PvP units scale range by ARangeMgr; others use the converted data range as
	/// is.
	/// </summary>
	public void UpdateCharRange()
	{
		if (iTeam == 0)
		{
			fAtkRange = fInitAtkRange * Singleton<ARangeMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else if (bPvp)
		{
			fAtkRange = fInitAtkRange * Singleton<ARangeMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else
		{
			fAtkRange = fInitAtkRange;
		}
	}

	/// <summary>
	/// The move factor is manager plus buffs, so a 0.2 buff on a factor of 1 gives 1.2 times
	/// fInitMoveSpd.
	/// </summary>
	public void UpdateCharMov()
	{
		float fmovrate = 0f;

		if (iTeam == 0)
		{
			fmovrate = Singleton<AMovMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else if (bPvp)
		{
			fmovrate = Singleton<AMovMgr>.Instance.GetTotalPercent(iCharIndex);
		}
		else
		{
			fmovrate = 1f;
		}

		fmovrate += fMovRate;

		fMoveSpd = fInitMoveSpd * fmovrate;
	}

	/// <summary>
	/// The defence-ignore passives of both slots lower the defence factor, floored at 0 so defence
	/// never adds to a hit.
	/// </summary>
	public void UpdateCharDefIgn()
	{
		float fignrate = 0f;

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case 4:
				case 74:
					fignrate = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case 4:
				case 74:
					fignrate += DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				default:
					break;
			}
		}

		if (iTeam == 0)
		{
			fDefIgn = Singleton<DIgnMgr>.Instance.GetDecPercent(iCharIndex) - fignrate;
			if (fDefIgn < 0f)
			{
				fDefIgn = 0f;
			}
		}
		else if (bPvp)
		{
			fDefIgn = Singleton<DIgnMgr>.Instance.GetDecPercent(iCharIndex) - fignrate;
			if (fDefIgn < 0f)
			{
				fDefIgn = 0f;
			}
		}
		else
		{
			fDefIgn = 1f - fignrate;
			if (fDefIgn < 0f)
			{
				fDefIgn = 0f;
			}
		}
	}

	/// <summary>
	/// Recomputes only the cooldown length; the running countdown is left as it is.
	/// </summary>
	public void UpdateCharSRTime()
	{
		if (iTeam == 0)
		{
			fActiveReuseTime = fInitActiveReuseTime * Singleton<SRTimeMgr>.Instance.GetDecPercent(iCharIndex);
		}
		else if (bPvp)
		{
			fActiveReuseTime = fInitActiveReuseTime * Singleton<SRTimeMgr>.Instance.GetDecPercent(iCharIndex);
		}
		else
		{
			fActiveReuseTime = fInitActiveReuseTime;
		}
	}

	/// <summary>
	/// Puts the unit into battle and picks its first target. Dash-mowing actives start ready and
	/// are tried at once, and the sniper passive is scheduled 0.7 s later.
	/// </summary>
	public void StartBattle()
	{
		bDeadFirst = false;

		SetBattleNow(true);

		// PasvSniper checks bDungeon and bPvp itself, so it is scheduled on every start.
		Invoke("PasvSniper", 0.7f);

		iTargetIndex = -1;
		fAttackTick = 0f;

		// Dash mowing skips its first cooldown: a tick of 0 plus the ready flag let CheckSkill
		// fire it immediately, searching for a target first since the index was just cleared.
		switch (iActiveSkill)
		{
			case Global.SKILLNAME_DASHMOWING:
				fActiveReuseTick = 0f;
				bSkillAvail = true;
				CheckSkill(iActiveSkill, iActiveLevel, false);
				break;
		}

		switch (iActiveKano)
		{
			case Global.SKILLNAME_DASHMOWING:
				fKanoAReuseTick = 0f;
				bKanoAvail = true;
				CheckSkill(iActiveKano, iKanoLevel, true);
				break;
		}

		SearchTarget();
	}

	public void StopBattle()
	{
		// A dead unit keeps its Die state so the death timer keeps running.
		if (IsDead())
		{
			return;
		}

		SetBattleNow(false);
		iTargetIndex = -1;
		fAttackTick = 0f;

		SetState(eState.Idle);
	}

	/// <summary>
	/// Clears per-fight state. Hit counters, status counts, contract-devil stacks and status
	/// effects always reset; timed buffs and shields only with bresetskill, followed by stat
	/// rebuilds. bresetskillcool starts the active countdown at half: 60 s gives 30 s.
	/// </summary>
	public void ResetStateSkill(bool bresetskill, bool bresetskillcool)
	{
		iAtkCntCur = 0;
		iAtkCntCurKano = 0;

		iStunCnt = 0;
		iSilenceCnt = 0;

		iContractDevilCnt = 0;
		incContractDevil.fIncRate = 0f;
		incContractDevil.fTime = 0f;

		iContractDevilKanoCnt = 0;
		incContractDevilKano.fIncRate = 0f;
		incContractDevilKano.fTime = 0f;

		if (bresetskillcool)
		{
			fActiveReuseTick = fActiveReuseTime / 2f;
		}

		// Lists are recreated when null, since the clears below and CheckTime index them directly.
		if (incAtkList == null)
		{
			incAtkList = new List<Global.sIncStat>();
		}
		if (incDefList == null)
		{
			incDefList = new List<Global.sIncStat>();
		}
		if (incAvdList == null)
		{
			incAvdList = new List<Global.sIncRate>();
		}
		if (incSpdList == null)
		{
			incSpdList = new List<Global.sIncStat>();
		}
		if (incMovList == null)
		{
			incMovList = new List<Global.sIncStat>();
		}
		if (autoIncHpList == null)
		{
			autoIncHpList = new List<Global.sAutoHeal>();
		}
		if (protectionList == null)
		{
			protectionList = new List<Global.sProtection>();
		}
		if (subEfcList == null)
		{
			subEfcList = new List<Global.sSubEfc>();
		}

		subEfcList.Clear();

		if (bresetskill)
		{
			incAtkList.Clear();
			incDefList.Clear();
			incAvdList.Clear();
			incSpdList.Clear();
			incMovList.Clear();
			autoIncHpList.Clear();
			protectionList.Clear();

			skillProtectBarrier.StopSkill();
			skillHdProtectBarrier.StopSkill();
			skillGuardBarrier.StopSkill();
			skillReflectBarrier.StopSkill();
			skillSwordAura.StopSkill();

			// The rate sums come first, because each UpdateChar method reads the cached rate.
			CalcIncAtkRate();
			CalcIncDefRate();
			CalcIncAvdRate();
			CalcIncSpdRate();
			CalcIncMovRate();

			UpdateCharAtk();
			UpdateCharDef();
			UpdateCharAvoidRate();
			UpdateCharSpd();
			UpdateCharMov();
		}

		// The resistance effects stay on only while that passive is learned in either slot.
		if ((iPassiveSkill == Global.SKILLNAME_IMPHYSIC && iPassiveLevel >= 0) ||
		    (iPassiveKano == Global.SKILLNAME_IMPHYSIC && iKanoLevel >= 0))
		{
			skillImPhysic.PlaySkill();
		}
		else
		{
			skillImPhysic.StopSkill();
		}

		if ((iPassiveSkill == Global.SKILLNAME_IMMAGIC && iPassiveLevel >= 0) ||
		    (iPassiveKano == Global.SKILLNAME_IMMAGIC && iKanoLevel >= 0))
		{
			skillImMagic.PlaySkill();
		}
		else
		{
			skillImMagic.StopSkill();
		}
	}

	/// <summary>
	/// Does nothing when out of battle, dead or cleared. A negative index from GetTarget means no
	/// enemy is left and sends the unit into Clear; a dead target leaves it idle without a target.
	/// </summary>
	public void SearchTarget()
	{
		if (!GetBattleNow())
		{
			return;
		}

		if (IsDead())
		{
			return;
		}

		if (IsClear())
		{
			return;
		}

		iTargetIndex = battleMgr.GetTarget(iTeam, GetPosition());
		if (iTargetIndex < 0)
		{
			SetClear();
		}
		else if (battleMgr.GetTargetAlive(iTeam, iTargetIndex))
		{
			ProcessTargetAlive();
		}
		else
		{
			iTargetIndex = -1;

			SetState(eState.Idle);
		}
	}

	public void PlayAttackSound()
	{
		if (asAttack.clip != null)
		{
			asAttack.Play();
		}
	}

	/// <summary>
	/// Fires one normal shot at the current target, then counts hits for the slot passives. The
	/// value sent is picked from the four per-hit values by the crit roll and the synastry check,
	/// and scaled by 1 + fAddDamPsv when that bonus is positive.
	/// </summary>
	public void AttackFire()
	{
		if (!IsAttack())
		{
			return;
		}

		if (asAttack.clip != null)
		{
			asAttack.Play();
		}

		// The own-slot carrot bonus applies while the target HP that battleMgr reports is at or
		// under BaseValueF[1], and clears otherwise.
		if (iPassiveSkill == Global.SKILLNAME_CARROT &&
		    iPassiveLevel >= 0)
		{
			if (battleMgr.GetTargetHp(iTeam, iTargetIndex) <= DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[1])
			{
				fAddDamPsv = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
			}
			else
			{
				fAddDamPsv = 0f;
			}
		}

		if (iPassiveKano == Global.SKILLNAME_CARROT &&
			(iPassiveLevel < 0 || (iPassiveSkill != Global.SKILLNAME_CARROT && iPassiveSkill != Global.SKILLNAME_CRITIRONBODY)))
		{
			fAddDamPsv = 0f;
		}

		// A learned Kano carrot adds its bonus on top under the same HP test.
		if (iPassiveKano == Global.SKILLNAME_CARROT &&
			iKanoLevel >= 0 &&
			battleMgr.GetTargetHp(iTeam, iTargetIndex) <= DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[1])
		{
			fAddDamPsv += DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
		}

		// Both checks are made once per shot, so the same roll picks the value sent to the bullet.
		bool bCrt = Singleton<CRateMgr>.Instance.IsWithinBound(iCrtRate);
		bool bSynatry = battleMgr.GetTargetSynastry(iTeam, iTargetIndex, iCType);
		bool bAlive = true;

		// Example: a bonus of 0.2 on a crit of 990 sends 1188; with no bonus the stored value goes
		// out unchanged.
		if (fAddDamPsv <= 0f)
		{
			battleMgr.FireBullet
			(
				iBulletType,
				iTeam, iIndex, iCType,
				bCrt, fDefIgn,
				bSynatry ? (bCrt ? biAtkCrtSyn : biAtkNormalSyn) : (bCrt ? biAtkCrt : biAtkNormal),
				iTargetIndex
			);
		}
		else
		{
			if (bSynatry && bCrt)
			{
				battleMgr.FireBullet
				(
					iBulletType,
					iTeam, iIndex, iCType,
					bCrt, fDefIgn,
					BigInteger.MultiplyFloat(biAtkCrtSyn, 1f + fAddDamPsv),
					iTargetIndex
				);
			}
			else if (bSynatry)
			{
				battleMgr.FireBullet
				(
					iBulletType,
					iTeam, iIndex, iCType,
					bCrt, fDefIgn,
					BigInteger.MultiplyFloat(biAtkNormalSyn, 1f + fAddDamPsv),
					iTargetIndex
				);
			}
			else if (bCrt)
			{
				battleMgr.FireBullet
				(
					iBulletType,
					iTeam, iIndex, iCType,
					bCrt, fDefIgn,
					BigInteger.MultiplyFloat(biAtkCrt, 1f + fAddDamPsv),
					iTargetIndex
				);
			}
			else
			{
				battleMgr.FireBullet
				(
					iBulletType,
					iTeam, iIndex, iCType,
					bCrt, fDefIgn,
					BigInteger.MultiplyFloat(biAtkNormal, 1f + fAddDamPsv),
					iTargetIndex
				);
			}
		}

		// A kill sets bAlive false so the target-side procs below skip the dead target, and a new
		// target is picked at once.
		if (!battleMgr.GetTargetAlive(iTeam, iTargetIndex))
		{
			bAlive = false;
			SearchTarget();
		}

		iAtkCntCur++;
		iAtkCntCurKano++;

		// Every iAtkCnt shots the own-slot passive rolls: with iAtkCnt 3, shots 1 and 2 only
		// count, and shot 3 resets the counter and rolls.
		if (iAtkCntCur >= iAtkCnt)
		{
			iAtkCntCur = 0;

			if (iPassiveLevel >= 0)
			{
				switch (iPassiveSkill)
				{
					// At a BaseValueI[1] percent chance, cuts the running active cooldown by
					// BaseValueI[0] + level * IncValueI[0] seconds; it only rolls while that
					// cooldown is running.
					case 9:
						if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[1] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[1] &&
							fActiveReuseTick > 0f)
						{
							battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
							DecActiveReuseTime(DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0]);
						}
						break;
					// The bonus is cleared and rerolled each cycle; a success applies to the
					// following shots until the next cycle.
					case Global.SKILLNAME_CRITIRONBODY:
						fAddDamPsv = 0f;
						if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0])
						{
							battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
							fAddDamPsv = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
						}
						break;
					// Level-scaled chance: 10 + 2 * 5 = 20 means Random.Range(0, 100) must be
					// below 20, a 20% chance; it only fires on a target that survived the shot.
					case Global.SKILLNAME_THUNDERBOLT:
						if (bAlive &&
						    UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0])
						{
							battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
							battleMgr.UseSkillLightning(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, iPassiveLevel, iTargetIndex);
						}
						break;
					case Global.SKILLNAME_DEFDOWN:
						if (bAlive &&
						    UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0])
						{
							// Duration and power both grow with level from the skill data.
							float durat = DataMgr.Instance.skillDataList[iPassiveSkill].BaseTime + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncTime;
							float fpower = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
							battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
							battleMgr.DecTargetDef(iTeam, iTargetIndex, fpower, durat);
						}
						break;
					case Global.SKILLNAME_DEFDOWNDEATH:
						if (bAlive &&
						    UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0])
						{
							float durat = DataMgr.Instance.skillDataList[iPassiveSkill].BaseTime + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncTime;
							float fpower = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
							battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
							battleMgr.DecTargetDef(iTeam, iTargetIndex, fpower, durat);
						}
						break;
					// Unlike the target debuffs above, this roll does not require the target to be
					// alive.
					case Global.SKILLNAME_DARKBALL:
						if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0])
						{
							float durat = DataMgr.Instance.skillDataList[iPassiveSkill].BaseTime + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncTime;
							float fpower = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
							battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
							battleMgr.DecTargetAtk(iTeam, iTargetIndex, fpower, durat);
						}
						break;
					default:
						break;
				}
			}
		}

		// The Kano slot runs its own counter and the same proc table, using iKanoLevel.
		if (iAtkCntCurKano >= iAtkCnt)
		{
			iAtkCntCurKano = 0;

			if (iKanoLevel >= 0)
			{
				switch (iPassiveKano)
				{
					case 9:
						if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[1] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[1] &&
							fActiveReuseTick > 0f)
						{
							battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveKano);
							DecActiveReuseTime(DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[0]);
						}
						break;
					case Global.SKILLNAME_CRITIRONBODY:
						fAddDamPsv = 0f;
						if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[0])
						{
							battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveKano);
							fAddDamPsv = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
						}
						break;
					case Global.SKILLNAME_THUNDERBOLT:
						if (bAlive &&
							UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[0])
						{
							battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveKano);
							battleMgr.UseSkillLightning(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, iKanoLevel, iTargetIndex);
						}
						break;
					case Global.SKILLNAME_DEFDOWN:
						if (bAlive &&
							UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[0])
						{
							float durat = DataMgr.Instance.skillDataList[iPassiveKano].BaseTime + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncTime;
							float fpower = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
							battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveKano);
							battleMgr.DecTargetDef(iTeam, iTargetIndex, fpower, durat);
						}
						break;
					case Global.SKILLNAME_DEFDOWNDEATH:
						if (bAlive &&
							UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[0])
						{
							float durat = DataMgr.Instance.skillDataList[iPassiveKano].BaseTime + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncTime;
							float fpower = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
							battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveKano);
							battleMgr.DecTargetDef(iTeam, iTargetIndex, fpower, durat);
						}
						break;
					case Global.SKILLNAME_DARKBALL:
						if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[0])
						{
							float durat = DataMgr.Instance.skillDataList[iPassiveKano].BaseTime + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncTime;
							float fpower = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
							battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveKano);
							battleMgr.DecTargetAtk(iTeam, iTargetIndex, fpower, durat);
						}
						break;
					default:
						break;
				}
			}
		}
	}

	/// <summary>
	/// Delivers the dash-mowing hit, which UseSkill leaves empty; the own active wins when both
	/// slots hold it.
	/// </summary>
	public void SkillFire()
	{
		switch (iActiveSkill)
		{
			case Global.SKILLNAME_DASHMOWING:
				if (asAttack.clip != null)
				{
					asAttack.Play();
				}
				battleMgr.UseSkillDashMow(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, iActiveLevel, iTargetIndex);
				return;
		}

		switch (iActiveKano)
		{
			case Global.SKILLNAME_DASHMOWING:
				if (asAttack.clip != null)
				{
					asAttack.Play();
				}
				battleMgr.UseSkillDashMow(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, iKanoLevel, iTargetIndex);
				break;
		}
	}

	/// <summary>
	/// Ignored once dead; otherwise rebuilds attack from the current sources.
	/// </summary>
	public void SetAtkInc()
	{
		if (IsDead())
		{
			return;
		}

		UpdateCharAtk();
	}

	public void SetDefInc()
	{
		if (IsDead())
		{
			return;
		}

		UpdateCharDef();
	}

	public void ShowSpawnEfc()
	{
		ptcSpawn.Play(true);
	}

	/// <summary>
	/// Only an idle unit switches to Damage, so attacks and skills are not interrupted by hits.
	/// </summary>
	protected void ShowDamageEfc()
	{
		if (state == eState.Idle)
		{
			SetState(eState.Damage);
		}

		trfPtcDamage.localPosition = new Vector3(Random.Range(F_PtcDamMinX, F_PtcDamMaxX), Random.Range(F_PtcDamMinY, F_PtcDamMaxY), 0f);

		ptcDamage.Play(true);
	}

	/// <summary>
	/// Starts an attack on a living target: resets the timer, blocks further starts until Update
	/// reopens them, enters Attack and gives both active slots a chance to fire first. A dead or
	/// missing target leads to SearchTarget instead.
	/// </summary>
	protected void SetAttack()
	{
		if (!GetBattleNow())
		{
			return;
		}

		if (IsDead())
		{
			return;
		}

		if (battleMgr.GetTargetAlive(iTeam, iTargetIndex))
		{
			fAttackTick = 0f;
			SetAttackable(false);
			SetState(eState.Attack);

			CheckSkill(iActiveSkill, iActiveLevel, false);
			CheckSkill(iActiveKano, iKanoLevel, true);

			iAttackTimes++;
			if (iAttackTimes > 5)
			{
				SearchTarget();
			}
		}
		else
		{
			SearchTarget();
		}
	}

	/// <summary>
	/// Has no effect when the countdown is not running, and never takes it below 0: 5 s left minus
	/// 8 leaves 0.
	/// </summary>
	public void DecActiveReuseTime(float fdectime)
	{
		if (fActiveReuseTick <= 0f)
		{
			return;
		}

		fActiveReuseTick -= fdectime;
		if (fActiveReuseTick < 0f)
		{
			fActiveReuseTick = 0f;
		}
	}

	/// <summary>
	/// Adds a shield sized as a fraction of maximum HP: 0.2 of 5000 absorbs 1000. A negative
	/// fraction stores -1, which SetDamage treats as blocking every hit until the shield times out.
	/// freflect is the share of absorbed damage sent at this unit's own target.
	/// </summary>
	public void ShieldProtect(float fprotecthp, float ftime, float freflect, int iskillindex = -1)
	{
		Global.sProtection protection = new Global.sProtection();
		protection.fTime = ftime;
		protection.biHp = (fprotecthp < 0f) ? new BigInteger(-1L) : BigInteger.MultiplyFloat(biHp, fprotecthp);
		protection.fReflect = freflect;
		protection.iSkillIndex = iskillindex;
		protectionList.Add(protection);

		bProtection = true;

		switch (iskillindex)
		{
			case Global.SKILLNAME_ATFIELD:
				skillHdProtectBarrier.PlaySkill();
				skillHdProtectBarrier.PlaySkillSound();
				break;
			case Global.SKILLNAME_REFLECT:
				skillReflectBarrier.PlaySkill();
				break;
			case Global.SKILLNAME_GUARDBARRIER:
				skillGuardBarrier.PlaySkill();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Adds a timed attack buff that stacks additively with the others and rebuilds attack at once;
	/// CheckTime removes it after ftime.
	/// </summary>
	public void IncAtk(float fpercent, float ftime, int iskillindex = -1)
	{
		Global.sIncStat incatk = new Global.sIncStat();
		incatk.fTime = ftime;
		incatk.fIncRate = fpercent;
		incatk.iSkillIndex = iskillindex;
		incAtkList.Add(incatk);

		CalcIncAtkRate();

		UpdateCharAtk();

		switch (iskillindex)
		{
			case Global.SKILLNAME_SWORDAURA:
				skillSwordAura.PlaySkill();
				skillSwordAura.PlaySkillSound();
				break;
			default:
				break;
		}
	}

	public void IncDef(float fpercent, float ftime, int iskillindex = -1)
	{
		Global.sIncStat incdef = new Global.sIncStat();
		incdef.fTime = ftime;
		incdef.fIncRate = fpercent;
		incdef.iSkillIndex = iskillindex;
		incDefList.Add(incdef);

		CalcIncDefRate();

		UpdateCharDef();

		switch (iskillindex)
		{
			case Global.SKILLNAME_PROTECTBARRIER:
				skillProtectBarrier.PlaySkill();
				skillProtectBarrier.PlaySkillSound();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Integer rate, added to avoid after the manager lookup.
	/// </summary>
	public void IncAvd(int irate, float ftime, int iskillindex = -1)
	{
		Global.sIncRate incavd = new Global.sIncRate();
		incavd.fTime = ftime;
		incavd.iIncRate = irate;
		incavd.iSkillIndex = iskillindex;
		incAvdList.Add(incavd);

		CalcIncAvdRate();

		UpdateCharAvoidRate();
	}

	/// <summary>
	/// Timed attack-speed buff; UpdateCharSpd divides the time base by the larger factor, so the
	/// next attack comes sooner.
	/// </summary>
	public void IncSpd(float fpercent, float ftime, int iskillindex = -1)
	{
		Global.sIncStat incspd = new Global.sIncStat();
		incspd.fTime = ftime;
		incspd.fIncRate = fpercent;
		incspd.iSkillIndex = iskillindex;
		incSpdList.Add(incspd);

		CalcIncSpdRate();

		UpdateCharSpd();
	}

	public void IncMov(float fpercent, float ftime, int iskillindex = -1)
	{
		Global.sIncStat incmov = new Global.sIncStat();
		incmov.fTime = ftime;
		incmov.fIncRate = fpercent;
		incmov.iSkillIndex = iskillindex;
		incMovList.Add(incmov);

		CalcIncMovRate();

		UpdateCharMov();

		switch (iskillindex)
		{
			case Global.SKILLNAME_BAYOTCHARGE:
				skillSustainRecovUp.PlaySkill();
				skillSustainRecovUp.PlaySkillSound();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Heals fpercent of maximum HP now, then on every second CheckTime tick until ftime runs out:
	/// 3 s gives this heal plus three more.
	/// </summary>
	public void AutoIncHp(float fpercent, float ftime, int iskillindex = -1)
	{
		Global.sAutoHeal autohp = new Global.sAutoHeal();
		autohp.fTime = ftime;
		autohp.fValue = fpercent;
		autohp.bSwitch = true;
		autoIncHpList.Add(autohp);

		SetHeal(fpercent, iskillindex);

		switch (iskillindex)
		{
			case Global.SKILLNAME_VITALSEAN:
				skillVitalSeaHeal.PlaySkill();
				break;
			case Global.SKILLNAME_SUSRECOV:
				skillSustainRecov.PlaySkill();
				break;
			case Global.SKILLNAME_SUSRECOVSKILL:
				skillSustainRecovUp.PlaySkill();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Applies a status effect unless the unit is dead, reviving, immune through passive index 7 in
	/// either slot, or the type is All. A rate under 100 is a percent chance: 30 lets
	/// Random.Range(0, 100) values 0 to 29 through.
	/// </summary>
	public void SetUnusual(Global.eSkillSubEfcType subefctype, int irate, float ftime, BigInteger bidam)
	{
		if (IsDead())
		{
			return;
		}

		if (bRevive)
		{
			return;
		}

		if (iPassiveSkill == 7 &&
		    iPassiveLevel >= 0)
		{
			return;
		}

		if (iPassiveKano == 7 &&
			iKanoLevel >= 0)
		{
			return;
		}

		if (subefctype == Global.eSkillSubEfcType.All)
		{
			return;
		}

		if (irate < 100)
		{
			if (Random.Range(0, 100) >= irate)
			{
				return;
			}
		}

		switch (subefctype)
		{
			case Global.eSkillSubEfcType.Stun:
				iStunCnt++;
				SetState(eState.Stun);

				battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.Unusual);
				break;
			case Global.eSkillSubEfcType.Silence:
				iSilenceCnt++;

				battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.Unusual);
				break;
			// Push moves the unit at once and is not stored; being pushed into range of a target
			// can start an attack.
			case Global.eSkillSubEfcType.Push:
				if (!GetCanMove())
				{
					return;
				}

				if (iTargetIndex < 0)
				{
					// bidam only supplies the sign flag MoveUtil.PushFrame receives.
					MoveUtil.PushFrame(charController, bidam.IsNegative, ftime);
				}
				else
				{
					float fdist = MoveUtil.PushFrame(charController, v3TargetPos, bidam.IsNegative, ftime);
					if (fdist <= fAtkRange && GetAttackable())
					{
						SetAttack();
					}
				}

				if (iTeam == 0)
				{
					battleMgr.SetFrontPos(trfSelf.position);
				}
				else
				{
					battleMgr.SetFrontEnemyPos(trfSelf.position);
				}
				return;
			default:
				battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.Unusual);
				break;
		}

		// Stun, silence and the damage-over-time types are stored here; CheckTime counts them down
		// and deals biDam as the tick damage for burn, poison and blood.
		Global.sSubEfc subefc = new Global.sSubEfc();
		subefc.subEfcType = subefctype;
		subefc.fTime = ftime;
		subefc.biDam = bidam;
		subefc.bSwitch = true;
		subEfcList.Add(subefc);
	}

	/// <summary>
	/// Damage that skips avoid, shields, defence and passives; only fDamDec scales it, and a zero
	/// or negative amount still deals 1. Returns true when the unit is or becomes dead.
	/// </summary>
	public bool SetDamagePure(BigInteger bidmg)
	{
		if (IsDead())
		{
			return true;
		}

		if (!GetBattleNow())
		{
			return false;
		}

		if (bRevive)
		{
			return false;
		}

		if (bidmg.IsNegative || bidmg.IsZero)
		{
			bidmg = 1L;
		}
		else if (fDamDec <= 0f)
		{
			bidmg = 0L;
		}
		else
		{
			bidmg = BigInteger.MultiplyFloat(bidmg, fDamDec);
		}

		ShowDamageEfc();

		// Lowering HP before the death test lets overkill go negative; it is clamped back to 0
		// below.
		biBtlHp -= bidmg;

		battleMgr.ShowDamage(GetDmgTrfPos(), iTeam, false, bidmg);

		goHpBar.SetActive(true);

		bool bdie = biBtlHp.IsZero || biBtlHp.IsNegative;
		if (bdie)
		{
			biBtlHp = 0;
			hpBar.SetValue(0f);

			SetDead();
		}
		else
		{
			hpBar.SetValue(BigInteger.DivideToFloat(biBtlHp, biHp));
		}

		return bdie;
	}

	/// <summary>
	/// Full hit pipeline: evasion passives and the avoid roll, shields, defence, damage reduction,
	/// defensive passives, then HP. Returns true only when the unit is or becomes dead; a miss,
	/// block or full absorb returns false.
	/// </summary>
	public bool SetDamage(bool bcritical, float fdefign, int ictype, BigInteger bidmg, int ifrom, bool breflectable = true)
	{
		if (IsDead())
		{
			return true;
		}

		if (!GetBattleNow())
		{
			return false;
		}

		if (bRevive)
		{
			return false;
		}

		int iplus = 0;

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case 7:
					if (Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0])
					{
						return false;
					}
					break;
				// Below the HP ratio BaseValueF[1], this passive adds to the avoid rate for this
				// one hit.
				case 22:
					if (GetCharHpFloat() < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[1])
					{
						iplus = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0];
					}
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case 7:
					if (Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[0])
					{
						return false;
					}
					break;
				case 22:
					if (GetCharHpFloat() < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[1])
					{
						iplus = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[0];
					}
					break;
				default:
					break;
			}
		}

		if (Singleton<ARateMgr>.Instance.IsWithinBound(iAvoidRate + iplus))
		{
			battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.Miss);
			return false;
		}

		// Shields absorb in order. Example: shields of 50 and 100 against a hit of 120; the first
		// breaks and leaves 70, the second keeps 30 and the hit ends showing 0.
		if (bProtection)
		{
			for (int i = 0; i < protectionList.Count; i++)
			{
				if (protectionList[i].biHp.IsNegative)
				{
					return false;
				}
				else if (protectionList[i].biHp > bidmg)
				{
					// The shield takes the whole hit; any reflection goes to this unit's own
					// target, not to the attacker ifrom.
					protectionList[i].biHp -= bidmg;
					battleMgr.ShowDamage(GetDmgTrfPos(), iTeam, bcritical, 0L);

					if (protectionList[i].fReflect > 0f)
					{
						battleMgr.SetTargetDamageNoReflect(iTeam, iIndex, iCType, iTargetIndex, false, 0f, BigInteger.MultiplyFloat(bidmg, protectionList[i].fReflect));
					}

					return false;
				}
				else
				{
					bidmg -= protectionList[i].biHp;

					switch (protectionList[i].iSkillIndex)
					{
						case Global.SKILLNAME_ATFIELD:
							skillHdProtectBarrier.StopSkill();
							break;
						case Global.SKILLNAME_REFLECT:
							skillReflectBarrier.StopSkill();
							break;
						case Global.SKILLNAME_GUARDBARRIER:
							skillGuardBarrier.StopSkill();
							break;
						default:
							break;
					}

					// Because of the removal, the next shield moves into slot i; stepping i back
					// lets it take the rest of this hit.
					protectionList.RemoveAt(i);
					i--;

					bProtection = protectionList.Count > 0;

					if (bidmg.IsZero || bidmg.IsNegative)
					{
						battleMgr.ShowDamage(GetDmgTrfPos(), iTeam, bcritical, 0L);
						return false;
					}
				}
			}
		}

		// Defence is subtracted after scaling by the attacker's factor: 300 - 200 * 0.5 = 200,
		// then fDamDec 0.9 gives 180. A result at or below 0 becomes 1, so a hit that gets past
		// shields always lands.
		bidmg -= BigInteger.MultiplyFloat(biDef, fdefign);

		if (bidmg.IsNegative || bidmg.IsZero)
		{
			bidmg = 1L;
		}
		else if (fDamDec <= 0f)
		{
			bidmg = 0L;
		}
		else
		{
			bidmg = BigInteger.MultiplyFloat(bidmg, fDamDec);
		}

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				// Resistance passives cut damage of the matching type by the skill fraction, so
				// 0.3 leaves 70%; a result of 0 or less ends the hit with no damage.
				case Global.SKILLNAME_IMPHYSIC:
					if (ictype == Global.CTYPE_PHYSIC)
					{
						bidmg = BigInteger.MultiplyFloat(bidmg, 1f - (DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0]));
						battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.ImPhysic);

						if (bidmg.IsZero || bidmg.IsNegative)
						{
							return false;
						}
					}
					break;
				case Global.SKILLNAME_IMMAGIC:
					if (ictype == Global.CTYPE_MAGIC)
					{
						bidmg = BigInteger.MultiplyFloat(bidmg, 1f - (DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0]));
						battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.ImMagic);

						if (bidmg.IsZero || bidmg.IsNegative)
						{
							return false;
						}
					}
					break;
				// The reflect chance is the flat BaseValueI[0]; the reflected share grows with
				// level and goes to this unit's own target.
				case 12:
					if (breflectable &&
						ifrom >= 0 &&
					    UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0])
					{
						float freflectiv = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[1] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[1];
						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
						battleMgr.SetTargetDamageNoReflect(iTeam, iIndex, iCType, iTargetIndex, false, 0f, BigInteger.MultiplyFloat(bidmg, freflectiv));
					}
					break;
				// Team-wide attack and defence buff, gated by chance and the passive cooldown,
				// which it restarts.
				case 21:
					if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] &&
						fPsvReuseTick <= 0f)
					{
						fPsvReuseTick = fPsvReuseTime;

						float durat = DataMgr.Instance.skillDataList[iPassiveSkill].BaseTime + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncTime;
						float fpower = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
						battleMgr.IncAtkAll(iTeam, fpower, durat);
						battleMgr.IncDefAll(iTeam, fpower, durat);
					}
					break;
				case Global.SKILLNAME_HPHEAL:
					if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0])
					{
						float fpower = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
						SetHeal(fpower, iPassiveSkill);
					}
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case Global.SKILLNAME_IMPHYSIC:
					if (ictype == Global.CTYPE_PHYSIC)
					{
						bidmg = BigInteger.MultiplyFloat(bidmg, 1f - (DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0]));
						battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.ImPhysic);

						if (bidmg.IsZero || bidmg.IsNegative)
						{
							return false;
						}
					}
					break;
				case Global.SKILLNAME_IMMAGIC:
					if (ictype == Global.CTYPE_MAGIC)
					{
						bidmg = BigInteger.MultiplyFloat(bidmg, 1f - (DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0]));
						battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.ImMagic);

						if (bidmg.IsZero || bidmg.IsNegative)
						{
							return false;
						}
					}
					break;
				case 12:
					if (breflectable &&
					    ifrom >= 0 &&
					    UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0])
					{
						float freflectiv = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[1] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[1];
						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveKano);
						battleMgr.SetTargetDamageNoReflect(iTeam, iIndex, iCType, iTargetIndex, false, 0f, BigInteger.MultiplyFloat(bidmg, freflectiv));
					}
					break;
				case 21:
					if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] &&
					    fPsvReuseTick <= 0f)
					{
						fPsvReuseTick = fPsvReuseTime;

						float durat = DataMgr.Instance.skillDataList[iPassiveKano].BaseTime + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncTime;
						float fpower = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveKano);
						battleMgr.IncAtkAll(iTeam, fpower, durat);
						battleMgr.IncDefAll(iTeam, fpower, durat);
					}
					break;
				case Global.SKILLNAME_HPHEAL:
					if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0])
					{
						float fpower = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
						SetHeal(fpower, iPassiveKano);
					}
					break;
				default:
					break;
			}
		}

		ShowDamageEfc();

		biBtlHp -= bidmg;

		// In PvP, damage to team 1 from a known attacker is credited to that attacker's total.
		if (bPvp &&
		    iTeam == 1 &&
		    ifrom >= 0)
		{
			battleMgr.AddDeal(ifrom, bidmg);
		}

		battleMgr.ShowDamage(GetDmgTrfPos(), iTeam, bcritical, bidmg);

		goHpBar.SetActive(true);

		bool bdie = biBtlHp.IsZero || biBtlHp.IsNegative;
		if (bdie)
		{
			biBtlHp = 0;
			hpBar.SetValue(0f);

			SetDead();
		}
		else
		{
			hpBar.SetValue(BigInteger.DivideToFloat(biBtlHp, biHp));
		}

		return bdie;
	}

	/// <summary>
	/// Deals a share of this unit's maximum HP, so 0.1 of 5000 is 500. It goes through avoid,
	/// shields and the passives but not defence or fDamDec.
	/// </summary>
	public bool SetDamageHpRate(int ictype, float fdamrate, int ifrom, bool breflectable = true)
	{
		if (IsDead())
		{
			return true;
		}

		if (!GetBattleNow())
		{
			return false;
		}

		if (bRevive)
		{
			return false;
		}

		int iplus = 0;

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case 7:
					if (Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0])
					{
						return false;
					}
					break;
				case 22:
					if (GetCharHpFloat() < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[1])
					{
						iplus = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0];
					}
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case 7:
					if (Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[0])
					{
						return false;
					}
					break;
				case 22:
					if (GetCharHpFloat() < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[1])
					{
						iplus = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[0];
					}
					break;
				default:
					break;
			}
		}

		if (Singleton<ARateMgr>.Instance.IsWithinBound(iAvoidRate + iplus))
		{
			battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.Miss);
			return false;
		}

		BigInteger bidmg = BigInteger.MultiplyFloat(biHp, fdamrate);

		if (bProtection)
		{
			for (int i = 0; i < protectionList.Count; i++)
			{
				if (protectionList[i].biHp.IsNegative)
				{
					return false;
				}
				else if (protectionList[i].biHp > bidmg)
				{
					protectionList[i].biHp -= bidmg;
					battleMgr.ShowDamage(GetDmgTrfPos(), iTeam, false, 0L);

					if (protectionList[i].fReflect > 0f)
					{
						battleMgr.SetTargetDamageNoReflect(iTeam, iIndex, iCType, iTargetIndex, false, 0f, BigInteger.MultiplyFloat(bidmg, protectionList[i].fReflect));
					}

					return false;
				}
				else
				{
					bidmg -= protectionList[i].biHp;

					switch (protectionList[i].iSkillIndex)
					{
						case Global.SKILLNAME_ATFIELD:
							skillHdProtectBarrier.StopSkill();
							break;
						case Global.SKILLNAME_REFLECT:
							skillReflectBarrier.StopSkill();
							break;
						case Global.SKILLNAME_GUARDBARRIER:
							skillGuardBarrier.StopSkill();
							break;
						default:
							break;
					}

					protectionList.RemoveAt(i);
					i--;

					bProtection = protectionList.Count > 0;

					if (bidmg.IsZero || bidmg.IsNegative)
					{
						battleMgr.ShowDamage(GetDmgTrfPos(), iTeam, false, 0L);
						return false;
					}
				}
			}
		}

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case Global.SKILLNAME_IMPHYSIC:
					if (ictype == Global.CTYPE_PHYSIC)
					{
						bidmg = BigInteger.MultiplyFloat(bidmg, 1f - (DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0]));
						battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.ImPhysic);

						if (bidmg.IsZero || bidmg.IsNegative)
						{
							return false;
						}
					}
					break;
				case Global.SKILLNAME_IMMAGIC:
					if (ictype == Global.CTYPE_MAGIC)
					{
						bidmg = BigInteger.MultiplyFloat(bidmg, 1f - (DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0]));
						battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.ImMagic);

						if (bidmg.IsZero || bidmg.IsNegative)
						{
							return false;
						}
					}
					break;
				case 12:
					if (breflectable &&
						ifrom >= 0 &&
					    UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0])
					{
						float freflectiv = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[1] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[1];
						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
						battleMgr.SetTargetDamageNoReflect(iTeam, iIndex, iCType, iTargetIndex, false, 0f, BigInteger.MultiplyFloat(bidmg, freflectiv));
					}
					break;
				case 21:
					if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] &&
						fPsvReuseTick <= 0f)
					{
						fPsvReuseTick = fPsvReuseTime;

						float durat = DataMgr.Instance.skillDataList[iPassiveSkill].BaseTime + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncTime;
						float fpower = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
						battleMgr.IncAtkAll(iTeam, fpower, durat);
						battleMgr.IncDefAll(iTeam, fpower, durat);
					}
					break;
				case Global.SKILLNAME_HPHEAL:
					if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] &&
						fPsvReuseTick <= 0f)
					{
						float fpower = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[1] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[1];
						SetHeal(fpower, iPassiveSkill);
					}
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case Global.SKILLNAME_IMPHYSIC:
					if (ictype == Global.CTYPE_PHYSIC)
					{
						bidmg = BigInteger.MultiplyFloat(bidmg, 1f - (DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0]));
						battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.ImPhysic);

						if (bidmg.IsZero || bidmg.IsNegative)
						{
							return false;
						}
					}
					break;
				case Global.SKILLNAME_IMMAGIC:
					if (ictype == Global.CTYPE_MAGIC)
					{
						bidmg = BigInteger.MultiplyFloat(bidmg, 1f - (DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0]));
						battleMgr.ShowSubText(GetDmgTrfPos(), iTeam, Global.eSubText.ImMagic);

						if (bidmg.IsZero || bidmg.IsNegative)
						{
							return false;
						}
					}
					break;
				case 12:
					if (breflectable &&
						ifrom >= 0 &&
					    UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0])
					{
						float freflectiv = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[1] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[1];
						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveKano);
						battleMgr.SetTargetDamageNoReflect(iTeam, iIndex, iCType, iTargetIndex, false, 0f, BigInteger.MultiplyFloat(bidmg, freflectiv));
					}
					break;
				case 21:
					if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] &&
						fPsvReuseTick <= 0f)
					{
						fPsvReuseTick = fPsvReuseTime;

						float durat = DataMgr.Instance.skillDataList[iPassiveKano].BaseTime + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncTime;
						float fpower = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveKano);
						battleMgr.IncAtkAll(iTeam, fpower, durat);
						battleMgr.IncDefAll(iTeam, fpower, durat);
					}
					break;
				case Global.SKILLNAME_HPHEAL:
					if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0] &&
						fPsvReuseTick <= 0f)
					{
						float fpower = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[1] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[1];
						SetHeal(fpower, iPassiveKano);
					}
					break;
				default:
					break;
			}
		}

		ShowDamageEfc();

		biBtlHp -= bidmg;

		if (bPvp &&
		    iTeam == 1 &&
		    ifrom >= 0)
		{
			battleMgr.AddDeal(ifrom, bidmg);
		}

		battleMgr.ShowDamage(GetDmgTrfPos(), iTeam, false, bidmg);

		goHpBar.SetActive(true);

		bool bdie = biBtlHp.IsZero || biBtlHp.IsNegative;
		if (bdie)
		{
			biBtlHp = 0;
			hpBar.SetValue(0f);

			SetDead();
		}
		else
		{
			hpBar.SetValue(BigInteger.DivideToFloat(biBtlHp, biHp));
		}

		return bdie;
	}

	/// <summary>
	/// Heals a fraction of maximum HP, scaled by the heal-passive factor (1 by default) and capped
	/// at maximum HP: 0.1 * 1.2 of 5000 heals 600. The number shown is the amount before the cap.
	/// </summary>
	public void SetHeal(float fhealrate, int iskillindex = -1)
	{
		if (IsDead())
		{
			return;
		}

		if (!GetBattleNow())
		{
			return;
		}

		float fplus = 1f;

		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case Global.SKILLNAME_HEAL:
				case Global.SKILLNAME_UNHEAL:
					fplus = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
					break;
				default:
					break;
			}
		}

		if (iKanoLevel >= 0)
		{
			switch (iPassiveKano)
			{
				case Global.SKILLNAME_HEAL:
				case Global.SKILLNAME_UNHEAL:
					fplus = DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
					break;
				default:
					break;
			}
		}

		BigInteger bihealhp = BigInteger.MultiplyFloat(biHp, fhealrate * fplus);

		biBtlHp += bihealhp;
		if (biBtlHp > biHp)
		{
			biBtlHp = biHp;
		}

		battleMgr.ShowHeal(GetDmgTrfPos(), iTeam, bihealhp);

		goHpBar.SetActive(true);

		hpBar.SetValue(BigInteger.DivideToFloat(biBtlHp, biHp));

		// Only the effect shown depends on iskillindex; the heal amount does not.
		switch (iskillindex)
		{
			case Global.SKILLNAME_FIRSTAID:
				skillFirstAid.PlaySkill();
				break;
			case Global.SKILLNAME_RECOVLIGHT:
			case Global.SKILLNAME_CALLANGEL:
			case Global.SKILLNAME_PROTECTANGEL:
				skillRecoveryLight.PlaySkill();
				break;
			case Global.SKILLNAME_NATURALFORCE:
				skillNaturalForce.PlaySkill();
				break;
			case 36:
				skillUncleanForce.PlaySkill();
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Brings a dead unit back at fhealrate of maximum HP, moved to x = fposx and back in battle
	/// with a fresh target search. bRevive keeps damage and status effects off it until
	/// FinishRevive runs 0.2 s later.
	/// </summary>
	public void SetRevive(float fhealrate, float fposx, int iskillindex = -1)
	{
		if (!IsDead())
		{
			return;
		}

		bRevive = true;

		// Restarts the death timer so a later death waits the full fDeadTime.
		fDeadTick = 0f;
		bDeadFirst = false;
		biBtlHp = BigInteger.MultiplyFloat(biHp, fhealrate);

		battleMgr.ShowHeal(GetDmgTrfPos(), iTeam, biBtlHp);

		goHpBar.SetActive(true);
		hpBar.SetValue(BigInteger.DivideToFloat(biBtlHp, biHp));

		// Counts the unit back into its team once.
		battleMgr.AddTeamCnt(iTeam, iIndex);

		Vector3 targetPos = new Vector3(fposx, trfSelf.position.y, trfSelf.position.z);

		trfSelf.position = targetPos;

		// The unit was hidden by DisableSelf after its death timer, so it is shown again before
		// being forced to Idle.
		goSelf.SetActive(true);
		SetStateForce(eState.Idle);

		SetBattleNow(true);

		iTargetIndex = -1;
		fAttackTick = 0f;

		SearchTarget();

		switch (iskillindex)
		{
			case Global.SKILLNAME_CALLANGEL:
				skillCallAngelRevive.PlaySkill();
				break;
			default:
				break;
		}

		Invoke("FinishRevive", 0.2f);
	}

	private void FinishRevive()
	{
		bRevive = false;
	}

	/// <summary>
	/// Leaves battle and enters Die on every call, but only the first call per death lowers the
	/// team count.
	/// </summary>
	public void SetDead()
	{
		SetBattleNow(false);
		SetState(eState.Die);

		if (bDeadFirst)
		{
			return;
		}
		bDeadFirst = true;

		battleMgr.SubTeamCnt(iTeam, iIndex);
	}

	/// <summary>
	/// With no enemy left, the unit walks 0.65 toward its team's forward side (+x for team 0, -x
	/// otherwise) and faces it; team 0 at x 2 heads for 2.65.
	/// </summary>
	public void SetClear()
	{
		if (IsDead())
		{
			return;
		}

		SetBattleNow(false);

		v3TargetPos = new Vector3(trfSelf.position.x + (iTeam == 0 ? 0.65f : -0.65f), trfSelf.position.y, trfSelf.position.z);

		if (bFrontRight)
		{
			if (v3TargetPos.x >= trfSelf.position.x)
			{
				trfSelf.localRotation = Quaternion.identity;
				bForward = true;
			}
			else
			{
				trfSelf.localRotation = Qt_Reverse;
				bForward = false;
			}
		}
		else
		{
			if (v3TargetPos.x >= trfSelf.position.x)
			{
				trfSelf.localRotation = Qt_Reverse;
				bForward = false;
			}
			else
			{
				trfSelf.localRotation = Quaternion.identity;
				bForward = true;
			}
		}

		SetState(eState.Clear);
	}

	protected void DisableSelf()
	{
		goHpBar.SetActive(false);
		goSelf.SetActive(false);
	}

	/// <summary>
	/// Half-second loop driving every timed effect. Ticks are skipped while out of battle, dead or
	/// cleared, so cooldowns and buffs pause then. Each tick takes 0.5 from active and passive
	/// cooldowns, status effects, buffs, heals-over-time, shields and contract-devil timers, and
	/// rebuilds stats when something expires.
	/// </summary>
	protected IEnumerator CheckTime()
	{
		// The delay object is fetched once and reused by every iteration.
		WaitForSeconds delay = YieldInstructionCache.WaitForSeconds(0.5f);

		while (true)
		{
			yield return delay;

			if (!GetBattleNow())
			{
				continue;
			}

			if (IsDead() || IsClear())
			{
				continue;
			}

			// The active countdown runs only while a skill is set and not yet ready; reaching 0
			// marks it ready, and CheckSkill fires it once a target is in range.
			if (iActiveSkill >= 0 && !bSkillAvail && fActiveReuseTick > 0f)
			{
				fActiveReuseTick -= 0.5f;
				if (fActiveReuseTick <= 0f)
				{
					bSkillAvail = true;
				}
			}

			// A ready skill is retried every tick until CheckSkill's conditions hold and UseSkill
			// restarts the countdown.
			if (bSkillAvail)
			{
				CheckSkill(iActiveSkill, iActiveLevel, false);
			}
			else if (!bSkillAvail && fActiveReuseTick <= 0f)
			{
				fActiveReuseTick = fActiveReuseTime;
			}

			if (fPsvReuseTick > 0f)
			{
				fPsvReuseTick -= 0.5f;
			}

			// Passive index 22 heals on the passive cooldown: with fPsvReuseTime 3 it heals about
			// every 3 s while in battle.
			if (iPassiveSkill == 22 && iPassiveLevel >= 0 && fPsvReuseTick <= 0f)
			{
				fPsvReuseTick = fPsvReuseTime;
				SetHeal(DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0]);
			}

			// The Kano active counts down on its own timer in the same way.
			if (iActiveKano >= 0 && !bKanoAvail && fKanoAReuseTick > 0f)
			{
				fKanoAReuseTick -= 0.5f;
				if (fKanoAReuseTick <= 0f)
				{
					bKanoAvail = true;
				}
			}

			if (bKanoAvail)
			{
				CheckSkill(iActiveKano, iKanoLevel, true);
			}
			else if (!bSkillAvail && fActiveReuseTick <= 0f)
			{
				fActiveReuseTick = fActiveReuseTime;
			}

			if (fKanoPReuseTick > 0f)
			{
				fKanoPReuseTick -= 0.5f;
			}

			if (iPassiveKano == 22 && iKanoLevel >= 0 && fKanoPReuseTick <= 0f)
			{
				fKanoPReuseTick = fKanoPReuseTime;
				SetHeal(DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0]);
			}

			// bSwitch toggles every tick, and burn, poison and blood deal biDam only when it is
			// true, i.e. every second tick or once per second. A 3 s effect ticks 6 times and
			// hurts 3 times.
			if (subEfcList.Count > 0)
			{
				for (int i = 0; i < subEfcList.Count; i++)
				{
					subEfcList[i].fTime -= 0.5f;
					subEfcList[i].bSwitch = !subEfcList[i].bSwitch;

					switch (subEfcList[i].subEfcType)
					{
						// With overlapping stuns the unit recovers only when the last one expires,
						// returning to Idle and searching for a target.
						case Global.eSkillSubEfcType.Stun:
							if (subEfcList[i].fTime <= 0f)
							{
								iStunCnt--;
								if (iStunCnt < 1)
								{
									SetState(eState.Idle);
									SearchTarget();
								}
							}
							break;
						case Global.eSkillSubEfcType.Silence:
							if (subEfcList[i].fTime <= 0f)
							{
								iSilenceCnt--;
							}
							break;
						case Global.eSkillSubEfcType.Burn:
						case Global.eSkillSubEfcType.Poison:
						case Global.eSkillSubEfcType.Blood:
							if (subEfcList[i].bSwitch)
							{
								SetDamagePure(subEfcList[i].biDam);
							}
							break;
						default:
							break;
					}

					if (subEfcList[i].fTime <= 0f)
					{
						// RemoveAt(i--) steps back so the element moved into slot i is not
						// skipped.
						subEfcList.RemoveAt(i--);
					}
				}
			}

			// Expired buffs stop their effect and drop out; one rate and stat rebuild follows the
			// loop instead of one per entry.
			if (incAtkList.Count > 0)
			{
				bool bchange = false;

				for (int i = 0; i < incAtkList.Count; i++)
				{
					incAtkList[i].fTime -= 0.5f;

					if (incAtkList[i].fTime <= 0f)
					{
						switch (incAtkList[i].iSkillIndex)
						{
							case Global.SKILLNAME_SWORDAURA:
								skillSwordAura.StopSkill();
								break;
							default:
								break;
						}

						incAtkList.RemoveAt(i);
						bchange = true;
						i--;
					}
				}

				if (bchange)
				{
					CalcIncAtkRate();

					UpdateCharAtk();
				}
			}

			if (incDefList.Count > 0)
			{
				bool bchange = false;

				for (int i = 0; i < incDefList.Count; i++)
				{
					incDefList[i].fTime -= 0.5f;

					if (incDefList[i].fTime <= 0f)
					{
						switch (incDefList[i].iSkillIndex)
						{
							case Global.SKILLNAME_PROTECTBARRIER:
								skillProtectBarrier.StopSkill();
								break;
							default:
								break;
						}

						incDefList.RemoveAt(i);
						bchange = true;
						i--;
					}
				}

				if (bchange)
				{
					CalcIncDefRate();

					UpdateCharDef();
				}
			}

			if (incAvdList.Count > 0)
			{
				bool bchange = false;

				for (int i = 0; i < incAvdList.Count; i++)
				{
					incAvdList[i].fTime -= 0.5f;

					if (incAvdList[i].fTime <= 0f)
					{
						incAvdList.RemoveAt(i);
						bchange = true;
						i--;
					}
				}

				if (bchange)
				{
					CalcIncAvdRate();

					UpdateCharAvoidRate();
				}
			}

			if (incSpdList.Count > 0)
			{
				bool bchange = false;

				for (int i = 0; i < incSpdList.Count; i++)
				{
					incSpdList[i].fTime -= 0.5f;

					if (incSpdList[i].fTime <= 0f)
					{
						incSpdList.RemoveAt(i);
						bchange = true;
						i--;
					}
				}

				if (bchange)
				{
					CalcIncSpdRate();

					UpdateCharSpd();
				}
			}

			if (incMovList.Count > 0)
			{
				bool bchange = false;

				for (int i = 0; i < incMovList.Count; i++)
				{
					incMovList[i].fTime -= 0.5f;

					if (incMovList[i].fTime <= 0f)
					{
						incMovList.RemoveAt(i);
						bchange = true;
						i--;
					}
				}

				if (bchange)
				{
					CalcIncMovRate();

					UpdateCharMov();
				}
			}

			// Same every-second-tick pattern as the damage effects above, healing fValue of
			// maximum HP each time.
			if (autoIncHpList.Count > 0)
			{
				for (int i = 0; i < autoIncHpList.Count; i++)
				{
					autoIncHpList[i].fTime -= 0.5f;
					autoIncHpList[i].bSwitch = !autoIncHpList[i].bSwitch;
					if (autoIncHpList[i].bSwitch)
					{
						SetHeal(autoIncHpList[i].fValue);
					}

					if (autoIncHpList[i].fTime <= 0f)
					{
						autoIncHpList.RemoveAt(i--);
					}
				}
			}

			// Shields time out here as well; bProtection is recomputed after the loop.
			if (protectionList.Count > 0)
			{
				for (int i = 0; i < protectionList.Count; i++)
				{
					protectionList[i].fTime -= 0.5f;

					if (protectionList[i].fTime <= 0f)
					{
						switch (protectionList[i].iSkillIndex)
						{
							case Global.SKILLNAME_ATFIELD:
								skillHdProtectBarrier.StopSkill();
								break;
							case Global.SKILLNAME_REFLECT:
								skillReflectBarrier.StopSkill();
								break;
							case Global.SKILLNAME_GUARDBARRIER:
								skillGuardBarrier.StopSkill();
								break;
						}

						protectionList.RemoveAt(i);
						i--;
					}
				}

				bProtection = protectionList.Count > 0;
			}

			// All contract-devil stacks expire together when the timer runs out; PasvContractDevil
			// refreshes the timer on each trigger.
			if (iPassiveSkill == Global.SKILLNAME_CONTRACTDEVIL && iContractDevilCnt > 0)
			{
				incContractDevil.fTime -= 0.5f;
				if (incContractDevil.fTime <= 0f)
				{
					iContractDevilCnt = 0;
					incContractDevil.fIncRate = 0f;

					CalcIncAtkRate();
					CalcIncSpdRate();

					UpdateCharAtk();
					UpdateCharSpd();
				}
			}
			else if (iPassiveKano == Global.SKILLNAME_CONTRACTDEVIL && iContractDevilKanoCnt > 0)
			{
				incContractDevilKano.fTime -= 0.5f;
				if (incContractDevilKano.fTime <= 0f)
				{
					iContractDevilKanoCnt = 0;
					incContractDevilKano.fIncRate = 0f;

					CalcIncAtkRate();
					CalcIncSpdRate();

					UpdateCharAtk();
					UpdateCharSpd();
				}
			}
		}
	}

	/// <summary>
	/// Fires a skill only when it is learned, the unit is in battle and alive, its slot is ready,
	/// and it is not stunned or silenced. Most skills need a target within fAtkRange; dash mowing
	/// uses the longer CalcAtkRange(10), and call angel also stops after BaseValueI[0] uses. A
	/// missing target triggers one SearchTarget first.
	/// </summary>
	protected void CheckSkill(int skillindex, int skilllevel, bool bkano)
	{
		if (skillindex < 0 || skilllevel < 0)
		{
			return;
		}

		if (!GetBattleNow())
		{
			return;
		}

		if (IsDead() || IsClear())
		{
			return;
		}

		if (bkano && !bKanoAvail)
		{
			return;
		}

		if (!bkano && !bSkillAvail)
		{
			return;
		}

		if (iSilenceCnt > 0 || iStunCnt > 0)
		{
			return;
		}

		switch (skillindex)
		{
			case Global.SKILLNAME_CALLANGEL:
				if (iActvStageCnt >= DataMgr.Instance.skillDataList[skillindex].BaseValueI[0])
				{
					return;
				}
				if (iTargetIndex < 0)
				{
					SearchTarget();
				}
				if (iTargetIndex < 0)
				{
					return;
				}
				if (battleMgr.CalcDistance(trfSelf.position, v3TargetPos) > fAtkRange)
				{
					return;
				}
				break;
			case Global.SKILLNAME_DASHMOWING:
				if (iTargetIndex < 0)
				{
					SearchTarget();
				}
				if (iTargetIndex < 0)
				{
					return;
				}
				if (battleMgr.CalcDistance(trfSelf.position, v3TargetPos) > DataMgr.Instance.CalcAtkRange(10f))
				{
					return;
				}
				break;
			default:
				if (iTargetIndex < 0)
				{
					SearchTarget();
				}
				if (iTargetIndex < 0)
				{
					return;
				}
				if (battleMgr.CalcDistance(trfSelf.position, v3TargetPos) > fAtkRange)
				{
					return;
				}
				break;
		}

		// Team 0 also plays the character's skill voice.
		UseSkill(skillindex, skilllevel, bkano);

		if (iTeam == 0)
		{
			battleMgr.PlaySkillVoice(iIndex);
		}
	}

	/// <summary>
	/// Dispatches the skill by index, then restarts the used slot's cooldown and rolls the
	/// after-skill passives; EndSkill returns the unit to Idle 0.7 s later. Only own-slot uses
	/// count toward iActvStageCnt.
	/// </summary>
	protected void UseSkill(int skillindex, int skilllevel, bool bkano)
	{
		if (!bkano)
		{
			iActvStageCnt++;
		}

		SetState(eState.Skill);

		switch (skillindex)
		{
			case Global.SKILLNAME_BEAMVALLIA:
				battleMgr.UseSkillTripleLaser(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition());
				break;
			case Global.SKILLNAME_CARROTBOMB:
				battleMgr.UseSkillCarrotBomb(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			case 26:
				float fatkrate = DataMgr.Instance.skillDataList[26].BaseValueF[0] + skilllevel * DataMgr.Instance.skillDataList[26].IncValueF[0];
				float fatktime = DataMgr.Instance.skillDataList[26].BaseTime + skilllevel * DataMgr.Instance.skillDataList[26].IncTime;

				battleMgr.UseUncleanProtection(iTeam, iIndex, skilllevel, GetPosition());
				IncDef(fatkrate, fatktime, 26);
				break;
			case Global.SKILLNAME_PROTECTBARRIER:
				float fdefrate = DataMgr.Instance.skillDataList[Global.SKILLNAME_PROTECTBARRIER].BaseValueF[0] + skilllevel * DataMgr.Instance.skillDataList[Global.SKILLNAME_PROTECTBARRIER].IncValueF[0];
				float fdeftime = DataMgr.Instance.skillDataList[Global.SKILLNAME_PROTECTBARRIER].BaseTime + skilllevel * DataMgr.Instance.skillDataList[Global.SKILLNAME_PROTECTBARRIER].IncTime;
				IncDef(fdefrate, fdeftime, Global.SKILLNAME_PROTECTBARRIER);
				break;
			case Global.SKILLNAME_DEATHSCYTHE:
				battleMgr.UseSkillDeathScythe(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			case Global.SKILLNAME_WRATHOFGOD:
				battleMgr.UseSkillWrathOfGod(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			case Global.SKILLNAME_FIRSTAID:
				float fhealrate = DataMgr.Instance.skillDataList[Global.SKILLNAME_FIRSTAID].BaseValueF[0] + skilllevel * DataMgr.Instance.skillDataList[Global.SKILLNAME_FIRSTAID].IncValueF[0];
				SetHeal(fhealrate);
				break;
			case Global.SKILLNAME_ATFIELD:
				float fprotecthp = DataMgr.Instance.skillDataList[Global.SKILLNAME_ATFIELD].BaseValueF[0] + skilllevel * DataMgr.Instance.skillDataList[Global.SKILLNAME_ATFIELD].IncValueF[0];
				float fprotecttime = DataMgr.Instance.skillDataList[Global.SKILLNAME_ATFIELD].BaseTime + skilllevel * DataMgr.Instance.skillDataList[Global.SKILLNAME_ATFIELD].IncTime;
				ShieldProtect(fprotecthp, fprotecttime, 0f, Global.SKILLNAME_ATFIELD);
				break;
			case Global.SKILLNAME_HEADSHOT:
				battleMgr.UseSkillHeadShot(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition(), iTargetIndex);
				break;
			case Global.SKILLNAME_RECOVLIGHT:
				battleMgr.UseSkillRecoveryLight(iTeam, skilllevel);
				break;
			case Global.SKILLNAME_NATURALFORCE:
				battleMgr.UseSkillNaturalForce(iTeam, skilllevel);
				break;
			case Global.SKILLNAME_VITALSONG:
				battleMgr.UseSkillVitalSong(iTeam, iIndex, skilllevel);
				break;
			case 36:
				battleMgr.UseSkillUncleanForce(iTeam, skilllevel);
				break;
			case Global.SKILLNAME_VITALSEAN:
				battleMgr.UseSkillVitalSea(iTeam, skilllevel, GetPosition());
				break;
			case Global.SKILLNAME_REFLECT:
				skillReflectBarrier.PlaySkillSound();
				battleMgr.UseSkillReflectBarrier(iTeam, skilllevel);
				break;
			case Global.SKILLNAME_CALLANGEL:
				battleMgr.UseSkillCallAngel(iTeam, skilllevel, GetPosition());
				break;
			case Global.SKILLNAME_SWORDAURA:
				float fatkrate2 = DataMgr.Instance.skillDataList[Global.SKILLNAME_SWORDAURA].BaseValueF[0] + skilllevel * DataMgr.Instance.skillDataList[Global.SKILLNAME_SWORDAURA].IncValueF[0];
				float fatktime2 = DataMgr.Instance.skillDataList[Global.SKILLNAME_SWORDAURA].BaseTime + skilllevel * DataMgr.Instance.skillDataList[Global.SKILLNAME_SWORDAURA].IncTime;
				IncAtk(fatkrate2, fatktime2, Global.SKILLNAME_SWORDAURA);
				break;
			case Global.SKILLNAME_SURPRISE:
				battleMgr.UseSkillSurpriseAttack(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			case Global.SKILLNAME_SWORDWAVE:
				battleMgr.UseSkillSwordWave(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition());
				break;
			case Global.SKILLNAME_HOLYJUDGE:
				battleMgr.UseSkillDivineJudge(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition());
				break;
			case Global.SKILLNAME_GUARDBARRIER:
				skillGuardBarrier.PlaySkillSound();
				battleMgr.UseSkillGuardBarrier(iTeam, iIndex, skilllevel);
				break;
			case Global.SKILLNAME_FLAMEEXPLOSION:
				battleMgr.UseSkillFlameExplosion(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition(), iTargetIndex);
				break;
			case Global.SKILLNAME_BOUNDSHOT:
				battleMgr.UseSkillBoundShot(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition(), iTargetIndex);
				break;
			case Global.SKILLNAME_FREEZINGSHOT:
				battleMgr.UseSkillFreezShot(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			case Global.SKILLNAME_PHOTONSHOT:
				battleMgr.UseSkillPhotonShot(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition(), iTargetIndex);
				break;
			case Global.SKILLNAME_PENETBEAM:
				battleMgr.UseSkillPenetBeam(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition());
				break;
			case Global.SKILLNAME_SPEARRETRIBUTE:
				battleMgr.UseSkillSpearRetribute(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition());
				break;
			case Global.SKILLNAME_THUNDERSTORM:
				battleMgr.UseSkillElecStorm(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition());
				break;
			case Global.SKILLNAME_DECLDEATH:
				battleMgr.UseSkillDeclareDeath(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition(), iTargetIndex);
				break;
			case Global.SKILLNAME_LAVAERUPTION:
				battleMgr.UseSkillLavaErupt(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition());
				break;
			// The same value buffs attack speed and move speed for the same duration.
			case Global.SKILLNAME_THROWING:
				float fadd = DataMgr.Instance.skillDataList[Global.SKILLNAME_THROWING].BaseValueF[0] + skilllevel * DataMgr.Instance.skillDataList[Global.SKILLNAME_THROWING].IncValueF[0];
				float ftimethrow = DataMgr.Instance.skillDataList[Global.SKILLNAME_THROWING].BaseTime + skilllevel * DataMgr.Instance.skillDataList[Global.SKILLNAME_THROWING].IncTime;
				IncSpd(fadd, ftimethrow, Global.SKILLNAME_THROWING);
				IncMov(fadd, ftimethrow, Global.SKILLNAME_THROWING);
				battleMgr.UseSkillThrowing(iTeam, skilllevel, GetPosition());
				break;
			// The effect point is placed 0.2 ahead on the team's forward side, +x for team 0.
			case Global.SKILLNAME_PACHANG:
				Vector3 v3cutpos = GetPosition();
				if (iTeam == 0)
				{
					v3cutpos.x += 0.2f;
				}
				else
				{
					v3cutpos.x -= 0.2f;
				}
				battleMgr.UseSkillCutting(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, v3cutpos);
				break;
			case Global.SKILLNAME_TUAN:
				Vector3 v3bompos = GetPosition();
				if (iTeam == 0)
				{
					v3bompos.x += 0.2f;
				}
				else
				{
					v3bompos.x -= 0.2f;
				}
				battleMgr.UseSkillNoise(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, v3bompos);
				break;
			case Global.SKILLNAME_CONTFIRING:
				battleMgr.UseSkillContFiring(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition(), iTargetIndex);
				break;
			case Global.SKILLNAME_CHGLASER:
				battleMgr.UseSkillChargeLaser(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			case Global.SKILLNAME_WIELD:
				battleMgr.UseSkillWield(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			case Global.SKILLNAME_DEEPPOKE:
				battleMgr.UseSkillDeepPoke(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			case Global.SKILLNAME_SUSRECOV:
				battleMgr.UseSkillSustainRecovery(iTeam, skilllevel);
				break;
			case Global.SKILLNAME_SUSRECOVSKILL:
				battleMgr.UseSkillSustainRecoveryUp(iTeam, skilllevel);
				break;
			// Dash mowing does nothing here; its hit comes from SkillFire and its movement from
			// Skill().
			case Global.SKILLNAME_DASHMOWING:
				break;
			case Global.SKILLNAME_DARKGRIP:
				battleMgr.UseSkillDeathGrip(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel);
				break;
			case Global.SKILLNAME_SAWWAVE:
				battleMgr.UseSkillSawWave(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition(), iTargetIndex);
				break;
			case Global.SKILLNAME_DAMSWING:
				battleMgr.UseSkillDamSwing(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition());
				break;
			case Global.SKILLNAME_ICEBOMB:
				battleMgr.UseSkillIceBomb(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			case Global.SKILLNAME_BLIGHTBOMB:
				battleMgr.UseSkillFlashExplos(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			case Global.SKILLNAME_TERROR:
				battleMgr.UseSkillTerror(iTeam, skilllevel, GetPosition());
				break;
			case Global.SKILLNAME_SWING:
				battleMgr.UseSkillSwing(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition());
				break;
			case Global.SKILLNAME_PND:
				battleMgr.UseSkillFlameAmulet(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition(), iTargetIndex);
				break;
			case Global.SKILLNAME_CRUELWIELD:
				battleMgr.UseSkillCruelWield(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			case Global.SKILLNAME_BAYOTCHARGE:
				battleMgr.UseSkillBayoCharge(iTeam, skilllevel);
				break;
			case Global.SKILLNAME_SUMMONDAGGER:
				battleMgr.UseSkillSummDagger(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, GetPosition());
				break;
			case Global.SKILLNAME_FIRESHOT:
				battleMgr.UseSkillFireShot(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			case Global.SKILLNAME_LITTLEBADA:
				battleMgr.UseSkillMagicExplos(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, skilllevel, iTargetIndex);
				break;
			default:
				break;
		}

		// The used slot's cooldown restarts at full; CheckTime counts it down from here.
		if (bkano)
		{
			fKanoAReuseTick = fKanoAReuseTime;
			bKanoAvail = false;
		}
		else
		{
			fActiveReuseTick = fActiveReuseTime;
			bSkillAvail = false;
		}

		// After-skill passive rolls, own slot only, made once per skill use.
		if (iPassiveLevel >= 0)
		{
			switch (iPassiveSkill)
			{
				case Global.SKILLNAME_DARKEN:
					if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[1] &&
					    fActiveReuseTick > 0f)
					{
						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
						DecActiveReuseTime(DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0]);
					}
					break;
				case Global.SKILLNAME_ATKUP:
					if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0])
					{
						float durat = DataMgr.Instance.skillDataList[iPassiveSkill].BaseTime + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncTime;
						float fpower = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];

						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
						IncAtk(fpower, durat);
						IncDef(fpower, durat);
					}
					break;
				case 15:
					if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[1])
					{
						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
						battleMgr.DecActiveReuseTimeAll(iTeam, DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[0]);
					}
					break;
				case 19:
					if (UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0] &&
					    fPsvReuseTick <= 0f)
					{
						fPsvReuseTick = fPsvReuseTime;

						float durat = DataMgr.Instance.skillDataList[iPassiveSkill].BaseTime + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncTime;
						float fpower = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
						battleMgr.IncSpdAll(iTeam, fpower, durat);
						battleMgr.IncMovAll(iTeam, fpower, durat);
					}
					break;
				// This one always applies, without a roll.
				case Global.SKILLNAME_HORSELORD:
					{
						float durat = DataMgr.Instance.skillDataList[iPassiveSkill].BaseTime + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncTime;
						float fpower = DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
						IncAtk(fpower, durat, iPassiveSkill);
						battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
					}
					break;
				default:
					break;
			}
		}

		Invoke("EndSkill", 0.7f);
	}

	/// <summary>
	/// Sends the same chosen per-hit value as AttackFire, but straight through SetTargetDamage
	/// instead of a bullet and without proc counting, then retargets if the hit killed.
	/// </summary>
	protected void AttackAfter()
	{
		if (asAttack.clip != null)
		{
			asAttack.Play();
		}

		bool bCrt = Singleton<CRateMgr>.Instance.IsWithinBound(iCrtRate);
		bool bSynatry = battleMgr.GetTargetSynastry(iTeam, iTargetIndex, iCType);

		if (fAddDamPsv <= 0f)
		{
			battleMgr.SetTargetDamage
			(
				iTeam, iIndex, iCType,
				bCrt, fDefIgn,
				bSynatry ? (bCrt ? biAtkCrtSyn : biAtkNormalSyn) : (bCrt ? biAtkCrt : biAtkNormal),
				iTargetIndex
			);
		}
		else
		{
			if (bSynatry && bCrt)
			{
				battleMgr.SetTargetDamage
				(
					iTeam, iIndex, iCType,
					bCrt, fDefIgn,
					BigInteger.MultiplyFloat(biAtkCrtSyn, 1f + fAddDamPsv),
					iTargetIndex
				);
			}
			else if (bSynatry)
			{
				battleMgr.SetTargetDamage
				(
					iTeam, iIndex, iCType,
					bCrt, fDefIgn,
					BigInteger.MultiplyFloat(biAtkNormalSyn, 1f + fAddDamPsv),
					iTargetIndex
				);
			}
			else if (bCrt)
			{
				battleMgr.SetTargetDamage
				(
					iTeam, iIndex, iCType,
					bCrt, fDefIgn,
					BigInteger.MultiplyFloat(biAtkCrt, 1f + fAddDamPsv),
					iTargetIndex
				);
			}
			else
			{
				battleMgr.SetTargetDamage
				(
					iTeam, iIndex, iCType,
					bCrt, fDefIgn,
					BigInteger.MultiplyFloat(biAtkNormal, 1f + fAddDamPsv),
					iTargetIndex
				);
			}
		}

		if (!battleMgr.GetTargetAlive(iTeam, iTargetIndex))
		{
			SearchTarget();
		}
	}

	/// <summary>
	/// Skipped if the battle ended or the unit died during the skill, so Die or a stopped state is
	/// not overwritten with Idle.
	/// </summary>
	protected void EndSkill()
	{
		if (!GetBattleNow())
		{
			return;
		}

		if (IsDead())
		{
			return;
		}

		SetState(eState.Idle);
	}

	/// <summary>
	/// Fetches the target position and turns toward it when it changed side, then walks if out of
	/// fAtkRange or attacks if the timer allows; in range but not ready, the state is left as is.
	/// </summary>
	protected void ProcessTargetAlive()
	{
		v3TargetPos = battleMgr.GetTargetPos(iTeam, iTargetIndex);

		if (bFrontRight)
		{
			if (v3TargetPos.x >= trfSelf.position.x)
			{
				if (!bForward)
				{
					trfSelf.localRotation = Quaternion.identity;
					bForward = true;
				}
			}
			else
			{
				if (bForward)
				{
					trfSelf.localRotation = Qt_Reverse;
					bForward = false;
				}
			}
		}
		else
		{
			if (v3TargetPos.x >= trfSelf.position.x)
			{
				if (bForward)
				{
					trfSelf.localRotation = Qt_Reverse;
					bForward = false;
				}
			}
			else
			{
				if (!bForward)
				{
					trfSelf.localRotation = Quaternion.identity;
					bForward = true;
				}
			}
		}

		if (battleMgr.CalcDistance(trfSelf.position, v3TargetPos) > fAtkRange)
		{
			SetState(eState.Move);
		}
		else if (GetAttackable())
		{
			SetAttack();
		}
	}

	/// <summary>
	/// Stores the shared force rate and rebuilds attack and defence; HP is not affected.
	/// </summary>
	public void SetForceImpr(float frate)
	{
		fForceImpr = frate;

		UpdateCharAtk();
		UpdateCharDef();
	}

	/// <summary>
	/// Called 0.7 s after StartBattle outside dungeons and PvP. A successful roll fires the shot;
	/// it is skipped when no sniper passive is learned or every roll fails.
	/// </summary>
	public void PasvSniper()
	{
		if (IsDead() || !GetBattleNow() || bDungeon || bPvp)
		{
			return;
		}

		bool bnon = true;

		if (iPassiveSkill == Global.SKILLNAME_SNIPER && iPassiveLevel >= 0)
		{
			bnon = !(UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[1] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueI[1]);
		}

		// The Kano roll happens only if the own-slot roll failed or was not made, so at most one
		// shot fires.
		if (bnon &&
		    iPassiveKano == Global.SKILLNAME_SNIPER && iKanoLevel >= 0)
		{
			bnon = !(UnityEngine.Random.Range(0, 100) < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[1] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueI[1]);
		}

		if (bnon)
		{
			return;
		}

		// Aims one unit short of the chosen target, on the side facing this unit: a target at x 5
		// with this unit at x 2 gives 4.
		int itarget = battleMgr.GetTargetSpawn(iTeam);
		Vector3 v3 = battleMgr.GetTargetPos(iTeam, itarget);
		battleMgr.MoveCam(v3, 0.1f);
		if (v3.x >= GetPosition().x)
		{
			v3.x--;
		}
		else
		{
			v3.x++;
		}

		battleMgr.ShowSkillText(GetDmgTrfPos(), Global.SKILLNAME_SNIPER);
		battleMgr.UseSkillDeclareDeath(iTeam, iIndex, iCType, iCrtRate, fCrtPow, fDefIgn, biAtk, iActiveLevel, v3, itarget);
	}

	/// <summary>
	/// Sum of both slots' force-imprint values; 0 when neither is learned.
	/// </summary>
	public float GetForceImprRate()
	{
		float fimpr = 0f;

		if (iPassiveSkill == Global.SKILLNAME_FORCEIMPRINT &&
		    iPassiveLevel >= 0)
		{
			fimpr += DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0];
		}

		if (iPassiveKano == Global.SKILLNAME_FORCEIMPRINT &&
			iKanoLevel >= 0)
		{
			fimpr += DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0];
		}

		return fimpr;
	}

	/// <summary>
	/// Team heal from either slot, each on its own cooldown (fPsvReuseTick or fKanoPReuseTick).
	/// </summary>
	public void PasvProtectAngel()
	{
		if (IsDead())
		{
			return;
		}

		if (iPassiveSkill == Global.SKILLNAME_PROTECTANGEL &&
		    iPassiveLevel >= 0 &&
		    fPsvReuseTick <= 0f)
		{
			fPsvReuseTick = fPsvReuseTime;

			battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveSkill);
			battleMgr.SetTargetHealAll(iTeam, DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0], Global.SKILLNAME_PROTECTANGEL);
		}

		if (iPassiveKano == Global.SKILLNAME_PROTECTANGEL &&
			iKanoLevel >= 0 &&
			fKanoPReuseTick <= 0f)
		{
			fKanoPReuseTick = fKanoPReuseTime;

			battleMgr.ShowSkillText(GetDmgTrfPos(), iPassiveKano);
			battleMgr.SetTargetHealAll(iTeam, DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0], Global.SKILLNAME_PROTECTANGEL);
		}
	}

	/// <summary>
	/// Each trigger adds a stack up to BaseValueI[0], refreshes the duration, and sets the rate to
	/// the per-stack value times the stacks: with a cap of 5 and 0.04 per stack, the third trigger
	/// gives 0.12 to both attack and attack speed.
	/// </summary>
	public void PasvContractDevil()
	{
		if (IsDead())
		{
			return;
		}

		if (iPassiveSkill == Global.SKILLNAME_CONTRACTDEVIL &&
		    iPassiveLevel >= 0)
		{
			if (iContractDevilCnt < DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueI[0])
			{
				iContractDevilCnt++;
			}

			incContractDevil.fTime = DataMgr.Instance.skillDataList[iPassiveSkill].BaseTime + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncTime;
			incContractDevil.fIncRate = (DataMgr.Instance.skillDataList[iPassiveSkill].BaseValueF[0] + iPassiveLevel * DataMgr.Instance.skillDataList[iPassiveSkill].IncValueF[0]) * iContractDevilCnt;

			CalcIncAtkRate();
			CalcIncSpdRate();

			UpdateCharAtk();
			UpdateCharSpd();
		}

		if (iPassiveKano == Global.SKILLNAME_CONTRACTDEVIL &&
			iKanoLevel >= 0)
		{
			if (iContractDevilKanoCnt < DataMgr.Instance.skillDataList[iPassiveKano].BaseValueI[0])
			{
				iContractDevilKanoCnt++;
			}

			incContractDevilKano.fTime = DataMgr.Instance.skillDataList[iPassiveKano].BaseTime + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncTime;
			incContractDevilKano.fIncRate = (DataMgr.Instance.skillDataList[iPassiveKano].BaseValueF[0] + iKanoLevel * DataMgr.Instance.skillDataList[iPassiveKano].IncValueF[0]) * iContractDevilKanoCnt;

			CalcIncAtkRate();
			CalcIncSpdRate();

			UpdateCharAtk();
			UpdateCharSpd();
		}
	}

	#endregion

	#region Override

	/// <summary>
	/// Besides the base check, zero or negative HP counts as dead and calls SetDead, so this query
	/// itself can trigger a death.
	/// </summary>
	public override bool IsDead()
	{
		if (base.IsDead())
		{
			return true;
		}
		else
		{
			if (biBtlHp.IsZero || biBtlHp.IsNegative)
			{
				SetDead();
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Keeps a living target; otherwise it searches every frame while in battle.
	/// </summary>
	protected override void Idle()
	{
		base.Idle();

		if (!GetBattleNow())
		{
			return;
		}

		if (iTargetIndex >= 0 && battleMgr.GetTargetAlive(iTeam, iTargetIndex))
		{
			ProcessTargetAlive();
		}
		else
		{
			SearchTarget();
		}
	}

	protected override void Move()
	{
		base.Move();

		// Re-searches once a second so the unit can change targets while walking.
		fMoveTick -= Time.deltaTime;
		if (fMoveTick <= 0f)
		{
			fMoveTick = 1f;
			SearchTarget();
		}

		v3TargetPos = battleMgr.GetTargetPos(iTeam, iTargetIndex);

		if (bFrontRight)
		{
			if (v3TargetPos.x >= trfSelf.position.x)
			{
				if (!bForward)
				{
					trfSelf.localRotation = Quaternion.identity;
					bForward = true;
				}
			}
			else
			{
				if (bForward)
				{
					trfSelf.localRotation = Qt_Reverse;
					bForward = false;
				}
			}
		}
		else
		{
			if (v3TargetPos.x >= trfSelf.position.x)
			{
				if (bForward)
				{
					trfSelf.localRotation = Qt_Reverse;
					bForward = false;
				}
			}
			else
			{
				if (!bForward)
				{
					trfSelf.localRotation = Quaternion.identity;
					bForward = true;
				}
			}
		}

		// MoveFrame returns the remaining distance; within range the unit attacks if ready,
		// otherwise it waits in Idle.
		float fdist = MoveUtil.MoveFrame(charController, v3TargetPos, fMoveSpd, bMoveAllAxis);
		if (fdist <= fAtkRange)
		{
			if (GetAttackable())
			{
				SetAttack();
			}
			else
			{
				SetState(eState.Idle);
			}
		}

		// Reports this unit's position as its team's front line.
		if (iTeam == 0)
		{
			battleMgr.SetFrontPos(trfSelf.position);
		}
		else
		{
			battleMgr.SetFrontEnemyPos(trfSelf.position);
		}
	}

	protected override void Damage()
	{
		base.Damage();

		// Being hit does not delay an attack that is ready.
		if (GetAttackable())
		{
			SetAttack();
		}

		// Follows the animator: when its next state is Die, Clear, Attack, Move or Idle, the state
		// machine switches to match so the two stay in step.
		if (animator.IsInTransition(0))
		{
			if (animator.GetNextAnimatorStateInfo(0).IsName(eState.Die.ToString()))
			{
				SetDead();
			}
			else if (animator.GetNextAnimatorStateInfo(0).IsName(eState.Clear.ToString()))
			{
				SetState(eState.Clear);
			}
			else if (animator.GetNextAnimatorStateInfo(0).IsName(eState.Attack.ToString()))
			{
				SetState(eState.Attack);
			}
			else if (animator.GetNextAnimatorStateInfo(0).IsName(eState.Move.ToString()))
			{
				SetState(eState.Move);
			}
			else if (animator.GetNextAnimatorStateInfo(0).IsName(eState.Idle.ToString()))
			{
				SetState(eState.Idle);
			}
		}
	}

	protected override void Attack()
	{
		base.Attack();

		// Same animator sync as Damage(), without the Attack case since the unit is already
		// attacking.
		if (animator.IsInTransition(0))
		{
			if (animator.GetNextAnimatorStateInfo(0).IsName(eState.Die.ToString()))
			{
				SetDead();
			}
			else if (animator.GetNextAnimatorStateInfo(0).IsName(eState.Clear.ToString()))
			{
				SetState(eState.Clear);
			}
			else if (animator.GetNextAnimatorStateInfo(0).IsName(eState.Move.ToString()))
			{
				SetState(eState.Move);
			}
			else if (animator.GetNextAnimatorStateInfo(0).IsName(eState.Idle.ToString()))
			{
				SetState(eState.Idle);
			}
		}
	}

	protected override void Die()
	{
		// Reviving units and already hidden ones skip the death timer.
		if (bRevive)
		{
			return;
		}

		if (!goSelf.activeSelf)
		{
			return;
		}

		base.Die();

		// After fDeadTime, buffs and shields are cleared, the unit is hidden and battleMgr
		// re-checks the battle through CheckBattle.
		if (fDeadTick >= fDeadTime)
		{
			fDeadTick = 0f;

			ResetStateSkill(true, false);
			DisableSelf();
			battleMgr.CheckBattle();
		}
	}

	protected override void Skill()
	{
		base.Skill();

		switch (iActiveSkill)
		{
			// During the skill, dash mowing closes in at speed 2.5 * 0.5 until it is within
			// fAtkRange, updating the team front as it moves.
			case Global.SKILLNAME_DASHMOWING:
				if (battleMgr.CalcDistance(trfSelf.position, v3TargetPos) > fAtkRange)
				{
					MoveUtil.MoveFrameAllAxis(charController, v3TargetPos, 2.5f * 0.5f);
					if (iTeam == 0)
					{
						battleMgr.SetFrontPos(trfSelf.position);
					}
					else
					{
						battleMgr.SetFrontEnemyPos(trfSelf.position);
					}
				}
				return;
		}

		switch (iActiveKano)
		{
			case Global.SKILLNAME_DASHMOWING:
				if (battleMgr.CalcDistance(trfSelf.position, v3TargetPos) > fAtkRange)
				{
					MoveUtil.MoveFrameAllAxis(charController, v3TargetPos, 2.5f * 0.5f);
					if (iTeam == 0)
					{
						battleMgr.SetFrontPos(trfSelf.position);
					}
					else
					{
						battleMgr.SetFrontEnemyPos(trfSelf.position);
					}
				}
				break;
		}
	}

	#endregion
}
