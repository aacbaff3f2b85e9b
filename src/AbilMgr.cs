/*
 * Keeps several singleton managers that add up bonus values from ability entries, booty entries
 * and, in some managers, per-character entries, and keep the sums cached. Callers insert a value
 * and keep the returned index as a handle, then pass that index to the Alter methods to replace
 * the value later. Every insert or alter recomputes the affected sum at once, so the getters only
 * read cached fields. Range, Time, ArtfPoint and Price totals start from a base of 1.0, Pow starts
 * from 0, and Rate stores whole points out of 100. After each recompute, the managers that hold a
 * charMgr call its matching ReInit method so characters can pick up the new values.
 */
using UnityEngine;
using System.Collections.Generic;


//================================
// AbilityMgr of Range
//================================
public class ARangeMgr : Singleton<ARangeMgr>
{
	/// <summary>
	/// Number of per-character slots. It grows whenever a character index at or beyond it is used
	/// and is never lowered, not even by ResetAll.
	/// </summary>
	protected int	 iMaxChar = 0;
	/// <summary>
	/// Cached sum of each character's entries, indexed by character. The growth loops keep it at
	/// least as long as fAddAbilCharList, so the same index is valid in both.
	/// </summary>
	protected List<float> fTotalCharPerList = null;
	protected List<float> fAddAbilList = null;
	protected List<float> fAddBootyList = null;
	protected List<List<float > > fAddAbilCharList = null;//first list is charIndex, so it is fAddAbilCharList[x][y]
	
	/// <summary>
	/// Starts at 1.0 because the total is the bonus sum added to a base of 1. With no entries the
	/// getter returns 1.0, not 0.
	/// </summary>
	protected float fTotalPercent = 1.0f;
	protected float fTotalPercentAbil = 0;
	protected float fTotalPercentBooty = 0;

	/// <summary>
	/// Optional link that gets told about every recompute. While it is null, the totals still
	/// update but nothing is notified.
	/// </summary>
	public CharMgr charMgr = null;
	public ARangeMgr()
	{
		fAddAbilList = new List<float>();
		fAddBootyList = new List<float>();
		fAddAbilCharList = new List<List<float> >();
		fTotalCharPerList = new List<float>();
	}

	/// <summary>
	/// Empties every entry list but keeps the inner character lists and iMaxChar, so character
	/// slots stay valid and their sums become 0. Index handles returned earlier no longer point at
	/// anything: Alter calls with them do nothing until new inserts fill those positions again.
	/// charMgr is notified once by each recompute call.
	/// </summary>
	public void ResetAll()
	{
		fAddAbilList.Clear();
		fAddBootyList.Clear();
		for(int i=0; i<fAddAbilCharList.Count; ++i)
			fAddAbilCharList[i].Clear();

		CalcTotalPercent();
		CalcAllCharPercent();
	}

	//---- Ability Add Function -------
	public int InsertAbilAdd(float fpercent){
		fAddAbilList.Add(fpercent);
		CalcTotalPercent();
		return fAddAbilList.Count-1;
	}
	public void AlterAbilAdd(int index, float fpercent){
		// An index outside the list is ignored silently and nothing is recomputed.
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
		if(icharindex >= iMaxChar)
			iMaxChar = icharindex+1;
		while(fTotalCharPerList.Count<iMaxChar){
			fTotalCharPerList.Add(0);
			fAddAbilCharList.Add(new List<float>());
		}
		fAddAbilCharList[icharindex].Add(fpercent);
		CalcCharPercent(icharindex);
		return fAddAbilCharList[icharindex].Count-1;
	}
	/// <summary>
	/// Grows the character slots before checking index. An entry index past the end therefore still
	/// leaves the new empty slots in place, and only the store and recompute are skipped.
	/// </summary>
	public void AlterAbilCharAdd(int icharindex, int index, float fpercent){
		if(index < 0) return;
		if(icharindex >= iMaxChar)
			iMaxChar = icharindex+1;
		while(fTotalCharPerList.Count<iMaxChar){
			fTotalCharPerList.Add(0);
			fAddAbilCharList.Add(new List<float>());
		}
		if(index >= fAddAbilCharList[icharindex].Count) return;

		fAddAbilCharList[icharindex][index] = fpercent;
		CalcCharPercent(icharindex);
	}
	
