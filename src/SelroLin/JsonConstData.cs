/*
 * Holds the game's tuning constants as one Unity-serializable object, and moves values Unity's
 * serializer cannot store through plain fields. BigInteger properties and arrays travel as strings
 * in the underscore-prefixed fields. The jagged arW_DupProm travels as seven flat arrays,
 * arDupProm0 to arDupProm6. OnBeforeSerialize copies live values into those fields;
 * OnAfterDeserialize rebuilds the live values from them and then replaces five float constants
 * with their reciprocals. LocalJsonConstData builds a complete object in code, already in the
 * in-memory form, without going through either callback.
 */
using System;
using UnityEngine;
using ScottGarland;

namespace SelroLin
{
    /// <summary>
    /// Unity's serializer matches public fields to data keys by name, so renaming a public field
    /// here means its stored value is no longer read on load.
    /// </summary>
    [Serializable]
    public class JsonConstData : ISerializationCallbackReceiver
    {
        public long ReinResetAbail;
        public float F_EquipRein1;
        public float F_ReinAds;
        public float F_ReinDia;
        /// <summary>
        /// Auto-property, so Unity's serializer skips it; its value is carried by _PRICE_ReinDia,
        /// and every BigInteger property below pairs with an underscore-prefixed string field the
        /// same way.
        /// </summary>
        public BigInteger PRICE_ReinDia
        {
            get; set;
        }
        public float EFC_OpBonus1;
        public float EFC_OpBonus2;
        public float EFC_OpBonus3;
        public float EFC_OpBonus4;
        public float EFC_OpBonus5;

        public long STAGE_UnitMiddle;
        public long STAGE_UnitBoss;
        public long STAGE_UnitType;

        public float OFFLINE_Speed;
        public float BTL_SynAtk;
        public float BTL_Spawn;
        public long ISTageAvailPasv;

        public BigInteger SpawnDef
        {
            get; set;
        }
        public BigInteger SpawnHp
        {
            get; set;
        }
        public float AddHpSpawn;
        public float AddHpSpawnDg;

        /// <summary>
        /// In the local data both rows have seven entries that never decrease and end at 1000.
        /// </summary>
        public int[] ar_GachaRateN;
        public int[] ar_GachaRateS;
        public BigInteger PRICE_CharRefresh
        {
            get; set;
        }
        public BigInteger PRICE_CharGacha
        {
            get; set;
        }
        /// <summary>
        /// BigInteger arrays are carried element by element, in the same order, through
        /// _arPRICE_CharDia, _arPRICE_CharLvBase, _ar_StarAdd and _arBI_AbilPrice.
        /// </summary>
        public BigInteger[] arPRICE_CharDia;
        public BigInteger[] arPRICE_CharLvBase;
        public long[] ar_CharMaxLevel;
        public BigInteger PRICE_CharReinBase
        {
            get; set;
        }
        public BigInteger[] ar_StarAdd;
        /// <summary>
        /// Jagged arrays are not stored by Unity's serializer, so this table round-trips through
        /// arDupProm0 to arDupProm6 and holds exactly seven rows after every load.
        /// </summary>
        public int[][] arW_DupProm;
        public float[] ar_FGradeConst;

        public long PRICE_BattleSlotBase;
        public long PRICE_BattleSlotAdd;
        public BigInteger PRICE_ResetRein
        {
            get; set;
        }
        public BigInteger PRICE_ResetAbil
        {
            get; set;
        }

        public double F_CharLvPriceConst1;
        public double F_CharReinPriceConst1;
        public double F_CharLvConst1;
        public double F_CharReinConst1;

        public double F_MonAtkNear1;
        public double F_MonAtkFar1;
        public double F_MonAtkConst2;
        public double F_MonAtkConst3;
        public double F_MonDefNear1;
        public double F_MonDefFar1;
        public double F_MonDefConst2;
        public double F_MonDefConst3;
        public double F_MonHpNear1;
        public double F_MonHpFar1;
        public double F_MonHpConst2;
        public double F_MonHpConst3;

        public double F_MonGold1;
        public BigInteger BI_MonGoldBase
        {
            get; set;
        }

