/*
 * Defines the serializable records this program exchanges as JSON through Unity's JsonUtility:
 * request and log bodies, snapshot records copied to and from in-game data types, and
 * Json-prefixed wrappers that hold arrays in an items field, since JsonUtility cannot read or
 * write a bare top-level array. JsonUtility writes only public fields of types it supports, so
 * DateTime and BigInteger values kept in properties are mirrored into string fields through
 * ISerializationCallbackReceiver. OnBeforeSerialize formats the property into its string, and
 * OnAfterDeserialize parses the string back. Several body constructors turn integer codes into
 * fixed strings or pick which field receives a count. The file ends with small runtime holders for
 * asset bundles, item counts and line or mesh positions.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System;
using System.Globalization;
using UnityEngine;
using ScottGarland;
namespace SelroLin
{
    /// <summary>
    /// Lets JsonUtility read a JSON list of JsonEventGachaData: the list must sit under an items
    /// key of an object, because a top-level array cannot be parsed.
    /// </summary>
    [Serializable]
    public class JsonGachaData
    {
        public JsonEventGachaData[] items;
    }
    [Serializable]
    public class JsonBannerData
    {
        public string BannerImg;
        public string LinkURL;
    }
    /// <summary>
    /// The DateTime lives in the attendDateTime property, which JsonUtility ignores, so the
    /// attendDate string is the only form of it that reaches JSON.
    /// </summary>
    [Serializable]
    public class jAttendBody : ISerializationCallbackReceiver
    {
        public int locale;
        public string clientVer;
        public string attendDate;
        /// <summary>
        /// Leaves attendDateTime at DateTime.MinValue, so serializing an unchanged instance writes
        /// "0001-01-01 00:00:00", and leaves clientVer null.
        /// </summary>
        public jAttendBody()
        {
        }
        public jAttendBody(DateTime datetime, int iloc)
        {
            attendDateTime = datetime;
            locale = iloc;
            // clientVer is built only from constants, so every body from this constructor carries
            // the same text; the format joins them as Ver.1.0.220_7_392, with the "0" argument
            // placed straight after 22 and no separator between them.
            clientVer = string.Format("Ver.{0}.{1}.{2}{3}_{4}_{5}",
                1, 0,
                22, "0", 7, 392);
        }
        public DateTime attendDateTime
        {
            get;
            set;
        }
        /// <summary>
        /// Runs just before JsonUtility writes the object. The invariant culture and fixed pattern
        /// keep the text independent of the device locale, but seconds are the finest unit kept, so
        /// milliseconds and the DateTimeKind are dropped.
        /// </summary>
        public void OnBeforeSerialize()
        {
            attendDate = attendDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        public void OnAfterDeserialize()
        {
            // An empty string, or one TryParse rejects, leaves attendDateTime unchanged instead of
            // throwing. A parsed value comes back with DateTimeKind.Unspecified because the
            // pattern carries no time zone.
            if (!string.IsNullOrEmpty(attendDate))
            {
                DateTime outdt = new DateTime();
                if (DateTime.TryParse(attendDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out outdt))
                {
                    attendDateTime = outdt;
                }
            }
        }
    }
    /// <summary>
    /// Each overload sets only its own arguments, so dataId stays 0 and any string not passed stays
    /// null in the JSON.
    /// </summary>
    [Serializable]
    public class jIdDescBody
    {
        public int dataId;
        public string strDesc;
        public string strDesc2;
        public jIdDescBody()
        {
        }
        public jIdDescBody(string strdesc)
        {
            strDesc = strdesc;
        }
        public jIdDescBody(string strdesc, string strdesc2)
        {
            strDesc = strdesc; strDesc2 = strdesc2;
        }
        public jIdDescBody(int index, string strdesc)
        {
            dataId = index;
            strDesc = strdesc;
        }
        public jIdDescBody(int index, string strdesc, string strdesc2)
        {
            dataId = index;
            strDesc = strdesc;
            strDesc2 = strdesc2;
        }
    }
    /// <summary>
    /// Same overload pattern for an id and two levels; a level the caller does not pass serializes
    /// as 0.
    /// </summary>
    [Serializable]
    public class jIdLvBody
    {
        public int dataId;
        public int dataLv;
        public int dataLv2;
        public jIdLvBody()
        {
        }
        public jIdLvBody(int index)
        {
            dataId = index;
        }
        public jIdLvBody(int index, int ilevel)
        {
            dataId = index;
            dataLv = ilevel;
        }
        public jIdLvBody(int index, int ilevel, int ilevel2)
        {
            dataId = index;
            dataLv = ilevel;
            dataLv2 = ilevel2;
        }
    }
    /// <summary>
    /// The three-argument constructor leaves dataCon2 null; the parameterless one leaves both
    /// strings null.
    /// </summary>
    [Serializable]
    public class jIdLvConBody
    {
        public int dataId;
        public int dataLv;
        public string dataCon1;
        public string dataCon2;
        public jIdLvConBody()
        {
        }
        public jIdLvConBody(int index, int ilevel, string con1)
        {
            dataId = index;
            dataLv = ilevel;
            dataCon1 = con1;
        }
        public jIdLvConBody(int index, int ilevel, string con1, string con2)
        {
            dataId = index;
            dataLv = ilevel;
            dataCon1 = con1;
            dataCon2 = con2;
        }
    }
    /// <summary>
    /// The constructor copies the store name, payload and signature verbatim; no checking or
    /// encoding happens here.
    /// </summary>
    [Serializable]
    public class jShopConfirmBody
    {
        public int dataId;
        public int logId;
        public string store;
        public string payload;
        public string sign;
        public jShopConfirmBody()
        {
        }
        public jShopConfirmBody(int index, int ilogid, string strstore, string strpayload, string strsign)
        {
            dataId = index;
            logId = ilogid;
            store = strstore;
            payload = strpayload;
            sign = strsign;
        }
    }
    [Serializable]
    public class jCharGachaBody
    {
        public string type;
        public bool isDia;
        public int onlyStar;
        /// <summary>
        /// Presets onlyStar to -1, while type stays null and isDia false until a caller sets them.
        /// </summary>
        public jCharGachaBody()
        {
            onlyStar = -1;
        }
        public jCharGachaBody(int itype, int ionlystar)
        {
            // itype picks the summon string and isDia. 0 gives nSummons with isDia true, 1 gives
            // nSummons with false, and 2 gives sSummons and leaves isDia false. Any other value
            // falls back to the result of 0, so itype 7 yields nSummons with true.
            switch (itype)
            {
                case 0:
                    type = "nSummons";
                    isDia = true;
                    break;
                case 1:
                    type = "nSummons";
                    isDia = false;
                    break;
                case 2:
                    type = "sSummons";
                    break;
                default:
                    type = "nSummons";
                    isDia = true;
                    break;
            }
            // Set in every branch to the caller's value, so negative values pass through
            // unchanged.
            onlyStar = ionlystar;
        }
    }
    [Serializable]
    public class jDgClearBody
    {
        public int Type;
        public int DgDiff;
        public string _GameArtfPoint;
        public int ABox;
        public int TBox;
        public int DBox;
        public int HBox;
        public int WeaponBox;
        public int ArmorBox;
        public int NecklaceBox;
        public int RingBox;
        public int EarBox;
        public string _AccumEBox;
        public jLogArtfBody logData;
        /// <summary>
        /// Only this constructor presets the two amount strings to "0". The two-argument
        /// constructor leaves them null and logData null, and they serialize that way.
        /// </summary>
        public jDgClearBody()
        {
            _GameArtfPoint = "0";
            _AccumEBox = "0";
        }
        public jDgClearBody(int idgtype, int idgdiff)
        {
            Type = idgtype;
            DgDiff = idgdiff;
        }
        public jDgClearBody(int idgtype, int idgdiff, BigInteger biartf, int ieboxtype, int ieboxcnt, BigInteger biaccumebox, string prevartf, string addartf)
        {
            Type = idgtype;
            DgDiff = idgdiff;
            // BigInteger amounts are stored as their string form because JsonUtility has no
            // BigInteger support.
            _GameArtfPoint = biartf.ToString();
            _AccumEBox = biaccumebox.ToString();
            // ieboxtype picks the one counter that receives ieboxcnt, in declaration order from
            // ABox (0) to EarBox (8). Every other counter stays 0, and a value outside 0..8 stores
            // the count nowhere. Example: ieboxtype 4 with ieboxcnt 3 sets WeaponBox to 3 and
            // nothing else.
            switch (ieboxtype)
            {
                case 0:
                    ABox = ieboxcnt;
                    break;
                case 1:
                    TBox = ieboxcnt;
                    break;
                case 2:
                    DBox = ieboxcnt;
                    break;
                case 3:
                    HBox = ieboxcnt;
                    break;
                case 4:
                    WeaponBox = ieboxcnt;
                    break;
                case 5:
                    ArmorBox = ieboxcnt;
                    break;
                case 6:
                    NecklaceBox = ieboxcnt;
                    break;
                case 7:
                    RingBox = ieboxcnt;
                    break;
                case 8:
                    EarBox = ieboxcnt;
                    break;
                default: break;
            }
            // The nested log body takes jLogArtfBody's optional defaults, so its sboId is -1 and
            // both level fields are 0.
            logData = new jLogArtfBody(prevartf, addartf);
        }
    }
    [Serializable]
    public class jPlayerNameBody
    {
        public string prevPlayerName;
        public string playerName;
        public jPlayerNameBody()
        {
            // Presetting "none" makes an unfilled body serialize both names as non-empty strings
            // instead of null.
            prevPlayerName = "none";
            playerName = "none";
        }
        public jPlayerNameBody(string strprev, string strchange)
        {
            prevPlayerName = strprev;
            playerName = strchange;
        }
    }
    [Serializable]
    public class jLogAdsBody
    {
        public string vendor;
        public string place;
        public string reward; //"GOLD 1000", "DIA 10",  "TIME -600", "LOSMEMO 1", "SKIP", "FAIL"
        public jLogAdsBody()
        {
            vendor = "none";
            place = "none";
            reward = "none";
        }
        public jLogAdsBody(int adstype, string zonename, int rewtype, string rewcnt)
        {
            // adstype 0 and 1 select the two vendor names; any other value gives "none". zonename
            // is copied into place unchecked.
            switch (adstype)
            {
                case 0:
                    vendor = "AdMob";
                    break;
                case 1:
                    vendor = "UnityAds";
                    break;
                default:
                    vendor = "none";
                    break;
            }
            place = zonename;
            // The codes are not contiguous. -2 and -1 give SKIP and FAIL with no count. 0, 1, 3
            // and 6 put GOLD, DIA, LOSMEMO and TIME before rewcnt, and 2, 4, 5 or any other code
            // give "none". rewcnt goes in verbatim, so rewtype 6 with "-600" yields "TIME -600".
            switch (rewtype)
            {
                case -2:
                    reward = "SKIP";
                    break;
                case -1:
                    reward = "FAIL";
                    break;
                case 0:
                    reward = string.Format("GOLD {0}", rewcnt);
                    break;
                case 1:
                    reward = string.Format("DIA {0}", rewcnt);
                    break;
                case 6:
                    reward = string.Format("TIME {0}", rewcnt);
                    break;
                case 3:
                    reward = string.Format("LOSMEMO {0}", rewcnt);
                    break;
                default:
                    reward = "none";
                    break;
            }
        }
    }
    [Serializable]
    public class jLogReinBody
    {
        public string prevReinPoint;
        public string reinPointDelta;
        public int schId;
        public long prevLevel;
        public long levelDelta;
        public int subtype;
        public jLogReinBody()
        {
        }
        /// <summary>
        /// With only the two point strings given, schId is -1 and prevLevel, levelDelta and subtype
        /// are 0. Points travel as strings while levels are long.
        /// </summary>
        public jLogReinBody(string prevrein, string addrein, int icharid = -1, long prevlv = 0, long addlv = 0, int isub = 0)
        {
            prevReinPoint = prevrein;
            reinPointDelta = addrein;
            schId = icharid;
            prevLevel = prevlv;
            levelDelta = addlv;
            subtype = isub;
        }
    }

    [Serializable]
    public class jLogArtfBody
    {
        public string prevArtfPoint;
        public string artfPointDelta;
        public int sboId;
        public int prevLevel;
        public int levelDelta;
        public jLogArtfBody()
        {
        }
        /// <summary>
        /// Same default scheme as jLogReinBody: sboId -1 and zero levels when only the two point
        /// strings are given. Levels here are int, not long.
        /// </summary>
        public jLogArtfBody(string prevartf, string addartf, int ibootyid = -1, int prevlv = 0, int addlv = 0)
        {
            prevArtfPoint = prevartf;
            artfPointDelta = addartf;
            sboId = ibootyid;
            prevLevel = prevlv;
            levelDelta = addlv;
        }
    }
    //class jAuthData
    [Serializable]
    public class jAuthData : ISerializationCallbackReceiver
    {
        public bool Google;
        public bool Facebook;
        public bool Twitter;
        public string UserCode;

        public string _SignInTime;
        /// <summary>
        /// Stamps SignInTime with DateTime.UtcNow and fills _SignInTime at once, so the string
        /// holds a time even before the first serialization callback.
        /// </summary>
        public jAuthData()
        {
            SignInTime = DateTime.UtcNow;
            _SignInTime = SignInTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        public DateTime SignInTime
        {
            get;
            set;
        }

        /// <summary>
        /// Formatting again here means any later change to SignInTime is what gets written. The
        /// string has no zone marker, so a UTC time reads back with DateTimeKind.Unspecified.
        /// </summary>
        public void OnBeforeSerialize()
        {
            _SignInTime = SignInTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public void OnAfterDeserialize()
        {
            if (!string.IsNullOrEmpty(_SignInTime))
            {
                DateTime outdt = new DateTime();
                if (DateTime.TryParse(_SignInTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out outdt))
                {
                    SignInTime = outdt;
                }
            }
        }
    }

    /// <summary>
    /// Per-day counters copied from DailyData. Locale and DailyDate are serialized, but neither
    /// constructor nor ToDailyData touches them.
    /// </summary>
    [Serializable]
    public class jDailyData : ISerializationCallbackReceiver
    {
        public int ID;
        public int StageCnt;
        public int ReinCnt;
        public int DgCnt;
        public int DgWinCnt;
        public int PvpCnt;
        public int PvpWinCnt;
        public int AdsCnt;
        public int CharGacha;
        public int EquipUp;
        public int Col1;
        public int Col2;
        public int Col3;
        public int Event1;
        public int Event2;
        public int Event3;
        public int Locale;
        public string DailyDate;

        public jDailyData()
        {
        }
        /// <summary>
        /// Copies every counter including ID. Locale stays 0 and DailyDateTime stays
        /// DateTime.MinValue unless set separately.
        /// </summary>
        public jDailyData(DailyData dailydata)
        {
            ID = dailydata.ID;
            StageCnt = dailydata.StageCnt;
            ReinCnt = dailydata.ReinCnt;
            DgCnt = dailydata.DgCnt;
            DgWinCnt = dailydata.DgWinCnt;
            PvpCnt = dailydata.PvpCnt;
            PvpWinCnt = dailydata.PvpWinCnt;
            AdsCnt = dailydata.AdsCnt;
            CharGacha = dailydata.CharGacha;
            EquipUp = dailydata.EquipUp;
            Col1 = dailydata.Col1;
            Col2 = dailydata.Col2;
            Col3 = dailydata.Col3;
            Event1 = dailydata.Event1;
            Event2 = dailydata.Event2;
            Event3 = dailydata.Event3;
        }

        public DateTime DailyDateTime
        {
            get;
            set;
        }

        public void OnBeforeSerialize()
        {
            DailyDate = DailyDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public void OnAfterDeserialize()
        {
            if (!string.IsNullOrEmpty(DailyDate))
            {
                DateTime outdt = new DateTime();
                if (DateTime.TryParse(DailyDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out outdt))
                {
                    DailyDateTime = outdt;
                }
            }
        }

        /// <summary>
        /// The result's ID is always 1, whatever this object's ID holds. Locale and the date are
        /// not carried over, since they are not assigned here.
        /// </summary>
        public DailyData ToDailyData()
        {
            return new DailyData
            {
                ID = 1,
                StageCnt = StageCnt,
                ReinCnt = ReinCnt,
                DgCnt = DgCnt,
                DgWinCnt = DgWinCnt,
                PvpCnt = PvpCnt,
                PvpWinCnt = PvpWinCnt,
                AdsCnt = AdsCnt,
                CharGacha = CharGacha,
                EquipUp = EquipUp,
                Col1 = Col1,
                Col2 = Col2,
                Col3 = Col3,
                Event1 = Event1,
                Event2 = Event2,
                Event3 = Event3,
            };
        }
    }

    [Serializable]
    public class jStageData
    {
        public int ID;
        public int WorldMap;
        public long StageBest;

        public jStageData()
        {
        }

        /// <summary>
        /// A straight copy of three fields; ToStageData keeps the stored ID, unlike
        /// jDailyData.ToDailyData.
        /// </summary>
        public jStageData(StageData stagedata)
        {
            ID = stagedata.ID;
            WorldMap = stagedata.WorldMap;
            StageBest = stagedata.StageBest;
        }

        public StageData ToStageData()
        {
            return new StageData
            {
                ID = ID,
                WorldMap = WorldMap,
                StageBest = StageBest,
            };
        }
    }

    [Serializable]
    public class jLeftTimeData : ISerializationCallbackReceiver
    {
        public int ID;
        public int TYPE;
        public int NUM;
        public int LeftTime;
        /// <summary>
        /// A public DateTime field, which JsonUtility does not serialize, so UpdatedAt is its only
        /// form in JSON.
        /// </summary>
        public DateTime UpdatedTime;
        public string UpdatedAt;

        public jLeftTimeData()
        {
        }

        /// <summary>
        /// Copies four integers but no time, so UpdatedTime stays DateTime.MinValue and
        /// OnBeforeSerialize writes "0001-01-01 00:00:00" unless a caller sets it afterward.
        /// </summary>
        public jLeftTimeData(LeftTimeData data)
        {
            ID = data.ID;
            TYPE = data.TYPE;
            NUM = data.NUM;
            LeftTime = data.LeftTime;
        }

        public void OnBeforeSerialize()
        {
            UpdatedAt = UpdatedTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public void OnAfterDeserialize()
        {
            if (!string.IsNullOrEmpty(UpdatedAt))
            {
                DateTime outdt = new DateTime();
                if (DateTime.TryParse(UpdatedAt, CultureInfo.InvariantCulture, DateTimeStyles.None, out outdt))
                {
                    UpdatedTime = outdt;
                }
            }
        }
    }

    [Serializable]
    public class jCharData
    {
        public int ID;
        public long Level;
        public long ReinStep;
        public int CurStar;
        public int CharCount;
        public int PasvLevel;
        public int ActvLevel;
        public int KanoLevel;
        public int AbilLevel1;
        public int AbilLevel2;
        public int AbilLevel3;
        public int AbilLevel4;
        public int AbilLevel5;
        public int EquipLevel1;
        public int EquipLevel2;
        public int EquipLevel3;
        public int EquipLevel4;
        public int EquipLevel5;
        public bool KanoPlay;
        public bool SayoPlay;
        public bool SummonGet;
        public int CharState;
        public jCharData()
        { }
        /// <summary>
        /// Reads four ability levels and five equipment levels by index, so arabillevel needs at
        /// least four elements and arequiplevel at least five. Shorter arrays throw
        /// IndexOutOfRangeException, and null arrays throw NullReferenceException. AbilLevel5,
        /// CurStar, CharCount, the three skill levels and the three flags are set by neither
        /// constructor and keep their defaults.
        /// </summary>
        public jCharData(int index, long level, long reinstep, int[] arabillevel, int[] arequiplevel, int charstate)
        {
            ID = index;
            Level = level;
            ReinStep = reinstep;
            AbilLevel1 = arabillevel[0];
            AbilLevel2 = arabillevel[1];
            AbilLevel3 = arabillevel[2];
            AbilLevel4 = arabillevel[3];
            EquipLevel1 = arequiplevel[0];
            EquipLevel2 = arequiplevel[1];
            EquipLevel3 = arequiplevel[2];
            EquipLevel4 = arequiplevel[3];
            EquipLevel5 = arequiplevel[4];
            CharState = charstate;
        }

        /// <summary>
        /// Same mapping read from sCharData's arAbilLevel and arEquipLevel, with the same minimum
        /// lengths of four and five.
        /// </summary>
        public jCharData(sCharData chardata)
        {
            ID = chardata.ID;
            Level = chardata.Level;
            ReinStep = chardata.ReinStep;
            AbilLevel1 = chardata.arAbilLevel[0];
            AbilLevel2 = chardata.arAbilLevel[1];
            AbilLevel3 = chardata.arAbilLevel[2];
            AbilLevel4 = chardata.arAbilLevel[3];
            EquipLevel1 = chardata.arEquipLevel[0];
            EquipLevel2 = chardata.arEquipLevel[1];
            EquipLevel3 = chardata.arEquipLevel[2];
            EquipLevel4 = chardata.arEquipLevel[3];
            EquipLevel5 = chardata.arEquipLevel[4];
            CharState = chardata.CharState;
        }
    }

    [Serializable]
    public class jCharBuyData
    {
        public int ID;
        public int CharIndex;
        public bool CharBuy;
        
        public jCharBuyData()
        {
        }

        /// <summary>
        /// Field-for-field copy of CharBuyData with no conversion.
        /// </summary>
        public jCharBuyData(CharBuyData charbuydata)
        {
            ID = charbuydata.ID;
            CharIndex = charbuydata.CharIndex;
            CharBuy = charbuydata.CharBuy;
        }
    }

    //class jEvDg,jEvDgReward
    [Serializable]
    public class jEvDgData : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Starts at -1 rather than 0. JsonUtility keeps the initializer when the JSON has no ID
        /// key and overwrites it when the key is present.
        /// </summary>
        public int ID = -1;
        public string DgName;
        public int DgJoinTime;
        public int DgJoinMax;
        public float DgMonConst1;

        public string _StartAt;
        public string _EndAt;

        public jEvDgData()
        {
        }

        public DateTime StartAt
        {
            get;
            set;
        }
        public DateTime EndAt
        {
            get;
            set;
        }

        public void OnBeforeSerialize()
        {
            _StartAt = StartAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            _EndAt = EndAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Start and end are parsed independently, so an empty or unparseable string leaves only
        /// that one property at its previous value.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (!string.IsNullOrEmpty(_StartAt))
            {
                DateTime outdt = new DateTime();
                if (DateTime.TryParse(_StartAt, CultureInfo.InvariantCulture, DateTimeStyles.None, out outdt))
                {
                    StartAt = outdt;
                }
            }
            if (!string.IsNullOrEmpty(_EndAt))
            {
                DateTime outdt = new DateTime();
                if (DateTime.TryParse(_EndAt, CultureInfo.InvariantCulture, DateTimeStyles.None, out outdt))
                {
                    EndAt = outdt;
                }
            }
        }
    }
    [Serializable]
    public class jEvDgRewData
    {
        public int ID;
        public int ItemType;
        public int SubType;
        public int ItemCount;
        public int MatCount;
        public int MaxHave;

        public jEvDgRewData()
        {
        }
    }

    [Serializable]
    public class jEvDgStageData
    {
        public int Type;
        public int DgDiff;
        public int SubType;
        public float DgDiffConst;
        public int RewConst;
        public int[] arEnemyIndex;
        public int[] arEnemyCnt;

        public jEvDgStageData()
        {
        }
    }

    //jPlayEvDgData
    [Serializable]
    public class jPlayEvDgData
    {
        public int MatCount;
        public int MatUse;
        public int BestDiff;
        public int DgJoin;
        public int DgCount;
        public int DgWinCount;
        public int[] arRewCount;
        public jPlayEvDgData()
        {
        }
    }


    /// <summary>
    /// Same time mirroring as jLeftTimeData, but with no copying constructor, so UpdatedTime starts
    /// at DateTime.MinValue.
    /// </summary>
    [Serializable]
    public class jDgClearData : ISerializationCallbackReceiver
    {
        public int ID;
        public int Type;
        public int DgDiff;
        public DateTime UpdatedTime;
        public string UpdatedAt;

        public jDgClearData()
        {
        }

        public void OnBeforeSerialize()
        {
            UpdatedAt = UpdatedTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public void OnAfterDeserialize()
        {
            if (!string.IsNullOrEmpty(UpdatedAt))
            {
                DateTime outdt = new DateTime();
                if (DateTime.TryParse(UpdatedAt, CultureInfo.InvariantCulture, DateTimeStyles.None, out outdt))
                {
                    UpdatedTime = outdt;
                }
            }
        }
    }

    [Serializable]
    public class jQuestData
    {
        public int ID;
        public long Level;
        public bool AutoReward;
        public jQuestData()
        {
        }
        /// <summary>
        /// JsonQuestData uses this overload to copy each quest's three values.
        /// </summary>
        public jQuestData(int index, long level, bool bauto)
        {
            ID = index;
            Level = level;
            AutoReward = bauto;
        }
    }

    [Serializable]
    public class jBootyData
    {
        public int ID;
        public int Level;
        public jBootyData()
        {
        }

        /// <summary>
        /// Copies ID and Level from sBootyData; jBootyBuyData and jGearData below follow the same
        /// field-for-field pattern.
        /// </summary>
        public jBootyData(sBootyData bootydata)
        {
            ID = bootydata.ID;
            Level = bootydata.Level;
        }
    }

    [Serializable]
    public class jBootyBuyData
    {
        public int ID;
        public int BootyIndex;
        public jBootyBuyData()
        {
        }

        public jBootyBuyData(BootyBuyData bootybuydata)
        {
            ID = bootybuydata.ID;
            BootyIndex = bootybuydata.BootyIndex;
        }
    }

    [Serializable]
    public class jGearData
    {
        public int ID;
        public int IHave;
        public int EquipCount;

        public jGearData()
        {
        }

        public jGearData(sGearData geardata)
        {
            ID = geardata.ID;
            IHave = geardata.IHave;
            EquipCount = geardata.EquipCount;
        }
    }

    [Serializable]
    public class jShopData
    {
        public int ID;
        public int BuyCount;
        public jShopData()
        {
        }
    }

    [Serializable]
    public class jAchieveData
    {
        public int ID;
        public int Level;
        public int IHave;
        public jAchieveData()
        {
        }
    }

    [Serializable]
    public class jDailyQuestData
    {
        public int ID;
        public int IHave;
        public jDailyQuestData()
        {
        }
    }

    [Serializable]
    public class jGoalData
    {
        public int ID;
        public int IHave;
        public jGoalData()
        {
        }
    }

    [Serializable]
    public class jAttendData : ISerializationCallbackReceiver
    {
        public int ID;
        public int Locale;
        public int Attend1;
        public int Attend2;
        public string AttendDate;//2018-09-15 14:27:30

        public jAttendData()
        {
        }

        public DateTime AttendDateTime
        {
            get;
            set;
        }

        /// <summary>
        /// Written to the second only; any fraction of a second in AttendDateTime is lost.
        /// </summary>
        public void OnBeforeSerialize()
        {
            AttendDate = AttendDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public void OnAfterDeserialize()
        {
            if (!string.IsNullOrEmpty(AttendDate))
            {
                DateTime outdt = new DateTime();
                if (DateTime.TryParse(AttendDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out outdt))
                {
                    AttendDateTime = outdt;
                }
            }
        }
    }
    //jGoodsData class jAllGoodsData
    [Serializable]
    public class jGoodsData : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Only four of the eight amount strings have BigInteger properties behind them. The Free
        /// and Pre strings have none, so they pass through JSON as raw text that these callbacks
        /// never touch.
        /// </summary>
        public int NSummons;
        public long UseNSummons;
        public int SSummons;
        public long UseSSummons;

        public string _FreeGameDia;
        public string _FreeUseDia;
        public string _PreGameDia;
        public string _PreUseDia;
        public string _GameDia;
        public string _UseDia;
        public string _GamePromPoint;
        public string _UsePromPoint;

        public jGoodsData()
        {
        }
        public BigInteger GameDia
        {
            get;
            set;
        }
        public BigInteger UseDia
        {
            get;
            set;
        }
        public BigInteger GamePromPoint
        {
            get;
            set;
        }
        public BigInteger UsePromPoint
        {
            get;
            set;
        }

        public void OnBeforeSerialize()
        {
            // A null property skips its assignment, so its string keeps what it held before,
            // either its initial value or the text last read from JSON.
            if (GameDia != null)
            {
                _GameDia = GameDia.ToString();
            }
            if (UseDia != null)
            {
                _UseDia = UseDia.ToString();
            }
            if (GamePromPoint != null)
            {
                _GamePromPoint = GamePromPoint.ToString();
            }
            if (UsePromPoint != null)
            {
                _UsePromPoint = UsePromPoint.ToString();
            }
        }

        public void OnAfterDeserialize()
        {
            // Empty strings leave the matching property at its previous value rather than setting
            // it to zero.
            if (!string.IsNullOrEmpty(_GameDia))
            {
                GameDia = new BigInteger(_GameDia);
            }
            if (!string.IsNullOrEmpty(_UseDia))
            {
                UseDia = new BigInteger(_UseDia);
            }
            if (!string.IsNullOrEmpty(_GamePromPoint))
            {
                GamePromPoint = new BigInteger(_GamePromPoint);
            }
            if (!string.IsNullOrEmpty(_UsePromPoint))
            {
                UsePromPoint = new BigInteger(_UsePromPoint);
            }
        }
    }

    [Serializable]
    public class jAllGoodsData : ISerializationCallbackReceiver
    {
        public int NSummons;
        public int SSummons;

        /// <summary>
        /// A subset of jGoodsData, with the same BigInteger-to-string mirroring for its two
        /// amounts.
        /// </summary>
        public string _GameDia;
        public string _GamePromPoint;
        /// <summary>
        /// A new instance starts with eight zeros. JSON that includes EBoxes replaces the array
        /// with one of the incoming length, so code must not assume exactly eight after
        /// deserializing.
        /// </summary>
        public int[] EBoxes = new int[8];

        public jAllGoodsData()
        {
        }
        public BigInteger GameDia
        {
            get;
            set;
        }
        public BigInteger GamePromPoint
        {
            get;
            set;
        }

        public void OnBeforeSerialize()
        {
            if (GameDia != null)
            {
                _GameDia = GameDia.ToString();
            }
            if (GamePromPoint != null)
            {
                _GamePromPoint = GamePromPoint.ToString();
            }
        }

        public void OnAfterDeserialize()
        {
            if (!string.IsNullOrEmpty(_GameDia))
            {
                GameDia = new BigInteger(_GameDia);
            }
            if (!string.IsNullOrEmpty(_GamePromPoint))
            {
                GamePromPoint = new BigInteger(_GamePromPoint);
            }
        }
    }

    /// <summary>
    /// Wrappers from here on hold arrays under items for JsonUtility. Each converting constructor
    /// allocates one element per source entry and converts them in order, so an empty source gives
    /// an empty array and a null source throws NullReferenceException.
    /// </summary>
    [Serializable]
    public class JsonLeftTimeData
    {
        public jLeftTimeData[] items;
        public JsonLeftTimeData()
        {
        }

        /// <summary>
        /// Takes a List rather than an array, unlike the other converting wrappers, and sizes items
        /// from datas.Count.
        /// </summary>
        public JsonLeftTimeData(List<LeftTimeData> datas)
        {
            items = new jLeftTimeData[datas.Count];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new jLeftTimeData(datas[i]);
            }
        }
    }

    [Serializable]
    public class JsonCharData
    {
        public jCharData[] items;

        public JsonCharData()
        {
        }
        
        public JsonCharData(sCharData[] datalist)
        {
            items = new jCharData[datalist.Length];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new jCharData(datalist[i]);
            }
        }
    }

    [Serializable]
    public class JsonCharBuyData
    {
        /// <summary>
        /// index and IsNewBuy are set only by their initializers, -1 and false; the converting
        /// constructor fills items alone.
        /// </summary>
        public int index = -1;
        public bool IsNewBuy;
        public jCharBuyData[] items;

        public JsonCharBuyData()
        {
        }

        public JsonCharBuyData(CharBuyData[] datalist)
        {
            items = new jCharBuyData[datalist.Length];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new jCharBuyData(datalist[i]);
            }
        }
    }

    /// <summary>
    /// No converting constructor, so items is filled only by JsonUtility or by direct assignment;
    /// the same holds for the shop, achievement, daily-quest and goal wrappers below.
    /// </summary>
    [Serializable]
    public class JsonDgClearData
    {
        public jDgClearData[] items;
    }

    [Serializable]
    public class JsonQuestData
    {
        public jQuestData[] items;

        public JsonQuestData()
        {
        }

        public JsonQuestData(sQuestData[] datalist)
        {
            items = new jQuestData[datalist.Length];
            for (int i = 0; i < items.Length; i++)
            {
                // Builds each entry through the three-argument jQuestData constructor from the
                // quest's ID, Level and AutoReward, not from the sQuestData object itself.
                items[i] = new jQuestData(datalist[i].ID, datalist[i].Level, datalist[i].AutoReward);
            }
        }
    }

    [Serializable]
    public class JsonBootyData
    {
        public jBootyData[] items;
        public JsonBootyData()
        {
        }

        public JsonBootyData(sBootyData[] datalist)
        {
            items = new jBootyData[datalist.Length];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new jBootyData(datalist[i]);
            }
        }
    }

    [Serializable]
    public class JsonBootyBuyData
    {
        public jBootyBuyData[] items;
        public JsonBootyBuyData()
        {
        }

        public JsonBootyBuyData(BootyBuyData[] datalist)
        {
            items = new jBootyBuyData[datalist.Length];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new jBootyBuyData(datalist[i]);
            }
        }
    }

    [Serializable]
    public class JsonGearData
    {
        public jGearData[] items;
        public JsonGearData()
        {
        }

        public JsonGearData(sGearData[] datalist)
        {
            items = new jGearData[datalist.Length];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new jGearData(datalist[i]);
            }
        }
    }

    [Serializable]
    public class JsonShopData
    {
        public jShopData[] items;
    }

    [Serializable]
    public class JsonAchieveData
    {
        public jAchieveData[] items;
    }

    [Serializable]
    public class JsonDailyQuestData
    {
        public jDailyQuestData[] items;
    }

    [Serializable]
    public class JsonGoalData
    {
        public jGoalData[] items;
    }

    [Serializable]
    public class JsonMailData
    {
        /// <summary>
        /// Holds sMailData elements directly, with no j-prefixed copy type in between.
        /// </summary>
        public sMailData[] items;
    }

    /// <summary>
    /// Not marked Serializable, so Unity serialization and JsonUtility leave it out of any
    /// containing object; it pairs a loaded AssetBundle with integer fields at runtime.
    /// </summary>
    public class KVAssetRef
    {
        public AssetBundle assetBundle;
        public int iRef;
        public int iCheck;
    }

    /// <summary>
    /// Extends the same holder with two more integer fields.
    /// </summary>
    public class KVAssetVoiceRef : KVAssetRef
    {
        public int iBattle;
        public int iKano;
    }

    public class ItemCount
    {
        /// <summary>
        /// itemType and subType start at -1, so the two-argument constructor yields subType -1 and
        /// the parameterless one leaves both at -1 with a count of 0.
        /// </summary>
        public int itemType = -1;
        public int subType = -1;
        public int itemCount;

        public ItemCount()
        {
        }
        public ItemCount(int itype, int icount)
        {
            itemType = itype;
            itemCount = icount;
        }
        public ItemCount(int itype, int subtype, int icount)
        {
            itemType = itype;
            subType = subtype;
            itemCount = icount;
        }
    }

    [Serializable]
    public class LineRendPos
    {
        public Vector3[] arLinePos;

        public LineRendPos()
        {
        }
        /// <summary>
        /// When a caller passes an existing Vector3[] instead of separate points, arLinePos refers
        /// to that same array, so later edits to it show up here.
        /// </summary>
        public LineRendPos(params Vector3[] linepos)
        {
            arLinePos = linepos;
        }
    }

    [Serializable]
    public class MeshRendPos
    {
        /// <summary>
        /// Vector3 literals convert implicitly to Vector2 by dropping z, giving UVs at (0,0),
        /// (0,1), (1,1) and (1,0). Being static, this table and the triangle table are never
        /// serialized.
        /// </summary>
        private readonly static Vector2[] arUV = {
        new Vector3 (0f, 0f), new Vector3 (0f, 1f), new Vector3 (1f, 1f), new Vector3 (1f, 0f),
    };
        /// <summary>
        /// Two triangles over the four corners, 0-1-2 and 2-3-0, which together cover a quad split
        /// along the 0-2 diagonal.
        /// </summary>
        private readonly static int[] arTriangles = { 0, 1, 2, 2, 3, 0 };

        public Vector3[] arVertices;
        public Vector2[] arCUV;
        public int[] arCTri;
        public MeshRendPos()
        {
        }
        /// <summary>
        /// Only arVertices is set; arCUV and arCTri stay null until assigned, and the static UV and
        /// triangle tables are not copied into them here.
        /// </summary>
        public MeshRendPos(params Vector3[] meshpos)
        {
            arVertices = meshpos;
        }
    }
}
