/*
 * Builds both battle lines before a fight and can print their state for debugging. SetBattle
 * (stage) and SetBattleDg (dungeon) are coroutines that share the bSetData flag as a lock. Each
 * one resets the shared counters, ID maps and spawn buckets, fills every friendly and enemy slot
 * from character or enemy data, and keeps one fixed slot per side as a spawn point before handing
 * off to StartBattle. They move between a worker thread and the Unity main thread with the Ninja
 * jump instructions, and yield frames as they go through the slots. StopSetBattle cancels a build
 * in progress, and PrintBattleInfo toggles a text dump of the counters and slots.
 */
using UnityEngine;
using ScottGarland;
using CielaSpike;
using System.Collections;
using System.Collections.Generic;
using SelroLin;

public partial class BattleMgr : MonoBehaviour {
	/// <summary>
	/// Works as a toggle: if lblLog already holds text, the call only clears it. Otherwise it lists
	/// slots 0 to iFriendlyCurMax-1 and 0 to iEnemyCurMax-1, since those counters count configured
	/// fighters, and then each side's spawn slot on its own.
	/// </summary>
	public void PrintBattleInfo() {
		if(lblLog.text.Length > 0) {
			lblLog.text = string.Empty;
			return;
		}
		lblLogSub.text  = string.Empty;
		lblLog.text     = "FRIENDLY-spawn: " + iFriendlySpawn + "/cur: " + iFriendlyCnt + "/max: " + iFriendlyCurMax + "/dead: " + iFriendlyDeath.Count;
		lblLog.text    += "\nENEMY-spawn: "   + iEnemySpawn + "/cur: " + iEnemyCnt + "/max: " + iEnemyCurMax + "/dead: " + iEnemyDeath.Count;

		for(int i = 0; i < iFriendlyCurMax; ++i) {
			lblLog.text += "\nFriendly[" + i + "]: " + arFriendlyGo[i].activeSelf +
			               "/dead: " + arFriendlyChar[i].IsDead() + "/state: " + arFriendlyChar[i].GetState() +
			               "/pos: "   + arFriendlyChar[i].GetPosition() + " # " + arFriendlyChar[i].GetPassiveSkill() +
			               "/" + arFriendlyChar[i].GetActiveSkill();
		}
		lblLog.text += "\n----------";
		// Slot 8 is the friendly spawn point, the same fixed index both build coroutines set up as
		// the spawner; the enemy side uses I_SpawnEnemy instead.
		lblLog.text += "\nFriendly[Spawn]: " + arFriendlyGo[8].activeSelf +
				       "/dead: " + arFriendlyChar[8].IsDead() + "/state: " + arFriendlyChar[8].GetState() +
				       "/pos: "   + arFriendlyChar[8].GetPosition() + " # " + arFriendlyChar[8].GetPassiveSkill() +
				       "/" + arFriendlyChar[8].GetActiveSkill();
		lblLog.text += "\n==========";

		for(int i = 0; i < iEnemyCurMax; ++i) {
			lblLog.text += "\nEnemy[" + i + "]: " + arEnemyGo[i].activeSelf +
			               "/dead: " + arEnemyChar[i].IsDead() + "/state: " + arEnemyChar[i].GetState() +
			               "/pos: "   + arEnemyChar[i].GetPosition() + " # " + arEnemyChar[i].GetPassiveSkill() +
			               "/" + arEnemyChar[i].GetActiveSkill();
		}
		lblLog.text += "\n----------";
		lblLog.text += "\nEnemy[Spawn]: " + arEnemyGo[I_SpawnEnemy].activeSelf +
				       "/dead: " + arEnemyChar[I_SpawnEnemy].IsDead() + "/state: " + arEnemyChar[I_SpawnEnemy].GetState() +
				       "/pos: "   + arEnemyChar[I_SpawnEnemy].GetPosition() + " # " + arEnemyChar[I_SpawnEnemy].GetPassiveSkill() +
				       "/" + arEnemyChar[I_SpawnEnemy].GetActiveSkill();
	}

	/// <summary>
	/// Cancels only while a build is running. StopAllCoroutines halts every coroutine on this
	/// MonoBehaviour, not just the build, and clearing bSetData lets the next SetBattle or
	/// SetBattleDg call proceed instead of exiting at once.
	/// </summary>
	public void StopSetBattle() {
		if(!bSetData) { return; }
		StopAllCoroutines();
		bSetData = false;
	}

