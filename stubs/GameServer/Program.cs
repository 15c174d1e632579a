// Stand-in of the game's server: the console start (--port N | --prefix URL, --content DIR, --state FILE; GAME_SERVER_END_WEEK=1).
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer;

public static class Program
{
	public static int Main(string[] args)
	{
		string prefix = "http://localhost:3000/", content = null, state = null;
		for (int i = 0; i < args.Length; i += 2)
		{
			string value = i + 1 < args.Length ? args[i + 1] : null;
			if (value != null && args[i] == "--port" && int.TryParse(value, out int port)) prefix = "http://localhost:" + port + "/";
			else if (value != null && args[i] == "--prefix") prefix = value.EndsWith("/") ? value : value + "/";
			else if (value != null && args[i] == "--content") content = value;
			else if (value != null && args[i] == "--state") state = value;
			else { Console.Error.WriteLine("usage: GameServer [--port N | --prefix URL] [--content DIR] [--state FILE]"); return 2; }
		}
		var server = new Server { ContentDir = content, StateFile = state, Log = Console.WriteLine };
		try { server.Start(prefix); }
		catch (HttpListenerException e) { Console.Error.WriteLine("cannot listen on " + prefix + ": " + e.Message); return 1; }
		// GAME_SERVER_END_WEEK=1 ends the running weeks of the kept state at start (see Server.EndWeek).
		if (Environment.GetEnvironmentVariable("GAME_SERVER_END_WEEK") == "1") lock (server.Sync) server.EndWeek();
		Console.WriteLine("Game server stand-in listening on " + prefix + (content != null ? " (content: " + content + ")" : ""));
		var done = new ManualResetEventSlim();
		using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); });
		using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.Set(); });
		done.Wait();
		server.Stop();
		return 0;
	}
}
