/*
 * Merges the static quest and character tables with the rows saved through connectDBMgr and, where
 * given, with server records. The tables come from XML resources or from a server array. Each
 * merge walks the static table in order and moves a forward cursor through each saved list. A row
 * matches only when its ID equals the current entry's ID, so saved lists must follow the table's
 * ID order. The load methods collect entries that have no DB row into a single insert call.
 * Afterwards current stats or prices are recomputed, and owned characters are sorted into idle,
 * battle and quest index lists that other lookups such as GetQuestIndexChar and the Kano
 * dictionary read.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ScottGarland;

public partial class DataMgr : MonoBehaviour {

	/// <summary>
	/// Rebuilds quest progress from the local DB alone. The XML table is loaded first when
	/// questDataList is null, so the loop below has entries to walk.
	/// </summary>
	public void LoadQuestData() {
		iQuestCharCnt = 0;

		if (questDataList==null) {
			LoadXmlQuestData();
		}
		
		List<QuestData>		dbdatalist = connectDBMgr.GetQuestData();
		List<QuestData>		newdataList = new List<QuestData>();
		
		iQuestAuto = 0;
		// iilv is the index of the last DB row consumed, and only row iilv+1 is compared on each
		// pass, so DB rows must appear in questDataList's ID order. Example: table IDs 1,2,3 and
		// DB IDs 1,3 match 1 (iilv becomes 0), treat 2 as new, then match 3 (iilv becomes 1).
		int		iilv = -1;
		for (int i=0; i<questDataList.Length; i++) {
			if (iilv<dbdatalist.Count-1 && dbdatalist[iilv+1].ID==questDataList[i].ID) {
				iilv++;
				questDataList[i].Level = dbdatalist[iilv].Level;
				questDataList[i].AutoReward = dbdatalist[iilv].AutoReward;
				questDataList[i].Char1 = -1;
				questDataList[i].Char2 = -1;
				questDataList[i].Char3 = -1;
				// iQuestAuto ends as one plus the index of the last quest with AutoReward set, or
				// 0 when none has it. Auto-reward on indices 0 and 4 gives 5.
				if (questDataList[i].AutoReward) {
					iQuestAuto = i + 1;
				}
			}
			else {
				questDataList[i].Level = 0;
				questDataList[i].AutoReward = false;
				questDataList[i].Char1 = -1;
				questDataList[i].Char2 = -1;
				questDataList[i].Char3 = -1;

				// 신규 데이터
				QuestData	qd = new QuestData();
				// A quest missing from the DB starts at level 0, and a matching row is queued for
				// insertion so the next load finds it.
				qd.ID = questDataList[i].ID;
				qd.Level = questDataList[i].Level;
				qd.AutoReward = false;
				qd.Char1 = questDataList[i].Char1;
				qd.Char2 = questDataList[i].Char2;
				qd.Char3 = questDataList[i].Char3;
				newdataList.Add(qd);
			}

			// A level-0 quest earns nothing and costs its base price. Only levels above 0 go
			// through the reward and price formulas.
			if (questDataList[i].Level>0) {
				questDataList[i].CurReward = CalcQuestReward(questDataList[i].BaseReward, questDataList[i].Level);
				questDataList[i].CurPrice = CalcQuestPrice(questDataList[i].BasePrice, questDataList[i].Level);
			}
			else {
				questDataList[i].CurReward = 0;
				questDataList[i].CurPrice = questDataList[i].BasePrice;
			}
			
			// Counts quests whose first character slot holds a character index and passes the
			// total to QGoldMgr.
			if (questDataList[i].Char1>=0) {
				iQuestCharCnt++;
			}
		}
		Singleton<QGoldMgr>.Instance.AlterQChar(iQuestCharCnt);


		// 신규 데이터 Insert
		if (newdataList.Count>0) {
			// All missing rows are written in one insert after the loop rather than one by one.
			connectDBMgr.InsertQuestData(newdataList);
		}
	}

	/// <summary>
	/// Merges three sources for quests. Server records in qdata take precedence, the local DB fills
	/// quests the server omits, and quests found in neither start at level 0. bLoadQuest is raised
	/// before any merge work.
	/// </summary>
	public void LoadQuestData(SelroLin.jQuestData[] qdata) {
		bLoadQuest = true;
		
		iQuestCharCnt = 0;

		if (questDataList==null) {
			LoadXmlQuestData();
		}
		
		List<QuestData>		dbdatalist = connectDBMgr.GetQuestData();
		List<QuestData>		newdataList = new List<QuestData>();
		
		iQuestAuto = 0;
		int		iilv = -1;
		// iijson is a second forward cursor, into qdata, under the same rule as iilv, so qdata
		// must list IDs in questDataList order.
		int		iijson = -1;
		for (int i=0; i<questDataList.Length; i++) {
			bool	bnewData = false;
			
			// 서버 데이타가 우선 - json 쪽			
			if (iijson<qdata.Length-1 && qdata[iijson+1].ID==questDataList[i].ID) {
				// The DB cursor advances even though server values win, which keeps it aligned for
				// later quests. A quest the server knows but the DB lacks is flagged for
				// insertion.
				if (iilv<dbdatalist.Count-1 && dbdatalist[iilv+1].ID==questDataList[i].ID) {
					iilv++;
				}
				else {
					bnewData = true;
				}
				
				iijson++;
				questDataList[i].Level = qdata[iijson].Level;
				questDataList[i].AutoReward = qdata[iijson].AutoReward;
				questDataList[i].Char1 = -1;
				questDataList[i].Char2 = -1;
				questDataList[i].Char3 = -1;
				
				if (questDataList[i].AutoReward) {
					iQuestAuto = i + 1;
				}
			}
			else if (iilv<dbdatalist.Count-1 && dbdatalist[iilv+1].ID==questDataList[i].ID) {
				iilv++;
				questDataList[i].Level = dbdatalist[iilv].Level;
				questDataList[i].AutoReward = dbdatalist[iilv].AutoReward;
				questDataList[i].Char1 = -1;
				questDataList[i].Char2 = -1;
				questDataList[i].Char3 = -1;

				if (questDataList[i].AutoReward) {
					iQuestAuto = i + 1;
				}
			}
			else {
				bnewData = true;
				
				questDataList[i].Level = 0;
				questDataList[i].AutoReward = false;
				questDataList[i].Char1 = -1;
				questDataList[i].Char2 = -1;
				questDataList[i].Char3 = -1;
			}

			// 신규 데이터
			if (bnewData) {
				// The inserted row copies the level just merged, so a server-only quest is saved
				// with the server's level, while its AutoReward is written as false.
				QuestData	qd = new QuestData();
				qd.ID = questDataList[i].ID;
				qd.Level = questDataList[i].Level;
				qd.AutoReward = false;
				qd.Char1 = questDataList[i].Char1;
				qd.Char2 = questDataList[i].Char2;
				qd.Char3 = questDataList[i].Char3;
				
				newdataList.Add(qd);
			}

			if (questDataList[i].Level>0) {
				questDataList[i].CurReward = CalcQuestReward(questDataList[i].BaseReward, questDataList[i].Level);
				questDataList[i].CurPrice = CalcQuestPrice(questDataList[i].BasePrice, questDataList[i].Level);
			}
			else {
				questDataList[i].CurReward = 0;
				questDataList[i].CurPrice = questDataList[i].BasePrice;
			}

			if (questDataList[i].Char1>=0) {
				iQuestCharCnt++;
			}
		}
		Singleton<QGoldMgr>.Instance.AlterQChar(iQuestCharCnt);

		// 신규 데이터 Insert
		if (newdataList.Count>0) {
			// Inserting first gives every quest a DB row before the whole list, with server-merged
			// values, is written back just below.
			connectDBMgr.InsertQuestData(newdataList);
		}

		// 서버 데이터로 Update
		connectDBMgr.UpdateQuestData(questDataList, false);
	}
	
	/// <summary>
	/// Refreshes level, auto-reward flag, reward and price from the DB for quests that have a DB
	/// row. Quests without one keep their current values and nothing is inserted. The Char slots
	/// are not touched, so current character assignments survive.
	/// </summary>
	public void ReloadQuestData()
	{
		if (questDataList==null) {
			LoadXmlQuestData();
		}
		
		List<QuestData>		dbdatalist = connectDBMgr.GetQuestData();
		
		iQuestAuto = 0;
		int		iilv = -1;
		for (int i=0; i<questDataList.Length; i++) {
			if (iilv<dbdatalist.Count-1 && dbdatalist[iilv+1].ID==questDataList[i].ID) {
				iilv++;
				questDataList[i].Level = dbdatalist[iilv].Level;
				questDataList[i].AutoReward = dbdatalist[iilv].AutoReward;
				if (questDataList[i].AutoReward) {
					iQuestAuto = i + 1;
				}

				if (questDataList[i].Level>0) {
					questDataList[i].CurReward = CalcQuestReward(questDataList[i].BaseReward, questDataList[i].Level);
					questDataList[i].CurPrice = CalcQuestPrice(questDataList[i].BasePrice, questDataList[i].Level);
				}
				else {
					questDataList[i].CurReward = 0;
					questDataList[i].CurPrice = questDataList[i].BasePrice;
				}
			}
		}
	}
	
	/// <summary>
	/// Linear scan that returns the index of the first quest whose Char1 equals the given character
	/// index. Returns -1 when no quest matches or quests are not loaded.
	/// </summary>
	public int GetQuestIndexChar(int icharindex)
	{
		if (questDataList==null)	return	-1;

		for (int i=0; i<questDataList.Length; i++) {
			if (questDataList[i].Char1==icharindex)	return	i;
		}
		
		return	-1;
	}
	
	/// <summary>
	/// Takes the server's character table as charDataList and rebuilds the rarity buckets. The
	/// array reference is stored directly, so the scaling below changes the caller's array too.
	/// </summary>
	public void LoadBaseCharData(SelroLin.sCharData[] charDatas) {
		if (charDataList!=null) {
			charDataList = null;
		}
		charDataList = charDatas;
		if (newCharIndexWList==null) {
			newCharIndexWList = new List<List<int>>();
		}
		newCharIndexWList.Clear();
		
		// 인덱스 목록 작성
		for (int i=0; i<charDataList.Length; i++) {
			// CrtPow and DamDec arrive as percentages and become fractions, so 150 becomes 1.5.
			// This runs on every call, so the array passed in must hold unscaled values.
			charDataList[i].CrtPow *= 0.01f;
			charDataList[i].DamDec *= 0.01f;
			
			// Grows the outer list until slot Rairity exists, so that newCharIndexWList[r] lists
			// the indices of every character of rarity r. A first character of rarity 3 creates
			// empty buckets 0 to 3.
			while (newCharIndexWList.Count <= charDataList[i].Rairity) {
				newCharIndexWList.Add(new List<int>());
			}
			newCharIndexWList[charDataList[i].Rairity].Add(i);
			
			iNewCharCnt++;
		}
	}
	/// <summary>
	/// Builds charDataList from the CharData XML resource, one entry per ROOT/DATA node in file
	/// order. The DB merge expects its rows in that same order.
	/// </summary>
	public void LoadXmlCharData() {
		if (charDataList!=null) {
			charDataList = null;
		}
		if (newCharIndexWList==null) {
			newCharIndexWList = new List<List<int>>();
		}
		newCharIndexWList.Clear();
		
		// A missing asset, a missing element (SelectSingleNode returns null) or an unparsable
		// number throws. That leaves the load unfinished partway through the loop.
		TextAsset 	xmlTxt = Resources.Load<TextAsset>("Xml/CharData");
		XmlDocument		xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(xmlTxt.text);
		XmlNodeList  nodelist= xmlDoc.SelectNodes("ROOT/DATA");
		
		charDataList = new SelroLin.sCharData[nodelist.Count];
		for(int i =  0; i < nodelist.Count; i++)
		{
			SelroLin.sCharData		cd = new SelroLin.sCharData();
			
			cd.ID = int.Parse(nodelist[i].SelectSingleNode("ID").InnerText);
			cd.Path = nodelist[i].SelectSingleNode("Path").InnerText;
			cd.Name = nodelist[i].SelectSingleNode("Name").InnerText;
			cd.BType = int.Parse(nodelist[i].SelectSingleNode("BType").InnerText);
			cd.WType = int.Parse(nodelist[i].SelectSingleNode("WType").InnerText);
			cd.CType = int.Parse(nodelist[i].SelectSingleNode("CType").InnerText);
			cd.PType = int.Parse(nodelist[i].SelectSingleNode("PType").InnerText);
			cd.Rairity = int.Parse(nodelist[i].SelectSingleNode("Rairity").InnerText);
			cd.BaseStar = int.Parse(nodelist[i].SelectSingleNode("BaseStar").InnerText);
			// Attack, defence and HP are parsed from text as BigInteger, so they may exceed the
			// range of long.
			cd.BaseAtk = new BigInteger(nodelist[i].SelectSingleNode("BaseAtk").InnerText);
			cd.BaseDef = new BigInteger(nodelist[i].SelectSingleNode("BaseDef").InnerText);
			cd.BaseHp = new BigInteger(nodelist[i].SelectSingleNode("BaseHp").InnerText);
			cd.CrtRate = int.Parse(nodelist[i].SelectSingleNode("CrtRate").InnerText);
			// Float fields are parsed with the invariant culture, so a '.' decimal separator reads
			// the same on any device locale. Percentage fields are scaled by 0.01 as in
			// LoadBaseCharData.
			cd.CrtPow = float.Parse(nodelist[i].SelectSingleNode("CrtPow").InnerText, System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
			cd.AvoidRate = int.Parse(nodelist[i].SelectSingleNode("AvoidRate").InnerText);
			cd.DamDec = float.Parse(nodelist[i].SelectSingleNode("DamDec").InnerText, System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
			cd.AtkTime = float.Parse(nodelist[i].SelectSingleNode("AtkTime").InnerText, System.Globalization.CultureInfo.InvariantCulture);
			cd.AtkRange = float.Parse(nodelist[i].SelectSingleNode("AtkRange").InnerText, System.Globalization.CultureInfo.InvariantCulture);
			cd.MoveSpd = float.Parse(nodelist[i].SelectSingleNode("MoveSpd").InnerText, System.Globalization.CultureInfo.InvariantCulture);
			cd.AtkCnt = int.Parse(nodelist[i].SelectSingleNode("AtkCnt").InnerText);
			cd.PassiveSkill = int.Parse(nodelist[i].SelectSingleNode("PassiveSkill").InnerText);
			cd.ActiveSkill = int.Parse(nodelist[i].SelectSingleNode("ActiveSkill").InnerText);
			cd.KanoSkill = int.Parse(nodelist[i].SelectSingleNode("KanoSkill").InnerText);
			cd.IndexAtState = 0;
			// The first four ability slots have fixed types 0 to 3, and only the fifth type comes
			// from the XML.
			cd.arAbilType[0] = 0;	cd.arAbilType[1] = 1;	cd.arAbilType[2] = 2;	cd.arAbilType[3] = 3;
			cd.arAbilType[4] = int.Parse(nodelist[i].SelectSingleNode("AbilType5").InnerText);

			cd.Level = long.Parse(nodelist[i].SelectSingleNode("Level").InnerText);
			cd.Area = int.Parse(nodelist[i].SelectSingleNode("Area").InnerText);
			
			charDataList[i] = cd;
			
			// 인덱스 목록 작성
			while (newCharIndexWList.Count <= cd.Rairity) {
				newCharIndexWList.Add(new List<int>());
			}
			newCharIndexWList[cd.Rairity].Add(i);
			
			iNewCharCnt++;
		}
	}
	
	/// <summary>
	/// Reads character purchase records from the local DB only.
	/// </summary>
	public void LoadCharBuyData() {
		charBuyDataList = connectDBMgr.GetCharBuyData().ToArray();
	}
	public void LoadCharBuyData(SelroLin.jCharBuyData[] datas) {
		// Writes the server records into the DB first and then reads them back. The array
		// therefore reflects the DB after the merge, not the raw server input.
		connectDBMgr.UpsertCharBuyData(datas, true);
		charBuyDataList = connectDBMgr.GetCharBuyData().ToArray();
	}
	/// <summary>
	/// Merges character progress from the local DB into charDataList, recomputes stats and effects,
	/// and sorts owned characters by CharState. The XML table is loaded first if needed. The four
	/// index lists are cleared here, so repeated calls rebuild them rather than append to them.
	/// </summary>
	public void LoadCharData() {
		if (charDataList==null) {
			LoadXmlCharData();
		}
		if (iCharNoneList==null)		iCharNoneList = new List<int>();
		iCharNoneList.Clear();
		if (iCharBattleList==null)		iCharBattleList = new List<int>();
		iCharBattleList.Clear();
		if (iCharQuestList==null)		iCharQuestList = new List<int>();
		iCharQuestList.Clear();
		if (iCharQuestIndexList==null)	iCharQuestIndexList = new List<int>();
		iCharQuestIndexList.Clear();
		
		List<CharData>		dbdatalist = connectDBMgr.GetCharData();
		List<CharData>		newdataList = new List<CharData>();
		
		iNewCharCnt = 0;
		iHaveCharCnt = 0;
		// This is the same forward-cursor match as for quests. DB rows must follow charDataList's
		// ID order, and only the row after iilv is compared.
		int		iilv = -1;
		for (int i=0; i<charDataList.Length; i++) {
			if (iilv<dbdatalist.Count-1 && dbdatalist[iilv+1].ID.Equals(charDataList[i].ID)) {
				iilv++;
				charDataList[i].Level = dbdatalist[iilv].Level;
				charDataList[i].ReinStep = dbdatalist[iilv].ReinStep;
				charDataList[i].CurStar = dbdatalist[iilv].CurStar;
				charDataList[i].CharCount = dbdatalist[iilv].CharCount;
				charDataList[i].CharState = dbdatalist[iilv].CharState;
				charDataList[i].PasvLevel = dbdatalist[iilv].PasvLevel;
				charDataList[i].ActvLevel = dbdatalist[iilv].ActvLevel;
				charDataList[i].KanoLevel = dbdatalist[iilv].KanoLevel;
				charDataList[i].arAbilLevel[0] = dbdatalist[iilv].AbilLevel1;
				charDataList[i].arAbilLevel[1] = dbdatalist[iilv].AbilLevel2;
				charDataList[i].arAbilLevel[2] = dbdatalist[iilv].AbilLevel3;
				charDataList[i].arAbilLevel[3] = dbdatalist[iilv].AbilLevel4;
				charDataList[i].arAbilLevel[4] = dbdatalist[iilv].AbilLevel5;
				charDataList[i].arEquipLevel[0] = dbdatalist[iilv].EquipLevel1;
				charDataList[i].arEquipLevel[1] = dbdatalist[iilv].EquipLevel2;
				charDataList[i].arEquipLevel[2] = dbdatalist[iilv].EquipLevel3;
				charDataList[i].arEquipLevel[3] = dbdatalist[iilv].EquipLevel4;
				charDataList[i].arEquipLevel[4] = dbdatalist[iilv].EquipLevel5;
				charDataList[i].KanoPlay = dbdatalist[iilv].KanoPlay;
				charDataList[i].SayoPlay = dbdatalist[iilv].SayoPlay;
				charDataList[i].SummonGet = dbdatalist[iilv].SummonGet;
				
				// Effect indices are reset to -1 before SetEfcCharAbil and SetEfcCharEquip run
				// below.
				for (int j=0; j<5; j++) {
					charDataList[i].arAbilEfcIndex[j] = -1;
				}
				for (int j=0; j<5; j++) {
					charDataList[i].arEquipEfcIndex[j] = -1;
				}
			}
			else {
				// A character with no DB row gets starting values: current star equals base star,
				// and active and Kano skills start at level 1. The fifth ability starts at level 1
				// and the others at 0, and every equipment slot is -1. Level keeps the XML value.
				charDataList[i].ReinStep = 0;
				charDataList[i].CurStar = charDataList[i].BaseStar;
				charDataList[i].CharCount = 0;
				charDataList[i].CharState = 0;
				charDataList[i].IndexAtState = 0;
				charDataList[i].PasvLevel = 0;
				charDataList[i].ActvLevel = 1;
				charDataList[i].KanoLevel = 1;
				for (int j=0; j<5; j++) {
					charDataList[i].arAbilEfcIndex[j] = -1;
					charDataList[i].arAbilLevel[j] = (j==4) ? 1 : 0;
				}
				for (int j=0; j<5; j++) {
					charDataList[i].arEquipEfcIndex[j] = -1;
					charDataList[i].arEquipLevel[j] = -1;
				}
				charDataList[i].KanoPlay = false;
				charDataList[i].SayoPlay = false;
				charDataList[i].SummonGet = false;
				
				// 신규 데이터
				CharData	cd = new CharData();
				cd.ID = charDataList[i].ID;
				cd.Level = charDataList[i].Level;
				cd.ReinStep = charDataList[i].ReinStep;
				cd.CurStar = charDataList[i].CurStar;
				cd.CharCount = charDataList[i].CharCount;
				cd.CharState = charDataList[i].CharState;
				cd.PasvLevel = charDataList[i].PasvLevel;
				cd.ActvLevel = charDataList[i].ActvLevel;
				cd.KanoLevel = charDataList[i].KanoLevel;
				cd.AbilLevel1 = charDataList[i].arAbilLevel[0];
				cd.AbilLevel2 = charDataList[i].arAbilLevel[1];
				cd.AbilLevel3 = charDataList[i].arAbilLevel[2];
				cd.AbilLevel4 = charDataList[i].arAbilLevel[3];
				cd.AbilLevel5 = charDataList[i].arAbilLevel[4];
				cd.EquipLevel1 = charDataList[i].arEquipLevel[0];
				cd.EquipLevel2 = charDataList[i].arEquipLevel[1];
				cd.EquipLevel3 = charDataList[i].arEquipLevel[2];
				cd.EquipLevel4 = charDataList[i].arEquipLevel[3];
				cd.EquipLevel5 = charDataList[i].arEquipLevel[4];
				cd.KanoPlay = charDataList[i].KanoPlay;
				cd.SayoPlay = charDataList[i].SayoPlay;
				cd.SummonGet = charDataList[i].SummonGet;
				
				newdataList.Add(cd);
			}
			
			// Current stats are derived from base value, level, reinforcement step and base and
			// current stars. This runs for every character, owned or not.
			charDataList[i].CurAtk = CalcCharAtk(charDataList[i].BaseAtk, charDataList[i].Level, charDataList[i].ReinStep, charDataList[i].BaseStar, charDataList[i].CurStar);
			charDataList[i].CurDef = CalcCharDef(charDataList[i].BaseDef, charDataList[i].Level, charDataList[i].ReinStep, charDataList[i].BaseStar, charDataList[i].CurStar);
			charDataList[i].CurHp = CalcCharHp(charDataList[i].BaseHp, charDataList[i].Level, charDataList[i].ReinStep, charDataList[i].BaseStar, charDataList[i].CurStar);
			charDataList[i].CurPrice = CalcCharLvUpPrice(charDataList[i].CurStar, charDataList[i].Level);
			
			for (int j=0; j<5; j++) {
				SetEfcCharAbil(i, j);
			}
			for (int j=0; j<5; j++) {
				SetEfcCharEquip(i, j);
			}

			// One entry is added per character, so iCharQuestIndexList is indexed like
			// charDataList. An entry stays -1 unless its character is on a quest.
			iCharQuestIndexList.Add(-1);
			// Only characters with Level above 0 count as owned. They raise the playData highest
			// values, which this method only increases, and join the list for their CharState,
			// with IndexAtState set to their position in it. A state other than 0, 1 or 2 puts a
			// character in no list.
			if (charDataList[i].Level>0) {
				iHaveCharCnt++;
				
				if (charDataList[i].Level>playData.HighestCharLv)	playData.HighestCharLv = charDataList[i].Level;
				if (charDataList[i].ReinStep>playData.HighestCharRein)	playData.HighestCharRein = charDataList[i].ReinStep;
				if (charDataList[i].CurStar>playData.HighestCharStar)	playData.HighestCharStar = charDataList[i].CurStar;
				
				switch (charDataList[i].CharState) {
				case		0 :
					iCharNoneList.Add(i);
					charDataList[i].IndexAtState = iCharNoneList.Count-1;
					break;
				case		1 :
					iCharBattleList.Add(i);
					charDataList[i].IndexAtState = iCharBattleList.Count - 1;
					break;
				case		2 :
					iCharQuestList.Add(i);
					// Looks up which quest holds this character. If quests are not loaded, -1 is
					// stored.
					iCharQuestIndexList[i] = GetQuestIndexChar(i);
					charDataList[i].IndexAtState = iCharQuestList.Count-1;
					break;
				}
			}
		}
		
		// 신규 데이터 Insert
		if (newdataList.Count>0) {
			connectDBMgr.InsertCharData(newdataList);
		}

		// Fills the battle lineup up to three by moving idle characters from the front of the idle
		// list, saving each state change to the DB. Example: with one character in battle and idle
		// [4,7,9], characters 4 and 7 move, leaving idle [9].
		while (iCharBattleList.Count<3) {
			if (iCharNoneList.Count<=0)		break;
			
			int	i = iCharNoneList[0];
			iCharNoneList.RemoveAt(0);
			iCharBattleList.Add(i);
			charDataList[i].CharState = 1;
			charDataList[i].IndexAtState = iCharBattleList.Count - 1;
			connectDBMgr.UpdateCharDataState(charDataList[i].ID, 1, false);
		}
		// Removing from the front shifts idle positions, so IndexAtState is renumbered for the
		// idle characters that remain.
		for (int j=0; j<iCharNoneList.Count; j++) {
			charDataList[iCharNoneList[j]].IndexAtState = j;
		}
		
		// Kano 캐릭터 정보	
		kanoCharDic.Clear();
		for (int i=0; i<kanoData.arSlot.Length; i++) {
			if (kanoData.arSlot[i]<0)	break;
			// Maps each character ID in kanoData.arSlot to its KanoLevel. The first negative slot
			// ends the list, and a repeated ID is added once.
			if (!kanoCharDic.ContainsKey(kanoData.arSlot[i]))
				kanoCharDic.Add(kanoData.arSlot[i], charDataList[CharIDToIndex(kanoData.arSlot[i])].KanoLevel);
		}
	}

	/// <summary>
	/// Merges the server records in cdata, the local DB and the XML defaults into charDataList,
	/// then writes the whole result back to the DB. When both the server and the DB hold a
	/// character, bserverfirst decides whether every field or only some come from the server.
	/// </summary>
	public void LoadCharData(SelroLin.jCharData[] cdata, bool	bserverfirst) {
		bLoadChar = true;
		
		// 캐릭 정보		
		if (charDataList==null) {
			LoadXmlCharData();
		}
		if (iCharNoneList==null)		iCharNoneList = new List<int>();
		iCharNoneList.Clear();
		if (iCharBattleList==null)		iCharBattleList = new List<int>();
		iCharBattleList.Clear();
		if (iCharQuestList==null)		iCharQuestList = new List<int>();
		iCharQuestList.Clear();
		if (iCharQuestIndexList==null)	iCharQuestIndexList = new List<int>();
		iCharQuestIndexList.Clear();
		
		List<CharData>		dbdatalist = connectDBMgr.GetCharData();
		List<CharData>		newdataList = new List<CharData>();
		
		iNewCharCnt = 0;
		iHaveCharCnt = 0;
		int		iilv = -1;
		// iijson walks cdata under the same forward rule as iilv, so cdata must also follow
		// charDataList's ID order.
		int		iijson = -1;
		for (int i=0; i<charDataList.Length; i++) {
			bool	bnewData = false;
			
			// 서버 데이타가 우선 - json 쪽	
			if (iijson<cdata.Length-1 && cdata[iijson+1].ID.Equals(charDataList[i].ID)) {
				iijson++;
				// The DB cursor advances whenever the DB row matches, even when server values are
				// used, to keep later matches aligned.
				if (iilv<dbdatalist.Count-1 && dbdatalist[iilv+1].ID.Equals(charDataList[i].ID)) {
					iilv++;
					if (bserverfirst) {
						charDataList[i].Level = cdata[iijson].Level;
						charDataList[i].ReinStep = cdata[iijson].ReinStep;
						charDataList[i].CurStar = cdata[iijson].CurStar;
						charDataList[i].CharCount = cdata[iijson].CharCount;
						charDataList[i].CharState = cdata[iijson].CharState;
						charDataList[i].PasvLevel = cdata[iijson].PasvLevel;
						charDataList[i].ActvLevel = cdata[iijson].ActvLevel;
						charDataList[i].KanoLevel = cdata[iijson].KanoLevel;
						charDataList[i].arAbilLevel[0] = cdata[iijson].AbilLevel1;
						charDataList[i].arAbilLevel[1] = cdata[iijson].AbilLevel2;
						charDataList[i].arAbilLevel[2] = cdata[iijson].AbilLevel3;
						charDataList[i].arAbilLevel[3] = cdata[iijson].AbilLevel4;
						charDataList[i].arAbilLevel[4] = cdata[iijson].AbilLevel5;
						charDataList[i].arEquipLevel[0] = cdata[iijson].EquipLevel1;
						charDataList[i].arEquipLevel[1] = cdata[iijson].EquipLevel2;
						charDataList[i].arEquipLevel[2] = cdata[iijson].EquipLevel3;
						charDataList[i].arEquipLevel[3] = cdata[iijson].EquipLevel4;
						charDataList[i].arEquipLevel[4] = cdata[iijson].EquipLevel5;
						charDataList[i].KanoPlay = cdata[iijson].KanoPlay;
						charDataList[i].SayoPlay = cdata[iijson].SayoPlay;
						charDataList[i].SummonGet = cdata[iijson].SummonGet;
					}
					else {
						// Mixed merge. Level comes from the DB when the server level is above 0
						// and is the server's value otherwise, so server 5 with DB 8 gives 8 and
						// server 0 gives 0. ReinStep, CharState and the first four ability levels
						// come from the DB, and all other fields from the server.
						charDataList[i].Level = cdata[iijson].Level > 0 ? dbdatalist[iilv].Level : cdata[iijson].Level;
						charDataList[i].ReinStep = dbdatalist[iilv].ReinStep;
						charDataList[i].CurStar = cdata[iijson].CurStar;
						charDataList[i].CharCount = cdata[iijson].CharCount;
						charDataList[i].CharState = dbdatalist[iilv].CharState;
						charDataList[i].PasvLevel = cdata[iijson].PasvLevel;
						charDataList[i].ActvLevel = cdata[iijson].ActvLevel;
						charDataList[i].KanoLevel = cdata[iijson].KanoLevel;
						charDataList[i].arAbilLevel[0] = dbdatalist[iilv].AbilLevel1;
						charDataList[i].arAbilLevel[1] = dbdatalist[iilv].AbilLevel2;
						charDataList[i].arAbilLevel[2] = dbdatalist[iilv].AbilLevel3;
						charDataList[i].arAbilLevel[3] = dbdatalist[iilv].AbilLevel4;
						charDataList[i].arAbilLevel[4] = cdata[iijson].AbilLevel5;
						charDataList[i].arEquipLevel[0] = cdata[iijson].EquipLevel1;
						charDataList[i].arEquipLevel[1] = cdata[iijson].EquipLevel2;
						charDataList[i].arEquipLevel[2] = cdata[iijson].EquipLevel3;
						charDataList[i].arEquipLevel[3] = cdata[iijson].EquipLevel4;
						charDataList[i].arEquipLevel[4] = cdata[iijson].EquipLevel5;
						charDataList[i].KanoPlay = cdata[iijson].KanoPlay;
						charDataList[i].SayoPlay = cdata[iijson].SayoPlay;
						charDataList[i].SummonGet = cdata[iijson].SummonGet;
					}
				}
				else {
					// A server-only character takes every field from the server and is queued for
					// insertion.
					bnewData = true;
					
					charDataList[i].Level = cdata[iijson].Level;
					charDataList[i].ReinStep = cdata[iijson].ReinStep;
					charDataList[i].CurStar = cdata[iijson].CurStar;
					charDataList[i].CharCount = cdata[iijson].CharCount;
					charDataList[i].CharState = cdata[iijson].CharState;
					charDataList[i].PasvLevel = cdata[iijson].PasvLevel;
					charDataList[i].ActvLevel = cdata[iijson].ActvLevel;
					charDataList[i].KanoLevel = cdata[iijson].KanoLevel;
					charDataList[i].arAbilLevel[0] = cdata[iijson].AbilLevel1;
					charDataList[i].arAbilLevel[1] = cdata[iijson].AbilLevel2;
					charDataList[i].arAbilLevel[2] = cdata[iijson].AbilLevel3;
					charDataList[i].arAbilLevel[3] = cdata[iijson].AbilLevel4;
					charDataList[i].arAbilLevel[4] = cdata[iijson].AbilLevel5;
					charDataList[i].arEquipLevel[0] = cdata[iijson].EquipLevel1;
					charDataList[i].arEquipLevel[1] = cdata[iijson].EquipLevel2;
					charDataList[i].arEquipLevel[2] = cdata[iijson].EquipLevel3;
					charDataList[i].arEquipLevel[3] = cdata[iijson].EquipLevel4;
					charDataList[i].arEquipLevel[4] = cdata[iijson].EquipLevel5;
					charDataList[i].KanoPlay = cdata[iijson].KanoPlay;
					charDataList[i].SayoPlay = cdata[iijson].SayoPlay;
					charDataList[i].SummonGet = cdata[iijson].SummonGet;
				}
			}
			else {
				// 서버 DB 기준
				if (iilv<dbdatalist.Count-1 && dbdatalist[iilv+1].ID.Equals(charDataList[i].ID)) {
					iilv++;
				}
				else {
					bnewData = true;
				}
				
				// A character absent from cdata gets starting values even when it has a DB row,
				// and its Level is left as it stands. A row is inserted only when the DB has none.
				charDataList[i].ReinStep = 0;
				charDataList[i].CurStar = charDataList[i].BaseStar;
				charDataList[i].CharCount = charDataList[i].CharCount;
				charDataList[i].CharState = 0;
				charDataList[i].IndexAtState = 0;
				charDataList[i].PasvLevel = 0;
				charDataList[i].ActvLevel = 1;
				charDataList[i].KanoLevel = 1;
				for (int j=0; j<5; j++) {
					charDataList[i].arAbilLevel[j] = (j==4) ? 1 : 0;
				}
				for (int j=0; j<5; j++) {
					charDataList[i].arEquipLevel[j] = -1;
				}
				charDataList[i].KanoPlay = false;
				charDataList[i].SayoPlay = false;
				charDataList[i].SummonGet = false;
			}
				
			// Effect indices are cleared for every character before the effects are reapplied
			// below.
			for (int j=0; j<5; j++) {
				charDataList[i].arAbilEfcIndex[j] = -1;
			}
			for (int j=0; j<5; j++) {
				charDataList[i].arEquipEfcIndex[j] = -1;
			}

			// 신규 데이터
			if (bnewData) {
				// The inserted row copies the merged values, so a server-only character is saved
				// with its server progress.
				CharData	cd = new CharData();
				cd.ID = charDataList[i].ID;
				cd.Level = charDataList[i].Level;
				cd.ReinStep = charDataList[i].ReinStep;
				cd.CurStar = charDataList[i].CurStar;
				cd.CharCount = charDataList[i].CharCount;
				cd.CharState = charDataList[i].CharState;
				cd.PasvLevel = charDataList[i].PasvLevel;
				cd.ActvLevel = charDataList[i].ActvLevel;
				cd.KanoLevel = charDataList[i].KanoLevel;
				cd.AbilLevel1 = charDataList[i].arAbilLevel[0];
				cd.AbilLevel2 = charDataList[i].arAbilLevel[1];
				cd.AbilLevel3 = charDataList[i].arAbilLevel[2];
				cd.AbilLevel4 = charDataList[i].arAbilLevel[3];
				cd.AbilLevel5 = charDataList[i].arAbilLevel[4];
				cd.EquipLevel1 = charDataList[i].arEquipLevel[0];
				cd.EquipLevel2 = charDataList[i].arEquipLevel[1];
				cd.EquipLevel3 = charDataList[i].arEquipLevel[2];
				cd.EquipLevel4 = charDataList[i].arEquipLevel[3];
				cd.EquipLevel5 = charDataList[i].arEquipLevel[4];
				cd.KanoPlay = charDataList[i].KanoPlay;
				cd.SayoPlay = charDataList[i].SayoPlay;
				cd.SummonGet = charDataList[i].SummonGet;
				
				newdataList.Add(cd);
			}
			
			charDataList[i].CurAtk = CalcCharAtk(charDataList[i].BaseAtk, charDataList[i].Level, charDataList[i].ReinStep, charDataList[i].BaseStar, charDataList[i].CurStar);
			charDataList[i].CurDef = CalcCharHp(charDataList[i].BaseDef, charDataList[i].Level, charDataList[i].ReinStep, charDataList[i].BaseStar, charDataList[i].CurStar);
			charDataList[i].CurHp = CalcCharDef(charDataList[i].BaseHp, charDataList[i].Level, charDataList[i].ReinStep, charDataList[i].BaseStar, charDataList[i].CurStar);
			charDataList[i].CurPrice = CalcCharLvUpPrice(charDataList[i].CurStar, charDataList[i].Level);
			
			for (int j=0; j<5; j++) {
				SetEfcCharAbil(i, j);
			}
			for (int j=0; j<5; j++) {
				SetEfcCharEquip(i, j);
			}
			

			// Owned characters are sorted the same way as in LoadCharData.
			iCharQuestIndexList.Add(-1);
			if (charDataList[i].Level>0) {
				iHaveCharCnt++;
				
				if (charDataList[i].Level>playData.HighestCharLv)	playData.HighestCharLv = charDataList[i].Level;
				if (charDataList[i].ReinStep>playData.HighestCharRein)	playData.HighestCharRein = charDataList[i].ReinStep;
				if (charDataList[i].CurStar>playData.HighestCharStar)	playData.HighestCharStar = charDataList[i].CurStar;
				
				switch (charDataList[i].CharState) {
				case		0 :
					iCharNoneList.Add(i);
					charDataList[i].IndexAtState = iCharNoneList.Count-1;
					break;
				case		1 :
					iCharBattleList.Add(i);
					charDataList[i].IndexAtState = iCharBattleList.Count - 1;
					break;
				case		2 :
					iCharQuestList.Add(i);
					iCharQuestIndexList[i] = GetQuestIndexChar(i);
					charDataList[i].IndexAtState = iCharQuestList.Count-1;
					break;
				}
			}
		}
		
		// 신규 데이터 Insert
		if (newdataList.Count>0) {
			connectDBMgr.InsertCharData(newdataList);
		}

		// Tops the battle lineup up to three from the front of the idle list. The state change
		// reaches the DB through the UpdateCharData call after the loop, not per character.
		while (iCharBattleList.Count<3) {
			if (iCharNoneList.Count<=0)		break;
			
			int	i = iCharNoneList[0];
			iCharNoneList.RemoveAt(0);
			iCharBattleList.Add(i);
			charDataList[i].CharState = 1;
		}
		
		// 서버 데이터로 Update
		connectDBMgr.UpdateCharData(charDataList, false);

		// Kano 캐릭터 정보	
		kanoCharDic.Clear();
		// Rebuilt after the merge so that each Kano slot maps to the character's merged KanoLevel.
		// It stops at the first negative slot.
		for (int i=0; i<kanoData.arSlot.Length; i++) {
			if (kanoData.arSlot[i]<0)	break;
			if (!kanoCharDic.ContainsKey(kanoData.arSlot[i]))
				kanoCharDic.Add(kanoData.arSlot[i], charDataList[CharIDToIndex(kanoData.arSlot[i])].KanoLevel);
		}
}
}
