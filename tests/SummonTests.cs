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
		long dia = long.Parse(DataMgr.playData.GameDia.ToString());
		int copies = Copies();

		for (int i = 1; i <= 2; i++)
		{
			scene.Tap("CharMgr.GachaDiaSummons");
			Assert.True(Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf);
			scene.Tap("GameUIMgr.BtnUseDiaYesPressed");
			Assert.True(Play.Until(() => Screen.Field<GameObject>(ui, "goPopupCharNew").activeSelf, 10f), "no new character shown");
			Assert.Equal((dia - 200 * i).ToString(), DataMgr.playData.GameDia.ToString());
			Assert.Equal(DataMgr.playData.GameDia.ToStringFormatComma(), Screen.Text(ui, "lblDia"));
			Assert.Equal(copies + i, Copies());
			scene.Tap("GameUIMgr.BtnBackPressed");
		}

		scene.Tap("CharMgr.GachaDiaSummons");	// 100 left, the price is 200
		Assert.False(Screen.Field<GameObject>(ui, "goPopupUseDia").activeSelf);
		Assert.Equal(LocalizationText.GetText("msg_nodia"), Screen.Text(ui, "lblPopup2Msg"));
		Assert.True(Screen.Field<GameObject>(ui, "goPopup2Button").activeSelf);
	}

	// characters owned, each new one counting once and each duplicate once more
	static int Copies() => DataMgr.Instance.charDataList.Sum(c => (c.Level > 0 ? 1 : 0) + c.CharCount);
}
