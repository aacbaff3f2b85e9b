/*
 * Defines the serializable containers that carry game state and master tables as JSON between the
 * client and a server, plus built-in tables returned by static Local methods. Constructors turn
 * runtime objects such as StageData, DailyData, LeftTimeData and the s-prefixed arrays into
 * j-prefixed records one element at a time, keeping input order. Several classes implement Unity's
 * ISerializationCallbackReceiver so a DateTime can travel as a formatted string: OnBeforeSerialize
 * writes the string just before JsonUtility writes JSON, and OnAfterDeserialize parses it back
 * just after reading. JsonReinMainData also applies a Rein result to the play and equip objects it
 * builds before they are sent.
 */
namespace SelroLin {
	using System;
	using System.Globalization;
	using System.Collections.Generic;
	using UnityEngine;
    using ScottGarland;

    /////////////////////////////////////////////////////////////////////
    // システムデータをJSON文字列で送受信するためのクラス

    /// <summary>
    /// JSONクラス：システムデータリクエストのリターン
    /// </summary>
    [Serializable]
    public class JsonSystemData {
        /// <summary>
        /// Each field holds one whole master table from a single response. No field has an
        /// initializer, so on an object built with new every array stays null until it is assigned
        /// or read from JSON; readers should check before indexing.
        /// </summary>
        public JsonReinData[] reinDatas;
        public JsonWorldmapData[] worldmapDatas;
        public JsonScenarioData[] scenarioDatas;
        public JsonIndexData[] indexDatas;
        public JsonCurioData[] curioDatas;
        public sSkillData[] skillDatas;
        public sCharData[] charDatas;
        /// <summary>
        /// Three separate tables share the sEnemyData element type; they are kept apart only by
        /// field name, so they must be read from the matching key.
        /// </summary>
        public sEnemyData [] enemyDatas, evDgEnemyDatas, dgEnemyDatas;
        public sDungeonData[] dungeonDatas;
        public sQuestData[] questDatas;
        public sBootyData[] bootyDatas;
        public sBootySetData[] bootySetDatas;
        public sGearData[] gearDatas;
        public sShopData[] shopDatas;
        public sAchieveData[] achieveDatas;
        public sDailyQuestData[] dailyQuestDatas;
        public sGoalData[] goalDatas;
        public sAttendData[] attendDatas;
        /// <summary>
        /// Help texts arrive as plain strings, in the order the response lists them.
        /// </summary>
        public string[] helpTextDatas;
        public JsonBannerData[] bannerDatas;
        public JsonEventGachaData[] eventGachaDatas;
    }
	/////////////////////////////////////////////////////////////////////
	// 全体データをJSON文字列で送受信するためのクラス

	/// <summary>
	/// JSONクラス：ゲーム全体でやり取りするデータ
	/// </summary>
	[Serializable]
    public class JsonAllData : ISerializationCallbackReceiver {
        /// <summary>
        /// Private and without SerializeField, so JsonUtility neither writes nor reads it;
        /// serverTime is the only form of this value that appears in the JSON.
        /// </summary>
        private DateTime serverDT = new DateTime();
        public jAuthData authData;
        public sPlayData playData;
        public jStageData[] stageDatas;
        public sEquipData equipData;
        public sKanoData kanoData;
        public jDailyData dailyData;

        // イベントダンジョン
        public jEvDgData evDgData;
        /// <summary>
        /// Event dungeon stage and reward tables arrive here beside the single event and play
        /// records above.
        /// </summary>
        public jEvDgStageData[] evDgStageDatas;
        public jEvDgRewData[] evDgRewardDatas;
        public jPlayEvDgData playEvDgData;

        public bool isNewDevice;
        /// <summary>
        /// Wire form of ServerDateTime. OnBeforeSerialize overwrites it from ServerDateTime, so a
        /// string assigned here directly is lost when the object is serialized; set ServerDateTime
        /// instead.
        /// </summary>
        public string serverTime;
        /// <summary>
        /// Both getter and setter go straight to serverDT, so the value set here is exactly what
        /// OnBeforeSerialize formats.
        /// </summary>
        public DateTime ServerDateTime {
            get { return serverDT; }
            set { serverDT = value; }
        }
        /// <summary>
        /// The pattern keeps whole seconds only, so fractional seconds and DateTimeKind are
        /// dropped; a value read back equals the original only at one-second resolution. The
        /// invariant culture keeps digits and separators the same on every device locale, which the
        /// invariant-culture parse on the reading side depends on.
        /// </summary>
        public void OnBeforeSerialize() {
            serverTime = ServerDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// An empty or unparsable serverTime leaves ServerDateTime as it was, which is
        /// default(DateTime) on a new object. TryParse reads it with the invariant culture.
        /// </summary>
        public void OnAfterDeserialize() {
            if(!string.IsNullOrEmpty(serverTime)) {
                DateTime temptime = new DateTime();
                // With DateTimeStyles.None and no offset in the text, the parsed value has
                // DateTimeKind.Unspecified, whatever kind the sender had.
                if(DateTime.TryParse(serverTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out temptime)) {
                    ServerDateTime = temptime;
                }
            }
        }

        // 各データ

        public JsonLeftTimeData leftTimeDatas = new JsonLeftTimeData();
        /// <summary>
        /// These containers start non-null on an object built with new, unlike the arrays above, so
        /// callers can reach their members without a null check on a freshly constructed instance.
        /// </summary>
        public JsonCharData charDatas = new JsonCharData();
        public JsonCharBuyData charBuyDatas = new JsonCharBuyData();
        public JsonDgClearData dgClearDatas = new JsonDgClearData();
        public JsonQuestData questDatas = new JsonQuestData();
        public JsonBootyData bootyDatas = new JsonBootyData();
        public JsonBootyBuyData bootyBuyDatas = new JsonBootyBuyData();
        public JsonGearData gearDatas = new JsonGearData();
        public JsonShopData shopDatas = new JsonShopData();
        public JsonAchieveData achieveDatas = new JsonAchieveData();
        public JsonDailyQuestData dailyQuestDatas = new JsonDailyQuestData();
        public JsonGoalData goalDatas = new JsonGoalData();

	}
	/////////////////////////////////////////////////////////////////////
	// メインデータをJSON文字列で送受信するためのクラス

