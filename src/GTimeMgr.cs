using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sums game-speed bonuses onto a base time scale and writes Time.timeScale, and keeps a separate
/// chance from the highest active upgrade.
/// </summary>
public class GTimeMgr : Singleton<GTimeMgr> {
	protected	const int	I_MAX_VALUE = 100;
	protected	const float	BASE_SCALE = 1.3f;
	public		const float	TimeScale1 = 0;
	public		const float	TimeScale2 = 0.5f;
	public		const float	TimeScale3 = 0.9f;
	public		const float	TimeScale5 = 1.4f;
	
	
	protected	bool		bTimeOn = true;
	// 맨 처음에 곱해지는 부분
	protected	float		fTotalPercent = BASE_SCALE;
	/// <summary>
	/// Starting time scale used while bAbil5 is on; CalcAbil5Percent resets it to this and adds the
	/// upgrade and loot totals.
	/// </summary>
	protected	float		fTotalPercentAbil5 = 2.6999998f;
	protected	float		fTotalPercentBase = BASE_SCALE + 0 + 0;


	protected	bool		bAbil5;
	protected 	List<int>	iAddAbilList;
	protected 	List<bool>	bAvailAbilList;
	protected	int			iAddAbilHighest;

	protected	List<float>	fAddAbilList;
	protected	List<float>	fAddBootyList;
	protected	int			iTotalPercent;
	protected	float		fTotalPercentAbil;
	protected	float		fTotalPercentBooty;

	protected	float		fAddShopAll;

	public	GTimeMgr() {
		// percent
		iAddAbilList		= new List<int>();
		// available
		bAvailAbilList		= new List<bool>();

		// ability
		fAddAbilList		= new List<float>();
		// booty
		fAddBootyList		= new List<float>();
	}

	// called by GTimeTool - gamestart, continue, exit
	public void ResetAll() {
		bAbil5				= false;
		iAddAbilHighest		= 0;
		fAddShopAll			= 0;

		// percent
		iAddAbilList.Clear();
		// available
		bAvailAbilList.Clear();

		// ability
		fAddAbilList.Clear();
		// booty
		fAddBootyList.Clear();

		CalcTotalPercent();
		CalcTotalPercentRate();
	}

	public bool		GetTimeOn() {
		return bTimeOn;
	}
	// if possible, use this rather than direct timescale.
	public void		SetTimeOn(bool bable) {
		bTimeOn = bable;
		// A zero time scale means paused, so changing the speed setting never unpauses the game.
		if ( Time.timeScale > 0 ) {
			if ( bTimeOn ) {
				if ( bAbil5 ) {
					Time.timeScale = fTotalPercentAbil5;
				}
				else {
					Time.timeScale = fTotalPercent;
				}
			}
			else {
				// With speed off the scale still keeps upgrade and loot bonuses, only the shop
				// bonus is left out.
				Time.timeScale = fTotalPercentBase;
			}
		}
	}

	public bool		GetAbil5() {
		return bAbil5;
	}
	public void		SetAbil5(bool bable) {
		bAbil5	= bable;
		CalcAbil5Percent();
	}

	// called by timetool - equip, unequip
	// INPUT
	//	 fpercent		percent.
	// RETURN
	//	 index			index of inserted.
	public int		InsertAbilAddRate( float fpercent ) {
		// New entries start unavailable, so they add nothing to the chance until AlterAvailAbil
		// marks them.
		iAddAbilList.Add( (int)(fpercent * 100 + 0.9f) );
		bAvailAbilList.Add( false );
		return iAddAbilList.Count - 1;
	}

	// called by timetool - upgrade
	// INPUT
	//	 index			index of the percent.
	//	 fpercent		percent.
	public void		AlterAbilAddRate(int index, float fpercent) {
		if ( index < 0 || index >= iAddAbilList.Count ) {
			return;
		}
		// Rounds with 0.4 here but 0.9 on insert, so an upgrade can store a value one point lower
		// than the same fraction inserted.
		iAddAbilList[index]	= (int)(fpercent * 100 + 0.4f);
		// Only raises the highest value; lowering an entry leaves the old highest in place until
		// ResetAvailAbil.
		if ( bAvailAbilList[index] )
		if ( iAddAbilList[index] > iAddAbilHighest ) {
			iAddAbilHighest	= iAddAbilList[index];
			CalcTotalPercentRate();
		}
	}

