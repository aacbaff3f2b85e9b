using System;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>The character roster jobs: party placement, a battle slot, ticket summons, the
/// character shop, the free character, and character info with its story, illustration and the
/// collection book — each with what its code refuses.</summary>
public class CharRosterTests : ServerTest
{
	[Fact]
	public void PartyPlacementKeepsThreeInBattleAndNoMoreThanTheSlots()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var chars = scene.Get<CharMgr>();
		SceneBuilder.Wait(2f);
		scene.Tap("GameUIMgr.BtnBackPressed");		// the attendance popup

		scene.Tap("CharMgr.BtnSetNonePressedAt", 0);	// 3 in battle: none may leave
		Assert.Equal(string.Format(LocalizationText.GetText("msg_minbattle"), 3), Screen.Popup1(ui));
		Assert.Equal(1, DataMgr.Instance.charDataList[0].CharState);
		// The three fighters are saved with state 1 too, not only held in memory: 0 is waiting, 1
		// battle, 2 quest.
		Assert.All(DataMgr.Instance.iCharBattleList, i => Assert.Equal(1, Saved(scene, i).CharState));	// saved in battle too
		scene.Tap("GameUIMgr.BtnBackPressed");

		// One character from each ticket; both arrive waiting, so the first added fills the fourth
		// slot.
		int a = Summon(scene, "CharMgr.GachaNSummons"), b = Summon(scene, "CharMgr.GachaSSummons");
		scene.Tap("CharMgr.BtnSetBattlePressedAt", a);
		Assert.Equal("4 / 4", Screen.Text(chars, "lblBattleCnt"));
		scene.Tap("CharMgr.BtnSetBattlePressedAt", b);	// the 4 slots are full
		Assert.Equal(LocalizationText.GetText("msg_nocharslot"), Screen.Popup1(ui));
		Assert.Equal(0, DataMgr.Instance.charDataList[b].CharState);
		scene.Tap("GameUIMgr.BtnBackPressed");

		scene.Tap("QuestMgr.BtnSetQuestPressedAt", a);	// a fighter goes on a quest after a yes
		Assert.Equal(LocalizationText.GetText("msg_confirmset"), Screen.Text(ui, "lblPopup2Msg"));
		scene.Tap("GameUIMgr.BtnPopup2YesPressed");
		Assert.Equal(2, DataMgr.Instance.charDataList[a].CharState);
		Assert.Equal("3 / 4", Screen.Text(chars, "lblBattleCnt"));
		// The state is saved by a background write; a second lets it land before the saved row is
		// read.
		SceneBuilder.Wait(1f);
		Assert.Equal(2, Saved(scene, a).CharState);

