/*
 * Keeps the character screens in step with the character data and the battle, and drives the
 * character info panel. A full rebuild reloads the data, then fills every list row, caches
 * level-up prices, shows or hides rows and re-lays out the tables. The lighter refresh methods
 * then either re-check affordability, recompute prices, or push one recomputed stat to the battle
 * units of deployed characters (CharState 1), addressed by IndexAtState. The info panel stores the
 * chosen character in iCurChar and the view mode in bInfoShowOnly, which the tab and fill methods
 * read later. A timed multi-reinforce panel opens after repeated input and closes itself through
 * Invoke.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using Heart;
using Boomlagoon.JSON;
using ScottGarland;
using DarkTonic.MasterAudio;

/// <summary>
/// CharMgr
/// </summary>
public partial class CharMgr : MonoBehaviour
{
	#region CharMgr

	/// <summary>
	/// _Char - Reset all items.
	/// </summary>
	public void ResetItems()
	{
		// The reload must come first because the loop reads charDataList and its Length.
		// charItemList, charNoneItemList and the three price arrays are indexed by the same i, so
		// each must be at least as long as charDataList.
		DataMgr.Instance.ReloadCharData();
		
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			// The row stores its data index, so a row found by its position in a table can be
			// mapped back to charDataList (see CharInfoForce).
			charItemList[i].SetIndex(i);
			
			int iWType = DataMgr.Instance.charDataList[i].WType;
			int iCType = DataMgr.Instance.charDataList[i].CType;
			int iPType = DataMgr.Instance.charDataList[i].PType;
			charNoneItemList[i].SetInfo(DataMgr.Instance.charDataList[i].Name,
			                            iWType,
			                            iCType,
			                            iPType,
			                            DataMgr.Instance.charDataList[i].CurStar);
			charNoneItemList[i].SetStat(DataMgr.Instance.charDataList[i].ReinStep, DataMgr.Instance.charDataList[i].Level);
			charNoneItemList[i].SetCharState(DataMgr.Instance.charDataList[i].CharState);
			// The number of copies needed to promote is looked up by base star, then current star.
			int iPromNeed = DataMgr.constData.arW_DupProm[DataMgr.Instance.charDataList[i].BaseStar][DataMgr.Instance.charDataList[i].CurStar];
			// Promotion is flagged only below six stars and only when enough copies are owned. For
			// example, with CurStar 3, a need of 10 and CharCount 12 the flag is true; at CurStar
			// 6 it is false whatever the count.
			bool bNowProm = (DataMgr.Instance.charDataList[i].CurStar < 6) && (DataMgr.Instance.charDataList[i].CharCount >= iPromNeed);
			charNoneItemList[i].SetProm(bNowProm);
			// Icons come from the atlas when one is assigned; otherwise only the path is passed
			// and the row handles it.
			if(atlasCharIcon != null)
			{
				charNoneItemList[i].SetInfo(atlasCharIcon, DataMgr.Instance.charDataList[i].Path);
				charItemList[i].SetInfo(atlasCharIcon, DataMgr.Instance.charDataList[i].Path);
			}
			else
			{
				charNoneItemList[i].SetInfo(DataMgr.Instance.charDataList[i].Path);
				charItemList[i].SetInfo(DataMgr.Instance.charDataList[i].Path);
			}
			
			charItemList[i].SetInfo(DataMgr.Instance.charDataList[i].Name,
			                        	iWType,
			                        	iCType,
			                        	iPType,
			                        	DataMgr.Instance.charDataList[i].CurStar
			                        	);
			// Displayed attack, defence and HP are the stored values scaled by each manager's
			// total percent for this index. The per-stat ReInit methods below use the same
			// formulas, so list values stay consistent after partial refreshes.
			charItemList[i].SetStat(DataMgr.Instance.charDataList[i].ReinStep,
			                        DataMgr.Instance.charDataList[i].Level,
			                        BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[i].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(i)).ToStringFormat(),
			                        BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[i].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(i)).ToStringFormat(),
			                        BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[i].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(i)).ToStringFormat());
			charItemList[i].SetProm(bNowProm);
			
			// The single-level price is the stored price scaled by the price manager's decrease
			// percent. The 10x and 100x prices are zeroed here and only filled by ReInitCharPrice
			// while a row's multi buttons are open, which is why their labels read "0" and their
			// buttons are passed false.
			biPriceList[i] = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[i].CurPrice, Singleton<CPriceMgr>.Instance.GetDecPercent());
			biPrice10List[i] = 0;  
			biPrice100List[i] = 0;
			
			charItemList[i].SetPrice(biPriceList[i].ToStringFormat(), "0", "0");
			// The last argument allows level-up only below the level cap for the current star
			// count.
			charItemList[i].SetBtnLvUp(DataMgr.playData.GameGold >= biPriceList[i], false, false, DataMgr.Instance.charDataList[i].Level < DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[i].CurStar]);
			
			// Level above 0 marks an owned character. Owned characters always show in the
			// none-list; their battle-list row shows only when CharState is 1. Unowned characters
			// are hidden in both lists and skip CheckBattleOrder.
			if (DataMgr.Instance.charDataList[i].Level > 0)
			{
				charNoneItemList[i].gameObject.SetActive(true);
				charItemList[i].gameObject.SetActive(DataMgr.Instance.charDataList[i].CharState == 1);
				
				CheckBattleOrder(i);
			}
			else
			{
				charNoneItemList[i].gameObject.SetActive(false);
				charItemList[i].gameObject.SetActive(false);
			}
		}
		
		// Table layout is requested only after all rows are activated or deactivated, so the
		// tables position the final set of children.
		ReInitEmptyItems();
		SetBtnBattleSlot();
		ReInitEmptyNoneItems();
		tblCharBattle.repositionNow = true;
		tblCharNone.repositionNow = true;
		svCharItem.ResetPosition();
		
		// Runs after every entry of biPriceList has been rewritten in the loop.
		SetAllLvUp();
	}
	
	/// <summary>
	/// _Char - Reinitialize all items.
	/// </summary>
	public void ReInitChar()
	{		
		// Each guard returns without touching anything when the data or the UI lists are not built
		// yet.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}		
		if (charItemList == null)
		{
			return;
		}
		if (biPriceList == null)
		{
			return;
		}				
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			// Unowned characters are skipped; their rows are hidden by ResetItems.
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			
			// No price is recomputed here. Current gold is compared with the cached prices, so the
			// 10x and 100x checks use whatever ReInitCharPrice last stored.
			if (charItemList[i].GetMultiOpen())
			{
				charItemList[i].SetBtnLvUp(DataMgr.playData.GameGold >= biPriceList[i], DataMgr.playData.GameGold >= biPrice10List[i], DataMgr.playData.GameGold >= biPrice100List[i], DataMgr.Instance.charDataList[i].Level < DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[i].CurStar]);
			}
			else
			{
				// Closed rows use the two-argument overload: one-level affordability and the level
				// cap.
				charItemList[i].SetBtnLvUp(DataMgr.playData.GameGold >= biPriceList[i], DataMgr.Instance.charDataList[i].Level < DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[i].CurStar]);
			}
		}
		
		// All LevelUp
		btnAllLvUp.IsEnabled = (DataMgr.playData.GameGold >= biPriceAll1);

	}

	/// <summary>
	/// _Char - Reinitialize all price.
	/// </summary>
	public void ReInitCharPrice()
	{		
		// Same null guards as ReInitChar; nothing is updated when any of them fails.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}		
		if (charItemList == null)
		{
			return;
		}
		if (biPriceList == null)
		{
			return;
		}			
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			// Unowned characters keep their old cached prices.
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}

			// The single price is recalculated on every call, so changes to CurPrice or to the
			// decrease percent show up here.
			biPriceList[i] = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[i].CurPrice, Singleton<CPriceMgr>.Instance.GetDecPercent());
			if (charItemList[i].GetMultiOpen())
			{
				// Bulk prices come from GetMultiLvUpPrice for 10 and 100 levels and are computed
				// only for rows whose multi buttons are open. Closed rows keep their older 10x and
				// 100x cache values.
				biPrice10List[i] = GetMultiLvUpPrice(i, 10);
				biPrice100List[i] = GetMultiLvUpPrice(i, 100);             
				charItemList[i].SetBtnLvUp(DataMgr.playData.GameGold >= biPriceList[i], DataMgr.playData.GameGold >= biPrice10List[i], DataMgr.playData.GameGold >= biPrice100List[i],  DataMgr.Instance.charDataList[i].Level < DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[i].CurStar]);
				charItemList[i].SetPrice(biPriceList[i].ToStringFormat(), biPrice10List[i].ToStringFormat(), biPrice100List[i].ToStringFormat());
			}
			else
			{
				// Closed rows get only the single price label and the two-argument button state.
				charItemList[i].SetBtnLvUp(DataMgr.playData.GameGold >= biPriceList[i], DataMgr.Instance.charDataList[i].Level < DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[i].CurStar]);
				charItemList[i].SetPrice(biPriceList[i].ToStringFormat());
			}
			
		}
		
		// All LevelUp
		SetAllLvUp();
	}

	/// <summary>
	/// _Char - Reinitialize all Atk.
	/// </summary>
	public void ReInitCharAtk()
	{
		// This and the other per-stat refreshes share one rule: they return on null data or a null
		// item list, skip unowned characters, and call the battle manager only for deployed ones.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}		
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			
			// Uses the same scaling as ResetItems, so the list label matches what the battle unit
			// receives.
			BigInteger biValue = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[i].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(i));
			charItemList[i].SetAtk(biValue.ToStringFormat());
			// Only deployed characters have a battle unit. IndexAtState is that unit's index,
			// which is not the data index i.
			if (DataMgr.Instance.charDataList[i].CharState == 1)
			{
				battleMgr.UpdateCharAtk(DataMgr.Instance.charDataList[i].IndexAtState);
			}
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize specific Atk.
	/// </summary>
	public void ReInitCharAtk(int icharindex)
	{
		// The caller must pass an index that is valid for both charDataList and charItemList; it
		// is used without a range check.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}		
		// An unowned character returns without any label or battle update.
		if (DataMgr.Instance.charDataList[icharindex].Level < 1)
		{
			return;
		}
		
		// Same attack formula as the all-characters overload, for one character only.
		BigInteger biValue = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[icharindex].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(icharindex));
		charItemList[icharindex].SetAtk(biValue.ToStringFormat());
		if (DataMgr.Instance.charDataList[icharindex].CharState == 1)
		{
			battleMgr.UpdateCharAtk(DataMgr.Instance.charDataList[icharindex].IndexAtState);
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize all Def.
	/// </summary>
	public void ReInitCharDef()
	{
		// Defence follows the attack pattern: update the list label, then push to the battle unit
		// if deployed.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}		
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			
			// Scaled by the defence manager's total percent for this index.
			BigInteger biValue = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[i].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(i));
			charItemList[i].SetDef(biValue.ToStringFormat());
			if (DataMgr.Instance.charDataList[i].CharState == 1)
			{
				battleMgr.UpdateCharDef(DataMgr.Instance.charDataList[i].IndexAtState);
			}
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize specific Def.
	/// </summary>
	public void ReInitCharDef(int icharindex)
	{
		// The index must be valid for charDataList and charItemList.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}		
		if (DataMgr.Instance.charDataList[icharindex].Level < 1)
		{
			return;
		}
		
		BigInteger biValue = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[icharindex].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(icharindex));
		charItemList[icharindex].SetDef(biValue.ToStringFormat());
		if (DataMgr.Instance.charDataList[icharindex].CharState == 1)
		{
			battleMgr.UpdateCharDef(DataMgr.Instance.charDataList[icharindex].IndexAtState);
		}
	}

	/// <summary>
	/// _Char - Reinitialize all Hp.
	/// </summary>
	public void ReInitCharHp()
	{
		// HP follows the attack pattern, using the HP manager's percent.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}		
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			
			// The HP shown in the list is the stored HP times the manager's total percent.
			BigInteger biValue = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[i].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(i));
			charItemList[i].SetHp(biValue.ToStringFormat());
			if (DataMgr.Instance.charDataList[i].CharState == 1)
			{
				battleMgr.UpdateCharHp(DataMgr.Instance.charDataList[i].IndexAtState);
			}
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize specific Hp.
	/// </summary>
	public void ReInitCharHp(int icharindex)
	{
		// The index must be valid for charDataList and charItemList.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}		
		if (DataMgr.Instance.charDataList[icharindex].Level < 1)
		{
			return;
		}
		
		BigInteger biValue = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[icharindex].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(icharindex));
		charItemList[icharindex].SetHp(biValue.ToStringFormat());
		if (DataMgr.Instance.charDataList[icharindex].CharState == 1)
		{
			battleMgr.UpdateCharHp(DataMgr.Instance.charDataList[icharindex].IndexAtState);
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize all CrtRate.
	/// </summary>
	public void ReInitCharCrtRate()
	{
		// Critical rate has no list label, so this only pushes to deployed units. The charItemList
		// null check still gates the call.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}	
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			// Non-deployed characters get no update.
			if (DataMgr.Instance.charDataList[i].CharState == 1)
			{
				battleMgr.UpdateCharCrtRate(DataMgr.Instance.charDataList[i].IndexAtState);
			}
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize specific CrtRate.
	/// </summary>
	public void ReInitCharCrtRate(int icharindex)
	{
		// The index must be valid for charDataList; a deployed, owned character triggers one
		// battle update.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}
		if (DataMgr.Instance.charDataList[icharindex].Level < 1)
		{
			return;
		}		
		if (DataMgr.Instance.charDataList[icharindex].CharState == 1)
		{
			battleMgr.UpdateCharCrtRate(DataMgr.Instance.charDataList[icharindex].IndexAtState);
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize all CrtPow.
	/// </summary>
	public void ReInitCharCrtPow()
	{
		// Like critical rate, critical power only reaches the battle manager.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}		
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			if (DataMgr.Instance.charDataList[i].CharState == 1)
			{
				battleMgr.UpdateCharCrtPow(DataMgr.Instance.charDataList[i].IndexAtState);
			}
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize specific CrtPow.
	/// </summary>
	public void ReInitCharCrtPow(int icharindex)
	{
		// The index must be valid for charDataList.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}
		if (DataMgr.Instance.charDataList[icharindex].Level < 1)
		{
			return;
		}		
		if (DataMgr.Instance.charDataList[icharindex].CharState == 1)
		{
			battleMgr.UpdateCharCrtPow(DataMgr.Instance.charDataList[icharindex].IndexAtState);
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize all DamDec.
	/// </summary>
	public void ReInitCharDamDec()
	{
		// Damage reduction is pushed only to deployed units; no list label changes.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}	
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			if (DataMgr.Instance.charDataList[i].CharState == 1)
			{
				battleMgr.UpdateCharDamDec(DataMgr.Instance.charDataList[i].IndexAtState);
			}
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize specific DamDec.
	/// </summary>
	public void ReInitCharDamDec(int icharindex)
	{
		// The index must be valid for charDataList.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}		
		if (DataMgr.Instance.charDataList[icharindex].Level < 1)
		{
			return;
		}
		if (DataMgr.Instance.charDataList[icharindex].CharState == 1)
		{
			battleMgr.UpdateCharDamDec(DataMgr.Instance.charDataList[icharindex].IndexAtState);
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize all AvoidRate.
	/// </summary>
	public void ReInitCharAvoidRate()
	{
		// Avoid rate is pushed only to deployed units.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}	
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			if (DataMgr.Instance.charDataList[i].CharState == 1)
			{
				battleMgr.UpdateCharAvoidRate(DataMgr.Instance.charDataList[i].IndexAtState);
			}
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize specific AvoidRate.
	/// </summary>
	public void ReInitCharAvoidRate(int icharindex)
	{
		// The index must be valid for charDataList.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}	
		if (DataMgr.Instance.charDataList[icharindex].Level < 1)
		{
			return;
		}	
		if (DataMgr.Instance.charDataList[icharindex].CharState == 1)
		{
			battleMgr.UpdateCharAvoidRate(DataMgr.Instance.charDataList[icharindex].IndexAtState);
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize all Spd.
	/// </summary>
	public void ReInitCharSpd()
	{
		// Speed is pushed only to deployed units.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}	
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			if (DataMgr.Instance.charDataList[i].CharState == 1)
			{
				battleMgr.UpdateCharSpd(DataMgr.Instance.charDataList[i].IndexAtState);
			}
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize specific Spd.
	/// </summary>
	public void ReInitCharSpd(int icharindex)
	{
		// The index must be valid for charDataList.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}		
		if (DataMgr.Instance.charDataList[icharindex].Level < 1)
		{
			return;
		}
		if (DataMgr.Instance.charDataList[icharindex].CharState == 1)
		{
			battleMgr.UpdateCharSpd(DataMgr.Instance.charDataList[icharindex].IndexAtState);
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize all Range.
	/// </summary>
	public void ReInitCharRange()
	{
		// Range is pushed only to deployed units.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}	
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			if (DataMgr.Instance.charDataList[i].CharState == 1)
			{
				battleMgr.UpdateCharRange(DataMgr.Instance.charDataList[i].IndexAtState);
			}
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize specific Range.
	/// </summary>
	public void ReInitCharRange(int icharindex)
	{
		// The index must be valid for charDataList.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}
		if (DataMgr.Instance.charDataList[icharindex].Level < 1)
		{
			return;
		}
		if (DataMgr.Instance.charDataList[icharindex].CharState == 1)
		{
			battleMgr.UpdateCharRange(DataMgr.Instance.charDataList[icharindex].IndexAtState);
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize all Mov.
	/// </summary>
	public void ReInitCharMov()
	{
		// Movement is pushed only to deployed units.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}	
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			if (DataMgr.Instance.charDataList[i].CharState == 1)
			{
				battleMgr.UpdateCharMov(DataMgr.Instance.charDataList[i].IndexAtState);
			}
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize specific Mov.
	/// </summary>
	public void ReInitCharMov(int icharindex)
	{
		// The index must be valid for charDataList.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}		
		if (DataMgr.Instance.charDataList[icharindex].Level < 1)
		{
			return;
		}
		if (DataMgr.Instance.charDataList[icharindex].CharState == 1)
		{
			battleMgr.UpdateCharMov(DataMgr.Instance.charDataList[icharindex].IndexAtState);
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize all DefIgn.
	/// </summary>
	public void ReInitCharDefIgn()
	{
		// Defence ignore is pushed only to deployed units.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}	
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			if (DataMgr.Instance.charDataList[i].CharState == 1)
			{
				battleMgr.UpdateCharDefIgn(DataMgr.Instance.charDataList[i].IndexAtState);
			}
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize specific DefIgn.
	/// </summary>
	public void ReInitCharDefIgn(int icharindex)
	{
		// The index must be valid for charDataList.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}	
		if (DataMgr.Instance.charDataList[icharindex].Level < 1)
		{
			return;
		}			
		if (DataMgr.Instance.charDataList[icharindex].CharState == 1)
		{
			battleMgr.UpdateCharDefIgn(DataMgr.Instance.charDataList[icharindex].IndexAtState);
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize all SRTime.
	/// </summary>
	public void ReInitCharSRTime()
	{
		// SRTime is pushed only to deployed units.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}	
		for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++)
		{
			if (DataMgr.Instance.charDataList[i].Level < 1)
			{
				continue;
			}
			if (DataMgr.Instance.charDataList[i].CharState == 1)
			{
				battleMgr.UpdateCharSRTime(DataMgr.Instance.charDataList[i].IndexAtState);
			}
		}
	}
	
	/// <summary>
	/// _Char - Reinitialize specific SRTime.
	/// </summary>
	public void ReInitCharSRTime(int icharindex)
	{
		// The index must be valid for charDataList.
		if (DataMgr.Instance.charDataList == null)
		{
			return;
		}
		if (charItemList == null)
		{
			return;
		}	
		if (DataMgr.Instance.charDataList[icharindex].Level < 1)
		{
			return;
		}
		if (DataMgr.Instance.charDataList[icharindex].CharState == 1)
		{
			battleMgr.UpdateCharSRTime(DataMgr.Instance.charDataList[icharindex].IndexAtState);
		}
	}
	
	#endregion	
	
	#region CharInfo	
	
	/// <summary>
	/// _Char - CloseCharInfo
	/// </summary>
	public void CloseCharInfo()
	{
		// Setting iCurChar to -1 makes SetCharInfo and SetCharInfoLv1 return early until a
		// character is chosen again.
		iCurChar = -1;
		charInfoSpine.UnloadChar();
		HideCharInfoUp();
	}	
	
	/// <summary>
	/// _Char - Force - CharInfoForce
	/// </summary>
	public void CharInfoForce(int index)
	{
		// A negative index is ignored.
		if (index < 0)
		{
			return;
		}
		
		List<Transform> itemTrfList = tblCharBattle.GetChildList();
		
		// An index past the end falls back to the first child. For example, index 5 with three
		// battle rows opens the row at position 0.
		if (index >= itemTrfList.Count)
		{
			index = 0;
		}         
		
		// The table position is turned into a data index through the index each row stored in
		// ResetItems.
		BtnCharInfoPressed(itemTrfList[index].GetComponent<CharItem>().GetIndex());
	}	
		
	/// <summary>
	/// _Char - BtnCharInfo - BtnCharInfoPressed
	/// </summary>
	public void BtnCharInfoPressed(int index)
	{
		// The short-circuit order matters: the negative check runs first, so charDataList is never
		// read at -1. Unowned characters are rejected.
		if (index < 0 || DataMgr.Instance.charDataList[index].Level <= 0)
		{
			return;
		}
		
		iCurChar = index;
		// Full mode. BtnCharInfoAbilPressed reads this flag to decide whether to fill the ability
		// tab.
		bInfoShowOnly = false;
		
		gameUIMgr.SetReturnCharBuy(false);
		gameUIMgr.SetReturnCharNew(false);
		
		gameUIMgr.OpenCharInfo();
		
		// The stat tab is selected before the content is filled. This also closes any open
		// multi-reinforce panel.
		BtnCharInfoStatPressed();
		
		SetCharSkill();
		// Passing true to all three flags fills the identity, star and reinforce sections.
		SetCharInfo(true, true, true);
		SetCharStat();
		SetCharEquip();
	}	
	
	/// <summary>
	/// _Char - BtnCharInfoLv1 - BtnCharInfoLv1Pressed
	/// </summary>
	public void BtnCharInfoLv1Pressed(int index)
	{
		// There is no Level check here, so unowned characters can be shown. Their set buttons are
		// hidden and the view is read-only.
		if (index < 0)
		{
			return;
		}
		
		iCurChar = index;
		bInfoShowOnly = true;
		goBtnInfoSetNone.SetActive(false);
		goBtnInfoSetBattle.SetActive(false);
		
		gameUIMgr.OpenCharInfo();
		
		BtnCharInfoStatPressed();		
		
		// All tabs are filled up front with the Lv1 versions, because the ability tab skips
		// SetCharAbil in this mode.
		SetCharSkillLv1();
		SetCharInfoLv1();
		SetCharStatLv1();
		SetCharAbilLv1();
		SetCharEquipLv1();
	}		
	
	/// <summary>
	/// _Char - BtnCharInfoStat - BtnCharInfoStatPressed
	/// </summary>
	public void BtnCharInfoStatPressed()
	{
		// In each tab handler, the chosen tab's real button is hidden and its fake one shown,
		// while the other tabs show their real buttons.
		gameUIMgr.CloseGearSelect();
		
		goBtnCharInfoStat.SetActive(false);
		goBtnCharInfoStatFake.SetActive(true);
		
		goBtnCharInfoAbil.SetActive(true);
		goBtnCharInfoAbilFake.SetActive(false);
		
		goBtnCharInfoEquip.SetActive(true);
		goBtnCharInfoEquipFake.SetActive(false);
		
		groupCharInfoStat.SetActive(true);
		groupCharInfoAbil.SetActive(false);
		groupCharInfoEquip.SetActive(false);
		
		// The character spine is placed at the stat-tab position and shown.
		trfCharInfoSpine.localPosition = v3PosCharStat;
		trfCharInfoSpine.gameObject.SetActive(true);
		
		// Switching to the stat tab closes the multi-reinforce panel and resets its counter.
		CloseMultiRein();
	}
	
	/// <summary>
	/// _Char - BtnCharInfoAbil - BtnCharInfoAbilPressed
	/// </summary>
	public void BtnCharInfoAbilPressed()
	{
		gameUIMgr.CloseGearSelect();
		
		goBtnCharInfoStat.SetActive(true);
		goBtnCharInfoStatFake.SetActive(false);
		
		goBtnCharInfoAbil.SetActive(false);
		goBtnCharInfoAbilFake.SetActive(true);
		
		goBtnCharInfoEquip.SetActive(true);
		goBtnCharInfoEquipFake.SetActive(false);
		
		groupCharInfoStat.SetActive(false);
		groupCharInfoAbil.SetActive(true);
		groupCharInfoEquip.SetActive(false);
		
		// The ability tab hides the spine entirely.
		trfCharInfoSpine.gameObject.SetActive(false);
		
		// Ability content is refreshed only in full mode; read-only mode keeps what SetCharAbilLv1
		// filled when the panel opened.
		if (!bInfoShowOnly)
		{
			SetCharAbil();
		}
	}
	
	/// <summary>
	/// _Char - BtnCharInfoEquip - BtnCharInfoEquipPressed
	/// </summary>
	public void BtnCharInfoEquipPressed()
	{
		// Unlike the stat and ability tabs, this one does not call CloseGearSelect.
		goBtnCharInfoStat.SetActive(true);
		goBtnCharInfoStatFake.SetActive(false);
		
		goBtnCharInfoAbil.SetActive(true);
		goBtnCharInfoAbilFake.SetActive(false);
		
		goBtnCharInfoEquip.SetActive(false);
		goBtnCharInfoEquipFake.SetActive(true);
		
		groupCharInfoStat.SetActive(false);
		groupCharInfoAbil.SetActive(false);
		groupCharInfoEquip.SetActive(true);
		
		// The spine moves to the equip-tab position.
		trfCharInfoSpine.localPosition = v3PosCharEquip;
		trfCharInfoSpine.gameObject.SetActive(true);
	}	

	/// <summary>
	/// While the panel is closed, each call counts one press, and the third press opens it with a
	/// close scheduled in two seconds. While it is open, each call cancels the pending close and
	/// schedules a new one, so every press extends the panel's life by two seconds.
	/// </summary>
	protected void InputMultiRein()
	{
		if (bMultiReinOpen)
		{
			// Cancelling first keeps at most one pending close for this method.
			CancelInvoke("CloseMultiRein");
			fMultiReinTick = 2f;
			Invoke("CloseMultiRein", 2f);
		}
		else
		{
			fMultiReinTick = 2f;
			// The count is cleared only by CloseMultiRein while the panel is open, so presses
			// counted while closed carry over.
			iMultiReinCnt++;
			if (iMultiReinCnt >= 3)
			{
				goCharInfoReinUp.SetActive(true);
				bMultiReinOpen = true;
				Invoke("CloseMultiRein", 2f);
			}
		}
	}

	public void CloseMultiRein()
	{
		// When the panel is not open, the method returns early and the press count is left as it
		// is.
		if (!bMultiReinOpen)
		{
			return;
		}
		
		bMultiReinOpen = false;
		fMultiReinTick = 0f;
		iMultiReinCnt = 0;
		goCharInfoReinUp.SetActive(false);
		// Also cancels the pending timed close, for when the panel is closed early, for example by
		// a tab switch.
		CancelInvoke("CloseMultiRein");
	}		
	
	/// <summary>
	/// _Char - SetCharInfo
	/// </summary>
	private void SetCharInfo(bool banother, bool bstar, bool brein)
	{
		// Requires a chosen character; after CloseCharInfo nothing is filled.
		if (iCurChar < 0)
		{
			return;
		}
		
		// Identity section: sprite, type icons, labels and stat layout.
		if (banother)
		{
			int iWType	= DataMgr.Instance.charDataList[iCurChar].WType;
			int iCType	= DataMgr.Instance.charDataList[iCurChar].CType;
			int iPType	= DataMgr.Instance.charDataList[iCurChar].PType;
			
			charInfoSpine.SetChar(DataMgr.Instance.charDataList[iCurChar].Path);
			ui2dCharInfoType.spriteName = Global.arStr_IconPType[iPType];
			ui2dCharInfoCType.spriteName = Global.arStr_IconCTypeBg2[iCType];
			ui2dCharInfoCType.MakePixelPerfect();
			// The type label key is looked up in the order CType, PType, then WType.
			lblCharInfoType.text = LocalizationText.GetText(Global.arStr_CPWType[iCType][iPType][iWType]);
			lblCharInfoName.text = DataMgr.Instance.charDataList[iCurChar].Name;
			// The voice key uses the ID padded to three digits, for example ID 7 gives
			// "char_cv_007".
			lblCharInfoCV.text = string.Format("CV {0}", LocalizationText.GetText(string.Format("char_cv_{0:000}", DataMgr.Instance.charDataList[iCurChar].ID)));
			
			tblCharInfoUpBtn.gameObject.SetActive(true);
			goBtnCharInfoAbilReset.SetActive(true);
			lblCharInfoNoHave.gameObject.SetActive(false);
			
			// The stat view is enabled, with the deployed state and full mode (the last argument
			// false).
			SetCharStatEnable(true, iCType, (DataMgr.Instance.charDataList[iCurChar].CharState == 1), false);
		}
		
		if (brein)
		{
			// The format shows a plus sign and thousands separators, for example ReinStep 1234
			// gives "+1,234".
			lblCharInfoRein.text = string.Format("+{0:#,0}", DataMgr.Instance.charDataList[iCurChar].ReinStep);
			// The reinforce cost for one step from the current step is compared with reinforce
			// points, not gold.
			BigInteger biReinPrice 	= DataMgr.Instance.CalcCharReinPrice(DataMgr.Instance.charDataList[iCurChar].ReinStep, 1);
			lblCharInfoReinPrice.text = biReinPrice.ToStringFormat();
			tblCharInfoReinPrice.repositionNow = true;
			btnCharInfoRein.IsEnabled = (DataMgr.playData.GameReinPoint >= biReinPrice);
			// Costs for 10 and 100 steps are computed only while the multi-reinforce panel is
			// open.
			if (bMultiReinOpen)
			{
				BigInteger biReinPrice10 			= DataMgr.Instance.CalcCharReinPrice(DataMgr.Instance.charDataList[iCurChar].ReinStep, 10);
				lblCharInfoReinPrice10.text 		= biReinPrice10.ToStringFormat();
				tblCharInfoReinPrice10.repositionNow 	= true;
				btnCharInfoRein10.IsEnabled 			= (DataMgr.playData.GameReinPoint >= biReinPrice10);
				
				BigInteger biReinPrice100 			= DataMgr.Instance.CalcCharReinPrice(DataMgr.Instance.charDataList[iCurChar].ReinStep, 100);
				lblCharInfoReinPrice100.text 		= biReinPrice100.ToStringFormat();
				tblCharInfoReinPrice100.repositionNow 	= true;
				btnCharInfoRein100.IsEnabled 			= (DataMgr.playData.GameReinPoint >= biReinPrice100);
			}
		}
		
		if (bstar)
		{
			int iCurStar	= DataMgr.Instance.charDataList[iCurChar].CurStar;
			
			// The first iCurStar star icons are shown. For example, 4 stars activates indices 0 to
			// 3.
			for (int i = 0; i < arGoCharInfoStar.Length; i++)
			{
				arGoCharInfoStar[i].SetActive(i < iCurStar);
			}	
			
			// Six stars is the cap: the button is disabled, its label reads "MAX", and only the
			// copy count is shown.
			if (iCurStar >= 6)
			{
				btnCharInfoStarUp.IsEnabled 							= false;
				lblPromBtn.text = "MAX";
				lblCharInfoStarPrice.text 							= DataMgr.Instance.charDataList[iCurChar].CharCount.ToString();
				tblCharInfoStarPrice.repositionNow 					= true;
			}
			else
			{
				// Below the cap the button stays enabled even when the copy count is short; the
				// label shows owned/needed, such as "12/10".
				btnCharInfoStarUp.IsEnabled = true;
				lblPromBtn.text = LocalizationText.GetText("char_prom");
				// Uses the same table lookup as the promotion flag in ResetItems.
				int iNeedDupNum						= DataMgr.constData.arW_DupProm[DataMgr.Instance.charDataList[iCurChar].BaseStar][DataMgr.Instance.charDataList[iCurChar].CurStar];
				lblCharInfoStarPrice.text 			= string.Format("{0}/{1}", DataMgr.Instance.charDataList[iCurChar].CharCount, iNeedDupNum);
				tblCharInfoStarPrice.repositionNow 	= true;
			}
		}
	}
	
	/// <summary>
	/// Read-only version: it shows base stars instead of current stars and a fixed "+1" reinforce
	/// label, and hides the upgrade buttons.
	/// </summary>
	private void SetCharInfoLv1()
	{
		if (iCurChar < 0)
		{
			return;
		}
		
		int iWType					= DataMgr.Instance.charDataList[iCurChar].WType;
		int iCType					= DataMgr.Instance.charDataList[iCurChar].CType;
		int iPType					= DataMgr.Instance.charDataList[iCurChar].PType;
		
		charInfoSpine.SetChar(DataMgr.Instance.charDataList[iCurChar].Path);
		ui2dCharInfoType.spriteName = Global.arStr_IconPType[iPType];
		ui2dCharInfoCType.spriteName = Global.arStr_IconCTypeBg2[iCType];
		ui2dCharInfoCType.MakePixelPerfect();
		lblCharInfoRein.text = string.Format("+{0:#,0}", 1);
		lblCharInfoType.text = LocalizationText.GetText(Global.arStr_CPWType[iCType][iPType][iWType]);
		lblCharInfoName.text = DataMgr.Instance.charDataList[iCurChar].Name;
		lblCharInfoCV.text = string.Format("CV {0}", LocalizationText.GetText(string.Format("char_cv_{0:000}", DataMgr.Instance.charDataList[iCurChar].ID)));

		int iBaseStar 					= DataMgr.Instance.charDataList[iCurChar].BaseStar;
		for (int i = 0; i < arGoCharInfoStar.Length; i++)
		{
			arGoCharInfoStar[i].SetActive(i < iBaseStar);
		}	

		tblCharInfoUpBtn.gameObject.SetActive(false);
		goBtnCharInfoAbilReset.SetActive(false);
		// The "not owned" label appears only when Level is 0 or below, and stats are enabled only
		// for owned characters.
		bool bHaveChar		= DataMgr.Instance.charDataList[iCurChar].Level > 0;
		lblCharInfoNoHave.gameObject.SetActive(!bHaveChar);
		
		// The final true tells SetCharStatEnable this is the read-only view.
		SetCharStatEnable(bHaveChar, iCType, (DataMgr.Instance.charDataList[iCurChar].CharState == 1), true);
	}	
	
	/// <summary>
	/// Refreshes only the reinforce button states, with no labels. There is no iCurChar guard, so
	/// it must be called only while a valid character is chosen.
	/// </summary>
	private void SetCharInfoReinBtn()
	{
		BigInteger biReinPrice = DataMgr.Instance.CalcCharReinPrice(DataMgr.Instance.charDataList[iCurChar].ReinStep, 1);
		btnCharInfoRein.IsEnabled = (DataMgr.playData.GameReinPoint >= biReinPrice);
		
		// The 10-step and 100-step buttons are updated only while the multi-reinforce panel is
		// open, matching SetCharInfo.
		if (bMultiReinOpen)
		{
			BigInteger biReinPrice10 = DataMgr.Instance.CalcCharReinPrice(DataMgr.Instance.charDataList[iCurChar].ReinStep, 10);
			btnCharInfoRein10.IsEnabled = (DataMgr.playData.GameReinPoint >= biReinPrice10);
			
			BigInteger biReinPrice100 = DataMgr.Instance.CalcCharReinPrice(DataMgr.Instance.charDataList[iCurChar].ReinStep, 100);
			btnCharInfoRein100.IsEnabled = (DataMgr.playData.GameReinPoint >= biReinPrice100);
		}	
	}
	#endregion
}
