using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine world and data folder for each test.</summary>
public abstract class GameTest : IDisposable
{
	protected readonly string dataPath;

	protected GameTest()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		dataPath = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		EngineLoop.Reset();
	}

	public virtual void Dispose()
	{
		EngineLoop.Reset();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}

/// <summary>A game test against the stand-in server, started in-process on a free loopback port.</summary>
public abstract class ServerTest : GameTest
{
	protected readonly GameServer server;

	protected ServerTest()
	{
		server = GameServer.Start(0, Path.Combine(AppContext.BaseDirectory, "Resources"), 1);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
	}

	public override void Dispose()
	{
		base.Dispose();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		server.Dispose();
	}
}

public static class Screen
{
	/// <summary>A component's field, as the scene holds it.</summary>
	public static T Field<T>(object owner, string field)
	{
		var f = owner.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
		return (T)f.GetValue(owner);
	}

	/// <summary>The message of the topmost open one-button popup, or null.</summary>
	public static string Popup1(GameUIMgr ui) =>
		Field<IVPp1Button[]>(ui, "arPopup1Button").LastOrDefault(p => p.IsOpen()) is IVPp1Button p ? Text(p, "lblMsg") : null;

	/// <summary>The text of a UILabel that a component holds in a serialized field.</summary>
	public static string Text(Component owner, string field) => Field<UILabel>(owner, field).text;
}

public static class Play
{
	/// <summary>Runs frames until the condition holds, for at most the given game time.</summary>
	public static bool Until(System.Func<bool> condition, float maxSeconds)
	{
		for (float t = 0; t < maxSeconds && !condition(); t += 0.25f)
			Host.SceneBuilder.Wait(0.25f);
		return condition();
	}

	/// <summary>The program closed (going to the background first) and started again, in a new process.</summary>
	public static Host.SceneBuilder Restart(System.Action whileClosed = null)
	{
		EngineLoop.ApplicationPause(true);
		whileClosed?.Invoke();
		EngineLoop.Reset();
		return Host.SceneBuilder.Start();
	}
}
