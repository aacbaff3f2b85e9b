using System.Linq;
using Host;
using ScottGarland;
using UnityEngine;
using Xunit;

/// <summary>Quests, relics ("booty"), storage and gear jobs, each run from the start as a player taps.</summary>
public class QuestRelicGearTests : ServerTest
{
	[Fact]
	public void QuestLevelsUpWithGoldAndPaysItsTimedGold()
	{
		var scene = Start();
		var quest = scene.Get<QuestMgr>();
		// The first row of the quest list; every level and reward check below reads its labels.
		var row = Screen.Field<QuestItem[]>(quest, "questItemList")[0];
		// Gold is snapshotted as a BigInteger and compared by its printed form, so the two sides
		// of each assert need not share a type.
		var gold = (BigInteger)DataMgr.playData.GameGold;

		scene.Tap("QuestMgr.LvUpGold", 0);	// 10 gold, the first level costs 40
		Assert.Equal("Lv.0", Screen.Text(row, "lblLevel"));
		Assert.Equal(gold.ToString(), DataMgr.playData.GameGold.ToString());

		scene.Get<GameMgr>().AddGold(100000);	// what the stage battle earns in a while
		scene.Tap("QuestMgr.LvUpGold", 0);
		Assert.Equal("Lv.1", Screen.Text(row, "lblLevel"));
		// The second tap pays only the first level: gold + 100000 - 40, and the row shows Lv.1.
		Assert.Equal((gold + 100000 - 40).ToString(), DataMgr.playData.GameGold.ToString());
		Assert.Equal(DataMgr.playData.GameGold.ToStringFormat(), Screen.Text(scene.Get<GameUIMgr>(), "lblGold"));

		// the timed gold: the cycle runs, then the row's collect button pays the reward
		Assert.True(Play.Until(() => row.GetBtnReward(), 5f), "the quest cycle never finished");
		var before = (BigInteger)DataMgr.playData.GameGold;
		scene.Tap("QuestItem.BtnRewardPressed");
		// At level 1 one cycle pays 6 gold.
		Assert.Equal((before + 6).ToString(), DataMgr.playData.GameGold.ToString());
		// Collecting turns the button off until the next cycle finishes.
		Assert.False(row.GetBtnReward());

		// x10 and x100 from the row's multi panel; the max price is out of reach and is refused
		scene.Tap("QuestItem.BtnMultiPressed");
		// The x10 price is read before buying, because the label changes once the level goes up.
		string price10 = Screen.Text(row, "lblPrice10");
		before = DataMgr.playData.GameGold;
		scene.Tap("QuestItem.BtnLvUp10Pressed");
		Assert.Equal("Lv.11", Screen.Text(row, "lblLevel"));
		// The gold actually spent, formatted, must match the price the panel showed.
		Assert.Equal(price10, (before - DataMgr.playData.GameGold).ToStringFormat());
		Assert.True(Play.Until(() => row.GetBtnReward(), 5f), "the quest cycle never finished");
		before = DataMgr.playData.GameGold;
		scene.Tap("QuestItem.BtnRewardPressed");	// 10 levels more pay 10 x 1 (6 x 0.1923) more
		// 6 + 10 = 16 gold for a cycle at level 11.
		Assert.Equal((before + 16).ToString(), DataMgr.playData.GameGold.ToString());
		scene.Tap("QuestItem.BtnLvUp100Pressed");
		Assert.Equal("Lv.111", Screen.Text(row, "lblLevel"));
		before = DataMgr.playData.GameGold;
		// Max costs more than the gold left, so level and gold must stay as they were.
		scene.Tap("QuestItem.BtnLvUpMaxPressed");
		Assert.Equal("Lv.111", Screen.Text(row, "lblLevel"));
		Assert.Equal(before.ToString(), DataMgr.playData.GameGold.ToString());

		// The level in the local store is polled for up to 2 s rather than checked once.
		Assert.True(Play.Until(() => scene.Get<ConnectDBMgr>().GetQuestData().First(q => q.ID == DataMgr.Instance.questDataList[0].ID).Level == 111, 2f));

		// the next quest, bought from level 0 with x10, runs its cycle too
		var row1 = Screen.Field<QuestItem[]>(quest, "questItemList")[1];
		// Enough gold for x10 on the second quest starting from level 0.
		scene.Get<GameMgr>().AddGold(100000000);
		scene.Tap("QuestItem[1].BtnMultiPressed");
		scene.Tap("QuestItem[1].BtnLvUp10Pressed");
		Assert.Equal("Lv.10", Screen.Text(row1, "lblLevel"));
		// This quest's cycle is longer than the first one's, so up to 60 s is allowed.
		Assert.True(Play.Until(() => row1.GetBtnReward(), 60f), "the quest bought from level 0 never ran its cycle");
	}

