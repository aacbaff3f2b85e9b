using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

/// <summary>The stand-in server on a data folder, as ./start runs it: a restart keeps its players.</summary>
public class ServerRestartTests : GameTest
{
	[Fact]
	public void ARestartedServerAnswersWithTheWalletAndMailTheLastOneLeft()
	{
		string data = Path.Combine(dataPath, "server");
		using (Serve(data))
		{
			var scene = SceneBuilder.Start();
			var mail = scene.Get<MailMgr>();
			SceneBuilder.Wait(2f);
			scene.Tap("MailMgr.LoadMail");
			Assert.True(Play.Until(() => DataMgr.Instance.mailDataList.Count == 7 && !mail.IsLoading(), 5f));
			scene.Tap("MailMgr.GetMailItem", 0);	// 300 dia
			// The mail's 300 on top of the 550 shown before the claim.
			Assert.True(Play.Until(() => Screen.Text(scene.Get<GameUIMgr>(), "lblDia") == "850", 5f), "mail not received");
			EngineLoop.ApplicationPause(true);
		}
		// A fresh engine, so all the second start knows comes from the server on the same data
		// folder.
		EngineLoop.Reset();
		using (Serve(data))
		{
			var scene = SceneBuilder.Start();
			var mail = scene.Get<MailMgr>();
			SceneBuilder.Wait(2f);
			Assert.Equal("850", Screen.Text(scene.Get<GameUIMgr>(), "lblDia"));	// the wallet of the start's reply
			scene.Tap("MailMgr.LoadMail");
			Assert.True(Play.Until(() => !mail.IsLoading(), 5f));
			// Seven before the restart, less the one claimed.
			Assert.Equal(6, DataMgr.Instance.mailDataList.Count);
			Assert.Equal("Summon ticket", Screen.Text(Screen.Field<MailItem[]>(mail, "mailItemList")[0], "lblTitle"));
		}
		// Cleared so later tests don't reach the stopped server.
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
	}

	static GameServer Serve(string data)
	{
		var server = GameServer.Start(0, Path.Combine(AppContext.BaseDirectory, "Resources"), 1, data);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
		return server;
	}
}
