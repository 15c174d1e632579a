// The start: `Player [--server URL] [--frames N]`. --server stores URL under the client's own
// PlayerPrefs key NebulaURI, the address of the game's server, and under the SDK's server setting.
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int maxFrames = 3000;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--server")
			{
				PlayerPrefs.SetString("NebulaURI", args[i + 1]);
				PlayerPrefs.SetString(SeldeVik.Server.SERVER_ADDRESS_KEY, args[i + 1]);
				PlayerPrefs.Save();
			}
			else if (args[i] == "--frames")
			{
				maxFrames = int.Parse(args[i + 1]);
			}
		}

		// The player runs in real time, as the engine's does, so that network answers arrive
		// within the frames they would.
		EngineLoop.PaceToRealTime = true;
		BootResult result = Boot.Run(maxFrames);
		Console.WriteLine(result.Message);
		EngineLoop.Quit();
		// The process ends with the player, as the engine's does, whatever threads the game left.
		Environment.Exit(result.Succeeded ? 0 : 1);
		return 1;
	}
}
