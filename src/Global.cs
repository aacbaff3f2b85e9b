using UnityEngine;
using System;
using System.Collections.Generic;
using ScottGarland;

/// <summary>
/// Game-wide constants, tables and small data types. Everything in it is static, const or nested;
/// the class itself is not static only so that DataMgr can reset it with Singleton<Global>.Clear().
/// The string arrays hold localisation keys (read through LocalizationText.GetText) or sprite
/// names, and keep the index order the comments give.
/// </summary>
public class Global
{
	#region Enums
	/// <summary>
	/// Weekday flags, one bit per day in DayOfWeek order, so a dungeon's open days are a mask and
	/// today is a single flag (TimeUtils.GetCurDays).
	/// </summary>
	[Flags]
	public enum Days
	{
		Sunday		= 1 << 0,
		Monday		= 1 << 1,
		Tuesday		= 1 << 2,
		Wednesday	= 1 << 3,
		Thursday	= 1 << 4,
		Friday		= 1 << 5,
		Saturday	= 1 << 6,
	}

	/// <summary>
	/// Effect types. The number is shared by charDataList[].arAbilType, the booty effect switch in
	/// DataMgr.BootyData, constData.arF_AbilBaseValue and arEFC_Text, so the order must not change.
	/// </summary>
	public enum eCharAddType
	{
		ATK = 0,
		DEF,
		HP,
		PRIME,
		CRATE,
		CPOW,
		ATIME,
		AMOV,
		DDEC,
		ARATE,
		DIGN,
		ARANGE,
		SRTIME,
		QGOLD,
		QTIME,
		QPRICE,
		DGPRIME,
		COMB_MHP,
		COMB_AGOLD,
		COMB_REIN,
		COMB_AATK,
		COMB_ADEF,
		COMB_AHP,
		COMB_PRIME,
		COMB_ARATE,
		COMB_CRATE,
		COMB_CPOW,
		COMB_AMOV,
		COMB_ATIME,
		COMB_SRTIME,
		COMB_ARTF,
		COMB_CPRICE,
		COMB_GTIME,		// 32
		COMB_SRATE,		// 33
		COMB_STAGE,		// 34
		COMB_15FTIME,
		COMB_SPD,
		COMB_OSKILL,	// 37
	}

	/// <summary>
	/// sEnemyData.MType; same numbers as MONSTER_TYPE_*.
	/// </summary>
	public enum eEnemyType
	{
		NORMAL = 0,
		MIDDLE = 1,
		BOSS = 2,
	}

	/// <summary>
	/// Same numbers as TEAM_FRIENDLY / TEAM_ENEMY.
	/// </summary>
	public enum eTeamType
	{
		Player = 0,
		Computer = 1,
	}

	// Set in the skill prefabs only; the code never reads a value of these two.
	public enum eSkillType
	{
		None = 0,
	}

	public enum eSkillSubType
	{
		None = 0,
	}

	public enum eSkillRangeType
	{
		Single = 0,
		All,
		Count,
		Range,
		Line,
	}

	public enum eSkillSubDamType
	{
		None = 0,
		Rate,
		Point,
	}

	public enum eSkillBuffType
	{
		None = 0,
		IncAtk,
		IncDef,
		IncAvoid,
		IncSpd,
		IncMov,
		DecAtk,
		DecDef,
		DecAvoid,
		DecSpd,
		DecMov,
	}

	/// <summary>
	/// All is the "every effect" marker that SetUnusual ignores.
	/// </summary>
	public enum eSkillSubEfcType
	{
		None = 0,
		Stun,
		Silence,
		Push,
		Burn,
		Poison,
		Blood,
		All,
	}

	/// <summary>
	/// (int) of a value is both the index into arSTR_SubEfc and the LblEffect style of the sub
	/// text, so the order must stay as arSTR_SubEfc lists it.
	/// </summary>
	public enum eSubText
	{
		Miss = 0,
		Unusual,
		ImPhysic,
		ImMagic,
	}
	#endregion

