/*
 * Applies battle skills, passive states and on-screen feedback for both teams. Each active skill
 * computes its values from the skill table as base plus skill level times increment, then scales
 * the caster's attack with BigInteger.MultiplyFloat. It hands the result to the first idle
 * instance in that skill's fixed pool of effect objects. Team-wide buffs, debuffs and passives
 * walk the friendly or enemy character arrays, bounded by iFriendlyCurMax or iEnemyCurMax and by
 * the array length. Damage, heal, text and gold pop-ups reuse pooled UI objects. The pvp bars
 * divide current sums by totals that CalcPvpTeamHp must fill first.
 */
using UnityEngine;
using System;

using ScottGarland;

/// <summary>
/// 전투중, 맵 외 전투에 사용되는 유닛 또는 효과 관리
/// </summary>
public partial class BattleMgr : MonoBehaviour
{
	/// <summary>
	/// Sum - 톱니파 발사
	/// </summary>
	/// <param name="biatk">Biatk.</param>
	/// <param name="iskilllevel">Iskilllevel.</param>
	public void UseSkillSawWave(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos, int itarget)
	{
		// Every skill value here follows the same rule: base column plus iskilllevel times the
		// matching increment column. For example, BaseValueF[0] = 1.5, IncValueF[0] = 0.1 and
		// level 3 give 1.5 + 0.3 = 1.8, so bidmg becomes biatk × 1.8.
		float fspd = DataMgr.Instance.skillDataList[Global.Skill.SumSawWave].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.SumSawWave].IncValueF[0];
		float fdiff = DataMgr.Instance.skillDataList[Global.Skill.SumSawWave].BaseValueF[1] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.SumSawWave].IncValueF[1];
		// The time columns feed fpushpow, while the second float column scaled by attack becomes
		// the sub-effect value passed with it.
		float fpushpow = DataMgr.Instance.skillDataList[Global.Skill.SumSawWave].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.SumSawWave].IncTime;
		BigInteger bidmg = BigInteger.MultiplyFloat(biatk, fspd);
		BigInteger bipushchance = BigInteger.MultiplyFloat(biatk, fdiff);
		
		// Only the first instance whose IsPlaying is false is used. When every pooled instance is
		// busy, the call does nothing, so neither damage nor sub-effect happens.
		for(int i = 0; i < skillSawWave.Length; i++)
		{
			if(false == skillSawWave[i].IsPlaying())
			{
				// The sub-effect preset goes to the same idle instance just before PlaySkill, so
				// it must stay ahead of the PlaySkill call.
				skillSawWave[i].PresetSubEfc(Global.SKILLVAL_SUBEFC_PROBABILITY, Global.SKILLVAL_SUBEFC_PERCENT, fpushpow, bipushchance);
				// GetTargetPos turns the target index into a position for the caster's team. The
				// projectile gets both its start point v3pos and that end point.
				skillSawWave[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidmg, v3pos, GetTargetPos(iteam, itarget));
				break;
			}
		}
	}
	/// <summary>
	/// Sum - 톱니파 타격
	/// </summary>
	/// <param name="biatk">Biatk.</param>
	/// <param name="iskilllevel">Iskilllevel.</param>
	public void UseSkillDamSwing(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos)
	{
		float fspd = DataMgr.Instance.skillDataList[Global.Skill.SumDamSwing].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.SumDamSwing].IncValueF[0];
		BigInteger bidmg = BigInteger.MultiplyFloat(biatk, fspd);
		
		// This skill uses the same pooled pattern as the others but has no sub-effect preset, only
		// attack scaled by the first float column.
		for(int i = 0; i < skillDamSwing.Length; i++)
		{
			if(false == skillDamSwing[i].IsPlaying())
			{
				skillDamSwing[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidmg, v3pos);
				break;
			}
		}
	}

	/// <summary>
	/// Leo - 눈덩이 폭격
	/// </summary>
	/// <param name="biatk">Biatk.</param>
	/// <param name="iskilllevel">Iskilllevel.</param>
	public void UseSkillIceBomb(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
	{
		// The four values use four different columns: damage rate, buff rate, buff duration from
		// the time columns, and an integer amount from BaseValueI/IncValueI.
		float fspd = DataMgr.Instance.skillDataList[Global.Skill.LeoIceBomb].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.LeoIceBomb].IncValueF[0];
		float frate = DataMgr.Instance.skillDataList[Global.Skill.LeoIceBomb].BaseValueF[1] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.LeoIceBomb].IncValueF[1];
		float fatime = DataMgr.Instance.skillDataList[Global.Skill.LeoIceBomb].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.LeoIceBomb].IncTime;
		int iamount = DataMgr.Instance.skillDataList[Global.Skill.LeoIceBomb].BaseValueI[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.LeoIceBomb].IncValueI[0];
		BigInteger bidmg = BigInteger.MultiplyFloat(biatk, fspd);
		
		for(int i = 0; i < skillIceBomb.Length; i++)
		{
			if(false == skillIceBomb[i].IsPlaying())
			{
				// Two buffs with identical amount, duration and rate are stacked on the instance,
				// one for moving speed and one for attack speed, before it plays at the target
				// position.
				skillIceBomb[i].PresetBuff(Global.SKILLVAL_BUFF_ICEBOMB_MOVINGSPEED, iamount, fatime, frate);
				skillIceBomb[i].PresetBuff(Global.SKILLVAL_BUFF_ICEBOMB_ATTACKSPEED, iamount, fatime, frate);
				skillIceBomb[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidmg, GetTargetPos(iteam, itarget));
				break;
			}
		}
	}

	/// <summary>
	/// Leo - 섬광 폭발
	/// </summary>
	/// <param name="biatk">Biatk.</param>
	/// <param name="iskilllevel">Iskilllevel.</param>
	public void UseSkillFlashExplos(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
	{
		// This skill scales damage only and aims at the target's position, with no preset.
		float fspd = DataMgr.Instance.skillDataList[Global.Skill.LeoFlashExplos].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.LeoFlashExplos].IncValueF[0];
		BigInteger bidmg = BigInteger.MultiplyFloat(biatk, fspd);
		
		for(int i = 0; i < skillFlashExplos.Length; i++)
		{
			if(false == skillFlashExplos[i].IsPlaying())
			{
				skillFlashExplos[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidmg, GetTargetPos(iteam, itarget));
				break;
			}
		}
	}

	/// <summary>
	/// Jack - 그림자 공포
	/// </summary>
	/// <param name="iskilllevel">Iskilllevel.</param>
	public void UseSkillTerror(int iteam, int iskilllevel, Vector3 v3pos)
	{
		float fspd = DataMgr.Instance.skillDataList[Global.Skill.JackTerror].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.JackTerror].IncValueF[0];
		// The value is negated so that IncAtk and IncDef below receive a reduction. For example, a
		// table value of 0.2 becomes -0.2 for both attack and defence.
		fspd *= -1;
		float fatime = DataMgr.Instance.skillDataList[Global.Skill.JackTerror].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.JackTerror].IncTime;
		
		// The visual plays at v3pos with Global.INIT_FROM_ID as source. The stat changes below are
		// applied even when no pooled instance was free.
		for(int i = 0; i < skillTerror.Length; i++)
		{
			if(false == skillTerror[i].IsPlaying())
			{
				skillTerror[i].PlaySkill(iteam, Global.INIT_FROM_ID, v3pos);
				break;
			}
		}

		// The caster's team picks the opposing side. A friendly caster affects enemies and an
		// enemy caster affects friendlies; any other team value changes nothing.
		switch(iteam)
		{
		case Global.TEAM_FRIENDLY:
			for(int i = 0; i < iEnemyCurMax; i++)
			{
				// The loop is capped by both the current count and the array length, so a count
				// larger than the array stops at the array's end.
				if(i >= arEnemyChar.Length)
					break;
				
				// Only characters whose GameObject is active and who are not dead receive the
				// change. The Global.Skill id is passed so the stat change is tagged with this
				// skill.
				if(arEnemyGo[i].activeSelf && false == arEnemyChar[i].IsDead())
				{
					arEnemyChar[i].IncAtk(fspd, fatime, Global.Skill.JackTerror);
					arEnemyChar[i].IncDef(fspd, fatime, Global.Skill.JackTerror);
				}
			}
			break;
			
		case Global.TEAM_ENEMY:
			for(int i = 0; i < iFriendlyCurMax; i++)
			{
				if(i >= arFriendlyChar.Length)
					break;
				
				if(arFriendlyGo[i].activeSelf && false == arFriendlyChar[i].IsDead())
				{
					arFriendlyChar[i].IncAtk(fspd, fatime, Global.Skill.JackTerror);
					arFriendlyChar[i].IncDef(fspd, fatime, Global.Skill.JackTerror);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Jack - 그림자 후리기
	/// </summary>
	/// <param name="biatk">Biatk.</param>
	/// <param name="iskilllevel">Iskilllevel.</param>
	public void UseSkillSwing(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos)
	{
		// Damage is attack times the first float column, played at the caster-supplied position.
		float fspd = DataMgr.Instance.skillDataList[Global.Skill.JackSwing].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.JackSwing].IncValueF[0];
		BigInteger bidmg = BigInteger.MultiplyFloat(biatk, fspd);
		
		for(int i = 0; i < skillSwing.Length; i++)
		{
			if(false == skillSwing[i].IsPlaying())
			{
				skillSwing[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidmg, v3pos);
				break;
			}
		}
	}

	/// <summary>
	/// Amu - 화염 부적
	/// </summary>
	/// <param name="biatk">Biatk.</param>
	/// <param name="iskilllevel">Iskilllevel.</param>
	public void UseSkillFlameAmulet(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos, int itarget)
	{
		float fspd = DataMgr.Instance.skillDataList[Global.Skill.AmuFlameAmulet].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.AmuFlameAmulet].IncValueF[0];
		float fstun = DataMgr.Instance.skillDataList[Global.Skill.AmuFlameAmulet].BaseValueF[1] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.AmuFlameAmulet].IncValueF[1];
		float fstuntime = DataMgr.Instance.skillDataList[Global.Skill.AmuFlameAmulet].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.AmuFlameAmulet].IncTime;
		BigInteger bidmg = BigInteger.MultiplyFloat(biatk, fspd);
		BigInteger bistun = BigInteger.MultiplyFloat(biatk, fstun);
		
		for(int i = 0; i < skillFlameAmulet.Length; i++)
		{
			if(false == skillFlameAmulet[i].IsPlaying())
			{
				// Stun time comes from the time columns and the stun value from attack times the
				// second float column. PlaySkill also receives itarget beside its position.
				skillFlameAmulet[i].PresetSubEfc(Global.SKILLVAL_SUBEFC_PROBABILITY, Global.SKILLVAL_SUBEFC_PERCENT, fstuntime, bistun);
				skillFlameAmulet[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidmg, v3pos, GetTargetPos(iteam, itarget), itarget);
				break;
			}
		}
	}

	/// <summary>
	/// Amu - 쏴리 베기
	/// </summary>
	/// <param name="biatk">Biatk.</param>
	/// <param name="iskilllevel">Iskilllevel.</param>
	public void UseSkillCruelWield(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
	{
		float fspd = DataMgr.Instance.skillDataList[Global.Skill.AmuCruelWield].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.AmuCruelWield].IncValueF[0];
		// Only the time columns are preset here, as fpushpow. Unlike the fire amulet, no
		// attack-scaled sub-effect value is passed.
		float fpushpow = DataMgr.Instance.skillDataList[Global.Skill.AmuCruelWield].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.AmuCruelWield].IncTime;
		BigInteger bidmg = BigInteger.MultiplyFloat(biatk, fspd);
		
		for(int i = 0; i < skillCruelWield.Length; i++)
		{
			if(false == skillCruelWield[i].IsPlaying())
			{
				skillCruelWield[i].PresetSubEfc(Global.SKILLVAL_SUBEFC_PROBABILITY, Global.SKILLVAL_SUBEFC_PERCENT, fpushpow);
				skillCruelWield[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidmg, GetTargetPos(iteam, itarget), itarget);
				break;
			}
		}
	}

	/// <summary>
	/// Lily - 밥오 돌격
	/// </summary>
	/// <param name="iskilllevel">Iskilllevel.</param>
	public void UseSkillBayoCharge(int iteam, int iskilllevel)
	{
		// Unlike the terror debuff, this targets the caster's own team. It raises movement with
		// IncMov for the table duration on every active, living member.
		float fspd = DataMgr.Instance.skillDataList[Global.Skill.LilyBayoCharge].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.LilyBayoCharge].IncValueF[0];
		float fatime = DataMgr.Instance.skillDataList[Global.Skill.LilyBayoCharge].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.LilyBayoCharge].IncTime;
		
		switch(iteam)
		{
		case Global.TEAM_FRIENDLY:
			for(int i = 0; i < iFriendlyCurMax; i++)
			{
				if(i >= arFriendlyChar.Length)
					break;
				
				if(arFriendlyGo[i].activeSelf && false == arFriendlyChar[i].IsDead())
					arFriendlyChar[i].IncMov(fspd, fatime, Global.Skill.LilyBayoCharge);
			}
			break;
			
		case Global.TEAM_ENEMY:
			for(int i = 0; i < iEnemyCurMax; i++)
			{
				if(i >= arEnemyChar.Length)
					break;
				
				if(arEnemyGo[i].activeSelf && false == arEnemyChar[i].IsDead())
					arEnemyChar[i].IncMov(fspd, fatime, Global.Skill.LilyBayoCharge);
			}
			break;
		}
	}

	/// <summary>
	/// Lily - 단도 소환
	/// </summary>
	/// <param name="biatk">Biatk.</param>
	/// <param name="iskilllevel">Iskilllevel.</param>
	public void UseSkillSummDagger(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos)
	{
		float fspd = DataMgr.Instance.skillDataList[Global.Skill.LilySummDagger].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.LilySummDagger].IncValueF[0];
		float fpushpow = DataMgr.Instance.skillDataList[Global.Skill.LilySummDagger].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.LilySummDagger].IncTime;
		int ipushchance = DataMgr.Instance.skillDataList[Global.Skill.LilySummDagger].BaseValueI[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.LilySummDagger].IncValueI[0];
		BigInteger bidmg = BigInteger.MultiplyFloat(biatk, fspd);
		// Three targets near v3pos are requested and indexed 0 to 2 below, so this relies on
		// GetTargets returning at least three entries.
		int[] arTarget = GetTargets(iteam, v3pos, 3);
		Vector3[] arV3 = new Vector3[3];
		for(int i = 0; i < arV3.Length; i++)
			arV3[i] = GetTargetPos(iteam, arTarget[i]);
		
		for(int i = 0; i < skillSummDagger.Length; i++)
		{
			if(false == skillSummDagger[i].IsPlaying())
			{
				// The chance here is the integer column ipushchance, not an attack-scaled
				// BigInteger.
				skillSummDagger[i].PresetSubEfc(Global.SKILLVAL_SUBEFC_PROBABILITY, ipushchance, fpushpow);
				skillSummDagger[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidmg, arV3, arTarget);
				break;
			}
		}
	}

	/// <summary>
	/// Fey - 화염 사격
	/// </summary>
	/// <param name="biatk">Biatk.</param>
	/// <param name="iskilllevel">Iskilllevel.</param>
	public void UseSkillFireShot(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
	{
		float fspd = DataMgr.Instance.skillDataList[Global.Skill.FeyFireShot].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.FeyFireShot].IncValueF[0];
		// The second float column becomes fatime and the time columns become fduration. PresetBuff
		// receives them as duration first, then rate, with a fixed amount constant.
		float fatime = DataMgr.Instance.skillDataList[Global.Skill.FeyFireShot].BaseValueF[1] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.FeyFireShot].IncValueF[1];
		float fduration = DataMgr.Instance.skillDataList[Global.Skill.FeyFireShot].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.FeyFireShot].IncTime;
		BigInteger bidmg = BigInteger.MultiplyFloat(biatk, fspd);
		
		for(int i = 0; i < skillFireShot.Length; i++)
		{
			if(false == skillFireShot[i].IsPlaying())
			{
				skillFireShot[i].PresetBuff(Global.SKILLVAL_BUFF_FIYSHOT, Global.SKILLVAL_BUFF_FIYSHOT_AMOUNT, fduration, fatime);
				skillFireShot[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidmg, GetTargetPos(iteam, itarget));
				break;
			}
		}
	}
	
	/// <summary>
	/// Fey - 매력 폭발
	/// </summary>
	/// <param name="biatk">Biatk.</param>
	/// <param name="iskilllevel">Iskilllevel.</param>
	public void UseSkillMagicExplos(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
	{
		float fspd = DataMgr.Instance.skillDataList[Global.Skill.FeyMagicExplos].BaseValueF[0] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.FeyMagicExplos].IncValueF[0];
		float ffire = DataMgr.Instance.skillDataList[Global.Skill.FeyMagicExplos].BaseValueF[1] + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.FeyMagicExplos].IncValueF[1];
		float fpushpow = DataMgr.Instance.skillDataList[Global.Skill.FeyMagicExplos].BaseTime + iskilllevel * DataMgr.Instance.skillDataList[Global.Skill.FeyMagicExplos].IncTime;
		BigInteger bidmg = BigInteger.MultiplyFloat(biatk, fspd);
		// The second float column times attack becomes the sub-effect value, paired with the
		// time-column value, before the explosion plays at the target.
		BigInteger bipushchance = BigInteger.MultiplyFloat(biatk, ffire);
		
		for(int i = 0; i < skillMagicExplos.Length; i++)
		{
			if(false == skillMagicExplos[i].IsPlaying())
			{
				skillMagicExplos[i].PresetSubEfc(Global.SKILLVAL_SUBEFC_PROBABILITY, Global.SKILLVAL_SUBEFC_PERCENT, fpushpow, bipushchance);
				skillMagicExplos[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidmg, GetTargetPos(iteam, itarget));
				break;
			}
		}
	}


	/// <summary>
	/// Player's Skill - 공습
	/// </summary>
	public void UseSkillPlayerHeli()
	{
		// Damage is the friendly team's highest attack times (3 + total percent from OSkillMgr).
		// For example, attack 1000 with a total percent of 0.5 gives 3500.
		BigInteger bidmg = BigInteger.MultiplyFloat(GetTeamHighAtk(Global.TEAM_FRIENDLY), (3f + Singleton<OSkillMgr>.Instance.GetTotalPercent()));

		for (int i = 0; i < skillPlayer.Length; i++) 
		{
			if(false == skillPlayer[i].IsPlaying())
			{
				// A target is chosen from enemy team position 8 and turned into a position. Its y
				// is then replaced with the pooled object's own y, so the strike keeps that
				// object's height.
				Vector3 v3rand = GetTargetPos(Global.TEAM_ENEMY, GetTarget(Global.TEAM_ENEMY, GetTeamPos(Global.TEAM_ENEMY, 8)));
				v3rand.y = skillPlayer[i].transform.position.y;

				// The strike always counts as friendly and uses fixed values for type, critical
				// rate, critical power and defence ignore instead of a caster's stats.
				skillPlayer[i].PlaySkill(Global.TEAM_FRIENDLY, Global.INIT_FROM_ID, -1, 0, 1, 1, bidmg, v3rand );
				break;
			}
		}
	}

	/// <summary>
	/// 진영의 상태를 수호천사로 변경
	/// </summary>
	/// <param name="iteam">Iteam.</param>
	public void PasvProtectAngel(int iteam)
	{
		// Only activeSelf is checked here, not IsDead, so every active member gets the passive
		// state.
		switch (iteam) 
		{
		case Global.TEAM_FRIENDLY:
			for (int i = 0; i < iFriendlyCurMax; i++)
			{
				if(i >= arFriendlyChar.Length)
					break;
				
				if(arFriendlyGo[i].activeSelf)
					arFriendlyChar[i].PasvProtectAngel();
			}
			break;
			
		case Global.TEAM_ENEMY:
			for (int i = 0; i < iEnemyCurMax; i++)
			{
				if(i >= arEnemyChar.Length)
					break;
				
				if(arEnemyGo[i].activeSelf)
					arEnemyChar[i].PasvProtectAngel();
			}
			break;
		}
	}

	/// <summary>
	/// 진영의 상태를 계약자로 변경
	/// </summary>
	/// <param name="iteam">Iteam.</param>
	public void PasvContractDevil(int iteam)
	{
		// This has the same walk as PasvProtectAngel but calls PasvContractDevil on each active
		// member of the given team.
		switch (iteam) 
		{
		case Global.TEAM_FRIENDLY:
			for (int i = 0; i < iFriendlyCurMax; i++)
			{
				if(i >= arFriendlyChar.Length)
					break;
				
				if(arFriendlyGo[i].activeSelf)
					arFriendlyChar[i].PasvContractDevil();
			}
			break;
			
		case Global.TEAM_ENEMY:
			for (int i = 0; i < iEnemyCurMax; i++)
			{
				if(i >= arEnemyChar.Length)
					break;
				
				if(arEnemyGo[i].activeSelf)
					arEnemyChar[i].PasvContractDevil();
			}
			break;
		}
	}

	/// <summary>
	/// 보이는 대미지 표시
	/// </summary>
	/// <param name="v3pos">V3pos.</param>
	/// <param name="iatkteam">Iatkteam.</param>
	/// <param name="bidmg">Bidmg.</param>
	public void ShowDamage(Vector3 v3pos, int iatkteam, bool bcritical, BigInteger bidmg)
	{ 
		// Friendly and enemy hits have separate pools. The first inactive pop-up is activated;
		// when all are active, no number is shown.
		switch(iatkteam)
		{
		case Global.TEAM_FRIENDLY:
			for(int i = 0; i < arFriendlyDamageGo.Length; i++)
			{
				if(false == arFriendlyDamageGo[i].activeSelf)
				{
					arFriendlyDamageGo[i].SetActive(true);
					// The world position is projected to viewport space with gameCamera, then back
					// to world space with uiCamera, so the pop-up sits over the unit on the UI
					// layer.
					arFriendlyDamageTrf[i].position = uiCamera.ViewportToWorldPoint(gameCamera.WorldToViewportPoint(v3pos));
					// The critical flag only chooses the display style. The number itself is the
					// BigInteger formatted by ToStringFormat.
					arFriendlyDamage[i].SetValueStyle(bidmg.ToStringFormat(), (bcritical) ? Global.SUBEFC_CRITICAL : Global.SUBEFC_NORMAL);
					arFriendlyDamage[i].PlayEfc();
					break;
				}
			}
			break;
			
		case Global.TEAM_ENEMY:
			for(int i = 0; i < arEnemyDamageGo.Length; i++)
			{
				if(false == arEnemyDamageGo[i].activeSelf)
				{
					arEnemyDamageGo[i].SetActive(true);
					arEnemyDamageTrf[i].position = uiCamera.ViewportToWorldPoint(gameCamera.WorldToViewportPoint(v3pos));
					arEnemyDamage[i].SetValueStyle(bidmg.ToStringFormat(), (bcritical) ? Global.SUBEFC_CRITICAL : Global.SUBEFC_NORMAL);
					arEnemyDamage[i].PlayEfc();
					break;
				}
			}
			break;
		}
	}

	/// <summary>
	/// 보조효과 표시
	/// </summary>
	/// <param name="v3pos">V3pos.</param>
	/// <param name="iatkteam">Iatkteam.</param>
	/// <param name="subtext">Subtext.</param>
	public void ShowSubText(Vector3 v3pos, int iatkteam, Global.eSubText subtext)
	{
		switch(iatkteam)
		{
		case Global.TEAM_FRIENDLY:
			for(int i = 0; i < arFriendlySubGo.Length; i++)
			{
				if(false == arFriendlySubGo[i].activeSelf)
				{
					arFriendlySubGo[i].SetActive(true);
					arFriendlySubTrf[i].position = uiCamera.ViewportToWorldPoint(gameCamera.WorldToViewportPoint(v3pos));
					// The enum's integer value indexes Global.arSTR_SubEfc for the localization
					// key and is also passed as the style.
					arFriendlySub[i].SetValueStyle(LocalizationText.GetText(Global.arSTR_SubEfc[(int)subtext]), (int)subtext);
					arFriendlySub[i].PlayEfc();
					break;
				}
			}
			break;
			
		case Global.TEAM_ENEMY:
			for(int i = 0; i < arEnemySubGo.Length; i++)
			{
				if(false == arEnemySubGo[i].activeSelf)
				{
					arEnemySubGo[i].SetActive(true);
					arEnemySubTrf[i].position = uiCamera.ViewportToWorldPoint(gameCamera.WorldToViewportPoint(v3pos));
					arEnemySub[i].SetValueStyle(LocalizationText.GetText(Global.arSTR_SubEfc[(int)subtext]), (int)subtext);
					arEnemySub[i].PlayEfc();
					break;
				}
			}
			break;
		}
	}

	/// <summary>
	/// 스킬 이름 표시
	/// </summary>
	/// <param name="v3pos">V3pos.</param>
	/// <param name="iskillindex">Iskillindex.</param>
	public void ShowSkillText(Vector3 v3pos, int iskillindex)
	{
		// A negative skill index shows nothing; any other value indexes skillDataList directly for
		// the name.
		if(iskillindex < 0)
			return;

		for(int i = 0; i < arSkillGo.Length; i++)
		{
			if(false == arSkillGo[i].activeSelf)
			{
				arSkillGo[i].SetActive(true);
				arSkillTrf[i].position = uiCamera.ViewportToWorldPoint(gameCamera.WorldToViewportPoint(v3pos));
				arSkill[i].SetValue(DataMgr.Instance.skillDataList[iskillindex].Name);
				arSkill[i].PlayEfc();
				break;
			}
		}
	}

	/// <summary>
	/// 힐 표시
	/// </summary>
	/// <param name="v3pos">V3pos.</param>
	/// <param name="iatkteam">Iatkteam.</param>
	/// <param name="biheal">Biheal.</param>
	public void ShowHeal(Vector3 v3pos, int iatkteam, BigInteger biheal)
	{
		switch(iatkteam)
		{
		case Global.TEAM_FRIENDLY:
			// Heals use their own per-team pools and plain SetValue without a style.
			for(int i = 0; i < arFriendlyHealGo.Length; i++)
			{
				if(false == arFriendlyHealGo[i].activeSelf)
				{
					arFriendlyHealGo[i].SetActive(true);
					arFriendlyHealTrf[i].position = uiCamera.ViewportToWorldPoint(gameCamera.WorldToViewportPoint(v3pos));
					arFriendlyHeal[i].SetValue(biheal.ToStringFormat());
					arFriendlyHeal[i].PlayEfc();
					break;
				}
			}
			break;
			
		case Global.TEAM_ENEMY:
			for(int i = 0; i < arEnemyHealGo.Length; i++)
			{
				if(false == arEnemyHealGo[i].activeSelf)
				{
					arEnemyHealGo[i].SetActive(true);
					arEnemyHealTrf[i].position = uiCamera.ViewportToWorldPoint(gameCamera.WorldToViewportPoint(v3pos));
					arEnemyHeal[i].SetValue(biheal.ToStringFormat());
					arEnemyHeal[i].PlayEfc();
					break;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Shows a gold drop pop-up from the pool and credits gold through the effect's return value;
	/// an offset of -0.32 is passed to ShowEfc. With every pop-up busy the gold is credited at once.
	/// </summary>
	public void ShowDropGold(Vector3 v3pos, BigInteger bigold, int itype)
	{
		for (int i = 0; i < arDropGoldGo.Length; i++) 
		{
			if(false == arDropGoldGo[i].activeSelf)
			{
				arDropGoldGo[i].SetActive(true);
				// The first free drop pop-up is activated, and ShowEfc's return value is handed to
				// AddGoldByEfc with the amount. The early return keeps the gold from also reaching
				// the AddGold fallback.
				gameMgr.AddGoldByEfc(bigold, arDropGold[i].ShowEfc(v3pos, -0.32f, itype));
				return;
			}
		}
		gameMgr.AddGold(bigold);
	}
	
	/// <summary>
	/// 한 진영 사망 모션을 재생
	/// </summary>
	/// <param name="iatkteam">Iatkteam.</param>
	public void ShowSpawnDieEfc(int iatkteam)
	{
		switch(iatkteam)
		{
		case Global.TEAM_FRIENDLY:
			// Stopping a running system first makes Play restart the die effect from the beginning
			// instead of continuing the old playback.
			if(true == ptcFriendlySpDie.isPlaying)
				ptcFriendlySpDie.Stop();
			ptcFriendlySpDie.Play();
			break;
			
		case Global.TEAM_ENEMY:
			if(true == ptcEnemySpDie.isPlaying)
				ptcEnemySpDie.Stop();
			ptcEnemySpDie.Play();
			break;
		}
	}

	/// <summary>
	/// 캐릭터 대사 출력
	/// </summary>
	public void PlayBattleVoice(int index)
	{
		// Negative indices and empty clip slots are skipped.
		if(index < 0 || null == arAcVoiceBattle[index])
			return;

		// Random.Range with integers excludes the upper bound and yields 0, 1 or 2. Returning on
		// anything above 0 lets a battle line play about one time in three.
		if( UnityEngine.Random.Range(0, 3) > 0 )
			return;
		
		for(int i = 0; i < arAsBattle.Length; i++)
		{
			if(false == arAsBattle[i].isPlaying)
			{
				arAsBattle[i].clip = arAcVoiceBattle[index];
				arAsBattle[i].Play();
				break;
			}
		}
	}
	
	/// <summary>
	/// 캐릭터 스킬 대사 출력
	/// </summary>
	public void PlaySkillVoice(int index)
	{
		if(index < 0 || null == arAcVoiceSkill[index])
			return;
		
		// Returning only on 2 lets a skill line play about two times in three.
		if( UnityEngine.Random.Range(0, 3) > 1 )
			return;
		
		// Skill lines share the arAsBattle sources with battle lines. When every source is
		// playing, the line is dropped.
		for(int i = 0; i < arAsBattle.Length; i++)
		{
			if(false == arAsBattle[i].isPlaying)
			{
				arAsBattle[i].clip = arAcVoiceSkill[index];
				arAsBattle[i].Play();
				break;
			}
		}
	}
	
	/// <summary>
	/// 2차원 거리 계산 함수
	/// </summary>
	public float CalcDistance(Vector3 v3pos1, Vector3 v3pos2)
	{
		// The vectors are copies because Vector3 is a struct. Zeroing z here makes the result the
		// XY-plane distance without touching the caller's values.
		v3pos1.z = 0;
		v3pos2.z = 0;

		return Vector3.Distance(v3pos1, v3pos2);
	}

	public static readonly Vector3 V3_BASE = new Vector3(-0.65f, 0.061f, 0f);
	
	public void SetBattleAbil(int icharindex)
	{
		// The character's ability type at Global.USE_ABIL_INDEX picks the manager. Its effect
		// index is then enabled there with true, and any other type is ignored.
		switch( DataMgr.Instance.charDataList[icharindex].arAbilType[Global.USE_ABIL_INDEX] )		// sync
		{
		case Global.IS_ABIL_GTIMEDELAY:
			Singleton<GTimeMgr>.Instance.AlterAvailAbil( DataMgr.Instance.charDataList[icharindex].arAbilEfcIndex[Global.USE_ABIL_INDEX], true );
			break;
		case Global.IS_ABIL_SRATEBONUS:
			Singleton<SRateMgr>.Instance.AlterAvailAbil( DataMgr.Instance.charDataList[icharindex].arAbilEfcIndex[Global.USE_ABIL_INDEX], true );
			break;
		}
	}
	
	/// <summary>
	/// 지정 아이템 새로고침
	/// </summary>
	public void UpdateDgCharItem(int index)
	{
		// Logic
		if(index < 0 || index >= arFriendlyChar.Length)
			return;

		// The refresh only happens in dungeon mode. It sends the character's battle HP and HP
		// fraction to dungeonMgr.
		if( bDungeon )
			dungeonMgr.UpdateDgChar(index, arFriendlyChar[index].GetCharHpBattle(), arFriendlyChar[index].GetCharHpFloat());
	}
	
	/// <summary>
	/// 지정한 아군의 피해를 기록해 랭킹을 매김. 그리고 랭킹을 보이지 않는 1위와 비교하여 percentage 설정 및 새로고침
	/// </summary>
	/// <param name="index">Index.</param>
	/// <param name="bideal">Bideal.</param>
	public void AddDeal(int index, BigInteger bideal)
	{
		// Each friendly's running damage total is kept in biFriendlyDealList, and
		// biFriendlyDealBest holds the highest one seen.
		biFriendlyDealList[index] += bideal;
		
		if(biFriendlyDealList[index] > biFriendlyDealBest)
		{
			biFriendlyDealBest = biFriendlyDealList[index];
			
			// A new best changes the denominator for every row, so all rows are refreshed. With
			// totals 100 and 50, adding 60 to the second makes the best 110, giving rows of
			// 100/110 ≈ 0.91 and 1.
			for(int i = 0; i < iFriendlyCurMax; i++)
			{
				if(biFriendlyDealList[i] == biFriendlyDealBest)
				{
					pvpMgr.UpdatePvpChar(i, biFriendlyDealList[i], 1f);
				}
				else
				{
					// Each other row shows its share of the best. The row equal to the best gets
					// exactly 1, and ties with the best also get 1.
					float percent = BigInteger.DivideToFloat(biFriendlyDealList[i], biFriendlyDealBest);

					pvpMgr.UpdatePvpChar(i, biFriendlyDealList[i], percent);
				}
			}
		}
		else
		{
			// When the best is unchanged, only the changed row needs a new ratio against it.
			float percent = BigInteger.DivideToFloat(biFriendlyDealList[index], biFriendlyDealBest);
			
			pvpMgr.UpdatePvpChar(index, biFriendlyDealList[index], percent);
		}
	}
	
	/// <summary>
	/// 전투 시작시 pvp에 힘바 세팅
	/// </summary>
	public void CalcPvpTeamHp()
	{
		// The totals stored here are the denominators UpdatePvpTeamHp divides by. This must run at
		// battle start before any update, and both bars start full at 1.
		biFriendlyTeamHpTotal = 0L;
		
		for(int i = 0; i < iFriendlyCurMax; i++)
			biFriendlyTeamHpTotal += arFriendlyChar[i].GetCharHpBattle();
		
		biFriendlyTeamHpCur = biFriendlyTeamHpTotal;
		
		pvpMgr.SetFriendlyHp(1.0f);
		
		biEnemyTeamHpTotal = 0L;
		
		for(int i = 0; i < iEnemyCurMax; i++)
			biEnemyTeamHpTotal += arEnemyChar[i].GetCharHpBattle();
		
		biEnemyTeamHpCur = biEnemyTeamHpTotal;
		
		pvpMgr.SetEnemyHp(1.0f);
	}
	
	/// <summary>
	/// 지정한 팀의 pvp 힘바 새로고침
	/// </summary>
	public void UpdatePvpTeamHp(int iteam)
	{
		switch (iteam) 
		{
		case Global.TEAM_FRIENDLY:
			// The current HP is re-summed from every character instead of adjusted by a delta. For
			// example, members at 300 and 200 out of a 1000 total give a bar of 0.5.
			biFriendlyTeamHpCur = 0L;
			
			for(int i = 0; i < iFriendlyCurMax; i++)
				biFriendlyTeamHpCur += arFriendlyChar[i].GetCharHpBattle();
			
			pvpMgr.SetFriendlyHp(BigInteger.DivideToFloat(biFriendlyTeamHpCur, biFriendlyTeamHpTotal));

			break;

		case Global.TEAM_ENEMY:
			biEnemyTeamHpCur = 0L;
			
			for(int i = 0; i < iEnemyCurMax; i++)
				biEnemyTeamHpCur += arEnemyChar[i].GetCharHpBattle();
			
			pvpMgr.SetEnemyHp(BigInteger.DivideToFloat(biEnemyTeamHpCur, biEnemyTeamHpTotal));

			break;
		}
	}
}