        public double F_MonAtkMiddle1;
        public double F_MonAtkMiddle2;
        public double F_MonDefMiddle1;
        public double F_MonDefMiddle2;
        public double F_MonHpMiddle1;
        public double F_MonHpMiddle2;
        public float F_MonGoldMiddle1;
        public float F_MonGoldMiddle2;

        public double F_MonAtkBoss1;
        public double F_MonDefBoss1;
        public double F_MonHpBoss1;
        public float F_MonGoldBoss1;

        public int DG_TimeJoin;
        public int DG_MaxJoin;
        public double[] arF_DgConstDiff;
        public double[] arF_DgConstRew;
        public double F_DgMonConst1;
        public double F_DgRewConst1;
        public int I_DgRewConst2;
        public BigInteger DG_BaseArtf
        {
            get; set;
        }

        public float[] arF_EquipBaseValue;
        /// <summary>
        /// After OnAfterDeserialize this holds 1 divided by the loaded value: a stored 0.6 becomes
        /// about 1.6667, the local default.
        /// </summary>
        public float F_EquipConst;
        public float F_EquipPrice;
        public int[] arIEBoxProbPos;
        public int[] arIEBoxProbPart;

        public int[] arI_AbilMaxLevel;
        public double[] arF_AbilConst;
        public BigInteger[] arBI_AbilPrice;
        public float[] arF_AbilBaseValue;

        public long PRICE_BootySlotAdd;
        public float F_BootyPriceBase;
        /// <summary>
        /// Inverted on load like F_EquipConst: a stored 7 becomes 1/7, the value LocalJsonConstData
        /// sets directly.
        /// </summary>
        public float F_BootyEfcConst1;
        public float F_BootyBuyConst1;
        public float F_BootyBuyConst2;
        /// <summary>
        /// Inverted on load: a stored 7 becomes 1/7, as set locally.
        /// </summary>
        public float F_BootyLvUpConst1;
        /// <summary>
        /// Plain BigInteger fields rather than properties, yet still mirrored through
        /// _PRICE_BootyRefresh and _PRICE_BootySell like the properties.
        /// </summary>
        public BigInteger PRICE_BootyRefresh;
        public BigInteger PRICE_BootySell;
        public int[] arI_BootyBuyRate;
        public float[] arF_BootyBaseValue;

        public int I_ComposeCount;

        public long QUEST_MaxLevel;
        /// <summary>
        /// Inverted on load: a stored 8.5 gives about 0.117647, the local default.
        /// </summary>
        public float QUEST_PriceConst;
        /// <summary>
        /// Inverted on load: a stored 5.2 gives about 0.1923077, the local default.
        /// </summary>
        public float QUEST_RewConst;
        public BigInteger PRICE_QuestAutoGold
        {
            get; set;
        }
        public BigInteger PRICE_QuestAutoDia
        {
            get; set;
        }
        public long PRICE_KanoSlot;
        public long PRICE_Sayo;
        public float EFC_KanoBonus1;
        public float EFC_KanoBonus2;
        public float EFC_KanoBonus3;
        public float EFC_KanoBonus4;
        public float EFC_KanoBonus5;


        /////////////////////////////////////////////////// For Serialize

        public string _PRICE_ReinDia;
        /// <summary>
        /// String forms of the BigInteger members, filled by OnBeforeSerialize and parsed back by
        /// OnAfterDeserialize; changing one only affects the live values at the next load.
        /// </summary>
        public string _SpawnDef;
        public string _SpawnHp;
        public string _PRICE_CharRefresh;
        public string _PRICE_CharGacha;
        public string[] _arPRICE_CharDia;
        public string[] _arPRICE_CharLvBase;
        public string _PRICE_CharReinBase;
        public string[] _ar_StarAdd;
        /// <summary>
        /// Each is placed unchanged at the same index of arW_DupProm on load, row 0 through row 6.
        /// </summary>
        public int[] arDupProm0;
        public int[] arDupProm1;
        public int[] arDupProm2;
        public int[] arDupProm3;
        public int[] arDupProm4;
        public int[] arDupProm5;
        public int[] arDupProm6;
        public string _PRICE_ResetRein;
        public string _PRICE_ResetAbil;
        public string _BI_MonGoldBase;
        public string _DG_BaseArtf;
        public string[] _arBI_AbilPrice;
        public string _PRICE_BootyRefresh;
        public string _PRICE_BootySell;
        public string _PRICE_QuestAutoGold;
        public string _PRICE_QuestAutoDia;