	/// <summary>
	/// JSONクラス：ゲームの基本データ
	/// </summary>
	[Serializable]
	public class JsonMainData {
        /// <summary>
        /// Smallest state packet: play, stage and equip data only, with no daily or inventory
        /// lists.
        /// </summary>
        public sPlayData playData;
        public jStageData[] stageDatas;
        public sEquipData equipData;
        public JsonMainData() { }
        /// <summary>
        /// Stores the references as passed; the stage array is shared with the caller, so later
        /// edits to either side are visible in both.
        /// </summary>
        public JsonMainData(sPlayData pdata, jStageData[] sdatas, sEquipData edata) {
            playData = pdata;
            stageDatas = sdatas;
            equipData = edata;
        }
        /// <summary>
        /// Builds a fresh array of the same length and wraps each StageData in a jStageData in list
        /// order; three stages give a three-element array, an empty list gives an empty array, and
        /// a null list throws on Count.
        /// </summary>
        public JsonMainData(sPlayData pdata, List<StageData> sdatas, sEquipData edata) {
            playData = pdata;
            stageDatas = new jStageData[sdatas.Count];
            for(int i=0; i<stageDatas.Length; i++) {
                stageDatas[i] = new jStageData(sdatas[i]);
            }
            equipData = edata;
        }
    }

    /// <summary>
    /// JSONクラス：ゲームの基本データ（デイリー情報付き）
    /// </summary>
    [Serializable]
    public class JsonMainDailyData {
        /// <summary>
        /// Extends the main packet with daily data and five converted item lists. Both constructors
        /// fill every field and differ only in how stageDatas is produced.
        /// </summary>
        public sPlayData playData;
        public jStageData[] stageDatas;
        public sEquipData equipData;
        public jDailyData dailyData;
        public jCharData[] charItems;
        public jBootyBuyData[] bootyBuyItems;
        public jBootyData[] bootyItems;
        public jQuestData[] questItems;
        public jLeftTimeData[] leftTimeItems;
        public JsonMainDailyData() { }
        /// <summary>
        /// Takes an already built jStageData array and stores it without copying; every other input
        /// is converted below.
        /// </summary>
        public JsonMainDailyData(sPlayData pdata, jStageData[] sdatas, sEquipData edata, DailyData ddata, 
                                    sCharData[] chdatas, BootyBuyData[] bbdatas, sBootyData[] bodatas, sQuestData[] datalist, List<LeftTimeData> ltdatas) {
            playData = pdata;
            stageDatas = sdatas;
            equipData = edata;
            // Daily data is always rebuilt as a jDailyData from the runtime DailyData rather than
            // stored as passed.
            dailyData = new jDailyData(ddata);
            // Each conversion loop sizes its target from the source and converts index by index,
            // so order is preserved and an empty source gives an empty array; a null source throws
            // on Length or Count.
            charItems = new jCharData[chdatas.Length];
            for(int i=0; i<charItems.Length; i++) {
                charItems[i] = new jCharData(chdatas[i]);
            }
            bootyBuyItems = new jBootyBuyData[bbdatas.Length];
            for(int i=0; i<bootyBuyItems.Length; i++) {
                bootyBuyItems[i] = new jBootyBuyData(bbdatas[i]);
            }
            bootyItems = new jBootyData[bodatas.Length];
            for(int i=0; i<bootyItems.Length; i++) {
                bootyItems[i] = new jBootyData(bodatas[i]);
            }
            questItems = new jQuestData[datalist.Length];
            for(int i=0; i<questItems.Length; i++) {
                // Only ID, Level and AutoReward are carried over from each sQuestData; any other
                // member of that type is not part of this packet.
                questItems[i] = new jQuestData(datalist[i].ID, datalist[i].Level, datalist[i].AutoReward);
            }
            leftTimeItems = new jLeftTimeData[ltdatas.Count];
            for(int i=0; i<leftTimeItems.Length; i++) {
                leftTimeItems[i] = new jLeftTimeData(ltdatas[i]);
            }
        }
        /// <summary>
        /// Same result as the overload above, except the stage array is built here from StageData
        /// objects instead of being taken as given.
        /// </summary>
        public JsonMainDailyData(sPlayData pdata, List<StageData> sdatas, sEquipData edata, DailyData ddata, 
                                    sCharData[] chdatas, BootyBuyData[] bbdatas, sBootyData[] bodatas, sQuestData[] datalist, List<LeftTimeData> ltdatas) {
            playData = pdata;
            stageDatas = new jStageData[sdatas.Count];
            for(int i=0; i<stageDatas.Length; i++) {
                stageDatas[i] = new jStageData(sdatas[i]);
            }
            equipData = edata;
            dailyData = new jDailyData(ddata);
            charItems = new jCharData[chdatas.Length];
            for(int i=0; i<charItems.Length; i++) {
                charItems[i] = new jCharData(chdatas[i]);
            }
            bootyBuyItems = new jBootyBuyData[bbdatas.Length];
            for(int i=0; i<bootyBuyItems.Length; i++) {
                bootyBuyItems[i] = new jBootyBuyData(bbdatas[i]);
            }
            bootyItems = new jBootyData[bodatas.Length];
            for(int i=0; i<bootyItems.Length; i++) {
                bootyItems[i] = new jBootyData(bodatas[i]);
            }
            questItems = new jQuestData[datalist.Length];
            for(int i=0; i<questItems.Length; i++) {
                questItems[i] = new jQuestData(datalist[i].ID, datalist[i].Level, datalist[i].AutoReward);
            }
            leftTimeItems = new jLeftTimeData[ltdatas.Count];
            for(int i=0; i<leftTimeItems.Length; i++) {
                leftTimeItems[i] = new jLeftTimeData(ltdatas[i]);
            }
        }
    }

