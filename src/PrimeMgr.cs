/*
 * Keeps four kinds of flat percentage bonuses and two kinds of per-character bonuses, and passes
 * each one on to the AAtkMgr, ADefMgr and AHpMgr singletons. It records the index each of those
 * three managers returns, so a later change reaches the same entry there. Insert methods append
 * the percent, store the three returned indices in parallel lists, and return the local position.
 * Alter methods use that position to look up the stored indices and forward the new percent. Sums
 * of the flat bonuses are recomputed after each insert, alter and reset, and are read back through
 * the Get methods.
 */
using System;
using System.Collections.Generic;

public class PrimeMgr : Singleton<PrimeMgr> {
	/// <summary>
	/// Number of character slots known, one more than the highest character index seen so far;
	/// ResetAll walks this many slots and does not lower it.
	/// </summary>
	protected int iMaxChar;

	/// <summary>
	/// This list and the three index lists below it run in parallel: position i in each describes
	/// the same bonus. The int lists hold indices returned by the target managers, which need not
	/// equal i.
	/// </summary>
	protected List<float> fAddAbilList;
	protected List<int>	indexAddAbilListAAtk;
	protected List<int>	indexAddAbilListADef;
	protected List<int>	indexAddAbilListAHp ;

	protected List<float> fAddBootyList;
	protected List<int>	indexAddBootyListAAtk;
	protected List<int>	indexAddBootyListADef;
	protected List<int>	indexAddBootyListAHp;

	/// <summary>
	/// Both the Dg ability and Dg booty kinds are forwarded through InsertDgAdd and AlterDgAdd on
	/// the target managers; only the local lists and sums keep them apart.
	/// </summary>
	protected List<float> fAddDgAbilList;
	protected List<int> indexAddDgAbilListAAtk;
	protected List<int> indexAddDgAbilListADef;
	protected List<int> indexAddDgAbilListAHp;

	protected List<float> fAddDgBootyList;
	protected List<int>	indexAddDgBootyListAAtk;
	protected List<int>	indexAddDgBootyListADef;
	protected List<int>	indexAddDgBootyListAHp;

	// char
	protected List<List<int>>	indexAddAbilCharListAAtk = new List<List<int>>();
	protected List<List<int>>	indexAddAbilCharListADef = new List<List<int>>();
	protected List<List<int>>	indexAddAbilCharListAHp = new List<List<int>>();

	protected List<List<int>>	indexAddEquipCharListAAtk	= new List<List<int>>();
	protected List<List<int>>	indexAddEquipCharListADef	= new List<List<int>>();
	protected List<List<int>>	indexAddEquipCharListAHp	= new List<List<int>>();

	protected float fTotalPercentAbil;
	protected float fTotalPercentBooty;
	protected float fTotalDgPercentAbil;
	protected float fTotalDgPercentBooty;

	public PrimeMgr(){
		fAddAbilList = new List<float>();
		indexAddAbilListAAtk = new List<int>();
		indexAddAbilListADef = new List<int>();
		indexAddAbilListAHp = new List<int>();

		fAddBootyList = new List<float>();
		indexAddBootyListAAtk = new List<int>();
		indexAddBootyListADef = new List<int>();
		indexAddBootyListAHp = new List<int>();

		fAddDgAbilList = new List<float>();
		indexAddDgAbilListAAtk = new List<int>();
		indexAddDgAbilListADef = new List<int>();
		indexAddDgAbilListAHp = new List<int>();

		fAddDgBootyList = new List<float>();
		indexAddDgBootyListAAtk = new List<int>();
		indexAddDgBootyListADef = new List<int>();
		indexAddDgBootyListAHp = new List<int>();

		indexAddAbilCharListAAtk = new List<List<int>>();
		indexAddAbilCharListADef = new List<List<int>>();
		indexAddAbilCharListAHp = new List<List<int>>();

		indexAddEquipCharListAAtk = new List<List<int>>();
		indexAddEquipCharListADef = new List<List<int>>();
		indexAddEquipCharListAHp = new List<List<int>>();
	}