	#region Nested classes
	// Classes, not structs: CharFSM changes the list elements in place (list[i].fTime -= 0.5f).

	/// <summary>
	/// A timed stat rate (attack, defence, speed, movement) from a skill; iSkillIndex -1 = none.
	/// </summary>
	public class sIncStat
	{
		public float fIncRate;
		public float fTime;
		public int iSkillIndex = -1;
	}

	/// <summary>
	/// A timed rate in whole percent (avoid rate).
	/// </summary>
	public class sIncRate
	{
		public float fTime;
		public int iIncRate;
		public int iSkillIndex = -1;
	}

	/// <summary>
	/// Heal over time; bSwitch toggles each tick so it heals every other tick.
	/// </summary>
	public class sAutoHeal
	{
		public bool bSwitch;
		public float fTime;
		public float fValue;
	}

	/// <summary>
	/// A shield. A negative biHp never breaks and lasts until fTime runs out.
	/// </summary>
	public class sProtection
	{
		public BigInteger biHp;
		public float fReflect;
		public float fTime;
		public int iSkillIndex = -1;
	}

	/// <summary>
	/// A status effect on a unit; bSwitch toggles each tick so damage comes every other tick.
	/// </summary>
	public class sSubEfc
	{
		public bool bSwitch;
		public BigInteger biDam;
		public float fTime;
		public eSkillSubEfcType subEfcType;
	}

	/// <summary>
	/// The enemies of one StageType: its normal and middle enemies and its boss.
	/// </summary>
	public class sEnemyGroup
	{
		public List<SelroLin.sEnemyData> Normals;
		public List<SelroLin.sEnemyData> Middles;
		public SelroLin.sEnemyData Boss;
	}

	/// <summary>
	/// Skill indexes (into DataMgr.skillDataList) of the newer character skills.
	/// </summary>
	public static class Skill
	{
		public const int SumSawWave		= 78;
		public const int SumDamSwing	= 79;
		public const int LeoIceBomb		= 80;
		public const int LeoFlashExplos	= 81;
		public const int JackTerror		= 82;
		public const int JackSwing		= 83;
		public const int AmuFlameAmulet	= 84;
		public const int AmuCruelWield	= 85;
		public const int LilyBayoCharge	= 86;
		public const int LilySummDagger	= 87;
		public const int FeyFireShot	= 88;
		public const int FeyMagicExplos	= 89;
	}

	/// <summary>
	/// Achievement condition types (AchieveMgr.GetCurCond).
	/// </summary>
	public static class Achieve
	{
		public const int Dungeon = 4;
	}

	/// <summary>
	/// Daily quest condition types (DailyQuestMgr.GetCurCond).
	/// </summary>
	public static class Daily
	{
		public const int Dungeon = 13;
	}
	#endregion

	#region Constants
	public const int TEAM_FRIENDLY = 0;
	public const int TEAM_ENEMY = 1;

	public const int MONSTER_TYPE_NORMAL = 0;
	public const int MONSTER_TYPE_MIDDLE = 1;
	public const int MONSTER_TYPE_BOSS = 2;

	public const int CTYPE_PHYSIC = 0;
	public const int CTYPE_MAGIC = 1;

	// Only ability slot 4 comes from the table (AbilType5); slots 0..3 are ATK, DEF, HP, PRIME.
	public const int USE_ABIL_INDEX = 4;
	public const int IS_ABIL_GTIMEDELAY = (int)eCharAddType.COMB_GTIME;
	public const int IS_ABIL_SRATEBONUS = (int)eCharAddType.COMB_SRATE;

	// Caster index of a skill that no unit casts.
	public const int INIT_FROM_ID = -1;

	// LblEffect styles of the damage numbers.
	public const int SUBEFC_NORMAL = 0;
	public const int SUBEFC_CRITICAL = 1;