	//---- Cal Total Percent Function -------
	void CalcTotalPercent()
	{
		// Total = 1 + ability sum + booty sum. Example: ability entries 0.2 and 0.1 with a booty
		// entry of 0.05 give 0.3, 0.05 and a total of 1.35. The two partial sums are kept for
		// their own getters.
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
		if(charMgr != null)
			charMgr.ReInitCharRange();
	}
	//---- Cal Total Percent(all Char) Function -------
	void CalcAllCharPercent()
	{
		// Both lists grow together elsewhere, so this padding only matters for the totals list.
		// The count check inside the loop guards the read of the entry lists.
		while(fTotalCharPerList.Count < iMaxChar)
			fTotalCharPerList.Add(0);
		for(int i = 0; i<iMaxChar; ++i)
		{
			fTotalCharPerList[i] = 0;
			if(fAddAbilCharList.Count>i)
				for(int j=0; j<fAddAbilCharList[i].Count; ++j)
					fTotalCharPerList[i] += fAddAbilCharList[i][j];
		}
		if(charMgr != null)
			charMgr.ReInitCharRange();
	}
	//---- Cal Total Percent of Character Function -------
	void CalcCharPercent(int icharindex)
	{
		// Repeats the slot growth so the method also works for an index that has not been seen
		// yet.
		if(icharindex >= iMaxChar)
			iMaxChar = icharindex+1;
		while(fTotalCharPerList.Count < iMaxChar){
			fTotalCharPerList.Add(0);
			fAddAbilCharList.Add(new List<float>());
		}
		fTotalCharPerList[icharindex] = 0;
		if(fAddAbilCharList.Count>icharindex)
			for(int i=0; i<fAddAbilCharList[icharindex].Count; ++i)
				fTotalCharPerList[icharindex] += fAddAbilCharList[icharindex][i];
		if(charMgr != null)
			charMgr.ReInitCharRange(icharindex);
	}

	//---- Get function ---------
	public float GetTotalPercentAbil()
	{
		return fTotalPercentAbil;
	}
	public float GetTotalPercentBooty()
	{
		return fTotalPercentBooty;
	}
	
	public float GetTotalPercent()
	{
		return fTotalPercent;
	}
	//Total + Char Add Percent
	public float GetTotalPercent(int icharindex)
	{
		if(icharindex < 0 || icharindex >= iMaxChar)
			return GetTotalPercent();

		return GetTotalPercent() + fTotalCharPerList[icharindex];
	}
}

//================================
// AbilityMgr of Rate
//================================
public class ARateMgr : Singleton<ARateMgr>
{
	/// <summary>
	/// Scale for the integer storage: a fraction such as 0.3 is kept as 30 points out of 100. It is
	/// also the exclusive upper bound of the random roll.
	/// </summary>
	protected const int I_MAX_VALUE = 100;
	
	protected int	 iMaxChar = 0;
	protected List<int> iTotalCharPerList = null;
	protected List<int> iAddAbilList = null;
	protected List<int> iAddBootyList = null;
	protected List<List<int > > iAddAbilCharList = null;//first list is charIndex, so it is iAddAbilCharList[x][y]
	
	/// <summary>
	/// No base here, unlike the float managers: with no entries the total is 0 points.
	/// </summary>
	protected int iTotalPercent = 0;
	protected int iTotalPercentAbil = 0;
	protected int iTotalPercentBooty = 0;

	public CharMgr charMgr = null;
	public ARateMgr()
	{
		iAddAbilList = new List<int>();
		iAddBootyList = new List<int>();
		iAddAbilCharList = new List<List<int> >();
		iTotalCharPerList = new List<int>();
	}

	public void ResetAll()
	{
		iAddAbilList.Clear();
		iAddBootyList.Clear();
		for(int i=0; i<iAddAbilCharList.Count; ++i)
			iAddAbilCharList[i].Clear();

		CalcTotalPercent();
		CalcAllCharPercent();
	}