	/// <summary>
	/// Empties only this class's own lists; the target managers are not called here. Per-character
	/// slots survive with empty inner lists, and the four sums drop to 0 through the recalculations
	/// at the end.
	/// </summary>
	public void ResetAll(){
		fAddAbilList.Clear();
		indexAddAbilListAAtk.Clear();
		indexAddAbilListADef.Clear();
		indexAddAbilListAHp.Clear();

		fAddBootyList.Clear();
		indexAddBootyListAAtk.Clear();
		indexAddBootyListADef.Clear();
		indexAddBootyListAHp.Clear();

		fAddDgAbilList.Clear();
		indexAddDgAbilListAAtk.Clear();
		indexAddDgAbilListADef.Clear();
		indexAddDgAbilListAHp.Clear();

		fAddDgBootyList.Clear();
		indexAddDgBootyListAAtk.Clear();
		indexAddDgBootyListADef.Clear();
		indexAddDgBootyListAHp.Clear();

		// Ability and equip slots grow independently, hence the Count checks. For example, after
		// only InsertEquipCharAdd(3, …) iMaxChar is 4 while the ability lists may still be empty.
		for(int a=0;a<iMaxChar;a++){
			if(a < indexAddAbilCharListAAtk.Count){
				indexAddAbilCharListAAtk[a].Clear();
				indexAddAbilCharListADef[a].Clear();
				indexAddAbilCharListAHp[a].Clear();
			}

			if(a < indexAddEquipCharListAAtk.Count){
				indexAddEquipCharListAAtk[a].Clear();
				indexAddEquipCharListADef[a].Clear();
				indexAddEquipCharListAHp[a].Clear();
			}
		}

		CalcTotalPercentAbil();
		CalcTotalPercentBooty();
		CalcTotalDgPercentAbil();
		CalcTotalDgPercentBooty();
	}

	/// <summary>
	/// Returns the position to pass to AlterAbilAdd later. After two earlier inserts this returns
	/// 2, and the three target indices are stored at position 2 of their lists.
	/// </summary>
	public int InsertAbilAdd(float fpercent){
		fAddAbilList.Add(fpercent);
		indexAddAbilListAAtk.Add(Singleton<AAtkMgr>.Instance.InsertAbilAdd(fpercent));
		indexAddAbilListADef.Add(Singleton<ADefMgr>.Instance.InsertAbilAdd(fpercent));
		indexAddAbilListAHp.Add(Singleton<AHpMgr>.Instance.InsertAbilAdd(fpercent));

		CalcTotalPercentAbil();

		return fAddAbilList.Count-1;
	}

	public void AlterAbilAdd(int index, float fpercent){
		// An out-of-range position is ignored silently: nothing is stored locally or sent to the
		// targets.
		if(index < 0)				return;
		if(index >= fAddAbilList.Count)	return;

		fAddAbilList[index] = fpercent;
		Singleton<AAtkMgr>.Instance.AlterAbilAdd(indexAddAbilListAAtk[index], fpercent);
		Singleton<ADefMgr>.Instance.AlterAbilAdd(indexAddAbilListADef[index], fpercent);
		Singleton<AHpMgr>.Instance.AlterAbilAdd(indexAddAbilListAHp[index], fpercent);

		CalcTotalPercentAbil();
	}

	/// <summary>
	/// Same flow as InsertAbilAdd, using the booty methods on the target managers and the booty
	/// lists here.
	/// </summary>
	public int InsertBootyAdd(float fpercent){
		fAddBootyList.Add(fpercent);
		indexAddBootyListAAtk.Add(Singleton<AAtkMgr>.Instance.InsertBootyAdd(fpercent));
		indexAddBootyListADef.Add(Singleton<ADefMgr>.Instance.InsertBootyAdd(fpercent));
		indexAddBootyListAHp.Add(Singleton<AHpMgr>.Instance.InsertBootyAdd(fpercent));

		CalcTotalPercentBooty();

		return fAddBootyList.Count-1;
	}

	public void AlterBootyAdd(int index, float fpercent){
		if(index < 0)				return;
		if(index >= fAddBootyList.Count)	return;

		fAddBootyList[index] = fpercent;
		Singleton<AAtkMgr>.Instance.AlterBootyAdd(indexAddBootyListAAtk[index], fpercent);
		Singleton<ADefMgr>.Instance.AlterBootyAdd(indexAddBootyListADef[index], fpercent);
		Singleton<AHpMgr>.Instance.AlterBootyAdd(indexAddBootyListAHp[index], fpercent);

		CalcTotalPercentBooty();
	}

