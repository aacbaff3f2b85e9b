using System.Linq;
using Host;
using ScottGarland;
using UnityEngine;
using Xunit;

/// <summary>The character upgrade jobs: level up with gold, reinforce and its reset,
/// promotion, abilities and their reset, gear on and off — each with what its code refuses.</summary>
public class CharUpgradeTests : ServerTest
{
	[Fact]
	public void LevelUpWithGoldOneTenHundredAndAllUntilTheGoldRunsShort()
	{
		var scene = SceneBuilder.Start();
		var chars = scene.Get<CharMgr>();
		SceneBuilder.Wait(2f);
		var row = Screen.Field<CharItem[]>(chars, "charItemList")[0];
		var aria = DataMgr.Instance.charDataList[0];

		scene.Tap("CharMgr.LvUpGold", 0);			// 10 gold, the price is 900
		scene.Tap("CharMgr.LvUpAllChar");
		// The all-characters level up is refused at the same 10 gold, so the level stays 1.
		Assert.Equal(1, aria.Level);
		Assert.Equal("10", Screen.Text(scene.Get<GameUIMgr>(), "lblGold"));
		Assert.False(Screen.Field<UIButtonIV>(row, "btnLvUp").IsEnabled);
		Assert.False(Screen.Field<UIButtonIV>(chars, "btnAllLvUp").IsEnabled);

		// A billion gold covers every level up below except the last hundred.
		scene.Get<GameMgr>().AddGold(new BigInteger(1000000000L));
		BigInteger gold = DataMgr.playData.GameGold;
		scene.Tap("CharMgr.LvUpGold", 0);
		Assert.Equal(2, aria.Level);
		// One level from 1 to 2 takes exactly the 900 shown before.
		Assert.Equal(gold - 900, DataMgr.playData.GameGold);
		Assert.Equal("Lv.2", Screen.Text(row, "lblLevel"));

		row.BtnMultiPressed();						// the row's x10/x100 panel
		BigInteger price10 = Screen.Field<BigInteger[]>(chars, "biPrice10List")[0];
		// The x10 price is checked against the label here and against what the tap takes below.
		Assert.Equal(price10.ToStringFormat(), Screen.Text(row, "lblPrice10"));
		gold = DataMgr.playData.GameGold;
		scene.Tap("CharMgr.LvUpGold10", 0);
		// 2 + 10 = 12; the x100 tap then gives 12 + 100 = 112.
		Assert.Equal(12, aria.Level);
		Assert.Equal(gold - price10, DataMgr.playData.GameGold);
		scene.Tap("CharMgr.LvUpGold100", 0);
		Assert.Equal(112, aria.Level);
		Assert.Equal("Lv.112", Screen.Text(row, "lblLevel"));

		var before = DataMgr.Instance.iCharBattleList.Select(i => DataMgr.Instance.charDataList[i].Level).ToArray();
		scene.Tap("CharMgr.LvUpAllChar");
		// Every fighter in battle gains one level, so the first goes from 112 to 113.
		Assert.Equal(before.Select(l => l + 1), DataMgr.Instance.iCharBattleList.Select(i => DataMgr.Instance.charDataList[i].Level));

		SceneBuilder.Wait(1f);						// the level is saved by a background write
		Assert.Equal(113, Row(scene, 0).Level);

		scene.Tap("CharMgr.LvUpGold100", 0);		// a hundred more cost more than is left
		Assert.Equal(113, aria.Level);
		Assert.False(Screen.Field<UIButtonIV>(row, "btnLvUp100").IsEnabled);
	}

