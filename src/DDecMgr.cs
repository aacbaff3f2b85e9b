/*
 * Keeps, per character slot, a list of fractional additions and a cached sum for each slot.
 * InsertAbilCharAdd returns a position that AlterAbilCharAdd later uses to overwrite that entry.
 * Each change recomputes the slot's sum and, when charMgr is set, calls ReInitCharDamDec on it.
 * ResetAll empties every slot but keeps the slot count, so every sum drops to zero. GetDecPercent
 * turns base plus sum into a multiplier of one minus that fraction.
 */
using UnityEngine;
using System.Collections.Generic;

public class DDecMgr : Singleton<DDecMgr> {
	protected	int					iMaxChar;
	protected	List<float>			fTotalCharPerList;
	protected	List<List<float>>	fAddAbilCharList;

	public		CharMgr				charMgr;

	public	DDecMgr() {
		// ability to specific char
		fAddAbilCharList	= new List<List<float>>();
		// total to specific char
		fTotalCharPerList	= new List<float>();
	}

	// called by AbilDecTool - gamestart, continue, exit
	public void ResetAll() {
		// ability to specific char
		for ( int i = 0; i < fAddAbilCharList.Count; i++ ) {
			fAddAbilCharList[i].Clear();
		}
		CalcAllCharPercent();
	}

	// called by AbilDecTool - equip, unequip
	// INPUT
	//	 iCharIndex		index of character. 0 ~ 3
	//	 fpercent		abildec percent.
	// RETURN
	//	 index			index of inserted.
	public int		InsertAbilCharAdd( int icharindex, float fpercent ) {
		// Slots grow on demand: index 2 with iMaxChar 0 creates three empty slots, each with a
		// zero total.
		if ( icharindex >= iMaxChar ) {
			// resize
			iMaxChar	= icharindex + 1;
		}
		while ( fTotalCharPerList.Count < iMaxChar ) {
			fTotalCharPerList.Add( 0 );
			fAddAbilCharList.Add( new List<float>() );
		}

		fAddAbilCharList[icharindex].Add( fpercent );
		CalcCharPercent( icharindex );
		return fAddAbilCharList[icharindex].Count - 1;
	}

	// called by AbilDecTool - equip, unequip
	// INPUT
	//	 iCharIndex		index of character. 0 ~ 3
	//	 index			index of the percent.
	//	 fpercent		abildec percent.
	public void		AlterAbilCharAdd( int icharindex, int index, float fpercent ) {
		// An entry index past the slot's list is ignored silently, but only after the slot lists
		// have been grown.
		if ( index < 0 ) {
			return;
		}
		if ( icharindex >= iMaxChar ) {
			// resize
			iMaxChar	= icharindex + 1;
		}
		while ( fTotalCharPerList.Count < iMaxChar ) {
			fTotalCharPerList.Add( 0 );
			fAddAbilCharList.Add( new List<float>() );
		}
		if ( index >= fAddAbilCharList[icharindex].Count ) {
			return;
		}
		fAddAbilCharList[icharindex][index]	= fpercent;
		CalcCharPercent( icharindex );
	}

	private	void	CalcAllCharPercent() {
		while ( fTotalCharPerList.Count < iMaxChar ) {
			fTotalCharPerList.Add( 0 );
		}

		for ( int j=0; j<iMaxChar; j++ ) {
			fTotalCharPerList[j]	= 0;
			// CalcAllCharPercent grows only the totals list, so this check stops the sum from
			// reading a slot the entry list lacks.
			if ( fAddAbilCharList.Count > j ) {
				for ( int i = 0; i < fAddAbilCharList[j].Count; i++ ) {
					fTotalCharPerList[j] += fAddAbilCharList[j][i];
				}
			}
		}

		if ( charMgr != null ) {
			charMgr.ReInitCharDamDec();
		}
	}

	private	void	CalcCharPercent( int icharindex ) {
		if ( icharindex >= iMaxChar ) {
			// resize
			iMaxChar	= icharindex + 1;
		}
		while ( fTotalCharPerList.Count < iMaxChar ) {
			fTotalCharPerList.Add( 0 );
			fAddAbilCharList.Add( new List<float>() );
		}

		fTotalCharPerList[icharindex]	= 0;
		if ( fAddAbilCharList.Count > icharindex ) {
			for ( int i = 0; i < fAddAbilCharList[icharindex].Count; i++ ) {
				fTotalCharPerList[icharindex]	+= fAddAbilCharList[icharindex][i];
			}
		}

		if ( charMgr != null ) {
			charMgr.ReInitCharDamDec( icharindex );
		}
	}

	/// <summary>
	/// A character that is negative or beyond iMaxChar gets only its base value.
	/// </summary>
	public float	GetTotalPercent( int icharindex, float fcharbase ) {
		if ( icharindex < 0 || icharindex >= iMaxChar ) {
			return fcharbase;
		}
		return fcharbase + fTotalCharPerList[icharindex];
	}

	public float	GetDecPercent( int icharindex, float fcharbase ) {
		float	fper	= GetTotalPercent( icharindex, fcharbase );
		// Example: base 0.2 plus sum 0.3 gives 0.5, so 0.5 is returned; base 0.6 plus 0.5 reaches
		// 1.1, and the result is pinned at 0.0001 instead of zero or a negative value.
		if ( fper >= 1 ) {
			return 0.0001f;
		}
		return 1.0f - fper;
	}
}
