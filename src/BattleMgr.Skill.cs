/*
 * Turns each skill activation into stat changes on characters or into a launch from a pool of
 * reusable effect objects. Every handler computes its values the same way, as base plus skill
 * level times increment, from one fixed row of DataMgr.Instance.skillDataList. Damage skills scale
 * the caster's attack with BigInteger.MultiplyFloat, take the first pool entry whose IsPlaying()
 * is false, preset any side effect on it and call PlaySkill. Support skills instead loop over the
 * arFriendlyChar/arEnemyChar arrays chosen by iteam (0 or 1) and call heal, buff or shield methods
 * directly. The bDungeon and bPvp flags decide whether dungeon character items or PvP team HP
 * displays are refreshed afterwards.
 */
using UnityEngine;
using ScottGarland;
using Facebook.Unity;

public partial class BattleMgr : MonoBehaviour
{
    #region 스킬 관련 처리
    // 불순한 의도
    public void UseSkillUncleanForce(int iteam, int iskilllevel)
    {
        // Every stat follows BaseValueF[k] + level × IncValueF[k] from the skill's data row. For
        // example, base 0.5, increment 0.1 and level 3 give 0.8. Index 0 is the heal value and
        // index 1 the attack bonus.
        float hp = DataMgr.Instance.skillDataList[36].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[36].IncValueF[0];
        float atk = DataMgr.Instance.skillDataList[36].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[36].IncValueF[1];
        float time = DataMgr.Instance.skillDataList[36].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[36].IncTime;

        // Asks for up to three low-HP team members. Entries below zero are skipped in the loops
        // below, so fewer than three characters may be affected.
        int[] aitargets = GetTeamsLowHp(iteam, 3);
        // Team 0 uses the friendly arrays and team 1 the enemy arrays. Any other value falls
        // through the switch and changes nothing.
        switch (iteam)
        {
            case 0:
                for (int i = 0; i < aitargets.Length; i++)
                {
                    if(aitargets[i]<0) continue;

                    // The last argument passed to SetHeal and IncAtk is the same number as the
                    // data row read above (36).
                    arFriendlyChar[aitargets[i]].SetHeal(hp, 36);
                    arFriendlyChar[aitargets[i]].IncAtk(atk, time, 36);
                }
                break;
            case 1:
                for (int i = 0; i < aitargets.Length; i++)
                {
                    if(aitargets[i]<0) continue;

                    arEnemyChar[aitargets[i]].SetHeal(hp, 36);
                    arEnemyChar[aitargets[i]].IncAtk(atk, time, 36);
                }
                break;
        }
    }
    // 생생한 바다
    public void UseSkillVitalSea(int iteam, int iskilllevel, Vector3 v3pos)
    {
        // Reads row 37: float index 0 is the total heal and index 1 the movement bonus. The
        // duration and the integer count also scale with level.
        float hp = DataMgr.Instance.skillDataList[37].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[37].IncValueF[0];
        float mov = DataMgr.Instance.skillDataList[37].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[37].IncValueF[1];
        float time = DataMgr.Instance.skillDataList[37].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[37].IncTime;
        int count = DataMgr.Instance.skillDataList[37].BaseValueI[0]+iskilllevel*DataMgr.Instance.skillDataList[37].IncValueI[0];
        // Splits the total heal evenly into count + 1 parts before it is passed to AutoIncHp. For
        // example, a total of 300 with count 2 gives 100.
        hp /= count + 1;

        // Starts the visual effect on the first idle pool entry and stops searching. If every
        // entry is playing, no effect is shown, but the stat changes below still apply.
        for (int i = 0; i < skillVitalSea.Length; i++)
        {
            if(!skillVitalSea[i].IsPlaying())
            {
                skillVitalSea[i].PlaySkill(iteam, -1, v3pos);
                break;
            }
        }

        switch (iteam)
        {
            case 0:
                for (int i = 0; i < iFriendlyCurMax; i++)
                {
                    // Stops at the array's end in case the current team size exceeds the allocated
                    // character slots.
                    if(i>=arFriendlyChar.Length) break;
                    // Only characters whose GameObject is active and who are not dead receive the
                    // buff and heal-over-time.
                    if (arFriendlyGo[i].activeSelf && !arFriendlyChar[i].IsDead())
                    {
                        arFriendlyChar[i].IncMov(mov, time, 37);
                        arFriendlyChar[i].AutoIncHp(hp, count, 37);

                        // Dungeon item refresh happens only on the friendly side, once per
                        // affected character.
                        if(bDungeon) UpdateDgCharItem(i);
                    }
                }
                // PvP team HP is refreshed once after the whole team has been processed, not per
                // character.
                if (bPvp) UpdatePvpTeamHp(0);
                break;
            case 1:
                for (int i = 0; i < iEnemyCurMax; i++)
                {
                    if(i>=arEnemyChar.Length) break;
                    if (arEnemyGo[i].activeSelf && !arEnemyChar[i].IsDead())
                    {
                        arEnemyChar[i].IncMov(mov, time, 37);
                        arEnemyChar[i].AutoIncHp(hp, count, 37);
                    }
                }
                if (bPvp) UpdatePvpTeamHp(1);
                break;
        }
    }
    // 반사 보호막
    public void UseSkillReflectBarrier(int iteam, int iskilllevel)
    {
        // Row 38 holds the shield amount at float index 0 and the cancel rate at index 1. Both
        // scale with level, as does the duration.
        float hp = DataMgr.Instance.skillDataList[38].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[38].IncValueF[0];
        float cancelrate = DataMgr.Instance.skillDataList[38].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[38].IncValueF[1];
        float time = DataMgr.Instance.skillDataList[38].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[38].IncTime;

        switch (iteam)
        {
            case 0:
                for (int i = 0; i < iFriendlyCurMax; i++)
                {
                    if(i>=arFriendlyChar.Length) break;
                    if (arFriendlyGo[i].activeSelf && !arFriendlyChar[i].IsDead())
                    {
                        // Applies the same shield to every active, living member of the caster's
                        // team.
                        arFriendlyChar[i].ShieldProtect(hp, time, cancelrate, 38);
                    }
                }
                break;
            case 1:
                for (int i = 0; i < iEnemyCurMax; i++)
                {
                    if(i>=arEnemyChar.Length) break;
                    if (arEnemyGo[i].activeSelf && !arEnemyChar[i].IsDead())
                    {
                        arEnemyChar[i].ShieldProtect(hp, time, cancelrate, 38);
                    }
                }
                break;
        }
    }
    // 천사 소환
    public void UseSkillCallAngel(int iteam, int iskilllevel, Vector3 v3pos)
    {
        // Row 39 gives the heal for living allies at index 0 and the HP used for the revive at
        // index 1. This skill reads no duration.
        float hp = DataMgr.Instance.skillDataList[39].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[39].IncValueF[0];
        float rehp = DataMgr.Instance.skillDataList[39].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[39].IncValueF[1];

        // The angel effect uses the first idle pool entry, and healing continues even if none is
        // free.
        for (int i = 0; i < skillCallAngel.Length; i++)
        {
            if (!skillCallAngel[i].IsPlaying())
            {
                skillCallAngel[i].PlaySkill(iteam, 0, v3pos);
                break;
            }
        }

        switch (iteam)
        {
            case 0:
                for (int i = 0; i < iFriendlyCurMax; i++)
                {
                    if(i>=arFriendlyChar.Length) break;
                    if (arFriendlyGo[i].activeSelf && !arFriendlyChar[i].IsDead())
                    {
                        arFriendlyChar[i].SetHeal(hp, 39);
                        if(bDungeon) UpdateDgCharItem(i);
                    }    
                }

                // Revives only the first index in the death list, so at most one character returns
                // per cast.
                if (iFriendlyDeath.Count > 0)
                {
                    int i = iFriendlyDeath[0];
                    // The revived character takes the cast position's x coordinate.
                    arFriendlyChar[i].SetRevive(rehp, v3pos.x, -1);
                    if(bDungeon) UpdateDgCharItem(i);
                }
                if (bPvp) UpdatePvpTeamHp(0);
                break;
            case 1:
                for (int i = 0; i < iEnemyCurMax; i++)
                {
                    if(i>=arEnemyChar.Length) break;
                    if (arEnemyGo[i].activeSelf && !arEnemyChar[i].IsDead())
                    {
                        arEnemyChar[i].SetHeal(hp, 39);
                    }
                }

                // Same single revive on the enemy side, without the dungeon refresh.
                if (iEnemyDeath.Count > 0)
                {
                    arEnemyChar[iEnemyDeath[0]].SetRevive(rehp, v3pos.x, -1);
                }
                if (bPvp) UpdatePvpTeamHp(1);
                break;
        }
    }
    // 기습 공격
    public void UseSkillSurpriseAttack(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
    {
        // Two coefficients give two attack values: atk1 is dealt by the hit itself and atk2 is
        // handed to the follow-up effect preset before launch.
        float dam1 = DataMgr.Instance.skillDataList[41].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[41].IncValueF[0];
        float dam2 = DataMgr.Instance.skillDataList[41].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[41].IncValueF[1];
        float time = DataMgr.Instance.skillDataList[41].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[41].IncTime;
        BigInteger atk1 = BigInteger.MultiplyFloat(biatk, dam1);
        BigInteger atk2 = BigInteger.MultiplyFloat(biatk, dam2);

        for (int i = 0; i < skillSurpriseAttack.Length; i++)
        {
            if (skillSurpriseAttack[i].IsPlaying() == false)
            {
                // The preset must come before PlaySkill so the launched entry carries the
                // secondary effect with its duration and atk2.
                skillSurpriseAttack[i].PresetSubEfc(ConstValue.EFFECT_PASSIVE, 100, time, atk2);
                // The target index is converted into a world position here. The index is also
                // passed on so the effect knows which character it aims at.
                skillSurpriseAttack[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk1, GetTargetPos(iteam, itarget), itarget);
                break;
            }
        }
    }
    // 검기
    public void UseSkillSwordWave(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos)
    {
        // Float index 0 is the damage coefficient and index 1 the buff rate that is preset onto
        // the wave.
        float dam = DataMgr.Instance.skillDataList[42].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[42].IncValueF[0];
        float rate = DataMgr.Instance.skillDataList[42].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[42].IncValueF[1];
        float time = DataMgr.Instance.skillDataList[42].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[42].IncTime;
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);

        for (int i = 0; i < skillSwordWave.Length; i++)
        {
            if (skillSwordWave[i].IsPlaying() == false)
            {
                // Presets a buff with chance 100, the level-scaled duration and the rate before
                // the wave is launched.
                skillSwordWave[i].PresetBuff(ConstValue.EFFECT_PASSIVE, 100, time, rate);
                skillSwordWave[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, v3pos);
                break;
            }
        }
    }
    // 심판의 검
    public void UseSkillDivineJudge(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos)
    {
        // Row 43 supplies the damage coefficient and the duration of the preset sub effect.
        float dam = DataMgr.Instance.skillDataList[43].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[43].IncValueF[0];
        float time = DataMgr.Instance.skillDataList[43].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[43].IncTime;
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);