	/// <summary>
	/// JSONクラス：ゲームの基本データをセーブする際に用いる
	/// </summary>
	[Serializable]
	public class JsonSaveAllData {
        /// <summary>
        /// Stored as passed, with no copying or conversion, so it is shared with the caller.
        /// </summary>
        public jIdDescBody transData;
        public sPlayData playData;
        public jStageData[] stageDatas;
        public sEquipData equipData;
        public jDailyData dailyData;
        public jCharData[] charItems;
        public jBootyBuyData[] bootyBuyItems;
        public jBootyData[] bootyItems;
        public jQuestData[] questItems;
        public jLeftTimeData[] leftTimeItems;
        public JsonSaveAllData() { }
        public JsonSaveAllData(jIdDescBody tdata, sPlayData pdata, jStageData[] sdatas, sEquipData edata, DailyData ddata, 
                                sCharData[] chdatas, BootyBuyData[] bbdatas, sBootyData[] bodatas, sQuestData[] datalist, List<LeftTimeData> ltdatas) {
            transData = tdata;
            // Unlike JsonMainDailyData, play and equip data are passed through their own
            // constructors here, so this object holds instances built from the inputs rather than
            // the caller's own references.
            playData = new sPlayData(pdata);
            // Clone gives a new array of the same length, so replacing an entry in stageDatas does
            // not change the caller's array; the elements themselves are whatever Clone copies for
            // jStageData.
            stageDatas = (jStageData[])sdatas.Clone();
            equipData = new sEquipData(edata);
            dailyData = new jDailyData(ddata);
            charItems = new jCharData[chdatas.Length];
            for(int i=0; i<charItems.Length; i++) {
                charItems[i] = new jCharData(chdatas[i]);
            }
            bootyBuyItems = new jBootyBuyData[bbdatas.Length];
            for(int i=0; i<bootyBuyItems.Length; i++) {
                bootyBuyItems[i] = new jBootyBuyData(bbdatas[i]);
            }
            bootyItems = new jBootyData[bodatas.Length];
            for(int i=0; i<bootyItems.Length; i++) {
                bootyItems[i] = new jBootyData(bodatas[i]);
            }
            questItems = new jQuestData[datalist.Length];
            for(int i=0; i<questItems.Length; i++) {
                questItems[i] = new jQuestData(datalist[i].ID, datalist[i].Level, datalist[i].AutoReward);
            }
            leftTimeItems = new jLeftTimeData[ltdatas.Count];
            for(int i=0; i<leftTimeItems.Length; i++) {
                leftTimeItems[i] = new jLeftTimeData(ltdatas[i]);
            }
        }
        /// <summary>
        /// Same as the overload above, except stages are converted from StageData one by one
        /// instead of cloned from a jStageData array.
        /// </summary>
        public JsonSaveAllData(jIdDescBody tdata, sPlayData pdata, List<StageData> sdatas, sEquipData edata, DailyData ddata, 
                                sCharData[] chdatas, BootyBuyData[] bbdatas, sBootyData[] bodatas, sQuestData[] datalist, List<LeftTimeData> ltdatas) {
            transData = tdata;
            playData = new sPlayData(pdata);
            stageDatas = new jStageData[sdatas.Count];
            for(int i=0; i<stageDatas.Length; i++) {
                stageDatas[i] = new jStageData(sdatas[i]);
            }
            equipData = new sEquipData(edata);
            dailyData = new jDailyData(ddata);
            charItems = new jCharData[chdatas.Length];
            for(int i=0; i<charItems.Length; i++) {
                charItems[i] = new jCharData(chdatas[i]);
            }
            bootyBuyItems = new jBootyBuyData[bbdatas.Length];
            for(int i=0; i<bootyBuyItems.Length; i++) {
                bootyBuyItems[i] = new jBootyBuyData(bbdatas[i]);
            }
            bootyItems = new jBootyData[bodatas.Length];
            for(int i=0; i<bootyItems.Length; i++) {
                bootyItems[i] = new jBootyData(bodatas[i]);
            }
            questItems = new jQuestData[datalist.Length];
            for(int i=0; i<questItems.Length; i++) {
                questItems[i] = new jQuestData(datalist[i].ID, datalist[i].Level, datalist[i].AutoReward);
            }
            leftTimeItems = new jLeftTimeData[ltdatas.Count];
            for(int i=0; i<leftTimeItems.Length; i++) {
                leftTimeItems[i] = new jLeftTimeData(ltdatas[i]);
            }
        }
    }

	/// <summary>
	/// JSONクラス：再臨リクエストのリターン
	/// </summary>
	[Serializable]
	public class JsonReinMainData {
        public int ReturnType; // 0:通常 1:再臨 2:無限再臨 3:標準報酬
        /// <summary>
        /// The Rein points of this result as BigInteger.ToString text, so a value of any size
        /// travels as a JSON string.
        /// </summary>
        public string _ReturnReinPoint;
        /// <summary>
        /// The ABox amount of this result as given by the caller; the same amount is also added to
        /// equipData below.
        /// </summary>
        public int ReturnABox;
        public sPlayData playData;
        public jStageData[] stageDatas;
        public sEquipData equipData;
        public jDailyData dailyData;
        public jLogReinBody logData;
        public jCharData[] charItems;
        public jBootyBuyData[] bootyBuyItems;
        public jBootyData[] bootyItems;
        public jLeftTimeData[] leftTimeItems;

