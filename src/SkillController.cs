/*
 * Runs one battle skill effect object and turns its timed calls into combat effects through
 * BattleMgr. A caller first stores tuning with the Preset methods. It then starts the effect with
 * a PlaySkill overload, which records the caster's team and index, the targets and four
 * precomputed damage values, places and tweens the object, and fires its animator. Later calls to
 * SetDamage, SetSubDamage, SetHeal, SetBuff1/2 and SetSubEfc1-3 each dispatch on skillRangeType.
 * The target is then one unit, all units, a list of target indices, or the units inside a
 * collider's bounds. Damage and heal calls do nothing unless bPlaying is set, and StopSkill clears
 * that flag, cancels a delayed start and hides the effect.
 */
using UnityEngine;
using ScottGarland;

/// <summary>
/// Every field is protected, so subclasses share this state. The serialized ones are set per object
/// in the Inspector, and the rest are filled by the Preset and PlaySkill calls.
/// </summary>
public class SkillController : MonoBehaviour {
	[SerializeField] protected Global.eSkillType		skillType;
	[SerializeField] protected Global.eSkillSubType		skillSubType;
	/// <summary>
	/// Chooses the target path in every effect method. Single uses iTarget and Count walks
	/// arITarget. All goes to the team-wide BattleMgr calls, and Range and Line both use a
	/// collider's bounds.
	/// </summary>
	[SerializeField] protected Global.eSkillRangeType	skillRangeType;
	/// <summary>
	/// Decides which PresetSubDam overloads take effect and which path SetSubDamage takes. None
	/// turns sub damage off, Rate sends a fraction of HP, and any other value sends the precomputed
	/// point values.
	/// </summary>
	[SerializeField] protected Global.eSkillSubDamType	skillSubDamType;
	/// <summary>
	/// Read by SetBuff1 and SetBuff2, which map each value to one Inc or Dec helper. None makes the
	/// matching SetBuff call return at once.
	/// </summary>
	[SerializeField] protected Global.eSkillBuffType	buffType1;
	[SerializeField] protected Global.eSkillBuffType	buffType2;
	/// <summary>
	/// A value of None makes the matching SetSubEfc call return without calling BattleMgr.
	/// </summary>
	[SerializeField] protected Global.eSkillSubEfcType	subEfcType1;
	[SerializeField] protected Global.eSkillSubEfcType	subEfcType2;
	[SerializeField] protected Global.eSkillSubEfcType	subEfcType3;

	/// <summary>
	/// Offset added to the tween's start position. PresetPosition and the single-position PlaySkill
	/// overloads flip its x sign for the Computer team.
	/// </summary>
	[SerializeField] protected Vector3 v3MoveTo = Vector3.zero;

	[Space(5)]
	[SerializeField] protected int iSkillTargetCount;

	/// <summary>
	/// Only read by the PlaySkill overload that takes a position array. When true, that overload
	/// moves the arTrfTrace children to the targets instead of moving this object, and it does not
	/// mirror the effect for non-Player teams.
	/// </summary>
	[SerializeField] protected bool bTraceTarget;

	/// <summary>
	/// Receiver of every damage, heal, buff and sub-effect call. It must be assigned before any
	/// effect method runs.
	/// </summary>
	[SerializeField] protected BattleMgr		battleMgr;
	/// <summary>
	/// The visual root, which is activated on play and deactivated by StopSkill.
	/// </summary>
	[SerializeField] protected GameObject		goSkill;
	[SerializeField] protected Animator			animSkill;
	[SerializeField] protected AudioSource[]	arAsSkill;

	/// <summary>
	/// One transform per target slot. The trace loops run over this array's length, not over the
	/// number of positions passed in.
	/// </summary>
	[SerializeField] protected Transform[] arTrfTrace;

	/// <summary>
	/// Optional tween. Its from and to are local positions, so the code sets the world position
	/// first and then reads localPosition.
	/// </summary>
	[SerializeField] protected TweenPosition	twpSelf;

	/// <summary>
	/// Area used by the Range and Line types. If it is null, those types skip damage, heal, buffs
	/// and sub effects.
	/// </summary>
	[SerializeField] protected Collider colBoundary;
	/// <summary>
	/// Extra areas chosen by the colindex overloads of SetDamage and SetSubDamage.
	/// </summary>
	[SerializeField] protected Collider[] arColBoundary;

	[SerializeField] protected ShakeObject shakeCamera;

	/// <summary>
	/// Set by every PlaySkill overload before any delay elapses, and cleared only by StopSkill.
	/// </summary>
	protected bool bPlaying = false;

	/// <summary>
	/// iTeam is compared against Global.eTeamType for mirroring, and it is passed to BattleMgr as
	/// the caster's team. iIndex is passed along as the caster's index.
	/// </summary>
	protected int iTeam, iIndex;

	/// <summary>
	/// Stays -1 until SetSkillIndex is called. Only the heal calls forward it to BattleMgr.
	/// </summary>
	protected int iSkillIndex = -1;			//->skill effect seq.data

	protected int	iCtype;
	protected int	iCrtRate;
	protected float fDefIgn;
	/// <summary>
	/// Four variants of the hit: base, synastry, critical, and critical plus synastry. The damage
	/// PlaySkill overloads fill them, and SetDamage picks one per target.
	/// </summary>
	protected BigInteger biDamage = 0, biDamageSyn = 0, biDamageCrt = 0, biDamageCrtSyn = 0;
	/// <summary>
	/// Target index used by the Single range type. Only overloads that take an itarget argument
	/// update it.
	/// </summary>
	protected int	iTarget;

	//sub damage (rate)
	protected float fSubDamBtwHpFrom;
	/// <summary>
	/// The HP window defaults to 0 through 1, so the BtwHp calls use the whole range until a BtwHp
	/// preset narrows it.
	/// </summary>
	protected float fSubDamBtwHpTo = 1.0f;
	protected float fSubDam;

	protected float fHealValue;

	protected float fBuffTime1, fBuffTime2;
	protected float fBuffValue1, fBuffValue2;
	protected int iBuffRate1 = 100, iBuffRate2 = 100;

	protected float fSubEfcTime1, fSubEfcTime2, fSubEfcTime3;
	/// <summary>
	/// Sub-effect rates start at 100 and are passed unchanged to BattleMgr unless PresetSubEfc
	/// replaces them.
	/// </summary>
	protected int iSubEfcRate1 = 100, iSubEfcRate2 = 100, iSubEfcRate3 = 100;

	//sub damage
	protected BigInteger biSubDam = 0, biSubDamSyn = 0, biSubDamCrt = 0, biSubDamCrtSyn = 0;
	/// <summary>
	/// Sub-effect damage stays 0 unless the damage overload of PresetSubEfc sets it.
	/// </summary>
	protected BigInteger biSubEfcDam1 = 0, biSubEfcDam2 = 0, biSubEfcDam3 = 0;

