/*
 * Plays the battle loop on simulated time and checks what it saves. The first test wins stages,
 * credits kill and drop gold, saves on going to the background, then loses a stage. The second
 * feeds the host's console a script, quits, and starts again to see that the best stage was kept.
 */
using System;
using System.IO;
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
		Assert.True(DataMgr.playData.Stage >= 2, "no stage won in 60 s");
		// the next stage is shown once its change is over
		Assert.True(Play.Until(() => !Screen.Field<bool>(game, "bStageChange") && Screen.Text(game, "lblStage") == "STAGE " + DataMgr.playData.Stage, 10f));
		long stage = DataMgr.playData.Stage;
		Assert.True(DataMgr.playData.GameGold > gold, "no kill gold credited");
		Assert.Equal(DataMgr.playData.GameGold.ToStringFormat(), Screen.Text(scene.Get<GameUIMgr>(), "lblGold"));
		gold = DataMgr.playData.GameGold;
		for (int i = 0; i < 21; i++)	// more drops at once than the pool has gold pop-ups
			scene.Get<BattleMgr>().ShowDropGold(Vector3.zero, new BigInteger(1000000), 0);
		SceneBuilder.Wait(3f);
		// At least, not equal: kills during the 3 s wait also add gold, so 21 drops of 1,000,000
		// only set a floor of 21,000,000.
		Assert.True(DataMgr.playData.GameGold - gold >= new BigInteger(21000000), "a drop with no free pop-up was lost");

		EngineLoop.ApplicationPause(true);	// going to the background saves the local store
		Assert.Equal(stage, scene.Get<ConnectDBMgr>().GetPlayData().Stage);

		game.EnemyWin();	// a lost stage goes back one
		Assert.Equal(stage - 1, DataMgr.playData.Stage);
		Assert.True(Play.Until(() => Screen.Text(game, "lblStage") == "STAGE " + (stage - 1), 10f));
	}

	[Fact]
	public void TheHostsQuitGoesToTheBackgroundFirstSoTheNextStartKeepsTheStageBest()
	{
		var (stdin, stdout) = (Console.In, Console.Out);
		Console.SetIn(new StringReader("wait 50\nquit\n"));	// before the minute save
		Console.SetOut(TextWriter.Null);
		try { Program.Main(new string[0]); }
		finally { Console.SetIn(stdin); Console.SetOut(stdout); }
		long best = DataMgr.playData.StageBest;
		Assert.True(best >= 2, "no stage won in 50 s");

		EngineLoop.Reset();
		SceneBuilder.Start();
		// The fresh scene after the reset can show this StageBest only if the quit path stored it.
		Assert.Equal(best, DataMgr.stageDatas[0].StageBest);
	}
}
