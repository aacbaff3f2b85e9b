/*
 * DataMgr is a persistent Unity singleton that holds the game's static tables, the player's saved
 * state and the asset caches, and moves that data between bundled resources, server payloads and
 * the local database behind ConnectDBMgr. SetDBMgr must be called first: it attaches the database,
 * rebuilds all tables when the stored "updateall" value differs from UPDATE_ALL, and runs
 * CheckDBVer. LoadDBData then fills every table that is still null, so tables already replaced
 * through the LoadBase* methods are kept. The bCheck and bLoad* flags plus the null state of each
 * list tell the loaders what is already present. ResetData clears that state and unloads the asset
 * caches so a later LoadDBData starts from scratch.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using System.IO;
using ScottGarland;

public partial class DataMgr : MonoBehaviour
{
	private static DataMgr _instance;

	public const string PATH_XML = "Xml/";
	/// <summary>
	/// SetDBMgr compares this with the stored "updateall" pref, so changing it makes every device
	/// drop and recreate all database tables on its next launch; the other UPDATE_* values are only
	/// written to prefs in this code.
	/// </summary>
	public const int UPDATE_ALL = 5;
	public const int UPDATE_PLAY = 0;
	public const int UPDATE_EQUIP = 0;
	public const int UPDATE_LEFTTIME = 0;

	public static DataMgr Instance
	{
		// Lazily finds an existing DataMgr in the scene and only creates a new GameObject with one
		// attached when none exists; Awake then keeps that object alive across scene loads.
		get {
			if(_instance == null)
			{
				_instance = FindObjectOfType(typeof(DataMgr)) as DataMgr;
				if(_instance == null)
				{
					GameObject gogo = new GameObject("DataMgr");
					_instance = gogo.AddComponent<DataMgr>();
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Only the constructor sets this, to 9, and the private setter keeps other classes from
	/// changing it.
	/// </summary>
	public int iRefreshUserToken { get; private set; }

	public DataMgr()
	{
		iRefreshUserToken = 9;
	}

	/// <summary>
	/// Static forwarder that does nothing before an instance exists, unlike Instance, which would
	/// create one.
	/// </summary>
	public static void CheckMessageDataS(string key, string value)
	{
		if(_instance != null)
		{
			_instance.CheckMessageData(key, value);
		}
	}
	protected void CheckMessageData(string key, string value)
	{
		// Messages arriving before SetDBMgr has attached a database are dropped silently.
		if(connectDBMgr != null)
		{
			connectDBMgr.CheckMessageData(key, value);
		}
	}

	/// <summary>
	/// Clearing bCheck and bLoad makes SetDBMgr run CheckDBVer again and lets LoadDBData reload;
	/// every table set to null here is rebuilt by LoadDBData because its loads are gated on null
	/// checks.
	/// </summary>
	public void ResetData()
	{
		bCheck = false;
		bLoad = false;

		ResetAllValuemgr();

		Singleton<Global>.Clear();
		Singleton<StringMgr>.Clear();
		
		constData = null;
		diubf = null;
		SignInGoogle = false;
		SignInFacebook = false;
		SignInTwitter = false;
		SignInGameCenter = false;
		playData = null;
		stageDatas = null;
		equipData = null;
		kanoData = null;
		dailyData = null;
		attendData = null;
		
		iScenarioIndex = 0;
		iQuestCnt = 0;
		iQuestOpen = 0;
		iQuestAuto = 0;
		iQuestCharCnt = 0;
		iNewCharCnt = 0;
		iHaveCharCnt = 0;
		iBootyCount = 0;
		iShopCount = 0;
		iHighestDgDiff = 0;
		iEBoxCount = 0;
		// These restore the same defaults as the field initializers: three open slots, DGMaxJoin 2
		// and PVPMaxJoin 5.
		iKanoSlotOpen = 3;
		iKanoSetChar = 0;

		biCurGoldNormal = new BigInteger(0);
		biCurQuestGold = new BigInteger(0);

		DGMaxJoin = 2;
		PVPMaxJoin = 5;

		// Unlike its field initializer, this leaves kanoCharDic null rather than empty, so readers
		// after a reset see null until something assigns it again.
		kanoCharDic = null;

		reinDataList = null;
		worldDataList = null;
		scenarioDataWList = null;
		indexDataDic = null;
		gachaDataList = null;
		curioDataList = null;
		skillDataList = null;
		questDataList = null;

		newCharIndexWList = null;
		charDataList = null;
		iCharNoneList = null;
		iCharBattleList = null;
		iCharQuestList = null;
		iCharQuestIndexList = null;
		charBuyDataList = null;
		sEnemyList = null;
		dgClearList = null;
		dgEnemyList = null;
		dungeonDataWList = null;

		bootyDataList = null;
		bootySetList = null;
		bootyBuyDataList = null;
		iHaveBootyList = null;
		newBootyIndexWList = null;
		
		shopDataWList = null;
		achieveDataList = null;
		dailyQuestDataList = null;
		attendDataList = null;
		goalDataList = null;
		mailDataList = null;

		helpTexts = null;
		bannerDatas = null;

		// The Unload*Force calls release the cached icons, images, characters, audio and other
		// assets so that none of them outlive the data they belong to.
		UnloadCharIconForce();
		UnloadCharHexIconForce();
		UnloadBootyIconForce();
		UnloadGearIconForce();
		UnloadShopIconForce();
		UnloadQuestIconForce();
		UnloadDgIconForce();
		UnloadSkillIconForce();
		UnloadOSkillIconForce();
		UnloadBannerImgForce();
		UnloadBannerShopForce();
		UnloadPopupInfoForce();

		UnloadEvDungeonForce();

		UnloadIndexForce();
		UnloadIndexBGForce();
		UnloadCharIllustForce();
		UnloadKanoBGForce();
		UnloadSayoBGForce();
		UnloadKanoForce();
		UnloadBGForce();
		UnloadSpawnForce();
		UnloadCurioForce();

		UnloadCharLargeForce();
		UnloadCharForce();
		UnloadEnemyForce();
		UnloadVoiceForce();
		UnloadBGMForce();
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void ResetCheckLoad()
	{
		bCheck = false;
		bLoad = false;
	}

	public void SetDBMgr(ConnectDBMgr dbmgr)
	{
		connectDBMgr = dbmgr;

		// The default of -1 guarantees that a first launch, with no stored pref, takes this
		// branch; for example, a stored value of 4 against UPDATE_ALL 5 resets the prefs and drops
		// and recreates every table.
		if(PlayerPrefs.GetInt("updateall", -1) != UPDATE_ALL)
		{
			Debug.Log("UPDATE ALL");
			Global.ResetPrefs();

			connectDBMgr.DropAllTable();
			connectDBMgr.CreateAllTable();
		}
		// The current values are written after the comparison, so the rebuild runs only once per
		// UPDATE_ALL change.
		PlayerPrefs.SetInt("updateall", UPDATE_ALL);
		PlayerPrefs.SetInt("updateplay", UPDATE_PLAY);
		PlayerPrefs.SetInt("updateequip", UPDATE_EQUIP);
		PlayerPrefs.SetInt("updatelt", UPDATE_LEFTTIME);
		PlayerPrefs.Save();

		// bCheck stays true after the first CheckDBVer, so a repeated SetDBMgr in the same session
		// does not run the upgrade again.
		if(bCheck == false)
		{
			CheckDBVer();
		}
	}
	
	public void CheckDBVer()
	{
		// The flag is set before the early return, so a database that is already current still
		// counts as checked.
		bCheck = true;
		
		int iver = connectDBMgr.GetDBVer();
		if(iver >= 10)
		{
			return;
		}
		
		// Applies each missing upgrade step in ascending order; for example, a stored version of 7
		// runs UpdateDB(8), UpdateDB(9) and UpdateDB(10). A version of 10 or higher returns above
		// without changes.
		for(int ii=iver+1;ii<=10;++ii)
		{
			connectDBMgr.UpdateDB(ii);
		}

		// After an upgrade, bLoad is cleared so the data is treated as not yet loaded.
		bLoad = false;
	}

	public void LoadDBData()
	{
		bLoad = true;

		// Each table is loaded from the bundled JSON or XML only when it is still null, so tables
		// a server has already supplied through the LoadBase* methods are kept.
		if(constData == null)
		{
			constData = SelroLin.JsonConstData.LocalJsonConstData();
		}
		if(reinDataList == null)
		{
			reinDataList = SelroLin.JsonReinData.LocalReinDatas();
		}
		if(worldDataList == null)
		{
			worldDataList = SelroLin.JsonWorldmapData.LocalWorldDatas();
		}
		if(scenarioDataWList == null)
		{
			scenarioDataWList = SelroLin.JsonScenarioData.LocalScenarioDatas();
		}
		if(indexDataDic == null)
		{
			indexDataDic = SelroLin.sIndexData.ToIndexDic(SelroLin.JsonIndexData.LocalIndexDatas());
		}
		if(curioDataList == null)
		{
			curioDataList = SelroLin.JsonCurioData.LocalCurioDatas();
		}
		if(attendDataList == null)
		{
			LoadXmlAttendData();
		}
		if(sEnemyList == null)
		{
			LoadXmlEnemyData();
		}
		if(dgEnemyList == null)
		{
			LoadXmlDgEnemyData();
		}
		if(dungeonDataWList == null)
		{
			LoadXmlDungeonData();
		}
		if(bootySetList == null)
		{
			LoadXmlBootySetData();
		}
		if(skillDataList == null)
		{
			LoadXmlSkillData();
		}
		if(questDataList == null)
		{
			LoadXmlQuestData();
		}
		if(charDataList == null)
		{
			LoadXmlCharData();
		}
		if(bootyDataList == null)
		{
			LoadXmlBootyData();
		}
		if(gearDataList == null)
		{
			LoadXmlGearData();
		}
		if(shopDataWList == null)
		{
			LoadXmlShopData();
		}
		if(achieveDataList == null)
		{
			LoadXmlAchieveData();
		}
		if(dailyQuestDataList == null)
		{
			LoadXmlDailyQuestData();
		}
		if(goalDataList == null)
		{
			LoadXmlGoalData();
		}
		
		if(helpTexts == null)
		{
			LoadHelpText(null);
		}
		if(bannerDatas == null)
		{
			LoadBanner(null);
		}
		
		// Player data is loaded after the static tables because LoadBaseData calls
		// CheckStageDataCount, which does nothing while worldDataList is null.
		if(playData == null)
		{
			LoadBaseData();
		}
		
		if(bLoadDgClear == false)
		{
			LoadDgClearData();
		}
		
		// This whole player-specific block runs only while iCharBattleList is null; inside it,
		// each part is further gated by its own bLoad* flag or null check.
		if(iCharBattleList == null)
		{
			if(bLoadQuest == false)
			{
				LoadQuestData();
			}
			if(bLoadGear == false)
			{
				LoadGearData();
			}
			if(bLoadChar == false)
			{
				LoadCharData();
			}
			if(charBuyDataList == null)
			{
				LoadCharBuyData();
			}
			if(bLoadBooty == false)
			{
				LoadBootyData();
			}
			if(bootyBuyDataList == null)
			{
				LoadBootyBuyData();
			}
			if(bLoadShop == false)
			{
				LoadShopData();
			}
			if(bLoadAchieve == false)
			{
				LoadAchieveData();
			}
			if(bLoadDailyQuest == false)
			{
				LoadDailyQuestData();
			}
			if(bLoadGoal == false)
			{
				LoadGoalData();
			}
			if(mailDataList == null)
			{
				LoadRandMailData();
			}
		}
	}
	
	/// <summary>
	/// Clears each stat and price manager singleton so that its values are rebuilt from freshly
	/// loaded data instead of from the previous session.
	/// </summary>
	public void ResetAllValuemgr()
	{
		Singleton<AAtkMgr>.Clear();
		Singleton<ADefMgr>.Clear();
		Singleton<AGoldMgr>.Clear();
		Singleton<AHpMgr>.Clear();
		Singleton<AMovMgr>.Clear();
		Singleton<ARangeMgr>.Clear();
		Singleton<ARateMgr>.Clear();
		Singleton<ArtfPointMgr>.Clear();
		Singleton<ATimeMgr>.Clear();
		Singleton<CPowMgr>.Clear();
		Singleton<CPriceMgr>.Clear();
		Singleton<CRateMgr>.Clear();
		Singleton<DDecMgr>.Clear();
		Singleton<DIgnMgr>.Clear();
		Singleton<GTimeMgr>.Clear();
		Singleton<MHpMgr>.Clear();
		Singleton<OSkillMgr>.Clear();
		Singleton<PrimeMgr>.Clear();
		Singleton<QCompMgr>.Clear();
		Singleton<QGoldMgr>.Clear();
		Singleton<QPriceMgr>.Clear();
		Singleton<QTimeMgr>.Clear();
		Singleton<ReinPointMgr>.Clear();
		Singleton<ReinStageMgr>.Clear();
		Singleton<SRateMgr>.Clear();
		Singleton<SRTimeMgr>.Clear();
		Singleton<SSpdMgr>.Clear();
	}
	
	/// <summary>
	/// Reads every player table from the local database; this variant makes no database writes of
	/// its own apart from any done by CheckStageDataCount.
	/// </summary>
	public void LoadBaseData()
	{
		Debug.Log("LoadBaseData LOCAL");

		playData = connectDBMgr.GetPlayData();
		// HighestEquipLv is zeroed in memory only, after the database read.
		playData.HighestEquipLv = 0;
		// Attaches the player name as extra data in SmartBeat reports.
		SmartBeat.SmartBeat.addExtraData("PlayerName", playData.PlayerName);

		stageDatas = connectDBMgr.GetStageDatas();
		equipData = connectDBMgr.GetEquipData();
		kanoData = connectDBMgr.GetKanoData();
		dailyData = connectDBMgr.GetDailyData();

		CheckStageDataCount();
		CalcScenarioIndex();
	}
	/// <summary>
	/// Writes the supplied play, kano and equip data to the database before adopting them, so the
	/// stored copy matches memory, while stage and daily data are still read from the database.
	/// </summary>
	public void LoadBaseData(SelroLin.sPlayData pdata, SelroLin.sEquipData edata, SelroLin.sKanoData kdata)
	{
		Debug.Log("LoadBaseData P E K");
		
		// Zeroed before the write, so the stored copy also has HighestEquipLv 0.
		pdata.HighestEquipLv = 0;
		connectDBMgr.UpdatePlayData(pdata, false);
		connectDBMgr.UpdateKanoData(kdata, false);
		connectDBMgr.UpdateEquipData(edata, false);

		playData = pdata;
		SmartBeat.SmartBeat.addExtraData("PlayerName", playData.PlayerName);

		stageDatas = connectDBMgr.GetStageDatas();
		equipData = edata;
		kanoData = kdata;
		dailyData = connectDBMgr.GetDailyData();

		CheckStageDataCount();
		CalcScenarioIndex();
	}
	
	/// <summary>
	/// Full server sync that persists all five payloads first and then uses them as the in-memory
	/// state.
	/// </summary>
	public void LoadBaseData(SelroLin.sPlayData pdata, SelroLin.jStageData[] sdatas, SelroLin.sEquipData edata, SelroLin.sKanoData kdata, SelroLin.jDailyData ddata)
	{
		Debug.Log("LoadBaseData SERVER");

		pdata.HighestEquipLv = 0;
		connectDBMgr.UpdatePlayData(pdata, false);
		connectDBMgr.UpsertStageData(sdatas, false);
		connectDBMgr.UpdateEquipData(edata, false);
		connectDBMgr.UpdateKanoData(kdata, false);
		connectDBMgr.UpdateDailyData(ddata.ToDailyData(), false);
		
		playData = pdata;
		SmartBeat.SmartBeat.addExtraData("PlayerName", playData.PlayerName);

		// The stage array is copied in reverse order; for example, server order [A, B, C] becomes
		// stageDatas [C, B, A].
		stageDatas = new List<StageData>();
		for(int ii=sdatas.Length-1;ii>=0;--ii)
		{
			stageDatas.Add(sdatas[ii].ToStageData());
		}
		equipData = edata;
		kanoData = kdata;
		// ToDailyData is called a second time here, so the in-memory dailyData is a separate
		// conversion from the one written to the database.
		dailyData = ddata.ToDailyData();

		CheckStageDataCount();
		CalcScenarioIndex();
	}
	
	/// <summary>
	/// Makes sure there is one StageData per worldmap entry; it is skipped while either list is
	/// null, and it never removes stages when there are more stages than worlds.
	/// </summary>
	private void CheckStageDataCount()
	{
		if(stageDatas == null || worldDataList == null)
		{
			return;
		}
		
		if(stageDatas.Count < worldDataList.Length)
		{
			// The existing rows are written back before the new rows are upserted.
			connectDBMgr.UpdateStageData(stageDatas, false);
			
			// For example, with 3 stages and 5 worlds this creates a 2-element array, and the loop
			// adds stages with ID and WorldMap 4 and 5, StageBest 0, placed at rid 0 and 1.
			SelroLin.jStageData[] sdatas = new SelroLin.jStageData[worldDataList.Length-stageDatas.Count];
			int rid = 0;
			for(int ii=stageDatas.Count;ii<worldDataList.Length;++ii)
			{
				StageData sdata = new StageData();
				sdata.ID = ii+1;
				sdata.WorldMap = ii+1;
				sdata.StageBest = 0;
				stageDatas.Add(sdata);
				
				sdatas[rid] = new SelroLin.jStageData(sdata);
				++rid;
			}
			
			connectDBMgr.UpsertStageData(sdatas, false);
		}
	}
	
	public void LoadHelpText(string[] strdatas)
	{
		// A null or empty server list falls back to the built-in Japanese gameplay tips below, so
		// helpTexts is never left null or empty after this call.
		if(strdatas == null || strdatas.Length <= 0)
		{
			helpTexts = new string[]{
				"Re:Code時、ロスメモと装備強化ボックスを獲得することができます。",
				"クエストを通じて一定時間ごとに干渉力を獲得することができます。",
				"攻撃属性は2つの属性[物理/魔法]で区切られます。",
				"キャラクターの役割は、[タンカー/アタッカー/サポーター]の3種類です。",
				"キャラクター装備は、部位強化素材を使用して強化することができます。",
				"ロスメモはキャラクターの強化と、キャラクターアビリティのレベルアップができます。",
				"キャラクター重複時、重複キャラクターのセルフ（☆）を獲得できます。",
				"セルフを使用してEVOを行うと、レアリティを上げることができます。",
				"ダンジョンをクリアすると碧陽石、部位強化素材ボックスを獲得することができます。",
				"曜日別に入場可能なダンジョンが異なります。",
				"ダンジョンでは、キャラクターの基礎レベルが1に固定されます。",
				"碧陽石を使用してレリックの購入、強化を行うことができます。",
				"赤いオーラは、物理攻撃を無効化します。",
				"青いオーラは、魔法攻撃を無効化します。"
			};
		}
		else
		{
			helpTexts = strdatas;
		}
	}
	
	public void LoadBanner(SelroLin.JsonBannerData[] datas)
	{
		// A null input becomes an empty array, so readers can iterate bannerDatas without null
		// checks; an empty non-null array is stored as given.
		if(datas == null)
		{
			bannerDatas = new SelroLin.JsonBannerData[0];
		}
		else
		{
			bannerDatas = datas;
		}
	}

	public void ResetDailyData()
	{
		// Re-reading after the reset keeps the in-memory dailyData the same as the database row.
		connectDBMgr.ResetDailyData(true);
		dailyData = connectDBMgr.GetDailyData();
	}

	/// <summary>
	/// The LoadBase* methods replace a table with server data; because LoadDBData skips tables that
	/// are not null, those replacements survive a later LoadDBData.
	/// </summary>
	public void LoadBaseReinData(SelroLin.JsonReinData[] reinDatas)
	{
		if(reinDataList != null)
		{
			reinDataList = null;
		}
		
		reinDataList = reinDatas;
	}

	public void LoadBaseWorldmapData(SelroLin.JsonWorldmapData[] worldDatas)
	{
		if(worldDataList != null)
		{
			worldDataList = null;
		}
		
		worldDataList = worldDatas;
		// New worldmap entries may need new stage rows, so the stage count is checked again
		// straight away.
		CheckStageDataCount();
	}

	public void LoadBaseScenarioData(List<List<SelroLin.JsonScenarioData>> scenarioDatas)
	{
		if(scenarioDataWList != null)
		{
			scenarioDataWList = null;
		}
		
		scenarioDataWList = scenarioDatas;

		// The scenario position is recalculated because scenario and index data both feed
		// CalcScenarioIndex.
		CalcScenarioIndex();
	}

	public void LoadBaseIndexData(SelroLin.JsonIndexData[] indexDatas)
	{
		if(indexDataDic != null)
		{
			indexDataDic = null;
		}
		
		indexDataDic = SelroLin.sIndexData.ToIndexDic(indexDatas);

		CalcScenarioIndex();
	}

	public void LoadEventGachaData(SelroLin.JsonEventGachaData[] gachaDatas)
	{
		if(gachaDataList != null)
		{
			gachaDataList = null;
		}
		
		gachaDataList = gachaDatas;
	}

	public void LoadBaseCurioData(SelroLin.JsonCurioData[] curioDatas)
	{
		if(curioDataList != null)
		{
			curioDataList = null;
		}
		
		curioDataList = curioDatas;
	}

	public void LoadBaseSkillData(SelroLin.sSkillData[] skillDatas)
	{
		if(skillDataList != null)
		{
			skillDataList = null;
		}
		
		// The caller's array is stored, not copied, so the scaling below also changes the caller's
		// elements.
		skillDataList = skillDatas;

		for(int ii=0;ii<skillDataList.Length;++ii)
		{
			// Server float values are scaled by 0.01 here, as the XML loader does at parse time;
			// for example, 150 becomes 1.5. Calling this twice on the same array would scale the
			// values twice.
			skillDataList[ii].BaseValueF[0] = skillDataList[ii].BaseValueF[0]*0.01f;
			skillDataList[ii].BaseValueF[1] = skillDataList[ii].BaseValueF[1]*0.01f;
			skillDataList[ii].IncValueF[0] = skillDataList[ii].IncValueF[0]*0.01f;
			skillDataList[ii].IncValueF[1] = skillDataList[ii].IncValueF[1]*0.01f;
		}
	}
	
	public void LoadXmlSkillData()
	{
		if(skillDataList != null)
		{
			skillDataList = null;
		}
		
		// The asset must exist under Resources/Xml, or xmlasset is null and reading its text
		// throws.
		TextAsset xmlasset = Resources.Load("Xml/SkillData") as TextAsset;
		
		XmlDocument xmldoc = new XmlDocument();
		// A null resolver keeps the parser from fetching external DTDs or entities while it loads
		// the text.
		xmldoc.XmlResolver = null;
		xmldoc.LoadXml(xmlasset.text);
		// Each ROOT/DATA node becomes one entry, in document order; a missing child element makes
		// SelectSingleNode return null and the parse throw.
		XmlNodeList nodelist = xmldoc.SelectNodes("ROOT/DATA");
		
		skillDataList = new SelroLin.sSkillData[nodelist.Count];
		for(int ii=0;ii<nodelist.Count;++ii)
		{
			SelroLin.sSkillData skill;
			skill = new SelroLin.sSkillData();
			
			skill.ID = int.Parse(nodelist[ii].SelectSingleNode("ID").InnerText);
			skill.Path = nodelist[ii].SelectSingleNode("Path").InnerText;
			skill.Name = nodelist[ii].SelectSingleNode("Name").InnerText;
			skill.Con = nodelist[ii].SelectSingleNode("Con").InnerText;
			// Floats are parsed with the invariant culture, so "1.5" reads the same on devices
			// whose locale uses a comma as the decimal separator.
			skill.ReuseTime = float.Parse(nodelist[ii].SelectSingleNode("ReuseTime").InnerText, System.Globalization.CultureInfo.InvariantCulture);
			skill.Type = int.Parse(nodelist[ii].SelectSingleNode("TYPE").InnerText);
			
			skill.BaseValueI = new int[2];
			skill.BaseValueI[0] = int.Parse(nodelist[ii].SelectSingleNode("ValueI1").InnerText);
			skill.BaseValueI[1] = int.Parse(nodelist[ii].SelectSingleNode("ValueI2").InnerText);
			skill.IncValueI = new int[2];
			skill.IncValueI[0] = int.Parse(nodelist[ii].SelectSingleNode("IncI1").InnerText);
			skill.IncValueI[1] = int.Parse(nodelist[ii].SelectSingleNode("IncI2").InnerText);
			
			skill.BaseValueF = new float[2];
			// Percent-style values are scaled to fractions, for example ValueF1 25 becomes 0.25;
			// the ReuseTime and Time values are left unscaled.
			skill.BaseValueF[0] = float.Parse(nodelist[ii].SelectSingleNode("ValueF1").InnerText, System.Globalization.CultureInfo.InvariantCulture)*0.01f;
			skill.BaseValueF[1] = float.Parse(nodelist[ii].SelectSingleNode("ValueF2").InnerText, System.Globalization.CultureInfo.InvariantCulture)*0.01f;
			skill.IncValueF = new float[2];
			skill.IncValueF[0] = float.Parse(nodelist[ii].SelectSingleNode("IncF1").InnerText, System.Globalization.CultureInfo.InvariantCulture)*0.01f;
			skill.IncValueF[1] = float.Parse(nodelist[ii].SelectSingleNode("IncF2").InnerText, System.Globalization.CultureInfo.InvariantCulture)*0.01f;
			
			skill.BaseTime = float.Parse(nodelist[ii].SelectSingleNode("Time1").InnerText, System.Globalization.CultureInfo.InvariantCulture);
			skill.IncTime = float.Parse(nodelist[ii].SelectSingleNode("IncTime1").InnerText, System.Globalization.CultureInfo.InvariantCulture);
			
			skillDataList[ii] = skill;
		}
	}

	public void LoadBaseQuestData(SelroLin.sQuestData[] questDatas)
	{
		if(questDataList != null)
		{
			questDataList = null;
		}
		
		questDataList = questDatas;
		// iQuestCnt follows the table length, so it changes whenever the quest table is replaced.
		iQuestCnt = questDataList.Length;
	}
	
	public void LoadXmlQuestData()
	{
		if(questDataList != null)
		{
			questDataList = null;
		}
		
		TextAsset xmlasset = Resources.Load("Xml/QuestData") as TextAsset;
		
		XmlDocument xmldoc = new XmlDocument();
		xmldoc.XmlResolver = null;
		xmldoc.LoadXml(xmlasset.text);
		XmlNodeList nodelist = xmldoc.SelectNodes("ROOT/DATA");
		
		questDataList = new SelroLin.sQuestData[nodelist.Count];
		for(int ii=0;ii<nodelist.Count;++ii)
		{
			SelroLin.sQuestData quest = new SelroLin.sQuestData();
			
			quest.ID = int.Parse(nodelist[ii].SelectSingleNode("ID").InnerText);
			quest.Path = nodelist[ii].SelectSingleNode("Path").InnerText;
			quest.Name = nodelist[ii].SelectSingleNode("Name").InnerText;
			quest.RewardTime = int.Parse(nodelist[ii].SelectSingleNode("RewardTime").InnerText);
			
			// Rewards and prices are parsed as BigInteger from their decimal text, so they can go
			// beyond the range of long.
			quest.BaseReward = new BigInteger(nodelist[ii].SelectSingleNode("BaseReward").InnerText);
			quest.BasePrice = new BigInteger(nodelist[ii].SelectSingleNode("BasePrice").InnerText);
			
			questDataList[ii] = quest;
		}
		iQuestCnt = questDataList.Length;
	}
#region manageAssets

	/// <summary>
	/// These are static, so they are shared by every DataMgr instance and stay set across scene
	/// loads until ResetData nulls them.
	/// </summary>
	public static SelroLin.JsonConstData constData;
	public static SelroLin.sPlayData playData;
	public static List<StageData> stageDatas;
	public static SelroLin.sEquipData equipData;
	public static SelroLin.sKanoData kanoData;
	public static DailyData dailyData;
	public static AttendData attendData;
	
	public int iScenarioIndex;
	
	public int iQuestCnt;
	public int iQuestOpen;
	public int iQuestAuto;
	public int iQuestCharCnt;
	public int iNewCharCnt;
	public int iHaveCharCnt;
	public int iBootyCount;
	public int iShopCount;
	public int iHighestDgDiff;
	private int iEBoxCount;
	public int iKanoSetChar;

	/// <summary>
	/// The initializers here are the same defaults that ResetData restores.
	/// </summary>
	public int iKanoSlotOpen = 3;
	
	private BigInteger biCurGoldNormal = new BigInteger(0);
	public BigInteger biCurQuestGold = new BigInteger(0);
	
	public int DGMaxJoin = 2;
	public int PVPMaxJoin = 5;
	
	public Dictionary<int, int> kanoCharDic = new Dictionary<int, int>();

	public SelroLin.JsonReinData[] reinDataList;
	public SelroLin.JsonWorldmapData[] worldDataList;
	public List<List<SelroLin.JsonScenarioData>> scenarioDataWList;
	public Dictionary<string, List<List<SelroLin.sIndexData>>> indexDataDic;
	public SelroLin.JsonEventGachaData[] gachaDataList;
	public SelroLin.JsonCurioData[] curioDataList;
	
	public SelroLin.sSkillData[] skillDataList;
	public SelroLin.sQuestData[] questDataList;
	public List<List<int>> newCharIndexWList;
	public SelroLin.sCharData[] charDataList;
	public List<int> iCharNoneList;
	public List<int> iCharBattleList;
	public List<int> iCharQuestList;
	public List<int> iCharQuestIndexList;
	public CharBuyData[] charBuyDataList;
	public List<Global.sEnemyGroup> sEnemyList;
	public DgClearData[] dgClearList;
	public SelroLin.sEnemyData[] dgEnemyList;
	public List<List<SelroLin.sDungeonData>> dungeonDataWList;
	
	public SelroLin.sEnemyData[] evDgEnemyList;
	public SelroLin.jEvDgData eventDungeon;
	public SelroLin.jEvDgStageData[] evDgStageList;
	public SelroLin.jEvDgRewData[] evDgRewList;
	public SelroLin.jPlayEvDgData playEvDgData;
	
	public SelroLin.sBootyData[] bootyDataList;
	public SelroLin.sBootySetData[] bootySetList;
	public BootyBuyData[] bootyBuyDataList;
	public List<int> iHaveBootyList;
	public List<List<int>> newBootyIndexWList;
	
	public SelroLin.sGearData[] gearDataList;
	public int[] arIGearIDToIndex;
	
	public List<List<SelroLin.sShopData>> shopDataWList;
	
	public SelroLin.sAchieveData[] achieveDataList;
	
	public SelroLin.sDailyQuestData[] dailyQuestDataList;
	
	public SelroLin.sAttendData[] attendDataList;
	
	public SelroLin.sGoalData[] goalDataList;

	public List<SelroLin.sMailData> mailDataList;

	public string[] helpTexts;
	public SelroLin.JsonBannerData[] bannerDatas;
	
	/// <summary>
	/// The asset caches are keyed by name; the Unload*Force calls in ResetData release them.
	/// </summary>
	private Dictionary<string, SelroLin.KVAssetRef> assetRefCharLargeDic;
	private Dictionary<string, SelroLin.KVAssetRef> assetRefCharDic;
	private Dictionary<string, SelroLin.KVAssetRef> assetRefEnemyDic;
	private Dictionary<string, SelroLin.KVAssetVoiceRef> assetRefVoiceDic;
	
	private Dictionary<string, SelroLin.KVAssetRef> assetRefBGMDic;
	private Dictionary<string, E7.Introloop.IntroloopAudio> ilaBGMDic;

	private bool bUnloadCharLarge;
	private bool bUnloadChar;
	private bool bUnloadEnemy;
	private bool bUnloadVoice;
	private bool bUnloadBGM;

#endregion

	/// <summary>
	/// bLoad is set at the start of LoadDBData and cleared by ResetData, ResetCheckLoad and
	/// CheckDBVer after an upgrade; the other bLoad* flags gate their sections inside LoadDBData.
	/// </summary>
	protected bool bLoad;
	protected bool bLoadDgClear;
	protected bool bLoadQuest;
	protected bool bLoadChar;
	protected bool bLoadGear;
	protected bool bLoadBooty;
	protected bool bLoadShop;
	protected bool bLoadAchieve;
	protected bool bLoadDailyQuest;
	protected bool bLoadGoal;

	/// <summary>
	/// bCheck is set by CheckDBVer and stops SetDBMgr from running the version check a second time.
	/// </summary>
	protected bool bCheck;
	
	protected string strAccessToken = string.Empty;
	protected string strUserToken = string.Empty;

	protected ConnectDBMgr connectDBMgr;

#region Postel
	// =========================
	// New Postel version
	public	const	int		N_Loading			= -1;	// 받는 중 (or 처리 중)
	public	const	int		N_Success			= 0;	// 요청 성공
	public	const	int		N_Internet			= 1;	// 인터넷 연결이 안됨
	public	const	int		N_Cancel			= 2;	// 요청시 실패 혹은 취소
	public	const	int		N_Fault				= 3;	// 로직상의 오류
	public	const	int		N_Etc				= 9;	// 기타
	// =========================
#endregion
}