	/// <summary>
	/// Target list for the Count type, filled by the PlaySkill overloads that take an array. Every
	/// effect loop skips negative entries, so -1 can mark an empty slot.
	/// </summary>
	protected int[] arITarget;

	#region check method.
	/// <summary>
	/// True from the first line of any PlaySkill call, including while a delayed start is still
	/// pending, until StopSkill runs.
	/// </summary>
	public bool IsPlaying(){
		return bPlaying;
	}
	#endregion check method.

	#region preset methods
	/// <summary>
	/// Stores the index that is only forwarded to the heal calls.
	/// </summary>
	public void SetSkillIndex(int iskillindex){
		iSkillIndex = iskillindex;
	}

	//sub damage - rate : percent
	public void PresetSubDam(float fsubdam){
		// The call is silently ignored unless the Inspector type is Rate, so presetting a Point
		// skill with this overload leaves fSubDam unchanged.
		if(skillSubDamType != Global.eSkillSubDamType.Rate)
			return;

		fSubDam = fsubdam;
	}
	//sub damage - point
	public void PresetSubDam(float fcrtpow,BigInteger bisubdam){
		// The call is ignored unless the type is Point.
		if(skillSubDamType != Global.eSkillSubDamType.Point)
			return;

		biSubDam = bisubdam;
		// The same four-way table as the main damage, worked the same way. For example, a base of
		// 1000 with a synastry factor of 1.5 and fcrtpow of 2 gives 1500 synastry, 2000 critical
		// and 3000 critical synastry.
		biSubDamSyn = BigInteger.MultiplyFloat(biSubDam, DataMgr.constData.BTL_SynAtk);
		biSubDamCrt = BigInteger.MultiplyFloat(biSubDam, fcrtpow);
		biSubDamCrtSyn = BigInteger.MultiplyFloat(biSubDamSyn, fcrtpow);
	}
	//sub damage - rate : percent / HP between
	public void PresetSubDam(float fsubdam, float fhpfrom, float fhpto){
		// Like the Rate overload above, but it also stores the HP window that the BtwHp calls pass
		// to BattleMgr.
		if(skillSubDamType != Global.eSkillSubDamType.Rate)
			return;

		fSubDamBtwHpFrom = fhpfrom;
		fSubDamBtwHpTo = fhpto;
		fSubDam = fsubdam;
	}
	//sub damage - point / HP between
	public void PresetSubDam(float fcrtpow, BigInteger bisubdam, float fhpfrom, float fhpto){
		// The Point version that also stores the HP window. As with the other Point overload, the
		// crit power has to be supplied here because PlaySkill does not recompute these values.
		if(skillSubDamType != Global.eSkillSubDamType.Point)
			return;

		fSubDamBtwHpFrom = fhpfrom;
		fSubDamBtwHpTo = fhpto;
		biSubDam = bisubdam;
		biSubDamSyn = BigInteger.MultiplyFloat(biSubDam, DataMgr.constData.BTL_SynAtk);
		biSubDamCrt = BigInteger.MultiplyFloat(biSubDam, fcrtpow);
		biSubDamCrtSyn = BigInteger.MultiplyFloat(biSubDamSyn, fcrtpow);
	}

	//heal
	public void PresetHeal(float fhealvalue){
		// Stored as given with no check. The value is passed to every heal path in SetHeal.
		fHealValue = fhealvalue;
	}

	//buff
	public void PresetBuff(int ibuffnum, int irate, float ftime, float fvalue){
		// Only slots 1 and 2 exist, and any other number is ignored. The stored value and time are
		// read later by SetBuff1 or SetBuff2.
		switch(ibuffnum){
		case 1:
			iBuffRate1 = irate;
			fBuffTime1 = ftime;
			fBuffValue1 = fvalue;
			break;
		case 2:
			iBuffRate2 = irate;
			fBuffTime2 = ftime;
			fBuffValue2 = fvalue;
			break;
		default:
			break;
		}
	}

	//sub effect
	public void PresetSubEfc(int isubnum, int irate, float ftime){
		// Slots 1 to 3 exist, and any other number is ignored. This overload leaves that slot's
		// earlier sub-effect damage in place.
		switch(isubnum){
		case 1:
			iSubEfcRate1 = irate;
			fSubEfcTime1 = ftime;
			break;
		case 2:
			iSubEfcRate2 = irate;
			fSubEfcTime2 = ftime;
			break;
		case 3:
			iSubEfcRate3 = irate;
			fSubEfcTime3 = ftime;
			break;
		default:
			break;
		}
	}
	//sub effect : Use Damage
	public void PresetSubEfc(int isubnum, int irate, float ftime, BigInteger bidam){
		// Same as the overload above, but it also replaces the slot's damage value.
		switch(isubnum){
		case 1:
			iSubEfcRate1 = irate;
			fSubEfcTime1 = ftime;
			biSubEfcDam1 = bidam;
			break;
		case 2:
			iSubEfcRate2 = irate;
			fSubEfcTime2 = ftime;
			biSubEfcDam2 = bidam;
			break;
		case 3:
			iSubEfcRate3 = irate;
			fSubEfcTime3 = ftime;
			biSubEfcDam3 = bidam;
			break;
		default:
			break;
		}
	}

	//normal
	public void PresetPosition(int iteam, Vector3 v3targetpos){
		transform.position = v3targetpos;
		if(twpSelf != null){
			// Setting transform.position first means localPosition already reflects the new world
			// spot. That makes it a valid tween start.
			twpSelf.from = transform.localPosition;
			Vector3 v3moveto = v3MoveTo;
			if(iteam == (int)Global.eTeamType.Computer){
				// For example, with v3MoveTo of (2,0,0) the Player side tweens by (2,0,0) and the
				// Computer side by (-2,0,0).
				v3moveto.x *= -1;
			}
			twpSelf.to = twpSelf.from + v3moveto;
		}
	}
	#endregion preset methods

	#region play methods
	/// <summary>
	/// The shared start routine. The delayed overloads call it through Invoke by its string name,
	/// so renaming it breaks those calls and the CancelInvoke in StopSkill without any compile
	/// error.
	/// </summary>
	void PlaySkillNow(){
		bPlaying = true;
		goSkill.SetActive(true);
		if(twpSelf != null){
			// Rewinding first makes a reused object restart from its new from position instead of
			// continuing an earlier run.
			twpSelf.ResetToBeginning();
			twpSelf.PlayForward();
		}

		// Player effects keep their authored scale, and every other team is flipped on x through
		// v3Reverse so the effect faces the other way.
		if(iTeam == (int)Global.eTeamType.Player){
			goSkill.transform.localScale = Vector3.one;
		}
		else{
			goSkill.transform.localScale = v3Reverse;
		}

		// Both checks let objects with no Animator, or with no controller assigned, play without
		// an error.
		if(animSkill != null && animSkill.runtimeAnimatorController != null){
			animSkill.SetTrigger("trgPlay");
		}
	}