        public JsonReinMainData() { }
        /// <summary>
        /// Builds a Rein result packet: it records the inputs, builds new play and equip objects
        /// from pdata and edata, applies the result to those new objects, and converts the
        /// remaining lists. The adjustments act on the objects built here, not on the ones passed
        /// in.
        /// </summary>
        public JsonReinMainData(int ireturntype, BigInteger bireinpoint, int abox, sPlayData pdata, jStageData[] sdatas, sEquipData edata, DailyData ddata,
                                string prevrein, string addrein, sCharData[] chdatas, BootyBuyData[] bbdatas, sBootyData[] bodatas, List<LeftTimeData> ltdatas) {
            ReturnType = ireturntype;
            _ReturnReinPoint = bireinpoint.ToString();
            ReturnABox = abox;
            playData = new sPlayData(pdata);
            // Cloned array, so the caller's stage array is not replaced by edits to this one.
            stageDatas = (jStageData[])sdatas.Clone();
            equipData = new sEquipData(edata);
            dailyData = new jDailyData(ddata);
            // StageRein is raised to Stage only when Stage is higher; with Stage 820 and StageRein
            // 700 it becomes 820, while Stage 500 leaves 700 unchanged.
            if(playData.Stage > playData.StageRein) {
                playData.StageRein = playData.Stage;
            }
            // Derived from StageBest, one level per 100 stages starting at 1: StageBest 0 or 99
            // gives 1, 250 gives 3, 1000 gives 11.
            playData.OperatorLevel = (int)(playData.StageBest/100) + 1;
            // The same BigInteger that was stored as text above is added to the running total, so
            // _ReturnReinPoint shows the gain while GameReinPoint holds the new sum.
            playData.GameReinPoint += bireinpoint;
            // The ABox gain is added both to the current balance and to AccumEBox, so both grow by
            // the same amount in one step.
            equipData.ABox += abox;
            equipData.AccumEBox += abox;
            // The log record takes the two Rein strings as given, with fixed values for its other
            // four arguments.
            logData = new jLogReinBody(prevrein, addrein, -1, 0, 0, 0);
            charItems = new jCharData[chdatas.Length];
            for(int i=0; i<charItems.Length; i++) {
                charItems[i] = new jCharData(chdatas[i]);
            }
            bootyBuyItems = new jBootyBuyData[bbdatas.Length];
            for(int i=0; i<bootyBuyItems.Length; i++) {
                bootyBuyItems[i] = new jBootyBuyData(bbdatas[i]);
            }
            bootyItems = new jBootyData[bodatas.Length];
            for(int i=0; i<bootyItems.Length; i++) {
                bootyItems[i] = new jBootyData(bodatas[i]);
            }
            leftTimeItems = new jLeftTimeData[ltdatas.Count];
            for(int i=0; i<leftTimeItems.Length; i++) {
                leftTimeItems[i] = new jLeftTimeData(ltdatas[i]);
            }
        }
        /// <summary>
        /// Same steps as the overload above; only the stage array differs, built here by converting
        /// each StageData in list order instead of cloning.
        /// </summary>
        public JsonReinMainData(int ireturntype, BigInteger bireinpoint, int abox, sPlayData pdata, List<StageData> sdatas, sEquipData edata, DailyData ddata, 
                                string prevrein, string addrein, sCharData[] chdatas, BootyBuyData[] bbdatas, sBootyData[] bodatas, List<LeftTimeData> ltdatas) {
            ReturnType = ireturntype;
            _ReturnReinPoint = bireinpoint.ToString();
            ReturnABox = abox;
            playData = new sPlayData(pdata);
            stageDatas = new jStageData[sdatas.Count];
            for(int i=0; i<stageDatas.Length; i++) {
                stageDatas[i] = new jStageData(sdatas[i]);
            }
            equipData = new sEquipData(edata);
            dailyData = new jDailyData(ddata);
            if(playData.Stage > playData.StageRein) {
                playData.StageRein = playData.Stage;
            }
            playData.OperatorLevel = (int)(playData.StageBest/100) + 1;
            playData.GameReinPoint += bireinpoint;
            equipData.ABox += abox;
            equipData.AccumEBox += abox;
            logData = new jLogReinBody(prevrein, addrein, -1, 0, 0, 0);
            charItems = new jCharData[chdatas.Length];
            for(int i=0; i<charItems.Length; i++) {
                charItems[i] = new jCharData(chdatas[i]);
            }
            bootyBuyItems = new jBootyBuyData[bbdatas.Length];
            for(int i=0; i<bootyBuyItems.Length; i++) {
                bootyBuyItems[i] = new jBootyBuyData(bbdatas[i]);
            }
            bootyItems = new jBootyData[bodatas.Length];
            for(int i=0; i<bootyItems.Length; i++) {
                bootyItems[i] = new jBootyData(bodatas[i]);
            }
            leftTimeItems = new jLeftTimeData[ltdatas.Count];
            for(int i=0; i<leftTimeItems.Length; i++) {
                leftTimeItems[i] = new jLeftTimeData(ltdatas[i]);
            }
        }
    }

	/////////////////////////////////////////////////////////////////////
	// システム全般のデータをJSON文字列で送受信するためのクラス

