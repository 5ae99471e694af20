using Xunit;

namespace Game.Tests
{
	public class BoardTests
	{
		[Fact]
		public void BoardsSwitchAndGoBackThroughTheirHistory()
		{
			string output = GameRun.Run(null, "wait 8", "press BoardManager.SwitchBoard shop 0", "press BoardManager.SwitchBoard settings 0",
				"press BoardManager.BackBoard", "print BoardManager.currentBoard", "press BoardManager.SwitchBoard levelSelect 0",
				"press BoardManager.BackBoard", "print BoardManager.currentBoard");
			Assert.Contains("BoardManager.currentBoard = shop\n", output);
			Assert.Contains("BoardManager.currentBoard = levelSelect\n", output);
		}
	}
}
