using UnityEngine;
using System.Collections.Generic;

//================================
// AbilityMgr of Quest Price
//================================
public class QPriceMgr : Singleton<QPriceMgr>
{
	protected List<float> fAddAbilList = null;
	protected List<float> fAddBootyList = null;

	/// <summary>
	/// Quest price reduction is a multiplier starting at 1.0, inverted by GetDecPercent.
	/// </summary>
	protected float fTotalPercent = 1.0f;
	protected float fTotalPercentAbil = 0;
	protected float fTotalPercentBooty = 0;

	public QuestMgr questMgr = null;
	public QPriceMgr()
	{
		fAddAbilList = new List<float>();
		fAddBootyList = new List<float>();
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
		float fTotal = 1.0f;
		fTotalPercentAbil=0;
		for(int i=0; i<fAddAbilList.Count; ++i)
			fTotalPercentAbil += fAddAbilList[i];
		fTotal += fTotalPercentAbil;
		
		fTotalPercentBooty=0;
		for(int i=0; i<fAddBootyList.Count; ++i)
			fTotalPercentBooty += fAddBootyList[i];
		fTotal += fTotalPercentBooty;
		
		fTotalPercent = fTotal;
		// The quest rows show the discounted level-up prices, so they are refreshed after every change.
		if(questMgr != null)
			questMgr.ReInitPrice();
	}

	//---- Get function ---------
	public float GetTotalPercent()
	{
		return fTotalPercent;
	}

	public float GetDecPercent()
	{
		// Reciprocal of the multiplier. Example: a total of 1.25 gives 0.8.
		return 1.0f/GetTotalPercent();
	}
}
