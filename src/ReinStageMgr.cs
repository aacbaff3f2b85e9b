using UnityEngine;
using System.Collections.Generic;

//================================
// AbilityMgr of ReinStage
//================================
public class ReinStageMgr : Singleton<ReinStageMgr>
{
	protected float fAddKanoAll = 0;
	protected List<float> fAddAbilList = null;
	protected List<float> fAddBootyList = null;

	/// <summary>
	/// Rebirth-stage bonus is a multiplier starting at 1.0; ability, loot and kano bonuses are
	/// fractions added to it.
	/// </summary>
	protected float fTotalPercent = 1.0f;
	protected float fTotalPercentAbil = 0;
	protected float fTotalPercentBooty = 0;

	public ReinStageMgr()
	{
		fAddAbilList = new List<float>();
		fAddBootyList = new List<float>();
	}

	//---- Kano Add Function -------
	public void AlterKanoAdd(float fvalue){
		// Replaces the value rather than adding to it, so only the latest kano bonus counts.
		fAddKanoAll = fvalue;
		CalcTotalPercent();
	}
	public float GetAddKanoAll(){
		return fAddKanoAll;
	}
	//---- Ability Add Function -------
	public int InsertAbilAdd(float fpercent){
		fAddAbilList.Add(fpercent);
		CalcTotalPercent();
		// The returned index is the handle for AlterAbilAdd. Entries are never removed, so handles
		// stay valid.
		return fAddAbilList.Count-1;
	}
	public void AlterAbilAdd(int index, float fpercent){
		// An unknown handle is ignored and the total is left as it was.
		if(index < 0 || index >= fAddAbilList.Count) return;
		fAddAbilList[index] = fpercent;
		CalcTotalPercent();
	}
	public int InsertBootyAdd(float fpercent){
		fAddBootyList.Add(fpercent);
		CalcTotalPercent();
		return fAddBootyList.Count-1;
	}
	public void AlterBootyAdd(int index, float fpercent){
		if(index < 0 || index >= fAddBootyList.Count) return;
		fAddBootyList[index] = fpercent;
		CalcTotalPercent();
	}

	//---- Cal Total Percent Function -------
	public void CalcTotalPercent()
	{
		// Example: ability 0.1 and 0.2, loot 0.05 and kano 0.15 give 1.5.
		float fTotal = 1.0f;
		fTotalPercentAbil=0;
		for(int i=0; i<fAddAbilList.Count; ++i)
			fTotalPercentAbil += fAddAbilList[i];
		fTotal += fTotalPercentAbil;
		
		fTotalPercentBooty=0;
		for(int i=0; i<fAddBootyList.Count; ++i)
			fTotalPercentBooty += fAddBootyList[i];
		fTotal += fTotalPercentBooty;

		//kano
		fTotal += fAddKanoAll;

		fTotalPercent = fTotal;
	}

	//---- Get function ---------
	public float GetTotalPercent()
	{
		return fTotalPercent;
	}
}