        /// /////////////////////////////////////////////////////

        public void OnBeforeSerialize()
        {
            // Scalars go straight through ToString, so each BigInteger property must be non-null
            // here, as must each array below; arW_DupProm is the only member this method checks
            // for null.
            _PRICE_ReinDia = PRICE_ReinDia.ToString();

            _SpawnDef = SpawnDef.ToString();
            _SpawnHp = SpawnHp.ToString();

            _PRICE_CharRefresh = PRICE_CharRefresh.ToString();
            _PRICE_CharGacha = PRICE_CharGacha.ToString();

            // Each string array is allocated at the source length, so the source is mirrored
            // exactly, an empty array included.
            _arPRICE_CharDia = new string[arPRICE_CharDia.Length];
            for (int i = 0; i < _arPRICE_CharDia.Length; i++) _arPRICE_CharDia[i] = arPRICE_CharDia[i].ToString();
            _arPRICE_CharLvBase = new string[arPRICE_CharLvBase.Length];
            for (int i = 0; i < _arPRICE_CharLvBase.Length; i++) _arPRICE_CharLvBase[i] = arPRICE_CharLvBase[i].ToString();

            _PRICE_CharReinBase = PRICE_CharReinBase.ToString();
            _ar_StarAdd = new string[ar_StarAdd.Length];
            for (int i = 0; i < _ar_StarAdd.Length; i++) _ar_StarAdd[i] = ar_StarAdd[i].ToString();

            // Copies row references, not contents, so arW_DupProm needs at least seven rows and
            // any row past index 6 is not carried. With the local seven-by-seven table, each
            // arDupProm field points at the same int array as its row.
            if (arW_DupProm != null)
            {
                arDupProm0 = arW_DupProm[0];
                arDupProm1 = arW_DupProm[1];
                arDupProm2 = arW_DupProm[2];
                arDupProm3 = arW_DupProm[3];
                arDupProm4 = arW_DupProm[4];
                arDupProm5 = arW_DupProm[5];
                arDupProm6 = arW_DupProm[6];
            }

            _PRICE_ResetRein = PRICE_ResetRein.ToString();
            _PRICE_ResetAbil = PRICE_ResetAbil.ToString();

            _BI_MonGoldBase = BI_MonGoldBase.ToString();
            _DG_BaseArtf = DG_BaseArtf.ToString();

            _arBI_AbilPrice = new string[arBI_AbilPrice.Length];
            for (int i = 0; i < _arBI_AbilPrice.Length; i++) _arBI_AbilPrice[i] = arBI_AbilPrice[i].ToString();

            _PRICE_BootyRefresh = PRICE_BootyRefresh.ToString();
            _PRICE_BootySell = PRICE_BootySell.ToString();

            _PRICE_QuestAutoGold = PRICE_QuestAutoGold.ToString();
            _PRICE_QuestAutoDia = PRICE_QuestAutoDia.ToString();
        }

        /// <summary>
        /// Runs after Unity fills the public fields, so every live value is derived from what was
        /// just read. A scalar BigInteger is replaced only when its string is non-empty; otherwise
        /// it keeps its previous value. The BigInteger arrays and arW_DupProm are always rebuilt.
        /// The five reciprocal lines run on every call.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (!string.IsNullOrEmpty(_PRICE_ReinDia)) PRICE_ReinDia = new BigInteger(_PRICE_ReinDia);

            if (!string.IsNullOrEmpty(_SpawnDef)) SpawnDef = new BigInteger(_SpawnDef);
            if (!string.IsNullOrEmpty(_SpawnHp)) SpawnHp = new BigInteger(_SpawnHp);

