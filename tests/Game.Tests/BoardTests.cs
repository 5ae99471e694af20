/*
 * Each test runs the game in a fresh host process through GameRun with a script of lines and
 * checks what it printed. The first test steps through board switches and backs. The second plays
 * Level 1 to three game overs and checks the checkpoint offer and where play continues after the
 * video.
 */
using System.Linq;
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
	public class BoardTests
	{
		[Fact]
		public void BoardsSwitchAndGoBackThroughTheirHistory()
		{
			// Data is null, so Run makes a new player's data first and the game starts on the
			// level select. The expected prints are shop after the first back and levelSelect
			// after the second.
			string output = GameRun.Run(null, "wait 8", "press BoardManager.SwitchBoard shop 0", "press BoardManager.SwitchBoard settings 0",
				"press BoardManager.BackBoard", "print BoardManager.currentBoard", "press BoardManager.SwitchBoard levelSelect 0",
				"press BoardManager.BackBoard", "print BoardManager.currentBoard");
			Assert.Contains("BoardManager.currentBoard = shop\n", output);
			Assert.Contains("BoardManager.currentBoard = levelSelect\n", output);
		}
	

		[Fact]
		public void EveryThirdGameOverPastTheCheckpointOffersAVideoThatContinuesFromIt()
		{
			// The first run starts Level 1 from the level select. Each later run restarts the
			// current level before pressing start.
			var script = new List<string> { "wait 8", "press LevelSelectBoardController.NextLevelButton", "press LevelSelectBoardController.StartButton", "wait 4" };
			for (int run = 0; run < 3; run++)
			{
				if (run > 0) script.AddRange(new[] { "press GameManager.GameRestartCurrentLevel", "wait 4" });
				script.Add("press GameManager.StartLevelGameplay");
				// Take(12) keeps the first six wait/tap pairs of the beat list, so every run ends
				// in a game over after the same number of taps.
				script.AddRange(GameRun.Level1Beats.Take(12));
				script.AddRange(new[] { "wait 4", "print BoardManager.currentBoard" });
			}
			script.AddRange(new[] { "press ContinueFromCheckpointController.WatchVideoButton", "wait 3", "print BoardManager.currentBoard",
				"print PlayerMovingTowards.currentPlayerBrick.arrayDepth" });
			string output = GameRun.Run(null, script.ToArray());
			// Split leaves one more piece than there are matches. Two gameOver prints give three
			// pieces, so the third game over must show continueFromCheckpoint instead.
			Assert.Equal(2, output.Split("BoardManager.currentBoard = gameOver\n").Length - 1);
			Assert.Contains("BoardManager.currentBoard = continueFromCheckpoint\n", output);
			Assert.Contains("BoardManager.currentBoard = gameplay\n", output);
			Assert.Contains("PlayerMovingTowards.currentPlayerBrick.arrayDepth = 26", output);
		}
	}
}