	//---- Ability Add Function -------
	public int InsertAbilAdd(float fpercent){
		// Scales to points, then adds 0.9 before the truncating cast, so any fractional part above
		// 0.1 rounds up. Example: 0.155 becomes 15.5 + 0.9 = 16.4, stored as 16; 0.3 becomes 30.9,
		// stored as 30. Casts truncate toward zero, so -0.15 becomes -14.1, stored as -14.
		iAddAbilList.Add(((int)(fpercent*I_MAX_VALUE + 0.9f)));
		CalcTotalPercent();
		return iAddAbilList.Count-1;
	}
	public void AlterAbilAdd(int index, float fpercent){
		if(index < 0 || index >= iAddAbilList.Count) return;
		iAddAbilList[index] = ((int)(fpercent*I_MAX_VALUE + 0.9f));
		CalcTotalPercent();
	}
	public int InsertBootyAdd(float fpercent){
		iAddBootyList.Add((int)(fpercent*I_MAX_VALUE + 0.9f));
		CalcTotalPercent();
		return iAddBootyList.Count-1;
	}
	public void AlterBootyAdd(int index, float fpercent){
		if(index < 0 || index >= iAddBootyList.Count) return;
		iAddBootyList[index] = ((int)(fpercent*I_MAX_VALUE + 0.9f));
		CalcTotalPercent();
	}
	//---- Character Add Function -------
	public int InsertAbilCharAdd(int icharindex, float fpercent){
		if(icharindex >= iMaxChar)
			iMaxChar = icharindex+1;
		while(iTotalCharPerList.Count<iMaxChar){
			iTotalCharPerList.Add(0);
			iAddAbilCharList.Add(new List<int>());
		}
		iAddAbilCharList[icharindex].Add((int)(fpercent*I_MAX_VALUE + 0.9f));
		CalcCharPercent(icharindex);
		return iAddAbilCharList[icharindex].Count-1;
	}
	public void AlterAbilCharAdd(int icharindex, int index, float fpercent){
		if(index < 0) return;
		if(icharindex >= iMaxChar)
			iMaxChar = icharindex+1;
		while(iTotalCharPerList.Count<iMaxChar){
			iTotalCharPerList.Add(0);
			iAddAbilCharList.Add(new List<int>());
		}
		if(index >= iAddAbilCharList[icharindex].Count) return;

		iAddAbilCharList[icharindex][index] = ((int)(fpercent*I_MAX_VALUE + 0.9f));
		CalcCharPercent(icharindex);
	}
	
	//---- Cal Total Percent Function -------
	void CalcTotalPercent()
	{
		// Integer sum of both lists, in points, with no base added.
		int iTotal = 0;
		iTotalPercentAbil=0;
		for(int i=0; i<iAddAbilList.Count; ++i)
			iTotalPercentAbil += iAddAbilList[i];
		iTotal += iTotalPercentAbil;
		
		iTotalPercentBooty=0;
		for(int i=0; i<iAddBootyList.Count; ++i)
			iTotalPercentBooty += iAddBootyList[i];
		iTotal += iTotalPercentBooty;
		
		iTotalPercent = iTotal;
		if(charMgr != null)
			charMgr.ReInitCharAvoidRate();
	}
	//---- Cal Total Percent(all Char) Function -------
	void CalcAllCharPercent()
	{
		while(iTotalCharPerList.Count < iMaxChar)
			iTotalCharPerList.Add(0);
		for(int i = 0; i<iMaxChar; ++i)
		{
			iTotalCharPerList[i] = 0;
			if(iAddAbilCharList.Count>i)
				for(int j=0; j<iAddAbilCharList[i].Count; ++j)
					iTotalCharPerList[i] += iAddAbilCharList[i][j];
		}
		if(charMgr != null)
			charMgr.ReInitCharAvoidRate();
	}
	//---- Cal Total Percent of Character Function -------
	void CalcCharPercent(int icharindex)
	{
		if(icharindex >= iMaxChar)
			iMaxChar = icharindex+1;
		while(iTotalCharPerList.Count < iMaxChar){
			iTotalCharPerList.Add(0);
			iAddAbilCharList.Add(new List<int>());
		}
		iTotalCharPerList[icharindex] = 0;
		if(iAddAbilCharList.Count>icharindex)
			for(int i=0; i<iAddAbilCharList[icharindex].Count; ++i)
				iTotalCharPerList[icharindex] += iAddAbilCharList[icharindex][i];
		if(charMgr != null)
			charMgr.ReInitCharAvoidRate(icharindex);
	}