	[Fact]
	public void QuestAutoCollectIsBoughtWithGoldThenWithDiamonds()
	{
		var scene = Start();
		var quest = scene.Get<QuestMgr>();
		var ui = scene.Get<GameUIMgr>();
		var db = scene.Get<ConnectDBMgr>();

		// Tap returns a message when the button is off; at start there is no gold for the
		// purchase.
		Assert.Equal("QuestMgr/btnQuestAutoGold is off: the tap does nothing", scene.Tap("QuestMgr.BuyQuestAutoGold"));	// short of its gold
		scene.Get<GameMgr>().AddGold(100);
		scene.Tap("QuestMgr.LvUpGold", 0);
		// After 100 gold and one 40-gold level, the snapshot is still short of the 2,400 price.
		var gold = (BigInteger)DataMgr.playData.GameGold;
		scene.Tap("QuestMgr.BuyQuestAutoGold");	// the price is 2,400 gold
		Assert.False(DataMgr.Instance.questDataList[0].AutoReward);
		// A refused purchase must neither set AutoReward nor take gold.
		Assert.Equal(gold.ToString(), DataMgr.playData.GameGold.ToString());

		scene.Get<GameMgr>().AddGold(2400);
		scene.Tap("QuestMgr.BuyQuestAutoGold");
		Assert.True(DataMgr.Instance.questDataList[0].AutoReward);
		// Exactly 2,400 was added and spent, so gold is back at the snapshot.
		Assert.Equal(gold.ToString(), DataMgr.playData.GameGold.ToString());
		// The auto label moves on to the next quest.
		Assert.Equal(DataMgr.Instance.questDataList[1].Name, Screen.Text(quest, "lblQuestAuto"));
		gold = DataMgr.playData.GameGold;
		SceneBuilder.Wait(3.5f);	// an auto quest pays each cycle by itself
		Assert.True(DataMgr.playData.GameGold > gold, "the auto quest paid nothing");

		scene.Tap("QuestMgr.BuyQuestAutoDia");	// the second quest is not unlocked yet
		Assert.Equal(LocalizationText.GetText("msg_questneed"), Screen.Popup1(ui));
		scene.Tap("GameUIMgr.BtnBackPressed");
		scene.Get<GameMgr>().AddGold(200);
		scene.Tap("QuestMgr.LvUpGold", 1);
		// Diamonds are read through their printed form as a long, for plain arithmetic below.
		long dia = long.Parse(DataMgr.playData.GameDia.ToString());
		scene.Tap("QuestMgr.BuyQuestAutoDia");
		// Auto collect for the second quest costs 5 diamonds, shown before confirming.
		Assert.Equal("5", Screen.Text(ui, "lblUseDiaPrice"));
		scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
		// The flag is not set within the tap, so this polls after the confirmation.
		Assert.True(Play.Until(() => DataMgr.Instance.questDataList[1].AutoReward, 5f), "no auto collect after the diamonds");
		Assert.Equal((dia - 5).ToString(), DataMgr.playData.GameDia.ToString());
		Assert.Equal(DataMgr.playData.GameDia.ToStringFormatComma(), Screen.Text(ui, "lblDia"));
		Assert.Equal(DataMgr.Instance.questDataList[2].Name, Screen.Text(quest, "lblQuestAuto"));
		// Both auto quests must reach the local store.
		Assert.True(Play.Until(() => db.GetQuestData().Count(q => q.AutoReward) == 2, 2f));
	}