	/// <summary>
	/// JSONクラス：再臨データ
	/// </summary>
	[Serializable]
	public class JsonReinData {
        /// <summary>
        /// Five coefficients for one tier of the Rein table; the constructor takes them in the same
        /// order as these fields.
        /// </summary>
        public double F_ReinHurdleStage;
        public double F_ReinBase;
        public double F_ReinConst1;
        public double F_ReinConst2;
        public double F_ReinConst1Dec;
        public JsonReinData() {}
        public JsonReinData(double fstage, double freinbase, double fconst1, double fconst2, double fconst1dec) {
            F_ReinHurdleStage = fstage;
            F_ReinBase = freinbase;
            F_ReinConst1 = fconst1;
            F_ReinConst2 = fconst2;
            F_ReinConst1Dec = fconst1dec;
        }
        /// <summary>
        /// Built-in table of three tiers with F_ReinHurdleStage rising as 1, 6700, 12000. A new
        /// array and new objects are made on each call, so callers may change the result freely.
        /// </summary>
        public static JsonReinData[] LocalReinDatas() {
            JsonReinData[] arRes = new JsonReinData[3]; 
            arRes[0] = new JsonReinData(1d, 57d, 1.020d, 1.1d, 0d);
            arRes[1] = new JsonReinData(6700d, 57d, 1.027d, 1.1d, 0.007d);
            arRes[2] = new JsonReinData(12000d, 57d, 1.0155d, 1.1d, 0.001d);
            return arRes;
        }
    }

	/// <summary>
	/// JSONクラス：WorldMapデータ
	/// </summary>
	[Serializable]
	public class JsonWorldmapData {
        public string ScenarioName;
        public long MaxStage;
        public string BGMName;
        public string[] BGNames;
        public JsonWorldmapData() {}
        /// <summary>
        /// params lets callers list background names inline; the array params produces is stored
        /// directly as BGNames.
        /// </summary>
        public JsonWorldmapData(string scenario, long istage, string bgmname, params string[] bgnames) {
            ScenarioName = scenario;
            MaxStage = istage;
            BGMName = bgmname;
            BGNames = bgnames;
        }
        /// <summary>
        /// Six built-in worlds with MaxStage rising 500, 1000, 2000, 3000, 4000, 5000. Each
        /// MaxStage equals the largest PostStage of the matching list in LocalScenarioDatas, and
        /// background names may repeat within one world, as in the first entry.
        /// </summary>
        public static JsonWorldmapData[] LocalWorldDatas() {
            JsonWorldmapData[] arRes = new JsonWorldmapData[6];
            arRes[0] = new JsonWorldmapData("World-001-001", 500, "battle3", 
                "glow_desert", "volcanic", "glow_desert", "volcanic", "glow_desert", "forest");
            arRes[1] = new JsonWorldmapData("World-002-001", 1000, "battle1", 
                "grassland", "school", "school2");
            arRes[2] = new JsonWorldmapData("World-003-001", 2000, "battle2", 
                "cyber", "cyber2");
            arRes[3] = new JsonWorldmapData("World-004-001", 3000, "battle4", 
                "temple", "east");
            arRes[4] = new JsonWorldmapData("World-005-001", 4000, "battle4",
                "east2", "east");
            arRes[5] = new JsonWorldmapData("World-006-001", 5000, "battle5", 
                "dungeon", "purple_forest");
            return arRes;
        }
    }

