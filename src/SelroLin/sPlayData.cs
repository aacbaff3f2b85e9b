using UnityEngine;
using ScottGarland;
using System;
using System.Globalization;

namespace SelroLin
{
	/// <summary>
	/// The player's state at runtime (DataMgr.playData) and in the server JSON; the table row is
	/// PlayData. As sEquipData does for EquipData, the BigInteger amounts are properties with a
	/// text twin (_GameGold, ...) that Unity can serialize, and the times travel as
	/// "yyyy-MM-dd HH:mm:ss" text (_LatestConnect, _LatestConnectN, UTC). The callbacks copy between
	/// the two forms.
	/// </summary>
	[Serializable]
	public class sPlayData : ISerializationCallbackReceiver
	{
		/// <summary>
		/// Second precision with no zone or fraction: milliseconds are lost on a round trip, and
		/// the text alone cannot say whether the time was UTC.
		/// </summary>
		public const string STR_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

		public long Stage;
		public long StageBest;
		public long StageRein;
		public int OperatorType;
		public int OperatorLevel;
		public string PlayerName;
		public int PlayerIcon;
		public int BattleSlot;
		public int BootySlot;
		public int DgJoin;
		public int PvpJoin;
		public int NSummons;
		public long UseNSummons;
		public int SSummons;
		public long UseSSummons;
		public int ReinCount;
		/// <summary>
		/// Kept as text end to end. Both the row constructor and ToPlayData turn null or empty into
		/// "0" and pass any other text through unchecked.
		/// </summary>
		public string StageCount;
		public long AdsCount;
		public int DgCount;
		public int DgWinCount;
		public int PvpCount;
		public int PvpWinCount;
		public int PvpLoseCount;
		public int CurWorldmap;
		public int MaxWorldmap;
		public long HighestCharLv;
		public long HighestCharRein;
		public int HighestCharStar;
		public int HighestEquipLv;
		public int HighestEBoxCnt;
		public long PlayTime;
		public int EpisodeTime;
		public int ConnectCount;
		public int AttendGrade;
		public int AttendCount;
		public int AttendContCount;
		public int AttendGet;

		public BigInteger GameGold
		{
			get;
			set;
		}

