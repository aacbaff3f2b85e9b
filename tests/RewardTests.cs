using System;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// Attendance, mail, achievements, daily quests and stage goals, each run from the start as a
/// player taps.
/// </summary>
public class RewardTests : ServerTest
{
	[Fact]
	public void AttendanceOpensAtStartClaimsOnceAndANewDayMovesOnAndResetsTheDailyData()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var attend = scene.Get<AttendMgr>();
		var items = Screen.Field<AttendItem[]>(attend, "arAttendItem");
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupAttend").activeSelf, 5f), "no attendance popup at start");
		Assert.Equal(1, DataMgr.playData.AttendCount);
		Assert.Equal("550", Screen.Text(ui, "lblDia"));	// 500 + the day-1 reward of 50 from the server

		scene.Tap("AttendMgr.BtnGetAttendPressed");
		Assert.True(Screen.Field<GameObject>(items[0], "goDone").activeSelf);
		Assert.Equal(2, scene.Get<ConnectDBMgr>().GetPlayData().AttendGet);
		// A direct second call returns false on the same day.
		Assert.False(attend.BtnGetAttendPressed());	// already claimed today
		Assert.False(Screen.Field<GameObject>(items[1], "goDone").activeSelf);
		scene.Tap("GameUIMgr.BtnBackPressed");