	/// <summary>
	/// Uses the target managers' Dg methods, the same ones InsertDgBootyAdd uses, so the returned
	/// target indices come from one shared sequence per manager.
	/// </summary>
	public int InsertDgAbilAdd(float fpercent){
		fAddDgAbilList.Add(fpercent);
		indexAddDgAbilListAAtk.Add(Singleton<AAtkMgr>.Instance.InsertDgAdd(fpercent));
		indexAddDgAbilListADef.Add(Singleton<ADefMgr>.Instance.InsertDgAdd(fpercent));
		indexAddDgAbilListAHp.Add(Singleton<AHpMgr>.Instance.InsertDgAdd(fpercent));

		CalcTotalDgPercentAbil();

		return fAddDgAbilList.Count-1;
	}

	public void AlterDgAbilAdd(int index, float fpercent){
		if(index < 0)				return;
		if(index >= fAddDgAbilList.Count)	return;

		fAddDgAbilList[index] = fpercent;
		Singleton<AAtkMgr>.Instance.AlterDgAdd(indexAddDgAbilListAAtk[index], fpercent);
		Singleton<ADefMgr>.Instance.AlterDgAdd(indexAddDgAbilListADef[index], fpercent);
		Singleton<AHpMgr>.Instance.AlterDgAdd(indexAddDgAbilListAHp[index], fpercent);

		CalcTotalDgPercentAbil();
	}

	public int InsertDgBootyAdd(float fpercent){
		fAddDgBootyList.Add(fpercent);
		indexAddDgBootyListAAtk.Add(Singleton<AAtkMgr>.Instance.InsertDgAdd(fpercent));
		indexAddDgBootyListADef.Add(Singleton<ADefMgr>.Instance.InsertDgAdd(fpercent));
		indexAddDgBootyListAHp.Add(Singleton<AHpMgr>.Instance.InsertDgAdd(fpercent));

		CalcTotalDgPercentBooty();

		return fAddDgBootyList.Count-1;
	}

	public void AlterDgBootyAdd(int index, float fpercent){
		if(index < 0)				return;
		if(index >= fAddDgBootyList.Count)	return;

		fAddDgBootyList[index] = fpercent;
		Singleton<AAtkMgr>.Instance.AlterDgAdd(indexAddDgBootyListAAtk[index], fpercent);
		Singleton<ADefMgr>.Instance.AlterDgAdd(indexAddDgBootyListADef[index], fpercent);
		Singleton<AHpMgr>.Instance.AlterDgAdd(indexAddDgBootyListAHp[index], fpercent);

		CalcTotalDgPercentBooty();
	}

	/// <summary>
	/// icharindex must be zero or more. Calls with a larger index grow the lists first; the first
	/// call with index 2 sets iMaxChar to 3 and adds three empty slots to each list. Per-character
	/// bonuses have no local percent list or sum.
	/// </summary>
	public int InsertAbilCharAdd(int icharindex,float fpercent){
		if(icharindex >= iMaxChar){
			iMaxChar = icharindex + 1;
		}
		while(indexAddAbilCharListAAtk.Count < iMaxChar){
			indexAddAbilCharListAAtk.Add(new List<int>());
			indexAddAbilCharListADef.Add(new List<int>());
			indexAddAbilCharListAHp.Add(new List<int>());
		}

		indexAddAbilCharListAAtk[icharindex].Add(Singleton<AAtkMgr>.Instance.InsertAbilCharAdd(icharindex,fpercent));
		indexAddAbilCharListADef[icharindex].Add(Singleton<ADefMgr>.Instance.InsertAbilCharAdd(icharindex,fpercent));
		indexAddAbilCharListAHp[icharindex].Add(Singleton<AHpMgr>.Instance.InsertAbilCharAdd(icharindex,fpercent));

		// Returns the position within this character's list, counted separately for each
		// character.
		return indexAddAbilCharListAAtk[icharindex].Count-1;
	}

	/// <summary>
	/// Also grows the lists, so an alter for an unseen character leaves an empty slot behind and
	/// then returns at the count check below.
	/// </summary>
	public void AlterAbilCharAdd(int icharindex, int index, float fpercent){
		if(index < 0)	return;

		if(icharindex >= iMaxChar){
			iMaxChar = icharindex + 1;
		}
		while(indexAddAbilCharListAAtk.Count < iMaxChar){
			indexAddAbilCharListAAtk.Add(new List<int>());
			indexAddAbilCharListADef.Add(new List<int>());
			indexAddAbilCharListAHp.Add(new List<int>());
		}
		if(index >= indexAddAbilCharListAAtk[icharindex].Count)	return;

		Singleton<AAtkMgr>.Instance.AlterAbilCharAdd(icharindex, indexAddAbilCharListAAtk[icharindex][index], fpercent);
		Singleton<ADefMgr>.Instance.AlterAbilCharAdd(icharindex, indexAddAbilCharListADef[icharindex][index], fpercent);
		Singleton<AHpMgr>.Instance.AlterAbilCharAdd(icharindex, indexAddAbilCharListAHp[icharindex][index], fpercent);
	}

