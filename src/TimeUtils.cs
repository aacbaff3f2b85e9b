using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Globalization;

/// <summary>
/// The game clock. Until the network has confirmed the time it follows the device clock; once
/// RecvDateTime (or a later SetDTNow) has read the time from the game server, it runs from that
/// time on Time.realtimeSinceStartup, so changing the device clock no longer moves it.
/// NowInstant is UTC. The "N" values count only network-confirmed time: offline rewards and
/// attendance use them, so a device clock set forward earns nothing.
/// The network time is the HTTP Date header of any reply from the game host (STR_TIME_URL).
/// </summary>
public static class TimeUtils
{
	// Any path of the game host answers with a Date header; no body is read.
	private const string STR_TIME_URL = "https://game.example/api/v1/time";

	private static bool bNetworkTime = false;
	// Clock base: the time at fRealBase (Time.realtimeSinceStartup).
	private static DateTime dtBase = DateTime.MinValue;
	private static float fRealBase = 0f;

	// Last access (SetRealTimeLast); before the first one this session, the saved
	// playData.LatestConnect / LatestConnectN of the previous session are used.
	private static bool bRealLast = false;
	private static DateTime dtRealLast = DateTime.MinValue;
	private static DateTime dtRealLastN = DateTime.MinValue;

	// Network request started by SetDTNow, read by the next call.
	private static UnityWebRequest reqPending = null;

	public static bool IsNetworkTime()
	{
		return bNetworkTime;
	}

	/// <summary>
	/// Current time, UTC.
	/// </summary>
	public static DateTime NowInstant()
	{
		if (dtBase == DateTime.MinValue)
		{
			SetBase(DateTime.UtcNow);
		}
		double delapsed = Time.realtimeSinceStartup - fRealBase;
		if (delapsed < 0d)
		{
			delapsed = 0d;
		}
		return DateTime.SpecifyKind(dtBase.AddSeconds(delapsed), DateTimeKind.Utc);
	}

	/// <summary>
	/// Current local time (the attendance date sent to the server).
	/// </summary>
	public static DateTime Now()
	{
		return NowInstant().ToLocalTime();
	}

	/// <summary>
	/// The device's offset from UTC in minutes (e.g. 540 for UTC+9), sent with the attendance date.
	/// </summary>
	public static int GetLocale()
	{
		return (int)Math.Round(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes);
	}

	/// <summary>
	/// Today's weekday as a single Global.Days flag (local time).
	/// </summary>
	public static Global.Days GetCurDays()
	{
		return (Global.Days)(1 << (int)Now().DayOfWeek);
	}

	/// <summary>
	/// Coroutine: asks the game host for the time and, when a Date header comes back, runs the clock
	/// from it. On failure the clock stays as it was and IsNetworkTime stays false.
	/// </summary>
	public static IEnumerator RecvDateTime()
	{
		UnityWebRequest request = UnityWebRequest.Get(STR_TIME_URL);
		yield return request.Send();
		ApplyResponse(request);
		request.Dispose();
	}

	/// <summary>
	/// Retry while the time is not network-confirmed: takes the answer of the request started by the
	/// previous call, or starts a new one; until then the clock follows the device clock.
	/// </summary>
	public static void SetDTNow()
	{
		if (bNetworkTime)
		{
			return;
		}

		if (reqPending != null)
		{
			if (!reqPending.isDone)
			{
				return;
			}
			ApplyResponse(reqPending);
			reqPending.Dispose();
			reqPending = null;
			if (bNetworkTime)
			{
				return;
			}
		}

		SetBase(DateTime.UtcNow);
		reqPending = UnityWebRequest.Get(STR_TIME_URL);
		reqPending.Send();
	}

	/// <summary>
	/// Re-reads the clock base before the time is saved or the time away is counted: the device
	/// clock while the time is not network-confirmed; a network-confirmed clock keeps running.
	/// </summary>
	public static void SetDTNowInstant()
	{
		if (!bNetworkTime)
		{
			SetBase(DateTime.UtcNow);
		}
	}

	/// <summary>
	/// Records now as the last access, for GetReAccessTime / GetReAccessTimeN.
	/// </summary>
	public static void SetRealTimeLast()
	{
		bRealLast = true;
		dtRealLast = NowInstant();
		if (bNetworkTime)
		{
			dtRealLastN = dtRealLast;
		}
		else
		{
			dtRealLastN = GetSavedLatestN();
		}
	}

	/// <summary>
	/// Seconds since the last access by the current clock (0 when unknown).
	/// </summary>
	public static long GetReAccessTime()
	{
		DateTime dtlast = bRealLast ? dtRealLast : GetSavedLatest();
		return SecondsSince(dtlast);
	}

	/// <summary>
	/// Seconds since the last network-confirmed access, counted only while the clock itself is
	/// network-confirmed; otherwise 0.
	/// </summary>
	public static long GetReAccessTimeN()
	{
		if (!bNetworkTime)
		{
			return 0;
		}
		DateTime dtlast = bRealLast ? dtRealLastN : GetSavedLatestN();
		return SecondsSince(dtlast);
	}

	private static long SecondsSince(DateTime dtlast)
	{
		if (dtlast == DateTime.MinValue)
		{
			return 0;
		}
		double dsec = (NowInstant() - ToUtc(dtlast)).TotalSeconds;
		if (dsec <= 0d)
		{
			return 0;
		}
		return (long)dsec;
	}

	private static DateTime GetSavedLatest()
	{
		return DataMgr.playData != null ? DataMgr.playData.LatestConnect : DateTime.MinValue;
	}

	private static DateTime GetSavedLatestN()
	{
		return DataMgr.playData != null ? DataMgr.playData.LatestConnectN : DateTime.MinValue;
	}

	// Saved times are UTC; an Unspecified one (as read back from the database) is taken as UTC.
	private static DateTime ToUtc(DateTime dt)
	{
		if (dt.Kind == DateTimeKind.Local)
		{
			return dt.ToUniversalTime();
		}
		return DateTime.SpecifyKind(dt, DateTimeKind.Utc);
	}

	private static void SetBase(DateTime dtutc)
	{
		dtBase = dtutc;
		fRealBase = Time.realtimeSinceStartup;
	}

	private static void ApplyResponse(UnityWebRequest request)
	{
		if (request == null)
		{
			return;
		}
		string sdate = request.GetResponseHeader("Date");
		DateTime dtnet;
		if (string.IsNullOrEmpty(sdate) ||
			!DateTime.TryParseExact(sdate, "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dtnet))
		{
			return;
		}
		SetBase(DateTime.SpecifyKind(dtnet, DateTimeKind.Utc));
		bNetworkTime = true;
	}
}