		// A daily counter is set so the new day can be seen to reset it.
		DataMgr.dailyData.CharGacha = 1;	// a counter of the day
		// The server's clock one day ahead, read by the game after the restart.
		server.ClockOffset = TimeSpan.FromDays(1);
		scene = Play.Restart();	// started again the next day
		Assert.True(TimeUtils.IsNetworkTime());	// before ConnectDBMgr.Start checks the attendance
		ui = scene.Get<GameUIMgr>();
		items = Screen.Field<AttendItem[]>(scene.Get<AttendMgr>(), "arAttendItem");
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupAttend").activeSelf, 10f), "no attendance popup on the new day");
		Assert.Equal(2, DataMgr.playData.AttendCount);
		Assert.Equal(2, DataMgr.playData.AttendContCount);	// a day after the last one
		Assert.Equal(0, DataMgr.dailyData.CharGacha);
		// The reset must reach the local store as well as memory.
		Assert.Equal(0, scene.Get<ConnectDBMgr>().GetDailyData().CharGacha);
		Assert.False(Screen.Field<GameObject>(items[1], "goDone").activeSelf);
		scene.Tap("AttendMgr.BtnGetAttendPressed");
		Assert.True(Screen.Field<GameObject>(items[1], "goDone").activeSelf);
		Assert.Equal(1, DataMgr.equipData.ABox);	// day 2: one equipment box
	}

	[Fact]
	public void MailboxLoadsReceivesOneAndAllThenCharacterMailsUntilItIsEmpty()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var mail = scene.Get<MailMgr>();
		SceneBuilder.Wait(2f);
		scene.Tap("GameUIMgr.BtnBackPressed");	// the attendance popup
		scene.Tap("GameUIMgr.OpenPopupMailOnly");
		scene.Tap("MailMgr.LoadMail");
		var rows = Screen.Field<MailItem[]>(mail, "mailItemList");
		Assert.True(Play.Until(() => Screen.Text(rows[0], "lblTitle") == "Welcome gift", 5f), "the server's mail is not listed");
		// The server sends 7 mails.
		Assert.Equal(7, DataMgr.Instance.mailDataList.Count);

		scene.Tap("MailMgr.GetMailItem", 0);	// 300 dia
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupMailGet").activeSelf, 5f), "no received popup");
		Assert.Equal("Diamonds x300", Screen.Text(mail, "lblMailGetCon"));
		// 550 + 300 = 850.
		Assert.Equal("850", Screen.Text(ui, "lblDia"));
		scene.Tap("GameUIMgr.BtnBackPressed");

		scene.Tap("MailMgr.GetMailItemAll");	// all but the two character mails
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupMailGet").activeSelf, 5f), "no received-all popup");
		Assert.Equal("50", Screen.Text(ui, "lblPromPoint"));
		Assert.Equal("100", Screen.Text(ui, "lblReinPoint"));
		// 7 - 1 - 4 = 2: the two character mails need a choice, so receive-all leaves them.
		Assert.Equal(2, DataMgr.Instance.mailDataList.Count);
		scene.Tap("GameUIMgr.BtnBackPressed");

		int owned = Owned();
		foreach (int sel in new[] { 3, 1 })	// the 4th character of a grade, then one of a fixed set of 3
		{
			scene.Tap("MailMgr.GetMailItem", 0);
			Assert.True(Screen.Field<GameObject>(ui, "goPopupCharSel").activeSelf);
			scene.Tap("MailMgr.CharSelected", sel);
			scene.Tap("GameUIMgr.BtnBackPressed");	// the chosen character's info, back to the choice
			scene.Tap("MailMgr.BtnCharSelOKPressed");
			Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupCharNew").activeSelf, 5f), "no character shown");
			scene.Tap("GameUIMgr.BtnBackPressed");
		}
		// Owned counts duplicates, so two received characters add 2 whether or not they are new.
		Assert.Equal(owned + 2, Owned());

		// the mailbox is empty: it says so, and there is nothing to receive
		Assert.Empty(DataMgr.Instance.mailDataList);
		Assert.True(Screen.Field<GameObject>(mail, "goMailEmpty").activeSelf);
		Assert.Equal(LocalizationText.GetText("mail_empty"), Screen.Text(mail, "lblMailEmpty"));
		Assert.False(Screen.Field<UIButtonIV>(mail, "btnMailGetAll").IsEnabled);
		Assert.False(Screen.Field<GameObject>(mail, "goBadge").activeSelf);
		scene.Tap("MailMgr.GetMailItem", 0);
		// A tap on an empty mailbox starts no loading.
		Assert.False(Screen.Field<bool>(mail, "bMailLoading"));
	}

	[Fact]
	public void AchievementClaimsWhenReachedThenMovesToTheNextLevel()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var ach = scene.Get<AchieveMgr>();
		SceneBuilder.Wait(2f);
		scene.Tap("GameUIMgr.BtnBackPressed");
		// Row 2 tracks rebirth points, with a first target of 100.
		var item = Screen.Field<AchieveItem[]>(ach, "achieveItemList")[2];	// rebirth points earned
		Assert.Equal("0 / 100", Screen.Text(item, "lblCurCond"));
		Assert.EndsWith("btnReward is off: the tap does nothing", scene.Tap("AchieveMgr.BtnGetRewPressed", 2));	// not reached
		// The refused claim pays nothing: still 550.
		Assert.Equal("550", Screen.Text(ui, "lblDia"));

		scene.Tap("MailMgr.LoadMail");
		// The mail list must be loaded before mail 4 can be received.
		Assert.True(Play.Until(() => !scene.Get<MailMgr>().IsLoading(), 5f));
		scene.Tap("MailMgr.GetMailItem", 4);	// 100 rebirth points
		Assert.True(Play.Until(() => Screen.Text(item, "lblCurCond") == "100 / 100", 5f), "no progress");
		Assert.True(Screen.Field<UIButtonIV>(item, "btnReward").IsEnabled);
		Assert.True(Screen.Field<GameObject>(ach, "goBadge").activeSelf);

		scene.Tap("AchieveMgr.BtnGetRewPressed", 2);
		Assert.True(Play.Until(() => Screen.Text(item, "lblName").EndsWith("(2)"), 5f), "the level did not go up");
		// 550 + 40 = 590 for the claim.
		Assert.Equal("590", Screen.Text(ui, "lblDia"));
		// The points carry over to level 2, whose target is 200.
		Assert.Equal("100 / 200", Screen.Text(item, "lblCurCond"));
		Assert.False(Screen.Field<UIButtonIV>(item, "btnReward").IsEnabled);	// the new target is not reached
		Assert.False(Screen.Field<GameObject>(ach, "goBadge").activeSelf);
		Assert.Equal(2, scene.Get<ConnectDBMgr>().GetAchieveData().First(a => a.ID == DataMgr.Instance.achieveDataList[2].ID).Level);
	}

	[Fact]
	public void DailyQuestClaimsOnTheDaysSummonOnceADay()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var dq = scene.Get<DailyQuestMgr>();
		SceneBuilder.Wait(2f);
		scene.Tap("GameUIMgr.BtnBackPressed");
		// Row 3 is the summon-once quest.
		var item = Screen.Field<DailyQuestItem[]>(dq, "dailyQuestItemList")[3];	// summon once: 1 N ticket
		Assert.Equal("0 / 1", Screen.Text(item, "lblCurCond"));
		Assert.False(Screen.Field<UIButtonIV>(item, "btnReward").IsEnabled);

		scene.Tap("CharMgr.GachaDiaSummons");
		scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupCharNew").activeSelf, 10f), "no summon");
		scene.Tap("GameUIMgr.BtnBackPressed");
		Assert.Equal("1 / 1", Screen.Text(item, "lblCurCond"));
		Assert.True(Screen.Field<UIButtonIV>(item, "btnReward").IsEnabled);

		scene.Tap("DailyQuestMgr.BtnGetRewPressed", 3);
		// One ticket from the claim on top of the one held.
		Assert.True(Play.Until(() => Screen.Text(scene.Get<CharMgr>(), "lblNSummons") == "2/1", 5f), "no ticket");
		Assert.False(Screen.Field<UIButtonIV>(item, "btnReward").IsEnabled);
		// A claimed quest is saved with IHave 2.
		Assert.Equal(2, scene.Get<ConnectDBMgr>().GetDailyQuestData().First(d => d.ID == DataMgr.Instance.dailyQuestDataList[3].ID).IHave);

		Assert.EndsWith("btnReward is hidden: the tap does nothing", scene.Tap("DailyQuestMgr.BtnGetRewPressed", 3));	// claimed
		DataMgr.Instance.dailyQuestDataList[3].IHave = 1;	// a device that lost the claim:
		dq.ReInitItems();
		scene.Tap("DailyQuestMgr.BtnGetRewPressed", 3);	// the server refuses a second claim the same day
		Assert.True(Play.Until(() => Screen.Popup1(ui) == LocalizationText.GetText("error_detaildata"), 5f));
		Assert.Equal("2/1", Screen.Text(scene.Get<CharMgr>(), "lblNSummons"));

		server.ClockOffset = TimeSpan.FromDays(1);	// the next day the quest starts over
		// Pausing and resuming makes the game check the day again.
		EngineLoop.ApplicationPause(true);
		EngineLoop.ApplicationPause(false);
		// A second attendance shows the new day has been taken up.
		Assert.True(Play.Until(() => DataMgr.playData.AttendCount == 2, 10f), "no new day");
		Assert.Equal("0 / 1", Screen.Text(item, "lblCurCond"));
		Assert.True(Screen.Field<UIButtonIV>(item, "btnReward").gameObject.activeSelf);
		Assert.False(Screen.Field<GameObject>(item, "goSprMax").activeSelf);
	}

	[Fact]
	public void StageGoalClaimsOnceReachedAndShowsTheNext()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var goal = scene.Get<GoalMgr>();
		SceneBuilder.Wait(2f);
		scene.Tap("GameUIMgr.BtnBackPressed");
		Assert.Equal("STAGE 25", Screen.Text(goal, "lblGoalCondIndex"));
		scene.Tap("GoalMgr.BtnGetRewPressed");	// not reached: nothing happens
		SceneBuilder.Wait(1f);
		Assert.Equal("550", Screen.Text(ui, "lblDia"));
		Assert.Equal(0, DataMgr.Instance.goalDataList[0].IHave);

		SceneBuilder.Wait(300f, 1f);	// a long play: the periodic upload (every 300 s) saves the stage best so far
		DataMgr.playData.StageBest = 25;	// then stage 25, before the next upload; the goal is checked when the next stage starts
		Assert.True(Play.Until(() => Screen.Field<GameObject>(goal, "goGoalBadgeIndex").activeSelf, 90f), "goal not reached");
		Assert.True(Screen.Field<UIButtonIV>(goal, "btnCompIndex").IsEnabled);

		scene.Tap("GoalMgr.BtnGetRewPressed");
		Assert.True(Play.Until(() => Screen.Text(goal, "lblGoalCondIndex") == "STAGE 50", 5f), "no next goal");
		// 550 + 50 = 600 for stage 25.
		Assert.Equal("600", Screen.Text(ui, "lblDia"));
		Assert.Equal(string.Format(LocalizationText.GetText("msg_getcolor"), LocalizationText.GetText("goods_dia"), 50), Screen.Text(goal, "lblGoalGetIndex"));
		// Goal 1 is saved with IHave 2 after its claim.
		Assert.Equal(2, scene.Get<ConnectDBMgr>().GetGoalData().First(g => g.ID == 1).IHave);
		Assert.False(Screen.Field<GameObject>(goal, "goGoalBadgeIndex").activeSelf);
		scene.Tap("GoalMgr.BtnGetRewPressed");	// claimed, and stage 50 is not reached
		SceneBuilder.Wait(1f);
		Assert.Equal("600", Screen.Text(ui, "lblDia"));
	}

	// characters owned, each new one counting once and each duplicate once more
	static int Owned() => DataMgr.Instance.charDataList.Sum(c => (c.Level > 0 ? 1 : 0) + c.CharCount);
}