            if (!string.IsNullOrEmpty(_PRICE_CharRefresh)) PRICE_CharRefresh = new BigInteger(_PRICE_CharRefresh);
            if (!string.IsNullOrEmpty(_PRICE_CharGacha)) PRICE_CharGacha = new BigInteger(_PRICE_CharGacha);

            // Rebuilt unconditionally, so each string array must be non-null and every element
            // parseable by the BigInteger string constructor; an empty string array yields an
            // empty BigInteger array.
            arPRICE_CharDia = new BigInteger[_arPRICE_CharDia.Length];
            for (int i = 0; i < arPRICE_CharDia.Length; i++) arPRICE_CharDia[i] = new BigInteger(_arPRICE_CharDia[i]);
            arPRICE_CharLvBase = new BigInteger[_arPRICE_CharLvBase.Length];
            for (int i = 0; i < arPRICE_CharLvBase.Length; i++) arPRICE_CharLvBase[i] = new BigInteger(_arPRICE_CharLvBase[i]);

            if (!string.IsNullOrEmpty(_PRICE_CharReinBase)) PRICE_CharReinBase = new BigInteger(_PRICE_CharReinBase);
            ar_StarAdd = new BigInteger[_ar_StarAdd.Length];
            for (int i = 0; i < ar_StarAdd.Length; i++) ar_StarAdd[i] = new BigInteger(_ar_StarAdd[i]);

            // Always a fresh seven-row table; a row whose arDupProm field is null stays null at
            // its index.
            arW_DupProm = new int[7][];
            arW_DupProm[0] = arDupProm0;
            arW_DupProm[1] = arDupProm1;
            arW_DupProm[2] = arDupProm2;
            arW_DupProm[3] = arDupProm3;
            arW_DupProm[4] = arDupProm4;
            arW_DupProm[5] = arDupProm5;
            arW_DupProm[6] = arDupProm6;

            if (!string.IsNullOrEmpty(_PRICE_ResetRein)) PRICE_ResetRein = new BigInteger(_PRICE_ResetRein);
            if (!string.IsNullOrEmpty(_PRICE_ResetAbil)) PRICE_ResetAbil = new BigInteger(_PRICE_ResetAbil);

            if (!string.IsNullOrEmpty(_BI_MonGoldBase)) BI_MonGoldBase = new BigInteger(_BI_MonGoldBase);
            if (!string.IsNullOrEmpty(_DG_BaseArtf)) DG_BaseArtf = new BigInteger(_DG_BaseArtf);

            // Float division, so a zero or absent value becomes positive infinity instead of
            // throwing; 0.6 becomes about 1.6667.
            F_EquipConst = 1.0f / F_EquipConst;
            arBI_AbilPrice = new BigInteger[_arBI_AbilPrice.Length];
            for (int i = 0; i < arBI_AbilPrice.Length; i++) arBI_AbilPrice[i] = new BigInteger(_arBI_AbilPrice[i]);

            // Same inversion for both constants: a stored 7 becomes about 0.142857.
            F_BootyEfcConst1 = 1.0f / F_BootyEfcConst1;
            F_BootyLvUpConst1 = 1.0f / F_BootyLvUpConst1;
            if (!string.IsNullOrEmpty(_PRICE_BootyRefresh)) PRICE_BootyRefresh = new BigInteger(_PRICE_BootyRefresh);
            if (!string.IsNullOrEmpty(_PRICE_BootySell)) PRICE_BootySell = new BigInteger(_PRICE_BootySell);

            // A stored 8.5 becomes about 0.117647 and a stored 5.2 about 0.192308.
            QUEST_PriceConst = 1.0f / QUEST_PriceConst;
            QUEST_RewConst = 1.0f / QUEST_RewConst;

            if (!string.IsNullOrEmpty(_PRICE_QuestAutoGold)) PRICE_QuestAutoGold = new BigInteger(_PRICE_QuestAutoGold);
            if (!string.IsNullOrEmpty(_PRICE_QuestAutoDia)) PRICE_QuestAutoDia = new BigInteger(_PRICE_QuestAutoDia);
        }