	// set battle information
	public IEnumerator SetBattle(List<sEnemyData> sEnemyList, sEnemyData spawnFriendly, sEnemyData spawnEnemy,
	                             bool bresetstate=false) {
		// bSetData acts as a re-entry lock: a call made while another build is running ends
		// immediately without touching any state. The flag is cleared only at the end of a build
		// or by StopSetBattle.
		if(bSetData) { yield break; }
		bSetData = true;

		v3MidPos = Vector3.zero;
		int icntyield = 0;
		
		// initialize
		yield return Ninja.JumpToUnity;
		// Thread Ninja's JumpToUnity moves the rest onto the Unity main thread, where Unity
		// objects such as the camera can be used; this loop then waits one frame at a time until
		// bInit is set.
		while(!bInit) { yield return null; }

		camController.ResetPosition(V3_BASE);

		fForceImprFriendly = 0f;
		fForceImprEnemy = 0f;
		
		bDungeon = false;
		bPvp = false;

		// Gold values are appended per enemy below, so the list has to start empty or the previous
		// battle's rewards would remain in it.
		biGoldList.Clear();
		
		iFriendlyCnt     = 0;
		iFriendlyCurMax  = 0;
		iFriendlySpawn   = 0;

		iEnemyCnt      = 0;
	    iEnemyCurMax   = 0;
		iEnemySpawn    = 0;

		charIDIndexDic.Clear();
		charIndexIDDic.Clear();
		// JumpBack returns to the background thread for the plain list clearing, and the next
		// JumpToUnity comes back before any Unity object is touched again.
		yield return Ninja.JumpBack;
		
		for(var i  = 0; i < arIFriendlySpawnList.Length; ++i) {
			arIFriendlySpawnList[i].Clear();
		}
		for(var i = 0; i < arIEnemySpawnList.Length; ++i) {
			arIEnemySpawnList[i].Clear();
		}

		yield return Ninja.JumpToUnity;
		Singleton<SRateMgr>.Instance.ResetAvailAbil();


		// set friendly data
		for(var i = 0; i < arFriendlyChar.Length; ++i) {
			// Deal totals are zeroed only for slots that have an entry, which covers
			// biFriendlyDealList being shorter than arFriendlyChar.
			if(i < biFriendlyDealList.Length) {
				biFriendlyDealList[i] = (BigInteger)0L;
			}

			arFriendlyGoHpBar[i].SetActive(false);

			// Slot 8 is always the friendly spawn point, whatever the roster holds. It adds one to
			// iFriendlyCnt but not to iFriendlyCurMax, gets the spawn animation, and has no
			// character, skill or kano skill (-1). Going by the argument order of the fighter call
			// below, its stats are BType -1, attack and defence 0, spawnFriendly's HP, attack time
			// 9999999, zero range and move speed, and attack count 1.
			if(i == 8) {// spawnfriendly
				++iFriendlyCnt;

				arFriendlyGo[i].SetActive(true);
				arFriendlyChar[i].SetLocalScale(0);
				
				arFriendlyChar[i].SetLocalPosition(new Vector3(FPOS_LEFT_X, FPOS_SPAWN_Y, FPOS_SPAWN_Y));
				arFriendlyChar[i].SetCharacter(DataMgr.Instance.GetSkDataSpawnAnim(), DataMgr.Instance.GetControllerSpawnFriendly(), null);
				arFriendlyChar[i].SetCharPath("spawn");
				
				arFriendlyChar[i].SetDungeon(false);
				arFriendlyChar[i].SetPvp(false);
				arFriendlyChar[i].SetFrontRight(true);
				arFriendlyChar[i].SetCharIndex(-1);
				arFriendlyChar[i].SetCType(-1);
				
				arFriendlyChar[i].SetSkill(-1, 0, 0f, -1, 0, 0f);
				arFriendlyChar[i].SetKanoSkill(0, -1, -1, -1f);
				
				arFriendlyChar[i].SetCharInfo(-1, (BigInteger)0, (BigInteger)0, spawnFriendly.CurHp, 0, 0f, 0, 0f,
				                              9999999f, 0f, 0f, 1);

				// This frame, plus the one at the end of the loop, makes the spawn slot take two
				// frames.
				yield return null;
			} else {
				// Slot 8 never reaches this branch, so a roster entry at position 8 is never read;
				// slots past the end of the roster are just hidden.
				if(i < DataMgr.Instance.iCharBattleList.Count) {
					var ichar    = DataMgr.Instance.iCharBattleList[i];
					var wtype    = DataMgr.Instance.charDataList[ichar].WType;

					var ypos     = Random.Range(FPOS_YMin, FPOS_YMax);
					var v3pos    = new Vector3(FPOS_LEFT_X, ypos, ypos);
					
					// Spawn buckets: index 1 collects MONK and SWORD users, and index 0 collects
					// every other weapon type, including unknown values. The slot is added here,
					// before the cap check below.
					switch(wtype) {
						// melee
						case (int)EWeaponType.MONK:
						case (int)EWeaponType.SWORD:
							arIFriendlySpawnList[1].Add(i);
							break;
							
						// long
						case (int)EWeaponType.ARC:
						case (int)EWeaponType.STAFF:
						default:
							arIFriendlySpawnList[0].Add(i);
							break;
					}

				
					// Length - 1 keeps one slot out of the count for the spawn point. For example,
					// with 9 slots at most 8 fighters are configured. A later fighter goes through
					// continue, which also skips that slot's frame yield.
					if(iFriendlyCurMax < arFriendlyChar.Length - 1) {
						++iFriendlyCurMax;

						// The object is switched on only while it is being configured and switched
						// off again once its stats are set, so every fighter leaves this method
						// inactive.
						arFriendlyGo[i].SetActive(true);
						arFriendlyChar[i].SetLocalScale(0);
						
						
						arFriendlyChar[i].SetLocalPosition(v3pos);
						
						var path = DataMgr.Instance.charDataList[ichar].Path;

						// The slot's voice clips are chosen once per build, after the character's
						// voice assets are preloaded.
						DataMgr.Instance.PreloadAssetVoice(path);
						arAcVoiceBattle[i] = DataMgr.Instance.GetRandVoiceBattle(path);
						arAcVoiceSkill[i]  = DataMgr.Instance.GetVoiceSkill(path);
						
						var skd    = DataMgr.Instance.GetSkDataCharAnim(path);
						var ctr    = DataMgr.Instance.GetControllerCharAnim(path);
						var atksnd = DataMgr.Instance.GetAtkSoundCharAnim(path);
						arFriendlyChar[i].SetCharacter(skd, ctr, atksnd);
						arFriendlyChar[i].SetCharPath(path);
						
						arFriendlyChar[i].SetDungeon(false);
						arFriendlyChar[i].SetPvp(false);

						arFriendlyChar[i].SetFrontRight(true);
						
						// Among friendlies, only ARC users get a true move-axis flag.
						arFriendlyChar[i].SetMoveAxis(DataMgr.Instance.charDataList[ichar].WType == (int)EWeaponType.ARC);
						
						arFriendlyChar[i].SetCharIndex(ichar);
						// On a repeated character ID, the ID-to-slot map keeps the first slot,
						// while the slot-to-ID map still gets one entry per slot.
						if(!charIDIndexDic.ContainsKey(DataMgr.Instance.charDataList[ichar].ID)) {
							charIDIndexDic.Add(DataMgr.Instance.charDataList[ichar].ID, i);
						}
						if(!charIndexIDDic.ContainsKey(i)) {
							charIndexIDDic.Add(i, DataMgr.Instance.charDataList[ichar].ID);
						}
						
						arFriendlyChar[i].SetCType(DataMgr.Instance.charDataList[ichar].CType);
						
						var ipasvlevel = DataMgr.Instance.charDataList[ichar].PasvLevel;
						var iactvlevel = DataMgr.Instance.charDataList[ichar].ActvLevel;
						var ipasv      = DataMgr.Instance.charDataList[ichar].PassiveSkill;
						var iactv      = DataMgr.Instance.charDataList[ichar].ActiveSkill;
						// Reuse times are read from skillDataList only for a skill index of 0 or
						// more; -1 means no skill and gives a reuse time of 0.
						arFriendlyChar[i].SetSkill(ipasv, ipasvlevel, (ipasv >= 0) ? DataMgr.Instance.skillDataList[ipasv].ReuseTime : 0f,
						                           iactv, iactvlevel, (iactv >= 0) ? DataMgr.Instance.skillDataList[iactv].ReuseTime : 0f);

						var ikano     = DataMgr.Instance.charDataList[ichar].KanoSkill;
						// Without a kano skill (index -1), the type passed is -1 and the reuse
						// time is 0.
						arFriendlyChar[i].SetKanoSkill((ikano >= 0) ? DataMgr.Instance.skillDataList[ikano].Type : -1, ikano, 0, 
						                               (ikano >= 0) ? DataMgr.Instance.skillDataList[ikano].ReuseTime : 0f);
						
						arFriendlyChar[i].SetCharInfo(DataMgr.Instance.charDataList[ichar].BType, DataMgr.Instance.charDataList[ichar].CurAtk,    DataMgr.Instance.charDataList[ichar].CurDef,
						              DataMgr.Instance.charDataList[ichar].CurHp,  DataMgr.Instance.charDataList[ichar].CrtRate,    DataMgr.Instance.charDataList[ichar].CrtPow,
						              DataMgr.Instance.charDataList[ichar].AvoidRate, DataMgr.Instance.charDataList[ichar].DamDec, DataMgr.Instance.charDataList[ichar].AtkTime, DataMgr.Instance.charDataList[ichar].AtkRange, 
						              DataMgr.Instance.charDataList[ichar].MoveSpd, DataMgr.Instance.charDataList[ichar].AtkCnt);
						
						// sum battle ability
						fForceImprFriendly += arFriendlyChar[i].GetForceImprRate();
						
						arFriendlyGo[i].SetActive(false);
						
						SetBattleAbil(ichar);
					} else {
						continue;
					}
				} else {
					arFriendlyGo[i].SetActive(false);
				}
			}

			// With a threshold of 1 the counter resets on every pass, so the loop yields one frame
			// for each slot that reaches this point, which spreads the setup over several frames.
			++icntyield;
			if(icntyield >= 1) { icntyield = 0; yield return null; }
		}
		
		// set enemy data
		for(var i = 0; i < arEnemyChar.Length; ++i) {
			arEnemyGoHpBar[i].SetActive(false);

			// The enemy spawn slot mirrors the friendly one at index I_SpawnEnemy: it sits on the
			// right side, with the enemy spawn controller and spawnEnemy's HP, and the roster
			// entry at that index is never read.
			if(i == I_SpawnEnemy) {// spawnenemy
				++iEnemyCnt;

				
				arEnemyGo[i].SetActive(true);
				arEnemyChar[i].SetLocalScale(0);						// stage(enemy) always size fixed
				
				arEnemyChar[i].SetLocalPosition(new Vector3(FPOS_RIGHT_X, FPOS_SPAWN_Y, FPOS_SPAWN_Y));
				arEnemyChar[i].SetCharacter(DataMgr.Instance.GetSkDataSpawnAnim(), DataMgr.Instance.GetControllerSpawnEnemy(), null);
				arEnemyChar[i].SetCharPath("spawn");
				
				arEnemyChar[i].SetDungeon(false);
				arEnemyChar[i].SetPvp(false);

				arEnemyChar[i].SetFrontRight(true);
				arEnemyChar[i].SetCharIndex(-1);
				arEnemyChar[i].SetCType(-1);
				
				arEnemyChar[i].SetSkill(-1, 0, 0f, -1, 0, 0f);
				arEnemyChar[i].SetKanoSkill(0, -1, -1, -1f);
				
				arEnemyChar[i].SetCharInfo(-1, (BigInteger)0, (BigInteger)0, spawnEnemy.CurHp, 0, 0f, 0, 0f,
				                           9999999f, 0f, 0f, 1);

				yield return null;
			} else {
				if(i < sEnemyList.Count) {
					// Gold is recorded for every enemy entry read, before the cap check, so
					// enemies over the cap still add to biGoldList.
					biGoldList.Add(sEnemyList[i].CurGold);
					
					var ptype    = sEnemyList[i].PType;

					var ypos     = Random.Range(FPOS_YMin, FPOS_YMax);
					var v3pos    = new Vector3(FPOS_RIGHT_X, ypos, ypos);
				
					// Enemies are bucketed by MType, used directly as the bucket index, so MType
					// must be smaller than arIEnemySpawnList's length; the same value also sets
					// the local scale.
					arIEnemySpawnList[sEnemyList[i].MType].Add(i);

					if(iEnemyCurMax < arEnemyChar.Length - 1) {
						++iEnemyCurMax;

						arEnemyGo[i].SetActive(true);
						arEnemyChar[i].SetLocalScale(sEnemyList[i].MType);
						arEnemyChar[i].SetLocalPosition(v3pos);
						
						var path = sEnemyList[i].Path;
						var skd    = DataMgr.Instance.GetSkDataEnemyAnim(path);
						var ctr    = DataMgr.Instance.GetControllerEnemyAnim(path);
						var atksnd = DataMgr.Instance.GetAtkSoundEnemyAnim(path);
						arEnemyChar[i].SetCharacter(skd, ctr, atksnd);
						arEnemyChar[i].SetCharPath(path);
						
						arEnemyChar[i].SetDungeon(false);
						arEnemyChar[i].SetPvp(false);
						
						arEnemyChar[i].SetFrontRight(true);
						// Enemies get the move-axis flag unless their PType is MONK, which is a
						// different rule from the friendly one.
						arEnemyChar[i].SetMoveAxis(sEnemyList[i].PType != (int)EWeaponType.MONK);
						arEnemyChar[i].SetCType(sEnemyList[i].CType);
						
						// Enemy skills are always level 1, and enemies never get a kano skill.
						var ipasvlevel = 1;
						var iactvlevel = 1;
						var ipasv      = sEnemyList[i].PassiveSkill;
						var iactv      = sEnemyList[i].ActiveSkill;
						arEnemyChar[i].SetSkill(sEnemyList[i].PassiveSkill, ipasvlevel, (ipasv >= 0) ? DataMgr.Instance.skillDataList[ipasv].ReuseTime : 0f,
						                                                sEnemyList[i].ActiveSkill,  iactvlevel, (iactv >= 0) ? DataMgr.Instance.skillDataList[iactv].ReuseTime : 0f);

						arEnemyChar[i].SetKanoSkill(0, -1, -1, -1f);

						// Attack range is drawn at random between AtkRangeMin and AtkRangeMax each
						// time a battle is built, so the same enemy data can give a different
						// range from one fight to the next.
						arEnemyChar[i].SetCharInfo(sEnemyList[i].BType,     sEnemyList[i].CurAtk,    sEnemyList[i].CurDef,
						              sEnemyList[i].CurHp,     sEnemyList[i].CrtRate,   sEnemyList[i].CrtPow,
						              sEnemyList[i].AvoidRate, sEnemyList[i].DamDec,	   sEnemyList[i].AtkTime,  Random.Range(sEnemyList[i].AtkRangeMin, sEnemyList[i].AtkRangeMax),
						              sEnemyList[i].MoveSpd,   sEnemyList[i].AtkCnt);

						// sum battle ability
						fForceImprEnemy += arEnemyChar[i].GetForceImprRate();

						// Like friendlies, each enemy is left inactive once it is configured.
						arEnemyGo[i].SetActive(false);
					} else {
						continue;
					}
				} else {
					arEnemyGo[i].SetActive(false);
				}
			}

			++icntyield;
			if(icntyield >= 1) { icntyield = 0; yield return null; }
		}
		
		// The asset checks run after both loops have requested their assets, and then StartBattle
		// receives bresetstate unchanged.
		DataMgr.Instance.CheckAssetVoice();
		DataMgr.Instance.CheckAssetCharAnim();
		DataMgr.Instance.CheckAssetEnemyAnim();
		
		StartBattle(bresetstate);

		// end
		bSetData = false;
	}
	
