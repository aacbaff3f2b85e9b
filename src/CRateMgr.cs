using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Totals crit-hit chance bonuses from upgrades and loot, plus per-character upgrade bonuses, as
/// whole percent points, and rolls hits against them.
/// </summary>
public class CRateMgr : Singleton<CRateMgr> {
	protected	const int	I_MAX_VALUE = 100;

	// 0 ~ 100
	protected	int					iMaxChar;
	protected	List<int>			iTotalCharPerList;
	protected	List<int>			iAddAbilList;
	protected	List<int>			iAddBootyList;
	protected	List<List<int>>		iAddAbilCharList;

	protected	int					iTotalPercent;
	protected	int					iTotalPercentAbil;
	protected	int					iTotalPercentBooty;

	public		CharMgr				charMgr;

	public	CRateMgr() {
		// regular ability
		iAddAbilList	= new List<int>();
		// booty
		iAddBootyList	= new List<int>();
		// ability to specific char
		iAddAbilCharList	= new List<List<int>>();
		// total to specific char
		iTotalCharPerList	= new List<int>();
	}

	// called by AbilCrtTool - gamestart, continue, exit
	public void ResetAll() {
		// ability regularly
		iAddAbilList.Clear();
		// booty
		iAddBootyList.Clear();
		// ability to specific char
		for ( int i = 0; i < iAddAbilCharList.Count; i++ ) {
			// Per-character lists are emptied but kept, so iMaxChar and the list count stay as
			// they were.
			iAddAbilCharList[i].Clear();
		}
		CalcTotalPercent();
		CalcAllCharPercent();
	}

	// called by AbilCrtTool - equip, unequip
	// INPUT
	//	 fpercent		abilcrt percent.
	// RETURN
	//	 index			index of inserted.
	public int		InsertAbilAdd( float fpercent ) {
		// Stores the fraction as whole points, rounding up unless the fraction is under 0.001
		// above a whole point: 0.05 gives 5, 0.051 gives 5, 0.055 gives 6.
		iAddAbilList.Add( (int)(fpercent * 100 + 0.9f) );
		CalcTotalPercent();
		// The returned index is the handle for AlterAbilAdd; entries are never removed except by
		// ResetAll, so handles stay valid until then.
		return iAddAbilList.Count - 1;
	}

	// called by AbilCrtTool - upgrade
	// INPUT
	//	 index			index of the percent.
	//	 fpercent		abilcrt percent.
	public void		AlterAbilAdd( int index, float fpercent ) {
		if ( index < 0 || index >= iAddAbilList.Count ) {
			return;
		}
		iAddAbilList[index]	= (int)(fpercent * 100 + 0.9f);
		CalcTotalPercent();
	}

	// called by AbilCrtTool - equip, unequip
	// INPUT
	//	 fpercent		abilcrt percent.
	// RETURN
	//	 index			index of inserted.
	public int		InsertBootyAdd( float fpercent ) {
		iAddBootyList.Add( (int)(fpercent * 100 + 0.9f) );
		CalcTotalPercent();
		return iAddBootyList.Count - 1;
	}

	// called by AbilCrtTool - upgrade
	// INPUT
	//	 index			index of the percent.
	//	 fpercent		abilcrt percent.
	public void		AlterBootyAdd( int index, float fpercent ) {
		if ( index < 0 || index >= iAddBootyList.Count ) {
			return;
		}
		iAddBootyList[index]	= (int)(fpercent * 100 + 0.9f);
		CalcTotalPercent();
	}

	// called by AbilCrtTool - equip, unequip
	// INPUT
	//	 iCharIndex		index of character. 0 ~ 3
	//	 fpercent		abilcrt percent.
	// RETURN
	//	 index			index of inserted.
	public int		InsertAbilCharAdd( int icharindex, float fpercent ) {
		// The character index may exceed any seen before; both per-character lists then grow
		// together so they share one length.
		if ( icharindex >= iMaxChar ) {
			// resize
			iMaxChar	= icharindex + 1;
		}
		while ( iTotalCharPerList.Count < iMaxChar ) {
			iTotalCharPerList.Add( 0 );
			iAddAbilCharList.Add( new List<int>() );
		}

		// A negative character index is not guarded here and would throw on the list access.
		iAddAbilCharList[icharindex].Add( (int)(fpercent * 100 + 0.9f) );
		CalcCharPercent( icharindex );
		return iAddAbilCharList[icharindex].Count - 1;
	}

