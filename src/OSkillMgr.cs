using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sums skill-power fractions from upgrades, loot and shop purchases, starting from 0.
/// </summary>
public class OSkillMgr : Singleton<OSkillMgr> {
	protected	List<float>	fAddAbilList;
	protected	List<float>	fAddBootyList;
	protected	float		fTotalPercent;
	protected	float		fTotalPercentAbil;
	protected	float		fTotalPercentBooty;

	protected	float		fAddShopAll;

	public	OSkillMgr() {
		fAddAbilList		= new List<float>();
		fAddBootyList		= new List<float>();
	}

	// called by skilltool - gamestart, continue, exit
	public void		ResetAll() {
		fAddShopAll = 0;

		// ability
		fAddAbilList.Clear();
		// booty
		fAddBootyList.Clear();

		CalcTotalPercent();
	}

	// called by studytool - equip, unequip
	// INPUT
	//	 fpercent		percent.
	// RETURN
	//	 index			index of inserted.
	public int		InsertAbilAdd( float fpercent ) {
		fAddAbilList.Add( fpercent );
		CalcTotalPercent();
		return fAddAbilList.Count - 1;
	}

	// called by studytool - upgrade
	// INPUT
	//	 index			index of the percent.
	//	 fpercent		percent.
	public void		AlterAbilAdd( int index, float fpercent ) {
		if ( index < 0 || index >= fAddAbilList.Count ) {
			return;
		}
		fAddAbilList[index]	= fpercent;
		CalcTotalPercent();
	}

	// called by studytool - equip, unequip
	// INPUT
	//	 fpercent		percent.
	// RETURN
	//	 index			index of inserted.
	public int		InsertBootyAdd( float fpercent ) {
		fAddBootyList.Add( fpercent );
		CalcTotalPercent();
		return fAddBootyList.Count - 1;
	}

	// called by studytool - upgrade
	// INPUT
	//	 index			index of the percent.
	//	 fpercent		percent.
	public void		AlterBootyAdd( int index, float fpercent ) {
		if ( index < 0 || index >= fAddBootyList.Count ) {
			return;
		}
		fAddBootyList[index]	= fpercent;
		CalcTotalPercent();
	}

	// called by studytool - buy
	// INPUT
	//	 ibuycount		count of shop.
	//	 iaddper		%, will be added.
	public void		AlterShopAdd( int ibuycount, long iaddper ) {
		// The shop bonus replaces, not adds to, the last one: 3 purchases at 5 percent give 0.15.
		fAddShopAll	= ibuycount * ((float)iaddper / 100.0f);
		CalcTotalPercent();
	}
	public int		GetAddShopAll() {
		// Converts back to whole percent by truncation, so 0.15 may read as 14 through float
		// error.
		return (int)(fAddShopAll*100);
	}

	// called by research
	public void		CalcTotalPercent() {
		float	fResult	= 0;

		fTotalPercentAbil	= 0;
		for ( int i = 0; i < fAddAbilList.Count; i++ ) {
			fTotalPercentAbil	+= fAddAbilList[i];
		}
		fResult	+= fTotalPercentAbil;

		fTotalPercentBooty	= 0;
		for ( int i = 0; i < fAddBootyList.Count; i++ ) {
			fTotalPercentBooty	+= fAddBootyList[i];
		}
		fResult	+= fTotalPercentBooty;

		fResult	+= fAddShopAll;

		fTotalPercent		= fResult;
	}

	public float	GetTotalPercentAbil() {
		return fTotalPercentAbil;
	}
	public float	GetTotalPercentBooty() {
		return fTotalPercentBooty;
	}
	public float	GetTotalPercent() {
		return fTotalPercent;
	}
}