        /// <summary>
        /// Builds the built-in constant set entirely in code, with every BigInteger property and
        /// every array assigned, so OnBeforeSerialize meets no null array on the result. Values are
        /// already in the form OnAfterDeserialize produces: the five reciprocal constants appear as
        /// 1.6667, 1/7, 1/7, 0.117647 and 0.192308.
        /// </summary>
        public static JsonConstData LocalJsonConstData()
        {
            // The seven-entry arrays share the length of arW_DupProm's seven rows of seven.
            // arIEBoxProbPos and arIEBoxProbPart each sum to 1000, and arI_BootyBuyRate sums to
            // 100. The two dungeon arrays have 15 entries each, and arF_AbilBaseValue and
            // arF_BootyBaseValue have 38 each. Long literals convert implicitly to BigInteger.
            return new JsonConstData()
            {
                ReinResetAbail = 50L,
                F_EquipRein1 = 1.0f,
                F_ReinAds = 0.1f,
                F_ReinDia = 1.0f,
                PRICE_ReinDia = 500L,

                EFC_OpBonus1 = 3.0f,
                EFC_OpBonus2 = 50.0f,
                EFC_OpBonus3 = 10.0f,
                EFC_OpBonus4 = 5.0f,
                EFC_OpBonus5 = 5.0f,

                STAGE_UnitMiddle = 10,
                STAGE_UnitBoss = 100,
                STAGE_UnitType = 20,

                OFFLINE_Speed = 1.0f,
                BTL_SynAtk = 1.1f,
                BTL_Spawn = 1.0f,
                ISTageAvailPasv = 300,

                SpawnDef = 0L,
                SpawnHp = 500L,
                AddHpSpawn = 1.3f,
                AddHpSpawnDg = 0.125f,


                ar_GachaRateN = new int[] { 0, 395, 695, 945, 995, 1000, 1000 },
                ar_GachaRateS = new int[] { 0, 0, 0, 0, 950, 1000, 1000 },
                PRICE_CharRefresh = 100L,
                PRICE_CharGacha = 200L,
                arPRICE_CharDia = new BigInteger[] { 100L, 100L, 1000L, 1000L, 2000L, 4000L, 8000L },
                arPRICE_CharLvBase = new BigInteger[] { 900L, 900L, 1000L, 1100L, 1200L, 1300L, 1400L },
                ar_CharMaxLevel = new long[] { 1000L, 1000L, 1100L, 1200L, 1300L, 1400L, 1500L },
                PRICE_CharReinBase = 5L,
                ar_StarAdd = new BigInteger[] { 0L, 1L, 10L, 20L, 50L, 80L, 1000000L },
                arW_DupProm = new int[][] { new int[] { 2, 4, 6, 8, 14, 20, 20 },new int[] { 1, 2, 4, 6, 8, 14, 14 },new int[] { 1, 1, 2, 4, 8, 12, 12 },new int[] { 1, 1, 1, 2, 6, 10, 10 },new int[] { 1, 1, 1, 1, 2, 5, 5 },new int[] { 1, 1, 1, 1, 1, 3, 3 },new int[] { 1, 1, 1, 1, 1, 1, 1 } },
                ar_FGradeConst = new float[] { 0, 0, 0.3f, 0.3f, 0.4f, 0.5f, 0.5f },

                PRICE_BattleSlotBase = 0L,
                PRICE_BattleSlotAdd = 400L,
                PRICE_ResetRein = 100L,
                PRICE_ResetAbil = 100L,

                F_CharLvPriceConst1 = 1.11,
                F_CharReinPriceConst1 = 1.038,
                F_CharLvConst1 = 1.05,
                F_CharReinConst1 = 1.05,

                F_MonAtkNear1 = 1.05,
                F_MonAtkFar1 = 1.05,
                F_MonAtkConst2 = 1.1,
                F_MonAtkConst3 = 1.1,
                F_MonDefNear1 = 1.05,
                F_MonDefFar1 = 1.05,
                F_MonDefConst2 = 1.1,
                F_MonDefConst3 = 1.1,
                F_MonHpNear1 = 1.05,
                F_MonHpFar1 = 1.05,
                F_MonHpConst2 = 1.1,
                F_MonHpConst3 = 1.1,

                F_MonGold1 = 1.008,
                BI_MonGoldBase = 1L,
                F_MonAtkMiddle1 = 1.15,
                F_MonAtkMiddle2 = 3.0,
                F_MonDefMiddle1 = 1.15,
                F_MonDefMiddle2 = 3.0,
                F_MonHpMiddle1 = 2.0,
                F_MonHpMiddle2 = 4.0,
                F_MonGoldMiddle1 = 2.5f,
                F_MonGoldMiddle2 = 3.0f,
                F_MonAtkBoss1 = 3.0,
                F_MonDefBoss1 = 3.0,
                F_MonHpBoss1 = 10.0,
                F_MonGoldBoss1 = 3.5f,

                DG_TimeJoin = 1200,
                DG_MaxJoin = 5,
                arF_DgConstDiff = new double[] { 0.7, 3.0, 4.0, 5.5, 7.0, 9.0, 11.0, 13.0, 15.0, 18.0, 20.0, 23.0, 26.0, 30.0, 35.0 },
                arF_DgConstRew = new double[] { 1.5, 1.8, 2.0, 2.4, 2.7, 3.0, 3.9, 4.7, 5.2, 6.6, 7.9, 9.4, 11.2, 13.2, 15.2 },
                F_DgMonConst1 = 1.35,
                F_DgRewConst1 = 4.0,
                I_DgRewConst2 = 3,
                DG_BaseArtf = 29L,

                arF_EquipBaseValue = new float[] { 30f, 30f, 30f, 2f, 2f },
                F_EquipConst = 1.666666666666666666666666f,
                F_EquipPrice = 3.0f,
                arIEBoxProbPos = new int[] { 330, 330, 340 },
                arIEBoxProbPart = new int[] { 220, 220, 220, 170, 170 },

                arI_AbilMaxLevel = new int[] { 10, 10, 10, 10, 5 },
                arF_AbilConst = new double[] { 10.0, 10.0, 10.0, 17.0, 1.0 },
                arBI_AbilPrice = new BigInteger[] { 100L, 100L, 100L, 600L, 500L },
                arF_AbilBaseValue = new float[] { 120, 120, 120, 60, 1.3f, 20, 1.5f, 1.5f, 0.5f, 1.3f, 1.3f, 1.5f, 15, 6, 4, 4, 80, 0.5f, 5, 1.5f, 80, 80, 80, 40, 1, 1, 20, 0.75f, 0.75f, 10, 1, 2, 0.8f, 0.6f, 0.4f, 0.6f, 1, 2.5f },

                PRICE_BootySlotAdd = 200L,
                F_BootyPriceBase = 17.0f,
                F_BootyEfcConst1 = 1 / 7f,
                F_BootyBuyConst1 = 1.8f,
                F_BootyBuyConst2 = 24.0f,
                F_BootyLvUpConst1 = 1 / 7f,
                PRICE_BootyRefresh = 200L,
                PRICE_BootySell = 100L,
                arI_BootyBuyRate = new int[] { 0, 0, 65, 20, 12, 3, 0 },
                arF_BootyBaseValue = new float[] { 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0.7f, 0.1f, 0.1f, 2f, 0.05f, 2f, 0f, 2f, 2f, 2f, 1f, 0f, 0f, 1.5f, 0.02f, 0.02f, 0.02f, 0f, 0.1f, 0f, 0f, 0.01f, 0f, 0f, 0f },

                I_ComposeCount = 3,

                 QUEST_MaxLevel = 2000000000L,
                QUEST_PriceConst = 0.117647058823529412f,
                QUEST_RewConst = 0.1923076923f,
                PRICE_QuestAutoGold = 400L,
                PRICE_QuestAutoDia = 5L,
                PRICE_KanoSlot = 200L,
                PRICE_Sayo = 200L,
                EFC_KanoBonus1 = 5.0f,
                EFC_KanoBonus2 = 1.0f,
                EFC_KanoBonus3 = 10.0f,
                EFC_KanoBonus4 = 2.0f,
                EFC_KanoBonus5 = 2.0f,
            };
        }
    }
}
