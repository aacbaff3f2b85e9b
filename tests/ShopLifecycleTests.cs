using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Shop, rebirth, scenario and tutorial, offline earnings, settings, save and push, logout.</summary>
public class ShopLifecycleTests : ServerTest
{
	static GameObject Go(Component owner, string field) => Screen.Field<GameObject>(owner, field);

	[Fact]
	public void ShopSellsThroughTheServerForDiamondsAdsAndPaidCashAndReplaysBoughtEffects()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		Assert.True(Play.Until(() => DataMgr.playData.GameDia.ToString() == "550", 5f));
		SceneBuilder.Wait(2f);	// the ads load
		// Each purchase waits for the server's reply: the diamonds are then the server's wallet.
		void Buy(int row, string dia)
		{
			scene.Tap("ShopItem[" + row + "].BtnBuyShopPressed");
			if (Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf) scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
			Assert.True(Play.Until(() => DataMgr.playData.GameDia.ToString() == dia, 5f), "row " + row + ": " + DataMgr.playData.GameDia);
		}

		Buy(0, "250");	// Rebirth Bonus: 300 diamonds, confirmed
		Assert.Equal(1, scene.Get<ConnectDBMgr>().GetShopData().First(d => d.ID == 1).BuyCount);
		Buy(29, "260");	// Free Diamonds: an ad, then its rebuy timer refuses a second one
		Assert.Equal(LocalizationText.GetText("all_buycomp"), Screen.Text(Object.FindObjectsOfType<ShopItem>()[29], "lblBuyTxtAds"));
		Buy(29, "260");
		Buy(20, "160");	// an Equipment Box, which the server lets open
		scene.Tap("StorageMgr.BtnEBoxPressed");
		scene.Tap("StorageMgr.BtnOpenEBoxPressed");
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupEquipGet").activeSelf, 5f), "the box did not open");
		// Dungeon Ticket (row 5) costs 1000: refused with the not-enough-diamonds popup
		scene.Tap("ShopItem[5].BtnBuyShopPressed");
		Assert.Equal(LocalizationText.GetText("msg_nodia"), Screen.Text(ui, "lblPopup2Msg"));
		scene.Tap("GameUIMgr.BtnPopup2NoPressed");

		// 7000 Diamonds (row 11) is cash: the store answers unpaid; a paid one is confirmed by the server
		scene.Tap("ShopItem[11].BtnBuyShopPressed");
		Assert.Equal(LocalizationText.GetText("msg_failbuy"), Screen.Popup1(ui));
		scene.Tap("GameUIMgr.BtnBackPressed");
		scene.Get<ShopMgr>().ProcessPurchase(new PurchaseEventArgs(new Product { definition = new ProductDefinition("dia_pack_6"), receipt = "paid", transactionID = "1" }));
		Assert.True(Play.Until(() => DataMgr.playData.GameDia.ToString() == "7160", 5f));
		// Dungeon Ticket can be bought 3 times: then its button is hidden
		Buy(5, "6160"); Buy(5, "5160"); Buy(5, "4160");
		Assert.EndsWith("is hidden: the tap does nothing", scene.Tap("ShopItem[5].BtnBuyShopPressed"));