	[Fact]
	public void EquipmentBoxesFromADungeonOpenIntoGear()
	{
		// Set before Start so the game starts on the shifted clock: on a Wednesday (3), (0 - 3 +
		// 7) % 7 = 4 days ahead; on a Sunday, 0.
		OnSunday();
		var scene = Start();
		var ui = scene.Get<GameUIMgr>();
		var storage = scene.Get<StorageMgr>();
		var boxes = Screen.Field<EquipGetItem[]>(storage, "arEquipBoxItem");

		scene.Tap("StorageMgr.BtnEBoxPressed");	// no boxes: nothing to open
		// Slot 6 of the box list is the necklace box.
		Assert.Equal("x0", Screen.Text(boxes[6], "lblCount"));
		Assert.False(Screen.Field<UIButtonIV>(storage, "btnEquipOpen").IsEnabled);
		Assert.Equal("StorageMgr/btnEquipOpen is off: the tap does nothing", scene.Tap("StorageMgr.BtnOpenEBoxPressed"));
		scene.Tap("GameUIMgr.BtnBackPressed");

		ClearDungeon(scene);	// the necklace dungeon gives 3 necklace boxes
		scene.Tap("StorageMgr.BtnEBoxPressed");
		Assert.Equal("x3", Screen.Text(boxes[6], "lblCount"));
		scene.Tap("StorageMgr.BtnOpenEBoxPressed");
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupEquipGet").activeSelf, 5f), "no equipment shown");
		// three necklace pieces (gear IDs 2, 7, 12: tank, dealer, healer), shown and held
		var got = Screen.Field<EquipGetItem[]>(storage, "arEquipGetItem");
		int[] necklaces = { 2, 7, 12 };
		// The three are spread over the three kinds, so only their sum is fixed.
		Assert.Equal(3, necklaces.Sum(i => int.Parse(Screen.Text(got[i], "lblCount").TrimStart('x'))));
		Assert.Equal(3, necklaces.Sum(i => DataMgr.Instance.gearDataList[DataMgr.Instance.arIGearIDToIndex[i]].IHave));
		// Opening uses up every necklace box.
		Assert.Equal(0, DataMgr.equipData.NecklaceBox);
		Assert.False(Screen.Field<GameObject>(storage, "goGearEmpty").activeSelf);
		Assert.True(Play.Until(() => scene.Get<ConnectDBMgr>().GetGearData().Where(g => necklaces.Contains(g.ID)).Sum(g => g.IHave) == 3, 2f));
	}

