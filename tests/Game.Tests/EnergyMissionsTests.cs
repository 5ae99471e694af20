/*
 * Drives whole game runs and checks the energy balls and the missions through printed values and
 * board texts. Several tests keep one data folder across runs, so what a run saves (often a time
 * written by its last line) is what the next run starts from. Time-based cases write a saved time
 * relative to Now() as the run's last step and let the next start compute from it. Mission tests
 * read each mission's frame index and level from the printed lines with Find and LevelOf. They
 * then press the frame or set the counter by that index.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	public class EnergyMissionsTests
	{
		/// <summary>
		/// Five single-ball spends. Two of them take the start energy of 15 down to 5.
		/// </summary>
		static readonly string[] spend5 = Enumerable.Repeat("press EnergyManager.DecreaseEnergy", 5).ToArray();
		// the play code's counter calls for every global mission type, enough to finish each
		static readonly string[] globalCounters = new[] { "turn", "brick", "tapPerfect", "tabBad", "tapGood", "jump", "teleport" }
			.Select(c => "press MissionsManager.AddMissionCounter " + c + " 10000").ToArray();

		// the device clock that the game reads (seconds since 1970, UTC)
		static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		[Fact]
		public void EnergyStartsFromTheRemoteParameterAndRefillsByTimeAcrossARestart()
		{
			// One data folder shared by the three runs: each run's last SetInt changes what the
			// next start reads.
			string data = GameRun.NewData();
			string first = GameRun.Run(data, GameRun.Script("wait 8", "print EnergyManager.CurrentEnergy", spend5,
				"press GameManager.ShowEnergyPanel false", "wait 1", "show",
				// the game stays closed for 250 s: the saved time of the next ball is that much earlier
				"press GameDataManager.SetInt nextEnergyIncreaseTime " + (Now() + 120 - 250)));
			// The first print comes before any spend, so 15 is the start energy; after spend5 the
			// board shows 10 of 15.
			Assert.Contains("EnergyManager.CurrentEnergy = 15", first);
			Assert.Contains("energy/EnergyCountTxt: 10/15", first);
			// The timer to the next ball is shown as minutes and seconds, either 01 or 02 minutes
			// depending on how long the run took.
			Assert.Matches(@"Filling/TimeToNextEnergyTxt: 0[12]:\d\d", first);

			// 250 s with a 120 s interval: the balls due at 120 and 240 s, the next one at 360 - 250 = 110 s
			string second = GameRun.Run(data, "wait 8", "print EnergyManager.CurrentEnergy", "press GameManager.ShowEnergyPanel false", "wait 1", "show",
				"press GameDataManager.SetInt nextEnergyIncreaseTime 0");
			// Worked from the saved time: the next ball was due 120 s after closing, so after 250
			// s two balls came in and 10 + 2 = 12. The timer shows the remaining 110 s (01:50) or
			// a little less after the run's waits.
			Assert.Contains("EnergyManager.CurrentEnergy = 12", second);
			Assert.Matches(@"Filling/TimeToNextEnergyTxt: 01:(4\d|50)", second);

			// a long time: filled up to the start energy and no more
			string third = GameRun.Run(data, "wait 8", "print EnergyManager.CurrentEnergy", "print EnergyManager.currentState");
			// The second run wrote 0 as the next ball's time, so the third start sees a very long
			// gap and stops at 15, not above it.
			Assert.Contains("EnergyManager.CurrentEnergy = 15", third);
			Assert.Contains("EnergyManager.currentState = fullEnergy", third);
			Assert.DoesNotContain("Exception", first + second + third);
		}

		[Fact]
		public void RefillForDiamondsIsRefusedWithoutEnoughDiamonds()
		{
			// Two spend5 blocks leave 5 balls; the first purchase is tried with no diamonds, then
			// RedeemDiamonds adds 7500 before the second.
			string data = GameRun.NewData();
			string output = GameRun.Run(data, GameRun.Script("wait 8", spend5, spend5,
				"press GameManager.ShowEnergyPanel false", "wait 1", "show",
				"press EnergyManager.AddEnergyBuy5For100Diamonds", "print EnergyManager.CurrentEnergy", "press GameManager.BackButton", "wait 1",
				GameRun.RedeemDiamonds(data, 7500),
				"press GameManager.ShowEnergyPanel false", "wait 1", "show",
				"press EnergyManager.AddEnergyBuy5For100Diamonds", "print EnergyManager.CurrentEnergy", "print MissionsBoardController.Diamonds"));
			// Splits on the host's echo of the redeem OK press: parts[0] is everything before the
			// diamonds arrive, parts[1] everything after.
			string[] parts = output.Split("> press RedeemCodePanel.OkButtonClicked");
			Assert.DoesNotContain("BuyForDiamonds/", parts[0]);
			// With no diamonds the buy panel is not shown and the balls stay at 5.
			Assert.Contains("EnergyManager.CurrentEnergy = 5", parts[0]);
			Assert.Contains("BuyForDiamonds/PriceTxt: 100", parts[1]);
			Assert.Contains("BuyForDiamonds/IconTxt: +5", parts[1]);
			// After redeeming, one purchase adds 5 balls for 100 diamonds: 5 + 5 = 10 and 7500 −
			// 100 = 7400.
			Assert.Contains("EnergyManager.CurrentEnergy = 10", parts[1]);
			Assert.Contains("MissionsBoardController.Diamonds = 7400", parts[1]);
		}

		[Fact]
		public void RefillForAVideoFillsTheBalls()
		{
			// Energy is down to 5 before the video. The run waits 2 s of game time for the video
			// to finish before the last show.
			string output = GameRun.Run(null, GameRun.Script("wait 8", spend5, spend5, "press GameManager.ShowEnergyPanel false", "wait 1", "show",
				"press EnergyManager.ShowVideoToRefillEnergy", "wait 2", "show"));
			Assert.Contains("BuyForVideo/IconTxt: +10", output);
			Assert.Contains("VideoWatchedWithSuccess refillEnergy", output);
			// Only the text after the last show is checked, so the panel shown before the video
			// does not count.
			string last = output.Substring(output.LastIndexOf("> show"));
			Assert.Contains("energy/EnergyCountTxt: 15/15", last);
			Assert.Contains("FullEnergy/Txt: FULL", last);
			Assert.DoesNotContain("BuyForVideo/", last);
		}

		[Fact]
		public void NoLevelStartsWithoutEnergy()
		{
			// the last ball spent by a lost run (a run without taps misses the first turn); the start of the next
			// run shows the energy board, then the first time the energy tutorial, whose OK refills the balls
			string output = GameRun.Run(null, GameRun.Script("wait 8", spend5, spend5, Enumerable.Repeat("press EnergyManager.DecreaseEnergy", 4).ToArray(),
				"press LevelManager.StartLevelButtonPressed 0", "wait 6", "press GameManager.StartLevelGameplay", "wait 20",
				"print EnergyManager.CurrentEnergy", "press GameManager.GameRestartCurrentLevel", "wait 6",
				"press GameManager.StartLevelGameplay", "print GameManager.IsPlaying", "show", "wait 1.5", "show",
				"press EnergyTutorialController.OkButton", "print EnergyManager.CurrentEnergy", "press GameManager.StartLevelGameplay", "print GameManager.IsPlaying"));
			// shows[0] is the output before the first show, shows[1] the first show and shows[2]
			// everything after the second show.
			string[] shows = output.Split("> show");
			Assert.Contains("EnergyManager.CurrentEnergy = 0", shows[0]);
			Assert.Contains("GameManager.IsPlaying = False", shows[0]);
			// The newline after energy keeps this from matching the energyTutorial board line.
			Assert.Contains("board: energy\n", shows[1]);
			Assert.Contains("energy/EnergyCountTxt: 0/15", shows[1]);
			Assert.Contains("board: energyTutorial", shows[2]);
			Assert.Contains("energyTutorial/EnergyTxt: 0/15", shows[2]);
			// The prints after the tutorial's OK land in shows[2]: balls back at 15 and gameplay
			// now starts.
			Assert.Contains("EnergyManager.CurrentEnergy = 15", shows[2]);
			Assert.Contains("GameManager.IsPlaying = True", shows[2]);
		}

		[Fact]
		public void InfiniteEnergyFor24hSpendsNoBallAndLastsOverARestartUntilItsEnd()
		{
			string data = GameRun.NewData();
			// The 24 h refill is pressed from the settings, then one ball is spent to check that
			// the infinite state takes none.
			string first = GameRun.Run(data, "wait 8", "press GameManager.ShowSettings", "press Settings.AddFullEnergy24h", "wait 2",
				"press GameManager.ShowEnergyPanel false", "wait 1", "show",
				"press EnergyManager.DecreaseEnergy", "print EnergyManager.CurrentEnergy");
			Assert.Contains("Infinite/Txt: INFINITE", first);
			Assert.DoesNotContain("FullEnergy/", first);
			Assert.Contains("EnergyManager.CurrentEnergy = 15", first);
			// A start time 86400 − 5 s ago puts the end of the 24 h five seconds after the second
			// run saves it. It is written as that run's last line, after its print still reports
			// infinite24h.
			long started = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 86400 + 5;
			Assert.Contains("EnergyManager.currentState = infinite24h", GameRun.Run(data, "wait 8", "print EnergyManager.currentState",
				"press GameDataManager.SetInt startEnergyInfinite24hTime " + started));
			// The third run waits 8 + 5 = 13 s before printing, so the saved 24 h has ended by
			// then and the state is back to fullEnergy.
			Assert.Contains("EnergyManager.currentState = fullEnergy", GameRun.Run(data, "wait 8", "wait 5", "print EnergyManager.currentState"));
		}

		// The missions of a saved set: their types and levels by frame index.
		static readonly string[] printMissions = Enumerable.Range(0, 4).SelectMany(i => new[] { "print MissionsManager.currentActiveMissions." + i + ".type",
			"print MissionsManager.currentActiveMissions." + i + ".levelID" }).ToArray();

		/// <summary>
		/// Reads the frame index, a single digit, of the first printed mission of the given type.
		/// If no mission of that type was printed, the empty group makes int.Parse throw.
		/// </summary>
		static int Find(string output, string type)
		{
			return int.Parse(Regex.Match(output, @"currentActiveMissions\.(\d)\.type = " + type).Groups[1].Value);
		}

		/// <summary>
		/// Reads the level printed for one mission frame; the pattern also accepts a negative
		/// level.
		/// </summary>
		static int LevelOf(string output, int mission)
		{
			return int.Parse(Regex.Match(output, @"currentActiveMissions\." + mission + @"\.levelID = (-?\d+)").Groups[1].Value);
		}

		[Fact]
		public void MissionsShownThenABallSpentAndAMissionCompletedInPlayAndCollected()
		{
			string data = GameRun.NewData();
			string first = GameRun.Run(data, GameRun.Script("wait 8", "press GameManager.ShowMissionsPanel", "wait 1", "show", printMissions));
			// All four mission frames show a description on the first missions board.
			Assert.Equal(4, Regex.Matches(first, "TxtDexcription: ").Count);
			Assert.Matches("TxtDexcription: Get to 20% in \"(Desert|Cave)\"\n +MissionFrame(\\(Clone\\))?/TxtProgress: 0/20", first);
			Assert.Matches("MissionsTime/Txt: TIME LEFT <color=#ffff00ff>(30:00|29:5\\d)</color>", first);

			// the first start draws "get to 20% in" an unlocked level; a run without taps gets to 31%, past the 20% diamond
			int mission = Find(first, "Finish_Level_X_for_at_least_Y_percent"), level = LevelOf(first, mission);
			// The run starts the level of the drawn 20% mission and waits 20 s without tapping,
			// which ends the run.
			string play = GameRun.Run(data, "wait 8", "press LevelManager.StartLevelButtonPressed " + level, "wait 6", "press GameManager.StartLevelGameplay",
				"wait 20", "show", "print EnergyManager.CurrentEnergy", "print MissionsManager.UncollectedMissionsCount",
				"press MissionsBoardController.gameOverMissionFrames." + mission + ".OnClick",
				"print MissionsManager.UncollectedMissionsCount", "print MissionsBoardController.Diamonds", "print MissionsManager.ExperiencePoints");
			Assert.Contains("ShowGameplayNotification Finish_Level_X_for_at_least_Y_percent", play);
			Assert.Contains("board: gameOver", play);
			Assert.Contains("TxtProgress: 20/20\n  Finished/Txt: COLLECT", play);
			// One ball is spent by the run, 15 − 1 = 14.
			Assert.Contains("EnergyManager.CurrentEnergy = 14", play);
			Assert.Contains("MissionsManager.UncollectedMissionsCount = 1", play);
			// Pressing the mission's frame on the game-over board collects it: the uncollected
			// count drops from 1 to 0 and the reward is paid.
			Assert.Contains("MissionsManager.UncollectedMissionsCount = 0", play);
			Assert.Contains("MissionsBoardController.Diamonds = 50", play);
			Assert.Contains("MissionsManager.ExperiencePoints = 100", play);
		}

		[Fact]
		public void TheChestWhenAllMissionsAreDoneThenTheNotificationPrompt()
		{
			string data = GameRun.NewData();
			string first = GameRun.Run(data, GameRun.Script("wait 8", printMissions));
			// The set is read in a first run so that the second can press the combo frame and
			// start the finish mission's level by index.
			int finish = Find(first, "Finish_Level_X_for_at_least_Y_percent"), combo = Find(first, "Make_at_least_combo_Y_in_level_X");
			// The counter calls finish every global mission, the combo mission is skipped by a
			// video and the run finishes the 20% mission, so all four are done.
			string output = GameRun.Run(data, GameRun.Script("wait 8", globalCounters,
				"press MissionsBoardController.missionFrames." + combo + ".OnSkipVideoClick", "wait 2",
				"press LevelManager.StartLevelButtonPressed " + LevelOf(first, finish), "wait 6", "press GameManager.StartLevelGameplay", "wait 20",
				"print MissionsManager.WaitingForOpenChest", "press GameManager.ShowMissionsPanel", "wait 2", "show",
				"press MissionsBoardController.StartOpenChestAnim", "wait 6", "show",
				"print MissionsBoardController.Diamonds", "print MissionsManager.PlayerLevel",
				"press MissionsBoardController.RegisterLocalNotificationYES", "wait 1", "show"));
			string[] shows = output.Split("> show");
			Assert.Contains("MissionsManager.WaitingForOpenChest = True", shows[0]);
			Assert.Contains("OpenChest/Txt: OPEN CHEST", shows[1]);
			// Three frames offer COLLECT; the skipped mission has no reward to collect.
			Assert.Equal(3, Regex.Matches(shows[1], "Finished/Txt: COLLECT").Count);
			// the 20% diamond, three rewards of 25 and the chest's 100 diamonds; 400 exp is a level up
			Assert.Contains("board: registerLocalNotifications", shows[2]);
			Assert.Contains("MissionsBoardController.Diamonds = 200", shows[2]);
			Assert.Contains("MissionsManager.PlayerLevel = 2", shows[2]);
			Assert.Contains("RegisterPush", shows[2]);
			Assert.Contains("board: missions", shows[3]);
			// After the chest all three collectable missions read COLLECTED and the chest button
			// is gone.
			Assert.Equal(3, Regex.Matches(shows[3], "Collected/Txt: COLLECTED").Count);
			Assert.DoesNotContain("OPEN CHEST", shows[3]);
			Assert.Matches("ToNewMissionsTime/Txt: New missions in <color=#ffff00ff>(30:00|29:\\d\\d)</color>", shows[3]);
		}

		[Fact]
		public void MissionCountersKeepToTheirLevelAndTheirTrigger()
		{
			// both unlocked levels finished: the next set asks for exactly 3 crowns in one and a combo in the other
			string data = GameRun.NewData();
			// Both levels at 100% progress and a next change time of 0 make the second start draw
			// a new set from finished levels.
			GameRun.Run(data, "wait 8", "press GameDataManager.SetIntPerLevelPrefs progress 0 100", "press GameDataManager.SetIntPerLevelPrefs progress 1 100",
				"press GameDataManager.SetInt nextMissionsChangeTime 0");
			string second = GameRun.Run(data, GameRun.Script("wait 8", printMissions));
			int crowns = Find(second, "Get_exctatly_X_crowns_in_level_Y"), combo = Find(second, "Make_at_least_combo_Y_in_level_X");
			Assert.NotEqual(LevelOf(second, crowns), LevelOf(second, combo));
			// The run plays in the crowns mission's level, so only that level's counters may move.
			string output = GameRun.Run(data, "wait 8", "press LevelManager.StartLevelButtonPressed " + LevelOf(second, crowns), "wait 6",
				"press MissionsManager.SetMissionCounter combo 1000", "print MissionsManager.currentActiveMissions." + combo + ".counter",
				"press MissionsManager.SetMissionCounter crowns 2", "print MissionsManager.currentActiveMissions." + crowns + ".isDone",
				"press MissionsManager.SetMissionCounter crowns 4", "print MissionsManager.currentActiveMissions." + crowns + ".isDone",
				"press MissionsManager.SetMissionCounter crowns 3", "print MissionsManager.currentActiveMissions." + crowns + ".isDone");
			// the other level's combo mission does not count this level's combo
			Assert.Contains("currentActiveMissions." + combo + ".counter = 0", output);
			// The three isDone prints in order. Exactly 3 crowns is needed: 2 and 4 leave it
			// undone, 3 completes it.
			Assert.Equal(new[] { "False", "False", "True" }, Regex.Matches(output, "currentActiveMissions." + crowns + @".isDone = (\w+)").Select(m => m.Groups[1].Value));
		}

		[Fact]
		public void AMissionSkippedByAVideoOncePerSet()
		{
			string data = GameRun.NewData();
			// Two skips are tried in one set. Only the first, on frame 3, may play the video.
			string output = GameRun.Run(data, "wait 8", "press GameManager.ShowMissionsPanel", "wait 1",
				"press MissionsBoardController.missionFrames.3.OnSkipVideoClick", "wait 2",
				"press MissionsBoardController.missionFrames.2.OnSkipVideoClick", "wait 2",
				"print MissionsManager.currentActiveMissions.3.isSkipped", "print MissionsManager.currentActiveMissions.2.isSkipped",
				"print MissionsManager.DoneMissionsCount", "print MissionsBoardController.Diamonds", "show",
				"press GameDataManager.SetInt nextMissionsChangeTime 0");
			// Assert.Single proves the second skip never played a video.
			Assert.Single(Regex.Matches(output, "VideoWatchedWithSuccess unlockMission"));
			Assert.Contains("currentActiveMissions.3.isSkipped = True", output);
			Assert.Contains("currentActiveMissions.2.isSkipped = False", output);
			// The skip counts as one done mission but pays no diamonds.
			Assert.Contains("MissionsManager.DoneMissionsCount = 1", output);
			Assert.Contains("MissionsBoardController.Diamonds = 0", output);
			Assert.Contains("Skipped/Txt: SKIPPED", output);
			// After the skip no frame in the last show offers a skip video.
			Assert.DoesNotContain("SkipVideo/Txt", output.Substring(output.LastIndexOf("> show")));

			// the next set may skip one again
			string next = GameRun.Run(data, "wait 8", "press MissionsBoardController.missionFrames.2.OnSkipVideoClick", "wait 2",
				"print MissionsManager.currentActiveMissions.2.isSkipped");
			Assert.Contains("currentActiveMissions.2.isSkipped = True", next);
		}

		[Fact]
		public void NewMissionsAfterTheirIntervalAcrossARestart()
		{
			string data = GameRun.NewData();
			// The counters finish missions without collecting them, then the change time is set
			// one second in the past for the next start.
			string first = GameRun.Run(data, GameRun.Script("wait 8", globalCounters, "print MissionsBoardController.Diamonds",
				"press GameDataManager.SetInt nextMissionsChangeTime " + (Now() - 1)));
			string second = GameRun.Run(data, "wait 8", "press GameManager.ShowMissionsPanel", "wait 1", "show", "print MissionsBoardController.Diamonds");
			Assert.Contains("MissionsBoardController.Diamonds = 0", first);
			// a done mission left uncollected is paid when the set changes; the next set has 60 min
			Assert.Contains("MissionsBoardController.Diamonds = 50", second);
			// The new set is not done yet, so no frame offers COLLECT.
			Assert.DoesNotContain("COLLECT", second);
			Assert.Matches("MissionsTime/Txt: TIME LEFT <color=#ffff00ff>(01:00:00|59:5\\d)</color>", second);
			// the notification of the next set, 60 min from now on the device clock
			Match scheduled = Regex.Match(second, @"ScheduleGameNotification at ([\d: -]+): New missions available");
			// The printed time is parsed as local time and compared with the local clock; it must
			// fall 59 to 60 minutes ahead.
			Assert.InRange(DateTime.Parse(scheduled.Groups[1].Value) - DateTime.Now, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(60));
		}
	}
}