	// called by prebattlecierto - available
	// INPUT
	//	 index			index of the percent.
	//	 bavail			available.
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

	// called by prebattlecierto - notavailable
	public void		ResetAvailAbil() {
		// Clears every availability flag and drops the chance to 0 before the next battle marks
		// entries again.
		iAddAbilHighest	= 0;
		for ( int i = bAvailAbilList.Count-1; i >= 0; --i ) {
			if ( bAvailAbilList[i] ) {
				bAvailAbilList[i]	= false;
			}
		}
		CalcTotalPercentRate();
	}

	// called by timetool - equip, unequip
	// INPUT
	//	 fpercent		percent.
	// RETURN
	//	 index			index of inserted.
	public int		InsertAbilAdd( float fpercent ) {
		fAddAbilList.Add( fpercent );
		CalcTotalPercent();
		return fAddAbilList.Count - 1;
	}

	// called by timetool - upgrade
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

	// called by timetool - equip, unequip
	// INPUT
	//	 fpercent		percent.
	// RETURN
	//	 index			index of inserted.
	public int		InsertBootyAdd( float fpercent ) {
		fAddBootyList.Add( fpercent );
		CalcTotalPercent();
		return fAddBootyList.Count - 1;
	}

	// called by timetool - upgrade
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

	// called by timetool - buy
	// INPUT
	//	 fpercent		percent.
	public void		AlterShopAdd( float fpercent ) {
		fAddShopAll	= fpercent;
		CalcTotalPercent();
	}
	public int		GetAddShopAll() {
		return (int)(fAddShopAll*100);
	}

	// called after useing data value of Ability
	public void		CalcTotalPercentRate() {
		int		iResult	= 0;

		// regular 
		iResult	+= iAddAbilHighest;
		iTotalPercent		= iResult;
	}
	public int	GetTotalPercentRate() {
		return iTotalPercent;
	}
	public bool		IsWithinBound() {
		// The roll is 0 to 99, so a highest value of 100 or more always succeeds and 0 never does.
		if ( Random.Range(0, I_MAX_VALUE) >= GetTotalPercentRate() ) {
			return  false;
		}
		return true;
	}



	// called by timetool - upgrade, buy
	public void		CalcAbil5Percent() {
		fTotalPercentAbil5	= 2.6999998f;
		fTotalPercentAbil5	+= fTotalPercentAbil;	// ablity
		fTotalPercentAbil5	+= fTotalPercentBooty;	// booty

		if ( Time.timeScale > 0 ) {
			if ( bTimeOn ) {
				if ( bAbil5 ) {
					Time.timeScale = fTotalPercentAbil5;
				}
				else {
					Time.timeScale = fTotalPercent;
				}
			}
			else {
				Time.timeScale = fTotalPercentBase;
			}
		}
	}

	// called by timetool - upgrade, buy
	public void		CalcTotalPercent() {
		// With BASE_SCALE 1.3, upgrades 0.2, loot 0.1 and shop 0.4, the full scale is 2.0 and the
		// speed-off scale 1.6.
		float	fResult	= BASE_SCALE;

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
		fTotalPercentBase	= BASE_SCALE + fTotalPercentAbil + fTotalPercentBooty;
		// Must run last so the bAbil5 scale uses the totals just computed and Time.timeScale gets
		// the new value.
		CalcAbil5Percent();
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

	// called by rootmenu, prebattlecierto - loading
	public void	PauseTime() {
		// Zero pauses; the other setters then leave the scale alone until ResumeTime or ResetTime.
		Time.timeScale = TimeScale1;
	}

	// called by helps - tes
	public void	ResumeTime() {
		// Unlike SetTimeOn, this writes the scale even when paused, so it is the way to leave a
		// pause.
		if ( bTimeOn ) {
			if ( bAbil5 ) {
				Time.timeScale = fTotalPercentAbil5;
			}
			else {
				Time.timeScale = fTotalPercent;
			}
		}
		else {
			Time.timeScale = fTotalPercentBase;
		}
	}

	// called by rootmenu - startback
	public void	ResetTime() {
		if ( bTimeOn ) {
			if ( bAbil5 ) {
				Time.timeScale = fTotalPercentAbil5;
			}
			else {
				Time.timeScale = fTotalPercent;
			}
		}
		else {
			Time.timeScale = fTotalPercentBase;
		}
	}
}