	[Fact]
	public void ReinforceWithReinPointsAndResetItForDiamonds()
	{
		var scene = SceneBuilder.Start();
		var chars = scene.Get<CharMgr>();
		var ui = scene.Get<GameUIMgr>();
		SceneBuilder.Wait(2f);
		var aria = DataMgr.Instance.charDataList[0];
		// 100 rein points cover one step and then ten, but not the hundred tried below.
		scene.Get<GameMgr>().AddReinPoint(new BigInteger(100L));
		scene.Tap("CharMgr.BtnCharInfoPressed", 0);

		scene.Tap("CharMgr.BtnCharInfoReinResetPressed");	// nothing to reset yet
		Assert.Equal(LocalizationText.GetText("msg_noreset"), Screen.Popup1(ui));
		scene.Tap("GameUIMgr.BtnBackPressed");

		scene.Tap("CharMgr.ReinUp1");
		scene.Tap("CharMgr.ReinUp10");
		// 1 + 10 = 11 steps.
		Assert.Equal(11, aria.ReinStep);
		Assert.Equal("+11", Screen.Text(chars, "lblCharInfoRein"));
		// Entry 1 is the x10 effect; entry 0 would be the single step.
		var gain = Screen.Field<LblEffect[]>(chars, "arLblEfcReinUp")[1];	// the floating "+10"
		Assert.True(gain.gameObject.activeSelf);
		Assert.Equal("+10", Screen.Text(gain, "lblValue"));
		BigInteger left = DataMgr.playData.GameReinPoint;
		Assert.Equal(left.ToStringFormat(), Screen.Text(ui, "lblReinPoint"));
		scene.Tap("CharMgr.ReinUp100");				// costs far more than is left
		Assert.Equal(11, aria.ReinStep);
		Assert.Equal(left, DataMgr.playData.GameReinPoint);

		scene.Tap("CharMgr.BtnCharInfoReinResetPressed");
		// The reset gives back half of what the 11 steps cost in total.
		BigInteger refund = DataMgr.Instance.CalcCharReinPriceAccum(11, 0.5);
		Assert.Equal(string.Format(LocalizationText.GetText("payback_rein"), refund.ToStringFormat()), Screen.Text(ui, "lblUseDiaSub"));
		scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
		Assert.True(Play.Until(() => aria.ReinStep == 0, 10f), "rein not reset");
		// The reset takes 100 of the 550 starting diamonds.
		Assert.Equal("450", Screen.Text(ui, "lblDia"));
		Assert.Equal(left + refund, DataMgr.playData.GameReinPoint);
		Assert.Equal("+0", Screen.Text(chars, "lblCharInfoRein"));
		SceneBuilder.Wait(1f);
		Assert.Equal(0, Row(scene, 0).ReinStep);
	}

	[Fact]
	public void PromotionTakesTheCopiesItNeeds()
	{
		var scene = SceneBuilder.Start();
		var chars = scene.Get<CharMgr>();
		var ui = scene.Get<GameUIMgr>();
		SceneBuilder.Wait(2f);

		scene.Tap("CharMgr.BtnCharInfoPressed", 0);	// no copies yet: 0/2
		scene.Tap("CharMgr.BtnCharInfoStarUpPressed");
		Assert.True(Screen.Field<GameObject>(ui, "goPopupCharStarUp").activeSelf);
		Assert.Equal("0/2", Screen.Text(chars, "lblCharStarUpCnt"));
		Assert.Equal("CharMgr/btnCharStarUpOK is off: the tap does nothing", scene.Tap("CharMgr.BtnStarUpOKPressed"));
		Assert.Equal(1, DataMgr.Instance.charDataList[0].CurStar);
		scene.Tap("GameUIMgr.BtnBackPressed");
		scene.Tap("GameUIMgr.BtnBackPressed");

		// Copies come as the game gives them: a free copy of each starting character, then
		// summons (the mail's diamonds and tickets) until one of them has the two it needs.
		for (int id = 0; id < 3; id++)
			Reveal(scene, () => scene.Tap("CharMgr.GetCompChar", id));
		ClaimMail(scene);
		// The first starting character with enough copies to promote, or -1 if none has.
		int ready() => Enumerable.Range(0, 3).FirstOrDefault(i => Copies(i) >= Need(i), -1);
		// Summons go on while none is ready and a ticket or at least 200 diamonds remain.
		while (ready() < 0 && (DataMgr.playData.NSummons > 0 || DataMgr.playData.GameDia >= 200))
			Reveal(scene, () =>
			{
				if (DataMgr.playData.NSummons > 0) scene.Tap("CharMgr.GachaNSummons");
				else { scene.Tap("CharMgr.GachaDiaSummons"); scene.Tap("GameUIMgr.BtnUseDiaYesPressed"); }
			});
		int c = ready();
		Assert.True(c >= 0, "no character got two copies");
		var ch = DataMgr.Instance.charDataList[c];
		int copies = ch.CharCount, need = Need(c);

		scene.Tap("CharMgr.BtnCharInfoPressed", c);
		scene.Tap("CharMgr.BtnCharInfoStarUpPressed");
		Assert.Equal(copies + "/" + need, Screen.Text(chars, "lblCharStarUpCnt"));
		scene.Tap("CharMgr.BtnStarUpOKPressed");
		Assert.True(Play.Until(() => ch.CurStar == 2, 10f), "no promotion");
		// Promotion takes exactly the copies the table asks for; the rest stay.
		Assert.Equal(copies - need, ch.CharCount);
		Assert.True(Screen.Field<GameObject[]>(chars, "arGoCharInfoStar")[1].activeSelf);
		SceneBuilder.Wait(1f);
		Assert.Equal(2, Row(scene, ch.ID).CurStar);
		Assert.Equal(copies - need, Row(scene, ch.ID).CharCount);
	}

