/*
 * Tests partner slots, flying-curio rewards, rewarded ads, timed boosts and the player air strike.
 * Each test starts a fresh scene, taps handlers by name and reads labels and private fields by
 * reflection. The in-process server from the base class holds its own copy of the player, and the
 * private helpers at the end reach into it by reflection to read logs or a character's record, or
 * to set stars. Play.Until polls in quarter-second game steps, so asynchronous server replies can
 * land before a check reads them.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using GoogleMobileAds.Api;
using Host;
using ScottGarland;
using UnityEngine;
using Xunit;

public class KanoAdsBoostTests : ServerTest
{
	[Fact]
	public void KanoSlotPartnerBonusAndBreakUpCostDiamonds()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var kano = scene.Get<KanoMgr>();
		SceneBuilder.Wait(2f);
		Assert.Equal("550", DataMgr.playData.GameDia.ToString());	// 500 + the first day's login bonus
		scene.Tap("KanoMgr.CheckKano");
		// Three slots are open at the start, so the count reads 0 of 3.
		Assert.Equal("0 / 3", Screen.Text(kano, "lblKanoCnt"));

		// a locked slot opens for 200 diamonds
		scene.Tap("KanoMgr.KanoItemPressed", 3);
		// Slot 3 is still locked, so tapping it asks for diamonds rather than opening the
		// character picker.
		Assert.Equal("200", Screen.Text(ui, "lblUseDiaPrice"));
		scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
		Assert.True(Play.Until(() => Screen.Text(kano, "lblKanoCnt") == "0 / 4", 5f));
		// 550 less the 200 spent leaves 350.
		Assert.Equal("350", Screen.Text(ui, "lblDia"));
		// Going by this test, -1 marks an open empty slot, -2 a locked one (see the last check),
		// and a filled slot holds the character's index (0 below).
		Assert.Equal(-1, scene.Get<ConnectDBMgr>().GetKanoData().arSlot[3]);

		// a six-star character one step short of reinforcement 1000 is not offered
		var aria = DataMgr.Instance.charDataList[0];
		aria.CurStar = 6;
		aria.ReinStep = 999;
		// The server keeps its own record, so it must be six-star too, not just the local data.
		SixStarOnServer(0);
		scene.Tap("KanoMgr.KanoItemPressed", 0);
		Assert.True(Screen.Field<GameObject>(ui, "goPopupKanoSet").activeSelf);
		Assert.True(Screen.Field<UILabel>(kano, "lblKanoNoChar").gameObject.activeSelf);
		scene.Tap("GameUIMgr.BtnBackPressed");

		// one more reinforcement step makes her a candidate; she becomes the partner
		DataMgr.playData.GameReinPoint = DataMgr.Instance.CalcCharReinPrice(999, 1);
		scene.Tap("CharMgr.BtnCharInfoPressed", 0);
		scene.Tap("CharMgr.ReinUp1");
		Assert.Equal(1000, aria.ReinStep);
		// The `is var` pattern always matches and only names the record. ReinStep is read by
		// reflection and unboxed as long.
		Assert.True(Play.Until(() => OnServer(0) is var ch && (long)ch.GetType().GetField("ReinStep").GetValue(ch) == 1000, 5f));	// the step reached the server
		scene.Tap("GameUIMgr.BtnBackPressed");
		scene.Tap("KanoMgr.KanoItemPressed", 0);
		Assert.False(Screen.Field<UILabel>(kano, "lblKanoNoChar").gameObject.activeSelf);
		scene.Tap("KanoMgr.CharSelected", 0);
		Assert.Equal("Aria", Screen.Text(kano, "kanoName"));
		scene.Tap("KanoMgr.BtnKanoPressed");
		Assert.True(Play.Until(() => Screen.Text(kano, "lblKanoCnt") == "1 / 4", 5f));
		Assert.Equal(0, scene.Get<ConnectDBMgr>().GetKanoData().arSlot[0]);
		Assert.True(aria.KanoPlay);
		// NoBonus is the text this label shows when no bonus applies. A partner must change it.
		Assert.NotEqual(NoBonus, Screen.Text(kano, "lblKanoBonus3"));	// attack, defence and HP of the party
		Assert.Equal("Aria is now your partner!", Screen.Text(kano, "lblKanoEnd"));
		Assert.True(Screen.Field<GameObject>(ui, "goPopupKanoSayo").activeSelf);
		EngineLoop.Frame();	// the show takes a skip from its second frame on
		scene.Tap("KanoMgr.StopKanoSayo");
		Assert.True(Play.Until(() => !Screen.Field<GameObject>(ui, "goPopupKanoSayo").activeSelf, 5f));

		// the break-up costs 200 diamonds and empties the slot
		scene.Tap("KanoMgr.KanoItemPressed", 0);
		scene.Tap("KanoMgr.BtnSayoPressed");
		Assert.Equal("200", Screen.Text(ui, "lblUseDiaPrice"));
		scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
		Assert.True(Play.Until(() => Screen.Text(kano, "lblKanoCnt") == "0 / 4", 5f));
		// 350 less 200 for the break-up leaves 150.
		Assert.Equal("150", Screen.Text(ui, "lblDia"));
		Assert.Equal(-1, scene.Get<ConnectDBMgr>().GetKanoData().arSlot[0]);
		Assert.Equal("Aria said goodbye.", Screen.Text(kano, "lblSayoEnd"));
		EngineLoop.Frame();
		scene.Tap("KanoMgr.StopKanoSayo");
		Assert.True(Play.Until(() => !Screen.Field<GameObject>(ui, "goPopupKanoSayo").activeSelf, 5f));
		scene.Tap("KanoMgr.CheckKano");
		Assert.Equal(NoBonus, Screen.Text(kano, "lblKanoBonus3"));

		// 150 diamonds do not open another slot
		scene.Tap("KanoMgr.KanoItemPressed", 4);
		Assert.False(Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf);
		Assert.Equal(LocalizationText.GetText("msg_nodia"), Screen.Text(ui, "lblPopup2Msg"));
		Assert.Equal(-2, scene.Get<ConnectDBMgr>().GetKanoData().arSlot[4]);
	}

	[Fact]
	public void FlyingCurioAppearsOnItsTimerAndGivesItsReward()
	{
		// This is set before the scene starts, so startup reads it.
		Global.bFirstConnect = true;	// the day's first connect: the curio comes early
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var fly = scene.Get<FlyRewMgr>();
		var trfFly = Screen.Field<Transform>(fly, "trfFly").gameObject;
		SceneBuilder.Wait(1f);
		// Allows up to 120 game seconds for the curio to appear.
		Assert.True(Play.Until(() => trfFly.activeSelf, 120f), "no curio flew");
		// These are snapshots taken before the tap, so each reward kind can be checked as a
		// difference.
		BigInteger dia = DataMgr.playData.GameDia, gold = DataMgr.playData.GameGold;
		int boxes = DataMgr.equipData.ABox, ads = DataMgr.dailyData.AdsCnt;

		scene.Tap("FlyRewMgr.OnTouchFly");
		Assert.True(Screen.Field<GameObject>(ui, "goPopupFlyRew").activeSelf);
		var curio = DataMgr.Instance.curioDataList[Screen.Field<int>(fly, "iCurReward")];
		// The popup shows either the ad button or the plain get button, depending on whether the
		// curio's AdsType is at least 0.
		bool withAd = Screen.Field<GameObject>(ui, "goBtnFlyRewAds").activeSelf;
		Assert.Equal(curio.AdsType >= 0, withAd);
		// The button not offered is hidden, so tapping it returns a message ending in this text
		// and grants nothing.
		Assert.EndsWith(" is hidden: the tap does nothing", scene.Tap(withAd ? "GameUIMgr.BtnFlyRewGetPressed" : "GameUIMgr.BtnFlyRewAdsPressed"));
		scene.Tap(withAd ? "GameUIMgr.BtnFlyRewAdsPressed" : "GameUIMgr.BtnFlyRewGetPressed");
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupFlyRewGet").activeSelf, 5f), "no reward shown");
		Assert.Equal(Screen.Text(ui, "lblFlyRewCnt"), Screen.Text(ui, "lblFlyRewGetCnt"));
		// An ad is counted only when the ad path was taken.
		Assert.Equal(ads + (withAd ? 1 : 0), DataMgr.dailyData.AdsCnt);
		switch ((CurioRewType)curio.RewType)
		{
			// Gold is only checked against a floor of 100 more, not an exact amount.
			case CurioRewType.GOLD: Assert.True(DataMgr.playData.GameGold >= gold + 100); break;
			case CurioRewType.JADE: Assert.Equal((dia + curio.RewCnt).ToString(), DataMgr.playData.GameDia.ToString()); break;
			case CurioRewType.FAST: Assert.Equal("x5", Screen.Text(scene.Get<UseTimeMgr>(), "lblBtime")); break;
			case CurioRewType.EQUIPBOX: Assert.Equal(boxes + curio.RewCnt, DataMgr.equipData.ABox); break;
		}
		// Claiming hides the curio.
		Assert.False(trfFly.activeSelf);
	}

	[Fact]
	public void RewardedAdsGiveTheRewardAndCountTheDayUnlessSkipped()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		SceneBuilder.Wait(2f);
		int ads = DataMgr.dailyData.AdsCnt;
		// TestGrantReward is static and outlives this test, so finally restores it even when an
		// assertion fails.
		try
		{
			BigInteger gold = DataMgr.playData.GameGold;
			scene.Tap("ShopItem[30].BtnBuyShopPressed");		// the shop's free gold, for an ad
			Assert.True(Play.Until(() => DataMgr.dailyData.AdsCnt == ads + 1, 3f), "ad not counted");
			Assert.True(DataMgr.playData.GameGold >= gold + 300);
			Assert.Equal(ads + 1, DataMgr.playData.AdsCount);
			// The server log must record the watched ad with its placement, reward kind and
			// amount.
			Assert.True(Play.Until(() => ServerLog().Any(l => l.EndsWith("ads AdMob shop_ads GOLD 300")), 3f), "watched ad not logged as watched");

			var rein = scene.Get<ReinMgr>();
			// This puts the rebirth panel in its end-of-world mode before the ad button is tapped.
			rein.SetWorldmapPlay(true);					// the prompt at the end of a world
			long reins = DataMgr.playData.ReinCount;
			scene.Tap("ReinMgr.BtnReinAdsPressed");
			Assert.True(Play.Until(() => DataMgr.playData.ReinCount == reins + 1, 3f), "no rebirth after the ad");
			Assert.Equal(ads + 2, DataMgr.dailyData.AdsCnt);

			// With no reward granted, the ad counts as failed: no daily count, no speed time, a
			// failure popup and a FAIL log line.
			RewardBasedVideoAd.TestGrantReward = false;	// the viewer skips
			gold = DataMgr.playData.GameGold;
			scene.Tap("ShopItem[31].BtnBuyShopPressed");
			Assert.True(Play.Until(() => Screen.Field<IVPp1Button[]>(ui, "arPopup1Button").Any(p => p.IsOpen() && Screen.Text(p, "lblMsg") == LocalizationText.GetText("msg_failads")), 3f));
			Assert.Equal(ads + 2, DataMgr.dailyData.AdsCnt);
			Assert.Equal(0, scene.Get<UseTimeMgr>().GetLeftTimeSpd());
			// Last() requires the FAIL line to be the newest entry, not just any entry.
			Assert.True(Play.Until(() => ServerLog().Last().EndsWith("ads AdMob shop_ads FAIL"), 3f));
		}
		finally
		{
			RewardBasedVideoAd.TestGrantReward = true;
		}
	}

	[Fact]
	public void BoostsShowTheirTimeCountDownAndEnd()
	{
		var scene = SceneBuilder.Start();
		var boost = scene.Get<UseTimeMgr>();
		SceneBuilder.Wait(2f);
		scene.Tap("MailMgr.GetMailItemAll");				// the welcome mail's 300 diamonds
		// 550 plus the mail's 300 makes 850.
		Assert.True(Play.Until(() => DataMgr.playData.GameDia.ToString() == "850", 5f));
		float scale = Time.timeScale;
		foreach (int row in new[] { 15, 14, 16, 17, 18 })	// speed x3, x2, attack, stage, rebirth points
		{
			scene.Tap("ShopItem[" + row + "].BtnBuyShopPressed");
			scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
			// bLoading clears when the reply arrives. The result is not asserted, so a late reply
			// shows up in the checks that follow.
			Play.Until(() => !Screen.Field<bool>(scene.Get<ShopMgr>(), "bLoading"), 2f);	// the server's reply
		}
		// The five boosts cost 850 - 50 = 800 diamonds in all.
		Assert.Equal("50", DataMgr.playData.GameDia.ToString());
		Assert.Equal("x3", Screen.Text(boost, "lblBtime"));
		Assert.Equal(90, GTimeMgr.Instance.GetAddShopAll());	// x2 bought under x3 keeps x3's rate
		Assert.True(Time.timeScale > scale);
		Assert.True(AAtkMgr.Instance.GetBoost() && SRateMgr.Instance.GetBoost() && ReinPointMgr.Instance.GetBoost());
		var icons = Screen.Field<GameObject[]>(boost, "arGoBoostIcon");
		var times = Screen.Field<UILabel[]>(boost, "arLblBoostTime");
		// Each checked icon is visible and shows the full hour just bought.
		Assert.True(new[] { 0, 2, 3, 4 }.All(i => icons[i].activeSelf && times[i].text == "01:00:00"));

		SceneBuilder.Wait(3f);
		// Three seconds later the prefix matches 00:59:50 to 00:59:59.
		Assert.True(new[] { 0, 2, 3, 4 }.All(i => times[i].text.StartsWith("00:59:5")));

		EngineLoop.ApplicationPause(true);				// an hour away: x3 and the others run out, x2 (held under x3) goes on
		// Before time passes, the stored entry read here still has more than 3500 of its 3600
		// seconds.
		Assert.True(scene.Get<ConnectDBMgr>().GetLeftTimeData(6, 6)[2].LeftTime > 3500);
		// 3600 seconds in the background use up the one-hour boosts, but not the x2 time held back
		// while x3 ran.
		EngineLoop.PassBackgroundTime(3600f);
		EngineLoop.ApplicationPause(false);
		SceneBuilder.Wait(2f);
		Assert.True(new[] { 2, 3, 4 }.All(i => !icons[i].activeSelf));
		Assert.False(AAtkMgr.Instance.GetBoost() || SRateMgr.Instance.GetBoost() || ReinPointMgr.Instance.GetBoost());
		Assert.Equal("x2", Screen.Text(boost, "lblBtime"));
		Assert.True(icons[0].activeSelf && times[0].text.StartsWith("00:59:5"));

		EngineLoop.ApplicationPause(true);				// and another hour
		EngineLoop.PassBackgroundTime(3600f);
		EngineLoop.ApplicationPause(false);
		SceneBuilder.Wait(2f);
		Assert.False(icons[0].activeSelf);
		Assert.Equal(0, GTimeMgr.Instance.GetAddShopAll());
		// With no boost left, the time scale falls back to the total of the remaining percentages.
		Assert.Equal(GTimeMgr.Instance.GetTotalPercent(), Time.timeScale);
	}

	[Fact]
	public void AirStrikeHitsTheEnemiesForThreeTimesTheBestAttack()
	{
		var scene = SceneBuilder.Start();
		var battle = scene.Get<BattleMgr>();
		// This waits until the skill is ready and damage numbers are on screen, so a battle is in
		// progress.
		Assert.True(Play.Until(() => battle.IsAvailPlayerSkill() && EnemyHits().Any(), 15f));
		scene.Get<GameMgr>().EnemyWin();	// a lost stage: no strike until the next battle
		scene.Tap("GameUIMgr.BtnPlayerSkillPressed");
		// The lost stage blocks the strike: no player skill is playing after the tap.
		Assert.DoesNotContain(Screen.Field<SkillController[]>(battle, "skillPlayer"), s => s.IsPlaying());
		Assert.True(Play.Until(() => battle.IsAvailPlayerSkill() && EnemyHits().Any(), 15f));
		BigInteger atk = battle.GetTeamHighAtk(Global.TEAM_FRIENDLY);
		// Each label is stored with its current text, so a reused label that shows a new number
		// still counts as a new hit.
		var before = EnemyHits().ToDictionary(l => l, l => l.text);

		scene.Tap("GameUIMgr.BtnPlayerSkillPressed");
		SceneBuilder.Wait(1f);
		// a plain hit is at most a critical one (x1.6); the strike is x3 less the defence
		var hits = EnemyHits().Where(l => !before.TryGetValue(l, out var t) || t != l.text).Select(l => new BigInteger(l.text)).ToList();
		// Example: with a best attack of 1000, a plain critical hit reaches at most 1600, so at
		// least one new number must exceed 2000.
		Assert.Contains(hits, h => h > BigInteger.MultiplyFloat(atk, 2f));
	}

	/// <summary>
	/// Collects the digit labels of active enemy damage prefabs. The length check matters because
	/// All is true for an empty string.
	/// </summary>
	static System.Collections.Generic.IEnumerable<UILabel> EnemyHits() =>
		EngineLoop.AllGameObjects.Where(g => g.name.StartsWith("prfEnemyDamage") && g.activeInHierarchy)
			.SelectMany(g => g.GetComponentsInChildren<UILabel>()).Where(l => l.text.All(char.IsDigit) && l.text.Length > 0);

	static readonly string NoBonus = string.Format("+{0:P0}", 0f);

	/// <summary>What the stand-in server logged for the player (ad outcomes among others).</summary>
	System.Collections.Generic.List<string> ServerLog()
	{
		// players and gate are private server fields, reached by reflection.
		var players = (IDictionary)typeof(GameServer).GetField("players", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server);
		// All players' logs are copied into a new list while the server's gate object is locked,
		// so later server writes do not change the result.
		lock (typeof(GameServer).GetField("gate", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server))
			return players.Values.Cast<object>().SelectMany(p => (System.Collections.Generic.List<string>)p.GetType().GetField("Logs").GetValue(p)).ToList();
	}

	/// <summary>The server's record of a character of the one player.</summary>
	object OnServer(int id)
	{
		var players = (IDictionary)typeof(GameServer).GetField("players", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server);
		// Single throws unless the server holds exactly one player.
		var p = players.Values.Cast<object>().Single();
		return ((IDictionary)p.GetType().GetField("Chars").GetValue(p))[id];
	}

	/// <summary>The stand-in server's copy of the player's character: six stars (a long grind of copies).</summary>
	void SixStarOnServer(int id)
	{
		var ch = OnServer(id);
		// This writes the star count straight into the server's record for that character.
		ch.GetType().GetField("CurStar").SetValue(ch, 6);
	}
}
