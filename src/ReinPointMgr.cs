using UnityEngine;
using System.Collections.Generic;

//================================
// AbilityMgr of ReinPoint
//================================
public class ReinPointMgr : Singleton<ReinPointMgr>
{
	/// <summary>
	/// Multiplier applied to the whole point total while boost is on.
	/// </summary>
	protected const float F_BoostMul = 2.0f;

	//Total Percent
	protected bool bBoost = false;
	protected float fAddShopAll = 0;
	protected float fAddKanoAll = 0;
	protected List<float> fAddAbilList = null;
	protected List<float> fAddBootyList = null;

	protected float fTotalPercent = 1.0f;
	protected float fTotalPercentAbil = 0;
	protected float fTotalPercentBooty = 0;

	public ReinPointMgr()
	{
		fAddAbilList = new List<float>();
		fAddBootyList = new List<float>();
	}

	//---- Boost Function -------
	public void SetBoost(bool boost){
		bBoost = boost;
		CalcTotalPercent();
	}
	public bool GetBoost(){
		return bBoost;
	}
	//---- Shop Add Function -------
	public void AlterShopAdd(int ibuycount, long iaddper){
		// Example: 3 buys at 20 give 60/100 = 0.6 added to the total.
		fAddShopAll = ibuycount*iaddper/100.0f;
		CalcTotalPercent();
	}
	//---- Kano Add Function -------
	public void AlterKanoAdd(float fvalue){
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
		return fAddAbilList.Count-1;
	}
	public void AlterAbilAdd(int index, float fpercent){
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
		// Point gain starts at 1.0; ability, loot, shop and kano bonuses are summed first and any
		// boost applies afterwards.
		float fTotal = 1.0f;
		fTotalPercentAbil=0;
		for(int i=0; i<fAddAbilList.Count; ++i)
			fTotalPercentAbil += fAddAbilList[i];
		fTotal += fTotalPercentAbil;
		
		fTotalPercentBooty=0;
		for(int i=0; i<fAddBootyList.Count; ++i)
			fTotalPercentBooty += fAddBootyList[i];
		fTotal += fTotalPercentBooty;

		//shop
		fTotal += fAddShopAll;
		//kano
		fTotal += fAddKanoAll;

		//ReinPoint boost
		if(bBoost)
			fTotal *= F_BoostMul;

		fTotalPercent = fTotal;
	}

	//---- Get function ---------
	public float GetTotalPercent()
	{
		return fTotalPercent;
	}
}
