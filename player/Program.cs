// The start: `Player [--server URL] [--frames N] [--play FILE]`. --server stores URL under the client's own
// PlayerPrefs key NebulaURI, the address of the game's server, which the SDK's embedding object holds too.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int maxFrames = Play.MaxFrames;
		string play = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--server")
			{
				PlayerPrefs.SetString("NebulaURI", args[i + 1]);
				PlayerPrefs.Save();
			}
			else if (args[i] == "--frames")
			{
				maxFrames = int.Parse(args[i + 1]);
			}
			else if (args[i] == "--play")
			{
				play = args[i + 1];
			}
		}

		// The player runs in real time, as the engine's does, so that network answers arrive
		// within the frames they would.
		EngineLoop.PaceToRealTime = true;
		BootResult result = Boot.Run(maxFrames);
		Console.WriteLine(result.Message);
		bool succeeded = result.Succeeded;
		if (succeeded && play != null)
		{
			// After the boot the player goes on through the game's own scene switches, the play
			// file standing in for the user's fingers and the screen.
			Play.MaxFrames = maxFrames;
			string stopped = Play.Run(File.ReadAllLines(play));
			Console.WriteLine(stopped ?? "Play finished: every line done.");
			succeeded = stopped == null;
		}
		EngineLoop.Quit();
		// The process ends with the player, as the engine's does, whatever threads the game left.
		Environment.Exit(succeeded ? 0 : 1);
		return 1;
	}
}