	public void PlaySkill(float fdelay = 0.0f){
		// The flag is set before the delay, so IsPlaying and the damage and heal methods already
		// treat the skill as active during the wait.
		bPlaying = true;
		if(fdelay <= 0.0f){
			PlaySkillNow();
		}
		else{
			// A delay above zero defers only the visual start. The caller must call StopSkill to
			// cancel a pending start.
			Invoke("PlaySkillNow", fdelay);
		}
	}
	/// <summary>
	/// Records the caster's team and index, which the mirroring and BattleMgr calls need, then
	/// starts now or after the delay.
	/// </summary>
	public void PlaySkill(int iteam, int index, float fdelay = 0.0f){
		bPlaying = true;

		iTeam = iteam;
		iIndex = index;

		if(fdelay <= 0.0f){
			PlaySkillNow();
		}
		else{
			Invoke("PlaySkillNow", fdelay);
		}
	}
	/// <summary>
	/// Positions the effect as PresetPosition does, then runs the same steps as PlaySkillNow
	/// immediately, with no delay option.
	/// </summary>
	public void PlaySkill(int iteam, int index, Vector3 v3targetpos){
		bPlaying = true;

		iTeam = iteam;
		iIndex = index;

		transform.position = v3targetpos;
		if(twpSelf != null){
			twpSelf.from = transform.localPosition;
			Vector3 v3moveto = v3MoveTo;
			if(iteam == (int)Global.eTeamType.Computer){
				v3moveto.x *= -1;
			}
			twpSelf.to = twpSelf.from + v3moveto;
		}

		goSkill.SetActive(true);
		if(twpSelf != null){
			twpSelf.ResetToBeginning();
			twpSelf.PlayForward();
		}
		
		if(iTeam == (int)Global.eTeamType.Player){
			goSkill.transform.localScale = Vector3.one;
		}
		else{
			goSkill.transform.localScale = v3Reverse;
		}

		if(animSkill != null && animSkill.runtimeAnimatorController != null){
			animSkill.SetTrigger("trgPlay");
		}
	}
	/// <summary>
	/// Same as the overload above, but it also stores the single target used by the Single range
	/// type.
	/// </summary>
	public void PlaySkill(int iteam, int index, Vector3 v3targetpos, int itarget){
		bPlaying = true;

		iTeam = iteam;
		iIndex = index;
		iTarget = itarget;

		transform.position = v3targetpos;
		if(twpSelf != null){
			twpSelf.from = transform.localPosition;
			Vector3 v3moveto = v3MoveTo;
			if(iteam == (int)Global.eTeamType.Computer){
				v3moveto.x *= -1;
			}
			twpSelf.to = twpSelf.from + v3moveto;
		}

		goSkill.SetActive(true);
		if(twpSelf != null){
			twpSelf.ResetToBeginning();
			twpSelf.PlayForward();
		}
		
		if(iTeam == (int)Global.eTeamType.Player){
			goSkill.transform.localScale = Vector3.one;
		}
		else{
			goSkill.transform.localScale = v3Reverse;
		}

		if(animSkill != null && animSkill.runtimeAnimatorController != null){
			animSkill.SetTrigger("trgPlay");
		}
	}
	/// <summary>
	/// Tweens from one world point to another. The tween is only set up if twpSelf exists, and
	/// otherwise the object just starts at v3from.
	/// </summary>
	public void PlaySkill(int iteam, int index, Vector3 v3from, Vector3 v3to){
		bPlaying = true;

		iTeam = iteam;
		iIndex = index;

		if(twpSelf != null){
			// Each world point is converted to a local position by placing the object there and
			// reading localPosition. The to point is read first so that the object ends at v3from,
			// where the tween begins.
			transform.position = v3to;
			Vector3 v3To = transform.localPosition;
			transform.position = v3from;
			twpSelf.from = transform.localPosition;
			twpSelf.to = v3To;
		}
		else{
			transform.position = v3from;
		}

		goSkill.SetActive(true);
		if(twpSelf != null){
			twpSelf.ResetToBeginning();
			twpSelf.PlayForward();
		}
		
		if(iTeam == (int)Global.eTeamType.Player){
			goSkill.transform.localScale = Vector3.one;
		}
		else{
			goSkill.transform.localScale = v3Reverse;
		}

		if(animSkill != null && animSkill.runtimeAnimatorController != null){
			animSkill.SetTrigger("trgPlay");
		}
	}

