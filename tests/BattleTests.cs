using Host;
using ScottGarland;
using UnityEngine;
using Xunit;

public class BattleTests : GameTest
{
	[Fact]
	public void StageBattleWinsStagesCreditsKillGoldAndSavesTheStage()
	{
		var scene = SceneBuilder.Start();
		var game = scene.Get<GameMgr>();
		SceneBuilder.Wait(1f);
		Assert.Equal("STAGE 1", Screen.Text(game, "lblStage"));
		BigInteger gold = DataMgr.playData.GameGold;

		SceneBuilder.Wait(60f);
		long stage = DataMgr.playData.Stage;
		Assert.True(stage >= 2, "no stage won in 60 s");
		Assert.Equal("STAGE " + stage, Screen.Text(game, "lblStage"));
		Assert.True(DataMgr.playData.GameGold > gold, "no kill gold credited");
		Assert.Equal(DataMgr.playData.GameGold.ToStringFormat(), Screen.Text(scene.Get<GameUIMgr>(), "lblGold"));

		EngineLoop.ApplicationPause(true);	// going to the background saves the local store
		Assert.Equal(stage, scene.Get<ConnectDBMgr>().GetPlayData().Stage);

		game.EnemyWin();	// a lost stage goes back one
		SceneBuilder.Wait(5f);
		Assert.Equal(stage - 1, DataMgr.playData.Stage);
		Assert.Equal("STAGE " + (stage - 1), Screen.Text(game, "lblStage"));
	}
}