	// SkillController.PresetSubEfc / PresetBuff slots (1..3 / 1..2) and rates in percent.
	public const int SKILLVAL_SUBEFC_PROBABILITY = 1;
	public const int SKILLVAL_SUBEFC_PERCENT = 100;
	public const int SKILLVAL_BUFF_ICEBOMB_MOVINGSPEED = 1;
	public const int SKILLVAL_BUFF_ICEBOMB_ATTACKSPEED = 2;
	public const int SKILLVAL_BUFF_FIYSHOT = 1;
	public const int SKILLVAL_BUFF_FIYSHOT_AMOUNT = 100;

	// Dia price of one PvP entry past the free tickets.
	public const int PRICE_PVPJoin = 100;

	// Beside .../dungeon/join (GameMgr).
	public const string STR_API_V1_DUNGEON_CLEAR = "https://game.example/api/v1/data/dungeon/clear";

	// The shop (ShopMgr): a diamond or ad entry, and the confirmation of a paid store entry.
	public const string STR_API_V1_SHOP_BUY = "https://game.example/api/v1/data/shop/buy";
	public const string STR_API_V1_SHOP_CONFIRM = "https://game.example/api/v1/data/shop/confirm";

	// Background sprite of the PvP field (DataMgr.GetSpriteBG).
	public const string STR_BGPvp = "pvp";
	#endregion

	#region Skill indexes
	// Indexes into DataMgr.skillDataList (the XML/server skill order). Passives sit in 0..23,
	// 57..62 and 70..76, actives in 24..56, 63..69 and 77..89; the numbers written as literals in
	// CharFSM (2, 4, 5, 7, 9, 12, 15, 19, 21, 22, 26, 36, 57, 70..72, 74) have no name here.
	public const int SKILLNAME_IMPHYSIC			= 0;
	public const int SKILLNAME_IMMAGIC			= 1;
	public const int SKILLNAME_SNIPER			= 3;
	public const int SKILLNAME_CRTRATE			= 6;
	public const int SKILLNAME_AVDRATE			= 8;
	public const int SKILLNAME_DARKEN			= 10;
	public const int SKILLNAME_DEFDOWN			= 11;
	public const int SKILLNAME_HORSELORD		= 13;
	public const int SKILLNAME_CRITIRONBODY		= 14;
	public const int SKILLNAME_THUNDERBOLT		= 16;
	public const int SKILLNAME_DARKBALL			= 17;
	public const int SKILLNAME_ATKUP			= 18;
	public const int SKILLNAME_CONTRACTDEVIL	= 20;
	public const int SKILLNAME_CARROT			= 23;
	public const int SKILLNAME_BEAMVALLIA		= 24;
	public const int SKILLNAME_CARROTBOMB		= 25;
	public const int SKILLNAME_PROTECTBARRIER	= 27;
	public const int SKILLNAME_DEATHSCYTHE		= 28;
	public const int SKILLNAME_WRATHOFGOD		= 29;
	public const int SKILLNAME_FIRSTAID			= 30;
	public const int SKILLNAME_ATFIELD			= 31;
	public const int SKILLNAME_HEADSHOT			= 32;
	public const int SKILLNAME_RECOVLIGHT		= 33;
	public const int SKILLNAME_NATURALFORCE		= 34;
	public const int SKILLNAME_VITALSONG		= 35;
	public const int SKILLNAME_VITALSEAN		= 37;
	public const int SKILLNAME_REFLECT			= 38;
	public const int SKILLNAME_CALLANGEL		= 39;
	public const int SKILLNAME_SWORDAURA		= 40;
	public const int SKILLNAME_SURPRISE			= 41;
	public const int SKILLNAME_SWORDWAVE		= 42;
	public const int SKILLNAME_HOLYJUDGE		= 43;
	public const int SKILLNAME_GUARDBARRIER		= 44;
	public const int SKILLNAME_FLAMEEXPLOSION	= 45;
	public const int SKILLNAME_BOUNDSHOT		= 46;
	public const int SKILLNAME_FREEZINGSHOT		= 47;
	public const int SKILLNAME_PHOTONSHOT		= 48;
	public const int SKILLNAME_PENETBEAM		= 49;
	public const int SKILLNAME_SPEARRETRIBUTE	= 50;
	public const int SKILLNAME_THUNDERSTORM		= 51;
	public const int SKILLNAME_DECLDEATH		= 52;
	public const int SKILLNAME_LAVAERUPTION		= 53;
	public const int SKILLNAME_THROWING			= 54;
	public const int SKILLNAME_PACHANG			= 55;
	public const int SKILLNAME_TUAN				= 56;
	public const int SKILLNAME_UNCRTRATE		= 58;
	public const int SKILLNAME_UNAVDRATE		= 59;
	public const int SKILLNAME_HPHEAL			= 60;
	public const int SKILLNAME_PROTECTANGEL		= 61;
	public const int SKILLNAME_DEFDOWNDEATH		= 62;
	public const int SKILLNAME_CONTFIRING		= 63;
	public const int SKILLNAME_CHGLASER			= 64;
	public const int SKILLNAME_WIELD			= 65;
	public const int SKILLNAME_DEEPPOKE			= 66;
	public const int SKILLNAME_SUSRECOV			= 67;
	public const int SKILLNAME_SUSRECOVSKILL	= 68;
	public const int SKILLNAME_DASHMOWING		= 69;
	public const int SKILLNAME_HEAL				= 73;
	public const int SKILLNAME_UNHEAL			= 75;
	public const int SKILLNAME_FORCEIMPRINT		= 76;
	public const int SKILLNAME_DARKGRIP			= 77;
	public const int SKILLNAME_SAWWAVE			= Skill.SumSawWave;
	public const int SKILLNAME_DAMSWING			= Skill.SumDamSwing;
	public const int SKILLNAME_ICEBOMB			= Skill.LeoIceBomb;
	public const int SKILLNAME_BLIGHTBOMB		= Skill.LeoFlashExplos;
	public const int SKILLNAME_TERROR			= Skill.JackTerror;
	public const int SKILLNAME_SWING			= Skill.JackSwing;
	public const int SKILLNAME_PND				= Skill.AmuFlameAmulet;
	public const int SKILLNAME_CRUELWIELD		= Skill.AmuCruelWield;
	public const int SKILLNAME_BAYOTCHARGE		= Skill.LilyBayoCharge;
	public const int SKILLNAME_SUMMONDAGGER		= Skill.LilySummDagger;
	public const int SKILLNAME_FIRESHOT			= Skill.FeyFireShot;
	public const int SKILLNAME_LITTLEBADA		= Skill.FeyMagicExplos;
	#endregion