	//---- Get function ---------
	public int GetTotalPercentAbil()
	{
		return iTotalPercentAbil;
	}
	public int GetTotalPercentBooty()
	{
		return iTotalPercentBooty;
	}
	
	public int GetTotalPercent()
	{
		return iTotalPercent;
	}
	//Total + Char Add Percent
	public int GetTotalPercent(int icharindex, int icharbase)
	{
		if(icharindex < 0 || icharindex >= iMaxChar)
			return GetTotalPercent()+icharbase;

		return GetTotalPercent()+iTotalCharPerList[icharindex]+icharbase;
	}

	/// <summary>
	/// Rolls a whole number from 0 to 99, because the integer Random.Range excludes its maximum,
	/// and succeeds when the roll is below base + character points. A result of 30 succeeds on 30
	/// of 100 rolls. A result of 0 or less never succeeds, and 100 or more always succeeds. The
	/// global ability and booty points are not part of this sum.
	/// </summary>
	public bool IsWithinBound(int icharindex, int icharbase)
	{
		if(icharindex < 0 || icharindex >= iMaxChar){
			return IsWithinBound(icharbase);
		}
		int iresult = icharbase+iTotalCharPerList[icharindex];
		return (UnityEngine.Random.Range(0, I_MAX_VALUE) < iresult);
	}

	/// <summary>
	/// Same roll against a bound the caller supplies directly, for example from GetTotalPercent.
	/// </summary>
	public bool IsWithinBound(int ibound)
	{
		return (UnityEngine.Random.Range(0, I_MAX_VALUE) < ibound);
	}
}

//================================
// AbilityMgr of Time
//================================
public class ATimeMgr : Singleton<ATimeMgr>
{
	/// <summary>
	/// Same layout as ARangeMgr, but its recomputes notify charMgr's speed refresh.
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
	public ATimeMgr()
	{
		fAddAbilList = new List<float>();
		fAddBootyList = new List<float>();
		fAddAbilCharList = new List<List<float> >();
		fTotalCharPerList = new List<float>();
	}

	public void ResetAll()
	{
		fAddAbilList.Clear();
		fAddBootyList.Clear();
		for(int i=0; i<fAddAbilCharList.Count; ++i)
			fAddAbilCharList[i].Clear();

		CalcTotalPercent();
		CalcAllCharPercent();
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
		if(icharindex >= iMaxChar)
			iMaxChar = icharindex+1;
		while(fTotalCharPerList.Count<iMaxChar){
			fTotalCharPerList.Add(0);
			fAddAbilCharList.Add(new List<float>());
		}
		fAddAbilCharList[icharindex].Add(fpercent);
		CalcCharPercent(icharindex);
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
		if(index >= fAddAbilCharList[icharindex].Count) return;

		fAddAbilCharList[icharindex][index] = fpercent;
		CalcCharPercent(icharindex);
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
		if(charMgr != null)
			charMgr.ReInitCharSpd();
	}
	//---- Cal Total Percent(all Char) Function -------
	void CalcAllCharPercent()
	{
		while(fTotalCharPerList.Count < iMaxChar)
			fTotalCharPerList.Add(0);
		for(int i = 0; i<iMaxChar; ++i)
		{
			fTotalCharPerList[i] = 0;
			if(fAddAbilCharList.Count>i)
				for(int j=0; j<fAddAbilCharList[i].Count; ++j)
					fTotalCharPerList[i] += fAddAbilCharList[i][j];
		}
		if(charMgr != null)
			charMgr.ReInitCharSpd();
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
		fTotalCharPerList[icharindex] = 0;
		if(fAddAbilCharList.Count>icharindex)
			for(int i=0; i<fAddAbilCharList[icharindex].Count; ++i)
				fTotalCharPerList[icharindex] += fAddAbilCharList[icharindex][i];
		if(charMgr != null)
			charMgr.ReInitCharSpd(icharindex);
	}