	/// <summary>
	/// JSONクラス：Scenarioデータ
	/// </summary>
	[Serializable]
	public class JsonScenarioData {
        public int WorldMap;
        public long PostStage;
        public string ScenarioName;
        public JsonScenarioData() {}
        public JsonScenarioData(int wmap, long pstage, string sname) {
            WorldMap = wmap;
            PostStage = pstage;
            ScenarioName = sname;
        }
        /// <summary>
        /// Built-in scenario table in the same shape ToScenarioList produces: six lists, list i
        /// holding the entries whose WorldMap is i+1, each ordered by rising PostStage. All six
        /// lists are added first so the indexed adds below have a slot to go into.
        /// </summary>
        public static List<List<JsonScenarioData>> LocalScenarioDatas() {
            List<List<JsonScenarioData>> ltlstRes = new List<List<JsonScenarioData>>();
            ltlstRes.Add(new List<JsonScenarioData>());
            ltlstRes.Add(new List<JsonScenarioData>());
            ltlstRes.Add(new List<JsonScenarioData>());
            ltlstRes.Add(new List<JsonScenarioData>());
            ltlstRes.Add(new List<JsonScenarioData>());
            ltlstRes.Add(new List<JsonScenarioData>());
            ltlstRes[0].Add(new JsonScenarioData(1,   99, "EP1-100"));
            ltlstRes[0].Add(new JsonScenarioData(1,  100, "EP1-101"));
            ltlstRes[0].Add(new JsonScenarioData(1,  200, "EP1-200"));
            ltlstRes[0].Add(new JsonScenarioData(1,  300, "EP1-300"));
            ltlstRes[0].Add(new JsonScenarioData(1,  400, "EP1-400"));
            ltlstRes[0].Add(new JsonScenarioData(1,  500, "EP1-500"));
            ltlstRes[1].Add(new JsonScenarioData(2,    1, "EP2-1"));
            ltlstRes[1].Add(new JsonScenarioData(2,  250, "EP2-250"));
            ltlstRes[1].Add(new JsonScenarioData(2,  500, "EP2-500"));
            ltlstRes[1].Add(new JsonScenarioData(2,  750, "EP2-750"));
            ltlstRes[1].Add(new JsonScenarioData(2, 1000, "EP2-1000"));
            ltlstRes[2].Add(new JsonScenarioData(3,    0, "EP3-1"));
            ltlstRes[2].Add(new JsonScenarioData(3,  100, "EP3-100"));
            ltlstRes[2].Add(new JsonScenarioData(3,  300, "EP3-300"));
            ltlstRes[2].Add(new JsonScenarioData(3,  500, "EP3-500"));
            ltlstRes[2].Add(new JsonScenarioData(3, 1000, "EP3-1000"));
            ltlstRes[2].Add(new JsonScenarioData(3, 1500, "EP3-1500"));
            ltlstRes[2].Add(new JsonScenarioData(3, 1750, "EP3-1750"));
            ltlstRes[2].Add(new JsonScenarioData(3, 2000, "EP3-2000"));
            ltlstRes[3].Add(new JsonScenarioData(4,    0, "EP4-1"));
            ltlstRes[3].Add(new JsonScenarioData(4,  300, "EP4-300"));
            ltlstRes[3].Add(new JsonScenarioData(4,  600, "EP4-600"));
            ltlstRes[3].Add(new JsonScenarioData(4, 1200, "EP4-1200"));
            ltlstRes[3].Add(new JsonScenarioData(4, 1800, "EP4-1800"));
            ltlstRes[3].Add(new JsonScenarioData(4, 2400, "EP4-2400"));
            ltlstRes[3].Add(new JsonScenarioData(4, 2700, "EP4-2700"));
            ltlstRes[3].Add(new JsonScenarioData(4, 3000, "EP4-3000"));
            ltlstRes[4].Add(new JsonScenarioData(5,    0, "EP5-1"));
            ltlstRes[4].Add(new JsonScenarioData(5,  800, "EP5-800"));
            ltlstRes[4].Add(new JsonScenarioData(5, 1600, "EP5-1600"));
            ltlstRes[4].Add(new JsonScenarioData(5, 2400, "EP5-2400"));
            ltlstRes[4].Add(new JsonScenarioData(5, 3200, "EP5-3200"));
            ltlstRes[4].Add(new JsonScenarioData(5, 4000, "EP5-4000"));
            ltlstRes[5].Add(new JsonScenarioData(6,    0, "EP6-1"));
            ltlstRes[5].Add(new JsonScenarioData(6, 1000, "EP6-1000"));
            ltlstRes[5].Add(new JsonScenarioData(6, 2000, "EP6-2000"));
            ltlstRes[5].Add(new JsonScenarioData(6, 3000, "EP6-3000"));
            ltlstRes[5].Add(new JsonScenarioData(6, 4000, "EP6-4000"));
            ltlstRes[5].Add(new JsonScenarioData(6, 5000, "EP6-5000"));
            return ltlstRes;
        }
        /// <summary>
        /// Groups entries by WorldMap, which is treated as a 1-based list index. The outer list is
        /// padded with empty lists until it reaches the entry's WorldMap, then the entry goes into
        /// slot WorldMap-1, keeping input order within each group. For WorldMap values 2, 2, 4 the
        /// result has four lists: slot 0 empty, slot 1 with two entries, slot 2 empty, slot 3 with
        /// one. An empty array gives an empty list; WorldMap 0 or below yields index -1 and the
        /// indexer throws.
        /// </summary>
        public static List<List<JsonScenarioData>> ToScenarioList(JsonScenarioData[] datas) {
            var ltlstRes = new List<List<JsonScenarioData>>();
            for(int i=0; i<datas.Length; i++) {
                while(ltlstRes.Count < datas[i].WorldMap) {
                    ltlstRes.Add(new List<JsonScenarioData>());
                }
                ltlstRes[datas[i].WorldMap-1].Add(datas[i]);
            }
            return ltlstRes;
        }
    }

