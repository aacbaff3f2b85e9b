/*
 * Sets up a PvP battle's two rosters and then runs it. SetBattlePvp fills fixed slot arrays for
 * each side over several frames: a spawn object goes at slot 8 for friendlies and at I_SpawnEnemy
 * for enemies, and every other filled slot is queued in one of two spawn lists by WType.
 * StartBattle sets bBattle, after which each SpawnChar call draws one queued slot per side,
 * activates it and starts it. Live unit counts start at one per side for the spawn object, rise in
 * SpawnChar and AddTeamCnt, and fall in SubTeamCnt. CheckBattle reads those counts, together with
 * the spawn objects' state, to decide the winner, while the targeting helpers scan slots below the
 * current maximum for active, living characters by distance or HP.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using ScottGarland;
using SelroLin;
using CielaSpike;

public partial class BattleMgr : MonoBehaviour
{
  /// <summary>
  /// Coroutine. bSetData makes a call that arrives while a setup is running end at once, and it is
  /// cleared only after StartBattle has run. Ninja.JumpToUnity and Ninja.JumpBack move execution
  /// between the Unity main thread and a background thread, so GameObjects and components are
  /// touched only after a JumpToUnity.
  /// </summary>
  public IEnumerator SetBattlePvp(List<sCharData> sFriendlyList, List<sCharData> sEnemyList, sEnemyData spawnFriendly, sEnemyData spawnEnemy, bool bresetstate = false)
  {
    if (bSetData) { yield break; }
    bSetData = true;
    v3MidPos = Vector3.zero;
    int icntyield = 0;
    yield return Ninja.JumpToUnity;
    // Waits one frame at a time until bInit is set, before the camera or any character is touched.
    while (!bInit)
    { yield return null; }
    camController.ResetPosition(V3_BASE);
    fForceImprFriendly = 0f;
    fForceImprEnemy = 0f;
    bDungeon = false;
    bPvp = true;
    // Refilled below with one zero per regular enemy entry; SubEnemyCnt reads it by slot index
    // when showing gold drops.
    biGoldList.Clear();
    biFriendlyDealBest = (BigInteger)0L;
    
    // Every count starts at zero here, and each spawn object adds one below, so each side's count
    // is 1 before any character has spawned.
    iFriendlyCnt = 0;
    iFriendlyCurMax = 0;
    iFriendlySpawn = 0;
    iEnemyCnt = 0;
    iEnemyCurMax = 0;
    iEnemySpawn = 0;
    charIDIndexDic.Clear();
    charIndexIDDic.Clear();
    // The spawn index lists are plain Lists and are cleared off the main thread. The JumpToUnity
    // that follows returns to the main thread before any GameObject is used.
    yield return Ninja.JumpBack;
    for (int i = 0; i < arIFriendlySpawnList.Length; i++)
    {
      arIFriendlySpawnList[i].Clear();
    }
    for (int i = 0; i < arIEnemySpawnList.Length; i++)
    {
      arIEnemySpawnList[i].Clear();
    }

    yield return Ninja.JumpToUnity;
    for (int i = 0; i < arFriendlyChar.Length; i++)
    {
      if (i < biFriendlyDealList.Length) { biFriendlyDealList[i] = 0L; }
      arFriendlyGoHpBar[i].SetActive(false);
      // Slot 8 always holds the friendly spawn object, even when sFriendlyList has an entry at
      // index 8, so that entry is never loaded. The object gets the spawn animation,
      // spawnFriendly's HP, no skills and a very large attack time. It is counted in iFriendlyCnt
      // at once and, unlike regular slots, it is left active.
      if (i == 8)
      {
        iFriendlyCnt++;
        arFriendlyGo[i].SetActive(true);                
        arFriendlyChar[i].SetLocalScale(0);
        arFriendlyChar[i].SetLocalPosition(new Vector3(FPOS_LEFT_X, FPOS_SPAWN_Y, FPOS_SPAWN_Y));        
        arFriendlyChar[i].SetCharacter(DataMgr.Instance.GetSkDataSpawnAnim(), DataMgr.Instance.GetControllerSpawnFriendly(), null);        
        arFriendlyChar[i].SetCharPath("spawn");
        arFriendlyChar[i].SetDungeon(false);
        arFriendlyChar[i].SetPvp(true);
        arFriendlyChar[i].SetFrontRight(true);
        arFriendlyChar[i].SetCharIndex(-1);
        arFriendlyChar[i].SetCType(-1);
        arFriendlyChar[i].SetSkill(-1, 0, 0f, -1, 0, 0f);        
        arFriendlyChar[i].SetKanoSkill(0, -1, -1, -1f);
        arFriendlyChar[i].SetCharInfo(-1, 0L, 0L, spawnFriendly.CurHp, 0, 0f, 0, 0f, 9999999f, 0f, 0f, 1);        
        yield return null;
      }
      else if (i < sFriendlyList.Count)
      {
        int itype = sFriendlyList[i].WType;
        float fylocalpos = UnityEngine.Random.Range(FPOS_YMin, FPOS_YMax);
        Vector3 v3localpos = new Vector3(FPOS_LEFT_X, fylocalpos, fylocalpos);
        // WType 1 and 2 go to spawn list 1 and every other type goes to list 0. SpawnChar empties
        // list 0 before list 1, except when it draws enemies in dungeon mode.
        switch (itype)
        {
          case 1:
          case 2:
            arIFriendlySpawnList[1].Add(i);
            break;
          default:
            arIFriendlySpawnList[0].Add(i);
            break;
        }
        // The slot has already been queued above when this cap skips it. The cap keeps
        // iFriendlyCurMax at no more than Length - 1; for example, with 10 slots at most 9
        // characters are set up. The continue also skips the per-slot yield at the end of the
        // loop.
        if (iFriendlyCurMax >= arFriendlyChar.Length - 1) { continue; }
        iFriendlyCurMax++;
        arFriendlyGo[i].SetActive(true);                
        arFriendlyChar[i].SetLocalScale(0);
        arFriendlyChar[i].SetLocalPosition(v3localpos);               
        
        string spath = sFriendlyList[i].Path;
        // Battle and skill voices are preloaded and picked per slot only for friendlies; the enemy
        // loop loads just the animation and the attack sound.
        DataMgr.Instance.PreloadAssetVoice(spath);
        arAcVoiceBattle[i] = DataMgr.Instance.GetRandVoiceBattle(spath);
        arAcVoiceSkill[i] = DataMgr.Instance.GetVoiceSkill(spath);
        
        SkeletonDataAsset skeletondata = DataMgr.Instance.GetSkDataCharAnim(spath);
        RuntimeAnimatorController animatorcontroller = DataMgr.Instance.GetControllerCharAnim(spath);
        AudioClip acatk = DataMgr.Instance.GetAtkSoundCharAnim(spath);            
        
        arFriendlyChar[i].SetCharacter(skeletondata, animatorcontroller, acatk);
        arFriendlyChar[i].SetCharPath(spath);
        // ID is an index into DataMgr.charDataList. The two dictionaries map that entry's ID to
        // this slot and back, and charIDIndexDic keeps only the first slot seen for a given ID.
        // SpawnChar uses the slot-to-ID map to look up the Kano level, and AddKano and RemoveKano
        // use the ID-to-slot map.
        int index = sFriendlyList[i].ID;
        arFriendlyChar[i].SetDungeon(false);
        arFriendlyChar[i].SetPvp(true);
        arFriendlyChar[i].SetFrontRight(true);
        arFriendlyChar[i].SetMoveAxis(sFriendlyList[i].WType == 0);
        arFriendlyChar[i].SetCharIndex(index);
        if (!charIDIndexDic.ContainsKey(DataMgr.Instance.charDataList[index].ID))
        {
          charIDIndexDic.Add(DataMgr.Instance.charDataList[index].ID, i);
        }
        if (!charIndexIDDic.ContainsKey(i))
        {
          charIndexIDDic.Add(i, DataMgr.Instance.charDataList[index].ID);
        }
        arFriendlyChar[i].SetCType(sFriendlyList[i].CType);
        int ipasvlv = sFriendlyList[i].PasvLevel;
        int iactvlv = sFriendlyList[i].ActvLevel;        
        int ipasvskill = sFriendlyList[i].PassiveSkill;
        int iactvskill = sFriendlyList[i].ActiveSkill;
        // A skill index of -1 means no skill. The reuse time is read from skillDataList only for a
        // nonnegative index and is 0 otherwise.
        arFriendlyChar[i].SetSkill(ipasvskill, ipasvlv, (ipasvskill >= 0) ? DataMgr.Instance.skillDataList[ipasvskill].ReuseTime : 0f, iactvskill, iactvlv, (iactvskill >= 0) ? DataMgr.Instance.skillDataList[iactvskill].ReuseTime : 0f);
        int ikanoidx = sFriendlyList[i].KanoSkill;
        // For a Kano skill index of 0 or more, the type and reuse time come from skillDataList;
        // otherwise the type is -1 and the reuse time is 0.
        arFriendlyChar[i].SetKanoSkill((ikanoidx >= 0 ? DataMgr.Instance.skillDataList[ikanoidx].Type : -1), ikanoidx, 0, (ikanoidx >= 0 ? DataMgr.Instance.skillDataList[ikanoidx].ReuseTime : 0f));
        arFriendlyChar[i].SetCharInfo(sFriendlyList[i].BType, sFriendlyList[i].CurAtk, sFriendlyList[i].CurDef, sFriendlyList[i].CurHp, sFriendlyList[i].CrtRate, sFriendlyList[i].CrtPow, sFriendlyList[i].AvoidRate, sFriendlyList[i].DamDec, sFriendlyList[i].AtkTime, sFriendlyList[i].AtkRange, sFriendlyList[i].MoveSpd, sFriendlyList[i].AtkCnt);
        // Adds up the per-character force rates. SpawnChar and StartBattle multiply the sum by
        // iFriendlyCurMax; for example, 4 characters at 0.05 each give a sum of 0.2, and each unit
        // then receives 0.2 × 4 = 0.8.
        fForceImprFriendly += arFriendlyChar[i].GetForceImprRate();
        // The configured slot is hidden again and becomes visible only when SpawnChar draws it.
        arFriendlyGo[i].SetActive(false);
      }
      else
      {
        arFriendlyGo[i].SetActive(false);
      }

      // The counter is reset each time it reaches 1, so the coroutine yields once per slot, and
      // setup takes one frame per slot it processes.
      icntyield++;
      if (icntyield >= 1)
      {
        icntyield = 0;
        yield return null;
      }
    }
    for (int i = 0; i < arEnemyChar.Length; i++)
    {
      arEnemyGoHpBar[i].SetActive(false);
      // The enemy spawn object at I_SpawnEnemy is set up in the same way as friendly slot 8, using
      // spawnEnemy's HP.
      if (i == I_SpawnEnemy)
      {
        iEnemyCnt++;
        arEnemyGo[i].SetActive(true);        
        arEnemyChar[i].SetLocalScale(0);
        arEnemyChar[i].SetLocalPosition(new Vector3(FPOS_RIGHT_X, FPOS_SPAWN_Y, FPOS_SPAWN_Y));        
        arEnemyChar[i].SetCharacter(DataMgr.Instance.GetSkDataSpawnAnim(), DataMgr.Instance.GetControllerSpawnEnemy(), null);        
        arEnemyChar[i].SetCharPath("spawn");
        arEnemyChar[i].SetDungeon(false);
        arEnemyChar[i].SetPvp(true);
        arEnemyChar[i].SetFrontRight(true);
        arEnemyChar[i].SetCharIndex(-1);
        arEnemyChar[i].SetCType(-1);
        arEnemyChar[i].SetSkill(-1, 0, 0f, -1, 0, 0f);        
        arEnemyChar[i].SetKanoSkill(0, -1, -1, -1f);
        arEnemyChar[i].SetCharInfo(-1, 0L, 0L, spawnEnemy.CurHp, 0, 0f, 0, 0f, 9999999f, 0f, 0f, 1);
        
        yield return null;
      }
      else if (i < sEnemyList.Count)
      {
        // One gold entry is added per regular enemy entry. SubEnemyCnt shows drops only when bPvp
        // is false, so in this setup the entries stay at zero.
        biGoldList.Add(0L);
        int itype = sEnemyList[i].WType;
        float fylocalpos = UnityEngine.Random.Range(FPOS_YMin, FPOS_YMax);
        Vector3 v3localpos = new Vector3(FPOS_RIGHT_X, fylocalpos, fylocalpos);
        switch (itype)
        {
          case 1:
          case 2:
            arIEnemySpawnList[1].Add(i);
            break;
          default:
            arIEnemySpawnList[0].Add(i);
            break;
        }        
        
        if (iEnemyCurMax >= arEnemyChar.Length - 1) { continue; }
        iEnemyCurMax++;
        
        arEnemyGo[i].SetActive(true);        
        arEnemyChar[i].SetLocalScale(0);
        arEnemyChar[i].SetLocalPosition(v3localpos);

        string spath = sEnemyList[i].Path;
        SkeletonDataAsset skeletondata = DataMgr.Instance.GetSkDataCharAnim(spath);
        RuntimeAnimatorController animatorcontroller = DataMgr.Instance.GetControllerCharAnim(spath);            
        AudioClip acatk = DataMgr.Instance.GetAtkSoundCharAnim(spath);            
        arEnemyChar[i].SetCharacter(skeletondata, animatorcontroller, acatk);
        arEnemyChar[i].SetCharPath(spath);
        arEnemyChar[i].SetDungeon(false);
        arEnemyChar[i].SetPvp(true);
        arEnemyChar[i].SetFrontRight(true);
        arEnemyChar[i].SetMoveAxis(sEnemyList[i].WType == 0);        
        arEnemyChar[i].SetCharIndex(sEnemyList[i].ID);
        arEnemyChar[i].SetCType(sEnemyList[i].CType);
        // Enemy skill levels are fixed at 1 and no Kano skill is set, whatever the entry holds.
        int ipasvlv = 1;
        int iactvlv = 1;        
        int ipasvskill = sEnemyList[i].PassiveSkill;
        int iactvskill = sEnemyList[i].ActiveSkill;
        arEnemyChar[i].SetSkill(ipasvskill, ipasvlv, (ipasvskill >= 0) ? DataMgr.Instance.skillDataList[ipasvskill].ReuseTime : 0f, iactvskill, iactvlv, (iactvskill >= 0) ? DataMgr.Instance.skillDataList[iactvskill].ReuseTime : 0f);        
        arEnemyChar[i].SetKanoSkill(0, -1, -1, -1);
        arEnemyChar[i].SetCharInfo(sEnemyList[i].BType, sEnemyList[i].CurAtk, sEnemyList[i].CurDef, sEnemyList[i].CurHp, sEnemyList[i].CrtRate, sEnemyList[i].CrtPow, sEnemyList[i].AvoidRate, sEnemyList[i].DamDec, sEnemyList[i].AtkTime, sEnemyList[i].AtkRange, sEnemyList[i].MoveSpd, sEnemyList[i].AtkCnt);
        fForceImprEnemy += arEnemyChar[i].GetForceImprRate();
        arEnemyGo[i].SetActive(false);
      } 
      else
      {
        arEnemyGo[i].SetActive(false);
      }

      icntyield++;
      if (icntyield >= 1)
      {
        icntyield = 0;
        yield return null;
      }
    }
    // Both rosters are loaded at this point. The DataMgr asset checks run, the battle starts, and
    // bSetData is cleared last so that a later setup can begin.
    DataMgr.Instance.CheckAssetVoice();
    DataMgr.Instance.CheckAssetCharAnim();
    DataMgr.Instance.CheckAssetEnemyAnim();
    StartBattle(bresetstate);
    bSetData = false;
  }
  /// <summary>
  /// Spawns at most one friendly and one enemy per call, and only while bBattle is set. The counts
  /// and spawn indices go up before a slot is drawn, so they advance even when every spawn list is
  /// empty.
  /// </summary>
  public void SpawnChar()
  {
    if (!bBattle) { return; }
    int ifriendlycsvidx = -1;
    int ienemycsvidx = -1;
    if (iFriendlySpawn < iFriendlyCurMax)
    {
      iFriendlyCnt++;
      iFriendlySpawn++;
      // Takes a random entry from the first non-empty list, so all list-0 slots spawn before any
      // list-1 slot. The entry is removed so it can never be drawn twice.
      for (int i = 0; i < arIFriendlySpawnList.Length; i++)
      {
        if (arIFriendlySpawnList[i].Count < 1) { continue; }
        int irand = UnityEngine.Random.Range(0, arIFriendlySpawnList[i].Count);
        ifriendlycsvidx = arIFriendlySpawnList[i][irand];
        if (!arFriendlyGo[ifriendlycsvidx].activeSelf)
        {
          arFriendlyGo[ifriendlycsvidx].SetActive(true);
        }
        arIFriendlySpawnList[i].RemoveAt(irand);
        break;
      }
    }
    if (iEnemySpawn < iEnemyCurMax)
    {
      iEnemyCnt++;
      iEnemySpawn++;
      // Dungeon mode alternates between the lists using iBefSpawnEnemy. After list 0 it tries list
      // 1; in any other case, including the -1 set by StartBattle, it tries list 0, and it falls
      // back to the other list when the chosen one is empty. For example, with list 0 = [a, b] and
      // list 1 = [c], the draws come from 0, 1 and then 0.
      if (bDungeon)
      {
        if (iBefSpawnEnemy != 0)
        {
          if (arIEnemySpawnList[0].Count > 0)
          {
            iBefSpawnEnemy = 0;
          }
          else
          {
            iBefSpawnEnemy = 1;
          }
        }
        else
        {
          if (arIEnemySpawnList[1].Count > 0)
          {
            iBefSpawnEnemy = 1;
          }
          else
          {
            iBefSpawnEnemy = 0;
          }
        }
        if (arIEnemySpawnList[iBefSpawnEnemy].Count > 0)
        {
          int irand = UnityEngine.Random.Range(0, arIEnemySpawnList[iBefSpawnEnemy].Count);
          ienemycsvidx = arIEnemySpawnList[iBefSpawnEnemy][irand];
          if (!arEnemyGo[ienemycsvidx].activeSelf)
          {
            arEnemyGo[ienemycsvidx].SetActive(true);
          }
          arIEnemySpawnList[iBefSpawnEnemy].RemoveAt(irand);
        }
      }
      else
      {
        for (int i = 0; i < arIEnemySpawnList.Length; i++)
        {
          if (arIEnemySpawnList[i].Count < 1) { continue; }
          int irand = UnityEngine.Random.Range(0, arIEnemySpawnList[i].Count);
          ienemycsvidx = arIEnemySpawnList[i][irand];
          if (!arEnemyGo[ienemycsvidx].activeSelf)
          {
            arEnemyGo[ienemycsvidx].SetActive(true);
          }
          arIEnemySpawnList[i].RemoveAt(irand);
          break;
        }
      }
    }
    // Runs only when a friendly slot was drawn. The Kano level comes from kanoCharDic keyed by the
    // character ID, or 0 when that ID is absent. The force value is the summed rate times
    // iFriendlyCurMax. bResetSkill is the flag stored by StartBattle.
    if (ifriendlycsvidx >= 0)
    {
      PlayBattleVoice(ifriendlycsvidx);
      // The indexer is used here, so the drawn slot must have an entry that SetBattlePvp added.
      int icharidx = charIndexIDDic[ifriendlycsvidx];
      arFriendlyChar[ifriendlycsvidx].SetKanoSkillLv(DataMgr.Instance.kanoCharDic.ContainsKey(icharidx) ? DataMgr.Instance.kanoCharDic[icharidx] : 0);
      arFriendlyChar[ifriendlycsvidx].StartBattle();
      arFriendlyChar[ifriendlycsvidx].ShowSpawnEfc();
      arFriendlyChar[ifriendlycsvidx].SetForceImpr(iFriendlyCurMax * fForceImprFriendly);
      if (bResetSkill)
      {
        arFriendlyChar[ifriendlycsvidx].ResetStateSkill(true, true);
      }
    }
    if (ienemycsvidx >= 0)
    {
      arEnemyChar[ienemycsvidx].StartBattle();
      arEnemyChar[ienemycsvidx].ShowSpawnEfc();
      arEnemyChar[ienemycsvidx].SetForceImpr(iEnemyCurMax * fForceImprEnemy);
      if (bResetSkill)
      {
        arEnemyChar[ienemycsvidx].ResetStateSkill(true, true);
      }
    }
  }
  /// <summary>
  /// charidx is a character ID, the key of charIDIndexDic, not a slot. kanoCharDic is read with the
  /// indexer, so the ID must be present there. Nothing happens when the ID is not on the friendly
  /// roster.
  /// </summary>
  public void AddKano(int charidx)
  {
    if (charIDIndexDic.ContainsKey(charidx))
    {
      arFriendlyChar[charIDIndexDic[charidx]].SetKanoSkillLv(DataMgr.Instance.kanoCharDic[charidx]);
    }
  }
  public void RemoveKano(int charidx)
  {
    if (charIDIndexDic.ContainsKey(charidx))
    {
      arFriendlyChar[charIDIndexDic[charidx]].SetKanoSkillLv(0);
    }
  }
  /// <summary>
  /// Resets the per-battle state and starts both spawn objects, then sets bBattle last so SpawnChar
  /// can begin drawing. The -1 stored in iBefSpawnEnemy makes the first dungeon draw try list 0.
  /// </summary>
  public void StartBattle(bool bresetstate = false)
  {
    iBefSpawnFriendly = -1;
    iBefSpawnEnemy = -1;
    iFriendlyDeath.Clear();
    iEnemyDeath.Clear();
    bResetSkill = bresetstate;
    // The PvP team HP is calculated only when bPvp is set, which SetBattlePvp sets before calling
    // this method.
    if (bPvp) { CalcPvpTeamHp(); }

    arFriendlyChar[8].StartBattle();
    arFriendlyChar[8].SetForceImpr(iFriendlyCurMax * fForceImprFriendly);
    if (bresetstate)
    {
      arFriendlyChar[8].ResetStateSkill(true, true);
    }

    arEnemyChar[I_SpawnEnemy].StartBattle();
    arEnemyChar[I_SpawnEnemy].SetForceImpr(iEnemyCurMax * fForceImprEnemy);
    if (bresetstate)
    {
      arEnemyChar[I_SpawnEnemy].ResetStateSkill(true, true);
    }

    bMoveCam = false;
    v3MidPos = arFriendlyChar[0].GetPosition();
    fSpawnTick = 0f;
    // Keeps both maxima at Length - 1 or less, because every slot loop in this class uses them as
    // its upper bound.
    if (iFriendlyCurMax >= arFriendlyChar.Length) { iFriendlyCurMax = arFriendlyChar.Length - 1; }
    if (iEnemyCurMax >= arEnemyChar.Length) { iEnemyCurMax = arEnemyChar.Length - 1; }
    bBattle = true;
  }
  /// <summary>
  /// Stops spawning and releases the assets of slots below each maximum, without stopping or
  /// resetting any character. fSpawnTick goes back to the configured BTL_Spawn value.
  /// </summary>
  public void StopBattleFlag()
  {
    bBattle = false;
    fSpawnTick = DataMgr.constData.BTL_Spawn;
    fForceImprFriendly = 0f;
    fForceImprEnemy = 0f;

    for (int i = 0; i < iFriendlyCurMax; i++)
    {
      DataMgr.Instance.UnloadAssetVoice(arFriendlyChar[i].GetCharPath());
      DataMgr.Instance.UnloadAssetCharAnim(arFriendlyChar[i].GetCharPath());
    }
    for (int i = 0; i < iEnemyCurMax; i++)
    {
      if (i >= arEnemyChar.Length) { break; }
      if (bPvp)
      {
        DataMgr.Instance.UnloadAssetCharAnim(arEnemyChar[i].GetCharPath());
      }
      else
      {
        DataMgr.Instance.UnloadAssetEnemyAnim(arEnemyChar[i].GetCharPath());
      }
    }
  }
  /// <summary>
  /// Does what StopBattleFlag does and also stops every active, living character, resetting its
  /// skill state when asked. Assets are unloaded before the active and dead checks, so every slot
  /// below the maximum releases them. Enemies use the character-animation unload in PvP, because
  /// SetBattlePvp loads their animations that way; outside PvP they use the enemy-animation unload.
  /// </summary>
  public void StopBattle(bool bresetstate = false)
  {
    bBattle = false;
    fSpawnTick = DataMgr.constData.BTL_Spawn;
    fForceImprFriendly = 0f;
    fForceImprEnemy = 0f;

    for (int i = 0; i < iFriendlyCurMax; i++)
    {
      DataMgr.Instance.UnloadAssetVoice(arFriendlyChar[i].GetCharPath());
      DataMgr.Instance.UnloadAssetCharAnim(arFriendlyChar[i].GetCharPath());
      if (!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) { continue; }
      if (i >= arFriendlyChar.Length) { break; }
      arFriendlyChar[i].StopBattle();
      if (bresetstate)
      {
        arFriendlyChar[i].ResetStateSkill(true, true);
      }
    }
    for (int i = 0; i < iEnemyCurMax; i++)
    {
      if (i >= arEnemyChar.Length) { break; }
      if (bPvp)
      {
        DataMgr.Instance.UnloadAssetCharAnim(arEnemyChar[i].GetCharPath());
      }
      else
      {
        DataMgr.Instance.UnloadAssetEnemyAnim(arEnemyChar[i].GetCharPath());
      }
      if (!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) { continue; }
      arEnemyChar[i].StopBattle();
      if (bresetstate)
      {
        arEnemyChar[i].ResetStateSkill(true, true);
      }
    }
  }
  public void AllDamZero(bool benable)
  {
    bAllDamZero = benable;
  }

  /// <summary>
  /// The win test comes first, so if both spawn objects are down the friendly side wins. The
  /// winner's living characters get SetClear, and the loser's characters get SetDead. A loss is
  /// also declared when both counts equal 1, which, given the starting counts, means each side has
  /// only its spawn object counted; that tie goes to the enemy.
  /// </summary>
  public void CheckBattle()
  {
    if (arEnemyChar[I_SpawnEnemy].IsDead() || !arEnemyGo[I_SpawnEnemy].activeSelf)
    {
      // Win
      for (int i = 0; i < iEnemyCurMax; i++)
      {
        if (i >= arEnemyChar.Length) break;
        // Any slot that is alive or still active passes through SetDead, so a dead but still
        // visible character is marked as well.
        if (!arEnemyChar[i].IsDead() || arEnemyGo[i].activeSelf)
        {
          arEnemyChar[i].SetDead();
        }
      }
      for (int i = 0; i < iFriendlyCurMax; i++)
      {
        if (i >= arFriendlyChar.Length) break;
        if (!arFriendlyChar[i].IsDead())
        {
          arFriendlyChar[i].SetClear();
        }
      }
      gameMgr.FriendlyWin();
    }
    else if (arFriendlyChar[8].IsDead() || !arFriendlyGo[8].activeSelf || (iEnemyCnt == 1 && iFriendlyCnt == 1))
    {
      // Lose
      for (int i = 0; i < iFriendlyCurMax; i++)
      {
        if (i >= arFriendlyChar.Length) break;
        if (!arFriendlyChar[i].IsDead() || arFriendlyGo[i].activeSelf)
        {
          arFriendlyChar[i].SetDead();
        }
      }
      for (int i = 0; i < iEnemyCurMax; i++)
      {
        if (i >= arEnemyChar.Length) break;
        if (!arEnemyChar[i].IsDead())
        {
          arEnemyChar[i].SetClear();
        }
      }
      gameMgr.EnemyWin();
    }

  }
  /// <summary>
  /// Team 0 returns the friendly count and team 1 the enemy count; any other value returns 0. Both
  /// counts include the side's spawn object.
  /// </summary>
  public int GetFriendlyCnt(int iatkteam)
  {   
    switch (iatkteam)
    {      
      case 0:
        return iFriendlyCnt;
      case 1:
        return iEnemyCnt;        
    }
    return 0;
  }
  /// <summary>
  /// Team values other than 0 and 1 are ignored.
  /// </summary>
  public void AddTeamCnt(int iteam, int idieindex)
  {
    switch (iteam)
    {
      case 0:         
        AddFriendlyCnt(idieindex);
        break;
      case 1:         
        AddEnemyCnt(idieindex);
        break;
    }
  }
  public void SubTeamCnt(int iteam, int idieindex)
  {
    switch (iteam)
    {
      case 0:         
        SubFriendlyCnt(idieindex);
        break;
      case 1:         
        SubEnemyCnt(idieindex);
        break;
    }
  }
  /// <summary>
  /// Reverses a death: the count goes up and the slot is removed from the death list, which does
  /// nothing if the slot is not there.
  /// </summary>
  protected void AddFriendlyCnt(int idieindex, int iadd = 1)
  {
    iFriendlyCnt += iadd;
    iFriendlyDeath.Remove(idieindex);
  }
  /// <summary>
  /// A negative idieindex lowers the count without recording a death. The braced block below always
  /// runs. It returns early once spawn slot 8 is dead or inactive; otherwise it applies
  /// ProtectAngel for team 0 and ContractDevil for team 1 before CheckBattle.
  /// </summary>
  protected void SubFriendlyCnt(int idieindex, int isub = 1)
  {
    iFriendlyCnt -= isub;
    if (idieindex >= 0)
      iFriendlyDeath.Add(idieindex);
    if (idieindex == 8)
    {
      ShowSpawnDieEfc(0);
    }
    {
      if (arFriendlyChar[8].IsDead() || !arFriendlyGo[8].activeSelf) { return; }
      PasvProtectAngel(0);
      PasvContractDevil(1);
      CheckBattle();
    }
  }
  protected void AddEnemyCnt(int idieindex, int iadd = 1)
  {
    iEnemyCnt += iadd;
    iEnemyDeath.Remove(idieindex);
  }
  /// <summary>
  /// Mirrors SubFriendlyCnt with the teams swapped. It also shows a gold drop, but only outside
  /// dungeon and PvP, and only when the slot index falls within biGoldList.
  /// </summary>
  protected void SubEnemyCnt(int idieindex, int isub = 1)
  {
    iEnemyCnt -= isub;
    if (idieindex >= 0)
    {
      iEnemyDeath.Add(idieindex);

      if (idieindex < biGoldList.Count && !bDungeon && !bPvp)
        ShowDropGold((Vector3)arEnemyChar[idieindex].GetPosition(), biGoldList[idieindex], arEnemyChar[idieindex].GetMType());
    }
    if (idieindex == I_SpawnEnemy)
    {
      ShowSpawnDieEfc(1);
    }
    {
      if (arEnemyChar[I_SpawnEnemy].IsDead() || !arEnemyGo[I_SpawnEnemy].activeSelf) { return; }
      PasvProtectAngel(1);
      PasvContractDevil(0);
      CheckBattle();
    }
  }
  /// <summary>
  /// Team 0 searches enemies and team 1 searches friendlies. The opposing spawn object is the
  /// default, with a distance bound of 99999, so any active, living regular closer than that
  /// replaces it; the spawn object is dropped only when it is both inactive and dead. For example,
  /// enemies at distances 4 and 2.5 return the slot at 2.5. A result of -1, or an unknown team,
  /// triggers CheckBattle.
  /// </summary>
  public int GetTarget(int iatkteam, Vector3 v3pos)
  {    
    int itargetidx = -1;
    float fmin = 99999f;
    switch (iatkteam)
    {
      case 0:         
       itargetidx = BattleMgr.I_SpawnEnemy;             
       if (!arEnemyGo[BattleMgr.I_SpawnEnemy].activeSelf && arEnemyChar[BattleMgr.I_SpawnEnemy].IsDead())
       {
        itargetidx = -1;
       }
       for (int i = 0; i < iEnemyCurMax; i++)
       {
        if (i >= arEnemyChar.Length) { Debug.Log("Enemy OVER: " + i + " / " + arEnemyChar.Length); break; }
        if (arEnemyGo[i].activeSelf && !arEnemyChar[i].IsDead())
        {
          float fdis = CalcDistance(v3pos, arEnemyChar[i].GetPosition());
          if (fdis < fmin)
          {
            fmin = fdis;
            itargetidx = i;
          }
        }
       }
       if (itargetidx < 0)       
       {
        CheckBattle();
       }
       return itargetidx;           
      case 1:
       itargetidx = 8;
       if (!arFriendlyGo[8].activeSelf && arFriendlyChar[8].IsDead())
       {
        itargetidx = -1;
       }
       for (int i = 0; i < iFriendlyCurMax; i++)
       {
        if (i >= arFriendlyChar.Length) { Debug.Log("Friendly OVER: " + i + " / " + arFriendlyChar.Length); break; }
        if (arFriendlyGo[i].activeSelf && !arFriendlyChar[i].IsDead())
        {
          float fdis = CalcDistance(v3pos, arFriendlyChar[i].GetPosition());
          if (fdis < fmin)
          {
            fmin = fdis;
            itargetidx = i;
          }
        }
       }
       if (itargetidx < 0)
       {
        CheckBattle();
       }
       return itargetidx;           
    }
    CheckBattle();
    return -1;
  }
  /// <summary>
  /// Returns icnt slot indices, nearest first, with -1 in unused entries. Entry 0 is seeded with
  /// the opposing spawn object at 99998, below the 99999 of empty entries, so it ranks after every
  /// real target but before the empty entries. It is seeded without checking whether the spawn
  /// object is active or alive. An unknown team calls CheckBattle and returns null; a valid team
  /// with no targets does not call CheckBattle.
  /// </summary>
  public int[] GetTargets(int iatkteam, Vector3 v3pos, int icnt)
  {    
    int[] itargetidxs = new int[icnt];
    float[] fmins = new float[icnt];
    switch (iatkteam)
    {
      case 0:
       for (int j = 0; j < icnt; j++)
       {
        if (j == 0)
        {
          itargetidxs[j] = BattleMgr.I_SpawnEnemy;
          fmins[j] = 99998f;
        }
        else
        {
          itargetidxs[j] = -1;
          fmins[j] = 99999f;
        }
       }
       for (int i = 0; i < iEnemyCurMax; i++)
       {
          if (i >= arEnemyChar.Length) break;
          if (arEnemyGo[i].activeSelf && !arEnemyChar[i].IsDead())
          {
            float fdis = CalcDistance(v3pos, arEnemyChar[i].GetPosition());
            int itargetidx = i;
            int itargetidxsub;
            float fminsub;
            bool bswitchmin = false;
            // Insertion sort with carry: from the first entry this distance beats, each stored
            // pair is swapped into the carry and moved down one place, and the last pair falls
            // off. Example with icnt 3, starting from [S, -1, -1]: A at 5 gives [A, S, -1], B at 3
            // gives [B, A, S], and C at 4 gives [B, C, A]. Equal distances keep the earlier-found
            // slot first.
            for (int j = 0; j < icnt; j++)
            {
              if (!bswitchmin && fdis < fmins[j])
              {
                bswitchmin = true;
              }
              if (bswitchmin)
              { 
                itargetidxsub = itargetidxs[j];
                fminsub = fmins[j];
                itargetidxs[j] = itargetidx;
                fmins[j] = fdis;
                fdis = fminsub;
                itargetidx = itargetidxsub;               
              
              }
            }
          }
       }
       break;
      case 1:
       for (int j = 0; j < icnt; j++)
       {
        if (j == 0)
        {
          itargetidxs[j] = 8;
          fmins[j] = 99998f;
        }
        else
        {
          itargetidxs[j] = -1;
          fmins[j] = 99999f;
        }
       }
       for (int i = 0; i < iFriendlyCurMax; i++)
       {
          if (i >= arFriendlyChar.Length) break;
          if (arFriendlyGo[i].activeSelf && !arFriendlyChar[i].IsDead())
          {
            float fdis = CalcDistance(v3pos, arFriendlyChar[i].GetPosition());
            int itargetidx = i;
            int itargetidxsub;
            float fminsub;
            bool bswitchmin = false;
            for (int j = 0; j < icnt; j++)
            {
              if (!bswitchmin && fdis < fmins[j])
              {
                bswitchmin = true;
              }
              if (bswitchmin)
              { 
                itargetidxsub = itargetidxs[j];
                fminsub = fmins[j];                
                itargetidxs[j] = itargetidx;
                fmins[j] = fdis;
                fdis = fminsub;
                itargetidx = itargetidxsub;               
              }
            }
          }
       }
       break;
      default:
       CheckBattle();
       return null;
    }
    return itargetidxs;
  }  
  /// <summary>
  /// Like the overload above, but without the spawn-object seed: targets farther than flimit are
  /// skipped, while one at exactly flimit is kept. If nothing is in range, every entry stays -1.
  /// </summary>
  public int[] GetTargets(int iatkteam, Vector3 v3pos, int icnt, float flimit)
  {    
    int[] itargetidxs = new int[icnt];
    float[] fmins = new float[icnt];
    switch (iatkteam)
    {
      case 0:
       for (int j = 0; j < icnt; j++)
       {
        itargetidxs[j] = -1;
        fmins[j] = 99999f;
       }
       for (int i = 0; i < iEnemyCurMax; i++)
       {
          if (i >= arEnemyChar.Length) break;
          if (arEnemyGo[i].activeSelf && !arEnemyChar[i].IsDead())
          {
            float fdis = CalcDistance(v3pos, arEnemyChar[i].GetPosition());
            if (fdis > flimit)
            {
              continue;
            }
            int itargetidx = i;    
            int itargetidxsub;            
            float fminsub;
            bool bswitchmin = false;
            for (int j = 0; j < icnt; j++)
            {
              if (!bswitchmin && fdis < fmins[j])
              {
                bswitchmin = true;
              }
              if (bswitchmin)
              {               
                itargetidxsub = itargetidxs[j];                
                fminsub = fmins[j];
                itargetidxs[j] = itargetidx;
                                
                fmins[j] = fdis;
                fdis = fminsub;
                itargetidx = itargetidxsub;               
  
              }
            }
          }
       }
       break;
      case 1:
       for (int j = 0; j < icnt; j++)
       {
        itargetidxs[j] = -1;
        fmins[j] = 99999f;
       }
       for (int i = 0; i < iFriendlyCurMax; i++)
       {
          if (i >= arFriendlyChar.Length) break;
          if (arFriendlyGo[i].activeSelf && !arFriendlyChar[i].IsDead())
          {
            float fdis = CalcDistance(v3pos, arFriendlyChar[i].GetPosition());
            if (fdis > flimit)
            {
              continue;
            }
            int itargetidx = i;
            int itargetidxsub;            
            float fminsub;
            bool bswitchmin = false;
            for (int j = 0; j < icnt; j++)
            {
              if (!bswitchmin && fdis < fmins[j])
              {
                bswitchmin = true;
              }
              if (bswitchmin)
              { 
                itargetidxsub = itargetidxs[j];                
                fminsub = fmins[j];
                itargetidxs[j] = itargetidx;
                fmins[j] = fdis;
                fdis = fminsub;
                itargetidx = itargetidxsub;               
              }
            }    
          }
       }
       break;
      default:
       CheckBattle();
       return null;
    }
    return itargetidxs;
  }
  /// <summary>
  /// Returns the slot with the lowest GetCharHpFloat among the active, living members of the given
  /// team itself: team 0 means friendlies and team 1 means enemies. The starting bound of 1.1 lets
  /// any value below it win, and the strict comparison keeps the lowest slot on ties. If no slot
  /// qualifies the result is 0, not -1; -1 comes only from an unknown team.
  /// </summary>
  public int GetTeamLowHp(int iatkteam)
  {
    int iresult = 0;
    float fmin = 1.1f;
    switch (iatkteam)
    {
      case 0:
        for (int i = 0; i < iFriendlyCurMax; i++)
        {
          if (i >= arFriendlyChar.Length) break;
          if (arFriendlyGo[i].activeSelf && !arFriendlyChar[i].IsDead())
          {
            float fhp = arFriendlyChar[i].GetCharHpFloat();
            if (fhp < fmin)
            {
              fmin = fhp;
              iresult = i;
            }
          }
        }
        return iresult;        
      case 1:
        for (int i = 0; i < iEnemyCurMax; i++)
        {
          if (i >= arEnemyChar.Length) break;
          if (arEnemyGo[i].activeSelf && !arEnemyChar[i].IsDead())
          {
            float fhp = arEnemyChar[i].GetCharHpFloat();
            if (fhp < fmin)
            {
              fmin = fhp;
              iresult = i;
            }
          }
        }
        return iresult;
    }
    return -1;
  }
  /// <summary>
  /// Same search as GetTeamLowHp, but over the team opposing iatkteam.
  /// </summary>
  public int GetEnemyLowHp(int iatkteam)
  {
    int iresult = 0;
    float fmin = 1.1f;
    switch (iatkteam)
    {
      case 0:
        for (int i = 0; i < iEnemyCurMax; i++)
        {
          if (i >= arEnemyChar.Length) break;
          if (arEnemyGo[i].activeSelf && !arEnemyChar[i].IsDead())
          {
            float fhp = arEnemyChar[i].GetCharHpFloat();
            if (fhp < fmin)
            {
              fmin = fhp;
              iresult = i;
            }
          }
        }
        return iresult; 
      case 1:
        for (int i = 0; i < iFriendlyCurMax; i++)
        {
          if (i >= arFriendlyChar.Length) break;
          if (arFriendlyGo[i].activeSelf && !arFriendlyChar[i].IsDead())
          {
            float fhp = arFriendlyChar[i].GetCharHpFloat();
            if (fhp < fmin)
            {
              fmin = fhp;
              iresult = i;
            }
          }
        }
        return iresult; 
    }
    return -1;
  }
}