	[Fact]
	public void StorageShowsGearAndComposesThreeMaterialsIntoTheNextGrade()
	{
		OnSunday();
		var scene = Start();
		var ui = scene.Get<GameUIMgr>();
		var storage = scene.Get<StorageMgr>();
		// Gear is looked up by ID through arIGearIDToIndex, never by list position.
		int Index(int id) => DataMgr.Instance.arIGearIDToIndex[id];
		var gear = DataMgr.Instance.gearDataList;

		scene.Tap("StorageMgr.OpenStorage");	// nothing held yet
		Assert.True(Screen.Field<GameObject>(ui, "goPopupStorage").activeSelf);
		Assert.True(Screen.Field<GameObject>(storage, "goGearEmpty").activeSelf);
		// 17 = 2 + 15: the next grade of a necklace is its ID plus 15.
		scene.Tap("StorageMgr.BtnComposePressed", Index(17));	// a silver tank necklace needs 3 bronze ones
		Assert.Equal(LocalizationText.GetText("msg_nomaterials"), Screen.Popup1(ui));
		scene.Tap("GameUIMgr.BtnBackPressed");
		scene.Tap("GameUIMgr.BtnBackPressed");

		// 9 pieces over 3 kinds means at least one kind has 3 or more.
		for (int i = 0; i < 3; i++) ClearDungeon(scene);	// 9 necklace boxes: 3 or more of one kind
		scene.Tap("StorageMgr.BtnEBoxPressed");
		scene.Tap("StorageMgr.BtnOpenEBoxPressed");
		// Waits for the boxes to be used up and the loading flag to clear before leaving the
		// popup.
		Assert.True(Play.Until(() => DataMgr.equipData.NecklaceBox == 0 && !Screen.Field<bool>(storage, "bLoading"), 5f));
		scene.Tap("GameUIMgr.BtnBackPressed");

		scene.Tap("StorageMgr.OpenStorage");
		Assert.False(Screen.Field<GameObject>(storage, "goGearEmpty").activeSelf);
		scene.Tap("StorageMgr.BtnTabComposePressed");
		scene.Tap("StorageMgr.BtnTabCmpsNPressed");
		var cells = Screen.Field<UIReuseGrid>(storage, "rgridCompose").CellListData;
		// The first kind with 3 pieces is the material; 2 → 17, 7 → 22, 12 → 27.
		int material = new[] { 2, 7, 12 }.First(id => gear[Index(id)].IHave >= 3), target = material + 15;
		var cell = cells.First(c => ((SelroLin.rComposeData)c.cellData).ComposeIndex == Index(target));
		int have = gear[Index(material)].IHave;
		// The cell shows the pieces held against the 3 needed.
		Assert.Equal(have + " / 3", Screen.Text(cell, "lblCount"));

		scene.Tap("StorageMgr.BtnComposePressed", Index(target));
		Assert.True(Play.Until(() => gear[Index(target)].IHave == 1, 5f), "nothing composed");
		// Exactly 3 materials are used up, whatever else is held.
		Assert.Equal(have - 3, gear[Index(material)].IHave);
		Assert.Equal((have - 3) + " / 3", Screen.Text(cell, "lblCount"));
		Assert.Equal(1, DataMgr.dailyData.EquipUp);
		// The composed gear is grade 2, so the best equipment level held becomes 2.
		Assert.Equal(2, DataMgr.playData.HighestEquipLv);
		Assert.True(Play.Until(() => scene.Get<ConnectDBMgr>().GetGearData().First(g => g.ID == target).IHave == 1, 2f));
	}

	[Fact]
	public void RelicIsBoughtWithRelicPointsWhileASlotIsFree()
	{
		var scene = Start();
		var ui = scene.Get<GameUIMgr>();
		var booty = scene.Get<BootyMgr>();
		var offers = Screen.Field<BootyBuyItem[]>(booty, "bootyBuyItemList");

		scene.Tap("BootyMgr.BtnNewBootyPressed");
		Assert.True(Screen.Field<GameObject>(ui, "goPopupBootyBuy").activeSelf);
		// The cheapest offer keeps the relic points needed as small as possible.
		int offer = Cheapest();
		int relic = DataMgr.Instance.bootyBuyDataList[offer].BootyIndex;
		var price = DataMgr.Instance.bootyDataList[relic].CurPrice;
		Assert.Equal(price.ToStringFormat(), Screen.Text(offers[offer], "lblPriceArtf"));
		scene.Tap("BootyMgr.BuyNewBooty", offer);	// no relic points yet
		Assert.Equal(LocalizationText.GetText("msg_noartf"), Screen.Popup1(ui));
		scene.Tap("GameUIMgr.BtnBackPressed");

		// Exactly the price is added, so the balance must end at 0.
		scene.Get<GameMgr>().AddArtfPoint(price);	// what the dungeons paid
		scene.Tap("BootyMgr.BuyNewBooty", offer);
		Assert.Equal(LocalizationText.GetText("msg_confirmbuybooty"), Screen.Text(ui, "lblPopup2Msg"));
		scene.Tap("GameUIMgr.BtnPopup2YesPressed");
		Assert.Equal("0", DataMgr.playData.GameArtfPoint.ToString());
		Assert.Equal("0", Screen.Text(ui, "lblArtfPoint"));
		Assert.Equal("1 / 4", Screen.Text(booty, "lblBootyCnt"));
		var item = Screen.Field<BootyItem[]>(booty, "bootyItemList")[0];
		Assert.Equal(DataMgr.Instance.bootyDataList[relic].Name, Screen.Text(item, "lblName"));
		Assert.Equal("Lv.1", Screen.Text(item, "lblLevel"));
		Assert.False(offers[offer].gameObject.activeSelf);
		var db = scene.Get<ConnectDBMgr>();
		Assert.Equal(1, db.GetBootyData().First(b => b.ID == DataMgr.Instance.bootyDataList[relic].ID).Level);
		// A bought offer's saved row holds -1 in place of a relic index.
		Assert.Equal(-1, db.GetBootyBuyData()[offer].BootyIndex);

		// the other three offers fill the four slots; a fifth relic has no slot
		scene.Get<GameMgr>().AddArtfPoint(10000000);
		// The three remaining offers; the one already bought is skipped.
		for (int i = 0; i < 4; i++)
			if (i != offer) { scene.Tap("BootyMgr.BuyNewBooty", i); scene.Tap("GameUIMgr.BtnPopup2YesPressed"); }
		Assert.Equal("4 / 4", Screen.Text(booty, "lblBootyCnt"));
		// All four offers are now -1; the refresh is free at this point, and it is what gives
		// offer 0 a relic again.
		scene.Tap("BootyMgr.BtnRefreshPressed");	// the free refresh brings new offers
		scene.Tap("BootyMgr.BuyNewBooty", 0);
		Assert.Equal(LocalizationText.GetText("msg_noartfslot"), Screen.Popup1(ui));
		// The refused fifth purchase leaves the held list at four.
		Assert.Equal(4, DataMgr.Instance.iHaveBootyList.Count);
	}