		// The next start, half an hour away, replays the bought bonus, runs the rebuy timer down by the time
		// away and shows the server's diamonds
		float bonus = Singleton<ReinPointMgr>.Instance.GetTotalPercent();
		Assert.Equal(1.1f, bonus, 3);
		scene = Play.Restart(() =>
		{
			DataMgr.playData.LatestConnect = DataMgr.playData.LatestConnectN = System.DateTime.UtcNow.AddMinutes(-30);
			scene.Get<ConnectDBMgr>().UpdatePlayData(DataMgr.playData, true);
			scene.Get<ConnectDBMgr>().UpdateShopData(6, 0, true);	// the device lost the ticket's count
		});
		ui = scene.Get<GameUIMgr>();
		SceneBuilder.Wait(2f);
		Assert.Equal(bonus, Singleton<ReinPointMgr>.Instance.GetTotalPercent());
		Assert.Equal(LocalizationText.GetText("all_buycomp"), Screen.Text(Object.FindObjectsOfType<ShopItem>()[29], "lblBuyTxtAds"));
		Assert.StartsWith("00:2", Screen.Text(Object.FindObjectsOfType<ShopItem>()[29], "lblBuyAdsTime"));
		Assert.Equal("4160", DataMgr.playData.GameDia.ToString());
		scene.Tap("ShopItem[5].BtnBuyShopPressed");	// the server refuses a 4th ticket
		scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
		Assert.True(Play.Until(() => Screen.Popup1(ui) == LocalizationText.GetText("error_detaildata"), 5f), "a 4th ticket was not refused");
		Assert.Equal("4160", DataMgr.playData.GameDia.ToString());
	}

	[Fact]
	public void RebirthFromTheMenuReplaysTheWorldAndTheLastStageLeadsToTheNextByPromptOrAutomatically()
	{
		var scene = SceneBuilder.Start();
		var game = scene.Get<GameMgr>();
		var rein = scene.Get<ReinMgr>();
		SceneBuilder.Wait(2f);

		// below the last stage a win only moves on
		Play.Until(() => !Screen.Field<bool>(game, "bStageChange"), 10f);
		DataMgr.playData.Stage = 10;
		game.FriendlyWin();
		Assert.False(Go(rein, "goPanelWorldmap").activeSelf);
		Assert.Equal(0, DataMgr.playData.ReinCount);

		// the menu opens the prompt there too: 5 points, the same world again
		scene.Tap("ReinMgr.BtnReinMenuPressed");
		scene.Tap("GameUIMgr.BtnBackPressed");	// Back closes it, as the other panels
		Assert.False(Go(rein, "goPanelWorldmap").activeSelf);
		scene.Tap("ReinMgr.BtnReinMenuPressed");
		Assert.Equal("EP1", Screen.Text(rein, "lblWorldmap"));
		Assert.Equal("5", Screen.Text(rein, "lblReinPoint"));
		scene.Tap("ReinMgr.BtnReinPressed");
		Assert.Equal(1, DataMgr.playData.ReinCount);
		Assert.Equal("5", DataMgr.playData.GameReinPoint.ToString());
		Assert.Equal(1, DataMgr.playData.CurWorldmap);
		Assert.True(Play.Until(() => Screen.Text(game, "lblStage") == "STAGE 1", 10f));

		Play.Until(() => !Screen.Field<bool>(game, "bStageChange"), 10f);
		DataMgr.playData.Stage = 500;	// world 1's last stage
		game.FriendlyWin();
		Assert.True(Go(rein, "goPanelWorldmap").activeSelf);
		Assert.Equal("EP2", Screen.Text(rein, "lblWorldmap"));
		scene.Tap("ReinMgr.BtnReinPressed");
		Assert.False(Go(rein, "goPanelWorldmap").activeSelf);
		Assert.Equal(2, DataMgr.playData.ReinCount);
		Assert.Equal(2, DataMgr.playData.CurWorldmap);
		Assert.True(DataMgr.playData.GameReinPoint > 5);
		Assert.Equal(DataMgr.playData.GameReinPoint.ToStringFormat(), Screen.Text(scene.Get<GameUIMgr>(), "lblReinPoint"));
		Assert.True(Play.Until(() => Screen.Text(game, "lblStage") == "STAGE 1", 10f));
		Assert.Equal(2, scene.Get<ConnectDBMgr>().GetPlayData().CurWorldmap);

		// auto rebirth: no prompt
		scene.Tap("GameUIMgr.BtnAutoReinPressed");
		Play.Until(() => !Screen.Field<bool>(game, "bStageChange"), 10f);
		DataMgr.playData.Stage = 1000;	// world 2's last stage
		game.FriendlyWin();
		Assert.False(Go(rein, "goPanelWorldmap").activeSelf);
		Assert.Equal(3, DataMgr.playData.ReinCount);
		Assert.Equal(3, DataMgr.playData.CurWorldmap);
	}

	[Fact]
	public void ScenarioPlaysPastItsStageAndTheStage30TutorialShowsOnce()
	{
		var scene = SceneBuilder.Start();
		var game = scene.Get<GameMgr>();
		var adv = scene.Get<AdvConnectMgr>();
		SceneBuilder.Wait(2f);
		Assert.Equal("STAGE 99", Screen.Text(game, "lblNextScenario"));

		Assert.False(game.PlayCurScenario());	// stage 1: not yet
		Assert.False(Go(adv, "goGroupAdv").activeSelf);
		DataMgr.playData.Stage = 100;
		Assert.True(game.PlayCurScenario());
		Assert.True(Go(adv, "goGroupAdv").activeSelf);
		Assert.Equal("EP1-100", Screen.Text(adv, "lblScenario"));
		Assert.Equal("STAGE 100", Screen.Text(game, "lblNextScenario"));
		scene.Tap("AdvConnectMgr.BtnSkipPressed");
		Assert.False(Go(adv, "goGroupAdv").activeSelf);
		Assert.False(Screen.Field<bool>(game, "bScenarioPlay"));

		adv.CheckTutorialStage30();
		Assert.Equal("Tutorial-Stage30", Screen.Text(adv, "lblScenario"));
		Assert.Equal(1, PlayerPrefs.GetInt("tutostage30", 0));
		scene.Tap("AdvConnectMgr.BtnSkipPressed");
		adv.CheckTutorialStage30();	// seen: not again
		Assert.False(Go(adv, "goGroupAdv").activeSelf);
	}

	[Fact]
	public void TimeAwayPaysQuestGoldAndShowsTheReturnPopupAlsoAfterARestart()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		Assert.True(Play.Until(TimeUtils.IsNetworkTime, 5f));
		SceneBuilder.Wait(1f);
		scene.Get<GameMgr>().AddGold(100);
		scene.Tap("QuestMgr.LvUpGold", 0);
		Assert.Equal(1, DataMgr.Instance.questDataList[0].Level);

		// a short time away gives nothing
		EngineLoop.ApplicationPause(true);
		EngineLoop.PassBackgroundTime(100f);
		EngineLoop.ApplicationPause(false);
		Assert.False(Go(ui, "goPopupMsgTime").activeSelf);

		var gold = DataMgr.playData.GameGold;
		EngineLoop.ApplicationPause(true);
		EngineLoop.PassBackgroundTime(900f);
		EngineLoop.ApplicationPause(false);
		Assert.True(Go(ui, "goPopupMsgTime").activeSelf);
		Assert.Equal("00:15:00", Screen.Text(ui, "lblMsgTimeTime"));
		Assert.True(DataMgr.playData.GameGold > gold);
		Assert.Equal((DataMgr.playData.GameGold - gold).ToStringFormat(), Screen.Text(ui, "lblMsgTimeGold"));

		// closed, the last connect set back an hour, started again
		scene = Play.Restart(() =>
		{
			DataMgr.playData.LatestConnect = DataMgr.playData.LatestConnectN = System.DateTime.UtcNow.AddHours(-1);
			scene.Get<ConnectDBMgr>().UpdatePlayData(DataMgr.playData, true);
		});
		ui = scene.Get<GameUIMgr>();
		Assert.True(Play.Until(() => Go(ui, "goPopupMsgTime").activeSelf, 5f));
		Assert.Matches("^(00:59:5.|01:00:0.)$", Screen.Text(ui, "lblMsgTimeTime"));
	}

	[Fact]
	public void SettingsRelabelTheScreenAndKeepTheMutesAndNotificationFlag()
	{
		var scene = SceneBuilder.Start();
		var charMgr = scene.Get<CharMgr>();
		SceneBuilder.Wait(1f);
		string text = Screen.Text(charMgr, "lblShopBtn1");

		Screen.Field<UILabel>(charMgr, "lblShopBtn1").text = "";
		scene.Tap("SettingsMgr.BtnLanguagePressed", 9);	// no such language
		Assert.Equal("", Screen.Text(charMgr, "lblShopBtn1"));
		scene.Tap("SettingsMgr.BtnLanguagePressed", 1);	// relabelled; no Japanese texts: the English ones show
		Assert.Equal(1, Global.iLanguage);
		Assert.Equal(text, Screen.Text(charMgr, "lblShopBtn1"));

		scene.Tap("SettingsMgr.BtnBgmMutePressed");
		scene.Tap("SettingsMgr.BtnSeMutePressed");
		scene.Tap("SettingsMgr.BtnNotificationPressed");
		scene = Play.Restart();
		Assert.Equal(1, PlayerPrefs.GetInt("bgmmute", 0));
		Assert.Equal(1, PlayerPrefs.GetInt("semute", 0));
		Assert.False(Global.bNotification);
		Assert.True(Screen.Field<bool>(scene.Get<SettingsMgr>(), "bMuteBGM"));
	}

	[Fact]
	public void SavesLocallyAndToTheServerAndObeysPushCommands()
	{
		var log = new List<string>();
		server.Log = s => { lock (log) log.Add(s); };
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		SceneBuilder.Wait(62f);	// the minute save
		Assert.True(scene.Get<ConnectDBMgr>().GetPlayData().PlayTime >= 60);

		DataMgr.CheckMessageDataS("msg", "Maintenance at noon");
		Assert.Equal("Maintenance at noon", Screen.Text(Screen.Field<PopupToast>(ui, "popupToast"), "lblToast"));
		DataMgr.CheckMessageDataS("nothing", "x");	// unknown: ignored
		Assert.False(Screen.Field<IVPp1Button[]>(ui, "arPopup1Button")[0].IsOpen());

		DataMgr.CheckMessageDataS("exit", "");	// the final upload, then the game closes
		Assert.True(Play.Until(() => { lock (log) return log.Any(l => l.Contains("/rein/maindaily") && l.Contains("\"Stage\"")); }, 10f));
		Assert.Equal(LocalizationText.GetText("msg_exitforce"), Screen.Popup1(ui));
		scene.Tap("GameUIMgr.BtnBackPressed");
		Assert.True(EngineLoop.QuitRequested);
	}

	[Fact]
	public void LogoutSignsOutClearsPrefsAndTablesAndSaysSo()
	{
		var scene = SceneBuilder.Start();
		SceneBuilder.Wait(2f);
		var db = scene.Get<ConnectDBMgr>();
		Assert.NotEmpty(db.GetShopData());

		var logout = (LogoutMgr)scene.LoadScene("Logout");
		SceneBuilder.Wait(0.2f);
		Assert.Equal(LocalizationText.GetText("msg_logoutnow"), Screen.Text(logout, "lblLogout"));
		SceneBuilder.Wait(2f);
		Assert.Null(Firebase.Auth.FirebaseAuth.DefaultInstance.CurrentUser);
		Assert.Equal(-1, PlayerPrefs.GetInt("updateall", -1));
		Assert.Empty(db.GetShopData());
		var popup = Screen.Field<IVPp1Button[]>(logout, "arPopup1Button")[0];
		Assert.Equal(LocalizationText.GetText("msg_logoutfinish"), Screen.Text(popup, "lblMsg"));
		popup.BtnYesPressed();
		Assert.True(EngineLoop.QuitRequested);
		EngineLoop.ApplicationQuit();
		Assert.Equal(0, db.GetPlayData().PlayTime);	// the table stays new: the game scene's last save came before
	}
}
