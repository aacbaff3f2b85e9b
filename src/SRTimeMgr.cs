using UnityEngine;
using System.Collections.Generic;

//================================
// AbilityMgr of Skill Reuse Time
//================================
public class SRTimeMgr : Singleton<SRTimeMgr>
{
	/// <summary>
	/// One past the highest character index seen. fTotalCharPerList and fAddAbilCharList are padded
	/// to this length.
	/// </summary>
	protected int	 iMaxChar = 0;
	protected List<float> fTotalCharPerList = null;
	protected List<List<float > > fAddAbilCharList = null;//first list is charIndex, so it is fAddAbilCharList[x][y]
	protected List<float> fAddAbilList = null;
	protected List<float> fAddBootyList = null;

	protected float fTotalPercent = 1.0f;
	protected float fTotalPercentAbil = 0;
	protected float fTotalPercentBooty = 0;

	public CharMgr charMgr = null;
	public SRTimeMgr()
	{
		fAddAbilList = new List<float>();
		fAddBootyList = new List<float>();
		fAddAbilCharList = new List<List<float> >();
		fTotalCharPerList = new List<float>();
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
	//---- Character Add Function -------
	public int InsertAbilCharAdd(int icharindex, float fpercent){
		// Both per-character lists grow in step, so any index below iMaxChar is valid in each.
		if(icharindex >= iMaxChar)
			iMaxChar = icharindex+1;
		while(fTotalCharPerList.Count<iMaxChar){
			fTotalCharPerList.Add(0);
			fAddAbilCharList.Add(new List<float>());
		}
		fAddAbilCharList[icharindex].Add(fpercent);
		CalcCharPercent(icharindex);
		// The handle is per character, so AlterAbilCharAdd needs this same icharindex together
		// with the returned index.
		return fAddAbilCharList[icharindex].Count-1;
	}
	public void AlterAbilCharAdd(int icharindex, int index, float fpercent){
		if(index < 0) return;
		if(icharindex >= iMaxChar)
			iMaxChar = icharindex+1;
		while(fTotalCharPerList.Count<iMaxChar){
			fTotalCharPerList.Add(0);
			fAddAbilCharList.Add(new List<float>());
		}
		// An unknown handle is ignored, although the lists may already have been padded above.
		if(index >= fAddAbilCharList[icharindex].Count) return;

		fAddAbilCharList[icharindex][index] = fpercent;
		CalcCharPercent(icharindex);
	}
	
	//---- Cal Total Percent Function -------
	public void CalcTotalPercent()
	{
		// Skill reuse-time reduction starts at 1.0 and is inverted by GetDecPercent.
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
		// charMgr is optional. When it is set, every character's reuse time is refreshed after a
		// change.
		if(charMgr != null)
			charMgr.ReInitCharSRTime();
	}
	//---- Cal Total Percent of Character Function -------
	void CalcCharPercent(int icharindex)
	{
		if(icharindex >= iMaxChar)
			iMaxChar = icharindex+1;
		while(fTotalCharPerList.Count < iMaxChar){
			fTotalCharPerList.Add(0);
			fAddAbilCharList.Add(new List<float>());
		}
		// Summed again from zero, so an altered entry replaces its old value instead of adding to
		// it.
		fTotalCharPerList[icharindex] = 0;
		if(fAddAbilCharList.Count>icharindex)
			for(int i=0; i<fAddAbilCharList[icharindex].Count; ++i)
				fTotalCharPerList[icharindex] += fAddAbilCharList[icharindex][i];
		if(charMgr != null)
			charMgr.ReInitCharSRTime(icharindex);
	}

	//---- Get function ---------
	public float GetTotalPercent()
	{
		return fTotalPercent;
	}
	//Total + Char Add Percent
	public float GetTotalPercent(int icharindex)
	{
		// An index that was never registered gets only the shared total, with no per-character
		// bonus.
		if(icharindex < 0 || icharindex >= iMaxChar)
			return GetTotalPercent();

		// Example: a shared total of 1.2 plus a character bonus of 0.3 gives 1.5, so GetDecPercent
		// returns about 0.667.
		return GetTotalPercent()+fTotalCharPerList[icharindex];
	}

	public float GetDecPercent(int icharindex)
	{
		// Reciprocal of the speed multiplier, used to shrink a duration. Example: a total of 1.25
		// gives 0.8. The result is unbounded when bonuses bring the total to zero.
		return 1.0f/GetTotalPercent(icharindex);
	}
}
