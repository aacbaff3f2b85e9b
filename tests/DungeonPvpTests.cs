/*
 * Drives the dungeon, event dungeon, PvP and ranking screens the way a player would, against the
 * test server. A tap names a handler as "Class.Method", with an optional argument, and
 * Screen.Field reads a private field to see what is shown. Play.Until waits up to the given
 * seconds for a condition and reports whether it came true. Ticket counts (lblJoinCnt, shown as
 * x/5) and their countdowns (lblJoinTime) are checked after each use and each refill. The first
 * test shifts the server's clock to a Monday so that the open dungeons are known.
 */
using System;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>Dungeon, event dungeon, PvP and ranking jobs, played from the start.</summary>
public class DungeonPvpTests : ServerTest
{
	/// <summary>
	/// Panels and markers are GameObject fields; their activeSelf is what the tests read as shown
	/// or hidden.
	/// </summary>
	static GameObject Go(Component owner, string field) => Screen.Field<GameObject>(owner, field);

	[Fact]
	public void DungeonRunClearsPaysAndRefusesClosedDaysAndNoTickets()
	{
		// The server's clock (and so the game's network clock, its Date header) on a Monday: dungeons 0
		// and 3 open, 1, 2 and 4 closed (Global.arDayDgOpen).
		server.ClockOffset = TimeSpan.FromDays(((int)DayOfWeek.Monday - (int)DateTime.Now.DayOfWeek + 7) % 7);
		// The + 7 keeps the day difference non-negative before the %: on a Thursday (4), (1 - 4 +
		// 7) % 7 = 4 days ahead, and on a Monday it is 0.
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var dg = scene.Get<DungeonMgr>();
		SceneBuilder.Wait(2f);
		// arDgItem is indexed by dungeon number, so on Monday item 0 is open and item 1 carries
		// the closed cover.
		var items = Screen.Field<DungeonItem[]>(dg, "arDgItem");
		Assert.False(Go(items[0], "goClose").activeSelf);
		Assert.True(Go(items[1], "goClose").activeSelf);
		// A closed dungeon's join button is also disabled, not just covered.
		Assert.False(Screen.Field<UIButtonIV>(items[1], "btnJoin").IsEnabled);

		scene.Tap("DungeonMgr.BtnDgMenuPressed");
		scene.Tap("DungeonMgr.BtnJoinPressed", 0);
		Assert.True(Go(ui, "goPopupDgDiff").activeSelf);
		Assert.True(Go(Screen.Field<DgDiffItem[]>(dg, "arDgDiffItem")[1], "goLock").activeSelf);	// level 2 waits for a clear
		// Tap returns a description of what happened; a disabled button reports that it did
		// nothing, and the ticket count below stays at 5/5.
		Assert.EndsWith("btnStart is off: the tap does nothing", scene.Tap("DgDiffItem[1].BtnStartPressed"));
		Assert.Equal("5/5", Screen.Text(dg, "lblJoinCnt"));
		scene.Tap("DgDiffItem[0].BtnStartPressed");
		Assert.True(Play.Until(() => Go(ui, "goPanelDgPlay").activeSelf, 10f), "no dungeon play panel");
		// The ticket is taken only once the run starts: 5/5 becomes 4/5.
		Assert.Equal("4/5", Screen.Text(dg, "lblJoinCnt"));
		Assert.Equal("ebox_weapon", Screen.Field<UISprite>(dg, "sprDgPlayRewEBox").spriteName);	// the reward box's sprite, not its name
		// Level 0 (SubType 0) is immune to physical: its enemies wear that ward.
		var enemies = Screen.Field<CharFSM[]>(scene.Get<BattleMgr>(), "arEnemyChar");
		Assert.True(Play.Until(() => enemies.Any(e => e.gameObject.activeSelf && Go(Screen.Field<SkillController>(e, "skillImPhysic"), "goSkill").activeSelf), 10f), "no physical ward");
		Assert.True(Play.Until(() => Go(ui, "goPopupDgResult").activeSelf, 90f), "no dungeon result");
		Assert.True(Go(dg, "groupResultSucc").activeSelf);
		Assert.True(Play.Until(() => DataMgr.equipData.WeaponBox == 3, 5f), "no clear reward boxes");
		Assert.Equal("34", Screen.Text(ui, "lblArtfPoint"));
		Assert.Equal(0, DataMgr.Instance.dgClearList[0].DgDiff);
		// 1200 s is 00:20:00, so once a second has passed the countdown reads (00:19:..), which
		// matches the "(00:1" prefix.
		Assert.StartsWith("(00:1", Screen.Text(dg, "lblJoinTime"));	// the next ticket in 1200 s
		scene.Tap("GameUIMgr.BtnBackPressed");
		// Dungeon 3 is open on Monday; its level 2 stays locked because only dungeon 0's level 0
		// was cleared.
		scene.Tap("DungeonMgr.BtnJoinPressed", 3);	// another dungeon shows its own levels: its level 2 still waits
		Assert.EndsWith("btnStart is off: the tap does nothing", scene.Tap("DgDiffItem[1].BtnStartPressed"));

		// No ticket left: refused; a ticket that comes back later (1200 s) can be used.
		DataMgr.playData.DgJoin = 0;
		// The difficulty handler is tapped directly with no tickets, so the refusal comes from the
		// ticket check itself, shown as the msg_nojoin popup.
		scene.Tap("DungeonMgr.BtnDgDiffPressed", 0);
		Assert.Equal(LocalizationText.GetText("msg_nojoin"), Screen.Popup1(ui));
		Assert.False(Go(ui, "goPanelDgPlay").activeSelf);
		scene.Tap("GameUIMgr.BtnBackPressed");
		DataMgr.playData.DgJoin = 1;
		scene.Tap("DungeonMgr.BtnDgDiffPressed", 0);
		Assert.True(Play.Until(() => Go(ui, "goPanelDgPlay").activeSelf, 10f), "the returned ticket is not taken");
		// The returned ticket is spent at once: 1 left becomes 0/5.
		Assert.Equal("0/5", Screen.Text(dg, "lblJoinCnt"));
	}

