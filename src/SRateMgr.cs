using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Chance that a won stage skips ahead, in whole percent points: the highest upgrade among the
/// heroes in battle, plus shop and kano bonuses, doubled while the boost runs.
/// </summary>
public class SRateMgr : Singleton<SRateMgr> {
	protected	const int	I_MAX_VALUE = 100;
	protected	const int	I_BoostMul = 2;

	protected	bool		bBoost = false;
	protected 	List<int>	iAddAbilList;
	protected 	List<bool>	bAvailAbilList;
	protected	int			iAddAbilHighest;
	protected	int			iAddShopAll;
	protected	int			iAddKanoAll;
	protected	int			iTotalPercent;

	public	SRateMgr() {
		// percent
		iAddAbilList		= new List<int>();
		// available
		bAvailAbilList		= new List<bool>();
	}

	//---- Boost Function -------
	public void		SetBoost(bool boost) {
		bBoost	= boost;
		CalcTotalPercentRate();
	}
	public bool		GetBoost() {
		return bBoost;
	}

	//---- Shop Add Function -------
	public void		AlterShopAdd(int ibuycount, long iaddper) {
		// Already in whole points. Example: 2 buys at 5 give 10 points.
		iAddShopAll	= (int)(ibuycount * iaddper);
		CalcTotalPercentRate();
	}

	//---- Kano Add Function -------
	public void		AlterKanoAdd(float fvalue) {
		iAddKanoAll	= (int)(fvalue * I_MAX_VALUE + 0.9f);
		CalcTotalPercentRate();
	}
	public int		GetAddKanoAll() {
		return iAddKanoAll;
	}

	// INPUT
	//	 fpercent		percent.
	// RETURN
	//	 index			index of inserted.
	public int		InsertAbilAddRate( float fpercent ) {
		// New entries start unavailable, so they add nothing to the chance until AlterAvailAbil
		// marks them.
		iAddAbilList.Add( (int)(fpercent * I_MAX_VALUE + 0.9f) );
		bAvailAbilList.Add( false );
		return iAddAbilList.Count - 1;
	}

	// INPUT
	//	 index			index of the percent.
	//	 fpercent		percent.
	public void		AlterAbilAddRate(int index, float fpercent) {
		if ( index < 0 || index >= iAddAbilList.Count ) {
			return;
		}
		iAddAbilList[index]	= (int)(fpercent * I_MAX_VALUE + 0.9f);
		if ( bAvailAbilList[index] )
		if ( iAddAbilList[index] > iAddAbilHighest ) {
			iAddAbilHighest	= iAddAbilList[index];
			CalcTotalPercentRate();
		}
	}

	// called by battle setup - a hero with this ability is in battle
	public void		AlterAvailAbil(int index, bool bavail) {
		if ( index < 0 || index >= bAvailAbilList.Count ) {
			return;
		}
		bAvailAbilList[index]	= bavail;
		if ( bAvailAbilList[index] )
		if ( iAddAbilList[index] > iAddAbilHighest ) {
			iAddAbilHighest	= iAddAbilList[index];
			CalcTotalPercentRate();
		}
	}

	// called by battle setup - before the heroes are marked again
	public void		ResetAvailAbil() {
		iAddAbilHighest	= 0;
		for ( int i = bAvailAbilList.Count-1; i >= 0; --i ) {
			bAvailAbilList[i]	= false;
		}
		CalcTotalPercentRate();
	}

	public void		CalcTotalPercentRate() {
		int		iResult	= iAddAbilHighest;

		iResult	+= iAddShopAll;
		iResult	+= iAddKanoAll;

		if ( bBoost ) {
			iResult	*= I_BoostMul;
		}
		iTotalPercent		= iResult;
	}

	public bool		IsWithinBound() {
		// The roll is 0 to 99, so a total of 100 or more always succeeds and 0 never does.
		return ( Random.Range(0, I_MAX_VALUE) < iTotalPercent );
	}
}