	/// <summary>
	/// Stores the caster and hit parameters and precomputes all four damage variants. It does not
	/// move the object.
	/// </summary>
	public void PlaySkill(int iteam, int index, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger bidam, float fdelay = 0.0f){
		bPlaying = true;

		iTeam = iteam;
		iIndex = index;
		
		iCtype		= ictype;
		iCrtRate	= icrtrate;
		fDefIgn		= fdefign;

		biDamage = bidam;
		// The synastry variant is the base multiplied by DataMgr's BTL_SynAtk constant. The two
		// critical variants multiply the base and the synastry value by fcrtpow.
		biDamageSyn = BigInteger.MultiplyFloat(biDamage, DataMgr.constData.BTL_SynAtk);
		biDamageCrt = BigInteger.MultiplyFloat(biDamage, fcrtpow);
		biDamageCrtSyn = BigInteger.MultiplyFloat(biDamageSyn, fcrtpow);

		if(fdelay <= 0.0f){
			PlaySkillNow();
		}
		else{
			Invoke("PlaySkillNow", fdelay);
		}
	}
	/// <summary>
	/// The damage version of the single-position overload. It starts immediately and leaves iTarget
	/// as it was.
	/// </summary>
	public void PlaySkill(int iteam, int index, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger bidam, Vector3 v3targetpos){
		bPlaying = true;

		iTeam = iteam;
		iIndex = index;
		
		iCtype		= ictype;
		iCrtRate	= icrtrate;
		fDefIgn		= fdefign;

		biDamage = bidam;
		biDamageSyn = BigInteger.MultiplyFloat(biDamage, DataMgr.constData.BTL_SynAtk);
		biDamageCrt = BigInteger.MultiplyFloat(biDamage, fcrtpow);
		biDamageCrtSyn = BigInteger.MultiplyFloat(biDamageSyn, fcrtpow);

		transform.position = v3targetpos;
		if(twpSelf != null){
			twpSelf.from = transform.localPosition;
			Vector3 v3moveto = v3MoveTo;
			if(iteam == (int)Global.eTeamType.Computer){
				v3moveto.x *= -1;
			}
			twpSelf.to = twpSelf.from + v3moveto;
		}

		goSkill.SetActive(true);
		if(twpSelf != null){
			twpSelf.ResetToBeginning();
			twpSelf.PlayForward();
		}
		
		if(iTeam == (int)Global.eTeamType.Player){
			goSkill.transform.localScale = Vector3.one;
		}
		else{
			goSkill.transform.localScale = v3Reverse;
		}

		if(animSkill != null && animSkill.runtimeAnimatorController != null){
			animSkill.SetTrigger("trgPlay");
		}
	}
	/// <summary>
	/// Moves the object and sets up the tween at once, but only the activation and animation wait
	/// for fdelay.
	/// </summary>
	public void PlaySkill(int iteam, int index, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger bidam, Vector3 v3from, Vector3 v3to, float fdelay = 0.0f){
		bPlaying = true;

		iTeam = iteam;
		iIndex = index;
		
		iCtype		= ictype;
		iCrtRate	= icrtrate;
		fDefIgn		= fdefign;

		biDamage = bidam;
		biDamageSyn = BigInteger.MultiplyFloat(biDamage, DataMgr.constData.BTL_SynAtk);
		biDamageCrt = BigInteger.MultiplyFloat(biDamage, fcrtpow);
		biDamageCrtSyn = BigInteger.MultiplyFloat(biDamageSyn, fcrtpow);

		if(twpSelf != null){
			transform.position = v3to;
			Vector3 v3To = transform.localPosition;
			transform.position = v3from;
			twpSelf.from = transform.localPosition;
			twpSelf.to = v3To;
		}
		else{
			transform.position = v3from;
		}

		if(fdelay <= 0.0f){
			PlaySkillNow();
		}
		else{
			Invoke("PlaySkillNow", fdelay);
		}
	}
	/// <summary>
	/// Same as the overload above, but it also stores iTarget for Single-range skills.
	/// </summary>
	public void PlaySkill(int iteam, int index, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger bidam, Vector3 v3from, Vector3 v3to, int itarget, float fdelay = 0.0f){
		bPlaying = true;

		iTeam = iteam;
		iIndex = index;
		
		iCtype		= ictype;
		iCrtRate	= icrtrate;
		fDefIgn		= fdefign;
		iTarget		= itarget;

		biDamage = bidam;
		biDamageSyn = BigInteger.MultiplyFloat(biDamage, DataMgr.constData.BTL_SynAtk);
		biDamageCrt = BigInteger.MultiplyFloat(biDamage, fcrtpow);
		biDamageCrtSyn = BigInteger.MultiplyFloat(biDamageSyn, fcrtpow);
		
		if(twpSelf != null){
			transform.position = v3to;
			Vector3 v3To = transform.localPosition;
			transform.position = v3from;
			twpSelf.from = transform.localPosition;
			twpSelf.to = v3To;
		}
		else{
			transform.position = v3from;
		}

		if(fdelay <= 0.0f){
			PlaySkillNow();
		}
		else{
			Invoke("PlaySkillNow", fdelay);
		}
	}
	/// <summary>
	/// The damage version of the single-position overload that also stores the single target,
	/// starting immediately.
	/// </summary>
	public void PlaySkill(int iteam, int index, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger bidam, Vector3 v3targetpos, int itarget){
		bPlaying = true;

		iTeam = iteam;
		iIndex = index;
		
		iCtype		= ictype;
		iCrtRate	= icrtrate;
		fDefIgn		= fdefign;
		iTarget		= itarget;

		biDamage = bidam;
		biDamageSyn = BigInteger.MultiplyFloat(biDamage, DataMgr.constData.BTL_SynAtk);
		biDamageCrt = BigInteger.MultiplyFloat(biDamage, fcrtpow);
		biDamageCrtSyn = BigInteger.MultiplyFloat(biDamageSyn, fcrtpow);

		transform.position = v3targetpos;
		if(twpSelf != null){
			twpSelf.from = transform.localPosition;
			Vector3 v3moveto = v3MoveTo;
			if(iteam == (int)Global.eTeamType.Computer){
				v3moveto.x *= -1;
			}
			twpSelf.to = twpSelf.from + v3moveto;
		}

		goSkill.SetActive(true);
		if(twpSelf != null){
			twpSelf.ResetToBeginning();
			twpSelf.PlayForward();
		}
		
		if(iTeam == (int)Global.eTeamType.Player){
			goSkill.transform.localScale = Vector3.one;
		}
		else{
			goSkill.transform.localScale = v3Reverse;
		}

		if(animSkill != null && animSkill.runtimeAnimatorController != null){
			animSkill.SetTrigger("trgPlay");
		}
	}
	/// <summary>
	/// Multi-target start. The targets array replaces arITarget for the Count range type, and the
	/// positions decide where the effect or its trace points appear.
	/// </summary>
	public void PlaySkill(int iteam, int index, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger bidam, Vector3[] arv3targetpos, int[] targets){
		bPlaying = true;

		iTeam = iteam;
		iIndex = index;
		
		iCtype		= ictype;
		iCrtRate	= icrtrate;
		fDefIgn		= fdefign;

		biDamage = bidam;
		biDamageSyn = BigInteger.MultiplyFloat(biDamage, DataMgr.constData.BTL_SynAtk);
		biDamageCrt = BigInteger.MultiplyFloat(biDamage, fcrtpow);
		biDamageCrtSyn = BigInteger.MultiplyFloat(biDamageSyn, fcrtpow);

		arITarget = targets;

		if(!bTraceTarget){
			// Without tracing, the whole object goes to the first position. The array therefore
			// needs at least one entry.
			transform.position = arv3targetpos[0];
			
			if(twpSelf != null){
				twpSelf.from = transform.localPosition;
				Vector3 v3moveto = v3MoveTo;
				if(iteam == (int)Global.eTeamType.Computer){
					v3moveto.x *= -1;
				}
				twpSelf.to = twpSelf.from + v3moveto;
			}
		}
		else{
			if(arv3targetpos != null){
				for(int i = 0; i < arTrfTrace.Length; i++){
					// A slot whose target is negative, or that has no matching position, falls
					// back to the first position. For example, with three trace points, two
					// positions and targets {4, -1, 7}, the points land at positions 0, 0 and 0.
					if(arITarget[i] < 0 || i >= arv3targetpos.Length){
						arTrfTrace[i].position = arv3targetpos[0];
					}
					else{
						arTrfTrace[i].position = arv3targetpos[i];
					}
				}
			}
		}

		goSkill.SetActive(true);
		if(twpSelf != null){
			twpSelf.ResetToBeginning();
			twpSelf.PlayForward();
		}

		if(iTeam == (int)Global.eTeamType.Player){
			goSkill.transform.localScale = Vector3.one;
		}
		else{
			// Tracing effects keep their scale on the non-Player side, so trace points are not
			// mirrored away from the positions just set.
			if(!bTraceTarget)
				goSkill.transform.localScale = v3Reverse;
		}

		if(animSkill != null && animSkill.runtimeAnimatorController != null){
			animSkill.SetTrigger("trgPlay");
		}
	}
	/// <summary>
	/// Moves the root to one position and also places every trace point. Here a trace point falls
	/// back to the first position only when there are more trace points than positions, whatever
	/// the target index.
	/// </summary>
	public void PlaySkill(int iteam, int index, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger bidam, Vector3 v3targetpos, Vector3[] arv3targetpos, int[] targets){
		bPlaying = true;

		iTeam = iteam;
		iIndex = index;
		
		iCtype		= ictype;
		iCrtRate	= icrtrate;
		fDefIgn		= fdefign;

		biDamage = bidam;
		biDamageSyn = BigInteger.MultiplyFloat(biDamage, DataMgr.constData.BTL_SynAtk);
		biDamageCrt = BigInteger.MultiplyFloat(biDamage, fcrtpow);
		biDamageCrtSyn = BigInteger.MultiplyFloat(biDamageSyn, fcrtpow);

		arITarget = targets;

		transform.position = v3targetpos;
		if(twpSelf != null){
			twpSelf.from = transform.localPosition;
			Vector3 v3moveto = v3MoveTo;
			if(iteam == (int)Global.eTeamType.Computer){
				v3moveto.x *= -1;
			}
			twpSelf.to = twpSelf.from + v3moveto;
		}

		if(arv3targetpos != null){
			for(int i = 0; i < arTrfTrace.Length; i++){
				if(i >= arv3targetpos.Length){
					arTrfTrace[i].position = arv3targetpos[0];
				}
				else{
					arTrfTrace[i].position = arv3targetpos[i];
				}
			}
		}

		goSkill.SetActive(true);
		if(twpSelf != null){
			twpSelf.ResetToBeginning();
			twpSelf.PlayForward();
		}

		if(iTeam == (int)Global.eTeamType.Player){
			goSkill.transform.localScale = Vector3.one;
		}
		else{
			goSkill.transform.localScale = v3Reverse;
		}

		if(animSkill != null && animSkill.runtimeAnimatorController != null){
			animSkill.SetTrigger("trgPlay");
		}
	}