	//---- Get function ---------
	public float GetTotalPercentAbil()
	{
		return fTotalPercentAbil;
	}
	public float GetTotalPercentBooty()
	{
		return fTotalPercentBooty;
	}
	
	public float GetTotalPercent()
	{
		return fTotalPercent;
	}
	//Total + Char Add Percent
	public float GetTotalPercent(int icharindex)
	{
		// Falls back to the global total for an unknown or negative character index.
		if(icharindex < 0 || icharindex >= iMaxChar)
			return GetTotalPercent();

		return GetTotalPercent()+fTotalCharPerList[icharindex];
	}

	/// <summary>
	/// Reciprocal of the combined total. Example: a total of 1.25 gives 0.8, so a larger bonus
	/// gives a smaller factor. A total of exactly 0 gives float infinity rather than an exception.
	/// </summary>
	public float GetDecPercent(int icharindex)
	{
		return 1.0f/GetTotalPercent(icharindex);
	}
}

//================================
// AbilityMgr of ArtfPoint
//================================
public class ArtfPointMgr : Singleton<ArtfPointMgr>
{
	/// <summary>
	/// Factor applied to the whole total while the boost flag is set.
	/// </summary>
	protected const float F_BoostMul = 2.0f;

	


	//Total Percent
	protected bool bBoost = false;
	protected float fAddShopAll = 0;
	protected List<float> fAddAbilList = null;
	protected List<float> fAddBootyList = null;

	protected float fTotalPercent = 1.0f;
	protected float fTotalPercentAbil = 0;
	protected float fTotalPercentBooty = 0;

	public ArtfPointMgr()
	{
		fAddAbilList = new List<float>();
		fAddBootyList = new List<float>();
	}

	public void ResetAll()
	{
		fAddShopAll = 0;
		fAddAbilList.Clear();
		fAddBootyList.Clear();
		// Clears the boost and the shop bonus as well as the lists, so the total goes back to 1.0.
		bBoost = false;
		CalcTotalPercent();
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
		// Replaces the shop bonus rather than adding to it. The int-by-long product is divided as
		// a float, so 3 purchases at 5 each give 15 / 100 = 0.15.
		fAddShopAll = ibuycount*iaddper/100.0f;
		CalcTotalPercent();
	}
	public float GetAddShopAll(){
		return fAddShopAll;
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
		// Order matters: base, ability, booty and shop are summed first, and the boost then
		// multiplies the whole sum, base included. Example: 1 + 0.3 + 0.05 + 0.15 = 1.5, doubled
		// to 3.0 with the boost on.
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

		//Artifact boost
		if(bBoost)
			fTotal *= F_BoostMul;

		fTotalPercent = fTotal;
	}

	//---- Get function ---------
	public float GetTotalPercentAbil()
	{
		return fTotalPercentAbil;
	}
	public float GetTotalPercentBooty()
	{
		return fTotalPercentBooty;
	}
	
	public float GetTotalPercent()
	{
		return fTotalPercent;
	}
}

//================================
// AbilityMgr of Subjugation Power
//================================
public class CPowMgr : Singleton<CPowMgr>
{
	/// <summary>
	/// Same per-character layout as ARangeMgr. The global total has no base of 1, and the character
	/// getter takes an extra base value from the caller.
	/// </summary>
	protected int	 iMaxChar = 0;
	protected List<float> fTotalCharPerList = null;
	protected List<float> fAddAbilList = null;
	protected List<float> fAddBootyList = null;
	protected List<List<float >  > fAddAbilCharList = null;//first list is charIndex, so it is fAddAbilCharList[x][y]
	
	/// <summary>
	/// Starts at 0 rather than 1.0 because this manager's totals are additive values, not a
	/// multiplier base.
	/// </summary>
	protected float fTotalPercent = 0;
	protected float fTotalPercentAbil = 0;
	protected float fTotalPercentBooty = 0;
	
	public CharMgr charMgr = null;
	public CPowMgr()
	{
		fAddAbilList = new List<float>();
		fAddBootyList = new List<float>();
		fAddAbilCharList = new List<List<float> >();
		fTotalCharPerList = new List<float>();
	}

