using System.Linq;
using Xunit;

namespace Game.Tests
{
	// Playing the levels of src/Resources/Scenes through level select, with taps on the beat
	// (the steps of Levels/Level1.txt and Level2.txt at the levels' BPM).
	public class LevelTests
	{
		static readonly string[] level1Beats = GameRun.Level1Beats;

		// Chooses the level in level select (its place on the list) and plays it with the taps.
		static string[] Play(int index, string[] taps)
		{
			// "wait 8" reaches level select (by 8 s Main is loaded). Index counts NextLevelButton
			// presses from the first entry, Prelude, so 1 is Desert. "wait 5" after the taps lets
			// the level end before "show".
			return new[] { "wait 8" }.Concat(Enumerable.Repeat("press LevelSelectBoardController.NextLevelButton", index))
				.Concat(new[] { "press LevelSelectBoardController.StartButton", "wait 4", "press GameManager.StartLevelGameplay" })
				.Concat(taps).Concat(new[] { "wait 5", "show", "print GameManager.levelWin", "print EnergyManager.CurrentEnergy" }).ToArray();
		}

		[Fact]
		public void AWinUnlocksTheNextLevelAndPlaysIt()
		{
			// After the win, GamePlayNextLevel returns to level select on the next level, and
			// StartButton there loads Level2 (Cave).
			string output = GameRun.Run(null, Play(1, level1Beats).Concat(new[] { "print MissionsBoardController.Diamonds",
				"print SceneDiamondsRewardManager.diamonds.0.gameObject.activeSelf", "press GameManager.GamePlayNextLevel", "wait 2",
				"press LevelSelectBoardController.StartButton", "wait 4",
				"print LevelManager.currentLevelInfo.levelName", "print GameHost.loadedScenes" }).ToArray());
			// A won run leaves energy at 15. The lost run below ends at 14.
			Assert.Contains("EnergyManager.CurrentEnergy = 15\n", output);
			Assert.Contains("gameoverProgressTxt: 100%", output);
			Assert.Contains("GameManager.levelWin = True", output);
			// each tap on the beat is perfect
			Assert.Contains("longestCombo: PERFECT COMBO x 9", output);
			// the four diamonds on the path (the 20% one taken too), the three crowns' and the perfect combo's
			Assert.Contains("MissionsBoardController.Diamonds = 300", output);
			// An inactive diamond 0 means the ball took the first diamond on the path.
			Assert.Contains("diamonds.0.gameObject.activeSelf = False", output);
			Assert.Contains("LevelManager.currentLevelInfo.levelName = Cave", output);
			// The trailing "\n" makes the match exact, so Level2 is the only level scene loaded
			// next to Main.
			Assert.Contains("GameHost.loadedScenes = Main,Level2\n", output);
		}

		[Fact]
		public void ALockedLevelDoesNotStartAndAnUnlockedOneDoes()
		{
			// Two presses land on Cave, which is locked for a new player, so StartButton loads
			// nothing and stays on level select. PreviousLevelButton then goes back to Desert.
			string output = GameRun.Run(null, "wait 8", "press LevelSelectBoardController.NextLevelButton", "press LevelSelectBoardController.NextLevelButton",
				"press LevelSelectBoardController.StartButton", "wait 4", "print GameHost.loadedScenes", "print BoardManager.currentBoard",
				"press LevelSelectBoardController.PreviousLevelButton", "press LevelSelectBoardController.StartButton", "wait 4", "print GameHost.loadedScenes");
			Assert.Contains("GameHost.loadedScenes = Main\n", output);
			Assert.Contains("BoardManager.currentBoard = levelSelect\n", output);
			Assert.Contains("GameHost.loadedScenes = Main,Level1\n", output);
		}

