/*
 * Applies timed stat changes and heals to battle characters, and launches pooled skill effects.
 * The IncTarget, DecTarget, Inside and All methods, and the SetTargetHeal family, skip any slot
 * whose GameObject is inactive or whose character IsDead(), then call IncAtk, IncDef, IncSpd,
 * IncMov or SetHeal on that character. Inc methods act on the side given by iatkteam (0 for
 * friendly arrays, 1 for enemy arrays), while Dec methods negate the percentage and act on the
 * opposite side through the same Inc calls. The UseSkill methods scale a skill-table value by
 * skill level, then hand it to the first effect in a pool that is not already playing.
 */
using UnityEngine;
using System;
using ScottGarland;

public partial class BattleMgr : MonoBehaviour
{
	/// <summary>
	/// Raises defence of one character on the side named by iatkteam: 0 uses the friendly arrays, 1
	/// the enemy arrays, and any other value does nothing. The caller must pass an index below the
	/// array length, since only negatives are screened.
	/// </summary>
	public void IncTargetDef(int iatkteam, int itarget, float fpercent, float ftime)
	{
		// A negative index is treated as no target, so the call returns without touching either
		// team.
		if(itarget < 0) return;

		switch(iatkteam)
		{
		case 0:
			// Hidden or dead slots are left alone, so the buff only lands on a character that is
			// currently fighting.
			if(!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead()) return;
			arFriendlyChar[itarget].IncDef(fpercent, ftime);
			break;
		case 1:
			if(!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead()) return;
			arEnemyChar[itarget].IncDef(fpercent, ftime);
			break;
		}
	}

	/// <summary>
	/// Same flow as IncTargetDef, but calls IncSpd on the chosen character.
	/// </summary>
	public void IncTargetSpd(int iatkteam, int itarget, float fpercent, float ftime)
	{
		if(itarget < 0) return;

		switch(iatkteam)
		{
		case 0:
			if(!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead()) return;
			arFriendlyChar[itarget].IncSpd(fpercent, ftime);
			break;
		case 1:
			if(!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead()) return;
			arEnemyChar[itarget].IncSpd(fpercent, ftime);
			break;
		}
	}

	/// <summary>
	/// Same flow as IncTargetDef, but calls IncMov on the chosen character.
	/// </summary>
	public void IncTargetMov(int iatkteam, int itarget, float fpercent, float ftime)
	{
		if(itarget < 0) return;

		switch(iatkteam)
		{
		case 0:
			if(!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead()) return;
			arFriendlyChar[itarget].IncMov(fpercent, ftime);
			break;
		case 1:
			if(!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead()) return;
			arEnemyChar[itarget].IncMov(fpercent, ftime);
			break;
		}
	}

	/// <summary>
	/// iatkteam is the caster's side, so the debuff lands on the opposite team: team 0 lowers an
	/// enemy's attack and team 1 lowers a friendly's.
	/// </summary>
	public void DecTargetAtk(int iatkteam, int itarget, float fpercent, float ftime)
	{
		if(itarget < 0) return;

		// Flipping the sign lets IncAtk serve as the decrease, e.g. fpercent 0.2 reaches IncAtk as
		// -0.2 with the same duration.
		fpercent *= -1.0f;
		switch(iatkteam)
		{
		case 0:
			if(!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead()) return;
			arEnemyChar[itarget].IncAtk(fpercent, ftime);
			break;
		case 1:
			if(!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead()) return;
			arFriendlyChar[itarget].IncAtk(fpercent, ftime);
			break;
		}
	}
	
	/// <summary>
	/// Mirrors DecTargetAtk for defence: the sign is flipped and the opposite team's character
	/// receives it through IncDef.
	/// </summary>
	public void DecTargetDef(int iatkteam, int itarget, float fpercent, float ftime)
	{
		if(itarget < 0) return;

		fpercent *= -1.0f;
		switch(iatkteam)
		{
		case 0:
			if(!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead()) return;
			arEnemyChar[itarget].IncDef(fpercent, ftime);
			break;
		case 1:
			if(!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead()) return;
			arFriendlyChar[itarget].IncDef(fpercent, ftime);
			break;
		}
	}
	
