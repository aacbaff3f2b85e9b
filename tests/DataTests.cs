using System;
using System.Linq;
using System.Reflection;
using ScottGarland;
using SelroLin;
using SimpleSQL;
using UnityEngine;
using Xunit;

public class DataTests : GameTest
{
	[Fact]
	public void LocalSaveRoundTripsThePlayerRowThroughSqlite()
	{
		var go = new GameObject("ConnectDBMgr");
		go.SetActive(false);	// not woken: only the local store is used
		var db = go.AddComponent<SimpleSQLManager>();
		var connect = go.AddComponent<ConnectDBMgr>();
		// dbMgr is private, so it is set by reflection; the inactive object never wires it itself.
		typeof(ConnectDBMgr).GetField("dbMgr", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(connect, db);

		connect.CreateAllTable();
		sPlayData play = connect.GetPlayData();
		play.Stage = 42;
		// This value is far beyond a long (about 9.2e18), so it only survives if the amount is
		// stored as text.
		play.GameGold = new BigInteger("123456789012345678901234567890");
		play.LatestConnect = new DateTime(2026, 12, 1, 8, 30, 0);
		connect.UpdatePlayData(play);

		sPlayData back = connect.GetPlayData();
		Assert.Equal(42, back.Stage);
		Assert.Equal("123456789012345678901234567890", back.GameGold.ToString());
		Assert.Equal(new DateTime(2026, 12, 1, 8, 30, 0), back.LatestConnect);
		// The update must overwrite the single player row, not add a second one.
		Assert.Single(db.Query<PlayData>("SELECT * FROM PlayData"));
	}

	[Fact]
	public void PlayerStateTravelsAsTextAndComesBackWithItsAmounts()
	{
		var play = new sPlayData(ConnectDBMgr.NewPlayData());
		play.GameDia = new BigInteger("98765432109876543210");
		play.LatestConnect = new DateTime(2026, 1, 2, 3, 4, 5);

		string json = JsonUtility.ToJson(play);
		// The big integer goes out as a quoted string in its underscore field, so every digit is
		// kept.
		Assert.Contains("\"_GameDia\":\"98765432109876543210\"", json);
		sPlayData back = JsonUtility.FromJson<sPlayData>(json);
		Assert.Equal(play.GameDia, back.GameDia);
		Assert.Equal(play.LatestConnect, back.LatestConnect);
		// The amount must also survive the trip through the row form via ToPlayData.
		Assert.Equal(play.GameDia, new sPlayData(back.ToPlayData()).GameDia);
	}

	[Fact]
	public void MasterTablesLoadThroughTheGameLoadersWithTheRulesTheCodeIndexesBy()
	{
		var go = new GameObject("ConnectDBMgr");
		go.SetActive(false);
		var connect = go.AddComponent<ConnectDBMgr>();
		typeof(ConnectDBMgr).GetField("dbMgr", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(connect, go.AddComponent<SimpleSQLManager>());
		// DataMgr is a shared instance; it reads its tables through this connector.
		DataMgr.Instance.SetDBMgr(connect);
		DataMgr.Instance.LoadDBData();	// throws on a table it can't read

		var data = DataMgr.Instance;
		Assert.True(data.charDataList.Length >= 18);
		// IDs must equal their positions, because characters are looked up by index.
		Assert.Equal(Enumerable.Range(0, data.charDataList.Length), data.charDataList.Select(c => c.ID));
		Assert.True(data.charDataList.Count(c => c.Level > 0) >= 3);
		Assert.Contains(data.charDataList, c => c.Rairity == 3);
		Assert.Contains(data.charDataList, c => c.Rairity == 4);
		Assert.All(data.sEnemyList, g => Assert.True(g.Normals.Count > 0 && g.Middles.Count > 0 && g.Boss != null));
		// Each world's dungeon list holds difficulties 0 to 14 in that order.
		Assert.All(data.dungeonDataWList, dg => Assert.Equal(Enumerable.Range(0, 15), dg.Select(d => d.DgDiff)));
		Assert.Equal(new[] { 12, 13, 14, 15, 16 }, data.dailyQuestDataList.Select(q => q.CondType));
		Assert.True(data.attendDataList.Length >= 20);
		// ActiveSkill indexes skillDataList, so it must lie within its bounds.
		Assert.All(data.charDataList, c => Assert.InRange(c.ActiveSkill, 0, data.skillDataList.Length - 1));
	}
}
