// Runs the game from the splash through a script of input lines (see README): dotnet run --project host -- SCRIPT [--data DIR]
using System;
using System.IO;

namespace Host
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				System.Console.Error.WriteLine("usage: Host SCRIPT [--data DIR]");
				return 2;
			}
			int dataArg = Array.IndexOf(args, "--data");
			string data = dataArg >= 0 ? args[dataArg + 1] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "com.rollingball.dancingball");
			GameHost.Start(data);
			foreach (string line in File.ReadAllLines(args[0]))
			{
				if (!line.StartsWith("#") && line.Trim().Length > 0) System.Console.WriteLine("> " + line);
				string output = GameHost.Run(line);
				if (output != null) System.Console.WriteLine(output);
				if (UnityEngine.Application.quitRequested) break;
			}
			return 0;
		}
	}
}