	public void ResetAll()
	{
		fAddAbilList.Clear();
		fAddBootyList.Clear();
		for(int i=0; i<fAddAbilCharList.Count; ++i)
			fAddAbilCharList[i].Clear();

		CalcTotalPercent();
		CalcAllCharPercent();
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
		if(icharindex >= iMaxChar)
			iMaxChar = icharindex+1;
		while(fTotalCharPerList.Count<iMaxChar){
			fTotalCharPerList.Add(0);
			fAddAbilCharList.Add(new List<float>());
		}
		fAddAbilCharList[icharindex].Add(fpercent);
		CalcCharPercent(icharindex);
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
		if(index >= fAddAbilCharList[icharindex].Count) return;

		fAddAbilCharList[icharindex][index] = fpercent;
		CalcCharPercent(icharindex);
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
		
		// The small constant goes only into fTotalPercent; the ability and booty getters still
		// return the plain sums.
		fTotal += 0.00001f;//temporal
		fTotalPercent = fTotal;
		if(charMgr != null)
			charMgr.ReInitCharCrtPow();
	}
	//---- Cal Total Percent(all Char) Function -------
	void CalcAllCharPercent()
	{
		while(fTotalCharPerList.Count < iMaxChar)
			fTotalCharPerList.Add(0);
		for(int i = 0; i<iMaxChar; ++i)
		{
			fTotalCharPerList[i] = 0;
			if(fAddAbilCharList.Count>i)
				for(int j=0; j<fAddAbilCharList[i].Count; ++j)
					fTotalCharPerList[i] += fAddAbilCharList[i][j];
		}
		if(charMgr != null)
			charMgr.ReInitCharCrtPow();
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
		fTotalCharPerList[icharindex] = 0;
		if(fAddAbilCharList.Count>icharindex)
			for(int i=0; i<fAddAbilCharList[icharindex].Count; ++i)
				fTotalCharPerList[icharindex] += fAddAbilCharList[icharindex][i];
		if(charMgr != null)
			charMgr.ReInitCharCrtPow(icharindex);
	}

	//---- Get function ---------
	public float GetTotalPercentAbil()
	{
		return fTotalPercentAbil;
	}
	public float GetTotalPercentBooty()
	{
		return fTotalPercentBooty;
	}
	
	public float GetTotalPercent()
	{
		return fTotalPercent;
	}
	//Total + Char Add Percent
	public float GetTotalPercent(int icharindex, float fcharbase)
	{
		if(icharindex < 0 || icharindex >= iMaxChar)
			return GetTotalPercent()+fcharbase;

		return GetTotalPercent()+fTotalCharPerList[icharindex]+fcharbase;
	}
}

//================================
// AbilityMgr of Price
//================================
public class CPriceMgr : Singleton<CPriceMgr>
{
	/// <summary>
	/// Global lists only; Price has no per-character entries.
	/// </summary>
	protected List<float> fAddAbilList = null;
	protected List<float> fAddBootyList = null;
	
	protected float fTotalPercent = 1.0f;
	protected float fTotalPercentAbil = 0;
	protected float fTotalPercentBooty = 0;
	
	public CharMgr charMgr = null;
	public CPriceMgr()
	{
		fAddAbilList = new List<float>();
		fAddBootyList = new List<float>();
	}

	public void ResetAll()
	{
		fAddAbilList.Clear();
		fAddBootyList.Clear();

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
		// Same 1 + ability + booty formula as the range total; the result feeds GetDecPercent.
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
		if(charMgr != null)
			charMgr.ReInitCharPrice();
	}

	//---- Get function ---------
	public float GetTotalPercentAbil()
	{
		return fTotalPercentAbil;
	}
	public float GetTotalPercentBooty()
	{
		return fTotalPercentBooty;
	}
	
	public float GetTotalPercent()
	{
		return fTotalPercent;
	}

	/// <summary>
	/// Reciprocal of the price total. Example: a total of 1.25 returns 0.8; a total of 2.0 returns
	/// 0.5.
	/// </summary>
	public float GetDecPercent()
	{
		return 1.0f/GetTotalPercent();
	}
}
