using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// The engine and the game keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh engine with its own data folder, and the game server's stand-in on a free port that
/// the client's setting (NebulaURI, which the SDK's embedding object takes too) points at.
/// </summary>
public sealed class GameEnvironment : IDisposable
{
	public readonly GameServer.Server Server = new GameServer.Server();
	public readonly string DataDir = Directory.CreateTempSubdirectory("game-tests").FullName;

	public GameEnvironment(string contentDir = null)
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		Restart();
		EngineLoop.PaceToRealTime = true;
		Server.ContentDir = contentDir;
		string url = Server.StartOnFreePort();
		PlayerPrefs.SetString("NebulaURI", url);
	}

	/// <summary>A fresh start of the game on the same data folder and server, as a second run of the player.</summary>
	public void Restart()
	{
		EngineLoop.Quit();
		Zenject.GlobalCompositionRoot.Reset();
		// The game's statics start anew too: the dev menu's time skip, the energy shown, the daily challenges.
		GalvodorApiGeneral.ms_developerTimeOffset = 0;
		EnergyRenderer.FakeEnergy = false;
		GameServer.Server.ClockOffset = 0;
		DailyChallengeManager.Reset();
		foreach (string field in new[] { "ms_updateEndUtcFromServerBusy", "ms_delayBeforeNextUpdateEndUtcFromServerCall" })
			typeof(ActiveChallenges).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, field.EndsWith("Busy") ? (object)false : 0);
		EngineLoop.Reset();
		// The SDK keeps its engine, rules and user sign-in, and the game its note that the SDK started
		// (which lifts the start's block on popups), for the whole process, as a fresh start of the
		// game would not: each test starts them anew.
		foreach (string field in new[] { "__instance", "rulesText", "userManagerInitialised" })
		{
			FieldInfo f = typeof(SeldeVik.BratazoEngine).GetField(field, BindingFlags.Static | BindingFlags.NonPublic);
			f.SetValue(null, f.FieldType == typeof(bool) ? (object)false : null);
		}
		BratazoManagerScript.BratazoStarted = false;
		// So do the leaderboard's results state and harvest flag.
		GalvodorApiLeaderboard.LeaderboardsResultState = LeaderboardsResultManager.LeaderboardDisplayState.InProgress;
		typeof(GalvodorApiLeaderboard).GetProperty("AttemptingHarvest").SetValue(null, false);
		// So do the last run's listeners of the round's swap from the board to the stage.
		typeof(SceneSwapScript).GetField("OnStateChangedEvent", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		// So do the dancers still being dressed when the last run stopped.
		CharacterCustomisation.CurrentlyStreaming.Clear();
		typeof(CharacterCustomisation).GetField("ms_activeStreamingCharacters", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
	}

	/// <summary>Boots, then runs the play lines; fails the test with the player's reason if either stops.</summary>
	public void Play(params string[] lines)
	{
		if (!EngineLoop.HasQuit && Object.FindObjectOfType<LoadingManager>() == null)
		{
			BootResult boot = Boot.Run(900);
			Assert.True(boot.Succeeded, boot.Message);
		}
		global::Play.MaxFrames = 900;
		string stopped = global::Play.Run(lines);
		Assert.True(stopped == null, stopped);
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		Server.Stop();
	}
}