	#region Static fields
	// Set from the attendance reply: a new attendance day makes the first fly reward come sooner.
	public static bool bFirstConnect = false;
	public static bool bNotification = true;
	// Index into arStrLangName.
	public static int iLanguage = 0;

	public static readonly Color CLR_NewCharHigh = new Color(1f, 0.85f, 0.2f);
	public static readonly Color CLR_NewCharLow = new Color(0.55f, 0.8f, 1f);
	// [0] physical immunity, [1] magic immunity (dungeon SubType 0 / 1).
	public static readonly Color[] CLR_DUNGEON = new Color[] { new Color(1f, 0.55f, 0.2f), new Color(0.6f, 0.45f, 1f) };

	// Time-limited event of charDataList[17] (UTC).
	public static readonly DateTime Event_OpenDateStart = new DateTime(2019, 4, 1, 0, 0, 0, DateTimeKind.Utc);
	public static readonly DateTime Event_OpenDateEnd = new DateTime(2019, 4, 15, 0, 0, 0, DateTimeKind.Utc);
	#endregion

	#region Tables
	// Language names handed to LocalizationText.SetLanguage (first column of the text table).
	public static readonly string[] arStrLangName = new string[] { "English", "Japanese", "Korean" };

	// Equipment boxes, by box type: 0 ABox, 1 TBox, 2 DBox, 3 HBox, 4 WeaponBox, 5 ArmorBox,
	// 6 NecklaceBox, 7 RingBox, 8 EarBox (jDgClearBody).
	public static readonly string[] arStrEBoxName = new string[] { "ebox_a", "ebox_t", "ebox_d", "ebox_h", "ebox_weapon", "ebox_armor", "ebox_necklace", "ebox_ring", "ebox_ear" };
	public static readonly string[] arStrEBox = new string[] { "ebox_a", "ebox_t", "ebox_d", "ebox_h", "ebox_weapon", "ebox_armor", "ebox_necklace", "ebox_ring", "ebox_ear" };
	public static readonly string[] arStrEBoxIcon = new string[] { "eboxicon_a", "eboxicon_t", "eboxicon_d", "eboxicon_h", "eboxicon_weapon", "eboxicon_armor", "eboxicon_necklace", "eboxicon_ring", "eboxicon_ear" };
	public static readonly string[] arStrEBoxImg = new string[] { "eboximg_a", "eboximg_t", "eboximg_d", "eboximg_h", "eboximg_weapon", "eboximg_armor", "eboximg_necklace", "eboximg_ring", "eboximg_ear" };