	[Fact]
	public void RelicLevelsUpWithRelicPointsUpToItsMaxLevel()
	{
		var scene = Start();
		var ui = scene.Get<GameUIMgr>();
		// Slot 0 is where the relic bought below appears.
		var item = Screen.Field<BootyItem[]>(scene.Get<BootyMgr>(), "bootyItemList")[0];
		// BuyRelic adds exactly the price, so no relic points are left.
		int relic = BuyRelic(scene);
		var data = DataMgr.Instance.bootyDataList[relic];

		scene.Tap("BootyMgr.LvUpItem", 0);	// no relic points left
		Assert.Equal(LocalizationText.GetText("msg_noartf"), Screen.Popup1(ui));
		Assert.Equal("Lv.1", Screen.Text(item, "lblLevel"));
		scene.Tap("GameUIMgr.BtnBackPressed");

		BigInteger cost = 0;
		// One price per step from level lv to lv + 1; with MaxLevel 5 that is the steps from
		// levels 1 to 4.
		for (int lv = 1; lv < data.MaxLevel; lv++) cost += DataMgr.Instance.CalcBootyPrice(data.BaseStar, lv, data.BasePrice);
		scene.Get<GameMgr>().AddArtfPoint(cost);
		// The effect text at level 1, to show that leveling changes it.
		string efc = Screen.Text(item, "lblEfc");
		for (int lv = 2; lv <= data.MaxLevel; lv++)
		{
			// The price label must match CurPrice before each step.
			Assert.Equal(data.CurPrice.ToStringFormat(), Screen.Text(item, "lblLvUpPrice"));
			scene.Tap("BootyMgr.LvUpItem", 0);
			Assert.Equal("Lv." + lv, Screen.Text(item, "lblLevel"));
		}
		Assert.NotEqual(efc, Screen.Text(item, "lblEfc"));
		// the label shows the effect the relic adds (a fraction: 4 is +400%) as a percent
		Assert.EndsWith((data.arCurEfc[0] * 100).ToString("0.##") + "%", Screen.Text(item, "lblEfc").Split('\n')[0]);
		// The summed step prices were spent to the last point.
		Assert.Equal("0", DataMgr.playData.GameArtfPoint.ToString());
		Assert.True(Screen.Field<GameObject>(item, "goMaxLevel").activeSelf);

		// At max level the button is hidden, so the tap is refused.
		Assert.EndsWith("btnLvUp is hidden: the tap does nothing", scene.Tap("BootyMgr.LvUpItem", 0));	// at its max level
		Assert.Equal(data.MaxLevel, data.Level);
		Assert.True(Play.Until(() => scene.Get<ConnectDBMgr>().GetBootyData().First(b => b.ID == data.ID).Level == data.MaxLevel, 2f));
	}

