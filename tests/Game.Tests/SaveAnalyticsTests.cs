/*
 * Each test drives the game with a GameRun script of wait, press, print and show commands and
 * asserts on the text the run returns. Persistence tests make one folder with GameRun.NewData and
 * start the game on it twice, so the second start reads what the first saved; the cloud copy sits
 * beside it as CloudSave.json, which ReadCloud parses and one test rewrites between runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	// Save data and its cloud copy, analytics events, the debug console and local notifications.
	public class SaveAnalyticsTests
	{
		/// <summary>
		/// Eight seconds take a start past the splash: PluginTests sees only the Loading scene at
		/// four seconds and Main at eight.
		/// </summary>
		const string Menu = "wait 8";

		/// <summary>
		/// Parses the cloud copy as a flat map of string to string, so numbers come back as text
		/// such as "7500"; a missing file makes File.ReadAllText throw and fails the test.
		/// </summary>
		static Dictionary<string, string> ReadCloud(string data)
		{
			return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(data, "CloudSave.json")));
		}

		[Fact]
		public void SaveSurvivesARestart()
		{
			string data = GameRun.NewData();
			string first = GameRun.Run(data, GameRun.Script(Menu, GameRun.RedeemDiamonds(data, 7500), "press GameManager.ShowSettings", "press Settings.UnlockAllLevels",
				"print MissionsManager.Instance.missionBoardController.Diamonds"));
			Assert.Contains("Diamonds = 7500", first);

			// the third level (Cave) is locked on a new device
			string second = GameRun.Run(data, Menu, "print MissionsManager.Instance.missionBoardController.Diamonds",
				"press LevelSelectBoardController.NextLevelButton", "press LevelSelectBoardController.NextLevelButton", "show",
				"print LevelSelectBoardController.lockedObject.activeSelf");
			// The second run only reads back: the diamonds come from the save, and with the unlock
			// saved the third level's locked cover stays hidden.
			Assert.Contains("Diamonds = 7500", second);
			Assert.Contains("levelNameTxt: Cave", second);
			Assert.Contains("lockedObject.activeSelf = False", second);
			Assert.DoesNotContain("Exception", first + second);
			// the cloud copy holds the same values
			Dictionary<string, string> cloud = ReadCloud(data);
			// Values are stored as text, and per-level entries put the level's number after the
			// name, as in levelUnlocked1 here and progress2 in the next test.
			Assert.Equal("7500", cloud["diamonds"]);
			Assert.Equal("1", cloud["levelUnlocked1"]);
		}

		[Fact]
		public void CloudCopyMergesAsTheLargerNumber()
		{
			string data = GameRun.NewData();
			GameRun.Run(data, GameRun.Script(Menu, GameRun.RedeemDiamonds(data, 7500)));

			// another device got further in a level and spent its diamonds
			Dictionary<string, string> cloud = ReadCloud(data);
			// The cloud's progress is raised above the device's and its diamonds lowered below
			// 7500, so a larger-wins merge must take one value from each side.
			cloud["progress2"] = "70";
			cloud["diamonds"] = "100";
			File.WriteAllText(Path.Combine(data, "CloudSave.json"), JsonSerializer.Serialize(cloud));

			string output = GameRun.Run(data, Menu, "show", "print MissionsManager.Instance.missionBoardController.Diamonds");
			Assert.Contains("levelProgressTxt: 70%", output);
			Assert.Contains("Diamonds = 7500", output);
		}

		[Fact]
		public void MenuEventsCarryTheGamesValues()
		{
			// Opening the energy panel, watching the refill video and buying a diamond pack each
			// log an event; the product id mediumDiamondsPack is reported as medium_diamond_pack.
			string output = GameRun.Run(null, Menu, "press GameManager.ShowEnergyPanel false", "press PluginsBinding.ShowVideo refillEnergy 0", "wait 1",
				"press GameManager.BackButton", "press PluginsBinding.BuyProduct mediumDiamondsPack");
			Assert.Contains("[infoc] InterfaceClickLives", output);
			Assert.Contains("[infoc] Ads: scene=get_free_hp, type=empty, action=succes_show, isVideo=True", output);
			Assert.Contains("[infoc] Purchase: item=medium_diamond_pack, action=fail", output);
		}

		/// <summary>
		/// LevelManager's start button with index 0 starts Desert, which the LevelData event logs
		/// as levelID=0, though level select lists Desert second.
		/// </summary>
		static readonly string[] StartDesert = { Menu, "press LevelManager.StartLevelButtonPressed 0", "wait 4", "press GameManager.StartLevelGameplay" };

		[Fact]
		public void ALostRunReportsItsPercentCauseAndRetriesAndTheRestartStartsTheDecorAgain()
		{
			// no tap: the ball falls at the first turn
			string output = GameRun.Run(null, StartDesert.Concat(new[] { "wait 6", "print ExponeaManager.endLevelParameters.deathCause",
				"print ExponeaManager.endLevelParameters.levelResult", "press GameManager.GameRestartCurrentLevel", "wait 4",
				"print SceneElementsEventsController.sceneElementTab.Count", "print SceneElementsEventsController.sceneElementTab.2.gameObject.activeSelf",
				"print RenderSettings.fogStartDistance",
				"press GameManager.StartLevelGameplay", "print ExponeaManager.startLevelParameters.startCause", "wait 6",
				"print ExponeaManager.startLevelParameters.losses_before" }).ToArray());
			// The first loss logs progress 31 and retryAmount 0; after the restart the same event
			// comes with retryAmount 1, and losses_before is read six seconds into the retry.
			Assert.Contains("[infoc] LevelData: levelID=0, levelName=Desert, difficulty=normal, playerLevel=1, ballName=Classic Ball, hatName=No Hat, progress=31, maxCombo=0, crowns=0, retryAmount=0", output);
			Assert.Contains("deathCause = missed_turn", output);
			Assert.Contains("levelResult = loss", output);
			// the restart is a retry: counted per level and difficulty
			Assert.Contains("startCause = retry", output);
			Assert.Contains("progress=31, maxCombo=0, crowns=0, retryAmount=1", output);
			Assert.Contains("losses_before = 2", output);
			// the restart forgets the old decor elements (Desert's cactus under the sand again) and the changed fog
			Assert.Contains("sceneElementTab.Count = 10", output);
			Assert.Contains("sceneElementTab.2.gameObject.activeSelf = False", output);
			Assert.Contains("RenderSettings.fogStartDistance = 60", output);
		}

		[Fact]
		public void AWonRunCountsItsTapsAndReportsTheFirstCompletedLevel()
		{
			// Level1Beats are the nine taps of a perfect run, so every tap counts as perfect and
			// one of them is the jump; the level's pick-ups log 25 produced diamonds.
			string output = GameRun.Run(null, StartDesert.Concat(GameRun.Level1Beats).Concat(new[] { "wait 5",
				"print ExponeaManager.endLevelParameters.deathCause", "print ExponeaManager.endLevelParameters.perfectTaps",
				"print ExponeaManager.endLevelParameters.perfectTapsJump", "print ExponeaManager.endLevelParameters.tapsTotalCount" }).ToArray());
			Assert.Contains("progress=100, maxCombo=9, crowns=3", output);
			Assert.Contains("deathCause = level_completed", output);
			Assert.Contains("perfectTaps = 9", output);
			Assert.Contains("perfectTapsJump = 1", output);
			Assert.Contains("tapsTotalCount = 9", output);
			Assert.Single(Regex.Matches(output, @"\[AppsFlyer\] af_tutorial_completion: af_success=True, af_content=one level completed"));
			Assert.Contains("[infoc] CurrencyCirculation: action=produce, amount=25, produceSource=diamond_in_level", output);
		}

		[Fact]
		public void ConsoleKeepsEachLogLine()
		{
			string output = GameRun.Run(null, Menu, "print Console.messageStorage.Count", "press Settings.SwitchMusic", "print Console.messageStorage.Count");
			// The counts are taken in print order; between the two prints the music switch must
			// add exactly one stored line.
			string[] counts = Regex.Matches(output, @"messageStorage.Count = (\d+)").Select(m => m.Groups[1].Value).ToArray();
			Assert.Equal(int.Parse(counts[0]) + 1, int.Parse(counts[1]));
		}

		[Fact]
		public void NotificationIsRescheduledAtTheSavedMissionsTime()
		{
			string data = GameRun.NewData();
			string first = GameRun.Run(data, Menu, "press MissionsBoardController.RegisterLocalNotificationYES");
			string second = GameRun.Run(data, Menu);
			// the time is the saved one (to the second: "now" has a fraction of a second that the notification keeps)
			const string Scheduled = @"ClearGameNotifications\n.*ScheduleGameNotification at (\S+ \S+): New missions available!";
			System.DateTime firstTime = System.DateTime.Parse(Regex.Match(first, Scheduled).Groups[1].Value);
			System.DateTime secondTime = System.DateTime.Parse(Regex.Match(second, Scheduled).Groups[1].Value);
			// Both times are parsed in the current culture; up to one second either way is
			// allowed, and the first time must lie over a minute ahead of now.
			Assert.InRange((secondTime - firstTime).TotalSeconds, -1, 1);
			Assert.True(firstTime > System.DateTime.Now.AddMinutes(1));
			Assert.Contains("[PM] [EditorPluginManager] RegisterPush", first);
		}
	}
}