	// Dungeons, by dungeon type (E_DUNGEONTYPE): each one rewards one equipment-slot box.
	public static readonly int[] arI_DgRewEBox = new int[] { 4, 5, 6, 7, 8 };
	public static readonly string[] arStr_DgName = new string[] { "dg_weapon", "dg_armor", "dg_necklace", "dg_ring", "dg_ear" };
	public static readonly string[] arStr_DgIcon = new string[] { "dg_weapon", "dg_armor", "dg_necklace", "dg_ring", "dg_ear" };
	public static readonly string[] arStr_DgBg = new string[] { "dungeon", "dungeon", "dungeon", "dungeon", "dungeon" };
	public static readonly Days[] arDayDgOpen = new Days[]
	{
		Days.Sunday | Days.Monday | Days.Thursday,
		Days.Sunday | Days.Tuesday | Days.Friday,
		Days.Sunday | Days.Wednesday | Days.Saturday,
		Days.Sunday | Days.Monday | Days.Wednesday | Days.Friday,
		Days.Sunday | Days.Tuesday | Days.Thursday | Days.Saturday,
	};

	// Effect texts (format with {0}), by eCharAddType; 32 and 33 take a whole percent.
	public static readonly string[] arEFC_Text = new string[]
	{
		"efc_atk", "efc_def", "efc_hp", "efc_prime", "efc_crate", "efc_cpow", "efc_atime", "efc_amov",
		"efc_ddec", "efc_arate", "efc_dign", "efc_arange", "efc_srtime", "efc_qgold", "efc_qtime", "efc_qprice",
		"efc_dgprime", "efc_comb_mhp", "efc_comb_agold", "efc_comb_rein", "efc_comb_aatk", "efc_comb_adef", "efc_comb_ahp", "efc_comb_prime",
		"efc_comb_arate", "efc_comb_crate", "efc_comb_cpow", "efc_comb_amov", "efc_comb_atime", "efc_comb_srtime", "efc_comb_artf", "efc_comb_cprice",
		"efc_comb_gtime", "efc_comb_srate", "efc_comb_stage", "efc_comb_15ftime", "efc_comb_spd", "efc_comb_oskill",
	};

	// Effect titles ending in a colon, read by EFC number (the kano bonuses 13, 19, 23, 33, 34).
	// 33 and 34 follow EFC (33 rebirth stage, 34 skill rate), not eCharAddType.
	public static readonly string[] arEFC_TextColon = new string[]
	{
		"efcc_atk", "efcc_def", "efcc_hp", "efcc_prime", "efcc_crate", "efcc_cpow", "efcc_atime", "efcc_amov",
		"efcc_ddec", "efcc_arate", "efcc_dign", "efcc_arange", "efcc_srtime", "efcc_qgold", "efcc_qtime", "efcc_qprice",
		"efcc_dgprime", "efcc_comb_mhp", "efcc_comb_agold", "efcc_reinpoint", "efcc_comb_aatk", "efcc_comb_adef", "efcc_comb_ahp", "efcc_atkdefhp",
		"efcc_comb_arate", "efcc_comb_crate", "efcc_comb_cpow", "efcc_comb_amov", "efcc_comb_atime", "efcc_comb_srtime", "efcc_comb_artf", "efcc_comb_cprice",
		"efcc_comb_gtime", "efcc_reinstage", "efcc_srate", "efcc_comb_15ftime", "efcc_comb_spd", "efcc_comb_oskill",
	};