	[Fact]
	public void EventDungeonJoinsClearsAndShowsItsResult()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var dg = scene.Get<DungeonMgr>();
		SceneBuilder.Wait(2f);

		scene.Tap("DungeonMgr.BtnEvJoinPressed");
		Assert.True(Go(ui, "goPopupDgDiff").activeSelf);
		scene.Tap("DungeonMgr.BtnDgDiffPressed", 0);
		Assert.True(Play.Until(() => Go(ui, "goPanelDgPlay").activeSelf, 10f), "no dungeon play panel");
		// The reward sprite on the play panel must match the one the result popup will show.
		Assert.Equal(Screen.Field<UISprite>(dg, "sprDgResultEBox").spriteName, Screen.Field<UISprite>(dg, "sprDgPlayRewEBox").spriteName);
		Assert.True(Play.Until(() => DataMgr.playData.DgWinCount == 1, 60f), "no clear");
		// Finishing early asks for confirmation in the two-button popup; Yes then opens the event
		// result.
		scene.Tap("DungeonMgr.BtnEvDgFinishPressed");
		Assert.Equal(LocalizationText.GetText("msg_battleexit"), Screen.Text(ui, "lblPopup2Msg"));
		scene.Tap("GameUIMgr.BtnPopup2YesPressed");
		Assert.True(Go(ui, "goPopupEvDgResult").activeSelf);
		Assert.True(Go(dg, "groupEvResultSucc").activeSelf);
		Assert.Equal(LocalizationText.GetText("all_clear"), Screen.Text(dg, "lblEvDgResultTitle"));
		SceneBuilder.Wait(3f);
		Assert.False(Go(ui, "goPopupDgResult").activeSelf);
		// The event run drew on the same x/5 ticket count as the dungeons, so one use shows 4/5.
		Assert.Equal("4/5", Screen.Text(dg, "lblJoinCnt"));
	}

	[Fact]
	public void PvpNeedsARebirthThenFightsWithTicketsOrDiamondsAndTicketsComeBack()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var pvp = scene.Get<PvpMgr>();
		var menus = Screen.Field<GameObject[]>(ui, "arGoBotMenu");
		SceneBuilder.Wait(2f);
		scene.Tap("GameUIMgr.BtnBackPressed");	// attendance

		scene.Tap("PvpMgr.BtnPvpMenuPressed");
		// Before a rebirth, PvP refuses with msg_needreturn and bottom menu 3 stays closed.
		Assert.Equal(LocalizationText.GetText("msg_needreturn"), Screen.Popup1(ui));
		Assert.False(menus[3].activeSelf);
		scene.Tap("GameUIMgr.BtnBackPressed");

		scene.Tap("ReinMgr.BtnReinPressed");	// the rebirth prompt's button
		SceneBuilder.Wait(2f);
		scene.Tap("PvpMgr.BtnPvpMenuPressed");
		Assert.True(menus[3].activeSelf);
		scene.Tap("PvpMgr.BtnJoinPressed");
		Assert.True(Play.Until(() => Go(ui, "goPanelPvpPlay").activeSelf, 5f), "no PvP panel");
		Assert.Equal("4/5", Screen.Text(pvp, "lblJoinCnt"));
		// Either the full 3:00 or a value between 2:50 and 2:59, since a few seconds of the 180
		// may pass before the label is read.
		Assert.Matches("^(3:00|2:5[0-9])$", Screen.Text(pvp, "lblPvpPlayTime"));	// the 180 s clock runs
		Assert.True(Play.Until(() => Go(ui, "goPopupPvpResult").activeSelf, 190f), "no PvP result");
		Assert.Equal(1, DataMgr.playData.PvpCount);
		Assert.True(Go(pvp, "groupResultWin").activeSelf || Go(pvp, "groupResultDraw").activeSelf || Go(pvp, "groupResultLose").activeSelf);
		Assert.StartsWith("랭킹 ", Screen.Text(pvp, "lblResultRank"));
		scene.Tap("GameUIMgr.BtnBackPressed");

		// No ticket: 100 diamonds; then leaving early, and a fight that runs out of time.
		DataMgr.playData.PvpJoin = 0;
		scene.Tap("PvpMgr.BtnJoinPressed");
		Assert.True(Go(ui, "goPopupUseDia").activeSelf);
		scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
		Assert.Equal("450", Screen.Text(ui, "lblDia"));
		Assert.True(Go(ui, "goPanelPvpPlay").activeSelf);
		SceneBuilder.Wait(5f);
		// Leaving early through the finish button and the confirmation shows the result at once.
		scene.Tap("PvpMgr.BtnPvpFinishPressed");
		scene.Tap("GameUIMgr.BtnPopup2YesPressed");
		Assert.True(Go(ui, "goPopupPvpResult").activeSelf);
		scene.Tap("GameUIMgr.BtnBackPressed");
		SceneBuilder.Wait(5f);
		DataMgr.playData.PvpJoin = 1;
		scene.Tap("PvpMgr.BtnJoinPressed");
		Assert.True(Play.Until(() => Go(ui, "goPanelPvpPlay").activeSelf, 5f));
		// Setting the private countdown to 2 lets time run out within the 10 s the next line
		// waits.
		typeof(PvpMgr).GetField("iPvpTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(pvp, 2);	// the last 2 s of 180
		Assert.True(Play.Until(() => Go(ui, "goPopupPvpResult").activeSelf, 10f), "no result at time over");
		Assert.Equal("0:00", Screen.Text(pvp, "lblPvpPlayTime"));
		scene.Tap("GameUIMgr.BtnBackPressed");

		// A ticket every 600 s.
		SceneBuilder.Wait(600f, 1f);
		// After 600 s one ticket comes back (0/5 becomes 1/5), and the next countdown starts again
		// near 00:10:00, so it reads (00:09:..).
		Assert.Equal("1/5", Screen.Text(pvp, "lblJoinCnt"));
		Assert.StartsWith("(00:0", Screen.Text(pvp, "lblJoinTime"));

		// time away shorter than a ticket still runs the countdown down
		EngineLoop.ApplicationPause(true);
		// 300 s spent in the background is taken off the countdown: about 00:09:xx minus 5 minutes
		// reads (00:04:..), and no ticket is added because 300 is under 600.
		EngineLoop.PassBackgroundTime(300f);
		EngineLoop.ApplicationPause(false);
		Assert.StartsWith("(00:04:", Screen.Text(pvp, "lblJoinTime"));
		Assert.Equal("1/5", Screen.Text(pvp, "lblJoinCnt"));
	}

	[Fact]
	public void RankingTabsShowTopFiftyAndMyRanking()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var rank = scene.Get<RankingMgr>();
		var grid = Screen.Field<UIReuseGrid>(rank, "rgridRank");
		SceneBuilder.Wait(2f);

		scene.Tap("RankingMgr.OpenPvpRanking");
		Assert.True(Go(ui, "goPopupRanking").activeSelf);
		Assert.Equal("PVP", Screen.Text(rank, "lblRankTitle"));
		// The top tab holds 50 entries.
		Assert.Equal(50, grid.DataList.Count);
		var rows = grid.CellListData;
		var first = (SelroLin.sRankData)grid.DataList[0];
		// Row 0 shows the first entry with thousands separators, e.g. 12345 becomes "12,345".
		Assert.Equal(first.Rank.ToString("#,0"), Screen.Text(rows[0], "lblRank"));
		Assert.Equal(first.PlayerName, Screen.Text(rows[0], "lblName"));
		Assert.Equal(first.Score.ToString("#,0"), Screen.Text(rows[0], "lblScore"));
		Assert.True(Go(rank, "goBtnMy").activeSelf);
		scene.Tap("RankingMgr.TabMyRanking");
		Assert.Equal(12, grid.DataList.Count);
		// My ranking holds 12 rows, with the player's own at index 6: six above it (0 to 5) and
		// five below (7 to 11).
		Assert.True(Go(rows[6], "goMy").activeSelf && !Go(rows[5], "goMy").activeSelf);	// the player's own row
		Assert.True(Go(rank, "goBtnTop").activeSelf);

		scene.Tap("RankingMgr.OpenDailyRanking");
		Assert.Equal("Daily Clear", Screen.Text(rank, "lblRankTitle"));
		Assert.Equal(50, grid.DataList.Count);
		scene.Tap("RankingMgr.OpenStageRanking", 1);
		Assert.Equal("Stage Clear", Screen.Text(rank, "lblRankTitle"));
		Assert.Equal(50, grid.DataList.Count);
		scene.Tap("RankingMgr.OpenPveRanking");
		Assert.Equal("PVE", Screen.Text(rank, "lblRankTitle"));
		// The PVE tab opens with an empty list.
		Assert.Empty(grid.DataList);
	}
}