		scene.Tap("CharMgr.BtnSetBattlePressedAt", a);	// back from the quest, after a yes
		scene.Tap("GameUIMgr.BtnPopup2YesPressed");
		Assert.Equal("4 / 4", Screen.Text(chars, "lblBattleCnt"));
		scene.Tap("CharMgr.BtnSetNonePressedAt", a);	// and to the waiting room
		Assert.Equal("3 / 4", Screen.Text(chars, "lblBattleCnt"));
		SceneBuilder.Wait(1f);
		Assert.Equal(0, Saved(scene, a).CharState);
		// With the summoned fighter gone, the battle list is back to the three starting rows.
		Assert.Equal(new[] { 0, 1, 2 }, DataMgr.Instance.iCharBattleList);
	}

	[Fact]
	public void BattleSlotIsBoughtWithDiamondsUntilTheyRunShort()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var chars = scene.Get<CharMgr>();
		SceneBuilder.Wait(2f);
		Assert.Equal("3 / 4", Screen.Text(chars, "lblBattleCnt"));

		scene.Tap("CharMgr.BtnBattleSlotPressed");
		// The fifth slot costs 400 of the 550 starting diamonds, leaving the 150 checked below.
		Assert.Equal("400", Screen.Text(ui, "lblUseDiaPrice"));
		scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
		Assert.True(Play.Until(() => Screen.Text(chars, "lblBattleCnt") == "3 / 5", 10f), "no slot added");
		Assert.Equal(5, DataMgr.playData.BattleSlot);
		Assert.Equal("150", Screen.Text(ui, "lblDia"));
		Assert.Equal("800", Screen.Text(chars, "lblBtnBattleSlot"));

		// The refusal comes in the two-button message popup; the diamond popup never opens.
		scene.Tap("CharMgr.BtnBattleSlotPressed");		// 150 left, the next slot is 800
		Assert.False(Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf);
		Assert.Equal(LocalizationText.GetText("msg_nodia"), Screen.Text(ui, "lblPopup2Msg"));
		Assert.Equal(5, DataMgr.playData.BattleSlot);
	}

	[Fact]
	public void TicketSummonsSpendTheirTicketAndAreRefusedWithoutOne()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var chars = scene.Get<CharMgr>();
		SceneBuilder.Wait(2f);
		scene.Tap("GameUIMgr.BtnBackPressed");
		Assert.Equal("1/1", Screen.Text(chars, "lblNSummons"));

		int n = Summon(scene, "CharMgr.GachaNSummons", close: false);
		Assert.Equal(DataMgr.Instance.charDataList[n].Name, Screen.Text(chars, "lblCharNewName"));
		Assert.Equal("0/1", Screen.Text(chars, "lblNSummons"));
		Assert.False(Screen.Field<GameObject>(chars, "goBtnCharNewRetry").activeSelf);	// no ticket for another
		scene.Tap("GameUIMgr.BtnBackPressed");
		int s = Summon(scene, "CharMgr.GachaSSummons");
		Assert.Equal("0/1", Screen.Text(chars, "lblSSummons"));
		Assert.True(DataMgr.Instance.charDataList[s].BaseStar >= 4);				// S rates: 4 stars and up
		SceneBuilder.Wait(1f);
		Assert.Equal(1, Saved(scene, s).Level);

		int owned = DataMgr.Instance.iHaveCharCnt;
		scene.Tap("CharMgr.GachaNSummons");
		Assert.Equal(LocalizationText.GetText("msg_nonsummon"), Screen.Popup1(ui));
		scene.Tap("GameUIMgr.BtnBackPressed");
		scene.Tap("CharMgr.GachaSSummons");
		Assert.Equal(LocalizationText.GetText("msg_nossummon"), Screen.Popup1(ui));
		SceneBuilder.Wait(2f);
		Assert.Equal(owned, DataMgr.Instance.iHaveCharCnt);
		// Neither refused summons spent diamonds: the count is still the starting 550.
		Assert.Equal("550", Screen.Text(ui, "lblDia"));
	}

	[Fact]
	public void FeaturedCharacterIsBoughtOnceTheDiamondsCoverItsPrice()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var chars = scene.Get<CharMgr>();
		SceneBuilder.Wait(2f);
		scene.Tap("GameUIMgr.BtnBackPressed");
		scene.Tap("CharMgr.BtnNewCharPressed");
		Assert.True(Screen.Field<GameObject>(ui, "goPanelCharBuy").activeSelf);

		scene.Tap("CharMgr.BuyNewChar", 0);				// 550 dia, a 3-star costs 1,000
		Assert.False(Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf);
		Assert.Equal(LocalizationText.GetText("msg_nodia"), Screen.Text(ui, "lblPopup2Msg"));
		scene.Tap("GameUIMgr.BtnPopup2NoPressed");

		scene.Tap("MailMgr.GetMailItemAll");			// the welcome mail's 300
		Assert.True(Play.Until(() => Screen.Text(ui, "lblDia") == "850", 10f), "mail not received");
		for (int day = 1; day <= 5; day++)				// days 5 and 6 of attendance give 100 and 50
		{
			// Moving the server clock a day and pausing and resuming makes the game check
			// attendance again; 850 + 100 + 50 gives the 1,000 asserted after the loop.
			server.ClockOffset = TimeSpan.FromDays(day);
			EngineLoop.ApplicationPause(true);
			EngineLoop.ApplicationPause(false);
			SceneBuilder.Wait(2f);
		}
		Assert.True(Play.Until(() => Screen.Text(ui, "lblDia") == "1,000", 10f), "attendance gave no dia");

		// The shop names the character by its CharIndex; this maps it to its row in charDataList.
		int index = DataMgr.Instance.CharIDToIndex(DataMgr.Instance.charBuyDataList[0].CharIndex);
		var item = Screen.Field<CharBuyItem[]>(chars, "arCharBuyItem")[0];
		Assert.Equal("1,000", Screen.Text(item, "lblPrice"));
		scene.Tap("CharMgr.BuyNewChar", 0);
		Assert.Equal("1,000", Screen.Text(ui, "lblUseDiaPrice"));
		scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupCharNew").activeSelf, 10f), "no character shown");
		Assert.Equal(DataMgr.Instance.charDataList[index].Name, Screen.Text(chars, "lblCharNewName"));
		// 1,000 diamonds less the 1,000 price leaves 0.
		Assert.Equal("0", Screen.Text(ui, "lblDia"));
		Assert.Equal(1, DataMgr.Instance.charDataList[index].Level);
		Assert.True(Screen.Field<GameObject>(item, "goBuyComp").activeSelf);
		SceneBuilder.Wait(1f);
		Assert.True(scene.Get<ConnectDBMgr>().GetCharBuyData()[0].CharBuy);
		Assert.Equal(1, Saved(scene, index).Level);
	}

	[Fact]
	public void FreeCharacterIsGivenOnce()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var chars = scene.Get<CharMgr>();
		SceneBuilder.Wait(2f);
		scene.Tap("GameUIMgr.BtnBackPressed");

		scene.Tap("CharMgr.GetCompChar", 5);
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupCharNew").activeSelf, 10f), "no character shown");
		Assert.Equal("Finn", Screen.Text(chars, "lblCharNewName"));
		Assert.Equal(1, DataMgr.Instance.charDataList[5].Level);
		// The free character costs no diamonds: still the starting 550.
		Assert.Equal("550", Screen.Text(ui, "lblDia"));
		scene.Tap("GameUIMgr.BtnBackPressed");

		scene.Tap("CharMgr.GetCompChar", 5);				// already received
		Assert.True(Play.Until(() => Screen.Popup1(ui) == LocalizationText.GetText("error_invalidrequest"), 10f), "no refusal shown");
		// The refused second claim adds no copy, neither in memory nor in the saved row.
		Assert.Equal(0, DataMgr.Instance.charDataList[5].CharCount);
		Assert.Equal(1, Saved(scene, 5).Level);
		Assert.Equal(0, Saved(scene, 5).CharCount);
	}

	[Fact]
	public void CharacterInfoStoryIllustrationAndTheBook()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var chars = scene.Get<CharMgr>();
		var book = scene.Get<BookMgr>();
		SceneBuilder.Wait(2f);
		scene.Tap("GameUIMgr.BtnBackPressed");

		scene.Tap("CharMgr.BtnCharInfoPressed", 10);		// not owned: no full info
		Assert.False(Screen.Field<GameObject>(ui, "goPanelCharInfo").activeSelf);
		scene.Tap("CharMgr.BtnCharInfoPressed", 1);
		Assert.True(Screen.Field<GameObject>(ui, "goPanelCharInfo").activeSelf);
		Assert.Equal("Bram", Screen.Text(chars, "lblCharInfoName"));
		// Tap returns this message, instead of acting, when the button is hidden.
		Assert.Equal("CharMgr/goBtnInfoSetBattle is hidden: the tap does nothing", scene.Tap("CharMgr.BtnSetBattlePressed"));	// already in battle

		scene.Tap("CharMgr.OpenCharStory");
		Assert.True(Screen.Field<GameObject>(ui, "goPopupStory").activeSelf);
		Assert.Equal(LocalizationText.GetText("char_sa_001"), Screen.Text(chars, "lblStoryTitle"));
		Assert.Equal(LocalizationText.GetText("char_sb_001"), Screen.Text(chars, "lblStoryCon"));
		scene.Tap("GameUIMgr.BtnBackPressed");
		scene.Tap("CharMgr.OpenCharIllust");
		Assert.True(Screen.Field<GameObject>(ui, "goPopupIllust").activeSelf);
		Assert.Equal(LocalizationText.GetText("area002"), Screen.Text(chars, "lblIllustArea"));
		Assert.Equal(LocalizationText.GetText("char_db_001"), Screen.Text(chars, "lblIllustStory"));
		scene.Tap("CharMgr.PlayIllustVoice");
		scene.Tap("GameUIMgr.BtnBackPressed");
		scene.Tap("GameUIMgr.BtnBackPressed");
		Assert.False(Screen.Field<GameObject>(ui, "goPanelCharInfo").activeSelf);
		scene.Tap("CharMgr.CharInfoForce", 2);			// the tutorial's pick: a row of the battle list
		Assert.Equal("Cleo", Screen.Text(chars, "lblCharInfoName"));
		scene.Tap("GameUIMgr.BtnBackPressed");

		scene.Tap("BookMgr.OpenPopupBook");
		Assert.True(Screen.Field<GameObject>(ui, "goPopupBook").activeSelf);
		var items = Screen.Field<BookItem[]>(book, "bookItemList");
		Assert.False(Screen.Field<GameObject>(items[1], "goCover").activeSelf);	// owned
		Assert.True(Screen.Field<GameObject>(items[10], "goCover").activeSelf);	// not owned
		scene.Tap("BookMgr.BtnBookPressed", 10);
		Assert.True(Screen.Field<GameObject>(ui, "goPopupCharInfo").activeSelf);
		// The book opens info even for a character not owned, in its own popup rather than the
		// full panel.
		Assert.Equal(DataMgr.Instance.charDataList[10].Name, Screen.Text(chars, "lblCharInfoNamePp"));
		scene.Tap("GameUIMgr.BtnBackPressed");
		// Closing that popup goes back to the book, not to the main screen.
		Assert.True(Screen.Field<GameObject>(ui, "goPopupBook").activeSelf);
	}

	/// <summary>Summons with a ticket and returns the index of the character it gave.</summary>
	static int Summon(SceneBuilder scene, string tap, bool close = true)
	{
		var ui = scene.Get<GameUIMgr>();
		// A summon raises either Level (a new character, 0 to 1) or CharCount (a copy), so this
		// sum changes for exactly one row.
		var before = DataMgr.Instance.charDataList.Select(c => c.Level + c.CharCount).ToArray();
		scene.Tap(tap);
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupCharNew").activeSelf, 10f), "no character shown");
		// Single fails the test if no row or more than one row changed.
		int index = Enumerable.Range(0, before.Length).Single(i => DataMgr.Instance.charDataList[i].Level + DataMgr.Instance.charDataList[i].CharCount != before[i]);
		if (close) scene.Tap("GameUIMgr.BtnBackPressed");
		return index;
	}


	/// <summary>
	/// The saved row is found by the character's ID, not by its index in the list.
	/// </summary>
	static CharData Saved(SceneBuilder scene, int index) =>
		scene.Get<ConnectDBMgr>().GetCharData().Single(c => c.ID == DataMgr.Instance.charDataList[index].ID);
}