	[Fact]
	public void AbilitiesWithReinPointsAndDiamondsAndTheirReset()
	{
		var scene = SceneBuilder.Start();
		var chars = scene.Get<CharMgr>();
		var ui = scene.Get<GameUIMgr>();
		SceneBuilder.Wait(2f);
		var aria = DataMgr.Instance.charDataList[0];
		var items = Screen.Field<CharAbilItem[]>(chars, "arCharAbilItem");
		scene.Tap("CharMgr.BtnCharInfoPressed", 0);
		scene.Tap("CharMgr.BtnCharInfoAbilPressed");
		Assert.Equal("CharMgr/arCharAbilItem[0]/btnBuyRein is off: the tap does nothing", scene.Tap("CharMgr.BtnAbilUpPressed", 0));	// no rein points: 1,000 needed
		Assert.Equal(0, aria.arAbilLevel[0]);

		// 1,500 covers the first level's 1,000 and leaves the 500 checked below.
		scene.Get<GameMgr>().AddReinPoint(new BigInteger(1500L));
		// Reopening the panel refreshes the buttons for the new rein points.
		scene.Tap("CharMgr.BtnCharInfoAbilPressed");
		Assert.True(Screen.Field<UIButtonIV>(items[0], "btnBuyRein").IsEnabled);
		scene.Tap("CharMgr.BtnAbilUpPressed", 0);
		Assert.Equal(1, aria.arAbilLevel[0]);
		Assert.Equal("Lv.1", Screen.Text(items[0], "lblLevel"));
		Assert.Matches(@"%\s+Next level: [0-9.]+%$", Screen.Text(items[0], "lblCon"));	// both as percents
		Assert.Equal("500", Screen.Text(ui, "lblReinPoint"));
		Assert.False(Screen.Field<UIButtonIV>(items[0], "btnBuyRein").IsEnabled);	// the next level costs 10,000

		scene.Tap("CharMgr.BtnCharInfoAbilResetPressed");	// 100 dia, half the 1,000 comes back
		Assert.Equal(string.Format(LocalizationText.GetText("payback_rein"), "500"), Screen.Text(ui, "lblUseDiaSub"));
		scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
		Assert.True(Play.Until(() => aria.arAbilLevel[0] == 0, 10f), "abilities not reset");
		// 500 left plus the 500 refund makes 1,000, which the label shows as "1A".
		Assert.Equal("1A", Screen.Text(ui, "lblReinPoint"));
		// 550 less the 100 the reset costs.
		Assert.Equal("450", Screen.Text(ui, "lblDia"));
		scene.Tap("CharMgr.BtnCharInfoAbilResetPressed");	// nothing left to reset
		Assert.Equal(LocalizationText.GetText("msg_noreset"), Screen.Popup1(ui));
		scene.Tap("GameUIMgr.BtnBackPressed");

		scene.Tap("CharMgr.BtnAbilUpPressed", 4);			// 450 dia, the fifth costs 500
		Assert.False(Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf);
		Assert.Equal(LocalizationText.GetText("msg_nodia"), Screen.Text(ui, "lblPopup2Msg"));
		scene.Tap("GameUIMgr.BtnBackPressed");

		ClaimMail(scene);									// 300 more dia
		scene.Tap("CharMgr.BtnAbilUpPressed", 4);
		Assert.Equal("500", Screen.Text(ui, "lblUseDiaPrice"));
		scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
		Assert.True(Play.Until(() => aria.arAbilLevel[4] == 2, 10f), "fifth ability not raised");
		// 750 less the 500 the fifth ability took.
		Assert.Equal("250", Screen.Text(ui, "lblDia"));
		Assert.Equal("Lv.2", Screen.Text(items[4], "lblLevel"));
		SceneBuilder.Wait(1f);
		var saved = Row(scene, 0);
		// The saved row keeps the reset first ability at 0 and the raised fifth at 2.
		Assert.Equal((0, 2), (saved.AbilLevel1, saved.AbilLevel5));
	}