	[Fact]
	public void RelicIsViewedThenSoldForDiamondsAndPaysBackItsPoints()
	{
		var scene = Start();
		var ui = scene.Get<GameUIMgr>();
		var booty = scene.Get<BootyMgr>();

		// Info on a shop offer shows level 0 and no sell button.
		scene.Tap("BootyMgr.ShowBootyInfoLv1", 0);	// an offer of the shop: level 0, nothing to sell
		Assert.True(Screen.Field<GameObject>(ui, "goPopupBootyInfo").activeSelf);
		Assert.Equal(DataMgr.Instance.bootyDataList[DataMgr.Instance.bootyBuyDataList[0].BootyIndex].Name, Screen.Text(booty, "lblInfoName"));
		Assert.Equal("Lv.0", Screen.Text(booty, "lblInfoLevel"));
		Assert.False(Screen.Field<GameObject>(booty, "goBtnInfoSell").activeSelf);
		// The info popup lists the names of every relic in the offer's set, in the set's order.
		var set = DataMgr.Instance.bootySetList.First(s => s.ID == DataMgr.Instance.bootyDataList[DataMgr.Instance.bootyBuyDataList[0].BootyIndex].SetType);
		var members = set.arSetItem.Select(id => DataMgr.Instance.bootyDataList.First(b => b.ID == id).Name);
		Assert.Equal(members, Screen.Field<UILabel[]>(booty, "arLblInfoSetName").Select(l => l.text));	// the set's relics
		scene.Tap("GameUIMgr.BtnBackPressed");

		int relic = BuyRelic(scene);
		var data = DataMgr.Instance.bootyDataList[relic];
		scene.Tap("BootyItem.BtnShowInfoPressed");
		Assert.Equal(data.Name, Screen.Text(booty, "lblInfoName"));
		Assert.Equal("Lv.1", Screen.Text(booty, "lblInfoLevel"));
		Assert.True(Screen.Field<GameObject>(booty, "goBtnInfoSell").activeSelf);
		// Selling costs 100 diamonds.
		Assert.Equal("100", Screen.Text(booty, "lblInfoSellPrice"));

		// The refund is the points accumulated up to level 1.
		var refund = DataMgr.Instance.CalcBootyPriceAccum(data.BaseStar, 1, data.BasePrice);
		long dia = long.Parse(DataMgr.playData.GameDia.ToString());
		scene.Tap("BootyMgr.BtnSellBootyPressed");
		Assert.Equal(string.Format(LocalizationText.GetText("payback_artf"), refund.ToStringFormat()), Screen.Text(ui, "lblUseDiaSub"));
		scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
		Assert.True(Play.Until(() => Screen.Text(booty, "lblBootyCnt") == "0 / 4", 5f), "the relic was not sold");
		// 550 - 100 = 450 diamonds after the sale.
		Assert.Equal((dia - 100).ToString(), DataMgr.playData.GameDia.ToString());
		Assert.Equal(refund.ToString(), DataMgr.playData.GameArtfPoint.ToString());
		Assert.Equal(refund.ToStringFormat(), Screen.Text(ui, "lblArtfPoint"));
		Assert.False(Screen.Field<GameObject>(ui, "goPopupBootyInfo").activeSelf);
		Assert.Equal(0, data.Level);
		Assert.True(Play.Until(() => scene.Get<ConnectDBMgr>().GetBootyData().First(b => b.ID == data.ID).Level == 0, 2f));

		// two relic slots spend 400 of the 450 diamonds; the next sale is refused
		for (int i = 0; i < 2; i++)
		{
			scene.Tap("BootyMgr.BtnBootySlotPressed");
			scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
			// 4 slots at start: 5 after the first, 6 after the second; 450 - 400 = 50 diamonds
			// left.
			Assert.True(Play.Until(() => DataMgr.playData.BootySlot == 5 + i, 5f));
		}
		relic = BuyRelic(scene);
		scene.Tap("BootyMgr.ShowBootyInfo", 0);
		scene.Tap("BootyMgr.BtnSellBootyPressed");
		// With 50 left, the 100-diamond sale opens no diamond popup and shows the shortage
		// instead.
		Assert.False(Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf);
		Assert.Equal(LocalizationText.GetText("msg_nodia"), Screen.Text(ui, "lblPopup2Msg"));
		// The refused sale leaves the relic at level 1.
		Assert.Equal(1, DataMgr.Instance.bootyDataList[relic].Level);
	}

