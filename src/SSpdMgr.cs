using UnityEngine;
using System.Collections.Generic;

//================================
// AbilityMgr of Stage Speed
//================================
public class SSpdMgr : Singleton<SSpdMgr>
{
	protected float fAddShopAll = 0;
	protected List<float> fAddAbilList = null;
	protected List<float> fAddBootyList = null;

	/// <summary>
	/// Stage speed has no 1.0 base: it is a bonus added next to the movement multiplier (GameMgr
	/// adds 1 itself), so it starts at 0.
	/// </summary>
	protected float fTotalPercent = 0;
	protected float fTotalPercentAbil = 0;
	protected float fTotalPercentBooty = 0;

	public SSpdMgr()
	{
		fAddAbilList = new List<float>();
		fAddBootyList = new List<float>();
	}

	//---- Shop Add Function -------
	public void AlterShopAdd(int ibuycount, long iaddper){
		// Example: 2 buys at 25 give 50/100 = 0.5 added to the total.
		fAddShopAll = ibuycount*iaddper/100.0f;
		CalcTotalPercent();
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
	void CalcTotalPercent()
	{
		float fTotal = 0;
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

		fTotalPercent = fTotal;
	}

	//---- Get function ---------
	public float GetTotalPercent()
	{
		return fTotalPercent;
	}
}