	[Fact]
	public void GearGoesOnAndOffACharacter()
	{
		var scene = SceneBuilder.Start();
		var chars = scene.Get<CharMgr>();
		var ui = scene.Get<GameUIMgr>();
		var storage = scene.Get<StorageMgr>();
		SceneBuilder.Wait(2f);

		scene.Tap("CharMgr.BtnCharInfoPressed", 0);		// no gear yet
		scene.Tap("CharMgr.BtnCharInfoEquipPressed");
		scene.Tap("CharMgr.BtnGearSetPressed", 0);
		Assert.True(Screen.Field<GameObject>(ui, "goPopupGearSelect").activeSelf);
		Assert.True(Screen.Field<GameObject>(storage, "goGearSelectEmpty").activeSelf);
		scene.Tap("StorageMgr.BtnGearSelectPressed", 0);
		Assert.Equal(LocalizationText.GetText("msg_nogears"), Screen.Popup1(ui));
		// -1 marks an empty gear slot.
		Assert.Equal(-1, DataMgr.Instance.charDataList[0].arEquipLevel[0]);
		scene.Tap("GameUIMgr.BtnBackPressed");
		scene.Tap("GameUIMgr.BtnBackPressed");

		ClaimMail(scene);									// three equipment boxes
		scene.Tap("StorageMgr.BtnEBoxPressed");
		scene.Tap("StorageMgr.BtnOpenEBoxPressed");
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupEquipGet").activeSelf, 10f), "boxes not opened");
		scene.Tap("GameUIMgr.BtnBackPressed");
		// The first gear the boxes gave.
		int g = System.Array.FindIndex(DataMgr.Instance.gearDataList, x => x.IHave > 0);
		var gear = DataMgr.Instance.gearDataList[g];
		// An owned character (Level above 0) of the same PType as the gear.
		int c = System.Array.FindIndex(DataMgr.Instance.charDataList, x => x.Level > 0 && x.PType == gear.PType);
		var ch = DataMgr.Instance.charDataList[c];
		// The gear slots on the info panel are indexed by the gear's GType.
		var slot = Screen.Field<CharEquipItem[]>(chars, "arCharEquipItem")[gear.GType];

		scene.Tap("CharMgr.BtnCharInfoPressed", c);
		scene.Tap("CharMgr.BtnCharInfoEquipPressed");
		scene.Tap("CharMgr.BtnGearSetPressed", gear.GType);
		Assert.False(Screen.Field<GameObject>(storage, "goGearSelectEmpty").activeSelf);
		scene.Tap("StorageMgr.BtnGearSelectPressed", g);
		Assert.True(Play.Until(() => ch.arEquipLevel[gear.GType] == gear.ID, 10f), "gear not set");
		Assert.Equal(gear.Name, Screen.Text(slot, "lblName"));
		Assert.Equal(1, gear.EquipCount);
		SceneBuilder.Wait(1f);
		Assert.Equal(gear.ID, Equipped(Row(scene, ch.ID), gear.GType));
		Assert.Equal(1, scene.Get<ConnectDBMgr>().GetGearData().First(x => x.ID == gear.ID).EquipCount);

		scene.Tap("CharMgr.BtnGearUnsetPressed", gear.GType);
		Assert.True(Play.Until(() => ch.arEquipLevel[gear.GType] == -1, 10f), "gear not taken off");
		Assert.Equal("-", Screen.Text(slot, "lblName"));
		Assert.Equal(0, gear.EquipCount);
		SceneBuilder.Wait(1f);
		Assert.Equal(-1, Equipped(Row(scene, ch.ID), gear.GType));
	}

