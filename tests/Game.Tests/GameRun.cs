// Runs the game as its start does (the host program, a process of its own, so each run begins with
// fresh state as on a device) with a script of input lines, and returns what it printed.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

// One game at a time: the runs share this machine's time-server port.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Each Run is a separate "dotnet Host.dll" process given a script file and a data folder. Its
	/// output is all of stdout followed by all of stderr.
	/// </summary>
	public static class GameRun
	{
		// The taps on the beat of Level 1 (Desert, Levels/Level1.txt at 120 BPM), from the press of GameManager.StartLevelGameplay.
		public static readonly string[] Level1Beats = Taps(3.975, 0.9667, 0.9667, 1.2, 0.9667, 0.9667, 0.9667, 0.7333, 1.2);

		// A tap after each wait (seconds of game time).
		public static string[] Taps(params double[] waits)
		{
			var lines = new System.Collections.Generic.List<string>();
			// InvariantCulture writes the wait with a dot, as in "wait 3.975", whatever culture
			// the test machine uses.
			foreach (double wait in waits) lines.AddRange(new[] { "wait " + wait.ToString(System.Globalization.CultureInfo.InvariantCulture), "tap" });
			return lines.ToArray();
		}

		// Script lines, and arrays of them, in one script.
		public static string[] Script(params object[] lines)
		{
			// A string[] element is flattened into the script. Any other element is cast to
			// string, so passing another type throws InvalidCastException.
			return lines.SelectMany(l => l as string[] ?? new[] { (string)l }).ToArray();
		}

		// Diamonds as the game gives them without a purchase: a redeem code, written into the redeem server's records in
		// data; the lines redeem it from the level select and come back to it.
		public static string[] RedeemDiamonds(string data, int diamonds)
		{
			// Nine zeros, one per level. Every per-level array in the record below has nine
			// entries, as in the redeem test's record.
			string none = "[" + string.Join(",", Enumerable.Repeat("0", 9)) + "]";
			// The code's profile lists every field of a redeem record, and only the diamond count
			// is non-zero.
			File.WriteAllText(Path.Combine(data, "PMRewardForCode.json"), "{\"DIAMONDS\": {\"profile\": {\"diamonds\": " + diamonds +
				", \"levelUnlocked\": [" + string.Join(",", Enumerable.Repeat("false", 9)) + "], \"progress\": " + none + ", \"progressDarkMode\": " + none +
				", \"combo\": " + none + ", \"comboDarkMode\": " + none + ", \"notes\": " + none + ", \"notesDarkMode\": " + none +
				", \"unlockedBalls\": [], \"unlockedHats\": [], \"playerLevel\": 0, \"unlimitedLives\": false}}}");
			// These lines open settings, open the redeem panel, type the code, confirm, then press
			// back twice to return to level select.
			return new[] { "press GameManager.ShowSettings", "press RedeemCodePanel.Show", "press InputField.set_text DIAMONDS",
				"press RedeemCodePanel.OkButtonClicked", "wait 0.5", "press GameManager.BackButton", "wait 1.1", "press GameManager.BackButton", "wait 1" };
		}

		// An empty data folder: the game's first start.
		public static string FirstStartData()
		{
			// A new GUID on each call means no two runs share a folder. The folder is not created
			// here.
			return Path.Combine(Path.GetTempPath(), "dancingball-tests", Guid.NewGuid().ToString("N"));
		}

		// A player's data after the first start: Prelude's video tutorial seen and closed (the run ends before
		// Prelude loads), so that the game starts on the level select.
		public static string NewData()
		{
			string data = FirstStartData();
			// Two ButtonClicked presses close the video tutorial, which has two panels (Panel0 and
			// Panel1 in the first-start test).
			Run(data, "wait 8", "press VideoTutorialController.ButtonClicked", "wait 1", "press VideoTutorialController.ButtonClicked");
			return data;
		}

		// Starts the game with the saved data in data (a new folder when null) and runs the script.
		public static string Run(string data, params string[] script)
		{
			string file = Path.GetTempFileName();
			File.WriteAllLines(file, script);
			var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
			// A null data folder means a NewData run first, so such a Run starts two processes.
			// ArgumentList passes each path as one argument, even with spaces.
			foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), file, "--data", data ?? NewData() })
				start.ArgumentList.Add(arg);
			using (Process host = Process.Start(start))
			{
				// The order between stdout and stderr lines is not kept, so the tests only look
				// for text anywhere in the output.
				string output = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
				host.WaitForExit();
				// The script is deleted only after the host exits, because the host reads it by
				// path.
				File.Delete(file);
				return output;
			}
		}
	}
}