	[Fact]
	public void RelicShopRefreshesFreeWhenItsTimerIsOutThenForDiamonds()
	{
		var scene = Start();
		var ui = scene.Get<GameUIMgr>();
		var booty = scene.Get<BootyMgr>();
		var offers = Screen.Field<BootyBuyItem[]>(booty, "bootyBuyItemList");
		// The refresh timer is out at start, so the first refresh is free.
		Assert.Equal("(00:00:00)", Screen.Text(booty, "lblBootyRefreshTime"));
		long dia = long.Parse(DataMgr.playData.GameDia.ToString());

		scene.Tap("BootyMgr.BtnRefreshPressed");	// free: the timer is out
		// A free refresh restarts a 12-hour timer.
		Assert.Equal("(12:00:00)", Screen.Text(booty, "lblBootyRefreshTime"));
		Assert.False(Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf);
		Assert.Equal(dia.ToString(), DataMgr.playData.GameDia.ToString());
		AssertOffersShown(scene, offers);
		SceneBuilder.Wait(2f);
		// The timer counts down in play time: 2 s later.
		Assert.Equal("(11:59:58)", Screen.Text(booty, "lblBootyRefreshTime"));

		for (int i = 1; i <= 2; i++)	// the timer runs: 200 diamonds each
		{
			scene.Tap("BootyMgr.BtnRefreshPressed");
			Assert.Equal("200", Screen.Text(ui, "lblUseDiaPrice"));
			scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
			// 550 - 200 = 350, then 150.
			Assert.True(Play.Until(() => DataMgr.playData.GameDia.ToString() == (dia - 200 * i).ToString(), 5f), "no refresh for diamonds");
			Assert.Equal(DataMgr.playData.GameDia.ToStringFormatComma(), Screen.Text(ui, "lblDia"));
			AssertOffersShown(scene, offers);
		}

		scene.Tap("BootyMgr.BtnRefreshPressed");	// 150 left
		Assert.False(Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf);
		Assert.Equal(LocalizationText.GetText("msg_nodia"), Screen.Text(ui, "lblPopup2Msg"));
	}

	[Fact]
	public void RelicSlotIsAddedForDiamonds()
	{
		var scene = Start();
		var ui = scene.Get<GameUIMgr>();
		var booty = scene.Get<BootyMgr>();
		var empty = Screen.Field<GameObject[]>(booty, "goEmptyItemList");
		Assert.Equal("0 / 4", Screen.Text(booty, "lblBootyCnt"));
		// Slot 5 is not shown with 4 slots.
		Assert.False(empty[4].activeSelf);
		long dia = long.Parse(DataMgr.playData.GameDia.ToString());

		for (int i = 1; i <= 2; i++)
		{
			scene.Tap("BootyMgr.BtnBootySlotPressed");
			Assert.Equal("200", Screen.Text(ui, "lblUseDiaPrice"));
			scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
			Assert.True(Play.Until(() => Screen.Text(booty, "lblBootyCnt") == "0 / " + (4 + i), 5f), "no slot added");
			Assert.Equal(4 + i, DataMgr.playData.BootySlot);
			Assert.Equal((dia - 200 * i).ToString(), DataMgr.playData.GameDia.ToString());
			Assert.Equal(DataMgr.playData.GameDia.ToStringFormatComma(), Screen.Text(ui, "lblDia"));
			// Each bought slot shows its empty cell: index 4 for the fifth slot, 5 for the sixth.
			Assert.True(empty[3 + i].activeSelf);
		}

		scene.Tap("BootyMgr.BtnBootySlotPressed");	// 150 left
		Assert.False(Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf);
		Assert.Equal(LocalizationText.GetText("msg_nodia"), Screen.Text(ui, "lblPopup2Msg"));
		Assert.Equal(6, DataMgr.playData.BootySlot);
		EngineLoop.ApplicationPause(true);	// going to the background saves the local store
		// The slot count must be in the local store after the pause.
		Assert.Equal(6, scene.Get<ConnectDBMgr>().GetPlayData().BootySlot);
	}

