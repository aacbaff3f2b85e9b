using UnityEngine;
using System.Collections.Generic;

//================================
// AbilityMgr of Quest Gold
//================================
public class QGoldMgr : Singleton<QGoldMgr>
{
	protected int iQCharCnt = 0;
	protected float fAddKanoAll = 0;
	protected List<float> fAddAbilList = null;
	protected List<float> fAddBootyList = null;

	/// <summary>
	/// Quest gold is a multiplier starting at 1.0; ability, loot and kano bonuses are fractions
	/// added to it.
	/// </summary>
	protected float fTotalPercent = 1.0f;
	protected float fTotalPercentAbil = 0;
	protected float fTotalPercentBooty = 0;

	public QuestMgr questMgr = null;
	public QGoldMgr()
	{
		fAddAbilList = new List<float>();
		fAddBootyList = new List<float>();
	}

	//---- Kano Add Function -------
	public void AlterKanoAdd(float fvalue){
		fAddKanoAll = fvalue;
		CalcTotalPercent();
	}
	public float GetAddKanoAll(){
		return fAddKanoAll;
	}
	//---- Quest Character Function -------
	public void AlterQChar(int icharcnt){
		// Number of quests with a helper character. The tables hold no bonus per helper, so the
		// count is kept but adds nothing to the total.
		iQCharCnt = icharcnt;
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

		//kano
		fTotal += fAddKanoAll;

		fTotalPercent = fTotal;
		// The quest rows show the boosted rewards, so they are refreshed after every change.
		if(questMgr != null)
			questMgr.ReInitReward();
	}

	//---- Get function ---------
	public float GetTotalPercent()
	{
		return fTotalPercent;
	}
}