	// By eSubText.
	public static readonly string[] arSTR_SubEfc = new string[] { "sub_miss", "sub_unusual", "skill_physicimm", "skill_magicimm" };

	// By ability slot 0..4.
	public static readonly string[] arStrAbilName = new string[] { "abil_atk", "abil_def", "abil_hp", "abil_prime", "abil_special" };

	// Condition texts (format with {0}), by achievement/daily quest CondType 0..16.
	public static readonly string[] arStr_Cond = new string[]
	{
		"cond_stagerein", "cond_reincount", "cond_reinpoint", "cond_oplevel", "cond_dgcount", "cond_dgdiff",
		"cond_accumebox", "cond_charlv", "cond_charrein", "cond_09", "cond_equiplv", "cond_adscount",
		"cond_dailyrein", "cond_dailydg", "cond_dailyads", "cond_dailygacha", "cond_dailyequip",
	};

	// Character type names by [CType][PType][WType] (WType in EWeaponType order ARC, SWORD, MONK, STAFF).
	public static readonly string[][][] arStr_CPWType = new string[][][]
	{
		new string[][]
		{
			new string[] { "cpw_000", "cpw_001", "cpw_002", "cpw_003" },
			new string[] { "cpw_010", "cpw_011", "cpw_012", "cpw_013" },
			new string[] { "cpw_020", "cpw_021", "cpw_022", "cpw_023" },
		},
		new string[][]
		{
			new string[] { "cpw_100", "cpw_101", "cpw_102", "cpw_103" },
			new string[] { "cpw_110", "cpw_111", "cpw_112", "cpw_113" },
			new string[] { "cpw_120", "cpw_121", "cpw_122", "cpw_123" },
		},
	};

	// Sprites by PType.
	public static readonly string[] arStr_IconPType = new string[] { "icon_ptype0", "icon_ptype1", "icon_ptype2" };
	// Star frames by star count 0..6.
	public static readonly string[] arStr_IconBg = new string[] { "bg_star0", "bg_star1", "bg_star2", "bg_star3", "bg_star4", "bg_star5", "bg_star6" };
	// By CType (CTYPE_PHYSIC, CTYPE_MAGIC).
	public static readonly string[] arStr_IconCTypeAtk = new string[] { "icon_atk_physic", "icon_atk_magic" };
	public static readonly string[] arStr_IconCTypeAtkGray = new string[] { "icon_atk_physic_gray", "icon_atk_magic_gray" };
	public static readonly string[] arStr_IconCTypeDef = new string[] { "icon_def_physic", "icon_def_magic" };
	public static readonly string[] arStr_IconCTypeDefGray = new string[] { "icon_def_physic_gray", "icon_def_magic_gray" };
	public static readonly string[] arStr_IconCTypeBg2 = new string[] { "bg_ctype_physic", "bg_ctype_magic" };

	// Effect type (eCharAddType) of each equipment slot: weapon ATK, armor DEF, necklace HP, ring
	// team ATK (COMB_AATK), earring team DEF (COMB_ADEF), as the gear info labels them.
	public static readonly int[] arI_EquipType = new int[]
	{
		(int)eCharAddType.ATK, (int)eCharAddType.DEF, (int)eCharAddType.HP, (int)eCharAddType.COMB_AATK, (int)eCharAddType.COMB_ADEF,
	};
	#endregion

	#region Prefs
	/// <summary>
	/// Clears every PlayerPrefs key the game has saved (update flags, settings, boost timers), so
	/// the next start has no stored session. The local database is left to the caller.
	/// </summary>
	public static void ResetPrefs()
	{
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}
	#endregion
}