	// called by AbilCrtTool - equip, unequip
	// INPUT
	//	 iCharIndex		index of character. 0 ~ 3
	//	 index			index of the percent.
	//	 fpercent		abilcrt percent.
	public void		AlterAbilCharAdd( int icharindex, int index, float fpercent ) {
		if ( index < 0 ) {
			return;
		}
		if ( icharindex >= iMaxChar ) {
			// resize
			iMaxChar	= icharindex + 1;
		}
		while ( iTotalCharPerList.Count < iMaxChar ) {
			iTotalCharPerList.Add( 0 );
			iAddAbilCharList.Add( new List<int>() );
		}
		// Growing happens before this check, so an out-of-range alter still extends the
		// per-character lists.
		if ( index >= iAddAbilCharList[icharindex].Count ) {
			return;
		}
		iAddAbilCharList[icharindex][index]	= (int)(fpercent * 100 + 0.9f);
		CalcCharPercent( icharindex );
	}

	private void		CalcTotalPercent() {
		int		iResult		= 0;

		iTotalPercentAbil	= 0;
		for ( int i = 0; i < iAddAbilList.Count; i++ ) {
			iTotalPercentAbil	+= iAddAbilList[i];
		}
		iResult	+= iTotalPercentAbil;

		iTotalPercentBooty	= 0;
		for ( int i = 0; i < iAddBootyList.Count; i++ ) {
			iTotalPercentBooty	+= iAddBootyList[i];
		}
		iResult	+= iTotalPercentBooty;

		iTotalPercent	= iResult;
		// charMgr is optional; when unset the totals still update but no character is refreshed.
		if ( charMgr != null ) {
			charMgr.ReInitCharCrtRate();
		}
	}

	private	void	CalcAllCharPercent() {
		while ( iTotalCharPerList.Count < iMaxChar ) {
			iTotalCharPerList.Add( 0 );
		}

		for ( int j=0; j<iMaxChar; j++ ) {
			iTotalCharPerList[j]	= 0;
			if ( iAddAbilCharList.Count > j ) {
				for ( int i = 0; i < iAddAbilCharList[j].Count; i++ ) {
					iTotalCharPerList[j]	+= iAddAbilCharList[j][i];
				}
			}
		}

		if ( charMgr != null ) {
			charMgr.ReInitCharCrtRate();
		}
	}

	private	void	CalcCharPercent( int icharindex ) {
		if ( icharindex >= iMaxChar ) {
			// resize
			iMaxChar	= icharindex + 1;
		}
		while ( iTotalCharPerList.Count < iMaxChar ) {
			iTotalCharPerList.Add( 0 );
			iAddAbilCharList.Add( new List<int>() );
		}

		iTotalCharPerList[icharindex]	= 0;
		if ( iAddAbilCharList.Count > icharindex ) {
			for ( int i = 0; i < iAddAbilCharList[icharindex].Count; i++ ) {
				iTotalCharPerList[icharindex]	+= iAddAbilCharList[icharindex][i];
			}
		}

		if ( charMgr != null ) {
			charMgr.ReInitCharCrtRate( icharindex );
		}
	}

	public int		GetTotalPercentAbil() {
		return iTotalPercentAbil;
	}
	public int		GetTotalPercentBooty() {
		return iTotalPercentBooty;
	}
	public int		GetTotalPercent() {
		return iTotalPercent;
	}

	/// <summary>
	/// Characters outside the known range get only the shared total plus their base, with no
	/// per-character bonus.
	/// </summary>
	public int		GetTotalPercent( int icharindex, int icharbase ) {
		if ( icharindex < 0 || icharindex >= iMaxChar ) {
			return GetTotalPercent() + icharbase;
		}
		return GetTotalPercent() + iTotalCharPerList[icharindex] + icharbase;
	}

	public bool		IsWithinBound( int icharindex, int icharbase ) {
		// 플레이어의 캐릭터용
		if ( icharindex < 0 || icharindex >= iMaxChar ) {
			return IsWithinBound( GetTotalPercent( icharindex, icharbase ) );
		}

		int		iResult		= GetTotalPercent( icharindex, icharbase );

		// Random.Range with ints excludes the upper bound, so the roll is 0 to 99 and a total of
		// 100 or more always hits; 0 or less never hits.
		if ( Random.Range( 0, I_MAX_VALUE ) >= iResult ) {
			return false;
		}
		return true;
	}
	public bool		IsWithinBound( int ibound ) {
		if ( Random.Range( 0, I_MAX_VALUE ) >= ibound ) {
			return false;
		}
		return true;
	}
}
