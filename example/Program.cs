using System;
using System.Collections.Concurrent;
using System.Threading;
using GameServer;

namespace Example
{
	// The start: the game scene on the engine stand-in, against the game's server (its stand-in unless --server URL is given).
	// Reads a player's actions from standard input, one a line, and prints what is on screen after each.
	public static class Program
	{
		public static int Main(string[] args)
		{
			string url = null, prefs = "game.prefs";
			var settings = new ServerSettings();
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--server") url = args[i + 1];
				else if (args[i] == "--prefs") prefs = args[i + 1];
				else if (args[i] == "--first-draw") settings.FirstDrawDelaySeconds = int.Parse(args[i + 1]);
				else if (args[i] == "--sphere-interval") settings.SphereIntervalSeconds = int.Parse(args[i + 1]);
				else if (args[i] == "--port") settings.Port = int.Parse(args[i + 1]);
				else if (args[i] == "--result") settings.FixedResult = Array.ConvertAll(args[i + 1].Split(','), int.Parse);
			}
			StandInServer server = null;
			if (url == null)
			{
				server = new StandInServer(settings);
				server.Start();
				url = server.Url;
			}
			Console.WriteLine("Serveur : " + url);
			if (Array.IndexOf(args, "--serve") >= 0)
			{
				Console.ReadLine();
				server.Dispose();
				return 0;
			}

			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			var host = new GameHost(url, prefs);
			host.Start();
			while (!lines.IsCompleted)
			{
				if (!lines.TryTake(out string action))
				{
					host.Run(GameHost.FrameTime);
					continue;
				}
				Console.WriteLine("> " + action);
				if (!host.Do(action)) break;
				Console.Write(GameHost.Screen());
			}
			server?.Dispose();
			return 0;
		}
	}
}
