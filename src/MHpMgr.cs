using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Sums healing-speed fractions onto a base of 1.
/// </summary>
public class MHpMgr : Singleton<MHpMgr> {
	protected	List<float>	fAddAbilList;
	protected	List<float>	fAddBootyList;
	protected	float		fTotalPercentAbil;
	protected	float		fTotalPercentBooty;
	protected	float		fTotalPercent = 1.0f;

	public MHpMgr() {
		fAddAbilList		= new List<float>();
		fAddBootyList		= new List<float>();
	}

	// called by mhptool - gamestart, continue, exit
	public void		ResetAll() {
		// ability
		fAddAbilList.Clear();
		// booty
		fAddBootyList.Clear();

		CalcTotalPercent();
	}

	// called by mhptool - equip, unequip
	// INPUT
	//	 fpercent		percent.
	// RETURN
	//	 index			index of inserted.
	public int		InsertAbilAdd( float fpercent ) {
		fAddAbilList.Add( fpercent );
		CalcTotalPercent();
		return fAddAbilList.Count - 1;
	}

	// called by mhptool - upgrade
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

	// called by mhptool - equip, unequip
	// INPUT
	//	 fpercent		percent.
	// RETURN
	//	 index			index of inserted.
	public int		InsertBootyAdd( float fpercent ) {
		fAddBootyList.Add( fpercent );
		CalcTotalPercent();
		return fAddBootyList.Count - 1;
	}

	// called by mhptool - upgrade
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

	// called by research
	public void		CalcTotalPercent() {
		// Starts at 1 so with no bonuses the speed is unchanged; upgrades 0.25 plus loot 0.25 give
		// 1.5.
		float	fResult	= 1.0f;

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
	// rate per unit time
	public float	GetDecPercent() {
		// Returns the time per unit of healing: at 1.5 this is about 0.667. Bonuses summing to -1
		// would divide by zero.
		return 1.0f / GetTotalPercent();
	}
}