	/// <summary>
	/// Cancels a pending delayed start before hiding the effect, so a delayed PlaySkillNow cannot
	/// show the effect again after the stop.
	/// </summary>
	public void StopSkill(){
		CancelInvoke("PlaySkillNow");
		goSkill.SetActive(false);
		bPlaying = false;
	}
	#endregion play methods

	#region skill sound method.
	/// <summary>
	/// Out-of-range indices and a null array are ignored, as are sources with no clip assigned.
	/// </summary>
	public void PlaySkillSound(int index = 0){
		if(!(arAsSkill != null && 
			index >= 0 && index < arAsSkill.Length))
		{
			return;
		}
		if(arAsSkill[index].clip != null){
			arAsSkill[index].Play();
		}
	}
	#endregion skill sound method.

	#region camera method.
	/// <summary>
	/// Needs shakeCamera to be assigned.
	/// </summary>
	public void ShakeCamera(){
		shakeCamera.DoShake();
	}
	#endregion camera method.

	#region effect method.
	/// <summary>
	/// Applies the main hit once per call, choosing targets by skillRangeType. It returns at once
	/// unless a PlaySkill call has run since the last StopSkill.
	/// </summary>
	public void SetDamage(){
		if(!bPlaying)
			return;

		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
		{
			// The critical result is drawn once for the single target from iCrtRate. Synastry is
			// asked of BattleMgr for this target and the caster's type.
			bool bcrt = Singleton<CRateMgr>.Instance.IsWithinBound(iCrtRate);
			bool synastry = battleMgr.GetTargetSynastry(iTeam, iTarget, iCtype);	//get battleMgr's synastry
			// Picks one of the four precomputed values. Synastry plus critical uses the critical
			// synastry value, synastry alone the synastry value, critical alone the critical
			// value, and neither the base.
			battleMgr.SetTargetDamage(iTeam, iIndex, iCtype, bcrt, fDefIgn,
				synastry ? (bcrt ? biDamageCrtSyn : biDamageSyn) : (bcrt ? biDamageCrt : biDamage), iTarget);
		}
		break;
		case Global.eSkillRangeType.All:
			// For All and area hits, the crit rate and all four values are handed over, so
			// BattleMgr chooses per unit instead of this method.
			battleMgr.SetTargetDamageAll(iTeam, iIndex, iCtype, iCrtRate, fDefIgn, biDamage, biDamageSyn, biDamageCrt, biDamageCrtSyn);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					
					// Inside the loop each listed target gets its own critical draw and synastry
					// check, so one cast can land critical on some targets and not others.
					bool bcrt = Singleton<CRateMgr>.Instance.IsWithinBound(iCrtRate);
					bool synastry = battleMgr.GetTargetSynastry(iTeam, arITarget[i], iCtype);	//get battleMgr's synastry
					battleMgr.SetTargetDamage(iTeam, iIndex, iCtype, bcrt, fDefIgn,
						synastry ? (bcrt ? biDamageCrtSyn : biDamageSyn) : (bcrt ? biDamageCrt : biDamage), arITarget[i]);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				// Collider.bounds is the collider's world-space axis-aligned box, so a rotated
				// collider covers the box around it, not its exact shape.
				battleMgr.SetTargetDamageInside(iTeam, iIndex, iCtype, iCrtRate, fDefIgn, biDamage, biDamageSyn, biDamageCrt, biDamageCrtSyn, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	//subdam-point
	public void SetSubDamage(){
		// Applies the sub damage stored by PresetSubDam, using the same target dispatch as
		// SetDamage.
		if(!bPlaying)
			return;
		
		if(skillSubDamType == Global.eSkillSubDamType.None)
			return;

		// Rate goes to the HP-fraction path, and every other value except None goes to the point
		// path.
		if(skillSubDamType == Global.eSkillSubDamType.Rate){
			SetSubDamageRate();
		}
		else{
			SetSubDamagePoint();
		}
	}
	/// <summary>
	/// Mirrors SetDamage step for step, but uses the four sub-damage values, which come from
	/// PresetSubDam rather than from PlaySkill.
	/// </summary>
	protected void SetSubDamagePoint(){
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
		{
			bool bcrt = Singleton<CRateMgr>.Instance.IsWithinBound(iCrtRate);
			bool synastry = battleMgr.GetTargetSynastry(iTeam, iTarget, iCtype);	//get battleMgr's synastry
			battleMgr.SetTargetDamage(iTeam, iIndex, iCtype, bcrt, fDefIgn,
				synastry ? (bcrt ? biSubDamCrtSyn : biSubDamSyn) : (bcrt ? biSubDamCrt : biSubDam), iTarget);
		}
		break;
		case Global.eSkillRangeType.All:
			battleMgr.SetTargetDamageAll(iTeam, iIndex, iCtype, iCrtRate, fDefIgn, biSubDam, biSubDamSyn, biSubDamCrt, biSubDamCrtSyn);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					
					bool bcrt = Singleton<CRateMgr>.Instance.IsWithinBound(iCrtRate);
					bool synastry = battleMgr.GetTargetSynastry(iTeam, arITarget[i], iCtype);	//get battleMgr's synastry
					battleMgr.SetTargetDamage(iTeam, iIndex, iCtype, bcrt, fDefIgn,
						synastry ? (bcrt ? biSubDamCrtSyn : biSubDamSyn) : (bcrt ? biSubDamCrt : biSubDam), arITarget[i]);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.SetTargetDamageInside(iTeam, iIndex, iCtype, iCrtRate, fDefIgn, biSubDam, biSubDamSyn, biSubDamCrt, biSubDamCrtSyn, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	//subdam-rate
	protected void SetSubDamageRate(){
		// Sends only the stored fraction with no critical or synastry step. How it relates to each
		// target's HP is left to BattleMgr.
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.SetTargetDamageHpRate(iTeam, iIndex, iCtype, iTarget, fSubDam);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.SetTargetDamageAllHpRate(iTeam, iIndex, iCtype, fSubDam);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.SetTargetDamageHpRate(iTeam, iIndex, iCtype, arITarget[i], fSubDam);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.SetTargetDamageInsideHpRate(iTeam, iIndex, iCtype, fSubDam, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	//subdam : HP btw.
	public void SetSubDamageBtwHp(){
		// Same dispatch as SetSubDamage, but every BattleMgr call also carries the HP window from
		// the BtwHp presets, 0 through 1 by default.
		if(!bPlaying)
			return;
		
		if(skillSubDamType == Global.eSkillSubDamType.None)
			return;
		
		if(skillSubDamType == Global.eSkillSubDamType.Rate){
			SetSubDamageRateBtwHp();
		}
		else{
			SetSubDamagePointBtwHp();
		}
	}
	//subdam-point btw
	protected void SetSubDamagePointBtwHp(){
		// Point sub damage with the HP window added to each call. Critical draws and synastry
		// checks work as in SetSubDamagePoint.
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
		{
			bool bcrt = Singleton<CRateMgr>.Instance.IsWithinBound(iCrtRate);
			bool synastry = battleMgr.GetTargetSynastry(iTeam, iTarget, iCtype);	//get battleMgr's synastry
			battleMgr.SetTargetDamage(iTeam, iIndex, iCtype, bcrt, fDefIgn,
				synastry ? (bcrt ? biSubDamCrtSyn : biSubDamSyn) : (bcrt ? biSubDamCrt : biSubDam), iTarget,
				fSubDamBtwHpFrom, fSubDamBtwHpTo);
		}
		break;
		case Global.eSkillRangeType.All:
			battleMgr.SetTargetDamageAll(iTeam, iIndex, iCtype, iCrtRate, fDefIgn, biSubDam, biSubDamSyn, biSubDamCrt, biSubDamCrtSyn,
				fSubDamBtwHpFrom, fSubDamBtwHpTo);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					
					bool bcrt = Singleton<CRateMgr>.Instance.IsWithinBound(iCrtRate);
					bool synastry = battleMgr.GetTargetSynastry(iTeam, arITarget[i], iCtype);	//get battleMgr's synastry
					battleMgr.SetTargetDamage(iTeam, iIndex, iCtype, bcrt, fDefIgn,
						synastry ? (bcrt ? biSubDamCrtSyn : biSubDamSyn) : (bcrt ? biSubDamCrt : biSubDam), arITarget[i],
						fSubDamBtwHpFrom, fSubDamBtwHpTo);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.SetTargetDamageInside(iTeam, iIndex, iCtype, iCrtRate, fDefIgn, biSubDam, biSubDamSyn, biSubDamCrt, biSubDamCrtSyn,
					colBoundary.bounds, fSubDamBtwHpFrom, fSubDamBtwHpTo);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	//subdam-rate btw
	protected void SetSubDamageRateBtwHp(){
		// Rate sub damage with the HP window appended to each BattleMgr call.
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.SetTargetDamageHpRate(iTeam, iIndex, iCtype, iTarget, fSubDam, fSubDamBtwHpFrom, fSubDamBtwHpTo);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.SetTargetDamageAllHpRate(iTeam, iIndex, iCtype, fSubDam, fSubDamBtwHpFrom, fSubDamBtwHpTo);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.SetTargetDamageHpRate(iTeam, iIndex, iCtype, arITarget[i], fSubDam, fSubDamBtwHpFrom, fSubDamBtwHpTo);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.SetTargetDamageInsideHpRate(iTeam, iIndex, iCtype, fSubDam, colBoundary.bounds, fSubDamBtwHpFrom, fSubDamBtwHpTo);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	//with Range Type in colider array
	public void SetDamage(int colindex){
		if(!bPlaying)
			return;

		switch(skillRangeType){
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			// An index past the end falls back to colBoundary through SetDamage, while a null
			// entry inside the array hits nothing. For example, with two colliders, colindex 2
			// uses the default area. The index must not be negative.
			if(colindex >= arColBoundary.Length){
				//default skill range
				SetDamage();
			}
			else if(arColBoundary[colindex] != null){
				battleMgr.SetTargetDamageInside(iTeam, iIndex, iCtype, iCrtRate, fDefIgn, biDamage, biDamageSyn, biDamageCrt, biDamageCrtSyn,
					arColBoundary[colindex].bounds);
			}
			break;
		default:
			SetDamage();
			break;
		}
	}

	//subdam-point
	public void SetSubDamage(int colindex){
		if(!bPlaying)
			return;

		if(skillSubDamType == Global.eSkillSubDamType.None)
			return;
		
		if(skillSubDamType == Global.eSkillSubDamType.Rate){
			SetSubDamageRate(colindex);
		}
		else{
			SetSubDamagePoint(colindex);
		}
	}
	//subdam-point
	protected void SetSubDamagePoint(int colindex){
		switch(skillRangeType){
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			// When out of range, the sub damage falls back to the default skill range.
			if(colindex >= arColBoundary.Length){
				//default skill range
				SetSubDamagePoint();
			}
			else if(arColBoundary[colindex] != null){
				battleMgr.SetTargetDamageInside(iTeam, iIndex, iCtype, iCrtRate, fDefIgn, biSubDam, biSubDamSyn, biSubDamCrt, biSubDamCrtSyn,
					arColBoundary[colindex].bounds);
			}
			break;
		default:
			SetSubDamagePoint();
			break;
		}
	}

	//subdam-rate
	protected void SetSubDamageRate(int colindex){
		switch(skillRangeType){
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colindex >= arColBoundary.Length){
				//default skill range
				SetSubDamageRate();
			}
			else if(arColBoundary[colindex] != null){
				battleMgr.SetTargetDamageInsideHpRate(iTeam, iIndex, iCtype, fSubDam, arColBoundary[colindex].bounds);
			}
			break;
		default:
			SetSubDamageRate();
			break;
		}
	}

	//subdam : HP btw.
	public void SetSubDamageBtwHp(int colindex){
		if(!bPlaying)
			return;
		
		if(skillSubDamType == Global.eSkillSubDamType.None)
			return;
		
		if(skillSubDamType == Global.eSkillSubDamType.Rate){
			SetSubDamageRateBtwHp(colindex);
		}
		else{
			SetSubDamagePointBtwHp(colindex);
		}
	}
	//subdam-point btw
	protected void SetSubDamagePointBtwHp(int colindex){
		switch(skillRangeType){
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colindex >= arColBoundary.Length){
				//default skill range
				SetSubDamagePointBtwHp();
			}
			else if(arColBoundary[colindex] != null){
				battleMgr.SetTargetDamageInside(iTeam, iIndex, iCtype, iCrtRate, fDefIgn, biSubDam, biSubDamSyn, biSubDamCrt, biSubDamCrtSyn,
					arColBoundary[colindex].bounds, fSubDamBtwHpFrom, fSubDamBtwHpTo);
			}
			break;
		default:
			SetSubDamagePointBtwHp();
			break;
		}
	}

	//subdam-rate btw
	protected void SetSubDamageRateBtwHp(int colindex){
		switch(skillRangeType){
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colindex >= arColBoundary.Length){
				//default skill range
				SetSubDamageRateBtwHp();
			}
			else if(arColBoundary[colindex] != null){
				battleMgr.SetTargetDamageInsideHpRate(iTeam, iIndex, iCtype, fSubDam, arColBoundary[colindex].bounds, fSubDamBtwHpFrom, fSubDamBtwHpTo);
			}
			break;
		default:
			SetSubDamageRateBtwHp();
			break;
		}
	}

	//heal
	public void SetHeal(){
		if(!bPlaying)
			return;
		
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.SetTargetHeal(iTeam, fHealValue, iTarget, iSkillIndex);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.SetTargetHealAll(iTeam, fHealValue, iSkillIndex);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					// Listed targets are healed one by one, and negative slots are skipped as in
					// the damage loops.
					battleMgr.SetTargetHeal(iTeam, fHealValue, arITarget[i], iSkillIndex);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.SetTargetHealInside(iTeam, fHealValue, colBoundary.bounds, iSkillIndex);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	//buff1
	public void SetBuff1(){
		if(buffType1 == Global.eSkillBuffType.None)
			return;

		// Each buff type maps to one helper, which receives the slot-1 value and time from
		// PresetBuff. If PresetBuff never set them, both are 0.
		switch(buffType1){
		case Global.eSkillBuffType.IncAtk:
			SetBuffIncAtk(fBuffValue1, fBuffTime1);
			break;
		case Global.eSkillBuffType.IncDef:
			SetBuffIncDef(fBuffValue1, fBuffTime1);
			break;
		case Global.eSkillBuffType.IncAvoid:
			SetBuffIncAvoid(fBuffValue1, fBuffTime1);
			break;
		case Global.eSkillBuffType.IncSpd:
			SetBuffIncSpd(fBuffValue1, fBuffTime1);
			break;
		case Global.eSkillBuffType.IncMov:
			SetBuffIncMov(fBuffValue1, fBuffTime1);
			break;
		case Global.eSkillBuffType.DecAtk:
			SetBuffDecAtk(fBuffValue1, fBuffTime1);
			break;
		case Global.eSkillBuffType.DecDef:
			SetBuffDecDef(fBuffValue1, fBuffTime1);
			break;
		case Global.eSkillBuffType.DecAvoid:
			SetBuffDecAvoid(fBuffValue1, fBuffTime1);
			break;
		case Global.eSkillBuffType.DecSpd:
			SetBuffDecSpd(fBuffValue1, fBuffTime1);
			break;
		case Global.eSkillBuffType.DecMov:
			SetBuffDecMov(fBuffValue1, fBuffTime1);
			break;
		default:
			break;
		}
	}

	//buff2
	public void SetBuff2(){
		if(buffType2 == Global.eSkillBuffType.None)
			return;
		
		// The same mapping as SetBuff1, fed with the slot-2 value and time.
		switch(buffType2){
		case Global.eSkillBuffType.IncAtk:
			SetBuffIncAtk(fBuffValue2, fBuffTime2);
			break;
		case Global.eSkillBuffType.IncDef:
			SetBuffIncDef(fBuffValue2, fBuffTime2);
			break;
		case Global.eSkillBuffType.IncAvoid:
			SetBuffIncAvoid(fBuffValue2, fBuffTime2);
			break;
		case Global.eSkillBuffType.IncSpd:
			SetBuffIncSpd(fBuffValue2, fBuffTime2);
			break;
		case Global.eSkillBuffType.IncMov:
			SetBuffIncMov(fBuffValue2, fBuffTime2);
			break;
		case Global.eSkillBuffType.DecAtk:
			SetBuffDecAtk(fBuffValue2, fBuffTime2);
			break;
		case Global.eSkillBuffType.DecDef:
			SetBuffDecDef(fBuffValue2, fBuffTime2);
			break;
		case Global.eSkillBuffType.DecAvoid:
			SetBuffDecAvoid(fBuffValue2, fBuffTime2);
			break;
		case Global.eSkillBuffType.DecSpd:
			SetBuffDecSpd(fBuffValue2, fBuffTime2);
			break;
		case Global.eSkillBuffType.DecMov:
			SetBuffDecMov(fBuffValue2, fBuffTime2);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Passes fpercent and ftime to BattleMgr unchanged, on the caster's team, with one call per
	/// target or one call per group.
	/// </summary>
	protected void SetBuffIncAtk(float fpercent, float ftime){
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.IncTargetAtk(iTeam, iTarget, fpercent, ftime);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.IncAtkAll(iTeam, fpercent, ftime);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.IncTargetAtk(iTeam, arITarget[i], fpercent, ftime);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.IncAtkInside(iTeam, fpercent, ftime, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	/// <summary>
	/// Same shape as SetBuffIncAtk, for defense.
	/// </summary>
	protected void SetBuffIncDef(float fpercent, float ftime){
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.IncTargetDef(iTeam, iTarget, fpercent, ftime);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.IncDefAll(iTeam, fpercent, ftime);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.IncTargetDef(iTeam, arITarget[i], fpercent, ftime);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.IncDefInside(iTeam, fpercent, ftime, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	//avoid : not implemented yet.
	protected void SetBuffIncAvoid(float fpercent, float ftime){
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			break;
		case Global.eSkillRangeType.All:
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	/// <summary>
	/// Same shape as SetBuffIncAtk, for the speed stat.
	/// </summary>
	protected void SetBuffIncSpd(float fpercent, float ftime){
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.IncTargetSpd(iTeam, iTarget, fpercent, ftime);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.IncSpdAll(iTeam, fpercent, ftime);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.IncTargetSpd(iTeam, arITarget[i], fpercent, ftime);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.IncSpdInside(iTeam, fpercent, ftime, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	/// <summary>
	/// Same shape as SetBuffIncAtk, for the movement stat.
	/// </summary>
	protected void SetBuffIncMov(float fpercent, float ftime){
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.IncTargetMov(iTeam, iTarget, fpercent, ftime);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.IncMovAll(iTeam, fpercent, ftime);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.IncTargetMov(iTeam, arITarget[i], fpercent, ftime);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.IncMovInside(iTeam, fpercent, ftime, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	/// <summary>
	/// Same dispatch as the Inc helpers. It still passes iTeam, the caster's team, and leaves the
	/// choice of which side to affect to BattleMgr.
	/// </summary>
	protected void SetBuffDecAtk(float fpercent, float ftime){
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.DecTargetAtk(iTeam, iTarget, fpercent, ftime);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.DecAtkAll(iTeam, fpercent, ftime);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.DecTargetAtk(iTeam, arITarget[i], fpercent, ftime);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.DecAtkInside(iTeam, fpercent, ftime, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	/// <summary>
	/// Same shape as SetBuffDecAtk, for defense.
	/// </summary>
	protected void SetBuffDecDef(float fpercent, float ftime){
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.DecTargetDef(iTeam, iTarget, fpercent, ftime);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.DecDefAll(iTeam, fpercent, ftime);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.DecTargetDef(iTeam, arITarget[i], fpercent, ftime);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.DecDefInside(iTeam, fpercent, ftime, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	protected void SetBuffDecAvoid(float fpercent, float ftime){
	}

	/// <summary>
	/// Same shape as SetBuffDecAtk, for the speed stat.
	/// </summary>
	protected void SetBuffDecSpd(float fpercent, float ftime){
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.DecTargetSpd(iTeam, iTarget, fpercent, ftime);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.DecSpdAll(iTeam, fpercent, ftime);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.DecTargetSpd(iTeam, arITarget[i], fpercent, ftime);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.DecSpdInside(iTeam, fpercent, ftime, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	/// <summary>
	/// Same shape as SetBuffDecAtk, for the movement stat.
	/// </summary>
	protected void SetBuffDecMov(float fpercent, float ftime){
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.DecTargetMov(iTeam, iTarget, fpercent, ftime);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.DecMovAll(iTeam, fpercent, ftime);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.DecTargetMov(iTeam, arITarget[i], fpercent, ftime);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.DecMovInside(iTeam, fpercent, ftime, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	//sub efc1.
	public void SetSubEfc1(){
		if(subEfcType1 == Global.eSkillSubEfcType.None)
			return;
		
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			// The type, rate, time and damage are all forwarded. The roll against the rate, if
			// any, happens in BattleMgr, not here.
			battleMgr.SetTargetSubEfc(iTeam, subEfcType1, iSubEfcRate1, fSubEfcTime1, biSubEfcDam1, iTarget);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.SetTargetSubEfcAll(iTeam, subEfcType1, iSubEfcRate1, fSubEfcTime1, biSubEfcDam1);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.SetTargetSubEfc(iTeam, subEfcType1, iSubEfcRate1, fSubEfcTime1, biSubEfcDam1, arITarget[i]);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.SetTargetSubEfcInside(iTeam, subEfcType1, iSubEfcRate1, fSubEfcTime1, biSubEfcDam1, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	//sub efc2.
	public void SetSubEfc2(){
		if(subEfcType2 == Global.eSkillSubEfcType.None)
			return;
		
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.SetTargetSubEfc(iTeam, subEfcType2, iSubEfcRate2, fSubEfcTime2, biSubEfcDam2, iTarget);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.SetTargetSubEfcAll(iTeam, subEfcType2, iSubEfcRate2, fSubEfcTime2, biSubEfcDam2);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.SetTargetSubEfc(iTeam, subEfcType2, iSubEfcRate2, fSubEfcTime2, biSubEfcDam2, arITarget[i]);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.SetTargetSubEfcInside(iTeam, subEfcType2, iSubEfcRate2, fSubEfcTime2, biSubEfcDam2, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}

	//sub efc3.
	public void SetSubEfc3(){
		if(subEfcType3 == Global.eSkillSubEfcType.None)
			return;
		
		switch(skillRangeType){
		case Global.eSkillRangeType.Single:
			battleMgr.SetTargetSubEfc(iTeam, subEfcType3, iSubEfcRate3, fSubEfcTime3, biSubEfcDam3, iTarget);
			break;
		case Global.eSkillRangeType.All:
			battleMgr.SetTargetSubEfcAll(iTeam, subEfcType3, iSubEfcRate3, fSubEfcTime3, biSubEfcDam3);
			break;
		case Global.eSkillRangeType.Count:
			if(arITarget != null){
				for(int i = 0; i < arITarget.Length; i++){
					if(arITarget[i] < 0)
						continue;
					battleMgr.SetTargetSubEfc(iTeam, subEfcType3, iSubEfcRate3, fSubEfcTime3, biSubEfcDam3, arITarget[i]);
				}
			}
			break;
		case Global.eSkillRangeType.Range:
		case Global.eSkillRangeType.Line:
			if(colBoundary != null){
				battleMgr.SetTargetSubEfcInside(iTeam, subEfcType3, iSubEfcRate3, fSubEfcTime3, biSubEfcDam3, colBoundary.bounds);
			}
			break;
		default:
			//error info. when never reach ever
			break;
		}
	}
	#endregion effect method.

	/// <summary>
	/// A scale that flips only the x axis. It is applied to goSkill for every team other than
	/// Player, so authored effects face the opposite direction.
	/// </summary>
	protected static readonly Vector3 v3Reverse = new Vector3(-1, 1, 1);
}