		[Fact]
		public void AMissedTapEndsTheRunAtThePercentReachedAndSavesTheBest()
		{
			string data = GameRun.NewData();
			// Take(4) is two taps, because each tap is a wait line and a tap line, and Skip(8)
			// drops four taps. In their place, one tap after 2.2 s replaces beats three and four,
			// which were 0.9667 + 1.2 = 2.1667 s apart. The run misses and ends at 46%.
			string[] missedJump = level1Beats.Take(4).Concat(GameRun.Taps(2.2)).Concat(level1Beats.Skip(8)).ToArray();
			// the missions buttons slide away for the chest, back to rest (RefreshBoard), then away again to their end
			string output = GameRun.Run(data, Play(1, missedJump).Concat(new[] { "press GameOverBoard.ShowOpenChestAnim", "wait 3",
				"press GameOverBoard.RefreshBoard", "wait 3", "press GameOverBoard.ShowOpenChestAnim", "wait 3",
				"print GameOverBoard.missionsButtonsParent.localPosition.x" }).ToArray());
			Assert.Contains("GameOverBoard.missionsButtonsParent.localPosition.x = 2000\n", output);
			Assert.Contains("GameManager.levelWin = False", output);
			Assert.Contains("gameoverProgressTxt: 46%", output);
			Assert.Contains("gameoverBestProgressTxt: Best 46%", output);
			Assert.Contains("EnergyManager.CurrentEnergy = 14\n", output);
			// A second run on the same data shows 46% on level select, so the best progress was
			// saved.
			Assert.Contains("levelProgressTxt: 46%", GameRun.Run(data, "wait 8", "show"));
		}

		// Leaving a level hides the perfect-taps panel at once at its hide position, the second time too.
		[Fact]
		public void LeavingALevelHidesThePerfectTapsPanelInPlace()
		{
			// LevelManager's index 0 is Desert (the LevelData event reports levelID=0,
			// levelName=Desert), even though Desert is second on level select.
			string output = GameRun.Run(null, "wait 8", "press LevelManager.StartLevelButtonPressed 0", "wait 4", "press GameManager.StartLevelGameplay", "wait 2",
				"press GameManager.ShowLevelsBoard", "print PerfectTimeManager.guiAnim.transform.localPosition", "wait 2", "press LevelManager.StartLevelButtonPressed 0",
				"wait 4", "press GameManager.ShowLevelsBoard", "print PerfectTimeManager.guiAnim.transform.localPosition");
			// The two printed positions are compared with each other, so the test holds whatever
			// the hide position is.
			string[] positions = output.Split('\n').Where(l => l.StartsWith("PerfectTimeManager")).ToArray();
			Assert.Equal(2, positions.Length);
			Assert.Equal(positions[0], positions[1]);
		}

		[Fact]
		public void PauseStopsTheBallAndResumeGoesOnAfterTheCountdown()
		{
			// Depth is printed right after the pause, after 2 s paused, 0.5 s into the resume
			// countdown, and 4 s later.
			string output = GameRun.Run(null, "wait 8", "press LevelManager.StartLevelButtonPressed 0", "wait 4", "press GameManager.StartLevelGameplay",
				"wait 2", "press GameManager.SetPauseButton", "print PlayerMovingTowards.currentPlayerBrick.arrayDepth", "wait 2",
				"print PlayerMovingTowards.currentPlayerBrick.arrayDepth", "press GameManager.PauseButtonResume", "wait 0.5",
				"print PlayerMovingTowards.currentPlayerBrick.arrayDepth", "wait 4", "print PlayerMovingTowards.currentPlayerBrick.arrayDepth");
			string[] depths = output.Split('\n').Where(l => l.StartsWith("PlayerMovingTowards")).Select(l => l.Split('=')[1].Trim()).ToArray();
			Assert.Equal(4, depths.Length);
			// Equal depths mean the ball did not move while paused or during the start of the
			// countdown.
			Assert.Equal(depths[0], depths[1]);
			Assert.Equal(depths[0], depths[2]);
			Assert.True(int.Parse(depths[3]) > int.Parse(depths[0]));
		}
	}
}