	/// <summary>
	/// Mirrors InsertAbilCharAdd on the separate equip lists, but shares iMaxChar with the ability
	/// side.
	/// </summary>
	public int InsertEquipCharAdd(int icharindex,float fpercent){
		if(icharindex >= iMaxChar){
			iMaxChar = icharindex + 1;
		}
		while(indexAddEquipCharListAAtk.Count < iMaxChar){
			indexAddEquipCharListAAtk.Add(new List<int>());
			indexAddEquipCharListADef.Add(new List<int>());
			indexAddEquipCharListAHp.Add(new List<int>());
		}

		indexAddEquipCharListAAtk[icharindex].Add(Singleton<AAtkMgr>.Instance.InsertEquipCharAdd(icharindex,fpercent));
		indexAddEquipCharListADef[icharindex].Add(Singleton<ADefMgr>.Instance.InsertEquipCharAdd(icharindex,fpercent));
		indexAddEquipCharListAHp[icharindex].Add(Singleton<AHpMgr>.Instance.InsertEquipCharAdd(icharindex,fpercent));

		return indexAddEquipCharListAAtk[icharindex].Count-1;
	}

	public void AlterEquipCharAdd(int icharindex, int index, float fpercent){
		if(index < 0)	return;

		if(icharindex >= iMaxChar){
			iMaxChar = icharindex + 1;
		}
		while(indexAddEquipCharListAAtk.Count < iMaxChar){
			indexAddEquipCharListAAtk.Add(new List<int>());
			indexAddEquipCharListADef.Add(new List<int>());
			indexAddEquipCharListAHp.Add(new List<int>());
		}
		// The position is checked against the Atk list only, which is valid because the three
		// lists always receive entries together.
		if(index >= indexAddEquipCharListAAtk[icharindex].Count)	return;

		Singleton<AAtkMgr>.Instance.AlterEquipCharAdd(icharindex, indexAddEquipCharListAAtk[icharindex][index], fpercent);
		Singleton<ADefMgr>.Instance.AlterEquipCharAdd(icharindex, indexAddEquipCharListADef[icharindex][index], fpercent);
		Singleton<AHpMgr>.Instance.AlterEquipCharAdd(icharindex, indexAddEquipCharListAHp[icharindex][index], fpercent);
	}

	/// <summary>
	/// Plain sum of the stored percents; an empty list gives 0. The three methods below repeat this
	/// for the other flat kinds.
	/// </summary>
	private void CalcTotalPercentAbil(){
		fTotalPercentAbil = 0;
		for(int a=0;a<fAddAbilList.Count;a++){
			fTotalPercentAbil += fAddAbilList[a];
		}
	}	
	private void CalcTotalPercentBooty(){
		fTotalPercentBooty = 0;
		for(int a=0;a<fAddBootyList.Count;a++){
			fTotalPercentBooty += fAddBootyList[a];
		}
	}
	private void CalcTotalDgPercentAbil(){
		fTotalDgPercentAbil = 0;
		for(int a=0;a<fAddDgAbilList.Count;a++){
			fTotalDgPercentAbil += fAddDgAbilList[a];
		}
	}
	private void CalcTotalDgPercentBooty(){
		fTotalDgPercentBooty = 0;
		for(int a=0;a<fAddDgBootyList.Count;a++){
			fTotalDgPercentBooty += fAddDgBootyList[a];
		}
	}

	/// <summary>
	/// Returns the cached sum, which stays current because every insert, alter and reset recomputes
	/// it.
	/// </summary>
	public float GetTotalPercentAbil(){
		return fTotalPercentAbil;
	}
	public float GetTotalPercentBooty(){
		return fTotalPercentBooty;
	}
	public float GetTotalDgPercentAbil(){
		return fTotalDgPercentAbil;
	}
	public float GetTotalDgPercentBooty(){
		return fTotalDgPercentBooty;
	}
}