	/// <summary>
	/// Mirrors DecTargetAtk for speed through IncSpd on the opposing side.
	/// </summary>
	public void DecTargetSpd(int iatkteam, int itarget, float fpercent, float ftime)
	{
		if(itarget < 0) return;

		fpercent *= -1.0f;
		switch(iatkteam)
		{
		case 0:
			if(!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead()) return;
			arEnemyChar[itarget].IncSpd(fpercent, ftime);
			break;
		case 1:
			if(!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead()) return;
			arFriendlyChar[itarget].IncSpd(fpercent, ftime);
			break;
		}
	}

	/// <summary>
	/// Mirrors DecTargetAtk for movement through IncMov on the opposing side.
	/// </summary>
	public void DecTargetMov(int iatkteam, int itarget, float fpercent, float ftime)
	{
		if(itarget < 0) return;

		fpercent *= -1.0f;
		switch(iatkteam)
		{
		case 0:
			if(!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead()) return;
			arEnemyChar[itarget].IncMov(fpercent, ftime);
			break;
		case 1:
			if(!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead()) return;
			arFriendlyChar[itarget].IncMov(fpercent, ftime);
			break;
		}
	}

	/// <summary>
	/// Buffs attack for every living, active member of the caster's own side whose position lies
	/// inside bounds. The loop runs over the GameObject array length, so the character array must
	/// be at least as long.
	/// </summary>
	public void IncAtkInside(int iatkteam, float fpercent, float ftime, Bounds bounds)
	{
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				// Area filter: a member standing outside the box is skipped even if alive and
				// active.
				if(!bounds.Contains(arFriendlyChar[i].GetPosition())) continue;

				arFriendlyChar[i].IncAtk(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				if(!bounds.Contains(arEnemyChar[i].GetPosition())) continue;

				arEnemyChar[i].IncAtk(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Area defence buff on the caster's own side; same filters as IncAtkInside.
	/// </summary>
	public void IncDefInside(int iatkteam, float fpercent, float ftime, Bounds bounds)
	{
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				if(!bounds.Contains(arFriendlyChar[i].GetPosition())) continue;
				
				arFriendlyChar[i].IncDef(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				if(!bounds.Contains(arEnemyChar[i].GetPosition())) continue;
				
				arEnemyChar[i].IncDef(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Area speed buff on the caster's own side; same filters as IncAtkInside.
	/// </summary>
	public void IncSpdInside(int iatkteam, float fpercent, float ftime, Bounds bounds)
	{
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				if(!bounds.Contains(arFriendlyChar[i].GetPosition())) continue;
				
				arFriendlyChar[i].IncSpd(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				if(!bounds.Contains(arEnemyChar[i].GetPosition())) continue;
				
				arEnemyChar[i].IncSpd(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Area movement buff on the caster's own side; same filters as IncAtkInside.
	/// </summary>
	public void IncMovInside(int iatkteam, float fpercent, float ftime, Bounds bounds)
	{
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				if(!bounds.Contains(arFriendlyChar[i].GetPosition())) continue;
				
				arFriendlyChar[i].IncMov(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				if(!bounds.Contains(arEnemyChar[i].GetPosition())) continue;
				
				arEnemyChar[i].IncMov(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Area attack debuff: the percentage is negated once before the loop, and team 0 scans enemies
	/// while team 1 scans friendlies, keeping only those inside bounds.
	/// </summary>
	public void DecAtkInside(int iatkteam, float fpercent, float ftime, Bounds bounds)
	{
		fpercent *= -1.0f;
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				if(!bounds.Contains(arEnemyChar[i].GetPosition())) continue;
				
				arEnemyChar[i].IncAtk(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				if(!bounds.Contains(arFriendlyChar[i].GetPosition())) continue;
				
				arFriendlyChar[i].IncAtk(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Area defence debuff on the opposing side, negated the same way as DecAtkInside.
	/// </summary>
	public void DecDefInside(int iatkteam, float fpercent, float ftime, Bounds bounds)
	{
		fpercent *= -1.0f;
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				if(!bounds.Contains(arEnemyChar[i].GetPosition())) continue;
				
				arEnemyChar[i].IncDef(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				if(!bounds.Contains(arFriendlyChar[i].GetPosition())) continue;
				
				arFriendlyChar[i].IncDef(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Area speed debuff on the opposing side, negated the same way as DecAtkInside.
	/// </summary>
	public void DecSpdInside(int iatkteam, float fpercent, float ftime, Bounds bounds)
	{
		fpercent *= -1.0f;
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				if(!bounds.Contains(arEnemyChar[i].GetPosition())) continue;
				
				arEnemyChar[i].IncSpd(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				if(!bounds.Contains(arFriendlyChar[i].GetPosition())) continue;
				
				arFriendlyChar[i].IncSpd(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Area movement debuff on the opposing side, negated the same way as DecAtkInside.
	/// </summary>
	public void DecMovInside(int iatkteam, float fpercent, float ftime, Bounds bounds)
	{
		fpercent *= -1.0f;
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				if(!bounds.Contains(arEnemyChar[i].GetPosition())) continue;
				
				arEnemyChar[i].IncMov(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				if(!bounds.Contains(arFriendlyChar[i].GetPosition())) continue;
				
				arFriendlyChar[i].IncMov(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Buffs attack for every living, active member of the caster's own side, with no position
	/// filter.
	/// </summary>
	public void IncAtkAll(int iatkteam, float fpercent, float ftime)
	{
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				// Stops at the shorter of the GameObject and character arrays, e.g. 6 objects and
				// 5 characters end the loop after index 4.
				if(i >= arFriendlyChar.Length) break;
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;

				arFriendlyChar[i].IncAtk(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(i >= arEnemyChar.Length) break;
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;

				arEnemyChar[i].IncAtk(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Team-wide defence buff; same length guard and filters as IncAtkAll.
	/// </summary>
	public void IncDefAll(int iatkteam, float fpercent, float ftime)
	{
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(i >= arFriendlyChar.Length) break;
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				
				arFriendlyChar[i].IncDef(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(i >= arEnemyChar.Length) break;
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				
				arEnemyChar[i].IncDef(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Team-wide speed buff; same length guard and filters as IncAtkAll.
	/// </summary>
	public void IncSpdAll(int iatkteam, float fpercent, float ftime)
	{
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(i >= arFriendlyChar.Length) break;
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				
				arFriendlyChar[i].IncSpd(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(i >= arEnemyChar.Length) break;
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				
				arEnemyChar[i].IncSpd(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Team-wide movement buff; same length guard and filters as IncAtkAll.
	/// </summary>
	public void IncMovAll(int iatkteam, float fpercent, float ftime)
	{
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(i >= arFriendlyChar.Length) break;
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				
				arFriendlyChar[i].IncMov(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(i >= arEnemyChar.Length) break;
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				
				arEnemyChar[i].IncMov(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Team-wide attack debuff: the value is negated, then every living, active member of the
	/// opposing side gets IncAtk with it.
	/// </summary>
	public void DecAtkAll(int iatkteam, float fpercent, float ftime)
	{
		fpercent *= -1.0f;
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(i >= arEnemyChar.Length) break;
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				
				arEnemyChar[i].IncAtk(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(i >= arFriendlyChar.Length) break;
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				
				arFriendlyChar[i].IncAtk(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Team-wide defence debuff on the opposing side, negated as in DecAtkAll.
	/// </summary>
	public void DecDefAll(int iatkteam, float fpercent, float ftime)
	{
		fpercent *= -1.0f;
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(i >= arEnemyChar.Length) break;
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				
				arEnemyChar[i].IncDef(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(i >= arFriendlyChar.Length) break;
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				
				arFriendlyChar[i].IncDef(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Team-wide speed debuff on the opposing side, negated as in DecAtkAll.
	/// </summary>
	public void DecSpdAll(int iatkteam, float fpercent, float ftime)
	{
		fpercent *= -1.0f;
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(i >= arEnemyChar.Length) break;
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				
				arEnemyChar[i].IncSpd(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(i >= arFriendlyChar.Length) break;
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				
				arFriendlyChar[i].IncSpd(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Team-wide movement debuff on the opposing side, negated as in DecAtkAll.
	/// </summary>
	public void DecMovAll(int iatkteam, float fpercent, float ftime)
	{
		fpercent *= -1.0f;
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(i >= arEnemyChar.Length) break;
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				
				arEnemyChar[i].IncMov(fpercent, ftime);
			}
			break;
		case 1:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(i >= arFriendlyChar.Length) break;
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				
				arFriendlyChar[i].IncMov(fpercent, ftime);
			}
			break;
		}
	}

	/// <summary>
	/// Heals one character on the caster's own side. iskillindex is passed through to SetHeal
	/// unchanged.
	/// </summary>
	public void SetTargetHeal(int iatkteam, float fpercent, int itarget, int iskillindex)
	{
		if(itarget < 0) return;

		// When bAllDamZero is set, SetHeal is still called but with a zero amount.
		if(bAllDamZero) fpercent = 0.0f;
		switch(iatkteam)
		{
		case 0:
			if(!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead()) return;
			arFriendlyChar[itarget].SetHeal(fpercent, iskillindex);
			// Only the friendly branch refreshes the dungeon character item, for the healed slot;
			// in PvP the healed side's team HP display is refreshed.
			if(bDungeon) UpdateDgCharItem(itarget);
			if(bPvp) UpdatePvpTeamHp(0);
			break;
		case 1:
			if(!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead()) return;
			arEnemyChar[itarget].SetHeal(fpercent, iskillindex);
			if(bPvp) UpdatePvpTeamHp(1);
			break;
		}
	}

	/// <summary>
	/// Heals every living, active member of the caster's side that stands inside bounds.
	/// </summary>
	public void SetTargetHealInside(int iatkteam, float fpercent, Bounds bounds, int iskillindex)
	{
		if(bAllDamZero) fpercent = 0.0f;
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<arFriendlyGo.Length; ++i)
			{
				if(!arFriendlyGo[i].activeSelf || arFriendlyChar[i].IsDead()) continue;
				if(!bounds.Contains(arFriendlyChar[i].GetPosition())) continue;

				arFriendlyChar[i].SetHeal(fpercent, iskillindex);
				// The dungeon refresh runs per healed friendly slot.
				if(bDungeon) UpdateDgCharItem(i);
			}

			// The PvP refresh runs once after the loop, even when no one was inside the box.
			if(bPvp) UpdatePvpTeamHp(0);
			break;
		case 1:
			for(int i=0; i<arEnemyGo.Length; ++i)
			{
				if(!arEnemyGo[i].activeSelf || arEnemyChar[i].IsDead()) continue;
				if(!bounds.Contains(arEnemyChar[i].GetPosition())) continue;

				arEnemyChar[i].SetHeal(fpercent, iskillindex);
			}

			if(bPvp) UpdatePvpTeamHp(1);
			break;
		}
	}

	/// <summary>
	/// Heals every living, active member of the caster's side. The loop runs to iFriendlyCurMax or
	/// iEnemyCurMax, capped by the character array length, rather than to the GameObject array
	/// length.
	/// </summary>
	public void SetTargetHealAll(int iatkteam, float fpercent, int iskillindex)
	{
		if(bAllDamZero) fpercent = 0.0f;
		switch(iatkteam)
		{
		case 0:
			for(int i=0; i<iFriendlyCurMax; ++i)
			{
				if(i >= arFriendlyChar.Length) break;

				if(arFriendlyGo[i].activeSelf && !arFriendlyChar[i].IsDead())
				{
					arFriendlyChar[i].SetHeal(fpercent, iskillindex);
					if(bDungeon) UpdateDgCharItem(i);
				}
			}

			if(bPvp) UpdatePvpTeamHp(0);
			break;
		case 1:
			for(int i=0; i<iEnemyCurMax; ++i)
			{
				if(i >= arEnemyChar.Length) break;
				
				if(arEnemyGo[i].activeSelf && !arEnemyChar[i].IsDead()) arEnemyChar[i].SetHeal(fpercent, iskillindex);
			}

			if(bPvp) UpdatePvpTeamHp(1);
			break;
		}
	}

	/// <summary>
	/// Acts as a cooldown gate. While fKanoTick is above zero it returns false; otherwise it
	/// restarts the timer at 5 and returns true, so two calls in a row give true then false.
	/// Lowering fKanoTick happens outside this method.
	/// </summary>
	public bool UseKanoSkill()
	{
		if(fKanoTick > 0.0f) return false;

		fKanoTick = 5.0f;
		return true;
	}

	/// <summary>
	/// The damage multiplier is BaseValueF[0] plus level times IncValueF[0] from skill row 16. For
	/// example, base 1.5, inc 0.1 and level 3 give 1.8, and biatk is scaled by 1.8 through
	/// MultiplyFloat.
	/// </summary>
	public void UseSkillLightning(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
	{
		//one destination only
		float fpercent = DataMgr.Instance.skillDataList[16].BaseValueF[0] + iskilllevel*DataMgr.Instance.skillDataList[16].IncValueF[0];
		BigInteger bidam = BigInteger.MultiplyFloat(biatk, fpercent);

		// Takes the first pooled lightning effect that is not playing. If every instance is busy,
		// the cast is dropped silently.
		for(int i=0; i<skillLightning.Length; ++i)
		{
			if(!skillLightning[i].IsPlaying())
			{
				skillLightning[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidam, GetTargetPos(iteam, itarget), itarget);
				break;
			}
		}
	}

	/// <summary>
	/// Scales attack by skill row 24, then aims three beams at the indices GetTargets returns near
	/// v3pos. The returned array must hold at least three entries, because the loop reads indices 0
	/// to 2.
	/// </summary>
	public void UseSkillTripleLaser(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos)
	{
		float fpercent = DataMgr.Instance.skillDataList[24].BaseValueF[0] + iskilllevel*DataMgr.Instance.skillDataList[24].IncValueF[0];
		BigInteger bidam = BigInteger.MultiplyFloat(biatk, fpercent);

		//modify destination
		int[] arValue = GetTargets(iteam, v3pos, 3);
		// Each beam's end point is looked up from its target index, and both arrays go to the
		// effect side by side, so arPos[i] belongs to arValue[i].
		Vector3[] arPos = new Vector3[3];
		for(int i=0; i<arPos.Length; ++i)
		{
			arPos[i] = GetTargetPos(iteam, arValue[i]);
		}

		for(int i=0; i<skillTripleLaser.Length; ++i)
		{
			if(!skillTripleLaser[i].IsPlaying())
			{
				skillTripleLaser[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidam, arPos, arValue);
				break;
			}
		}
	}

	/// <summary>
	/// Row 25 supplies three level-scaled numbers: the damage multiplier from BaseValueF[0], the
	/// side-effect duration from BaseTime and IncTime, and an integer side-effect value from
	/// BaseValueI[0].
	/// </summary>
	public void UseSkillCarrotBomb(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
	{
		//one destination only
		float fpercent = DataMgr.Instance.skillDataList[25].BaseValueF[0] + iskilllevel*DataMgr.Instance.skillDataList[25].IncValueF[0];
		float ftime = DataMgr.Instance.skillDataList[25].BaseTime + iskilllevel*DataMgr.Instance.skillDataList[25].IncTime;
		int ivalue = DataMgr.Instance.skillDataList[25].BaseValueI[0] + iskilllevel*DataMgr.Instance.skillDataList[25].IncValueI[0];
		BigInteger bidam = BigInteger.MultiplyFloat(biatk, fpercent);

		for(int i=0; i<skillCarrotBomb.Length; ++i)
		{
			if(!skillCarrotBomb[i].IsPlaying())
			{
				// The side effect is configured on the idle instance before PlaySkill launches it
				// at the target's position.
				skillCarrotBomb[i].PresetSubEfc(1, ivalue, ftime);
				skillCarrotBomb[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidam, GetTargetPos(iteam, itarget));
				break;
			}
		}
	}

	/// <summary>
	/// Deals no damage. It reads BaseValueF[1], not [0], from row 26 as the buff amount, with a
	/// level-scaled duration, and places the effect at v3pos.
	/// </summary>
	public void UseUncleanProtection(int iteam, int ifrom, int iskilllevel, Vector3 v3pos)
	{
		float fpercent = DataMgr.Instance.skillDataList[26].BaseValueF[1] + iskilllevel*DataMgr.Instance.skillDataList[26].IncValueF[1];
		float ftime = DataMgr.Instance.skillDataList[26].BaseTime + iskilllevel*DataMgr.Instance.skillDataList[26].IncTime;
		
		for(int i=0; i<skillUncleanProtect.Length; ++i)
		{
			if(!skillUncleanProtect[i].IsPlaying())
			{
				skillUncleanProtect[i].PresetBuff(1, 100, ftime, fpercent);
				skillUncleanProtect[i].PlaySkill(iteam, ifrom, v3pos);
				break;
			}
		}
	}

	/// <summary>
	/// Row 28's duration comes from BaseValueF[1] and IncValueF[1], not from BaseTime, and goes to
	/// PresetSubDam before the effect plays at the target.
	/// </summary>
	public void UseSkillDeathScythe(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
	{
		//one destination only
		float fpercent = DataMgr.Instance.skillDataList[28].BaseValueF[0] + iskilllevel*DataMgr.Instance.skillDataList[28].IncValueF[0];
		float ftime = DataMgr.Instance.skillDataList[28].BaseValueF[1] + iskilllevel*DataMgr.Instance.skillDataList[28].IncValueF[1];
		BigInteger bidam = BigInteger.MultiplyFloat(biatk, fpercent);

		for(int i=0; i<skillDeathScythe.Length; ++i)
		{
			if(!skillDeathScythe[i].IsPlaying())
			{
				skillDeathScythe[i].PresetSubDam(ftime);
				skillDeathScythe[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidam, GetTargetPos(iteam, itarget));
				break;
			}
		}
	}

	/// <summary>
	/// Uses row 29's damage multiplier and BaseTime-based duration, and presets a side effect with
	/// a fixed value of 100 before playing at the target.
	/// </summary>
	public void UseSkillWrathOfGod(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, int itarget)
	{
		//one destination only
		float fpercent = DataMgr.Instance.skillDataList[29].BaseValueF[0] + iskilllevel*DataMgr.Instance.skillDataList[29].IncValueF[0];
		float ftime = DataMgr.Instance.skillDataList[29].BaseTime + iskilllevel*DataMgr.Instance.skillDataList[29].IncTime;
		BigInteger bidam = BigInteger.MultiplyFloat(biatk, fpercent);
		
		for(int i=0; i<skillWrathOfGod.Length; ++i)
		{
			if(!skillWrathOfGod[i].IsPlaying())
			{
				skillWrathOfGod[i].PresetSubEfc(1, 100, ftime);
				skillWrathOfGod[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidam, GetTargetPos(iteam, itarget));
				break;
			}
		}
	}

	/// <summary>
	/// The skill row comes from Global.SKILLNAME_HEADSHOT. The effect gets both the start position
	/// v3pos and the target's position, plus the target index and a trailing 0.0f.
	/// </summary>
	public void UseSkillHeadShot(int iteam, int ifrom, int ictype, int icrtrate, float fcrtpow, float fdefign, BigInteger biatk, int iskilllevel, Vector3 v3pos, int itarget)
	{
		float fpercent = DataMgr.Instance.skillDataList[Global.SKILLNAME_HEADSHOT].BaseValueF[0] + iskilllevel*DataMgr.Instance.skillDataList[Global.SKILLNAME_HEADSHOT].IncValueF[0];
		BigInteger bidam = BigInteger.MultiplyFloat(biatk, fpercent);

		for(int i=0; i<skillHeadShot.Length; ++i)
		{
			if(!skillHeadShot[i].IsPlaying())
			{
				skillHeadShot[i].PlaySkill(iteam, ifrom, ictype, icrtrate, fcrtpow, fdefign, bidam, v3pos, GetTargetPos(iteam, itarget), itarget, 0.0f);
				break;
			}
		}
	}

	/// <summary>
	/// Heals the member GetTeamLowHp picks on the caster's side, using row 33 and passing 33 as the
	/// skill index. It calls SetHeal directly, so the active/dead check, bAllDamZero and the
	/// dungeon and PvP refreshes in SetTargetHeal do not apply. GetTeamLowHp must return a valid
	/// non-negative index.
	/// </summary>
	public void UseSkillRecoveryLight(int iteam, int iskilllevel)
	{
		float fpercent = DataMgr.Instance.skillDataList[33].BaseValueF[0] + iskilllevel*DataMgr.Instance.skillDataList[33].IncValueF[0];
		int itarget = GetTeamLowHp(iteam);
		
		switch(iteam)
		{
		case 0:
			arFriendlyChar[itarget].SetHeal(fpercent, 33);
			break;
		case 1:
			arEnemyChar[itarget].SetHeal(fpercent, 33);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Heals up to three members picked by GetTeamsLowHp with row 34's percentage; entries below
	/// zero stand for unfilled picks and are skipped.
	/// </summary>
	public void UseSkillNaturalForce(int iteam, int iskilllevel)
	{
		float fpercent = DataMgr.Instance.skillDataList[34].BaseValueF[0] + iskilllevel*DataMgr.Instance.skillDataList[34].IncValueF[0];
		int[] arTarget = GetTeamsLowHp(iteam, 3);

		switch(iteam)
		{
		case 0:
			for(int i=0; i<arTarget.Length; ++i)
			{
				if(arTarget[i] < 0) continue;
				arFriendlyChar[arTarget[i]].SetHeal(fpercent, 34);
			}
			break;
		case 1:
			for(int i=0; i<arTarget.Length; ++i)
			{
				if(arTarget[i] < 0) continue;
				arEnemyChar[arTarget[i]].SetHeal(fpercent, 34);
			}
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Picks the lowest-HP member of the caster's side as the anchor point. The pooled effect is
	/// preset with row 35's heal percent, then a buff using BaseValueF[1] and the level-scaled
	/// duration, and is played at that member's position.
	/// </summary>
	public void UseSkillVitalSong(int iteam, int ifrom, int iskilllevel)
	{
		int itarget = GetTeamLowHp(iteam);
		float fpercent = DataMgr.Instance.skillDataList[35].BaseValueF[0] + iskilllevel*DataMgr.Instance.skillDataList[35].IncValueF[0];
		float fvalue = DataMgr.Instance.skillDataList[35].BaseValueF[1] + iskilllevel*DataMgr.Instance.skillDataList[35].IncValueF[1];
		float ftime = DataMgr.Instance.skillDataList[35].BaseTime + iskilllevel*DataMgr.Instance.skillDataList[35].IncTime;
		
		for(int i=0; i<skillVitalSong.Length; ++i)
		{
			if(!skillVitalSong[i].IsPlaying())
			{
				skillVitalSong[i].PresetHeal(fpercent);
				skillVitalSong[i].PresetBuff(1, 100, ftime, fvalue);
				skillVitalSong[i].PlaySkill(iteam, ifrom, GetTeamPos(iteam, itarget));
				break;
			}
		}
	}
}