		public BigInteger UseGold
		{
			get;
			set;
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

		public BigInteger GameReinPoint
		{
			get;
			set;
		}

		public BigInteger UseReinPoint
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

		public BigInteger GameArtfPoint
		{
			get;
			set;
		}

		public BigInteger UseArtfPoint
		{
			get;
			set;
		}

		public DateTime LatestConnect
		{
			get;
			set;
		}

		public DateTime LatestConnectN
		{
			get;
			set;
		}

		/// <summary>
		/// Text forms of the properties above, written in OnBeforeSerialize and read in
		/// OnAfterDeserialize.
		/// </summary>
		public string _GameGold;
		public string _UseGold;
		public string _GameDia;
		public string _UseDia;
		public string _GameReinPoint;
		public string _UseReinPoint;
		public string _GamePromPoint;
		public string _UsePromPoint;
		public string _GameArtfPoint;
		public string _UseArtfPoint;
		public string _LatestConnect;
		public string _LatestConnectN;

		/// <summary>
		/// Amounts start at 0, so OnBeforeSerialize and ToPlayData see no null on a fresh object.
		/// The times start at MinValue, which still serializes as text and parses back.
		/// </summary>
		public sPlayData()
		{
			GameGold = 0;
			UseGold = 0;
			GameDia = 0;
			UseDia = 0;
			GameReinPoint = 0;
			UseReinPoint = 0;
			GamePromPoint = 0;
			UsePromPoint = 0;
			GameArtfPoint = 0;
			UseArtfPoint = 0;
			LatestConnect = DateTime.MinValue;
			LatestConnectN = DateTime.MinValue;
		}

		/// <summary>
		/// Copy constructor. BigInteger values are immutable, so sharing them does not tie the copy
		/// to the source.
		/// </summary>
		public sPlayData(sPlayData inputdata)
		{
			// This is a field-by-field copy. A new field has to be added here, in the PlayData
			// constructor and in ToPlayData, or the copy leaves it at its default.
			Stage = inputdata.Stage;
			StageBest = inputdata.StageBest;
			StageRein = inputdata.StageRein;
			OperatorType = inputdata.OperatorType;
			OperatorLevel = inputdata.OperatorLevel;
			PlayerName = inputdata.PlayerName;
			PlayerIcon = inputdata.PlayerIcon;
			BattleSlot = inputdata.BattleSlot;
			BootySlot = inputdata.BootySlot;
			DgJoin = inputdata.DgJoin;
			PvpJoin = inputdata.PvpJoin;
			NSummons = inputdata.NSummons;
			UseNSummons = inputdata.UseNSummons;
			SSummons = inputdata.SSummons;
			UseSSummons = inputdata.UseSSummons;
			GameGold = inputdata.GameGold;
			UseGold = inputdata.UseGold;
			GameDia = inputdata.GameDia;
			UseDia = inputdata.UseDia;
			GameReinPoint = inputdata.GameReinPoint;
			UseReinPoint = inputdata.UseReinPoint;
			GamePromPoint = inputdata.GamePromPoint;
			UsePromPoint = inputdata.UsePromPoint;
			GameArtfPoint = inputdata.GameArtfPoint;
			UseArtfPoint = inputdata.UseArtfPoint;
			ReinCount = inputdata.ReinCount;
			StageCount = inputdata.StageCount;
			AdsCount = inputdata.AdsCount;
			DgCount = inputdata.DgCount;
			DgWinCount = inputdata.DgWinCount;
			PvpCount = inputdata.PvpCount;
			PvpWinCount = inputdata.PvpWinCount;
			PvpLoseCount = inputdata.PvpLoseCount;
			CurWorldmap = inputdata.CurWorldmap;
			MaxWorldmap = inputdata.MaxWorldmap;
			HighestCharLv = inputdata.HighestCharLv;
			HighestCharRein = inputdata.HighestCharRein;
			HighestCharStar = inputdata.HighestCharStar;
			HighestEquipLv = inputdata.HighestEquipLv;
			HighestEBoxCnt = inputdata.HighestEBoxCnt;
			PlayTime = inputdata.PlayTime;
			EpisodeTime = inputdata.EpisodeTime;
			LatestConnect = inputdata.LatestConnect;
			LatestConnectN = inputdata.LatestConnectN;
			ConnectCount = inputdata.ConnectCount;
			AttendGrade = inputdata.AttendGrade;
			AttendCount = inputdata.AttendCount;
			AttendContCount = inputdata.AttendContCount;
			AttendGet = inputdata.AttendGet;
		}

		/// <summary>
		/// Builds from the table row, parsing the amounts kept as text; empty text reads as 0.
		/// </summary>
		public sPlayData(PlayData inputdata)
		{
			// A null row throws NullReferenceException at the first field.
			Stage = inputdata.Stage;
			StageBest = inputdata.StageBest;
			StageRein = inputdata.StageRein;
			OperatorType = inputdata.OperatorType;
			OperatorLevel = inputdata.OperatorLevel;
			PlayerName = inputdata.PlayerName;
			PlayerIcon = inputdata.PlayerIcon;
			BattleSlot = inputdata.BattleSlot;
			BootySlot = inputdata.BootySlot;
			DgJoin = inputdata.DgJoin;
			PvpJoin = inputdata.PvpJoin;
			NSummons = inputdata.NSummons;
			UseNSummons = inputdata.UseNSummons;
			SSummons = inputdata.SSummons;
			UseSSummons = inputdata.UseSSummons;
			GameGold = ParseBig(inputdata.GameGold);
			UseGold = ParseBig(inputdata.UseGold);
			GameDia = ParseBig(inputdata.GameDia);
			UseDia = ParseBig(inputdata.UseDia);
			GameReinPoint = ParseBig(inputdata.GameReinPoint);
			UseReinPoint = ParseBig(inputdata.UseReinPoint);
			GamePromPoint = ParseBig(inputdata.GamePromPoint);
			UsePromPoint = ParseBig(inputdata.UsePromPoint);
			GameArtfPoint = ParseBig(inputdata.GameArtfPoint);
			UseArtfPoint = ParseBig(inputdata.UseArtfPoint);
			ReinCount = inputdata.ReinCount;
			StageCount = string.IsNullOrEmpty(inputdata.StageCount) ? "0" : inputdata.StageCount;
			// AdsCount and PlayTime arrive as text. ParseLong turns text it cannot read, such as
			// "1,000" or a value past long.MaxValue, into 0 without error.
			AdsCount = ParseLong(inputdata.AdsCount);
			DgCount = inputdata.DgCount;
			DgWinCount = inputdata.DgWinCount;
			PvpCount = inputdata.PvpCount;
			PvpWinCount = inputdata.PvpWinCount;
			PvpLoseCount = inputdata.PvpLoseCount;
			CurWorldmap = inputdata.CurWorldmap;
			MaxWorldmap = inputdata.MaxWorldmap;
			HighestCharLv = inputdata.HighestCharLv;
			HighestCharRein = inputdata.HighestCharRein;
			HighestCharStar = inputdata.HighestCharStar;
			HighestEquipLv = inputdata.HighestEquipLv;
			HighestEBoxCnt = inputdata.HighestEBoxCnt;
			PlayTime = ParseLong(inputdata.PlayTime);
			EpisodeTime = inputdata.EpisodeTime;
			// Times are taken over with their Kind unchanged, unlike OnAfterDeserialize, which
			// marks them Utc.
			LatestConnect = inputdata.LatestConnect;
			LatestConnectN = inputdata.LatestConnectN;
			ConnectCount = inputdata.ConnectCount;
			AttendGrade = inputdata.AttendGrade;
			AttendCount = inputdata.AttendCount;
			AttendContCount = inputdata.AttendContCount;
			AttendGet = inputdata.AttendGet;
		}

		/// <summary>
		/// ID is always 1, so each save holds a single player row. Amounts go out as decimal text.
		/// </summary>
		public PlayData ToPlayData()
		{
			// Counts go out in invariant culture with no group separators, the form ParseLong
			// reads back; 1234567 stays "1234567" in any locale.
			return new PlayData
			{
				ID = 1,
				Stage = Stage,
				StageBest = StageBest,
				StageRein = StageRein,
				OperatorType = OperatorType,
				OperatorLevel = OperatorLevel,
				PlayerName = PlayerName,
				PlayerIcon = PlayerIcon,
				BattleSlot = BattleSlot,
				BootySlot = BootySlot,
				DgJoin = DgJoin,
				PvpJoin = PvpJoin,
				NSummons = NSummons,
				UseNSummons = UseNSummons,
				SSummons = SSummons,
				UseSSummons = UseSSummons,
				GameGold = BigText(GameGold),
				UseGold = BigText(UseGold),
				GameDia = BigText(GameDia),
				UseDia = BigText(UseDia),
				GameReinPoint = BigText(GameReinPoint),
				UseReinPoint = BigText(UseReinPoint),
				GamePromPoint = BigText(GamePromPoint),
				UsePromPoint = BigText(UsePromPoint),
				GameArtfPoint = BigText(GameArtfPoint),
				UseArtfPoint = BigText(UseArtfPoint),
				ReinCount = ReinCount,
				StageCount = string.IsNullOrEmpty(StageCount) ? "0" : StageCount,
				AdsCount = AdsCount.ToString(CultureInfo.InvariantCulture),
				DgCount = DgCount,
				DgWinCount = DgWinCount,
				PvpCount = PvpCount,
				PvpWinCount = PvpWinCount,
				PvpLoseCount = PvpLoseCount,
				CurWorldmap = CurWorldmap,
				MaxWorldmap = MaxWorldmap,
				HighestCharLv = HighestCharLv,
				HighestCharRein = HighestCharRein,
				HighestCharStar = HighestCharStar,
				HighestEquipLv = HighestEquipLv,
				HighestEBoxCnt = HighestEBoxCnt,
				PlayTime = PlayTime.ToString(CultureInfo.InvariantCulture),
				EpisodeTime = EpisodeTime,
				LatestConnect = LatestConnect,
				LatestConnectN = LatestConnectN,
				ConnectCount = ConnectCount,
				AttendGrade = AttendGrade,
				AttendCount = AttendCount,
				AttendContCount = AttendContCount,
				AttendGet = AttendGet,
			};
		}

		/// <summary>
		/// Unset amounts keep the text they had, as in jGoodsData.
		/// </summary>
		public void OnBeforeSerialize()
		{
			if (GameGold != null)
			{
				_GameGold = GameGold.ToString();
			}
			if (UseGold != null)
			{
				_UseGold = UseGold.ToString();
			}
			if (GameDia != null)
			{
				_GameDia = GameDia.ToString();
			}
			if (UseDia != null)
			{
				_UseDia = UseDia.ToString();
			}
			if (GameReinPoint != null)
			{
				_GameReinPoint = GameReinPoint.ToString();
			}
			if (UseReinPoint != null)
			{
				_UseReinPoint = UseReinPoint.ToString();
			}
			if (GamePromPoint != null)
			{
				_GamePromPoint = GamePromPoint.ToString();
			}
			if (UsePromPoint != null)
			{
				_UsePromPoint = UsePromPoint.ToString();
			}
			if (GameArtfPoint != null)
			{
				_GameArtfPoint = GameArtfPoint.ToString();
			}
			if (UseArtfPoint != null)
			{
				_UseArtfPoint = UseArtfPoint.ToString();
			}
			// LatestConnect must already hold UTC. The text has no zone and ParseDate marks
			// whatever it reads as Utc, so a local time would come back read as UTC.
			_LatestConnect = LatestConnect.ToString(STR_DATE_FORMAT, CultureInfo.InvariantCulture);
			_LatestConnectN = LatestConnectN.ToString(STR_DATE_FORMAT, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Missing or empty text reads as 0 and as DateTime.MinValue.
		/// </summary>
		public void OnAfterDeserialize()
		{
			GameGold = ParseBig(_GameGold);
			UseGold = ParseBig(_UseGold);
			GameDia = ParseBig(_GameDia);
			UseDia = ParseBig(_UseDia);
			GameReinPoint = ParseBig(_GameReinPoint);
			UseReinPoint = ParseBig(_UseReinPoint);
			GamePromPoint = ParseBig(_GamePromPoint);
			UsePromPoint = ParseBig(_UsePromPoint);
			GameArtfPoint = ParseBig(_GameArtfPoint);
			UseArtfPoint = ParseBig(_UseArtfPoint);
			// Text that misses the format exactly, such as one with a "T" separator or fractional
			// seconds, reads as MinValue instead of throwing.
			LatestConnect = ParseDate(_LatestConnect);
			LatestConnectN = ParseDate(_LatestConnectN);
		}

		private static BigInteger ParseBig(string stext)
		{
			// Null and empty give 0. Any other text, including whitespace, goes to the BigInteger
			// constructor as it is.
			if (string.IsNullOrEmpty(stext))
			{
				return 0;
			}
			return new BigInteger(stext);
		}

		private static string BigText(BigInteger bi)
		{
			// A null amount goes out as "0", the same value ParseBig gives for empty text, so
			// these columns never receive null from here.
			return (bi == null) ? "0" : bi.ToString();
		}

		private static long ParseLong(string stext)
		{
			long lres = 0;
			if (!string.IsNullOrEmpty(stext))
			{
				// The return value is not needed because TryParse sets lres to 0 on failure.
				// NumberStyles.Integer allows surrounding whitespace and a leading sign but no
				// separators.
				long.TryParse(stext, NumberStyles.Integer, CultureInfo.InvariantCulture, out lres);
			}
			return lres;
		}

		private static DateTime ParseDate(string stext)
		{
			DateTime dtres;
			if (!string.IsNullOrEmpty(stext) &&
				DateTime.TryParseExact(stext, STR_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtres))
			{
				// SpecifyKind only relabels the value: 09:00:00 read here stays 09:00:00, now with
				// Kind Utc.
				return DateTime.SpecifyKind(dtres, DateTimeKind.Utc);
			}
			return DateTime.MinValue;
		}
	}
}