	/// <summary>
	/// Dungeon counterpart of SetBattle with the same lock, reset and slot layout. Here bDungeon
	/// and every SetDungeon call are true, friendlies come from sFriendlyList instead of DataMgr's
	/// battle roster, and enemies are bucketed by weapon type instead of by MType.
	/// </summary>
	public IEnumerator SetBattleDg(List<sCharData> sFriendlyList, List<sEnemyData> sEnemyList, sEnemyData spawnFriendly, sEnemyData spawnEnemy,
	                               bool bresetstate=false) {
		if(bSetData) { yield break; }
		
		// setting Start
		bSetData = true;

		v3MidPos = Vector3.zero;
		int icntyield = 0;
		
		// init	
		yield return Ninja.JumpToUnity;
		while(!bInit) { yield return null; }
		
		camController.ResetPosition(V3_BASE);
		
		fForceImprFriendly = 0f;
		fForceImprEnemy = 0f;
		
		bDungeon = true;
		bPvp = false;
		
		biGoldList.Clear();

		iFriendlyCnt     = 0;
		iFriendlyCurMax  = 0;
		iFriendlySpawn   = 0;

		iEnemyCnt      = 0;
	    iEnemyCurMax   = 0;
		iEnemySpawn    = 0;

		charIDIndexDic.Clear();
		charIndexIDDic.Clear();
		yield return Ninja.JumpBack;
		
		for(var i = 0; i < arIFriendlySpawnList.Length; ++i) {
			arIFriendlySpawnList[i].Clear();
		}
		for(var i = 0; i < arIEnemySpawnList.Length; ++i) {
			arIEnemySpawnList[i].Clear();
		}

		
		// invoke set player
		yield return Ninja.JumpToUnity;
		for(var i = 0; i < arFriendlyChar.Length; ++i) {
			if(i < biFriendlyDealList.Length) {
				biFriendlyDealList[i] = (BigInteger)0L;
			}
			arFriendlyGoHpBar[i].SetActive(false);

			if(i == 8) {// spawnfriendly
				++iFriendlyCnt;

				arFriendlyGo[i].SetActive(true);
				arFriendlyChar[i].SetLocalScale(0);
				
				arFriendlyChar[i].SetLocalPosition(new Vector3(FPOS_LEFT_X, FPOS_SPAWN_Y, FPOS_SPAWN_Y));
				arFriendlyChar[i].SetCharacter(DataMgr.Instance.GetSkDataSpawnAnim(), DataMgr.Instance.GetControllerSpawnFriendly(), null);
				arFriendlyChar[i].SetCharPath("spawn");
				
				arFriendlyChar[i].SetDungeon(true);
				arFriendlyChar[i].SetPvp(false);
				
				arFriendlyChar[i].SetFrontRight(true);
				arFriendlyChar[i].SetCharIndex(-1);
				arFriendlyChar[i].SetCType(-1);
				
				arFriendlyChar[i].SetSkill(-1, 0, 0f, -1, 0, 0f);
				arFriendlyChar[i].SetKanoSkill(0, -1, -1, -1f);
				
				arFriendlyChar[i].SetCharInfo(-1, (BigInteger)0, (BigInteger)0, spawnFriendly.CurHp, 0, 0f, 0, 0f,
				                              9999999f, 0f, 0f, 1);

				yield return null;
			} else {
				// Positions in sFriendlyList map straight onto slot numbers, so the entry at
				// position 8 is never used, because slot 8 is the spawn point.
				if(i < sFriendlyList.Count) {
					var wtype    = sFriendlyList[i].WType;

					var ypos     = Random.Range(FPOS_YMin, FPOS_YMax);
					var v3pos    = new Vector3(FPOS_LEFT_X, ypos, ypos);
					
					switch(wtype) {
						// melee
						case (int)EWeaponType.MONK:
						case (int)EWeaponType.SWORD:
							arIFriendlySpawnList[1].Add(i);
							break;
							
						// long
						case (int)EWeaponType.ARC:
						case (int)EWeaponType.STAFF:
						default:
							arIFriendlySpawnList[0].Add(i);
							break;
					}

				
					if(iFriendlyCurMax < arFriendlyChar.Length - 1) {
						++iFriendlyCurMax;

						arFriendlyGo[i].SetActive(true);
						arFriendlyChar[i].SetLocalScale(0);
						
						arFriendlyChar[i].SetLocalPosition(v3pos);
						
						var path = sFriendlyList[i].Path;

						DataMgr.Instance.PreloadAssetVoice(path);
						arAcVoiceBattle[i] = DataMgr.Instance.GetRandVoiceBattle(path);
						arAcVoiceSkill[i]  = DataMgr.Instance.GetVoiceSkill(path);
						
						var skd    = DataMgr.Instance.GetSkDataCharAnim(path);
						var ctr    = DataMgr.Instance.GetControllerCharAnim(path);
						var atksnd = DataMgr.Instance.GetAtkSoundCharAnim(path);
						arFriendlyChar[i].SetCharacter(skd, ctr, atksnd);
						arFriendlyChar[i].SetCharPath(path);
						
						// The entry's ID is both the character index given to SetCharIndex and the
						// index into charDataList, so it must be a valid position in that list.
						var charindex = sFriendlyList[i].ID;
						
						arFriendlyChar[i].SetDungeon(true);
						arFriendlyChar[i].SetPvp(false);
						
						arFriendlyChar[i].SetFrontRight(true);
						
						arFriendlyChar[i].SetMoveAxis(sFriendlyList[i].WType == (int)EWeaponType.ARC);
						
						arFriendlyChar[i].SetCharIndex(charindex);
						if(!charIDIndexDic.ContainsKey(DataMgr.Instance.charDataList[charindex].ID)) {
							charIDIndexDic.Add(DataMgr.Instance.charDataList[charindex].ID, i);
						}
						if(!charIndexIDDic.ContainsKey(i)) {
							charIndexIDDic.Add(i, DataMgr.Instance.charDataList[charindex].ID);
						}
						
						arFriendlyChar[i].SetCType(sFriendlyList[i].CType);
						
						var ipasvlevel = sFriendlyList[i].PasvLevel;
						var iactvlevel = sFriendlyList[i].ActvLevel;
						var ipasv      = sFriendlyList[i].PassiveSkill;
						var iactv      = sFriendlyList[i].ActiveSkill;
						arFriendlyChar[i].SetSkill(ipasv, ipasvlevel, (ipasv >= 0) ? DataMgr.Instance.skillDataList[ipasv].ReuseTime : 0f,
						                           iactv, iactvlevel, (iactv >= 0) ? DataMgr.Instance.skillDataList[iactv].ReuseTime : 0f);

						var ikano     = sFriendlyList[i].KanoSkill;
						arFriendlyChar[i].SetKanoSkill((ikano >= 0) ? DataMgr.Instance.skillDataList[ikano].Type : -1, ikano, 0, 
						                               (ikano >= 0) ? DataMgr.Instance.skillDataList[ikano].ReuseTime : 0f);
						
						// Stats and skill levels come from the entry that was passed in, not from
						// charDataList.
						arFriendlyChar[i].SetCharInfo(sFriendlyList[i].BType,     sFriendlyList[i].CurAtk,    sFriendlyList[i].CurDef,
						                              sFriendlyList[i].CurHp,     sFriendlyList[i].CrtRate,   sFriendlyList[i].CrtPow,
						                              sFriendlyList[i].AvoidRate, sFriendlyList[i].DamDec,	sFriendlyList[i].AtkTime,  sFriendlyList[i].AtkRange, 
						                              sFriendlyList[i].MoveSpd,   sFriendlyList[i].AtkCnt);
						
						// sum battle ability
						fForceImprFriendly += arFriendlyChar[i].GetForceImprRate();
						
						arFriendlyGo[i].SetActive(false);
					} else {
						continue;
					}
				} else {
					arFriendlyGo[i].SetActive(false);
				}
			}
			
			++icntyield;
			if(icntyield >= 1) { icntyield = 0; yield return null; }
		}
		
		// invoke monster
		for(var i = 0; i < arEnemyChar.Length; ++i) {
			arEnemyGoHpBar[i].SetActive(false);

			if(i == I_SpawnEnemy) {// spawnenemy
				++iEnemyCnt;

				
				arEnemyGo[i].SetActive(true);
				arEnemyChar[i].SetLocalScale(0);						// stage(enemy) always size fixed
				
				arEnemyChar[i].SetLocalPosition(new Vector3(FPOS_RIGHT_X, FPOS_SPAWN_Y, FPOS_SPAWN_Y));
				arEnemyChar[i].SetCharacter(DataMgr.Instance.GetSkDataSpawnAnim(), DataMgr.Instance.GetControllerSpawnEnemy(), null);
				arEnemyChar[i].SetCharPath("spawn");
				
				arEnemyChar[i].SetDungeon(true);
				arEnemyChar[i].SetPvp(false);

				arEnemyChar[i].SetFrontRight(true);
				arEnemyChar[i].SetCharIndex(-1);
				arEnemyChar[i].SetCType(-1);
				
				arEnemyChar[i].SetSkill(-1, 0, 0f, -1, 0, 0f);
				arEnemyChar[i].SetKanoSkill(0, -1, -1, -1f);
				
				arEnemyChar[i].SetCharInfo(-1, (BigInteger)0, (BigInteger)0, spawnEnemy.CurHp, 0, 0f, 0, 0f,
				                           9999999f, 0f, 0f, 1);

				yield return null;
			} else {
				if(i < sEnemyList.Count) {
					biGoldList.Add(sEnemyList[i].CurGold);
					
					var ptype    = sEnemyList[i].PType;

					var ypos     = Random.Range(FPOS_YMin, FPOS_YMax);
					var v3pos    = new Vector3(FPOS_RIGHT_X, ypos, ypos);
				
					// Unlike the stage build, enemies here are bucketed by PType, with the same
					// melee and ranged split as friendlies; MType still sets the scale.
					switch(ptype) {
						// melee
						case (int)EWeaponType.MONK:
						case (int)EWeaponType.SWORD:
							arIEnemySpawnList[1].Add(i);
							break;
							
						// long
						case (int)EWeaponType.ARC:
						case (int)EWeaponType.STAFF:
						default:
							arIEnemySpawnList[0].Add(i);
							break;
					}

					if(iEnemyCurMax < arEnemyChar.Length - 1) {
						++iEnemyCurMax;

						arEnemyGo[i].SetActive(true);
						arEnemyChar[i].SetLocalScale(sEnemyList[i].MType);
						arEnemyChar[i].SetLocalPosition(v3pos);
						
						var path = sEnemyList[i].Path;
						var skd    = DataMgr.Instance.GetSkDataEnemyAnim(path);
						var ctr    = DataMgr.Instance.GetControllerEnemyAnim(path);
						var atksnd = DataMgr.Instance.GetAtkSoundEnemyAnim(path);
						arEnemyChar[i].SetCharacter(skd, ctr, atksnd);
						arEnemyChar[i].SetCharPath(path);
						
						arEnemyChar[i].SetDungeon(true);
						arEnemyChar[i].SetPvp(false);
						
						arEnemyChar[i].SetFrontRight(true);
						arEnemyChar[i].SetMoveAxis(sEnemyList[i].PType != (int)EWeaponType.MONK);
						arEnemyChar[i].SetCType(sEnemyList[i].CType);
						
						var ipasvlevel = 1;
						var iactvlevel = 1;
						var ipasv      = sEnemyList[i].PassiveSkill;
						var iactv      = sEnemyList[i].ActiveSkill;
						arEnemyChar[i].SetSkill(sEnemyList[i].PassiveSkill, ipasvlevel, (ipasv >= 0) ? DataMgr.Instance.skillDataList[ipasv].ReuseTime : 0f,
						                                                sEnemyList[i].ActiveSkill, iactvlevel, (iactv >= 0) ? DataMgr.Instance.skillDataList[iactv].ReuseTime : 0f);
						
						arEnemyChar[i].SetKanoSkill(0, -1, -1, -1f);

						arEnemyChar[i].SetCharInfo(sEnemyList[i].BType,     sEnemyList[i].CurAtk,    sEnemyList[i].CurDef,
						                           sEnemyList[i].CurHp,     sEnemyList[i].CrtRate,   sEnemyList[i].CrtPow,
						                           sEnemyList[i].AvoidRate, sEnemyList[i].DamDec,    sEnemyList[i].AtkTime,  Random.Range(sEnemyList[i].AtkRangeMin, sEnemyList[i].AtkRangeMax),
						                           sEnemyList[i].MoveSpd,   sEnemyList[i].AtkCnt);

						// sum battle ability
						fForceImprEnemy += arEnemyChar[i].GetForceImprRate();
						
						arEnemyGo[i].SetActive(false);
					} else {
						continue;
					}
				} else {
					arEnemyGo[i].SetActive(false);
				}
			}

			++icntyield;
			if(icntyield >= 1) { icntyield = 0; yield return null; }
		}

		// As in the stage build, the asset checks wait until both sides are configured, and
		// bSetData is cleared only after StartBattle has been called.
		DataMgr.Instance.CheckAssetVoice();
		DataMgr.Instance.CheckAssetCharAnim();
		DataMgr.Instance.CheckAssetEnemyAnim();
	
		
		// start
		StartBattle(bresetstate);
		
		// setting End
		bSetData = false;
	}
}
