using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine and the game keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh engine with its own data folder, and the game server's stand-in on a free port that
/// the settings of the client (NebulaURI) and of its SDK point at.
/// </summary>
public sealed class GameEnvironment : IDisposable
{
	public readonly GameServer.Server Server = new GameServer.Server();
	public readonly string DataDir = Directory.CreateTempSubdirectory("game-tests").FullName;

	public GameEnvironment(string contentDir = null)
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		Zenject.GlobalCompositionRoot.Reset();
		EngineLoop.Reset();
		// The SDK keeps its engine, rules and user sign-in for the whole process, as a fresh start
		// of the game would not: each test starts them anew.
		foreach (string field in new[] { "__instance", "rulesText", "userManagerInitialised" })
		{
			FieldInfo f = typeof(SeldeVik.BratazoEngine).GetField(field, BindingFlags.Static | BindingFlags.NonPublic);
			f.SetValue(null, f.FieldType == typeof(bool) ? (object)false : null);
		}
		EngineLoop.PaceToRealTime = true;
		Server.ContentDir = contentDir;
		string url = Server.StartOnFreePort();
		PlayerPrefs.SetString("NebulaURI", url);
		PlayerPrefs.SetString(SeldeVik.Server.SERVER_ADDRESS_KEY, url);
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		Server.Stop();
	}
}
