using System.Linq;
using Host;
using UnityEngine;
using Xunit;

public class SummonTests : ServerTest
{
	[Fact]
	public void DiamondSummonGivesACharacterUntilTheDiamondsRunShort()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		SceneBuilder.Wait(2f);
		// Read through its string form, as the checks below compare it.
		long dia = long.Parse(DataMgr.playData.GameDia.ToString());
		int copies = Copies();

		// Two draws at 200 each; the 100 left after them falls short.
		for (int i = 1; i <= 2; i++)
		{
			scene.Tap("CharMgr.GachaDiaSummons");
			Assert.True(Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf);
			scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
			Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupCharNew").activeSelf, 10f), "no new character shown");
			Assert.Equal((dia - 200 * i).ToString(), DataMgr.playData.GameDia.ToString());
			Assert.Equal(DataMgr.playData.GameDia.ToStringFormatComma(), Screen.Text(ui, "lblDia"));
			// Copies counts a duplicate too, so every draw adds exactly one.
			Assert.Equal(copies + i, Copies());
			scene.Tap("GameUIMgr.BtnBackPressed");
		}

		scene.Tap("CharMgr.GachaDiaSummons");	// 100 left, the price is 200
		Assert.False(Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf);
		Assert.Equal(LocalizationText.GetText("msg_nodia"), Screen.Text(ui, "lblPopup2Msg"));
		Assert.True(Screen.Field<GameObject>(ui, "goPopup2Button").activeSelf);
	}

	[Fact]
	public void RetryThatDrawsTheShownCharacterShowsItsResultAndTheCoverGoes()
	{
		var scene = SceneBuilder.Start();
		var ui = scene.Get<GameUIMgr>();
		var chars = scene.Get<CharMgr>();
		var cover = Screen.Field<GameObject>(scene.Get<CoverMgr>(), "goCover");
		SceneBuilder.Wait(2f);
		scene.Tap("GameUIMgr.BtnBackPressed");
		// Every player gets the tickets, as the test doesn't know which one it is.
		foreach (object p in Screen.Field<System.Collections.IDictionary>(server, "players").Values)
			p.GetType().GetField("SSummons").SetValue(p, 30);	// the server's S tickets, as a top-up gives them

		scene.Tap("CharMgr.GachaSSummons");
		string shown = null;
		// One first draw and 29 retries use up the 30 tickets.
		for (int retry = 0; retry < 29; retry++)
		{
			// A pass needs both the result open and the cover gone.
			Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupCharNew").activeSelf && !cover.activeSelf, 10f), "no result, the cover stays up");
			string drawn = Screen.Text(chars, "lblCharNewName");
			if (drawn == shown) return;	// a Retry drew the character on screen, and its result opened
			shown = drawn;
			scene.Tap("CharMgr.GachaRetryPressed");
		}
		Assert.Fail("no Retry drew the character on screen");
	}

	// characters owned, each new one counting once and each duplicate once more
	static int Copies() => DataMgr.Instance.charDataList.Sum(c => (c.Level > 0 ? 1 : 0) + c.CharCount);
}
