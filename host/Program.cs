using System;
using System.IO;

/// <summary>
/// Starts the game in the boot scene and plays input lines from standard input, one command a
/// line (README). The argument names the data folder; game/ in the current folder by default.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		GameHost host = new GameHost(args.Length > 0 ? args[0] : "game");
		host.Start(args.Length > 1 ? args[1] : "Initialize");
		string line;
		while (!host.Finished && (line = Console.ReadLine()) != null)
		{
			Console.Write(host.Run(line));
		}
		return 0;
	}
}