	// ---- helpers ---------------------------------------------------------------------------------

	static SceneBuilder Start()
	{
		var scene = SceneBuilder.Start();
		// Gives the scene 2 s to finish starting before the first tap.
		SceneBuilder.Wait(2f);
		return scene;
	}

	/// <summary>The server's clock (the game's network clock) on a Sunday, when every dungeon is open.</summary>
	void OnSunday() =>
		server.ClockOffset = System.TimeSpan.FromDays(((int)System.DayOfWeek.Sunday - (int)System.DateTime.Now.DayOfWeek + 7) % 7);

	/// <summary>Plays the necklace dungeon at level 1 until it is won and its reward (relic points and
	/// 3 necklace boxes) has arrived, then closes the result.</summary>
	static void ClearDungeon(SceneBuilder scene)
	{
		var ui = scene.Get<GameUIMgr>();
		int boxes = DataMgr.equipData.NecklaceBox;
		// Dungeon 2 is the necklace dungeon, played at difficulty 0.
		scene.Tap("DungeonMgr.BtnJoinPressed", 2);
		scene.Tap("DungeonMgr.BtnDgDiffPressed", 0);
		// Up to 90 s of play; it stops once the result popup is up and the box count has risen.
		for (float t = 0; t < 90f && !(Screen.Field<GameObject>(ui, "goPopupDgResult").activeSelf && DataMgr.equipData.NecklaceBox > boxes); t += 0.5f)
			SceneBuilder.Wait(0.5f, 0.1f);	// coarser frames: the fight takes less time to run
		Assert.True(DataMgr.equipData.NecklaceBox > boxes, "the dungeon was not won");
		scene.Tap("GameUIMgr.BtnBackPressed");
	}

	/// <summary>The relic shop's cheapest offer.</summary>
	static int Cheapest() =>
		Enumerable.Range(0, 4).Where(i => DataMgr.Instance.bootyBuyDataList[i].BootyIndex >= 0)
			.OrderBy(i => DataMgr.Instance.bootyDataList[DataMgr.Instance.bootyBuyDataList[i].BootyIndex].CurPrice).First();

	/// <summary>Buys the shop's cheapest relic with the relic points it costs; its index in bootyDataList.</summary>
	static int BuyRelic(SceneBuilder scene)
	{
		// Offers with a BootyIndex below 0 are already bought; First throws if all four are.
		int offer = Cheapest(), relic = DataMgr.Instance.bootyBuyDataList[offer].BootyIndex;
		scene.Get<GameMgr>().AddArtfPoint(DataMgr.Instance.bootyDataList[relic].CurPrice);
		scene.Tap("BootyMgr.BuyNewBooty", offer);
		scene.Tap("GameUIMgr.BtnPopup2YesPressed");
		Assert.Equal(1, DataMgr.Instance.bootyDataList[relic].Level);
		return relic;
	}

	/// <summary>Each shown offer of the relic shop is the relic its saved row names.</summary>
	static void AssertOffersShown(SceneBuilder scene, BootyBuyItem[] offers)
	{
		var rows = scene.Get<ConnectDBMgr>().GetBootyBuyData();
		for (int i = 0; i < offers.Length; i++)
		{
			int relic = DataMgr.Instance.bootyBuyDataList[i].BootyIndex;
			// Each offer in memory must match its saved row.
			Assert.Equal(relic, rows[i].BootyIndex);
			// An offer is shown only while it holds a relic.
			Assert.Equal(relic >= 0, offers[i].gameObject.activeSelf);
			if (relic >= 0) Assert.Equal(DataMgr.Instance.bootyDataList[relic].Name, Screen.Text(offers[i], "lblName"));
		}
	}

}