	/// <summary>
	/// JSONクラス：Indexデータ
	/// </summary>
	[Serializable]
	public class JsonIndexData {
        public string Path;
        public int WorldMap;
        public int Pattern;
        public string Voice;
        public JsonIndexData() {}
        public JsonIndexData(string strpath, int wmap, int iptrn, string voicename) {
            Path = strpath;
            WorldMap = wmap;
            Pattern = iptrn;
            Voice = voicename;
        }
        /// <summary>
        /// Built-in table of 48 entries, eight for each world 1 to 6, with Pattern 0 to 3 appearing
        /// twice per world. Path is the same string in all entries, and worlds 1 and 2, 3 and 4,
        /// and 5 and 6 share the same voice names in the same order.
        /// </summary>
        public static JsonIndexData[] LocalIndexDatas() {
            JsonIndexData[] arRes = new JsonIndexData[48];
            arRes[0] = new JsonIndexData("114283", 1, 0, "114283_EP1_01");
            arRes[1] = new JsonIndexData("114283", 1, 1, "114283_EP1_07");
            arRes[2] = new JsonIndexData("114283", 1, 2, "114283_EP1_03");
            arRes[3] = new JsonIndexData("114283", 1, 3, "114283_EP1_05");
            arRes[4] = new JsonIndexData("114283", 1, 0, "114283_EP1_02");
            arRes[5] = new JsonIndexData("114283", 1, 1, "114283_EP1_08");
            arRes[6] = new JsonIndexData("114283", 1, 2, "114283_EP1_04");
            arRes[7] = new JsonIndexData("114283", 1, 3, "114283_EP1_06");
            arRes[8] = new JsonIndexData("114283", 2, 0, "114283_EP1_01");
            arRes[9] = new JsonIndexData("114283", 2, 1, "114283_EP1_07");
            arRes[10] = new JsonIndexData("114283", 2, 2, "114283_EP1_03");
            arRes[11] = new JsonIndexData("114283", 2, 3, "114283_EP1_05");
            arRes[12] = new JsonIndexData("114283", 2, 0, "114283_EP1_02");
            arRes[13] = new JsonIndexData("114283", 2, 1, "114283_EP1_08");
            arRes[14] = new JsonIndexData("114283", 2, 2, "114283_EP1_04");
            arRes[15] = new JsonIndexData("114283", 2, 3, "114283_EP1_06");
            arRes[16] = new JsonIndexData("114283", 3, 0, "114283_EP3_09");
            arRes[17] = new JsonIndexData("114283", 3, 1, "114283_EP3_15");
            arRes[18] = new JsonIndexData("114283", 3, 2, "114283_EP3_11");
            arRes[19] = new JsonIndexData("114283", 3, 3, "114283_EP3_13");
            arRes[20] = new JsonIndexData("114283", 3, 0, "114283_EP3_10");
            arRes[21] = new JsonIndexData("114283", 3, 1, "114283_EP3_16");
            arRes[22] = new JsonIndexData("114283", 3, 2, "114283_EP3_12");
            arRes[23] = new JsonIndexData("114283", 3, 3, "114283_EP3_14");
            arRes[24] = new JsonIndexData("114283", 4, 0, "114283_EP3_09");
            arRes[25] = new JsonIndexData("114283", 4, 1, "114283_EP3_15");
            arRes[26] = new JsonIndexData("114283", 4, 2, "114283_EP3_11");
            arRes[27] = new JsonIndexData("114283", 4, 3, "114283_EP3_13");
            arRes[28] = new JsonIndexData("114283", 4, 0, "114283_EP3_10");
            arRes[29] = new JsonIndexData("114283", 4, 1, "114283_EP3_16");
            arRes[30] = new JsonIndexData("114283", 4, 2, "114283_EP3_12");
            arRes[31] = new JsonIndexData("114283", 4, 3, "114283_EP3_14");
            arRes[32] = new JsonIndexData("114283", 5, 0, "114283_EP5_17");
            arRes[33] = new JsonIndexData("114283", 5, 1, "114283_EP5_23");
            arRes[34] = new JsonIndexData("114283", 5, 2, "114283_EP5_19");
            arRes[35] = new JsonIndexData("114283", 5, 3, "114283_EP5_21");
            arRes[36] = new JsonIndexData("114283", 5, 0, "114283_EP5_18");
            arRes[37] = new JsonIndexData("114283", 5, 1, "114283_EP5_24");
            arRes[38] = new JsonIndexData("114283", 5, 2, "114283_EP5_20");
            arRes[39] = new JsonIndexData("114283", 5, 3, "114283_EP5_22");
            arRes[40] = new JsonIndexData("114283", 6, 0, "114283_EP5_17");
            arRes[41] = new JsonIndexData("114283", 6, 1, "114283_EP5_23");
            arRes[42] = new JsonIndexData("114283", 6, 2, "114283_EP5_19");
            arRes[43] = new JsonIndexData("114283", 6, 3, "114283_EP5_21");
            arRes[44] = new JsonIndexData("114283", 6, 0, "114283_EP5_18");
            arRes[45] = new JsonIndexData("114283", 6, 1, "114283_EP5_24");
            arRes[46] = new JsonIndexData("114283", 6, 2, "114283_EP5_20");
            arRes[47] = new JsonIndexData("114283", 6, 3, "114283_EP5_22");
            return arRes;
        }
    }

	/// <summary>
	/// JSONクラス：CurioResultUIの抽選に用いるデータ
	/// </summary>
	[Serializable]
	public class JsonCurioData {
        public int RewType;
        public int RewCnt;
        public int AdsType;
        public int RewRate;
        public JsonCurioData() { }
        public JsonCurioData(int rewtype, int rewcnt, int adstype, int rewrate) {
            RewType = rewtype;
            RewCnt = rewcnt;
            AdsType = adstype;
            RewRate = rewrate;
        }
        /// <summary>
        /// Built-in table of four entries whose RewRate values 40, 30, 20 and 10 add up to 100. A
        /// new array is made on each call.
        /// </summary>
        public static JsonCurioData[] LocalCurioDatas() {
            JsonCurioData[] arRes = new JsonCurioData[] {
                new JsonCurioData(0, 50, -1, 40),
                new JsonCurioData(1, 10, -1, 30),
                new JsonCurioData(6, 60, 2, 20),
                new JsonCurioData(9, 2, 2, 10),
            };
            return arRes;
        }
    }

    /////////////////////////////////////////////////////////////////////
    // ショップ関連のデータをJSON文字列で送受信するためのクラス

    /// <summary>
    /// JSONクラス：ギフト受取のデータ
    /// </summary>
    [Serializable]
    public class JsonMailGoodsData {
        /// <summary>
        /// Result of receiving a gift: the updated mail list, the goods received, the goods state
        /// and the equip data after the receipt.
        /// </summary>
        public JsonMailData mailDatas;
        public jAllGoodsData recvGoods;
        public jGoodsData goods;

        public sEquipData equipData;
    }

    /// <summary>
    /// JSONクラス：オペレーター雇用報告のデータ
    /// </summary>
    [Serializable]
    public class JsonCharMailGoodsData {
        /// <summary>
        /// Like JsonMailGoodsData but for a character, adding the character record and the
        /// isNewChar flag and carrying no equip data.
        /// </summary>
        public jCharData charData;
        public bool isNewChar;
        public JsonMailData mailDatas;
        public jAllGoodsData recvGoods;
        public jGoodsData goods;
    }

    /// <summary>
    /// JSONクラス：ログイン・ボーナスのデータ
    /// </summary>
    [Serializable]
    public class JsonAttendData : ISerializationCallbackReceiver {
        /// <summary>
        /// Login bonus result. It carries the server time the same way JsonAllData does: a private
        /// DateTime outside the JSON and a string field that the callbacks keep in step.
        /// </summary>
        public jAttendData attendData;
        public jGoodsData goods;