        // Picks four targets around v3pos for the sword strikes.
        int[] aitargets = GetTargets(iteam, v3pos, 4);
        Vector3[] av3targets = new Vector3[4];
        // Fills exactly four positions, so this relies on GetTargets returning at least four
        // entries. Indices and positions stay paired by array index when passed to PlaySkill.
        for (int i = 0; i < av3targets.Length; i++)
        {
            av3targets[i]= GetTargetPos(iteam, aitargets[i]);
        }

        for (int i = 0; i < skillDivineJudge.Length; i++)
        {
            if (skillDivineJudge[i].IsPlaying() == false)
            {
                skillDivineJudge[i].PresetSubEfc(ConstValue.EFFECT_PASSIVE, 100, time);
                skillDivineJudge[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, v3pos, av3targets, aitargets);
                break;
            }
        }
    }
    // 수비 방벽
    public void UseSkillGuardBarrier(int iteam, int ifrom, int iskilllevel)
    {
        // This skill reads only a duration from row 44. The shield call below passes -1f as its
        // amount.
        float time = DataMgr.Instance.skillDataList[44].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[44].IncTime;

        int[] aitargets = GetTeamsLowHp(iteam, 3);
        // Makes sure the caster is among the shielded characters. If ifrom appears before the last
        // slot, the loop stops and the array is kept. Otherwise the last slot is overwritten with
        // ifrom. For example, [2,5,1] with ifrom 4 becomes [2,5,4], while with ifrom 5 it stays
        // [2,5,1].
        for (int i = 0; i < aitargets.Length; i++)
        {
            if (i >= aitargets.Length - 1)
            {
                aitargets[i] = ifrom;
            }
            else
            {
                if (aitargets[i] == ifrom) break;
            }
        }
        
        switch (iteam)
        {
            case 0:
                for (int i = 0; i < aitargets.Length; i++)
                {
                    if(aitargets[i]<0) continue;
                    // Negative slots are skipped, but the caster is always placed in the last slot
                    // when it was not already found earlier.
                    arFriendlyChar[aitargets[i]].ShieldProtect(-1f, time, 0, 44);
                }
                break;
            case 1:
                for (int i = 0; i < aitargets.Length; i++)
                {
                    if(aitargets[i]<0) continue;
                    arEnemyChar[aitargets[i]].ShieldProtect(-1f, time, 0, 44);
                }
                break;
        }
    }
    // 화염 폭팔
    public void UseSkillFlameExplosion(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos, int itarget)
    {
        // As with the surprise attack, atk1 is the direct explosion damage and atk2 goes to the
        // follow-up effect.
        float dam1 = DataMgr.Instance.skillDataList[45].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[45].IncValueF[0];
        float dam2 = DataMgr.Instance.skillDataList[45].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[45].IncValueF[1];
        float time = DataMgr.Instance.skillDataList[45].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[45].IncTime;
        BigInteger atk1 = BigInteger.MultiplyFloat(biatk, dam1);
        BigInteger atk2 = BigInteger.MultiplyFloat(biatk, dam2);

        for (int i = 0; i < skillFlameExplos.Length; i++)
        {
            if (skillFlameExplos[i].IsPlaying() == false)
            {
                skillFlameExplos[i].PresetSubEfc(ConstValue.EFFECT_PASSIVE, 100, time, atk2);
                // Passes both the cast position and the target's position, so the effect can
                // travel from one to the other.
                skillFlameExplos[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk1, v3pos, GetTargetPos(iteam, itarget), 0);
                break;
            }
        }
    }
    // 바운드 샷 (이동속도증가)
    public void UseSkillBoundShot(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos, int itarget)
    {
        // Float index 1 is the rate of the buff carried by the shot.
        float dam = DataMgr.Instance.skillDataList[46].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[46].IncValueF[0];
        float rate = DataMgr.Instance.skillDataList[46].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[46].IncValueF[1];
        float time = DataMgr.Instance.skillDataList[46].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[46].IncTime;
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);

        for (int i = 0; i < skillBoundShot.Length; i++)
        {
            if (skillBoundShot[i].IsPlaying() == false)
            {
                skillBoundShot[i].PresetBuff(ConstValue.EFFECT_PASSIVE, 100, time, rate);
                // Target index and position are both supplied, followed by a trailing 0.
                skillBoundShot[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, v3pos, GetTargetPos(iteam, itarget), itarget, 0);
                break;
            }
        }
    }
    // 빙결 발사
    public void UseSkillFreezShot(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
    {
        float dam = DataMgr.Instance.skillDataList[47].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[47].IncValueF[0];
        float rate = DataMgr.Instance.skillDataList[47].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[47].IncValueF[1];
        float time = DataMgr.Instance.skillDataList[47].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[47].IncTime;
        // The integer row gives the chance used for both preset buffs; the float row gives the
        // damage and rate.
        int per = DataMgr.Instance.skillDataList[47].BaseValueI[0]+iskilllevel*DataMgr.Instance.skillDataList[47].IncValueI[0];
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);

        for (int i = 0; i < skillFreezShot.Length; i++)
        {
            if (skillFreezShot[i].IsPlaying() == false)
            {
                // Two buffs are preset on the same entry, one with ConstValue.EFFECT_PASSIVE and
                // one with type 2. Both share the same chance, duration and rate.
                skillFreezShot[i].PresetBuff(ConstValue.EFFECT_PASSIVE, per, time, rate);
                skillFreezShot[i].PresetBuff(2, per, time, rate);
                skillFreezShot[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, GetTargetPos(iteam, itarget));
                break;
            }
        }
    }
    // 포톤발사 (치명타피해적용)
    public void UseSkillPhotonShot(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos, int itarget)
    {
        // Row 48 has no duration. dam2 produces the extra damage preset through PresetSubDam.
        float dam1 = DataMgr.Instance.skillDataList[48].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[48].IncValueF[0];
        float dam2 = DataMgr.Instance.skillDataList[48].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[48].IncValueF[1];
        BigInteger atk1 = BigInteger.MultiplyFloat(biatk, dam1);
        BigInteger atk2 = BigInteger.MultiplyFloat(biatk, dam2);

        for (int i = 0; i < skillPhotonShot.Length; i++)
        {
            if (skillPhotonShot[i].IsPlaying() == false)
            {
                // Presets the secondary damage with the caster's crit power, atk2, 0 and 0.5f
                // before launching.
                skillPhotonShot[i].PresetSubDam(fcrtpow, atk2, 0, 0.5f);
                skillPhotonShot[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk1, v3pos, GetTargetPos(iteam, itarget), 0);
                break;
            }
        }
    }
    // 관통 광선
    public void UseSkillPenetBeam(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos)
    {
        // Only one coefficient is read. The sub effect below uses a fixed 30-second duration
        // rather than a table value.
        float dam = DataMgr.Instance.skillDataList[49].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[49].IncValueF[0];
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);

        for (int i = 0; i < skillPenetBeam.Length; i++)
        {
            if (skillPenetBeam[i].IsPlaying() == false)
            {
                // The BigInteger argument is 1 for team 0 and -1 for any other team, so its sign
                // depends on the caster's side.
                skillPenetBeam[i].PresetSubEfc(ConstValue.EFFECT_PASSIVE, 100, 30f, (iteam == 0)? (BigInteger)1 : (BigInteger)(-1));
                skillPenetBeam[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, v3pos);
                break;
            }
        }
    }
    // 창의 응징
    public void UseSkillSpearRetribute(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos)
    {
        float dam = DataMgr.Instance.skillDataList[50].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[50].IncValueF[0];
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);

        for (int i = 0; i < skillSpearRetribute.Length; i++)
        {
            if (skillSpearRetribute[i].IsPlaying() == false)
            {
                // The nearest target is looked up only after an idle pool entry is found, so no
                // lookup happens when the pool is exhausted.
                int itarget = GetTarget(iteam, v3pos);
                skillSpearRetribute[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, GetTargetPos(iteam, itarget), itarget);
                break;
            }
        }
    }
    // 전격 폭풍
    public void UseSkillElecStorm(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos)
    {
        // Damage, buff rate and duration all come from row 51.
        float dam = DataMgr.Instance.skillDataList[51].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[51].IncValueF[0];
        float rate = DataMgr.Instance.skillDataList[51].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[51].IncValueF[1];
        float time = DataMgr.Instance.skillDataList[51].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[51].IncTime;
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);

        for (int i = 0; i < skillElecStorm.Length; i++)
        {
            if (skillElecStorm[i].IsPlaying() == false)
            {
                skillElecStorm[i].PresetBuff(ConstValue.EFFECT_PASSIVE, 100, time, rate);
                skillElecStorm[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, v3pos);
                break;
            }
        }
    }
    // 죽음 선언
    public void UseSkillDeclareDeath(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos, int itarget)
    {
        float dam = DataMgr.Instance.skillDataList[52].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[52].IncValueF[0];
        float time = DataMgr.Instance.skillDataList[52].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[52].IncTime;
        // The integer value is the chance given to the sub effect preset below.
        int per = DataMgr.Instance.skillDataList[52].BaseValueI[0]+iskilllevel*DataMgr.Instance.skillDataList[52].IncValueI[0];

        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);
        for (int i = 0; i < skillDeclareDeath.Length; i++)
        {
            if (skillDeclareDeath[i].IsPlaying() == false)
            {
                skillDeclareDeath[i].PresetSubEfc(ConstValue.EFFECT_PASSIVE, per, time);
                skillDeclareDeath[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, v3pos, GetTargetPos(iteam, itarget), 0);
                break;
            }
        }
    }
    // 용암 분출
    public void UseSkillLavaErupt(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos)
    {
        // Only the damage coefficient is read from row 53.
        float dam = DataMgr.Instance.skillDataList[53].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[53].IncValueF[0];
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);
        
        // Picks five targets within the attack range that DataMgr computes for argument 5.
        int[] aitargets = GetTargets(iteam, v3pos, 5, DataMgr.Instance.CalcAtkRange(5));
        // Exactly five positions are built from the first five returned indices, paired by array
        // index with aitargets.
        Vector3[] av3targets = new Vector3[5];
        for (int i = 0; i < av3targets.Length; i++)
        {
            av3targets[i]= GetTargetPos(iteam, aitargets[i]);
        }

        for (int i = 0; i < skillLavaErupt.Length; i++)
        {
            if (skillLavaErupt[i].IsPlaying() == false)
            {
                skillLavaErupt[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, av3targets, aitargets);
                break;
            }
        }
    }
    // 던지기
    public void UseSkillThrowing(int iteam, int iskilllevel, Vector3 v3pos)
    {
        // No data row is read and no damage is computed. The effect is simply launched at v3pos
        // with a second argument of 0.
        for (int i = 0; i < skillThrowing.Length; i++)
        {
            if(skillThrowing[i].IsPlaying() == false)
            {
                skillThrowing[i].PlaySkill(iteam, 0, v3pos);
                break;
            }
        }
    }
    // 베기
    public void UseSkillCutting(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos)
    {
        // Row 55 supplies damage, buff rate and buff duration.
        float dam = DataMgr.Instance.skillDataList[55].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[55].IncValueF[0];
        float rate = DataMgr.Instance.skillDataList[55].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[55].IncValueF[1];
        float time = DataMgr.Instance.skillDataList[55].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[55].IncTime;
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);

        for (int i = 0; i < skillCutting.Length; i++)
        {
            if (skillCutting[i].IsPlaying() == false)
            {
                skillCutting[i].PresetBuff(ConstValue.EFFECT_PASSIVE, 100, time, rate);
                skillCutting[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, v3pos);
                break;
            }
        }
    }
    // 소음
    public void UseSkillNoise(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos)
    {
        // The sub effect gets chance 100 and the level-scaled duration.
        float dam = DataMgr.Instance.skillDataList[56].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[56].IncValueF[0];
        float time = DataMgr.Instance.skillDataList[56].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[56].IncTime;
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);

        for (int i = 0; i < skillNoise.Length; i++)
        {
            if (skillNoise[i].IsPlaying() == false)
            {
                skillNoise[i].PresetSubEfc(ConstValue.EFFECT_PASSIVE, 100, time);
                skillNoise[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, v3pos);
                break;
            }
        }
    }
    // 연속 사격
    public void UseSkillContFiring(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos, int itarget)
    {
        // count is the number of shots from the integer row, and every shot uses the same atk.
        float dam = DataMgr.Instance.skillDataList[63].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[63].IncValueF[0];
        int count = DataMgr.Instance.skillDataList[63].BaseValueI[0]+iskilllevel*DataMgr.Instance.skillDataList[63].IncValueI[0];
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);
        // Decremented first so count works as the delay multiplier of the next shot to launch.
        count--;

        for (int i = 0; i < skillContFiring.Length; i++)
        {
            if (skillContFiring[i].IsPlaying() == false)
            {
                // Each idle pool entry fires one shot delayed by count × 0.15 s. With 3 shots,
                // delays run 0.3, 0.15 and 0, so the earliest-launched entry fires last. Busy
                // entries are skipped without using up a shot.
                skillContFiring[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, v3pos, GetTargetPos(iteam, itarget), itarget, count * 0.15f);
                count--;
                // Stops once all shots are assigned. If the pool runs out first, fewer shots fire.
                if(count<0) break;
            }
        }
    }
    // 차지 레이져
    public void UseSkillChargeLaser(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
    {
        // Damage scales with level. The laser is aimed at the target's position and also receives
        // its index.
        float dam = DataMgr.Instance.skillDataList[64].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[64].IncValueF[0];
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);

        for (int i = 0; i < skillChargeLaser.Length; i++)
        {
            if (skillChargeLaser[i].IsPlaying() == false)
            {
                skillChargeLaser[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, GetTargetPos(iteam, itarget), itarget);
                break;
            }
        }
    }
    // 휘두르기
    public void UseSkillWield(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
    {
        // Row 65 provides only the damage coefficient for this single-target swing.
        float dam = DataMgr.Instance.skillDataList[65].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[65].IncValueF[0];
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);

        for (int i = 0; i < skillWield.Length; i++)
        {
            if (skillWield[i].IsPlaying() == false)
            {
                skillWield[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, GetTargetPos(iteam, itarget));
                break;
            }
        }
    }
    // 찌르기
    public void UseSkillDeepPoke(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
    {
        // As with the other two-hit skills, atk2 and the duration belong to the preset follow-up
        // effect.
        float dam1 = DataMgr.Instance.skillDataList[66].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[66].IncValueF[0];
        float dam2 = DataMgr.Instance.skillDataList[66].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[66].IncValueF[1];
        float time = DataMgr.Instance.skillDataList[66].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[66].IncTime;
        BigInteger atk1 = BigInteger.MultiplyFloat(biatk, dam1);
        BigInteger atk2 = BigInteger.MultiplyFloat(biatk, dam2);

        for (int i = 0; i < skillDeepPoke.Length; i++)
        {
            if (skillDeepPoke[i].IsPlaying() == false)
            {
                skillDeepPoke[i].PresetSubEfc(ConstValue.EFFECT_PASSIVE, 100, time, atk2);
                skillDeepPoke[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk1, GetTargetPos(iteam, itarget), itarget);
                break;
            }
        }
    }
    // 지속 회복
    public void UseSkillSustainRecovery(int iteam, int iskilllevel)
    {
        float hp = DataMgr.Instance.skillDataList[67].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[67].IncValueF[0];
        int count = DataMgr.Instance.skillDataList[67].BaseValueI[0]+iskilllevel*DataMgr.Instance.skillDataList[67].IncValueI[0];
        // Same even split as the sea skill: the total heal is divided by count + 1.
        hp /= count + 1;

        // Only the single lowest-HP member is healed. The returned index is used directly, without
        // the negative check the multi-target skills apply.
        int itarget = GetTeamLowHp(iteam);
        switch (iteam)
        {
            case 0:
                arFriendlyChar[itarget].AutoIncHp(hp, count, 67);
                if(bDungeon) UpdateDgCharItem(itarget);
                break;
            case 1:
                arEnemyChar[itarget].AutoIncHp(hp, count, 67);
                break;
        }
    }
    // 지속 회복 강화
    public void UseSkillSustainRecoveryUp(int iteam, int iskilllevel)
    {
        float hp = DataMgr.Instance.skillDataList[68].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[68].IncValueF[0];
        int count = DataMgr.Instance.skillDataList[68].BaseValueI[0]+iskilllevel*DataMgr.Instance.skillDataList[68].IncValueI[0];
        hp /= count + 1;

        // Up to three low-HP members each receive the full per-tick heal and count. Negative slots
        // are skipped.
        int[] aitargets = GetTeamsLowHp(iteam, 3);
        switch (iteam)
        {
            case 0:
                for (int i = 0; i < aitargets.Length; i++)
                {
                    if(aitargets[i]<0) continue;
                    arFriendlyChar[aitargets[i]].AutoIncHp(hp, count, 68);

                    if(bDungeon) UpdateDgCharItem(aitargets[i]);
                }
                break;
            case 1:
                for (int i = 0; i < aitargets.Length; i++)
                {
                    if(aitargets[i]<0) continue;
                    arEnemyChar[aitargets[i]].AutoIncHp(hp, count, 68);
                }
                break;
        }
    }
    // 전력 질주
    public void UseSkillDashMow(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
    {
        // This skill uses no effect pool: damage is applied immediately through SetTargetDamage.
        float taddam = DataMgr.Instance.skillDataList[69].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[69].IncValueF[0];
        BigInteger tatk = BigInteger.MultiplyFloat(biatk, taddam);

        // Rolls the crit using the caster's crit rate.
        bool bcrt = Singleton<CRateMgr>.Instance.IsWithinBound(icrtrate);
        // Checks whether the target's type relation to the caster's type grants the BTL_SynAtk
        // multiplier.
        bool bsyn = GetTargetSynastry(iteam, itarget, ictype);

        // Damage is tatk × (BTL_SynAtk if synastry) × (fcrtpow if crit). For example, tatk 1000,
        // BTL_SynAtk 1.5 and fcrtpow 2 give 3000 with both, 1500 with synastry only, 2000 with
        // crit only, and 1000 with neither.
        SetTargetDamage(iteam, ifrom, ictype, bcrt, fdefign, bsyn?(bcrt?BigInteger.MultiplyFloat(tatk, DataMgr.constData.BTL_SynAtk*fcrtpow):BigInteger.MultiplyFloat(tatk, DataMgr.constData.BTL_SynAtk))
            :(bcrt?BigInteger.MultiplyFloat(tatk, fcrtpow):tatk), itarget);
    }
    // 죽음 움켜쥐기
    public void UseSkillDeathGrip(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel)
    {
        // Row 77 gives damage, buff rate and duration for the grip.
        float dam = DataMgr.Instance.skillDataList[77].BaseValueF[0]+iskilllevel*DataMgr.Instance.skillDataList[77].IncValueF[0];
        float rate = DataMgr.Instance.skillDataList[77].BaseValueF[1]+iskilllevel*DataMgr.Instance.skillDataList[77].IncValueF[1];
        float time = DataMgr.Instance.skillDataList[77].BaseTime+iskilllevel*DataMgr.Instance.skillDataList[77].IncTime;
        BigInteger atk = BigInteger.MultiplyFloat(biatk, dam);

        for (int i = 0; i < skillDeathGrip.Length; i++)
        {
            if (skillDeathGrip[i].IsPlaying() == false)
            {
                skillDeathGrip[i].PresetBuff(ConstValue.EFFECT_PASSIVE, 100, time, rate);
                // Ignores any passed target and aims at the opposing side's lowest-HP character as
                // returned by GetEnemyLowHp.
                skillDeathGrip[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, atk, GetTargetPos(iteam, GetEnemyLowHp(iteam)));
                break;
            }
        }
    }
    #endregion //스킬 관련 처리
}