	[Fact]
	public void RingRaisesTheTeamsAtkAndEarringItsDef()
	{
		var scene = SceneBuilder.Start();
		SceneBuilder.Wait(1f);
		var data = DataMgr.Instance;
		var ch = data.charDataList[0];
		var ring = data.gearDataList.First(g => g.GType == 3);
		var ear = data.gearDataList.First(g => g.GType == 4);
		// Baselines before any gear: the team totals and character 0's own total.
		float atk = AAtkMgr.Instance.GetTotalPercentEquip(), def = ADefMgr.Instance.GetTotalPercentEquip(), own = AAtkMgr.Instance.GetTotalPercentEquip(0);

		ch.arEquipLevel[3] = ring.ID;	// what CharMgr does once the server has set the gear
		data.SetEfcCharEquip(0, 3);
		ch.arEquipLevel[4] = ear.ID;
		data.SetEfcCharEquip(0, 4);
		// Compared to four decimal places, as the percents are floats.
		Assert.Equal(atk + ring.EfcValue1, AAtkMgr.Instance.GetTotalPercentEquip(), 4);	// "Team ATK" on the slot
		Assert.Equal(def + ear.EfcValue1, ADefMgr.Instance.GetTotalPercentEquip(), 4);	// "Team DEF"
		Assert.Equal(own + ring.EfcValue1, AAtkMgr.Instance.GetTotalPercentEquip(0), 4);	// the wearer: its team share only
	}

	// ---- helpers ----

	static CharData Row(SceneBuilder scene, int id) => scene.Get<ConnectDBMgr>().GetCharData().First(r => r.ID == id);

	/// <summary>
	/// Gear slot 0 to 4 maps to the saved columns EquipLevel1 to EquipLevel5.
	/// </summary>
	static int Equipped(CharData r, int slot) => new[] { r.EquipLevel1, r.EquipLevel2, r.EquipLevel3, r.EquipLevel4, r.EquipLevel5 }[slot];

	static int Copies(int i) => DataMgr.Instance.charDataList[i].CharCount;

	/// <summary>
	/// Copies needed to promote, from the table by base star and then current star.
	/// </summary>
	static int Need(int i) => DataMgr.constData.arW_DupProm[DataMgr.Instance.charDataList[i].BaseStar][DataMgr.Instance.charDataList[i].CurStar];

	/// <summary>Claims every mail (gold, dia, tickets, boxes, rein points) and closes what it shows.</summary>
	static void ClaimMail(SceneBuilder scene)
	{
		var ui = scene.Get<GameUIMgr>();
		scene.Tap("MailMgr.LoadMail");
		// Claim only once the mail list has finished loading.
		Assert.True(Play.Until(() => !scene.Get<MailMgr>().IsLoading(), 5f));
		scene.Tap("MailMgr.GetMailItemAll");
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupMailGet").activeSelf, 10f), "mail not claimed");
		scene.Tap("GameUIMgr.BtnBackPressed");
	}

	/// <summary>Does what gives a character, waits for its reveal and closes it.</summary>
	static void Reveal(SceneBuilder scene, System.Action get)
	{
		var ui = scene.Get<GameUIMgr>();
		get();
		// A character is given only once its reveal popup opens; the popup is closed before the
		// next step.
		Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupCharNew").activeSelf, 10f), "no character shown");
		scene.Tap("GameUIMgr.BtnBackPressed");
	}
}