        public sEquipData equipData;
        /// <summary>
        /// Initialized so the container is non-null on an object built with new, unlike the other
        /// object fields of this class.
        /// </summary>
        public JsonCharBuyData charBuyDatas = new JsonCharBuyData();

        // イベントダンジョン
        public jEvDgData evDgData;
        /// <summary>
        /// Event dungeon data, in the same four fields that JsonAllData uses for it.
        /// </summary>
        public jEvDgStageData[] evDgStageDatas;
        public jEvDgRewData[] evDgRewardDatas;
        public jPlayEvDgData playEvDgData;

        public bool isNewAttend;
        /// <summary>
        /// Overwritten from ServerDateTime in OnBeforeSerialize, so assigning this string directly
        /// before serializing has no effect.
        /// </summary>
        public string serverTime;
        public JsonAttendData() {}
        /// <summary>
        /// Private and without SerializeField, so it is not written to JSON; its place after the
        /// constructor does not change when it is initialized.
        /// </summary>
        private DateTime serverDT = new DateTime();
        public DateTime ServerDateTime {
            get { return serverDT; }
            set { serverDT = value; }
        }
        /// <summary>
        /// Seconds-precision invariant format, so fractional seconds and DateTimeKind are not sent.
        /// </summary>
        public void OnBeforeSerialize() {
            serverTime = ServerDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// An empty or unparsable string leaves ServerDateTime unchanged; on a fresh object that is
        /// default(DateTime).
        /// </summary>
        public void OnAfterDeserialize() {
            if(!string.IsNullOrEmpty(serverTime)) {
                DateTime temptime = new DateTime();
                if(DateTime.TryParse(serverTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out temptime)) {
                    ServerDateTime = temptime;
                }
            }
        }
    }

    /// <summary>
    /// JSONクラス：オペレーター雇用のデータ
    /// </summary>
    [Serializable]
    public class JsonCharGoodsData : ISerializationCallbackReceiver {
        /// <summary>
        /// Character purchase result carrying a server time through the same string and callback
        /// pair as JsonAttendData.
        /// </summary>
        public jCharData charData;
        public bool isNewChar;
        public jGoodsData goods;
        public string serverTime;
        public JsonCharGoodsData() { }
        private DateTime serverDT = new DateTime();
        public DateTime ServerDateTime {
            get { return serverDT; }
            set { serverDT = value; }
        }
        /// <summary>
        /// Writes whole seconds only in the invariant culture, matching the pattern read by
        /// OnAfterDeserialize below.
        /// </summary>
        public void OnBeforeSerialize() {
            serverTime = ServerDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Keeps the previous ServerDateTime when serverTime is null, empty or not a parsable date.
        /// </summary>
        public void OnAfterDeserialize() {
            if(!string.IsNullOrEmpty(serverTime)) {
                DateTime temptime = new DateTime();
                if(DateTime.TryParse(serverTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out temptime)) {
                    ServerDateTime = temptime;
                }
            }
        }
    }

    /// <summary>
    /// Pairs updated sKanoData with the goods state in one response.
    /// </summary>
    [Serializable]
    public class JsonKanoGoodsData {
        public sKanoData kanoData;
        public jGoodsData goods;
    }

    /// <summary>
    /// JSONクラス：オリハルコン購入のデータ
    /// </summary>
    [Serializable]
    public class JsonEBoxGoodsData {
        /// <summary>
        /// Equip data after the purchase together with the goods state.
        /// </summary>
        public sEquipData equipData;
        public jGoodsData goods;
    }

	/// <summary>
	/// JSONクラス：通常商品の購入のデータ
	/// </summary>
	[Serializable]
	public class JsonShopBuyData {
        /// <summary>
        /// Purchase result: a log id as an int, the goods received, the goods state and the equip
        /// data after the purchase.
        /// </summary>
        public int logId;
        public jAllGoodsData recvGoods;
        public jGoodsData goods;
        public sEquipData equipData;
    }

    /// <summary>
    /// JSONクラス：限定ガチャのデータ
    /// </summary>
    [Serializable]
    public class JsonEventGachaData : ISerializationCallbackReceiver {
        //一覧取得用
        public int[] arNormal;
        /// <summary>
        /// The four int arrays are plain data; nothing in this class checks that their lengths
        /// match one another.
        /// </summary>
        public int[] arSpecial;
        public int[] arSetIds;
        public int[] arSetIdVals;
        public string Message;
        /// <summary>
        /// Public DateTime fields that JsonUtility does not write as values; BeginTime and EndTime
        /// carry them and the callbacks below move the values between each pair.
        /// </summary>
        public DateTime BeginDateTime;
        public DateTime EndDateTime;
        public string BeginTime;
        public string EndTime;

        /// <summary>
        /// Both strings are rewritten from the DateTime fields on every serialize, so text set in
        /// BeginTime or EndTime directly is replaced.
        /// </summary>
        public void OnBeforeSerialize() {
            BeginTime = BeginDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            EndTime = EndDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Each time is parsed on its own: a missing or bad BeginTime leaves BeginDateTime
        /// unchanged without affecting EndDateTime, and the reverse also holds.
        /// </summary>
        public void OnAfterDeserialize() {
            if(!string.IsNullOrEmpty(BeginTime)) {
                DateTime temptime = new DateTime();
                if(DateTime.TryParse(BeginTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out temptime)) {
                    BeginDateTime = temptime;
                }
            }
            // Same rule as BeginTime: EndDateTime changes only when EndTime is non-empty and
            // parses with the invariant culture.
            if(!string.IsNullOrEmpty(EndTime)) {
                DateTime temptime = new DateTime();
                if(DateTime.TryParse(EndTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out temptime)) {
                    EndDateTime = temptime;
                }
            }
        }
    }
}
